using UnityEngine;

public class Bounce_pad_large_script : MonoBehaviour
{
    public GameObject parent;
    GameObject bouncePad;
    BoxCollider2D bounce_pad_l_collider;
    Animator animator;
    // Start is called before the first frame update
    void Start()
    {
        // The first child of parent is the pad; its collider is stored here.
        bouncePad = parent.transform.GetChild(0).gameObject;
        animator = parent.GetComponent<Animator>();
        bounce_pad_l_collider = bouncePad.GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Any contact faster than 1 plays the animation, whatever its tag.
        if (collision.relativeVelocity.magnitude > 1) {
            animator.Play("Base Layer.Bounce_pad_l_animation");
        }
		
	}
}
