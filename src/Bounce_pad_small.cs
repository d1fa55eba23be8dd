using UnityEngine;

public class Bounce_pad_small : MonoBehaviour
{
    public GameObject parent;
    GameObject bouncePad;
    BoxCollider2D bounce_pad_s_collider;
    Animator animator;
    // Start is called before the first frame update
    void Start()
    {
        // The first child of parent is the pad; its collider is stored here.
        bouncePad = parent.transform.GetChild(0).gameObject;
        animator = parent.GetComponent<Animator>();
        bounce_pad_s_collider = bouncePad.GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
		// Only objects tagged Player start the bounce animation.
		if (collision.gameObject.tag == "Player") {
            animator.Play("Base Layer.Bounce_pad_s_animation");
        }
    }
}
