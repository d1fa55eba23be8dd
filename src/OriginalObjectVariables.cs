/*
 * Captures a GameObject's Rigidbody2D gravity scale, drag and angular drag at construction so they
 * can later be written back, either onto the captured body or onto another Rigidbody2D passed in.
 */
using UnityEngine;

public class OriginalObjectVariables
{

    public OriginalObjectVariables(GameObject gameObject)
    {
        this.GameObject = gameObject;
        // don't set up rigidbody stuff unless we actually have a rigidbody
        var foundRigidbody2D = gameObject.GetComponent<Rigidbody2D>();
        if (foundRigidbody2D != null)
        {
            this.Rigidbody2D = foundRigidbody2D;
            this.OriginalGravityScale = foundRigidbody2D.gravityScale;
            this.OriginalAngularDrag = foundRigidbody2D.angularDrag;
            this.OriginalDrag = foundRigidbody2D.drag;
        }
    }
    public GameObject GameObject { get; set; }
    public Rigidbody2D Rigidbody2D { get; set; }
    public float OriginalGravityScale { get; set; }
    public float OriginalDrag { get; set; }
    public float OriginalAngularDrag { get; set; }

    public void RestoreOriginals()
    {
        // Does nothing when the object had no Rigidbody2D at construction.
        if (Rigidbody2D != null) {
            Rigidbody2D.gravityScale = OriginalGravityScale;
            Rigidbody2D.drag = OriginalDrag;
            Rigidbody2D.angularDrag = OriginalAngularDrag;
        }
    }
    /// <summary>
    /// Writes without a null check; if the source object had no Rigidbody2D, the saved values are
    /// still zero and all three properties get zero.
    /// </summary>
    public void RestoreOriginalsTo(Rigidbody2D rigidbody2D)
    {
        rigidbody2D.gravityScale = OriginalGravityScale;
        rigidbody2D.drag = OriginalDrag;
        rigidbody2D.angularDrag = OriginalAngularDrag;
    }
    
}
