/*
 * Pushes rigidbodies whose tag starts with AffectedByWind while they stay in the trigger. Each
 * axis of WindVectors is scaled by its own random factor in [0, 1].
 */
using UnityEngine;

public class WindBoxScript : MonoBehaviour
{
    public Vector2 WindVectors;
    public Vector3 WindRotationVectors;

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(collision.gameObject.tag.StartsWith("AffectedByWind"))
        {
            Rigidbody2D rb = collision.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                Vector2 finalWind = WindVectors * new Vector2(Random.value, Random.value);
                // An axis is dropped when the body already moves faster than the wind in that
                // direction. For example, wind x 3 against a velocity x of 5 becomes 0.
                if((finalWind.x > 0 && finalWind.x < rb.velocity.x) || (finalWind.x < 0 && finalWind.x > rb.velocity.x))
                {
                    finalWind.x = 0f;
                }
                if((finalWind.y > 0 && finalWind.y < rb.velocity.y) || (finalWind.y < 0 && finalWind.y > rb.velocity.y))
                {
                    finalWind.y = 0f;
                }

                // Only the exact tag also rotates the body. Other matching tags get a larger push
                // scaled by collider size times 20.
                if(collision.gameObject.tag == "AffectedByWind")
                {
                    rb.AddForce(finalWind * Time.deltaTime * collision.transform.lossyScale);
                    rb.transform.Rotate(WindRotationVectors);
                } else
                {
                    rb.AddForce(finalWind * Time.deltaTime * collision.transform.lossyScale * collision.bounds.size * 20);
                }
            }
        }
    }
}
