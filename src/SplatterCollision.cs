/*
 * On its first collision while enabled, the object sticks to what it hit: a fixed joint to the
 * other Rigidbody2D, or if there is none, its own body turns static; then the script disables
 * itself.
 */
using UnityEngine;

public class SplatterCollision : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D collision)
    {
        // Collision messages still reach the disabled script, so later contacts stop here.
        if (!enabled)
        {
            return;
        }
        Rigidbody2D otherBody = collision.gameObject.GetComponent<Rigidbody2D>();
        if (otherBody != null)
        {
            FixedJoint2D newJoint = gameObject.AddComponent<FixedJoint2D>();
            newJoint.connectedBody = otherBody;
        }
        else
        {
            GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        }
        GetComponent<SplatterCollision>().enabled = false;
    }
}
