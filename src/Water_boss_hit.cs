/*
 * Passes hits from this trigger to the Water_boss on this object or an ancestor, which Start looks
 * up once. A Player counts only if it is alive and moving faster than 10. Anything tagged Hammer
 * always counts.
 */
using UnityEngine;

public class Water_boss_hit : MonoBehaviour
{
    Water_boss water_Boss;

    void Start()
    {
        GameObject parent = GameManager.getMeOrAncestorHavingComponent<Water_boss>(gameObject);
        water_Boss = parent.GetComponent<Water_boss>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            Rigidbody2D catPhysics = collision.GetComponent<Rigidbody2D>();
            AliveTest aliveTest = collision.GetComponent<AliveTest>();
            if (catPhysics != null && aliveTest != null)
            {
                if (catPhysics.velocity.magnitude > 10 && aliveTest.isAlive)
                {
                    water_Boss.BossHit();
                }
            }
        } else if(collision.tag == "Hammer"){
            water_Boss.BossHit();
        }
    }

}
