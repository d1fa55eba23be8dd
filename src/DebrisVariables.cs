using UnityEngine;

public class DebrisVariables : MonoBehaviour
{
    public int NumberToGenerate;

    public bool IgnoreCollisionAfterImpact = true;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // With IgnoreCollisionAfterImpact on, any contact turns off further collision between
        // the pair.
        if (IgnoreCollisionAfterImpact)
        {
            Physics2D.IgnoreCollision(collision.collider, collision.otherCollider);
        }
    }
}
