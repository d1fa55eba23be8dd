/*
 * Sets the particle system's orbital Z velocity to WhirlwindTorque. The same torque is added on
 * every stay callback to each rigidbody inside the trigger.
 */
using UnityEngine;

public class Whirlwind : MonoBehaviour
{
    public float WhirlwindTorque = 50;

    // Start is called before the first frame update
    void Start()
    {
        ParticleSystem ps = GetComponent<ParticleSystem>();

        var vol = ps.velocityOverLifetime;

        vol.orbitalZ = WhirlwindTorque;
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        Rigidbody2D rb = collision.GetComponent<Rigidbody2D>();
        if(rb != null)
        {
            rb.AddTorque(WhirlwindTorque);
        }
    }
}
