using UnityEngine;

public class BrokenGlassScript : MonoBehaviour
{
    // Based on being hit by a MineCart
    public float Damage;

    // Based per second (faded out window)
    public float AutoDamagePerSecond;

    public float Health = 80.0f;

    /// <summary>
    /// These layers are defaults only; setLayers picks the pair that matches this object's layer.
    /// </summary>
    private int onlyCollidesWithTerrainLayer = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain;
    private int wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;

    private SpriteRenderer spriteRenderer;

    private AudioSource audioSource;
    private bool blewUp = false;

    // Start is called before the first frame update
    void Start()
    {
        setLayers();
        spriteRenderer = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
    }

    private void setLayers()
    {
        // Objects on the background layers use Background1 and Bg1WheelLayer; all others use
        // OnlyCollidesWithTerrain and WheelLayer.
        if (gameObject.layer >= (int)GameManager.GameObjectLayers.Background1)
        {
            onlyCollidesWithTerrainLayer = (int)GameManager.GameObjectLayers.Background1;
            wheelLayer = (int)GameManager.GameObjectLayers.Bg1WheelLayer;
        }
        else
        {
            onlyCollidesWithTerrainLayer = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain;
            wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (blewUp) return;

        if (collision.rigidbody != null)
        {
            // Impact damage is relative speed times the other body's mass. Example: 4 units/s
            // against mass 25 adds 100, which is over the default Health of 80.
            float force = collision.relativeVelocity.magnitude * collision.rigidbody.mass;
            Damage += force;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Accumulates every frame, even after the glass blew up; Revive resets it to zero.
        Damage += AutoDamagePerSecond * Time.deltaTime;

        if (Damage > Health)
        {
            blewUp = true;
            GameManager.ChangeLayer(gameObject, onlyCollidesWithTerrainLayer);
        }

        if (blewUp)
        {
            // Fades by 0.01 alpha per frame, so the speed of the fade depends on frame rate: about
            // 100 frames from full alpha.
            float alpha = spriteRenderer.color.a - .01f;
            if (alpha <= 0)
            {
                // Glass that damages itself over time is destroyed. Other glass is reset and put
                // back in the pool inactive.
                if (AutoDamagePerSecond > 0)
                {
                    Destroy(gameObject);
                }
                else
                {
                    // Revive must run before the pool enqueue so pooled glass comes back at full
                    // alpha, zero damage and the wheel layer.
                    Revive();
                    ObjectPool.BrokenGlass.Enqueue(gameObject);
                    gameObject.SetActive(false);
                }
                return;
            }

            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
        }
    }

    private void Revive()
    {
        Damage = 0;
        blewUp = false;
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1.0f);
        GameManager.ChangeLayer(gameObject, wheelLayer); 
    }
}
