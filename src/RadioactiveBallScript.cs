/*
 * After a 2D collision spawns an explosion and stops further collisions, each frame grows and
 * fades the sprite until scale passes 10, then destroys the object.
 */
using UnityEngine;

public class RadioactiveBallScript : MonoBehaviour {
    public GameObject ExplosionPrefab;
    private float collisionTime;
    private SpriteRenderer spriteRenderer;

    // Use this for initialization
    void Start () {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update () {
        // collisionTime stays 0 until a collision, so nothing changes before then.
        if(collisionTime > 0)
        {
            float timeSinceCollision = Time.time - collisionTime;
            // Scale rises 50 per second: it passes 10 after 0.18 s, when alpha is about 0.82.
            float scale = 1 + timeSinceCollision * 50;

            transform.localScale = new Vector3(
                scale,
                scale,
                scale);

            var alpha = 1 - timeSinceCollision;
            spriteRenderer.color = new Color(
                spriteRenderer.color.r, 
                spriteRenderer.color.g, 
                spriteRenderer.color.b,
                alpha);

            if (scale > 10)
            {
                Destroy(gameObject);
            }
        }
	}

    void OnCollisionEnter2D(Collision2D collision)
    {
        Instantiate(ExplosionPrefab, transform.position, Quaternion.identity);
        // Without this, later hits would spawn more explosions and restart the growth timer.
        GetComponent<Collider2D>().enabled = false;
        collisionTime = Time.time;
    }
}
