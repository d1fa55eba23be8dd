/*
 * Plays the small bounce pad animation on the parent's Animator when something hits with a
 * relative speed above 1. It also raises the static OnBounced event with the colliding object.
 */
using UnityEngine;

public class Bounce_pad_small_script : MonoBehaviour
{
    public GameObject parent;
    GameObject bouncePad;
    BoxCollider2D bounce_pad_s_collider;
    Animator animator;

    public delegate void Bounced(GameObject collisionObject);
    /// <summary>
    /// Static, so one subscription hears bounces from every pad instance, with no way to tell which
    /// pad fired.
    /// </summary>
    public static event Bounced OnBounced;


    // Start is called before the first frame update
    void Start()
    {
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
        if (collision.relativeVelocity.magnitude > 1) {
            animator.Play("Base Layer.Bounce_pad_s_animation");
            if (OnBounced != null) {
                OnBounced(collision.gameObject);
            }
        }

    }
}
