/*
 * Runs a puffer fish's life. It swims with random horizontal force and faces its direction of
 * travel. During the last fadeAwaytime seconds of lifeSpan it fades out upside down and is then
 * destroyed. Collisions queue the squish animation for the next Update, play a throttled sound,
 * and kill a cat or any enabled AliveTest they hit; KillPuffer shortens the life so the fade
 * starts at once.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Puffer_squish : MonoBehaviour
{
    public float lifeStart;
    public float lifeSpan = 20;
    public float fadeAwaytime = 1;
    public float swimSpeed = 5;

    private bool playSquishAnimation;
    private Animator animator;

    private float lastSoundPlayedTime;
    private float speed;

    // Start is called before the first frame update
    void Start()
    {
        playSquishAnimation = false;
        animator = GetComponent<Animator>();
        lifeStart = Time.time;
        speed = swimSpeed;
    }

    // Update is called once per frame
    void Update()
    {
        if (playSquishAnimation)
        {
            animator.Play("Base Layer.Puffer_squish");
            playSquishAnimation = false;
        }

        float currentLifeTime = Time.time - lifeStart;
        // With lifeSpan 20 and fadeAwaytime 1, fading starts at 19 s; at 19.25 s alpha is 0.75,
        // and after 20 s the object is destroyed.
        float fadeAwayStartTime = lifeSpan - fadeAwaytime;

        if (currentLifeTime >= fadeAwayStartTime)
        {
            if(currentLifeTime > lifeSpan)
            {
                Destroy(gameObject);
            } else
            {
                float alphaMultiplier = (lifeSpan - currentLifeTime) / fadeAwaytime;

                // Sets this alpha on every sprite renderer in the hierarchy, replacing each one's
                // own alpha rather than scaling it.
                foreach (GameObject go in GameManager.GetSelfAndAllChildren(gameObject, true))
                {
                    SpriteRenderer bodyPartRenderer = go.GetComponent<SpriteRenderer>();
                    if (bodyPartRenderer != null)
                    {
                        bodyPartRenderer.color = new Color(bodyPartRenderer.color.r, bodyPartRenderer.color.g, bodyPartRenderer.color.b, alphaMultiplier);
                    }
                }
                Vector3 euler = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 180f);
                transform.rotation = Quaternion.Euler(euler);
            }
        }
        else
        {
            // About one frame in a hundred picks a new horizontal force within plus or minus
            // swimSpeed.
            if (Random.value > 0.99)
            {
                speed = Random.Range(-Mathf.Abs(swimSpeed), Mathf.Abs(swimSpeed));
            }

            Rigidbody2D body = GetComponent<Rigidbody2D>();
            body.AddForce(new Vector2(speed, Random.Range(body.gravityScale * body.mass * 2f, -body.gravityScale)));
            // Facing is set through the y rotation: 180 when moving right or standing still, 0
            // when moving left.
            if (body.velocity.x >= 0)
            {
                Vector3 euler = new Vector3(transform.eulerAngles.x, 180f, transform.eulerAngles.z);
                transform.rotation = Quaternion.Euler(euler);
            }
            else
            {
                Vector3 euler = new Vector3(transform.eulerAngles.x, 0f, transform.eulerAngles.z);
                transform.rotation = Quaternion.Euler(euler);
            }

        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // While a squish is already pending no sound is tried, and the sound plays at most once
        // per second.
        if (!playSquishAnimation)
        {
            playSquishAnimation = true;
            if (Time.time - lastSoundPlayedTime > 1)
            {
                GetComponent<AudioSource>().Play();
                lastSoundPlayedTime = Time.time;
            }
        }

        CatControllerScript catControllerScript = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(collision.gameObject)?.GetComponent<CatControllerScript>();
        if (catControllerScript != null)
        {
            catControllerScript.KillCat(true);
        }

        AliveTest otherAlive = collision.gameObject.GetComponent<AliveTest>();
        if (otherAlive != null && otherAlive.enabled)
        {
            otherAlive.Kill(collision.relativeVelocity);
        }
    }

    public void KillPuffer()
    {
        // The new end time is the current age plus fadeAwaytime, applied only if earlier, e.g. age
        // 5 with lifeSpan 20 and fade 1 gives 6, so fading runs from 5 to 6.
        float newEndOfLifeTime = Time.time - lifeStart + fadeAwaytime;
        if(newEndOfLifeTime < lifeSpan)
        {
            lifeSpan = newEndOfLifeTime;
        }
    }
}
