/*
 * Drives a balloon that lifts whatever is jointed to it. Its gravity scale is set negative from
 * the total jointed mass, and a random constant force is applied each physics step, either
 * straight or steered toward TargetLocation. The balloon pops above PopHeight, on touching death
 * ground or the break-wheel layer, or on touching the player when CatCanPopBalloon is set. Update
 * does one-time setup that needs the whole rig and destroys the balloon after lifeSpan seconds.
 * Pop only hides the balloon, disables its collider and restores normal gravity.
 */
using UnityEngine;

public class BalloonBehavior : MonoBehaviour
{
    GameManager gameManager;

    public bool AutomaticGravity = true;
    bool balloonMassCalculated = false;
    float balloonTotalMass;
    Rigidbody2D balloonBody;
    Vector2 balloonForce;
    public Vector2 balloonForceMinimum;
    public Vector2 balloonForceMaximum;

    public bool CompensateWhenCatConnected = true;
    bool hasCompensated = false;
    HandleBarCollision handleBarCollision;

    public bool FlyToTargetLocation = false;
    public Vector2 TargetLocation;

    public bool isPopped = false;
    public float PopHeight = 100;

    public bool hasLifeSpan = true;
    public float lifeSpan = 60;
    float startTime;

    AudioSource audioSource;
    public AudioClip BounceSound;
    public AudioClip PopSound1;
    public AudioClip PopSound2;
    public bool CatCanPopBalloon = false;
    /// <summary>
    /// Layer that pops the balloon on contact; setLayers switches it to the background break-wheel
    /// layer when the balloon itself sits on the background wheel layer.
    /// </summary>
    int breakWheelLayer = (int)GameManager.GameObjectLayers.BreakWheelLayer;

    Vector3 prevPosition;
    Vector2 prevAdjForce = Vector2.zero;

    // Start is called before the first frame update
    void Start()
    {
        // set up our collision layers
        setLayers();

        balloonBody = gameObject.GetComponent<Rigidbody2D>();
        prevPosition = gameObject.transform.position;

        balloonForce = new Vector2(Random.Range(balloonForceMinimum.x, balloonForceMaximum.x), Random.Range(balloonForceMinimum.y, balloonForceMaximum.y));
        audioSource = GetComponent<AudioSource>();
        startTime = Time.time;
    }
    private void setLayers() {
        if (gameObject.layer == (int)GameManager.GameObjectLayers.Bg1WheelLayer) {
            breakWheelLayer = (int)GameManager.GameObjectLayers.Bg1BreakWheelLayer;
        } else {
            breakWheelLayer = (int)GameManager.GameObjectLayers.BreakWheelLayer;
        }
    }

    void Update() {
        if (AutomaticGravity && balloonMassCalculated == false) {
            balloonTotalMass = GameManager.getTotalMassViaJoints(this.gameObject);
            // Counteracts the weight of everything attached: with a total mass of 5 and a balloon
            // mass of 1, gravityScale becomes -4, so gravity pushes the balloon up with the weight
            // of the other 4 units.
            balloonBody.gravityScale = -((balloonTotalMass - balloonBody.mass) / balloonBody.mass);
            balloonMassCalculated = true;
        }
        // Once a cat is on the handlebar, its weight (total mass times the magnitude of gravity)
        // is added to the upward force, one time only.
        if (CompensateWhenCatConnected && !hasCompensated) {
            if (handleBarCollision == null) {
                GameObject handlebar = GameManager.getDescendant(gameObject, "handleBar");
                if (handlebar != null) {
                    handleBarCollision = handlebar.GetComponent<HandleBarCollision>();
                }
            }
            if (handleBarCollision != null) {
                if (handleBarCollision.catControllerScript != null) {
                    balloonForce += new Vector2(0.0f, GameManager.getTotalMass(handleBarCollision.catControllerScript.gameObject) * -Physics2D.gravity.y);
                    hasCompensated = true;
                }
            }
        }

        // Measured from Start; the object is destroyed whether or not it has popped.
        if (hasLifeSpan && Time.time - startTime > lifeSpan) {
            Destroy(this.gameObject);
        }
    }

    private void FixedUpdate() {
        if (!isPopped) {
            // The force points at the target with balloonForce's magnitude, plus a same-magnitude
            // term along the change from last step's force with negative components zeroed. The
            // total therefore reaches at most twice the base magnitude.
            if (FlyToTargetLocation) {
                // OK, we're told to fly up to a certain position. This'll take some mump as we need to adjust our balloonForce vector to point in the right direction
                Vector2 loc = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
                Vector2 distVector = (TargetLocation - loc);
                distVector = distVector.normalized * balloonForce.magnitude;
                Vector2 inertiaVector = (distVector - prevAdjForce);
                inertiaVector = inertiaVector.normalized * balloonForce.magnitude;
                if (inertiaVector.x < 0) {
                    inertiaVector.x = 0;
                }
                if (inertiaVector.y < 0) {
                    inertiaVector.y = 0;
                }
                distVector += inertiaVector;
                balloonBody.AddForce(distVector);
                prevAdjForce = distVector;

            } else {
                balloonBody.AddForce(balloonForce);
            }

            // Popping here stops every further force, since FixedUpdate checks isPopped first.
            if (transform.position.y >= PopHeight) {
                Pop();
            }
        }        
    }

    public void Pop() {
        isPopped = true;
        balloonBody.gravityScale = 1;
        GetComponent<SpriteRenderer>().enabled = false;
		CircleCollider2D circleCollider2D = GetComponent<CircleCollider2D>();
		if (circleCollider2D != null) {
			circleCollider2D.enabled = false;
        }

        // shake the camera a tad!
        if (EZCameraShake.CameraShaker.Instance != null) {
            EZCameraShake.CameraShaker.Instance.ShakeOnce(1.0f, 4.0f, 0.1f, 0.8f);
        }

        // also play a "pop" sound
        if (Random.value < 0.500f) {
            audioSource.PlayOneShot(PopSound1);
        } else {
            audioSource.PlayOneShot(PopSound2);
        }
    }


    private void OnCollisionEnter2D(Collision2D collision) {
        if (CatCanPopBalloon && collision.gameObject.tag == "Player") {
            Pop();
        } else if (collision.collider.gameObject.layer == (int)GameManager.GameObjectLayers.DeathGroundLayer || collision.collider.gameObject.layer == breakWheelLayer) {
            Pop();
		} else if (collision.relativeVelocity.magnitude > 10) {
            audioSource.PlayOneShot(BounceSound, 0.1f);
        }
    }


}
