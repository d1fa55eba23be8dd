/*
 * Drives a pooled fish. init resets it on Start and on every re-enable, and Update animates its
 * sprite frames, fades it out after lifeTime and returns it to ObjectPool.Fish. While its gravity
 * scale is below 1, the fish swims with random thrust and torque. Collisions play flop sounds and
 * can pin it to a qualifying cat's right hand, and ThrowFish launches it with a shorter life.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishScript : MonoBehaviour
{
    public List<Sprite> FishSprites;
    private SpriteRenderer spriteRenderer;
    private int fishSpriteIndex = 0;

    /// <summary>
    /// Frame delays are drawn between animationMaxRate and animationMinRate, so 0.2 to 2 s by
    /// default.
    /// </summary>
    public float animationMinRate = 2;
    public float animationMaxRate = 0.2f;
    private float nextAnimationTime;

    private float lifeStartTime = 0f;
    public float lifeTime = 20f;
    /// <summary>
    /// A positive value replaces lifeTime on the next Update and is then cleared; ThrowFish uses it
    /// for a 5 s life.
    /// </summary>
    public float LifeSpanOverride;

    public List<AudioClip> FlopSounds;
    private AudioSource audioSource;
    public float soundFrequency = 0.5f;
    private float lastSoundPlayedTime;

    private Rigidbody2D rigidBody;

    public float swimSpeed = 2f;
    private float speed;

    public bool isDead = false;

    public bool ignoreWinTriggerDestroy = false;
    /// <summary>
    /// Set from outside; the next Update turns it into ignoreWinTriggerDestroy and moves the fish
    /// to FishLayer.
    /// </summary>
    public bool ignoreWinTriggerDestroyOverride = false;

    /// <summary>
    /// -1 means not thrown; ThrowFish stores the throw time here.
    /// </summary>
    private float thrownTime = -1;
    private bool wasFacingRight = true;
    /// <summary>
    /// Tracks whether the fish is rotated 180° about Y to face the other way.
    /// </summary>
    private bool isFlippedY = false;

    // Start is called before the first frame update
    void Start()
    {
        init();
    }

    private void OnEnable()
    {
        init();
    }

    private void OnDestroy()
    {
        ObjectPool.TotalFishCount = 0;
    }

    /// <summary>
    /// Undoes everything a previous life changed so a pooled fish can be reused: full alpha, alive,
    /// a new life start and a 20 s lifeTime. Collisions are ignored only with the BallBounce
    /// objects present when this runs.
    /// </summary>
    private void init()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
        isDead = false;
        nextAnimationTime = Time.time + Random.Range(animationMaxRate, animationMinRate);
        rigidBody = GetComponent<Rigidbody2D>();
        lifeStartTime = Time.time;
        lifeTime = 20;
        // Starts on the terrain-only layer and moves to the fish layer after 0.2 s; a thrown fish
        // goes to the wheel layer after 0.16 s.
        gameObject.layer = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain;
        ignoreWinTriggerDestroy = false;

        audioSource = GetComponent<AudioSource>();

        Collider2D fishCollider = GetComponent<Collider2D>();
        var balls = FindObjectsOfType<BallBounce>();
        foreach (BallBounce ball in balls)
        {
            var ballCollider = ball.GetComponent<Collider2D>();
            Physics2D.IgnoreCollision(fishCollider, ballCollider);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (LifeSpanOverride > 0)
        {
            lifeTime = LifeSpanOverride;
            LifeSpanOverride = 0;
        }
        if (ignoreWinTriggerDestroyOverride)
        {
            ignoreWinTriggerDestroy = true;
            ignoreWinTriggerDestroyOverride = false;
            gameObject.layer = (int)GameManager.GameObjectLayers.FishLayer;
        }
        if (gameObject.layer == (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain && Time.time - lifeStartTime > 0.2f)
        {
            gameObject.layer = (int)GameManager.GameObjectLayers.FishLayer;
        }
        if (thrownTime > 0 && Time.time - thrownTime > 0.16f)
        {
            thrownTime = -1;
            gameObject.layer = (int)GameManager.GameObjectLayers.WheelLayer;
        }
        if (!isDead && Time.time >= nextAnimationTime)
        {
            fishSpriteIndex++;
            if (fishSpriteIndex > FishSprites.Count - 1)
            {
                fishSpriteIndex = 0;
            }
            spriteRenderer.sprite = FishSprites[fishSpriteIndex];
            // With gravity off or reversed, the fish animates at the fixed fastest delay.
            if (rigidBody.gravityScale > 0)
            {
                nextAnimationTime = Time.time + Random.Range(animationMaxRate, animationMinRate);
            }
            else
            {
                nextAnimationTime = Time.time + animationMaxRate;
            }
        }
        // Past its lifetime, alpha drops by 0.01 per frame, so a fully opaque fish takes about 100
        // frames, roughly 1.7 s at 60 fps, before returning to the pool.
        if (Time.time >= lifeStartTime + lifeTime)
        {
            float newFishAlpha = spriteRenderer.color.a - 0.01f;
            if (newFishAlpha <= 0)
            {
                DeactivateFish();
            }
            else
            {
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, newFishAlpha);
            }
        }
        if (rigidBody.gravityScale < 1)
        {
            if (isDead)
            {
                // A dead fish gets slightly negative gravity and drifts upward.
                rigidBody.gravityScale = -0.1f;
            }
            else
            {
                if (rigidBody.gravityScale < 0)
                {
                    // A live fish found with negative gravity is set to zero gravity and given a
                    // 1000 s lifetime.
                    lifeTime = 1000;
                    rigidBody.gravityScale = 0;
                }

                float z = this.transform.rotation.eulerAngles.z;
                if (z < 0)
                {
                    z = 360 - z;
                    while (z > 360)
                    {
                        z -= 360;
                    }
                }
                // Angles in (38, 218) are mirrored about 38° and the Y flip is toggled. Example: z
                // = 60 becomes 16, with Y rotated 180.
                if (z > 38 && z < 218)
                {
                    if (!isFlippedY)
                    {
                        z = 38 - (z - 38);
                        this.transform.rotation = Quaternion.Euler(new Vector3(0, 180, z));
                    }
                    else
                    {
                        z = 38 - z + 38;
                        this.transform.rotation = Quaternion.Euler(new Vector3(0, 0, z));
                    }
                    isFlippedY = !isFlippedY;
                }

                // On about 1% of frames, or whenever speed is near zero, picks a new speed between
                // 0 and |swimSpeed|.
                if (Random.value > 0.99f || Mathf.Abs(speed) < 0.1f)
                {
                    speed = Random.Range(0, Mathf.Abs(swimSpeed));
                }
                if (Random.value > 0.8f)
                {
                    rigidBody.AddTorque(Random.Range(-0.2f, 0.2f));
                }
                if (rigidBody.velocity.magnitude < Mathf.Abs(swimSpeed))
                {
                    // Thrust points 51° past the body angle, with x mirrored when flipped; at z =
                    // 0 the force is about 0.63 and 0.78 times speed.
                    float direction = Mathf.Deg2Rad * (z + 51);
                    rigidBody.AddForce(new Vector2(Mathf.Cos(direction) * speed * (isFlippedY ? -1 : 1), Mathf.Sin(direction) * speed));
                }
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Throttled to one flop per soundFrequency seconds; volume is 0.05 times impact speed, so
        // a 10 unit/s hit plays at 0.5.
        if (rigidBody.gravityScale > 0 && Time.time - lastSoundPlayedTime >= soundFrequency)
        {
            if (audioSource.enabled)
            {
                var soundToPlay = FlopSounds[Random.Range(0, FlopSounds.Count)];
                audioSource.PlayOneShot(soundToPlay, collision.relativeVelocity.magnitude * 0.05f);
                lastSoundPlayedTime = Time.time;
            }
        }

        // Only a fish without a joint can be caught, and only by a cat that is not player 1, not
        // dead and not the fish tosser. The zero anchors pin the fish's origin to the hand's
        // origin.
        if (GetComponent<FixedJoint2D>() == null)
        {
            var script = GameManager.getTopLevelParent(collision.gameObject).GetComponent<CatControllerScript>();
            if (script != null && !script.isPlayer1 && !script.isDead && !script.isFishTosser)
            {
                var fixedJoint = gameObject.AddComponent<FixedJoint2D>();
                fixedJoint.autoConfigureConnectedAnchor = false;
                fixedJoint.connectedBody = script.rightHand.GetComponent<Rigidbody2D>();
                fixedJoint.anchor = Vector2.zero;
                fixedJoint.connectedAnchor = Vector2.zero;
                gameObject.layer = (int)GameManager.GameObjectLayers.FishLayer;

                script.SetCatAction(CatAction.CatActions.Celebrate, Vector2.zero);
                script.PlaySound(CatControllerScript.CatSound.CatchFish, false);
            }
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (rigidBody.gravityScale > 0 && !isDead)
        {
            if (Random.value > 0.99f)
            {
                rigidBody.AddTorque(Random.value * 0.4f, ForceMode2D.Impulse);
            }
        }
    }

    /// <summary>
    /// Joints are removed so a reused fish is not still attached to a hand; reactivation then runs
    /// init through OnEnable.
    /// </summary>
    public void DeactivateFish()
    {
        foreach (var joint in GetComponents<Joint2D>())
        {
            Destroy(joint);
        }
        ObjectPool.Fish.Enqueue(this.gameObject);
        this.gameObject.SetActive(false);
    }

    public void ThrowFish(Vector2 velocity, float angularVelocity)
    {
        // Multiplying by mass makes the impulse change velocity by exactly the given amount,
        // whatever the fish weighs.
        rigidBody.AddForce(velocity * rigidBody.mass, ForceMode2D.Impulse);
        rigidBody.AddTorque(angularVelocity * rigidBody.mass * 0.1f);
        this.thrownTime = Time.time;
        // Restarting lifeStartTime together with LifeSpanOverride gives a thrown fish 5 s before
        // it begins to fade.
        lifeStartTime = Time.time;
        LifeSpanOverride = 5;
    }
}
