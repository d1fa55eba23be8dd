/*
 * Tracks damage on a broken board and retires the board once damage exceeds Health. Collisions add
 * relative speed times the other body's mass, and Update adds AutoDamagePerSecond over time. Past
 * Health, the board moves to onlyCollidesWithTerrainLayer and fades by 0.01 alpha per frame. A
 * fully faded board is destroyed when AutoDamagePerSecond is above zero; otherwise it is revived,
 * queued in ObjectPool.BrokenBoards and deactivated.
 */
using UnityEngine;

public class BrokenBoardScript : MonoBehaviour {
    public float Health = 80;
    public float Damage;
    public float AutoDamagePerSecond;
    private int onlyCollidesWithTerrainLayer = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain, wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
    private SpriteRenderer spriteRenderer;
    private AudioSource audioSource;
    private bool blewUp;
    void Start() {
        // Start runs once per object, so a pooled board keeps the layers chosen the first time.
        this.setLayers();
        spriteRenderer = this.GetComponent<SpriteRenderer>();
        audioSource = this.GetComponent<AudioSource>();
    }
    private void setLayers() {
        // Background boards use Background1 and the Bg1 wheel layer instead.
        if (this.gameObject.layer >= (int)GameManager.GameObjectLayers.Background1) {
            this.onlyCollidesWithTerrainLayer = (int)GameManager.GameObjectLayers.Background1;
            this.wheelLayer = (int)GameManager.GameObjectLayers.Bg1WheelLayer;
        } else {
            this.onlyCollidesWithTerrainLayer = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain;
            this.wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
        }
    }
    void OnCollisionEnter2D(Collision2D collision) {
        if (this.blewUp) {
            return;
        }
        if (collision.rigidbody != null) {
            // A body of mass 2 hitting at 5 units per second adds 10, so eight such hits pass the
            // default Health of 80. Hits with no rigidbody add nothing.
            float newDamage = collision.relativeVelocity.magnitude * collision.rigidbody.mass;
            this.Damage += newDamage;
        }
        if (this.audioSource != null) {
            // Volume scales with impact speed, and 20 units per second gives 1.
            this.audioSource.volume = collision.relativeVelocity.magnitude * .05f;
            this.audioSource.Play();
        }
    }

    // Update is called once per frame
    void Update () {
        this.Damage += this.AutoDamagePerSecond * Time.deltaTime;
        if (this.Damage > this.Health) {
            this.blewUp = true;
            GameManager.ChangeLayer(this.gameObject, this.onlyCollidesWithTerrainLayer);
        }
        if (this.blewUp) {
            // At 0.01 per frame, a fully opaque board takes about 100 frames to fade, whatever the
            // frame time.
            float alpha = this.spriteRenderer.color.a - .01f;
            if (alpha <= 0) {//fade it out
                if (this.AutoDamagePerSecond > 0) {
                    Destroy(this.gameObject);
                } else {
                    this.Revive();
                    ObjectPool.BrokenBoards.Enqueue(this.gameObject);
                    this.gameObject.SetActive(false);
                }
                
            } else {
                this.spriteRenderer.color = new Color(this.spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
            }
        }
	}
    /// <summary>
    /// Undoes the blow-up so the pooled board starts fresh, with no damage, full alpha and the
    /// wheel layer.
    /// </summary>
    private void Revive() {
        this.Damage = 0;
        this.blewUp = false;
        this.spriteRenderer.color = new Color(this.spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
        GameManager.ChangeLayer(this.gameObject, this.wheelLayer);
    }
}
