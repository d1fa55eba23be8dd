using UnityEngine;

public class DebrisVariables : MonoBehaviour
{
    public int NumberToGenerate;

    public bool IgnoreCollisionAfterImpact = true;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Any contact turns off further collision between the pair, whatever
        // IgnoreCollisionAfterImpact is set to.
        Physics2D.IgnoreCollision(collision.collider, collision.otherCollider);
    }
}
