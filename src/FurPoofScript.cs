/*
 * Launches a fur puff with a random push, spin and start offset, then fades its alpha linearly to
 * zero and destroys it after PuffLifeSpan seconds.
 */
using UnityEngine;

public class FurPoofScript : MonoBehaviour
{
    float timeStarted;
    public float MaxPuffForce = 5.0f;
    public float MaxPuffTorque = 20.0f;
    public float StartRadius = 0.5f;
    public float PuffLifeSpan = 2.0f;
    SpriteRenderer spriteRenderer;
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        Rigidbody2D puffBody = GetComponent<Rigidbody2D>();
        puffBody.AddForce(new Vector2(Random.Range(-MaxPuffForce, MaxPuffForce), Random.Range(-MaxPuffForce, MaxPuffForce)));
        puffBody.AddTorque(Random.Range(-MaxPuffTorque, MaxPuffTorque));
        // The offset is random within a square of ±StartRadius on each axis, not a circle.
        transform.position += new Vector3(Random.Range(-StartRadius, StartRadius), Random.Range(-StartRadius, StartRadius), 0);
        timeStarted = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        float timeAlive = Time.time - timeStarted;
        if (timeAlive >= PuffLifeSpan) { Destroy(gameObject); return; }
        // Example: with a 2-second lifespan, alpha is 0.75 at 0.5 s.
        float alpha = (PuffLifeSpan-timeAlive)/PuffLifeSpan;
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);

    }
}
