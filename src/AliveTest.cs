/*
 * Tracks whether a flung ball, or a cat that carries the same component, is still in play, and
 * turns a stopped ball into a cat. Start picks the starting flags from whether a
 * CatControllerScript is attached and records the lowest win trigger height. For non-testing
 * objects, Update only handles a cat that has lost its handle bar: it fades the cat out and
 * destroys it. For testing objects, Update samples recent positions to detect idling, updates
 * isAlive while the level is playing, and drives the ball-to-cat frame animation. ChangeToCat and
 * Kill both spawn the cat prefab, hand it the ball's motion, hide this object and queue it for
 * destruction.
 */
using System.Collections.Generic;
using UnityEngine;

public class AliveTest : MonoBehaviour
{
    /// <summary>
    /// When false, Update runs only the handle bar fade path and returns early. Start forces it
    /// false on any object that has a CatControllerScript.
    /// </summary>
    public bool isTesting = false;
    public float lifeStartTime = 0;
    /// <summary>
    /// Seconds after lifeStartTime at which a live ball is declared not alive while the level is
    /// playing.
    /// </summary>
    public float BallMaxLifeSpan = 20f;
    private bool isMoving = true;
    public bool isDead = false; 
    /// <summary>
    /// Compared against Time.fixedTime everywhere, while lifeStartTime and the animation timer use
    /// Time.time.
    /// </summary>
    private float lastMovedTime;
    /// <summary>
    /// Sliding window of the last 10 positions, one added per testing Update.
    /// </summary>
    List<Vector3> prevPositions;
    private Rigidbody2D ballBody;
    private float shotGlassY;
    /// <summary>
    /// Compared each frame with the current level state to catch the frame on which play starts.
    /// </summary>
    GameManager.LevelState prevLevelState;
    public GameObject cat;
    bool hasMoved;

    public bool isAlive = true;
    public bool DoesAnimate = false;
    /// <summary>
    /// The animation walks backwards through the child list, one entry per step.
    /// </summary>
    private int transitionDirection = -1;
    public float animationSpeed = 0.2f;
    /// <summary>
    /// A negative value means the ball-to-cat animation has not started yet.
    /// </summary>
    float animationStartTime = -1f;
    GameObject currentAnimatedObject;

    CatControllerScript catControllerScript;
    FlingBall flingBall;

    void Start()
    {
        flingBall = GetComponent<FlingBall>();
        catControllerScript = GetComponent<CatControllerScript>();
        // Without a cat controller the object starts as a live, moving ball that has not moved
        // yet. With one it starts not alive, and hasMoved is already true.
        if(catControllerScript == null)
        {
            isAlive = true;
            isDead = false;
            isMoving = true;
            hasMoved = false;
        }
        else
        {
            isTesting = false;
            isAlive = false;
            isMoving = false;
            hasMoved = true;
        }
        ballBody = GetComponent<Rigidbody2D>();

        // shotGlassY is the lowest win trigger's height. With no triggers, the ball's own start
        // height is used instead.
        GameObject[] WinTriggers = GameObject.FindGameObjectsWithTag("WinTrigger");
        if (WinTriggers.Length == 0)
        {
            shotGlassY = this.transform.position.y;
        }
        else
        {
            for (int i = 0; i < WinTriggers.Length; i++)
            {
                // The i == 0 test seeds the minimum with the first trigger. For triggers at y 3,
                // -2 and 5, shotGlassY ends at -2.
                if (i == 0 || WinTriggers[i].transform.position.y < shotGlassY)
                {
                    shotGlassY = WinTriggers[i].transform.position.y;
                }
            }
        }

        lastMovedTime = Time.fixedTime;
        lifeStartTime = Time.time;
        prevPositions = new List<Vector3>();
        prevPositions.Add(this.transform.position);
    }

    private void Update()
    {
        if (!isTesting)
        {
            // While the cat is connected to a handle bar, the else branch keeps refreshing
            // lastMovedTime, so the timer below counts from the moment the cat let go.
            if(catControllerScript != null && catControllerScript.ConnectedHandleBar == null)
            {
                isAlive = false;
                isDead = true;
                float timeSinceLastIdle = Time.fixedTime - lastMovedTime;
                if (timeSinceLastIdle >= 4.0f)
                {
                    Destroy(this.gameObject);
                }
                else if (timeSinceLastIdle >= 2.0f)
                {
                    // Alpha falls linearly from 1 at 2 s to 0 at 4 s. For example, 3 s after
                    // letting go gives (4 - 3) / 2 = 0.5.
                    float newAlpha = (4f - timeSinceLastIdle) / 2.0f;
                    foreach (GameObject go in GameManager.GetSelfAndAllChildren(this.gameObject))
                    {
                        SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
                        if (spriteRenderer != null)
                        {
                            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, newAlpha);
                        }
                    }
                }
            }
            else
            {
                lastMovedTime = Time.fixedTime;
            }
            // Non-testing objects never reach the animation or pending-destroy checks below.
            return;
        }
        else
        {

            // Measures the farthest distance from the current position to any stored position. Any
            // spread above 0.03 within the last 10 frames counts as movement.
            float maxMoved = 0;
            foreach (Vector3 prevPosition in prevPositions)
            {
                float distance = Vector3.Distance(this.transform.position, prevPosition);
                if(distance > maxMoved)
                {
                    maxMoved = distance;
                }
            }
            if (maxMoved > 0.03f)
            {
                lastMovedTime = Time.fixedTime;
                hasMoved = true;
            }
            // After 2 s without movement, the ball counts as stopped. If it has moved at least
            // once and has a cat prefab, the animation starts, and only once because
            // animationStartTime is then no longer negative.
            if ((Time.fixedTime - lastMovedTime >= 2.0f))
            {
                isMoving = false;
                if (hasMoved && cat != null)
                {
                    if (animationStartTime < 0)
                    {
                        animationStartTime = Time.time;

                        List<GameObject> gameObjects = GameManager.GetSelfAndAllChildren(this.gameObject, false);
                        // The last entry of the child list is shown first, because animate steps
                        // backwards from it.
                        currentAnimatedObject = gameObjects[gameObjects.Count - 1];
                        currentAnimatedObject.SetActive(true);
                        this.GetComponent<SpriteRenderer>().enabled = false;
                        foreach (GameObject go in gameObjects)
                        {
                            if (go != this.gameObject)
                            {
                                go.transform.localRotation = Quaternion.Euler(Vector3.zero);
                            }
                        }
                    }
                }
            }
            if (GameManager.levelState == GameManager.LevelState.Playing)
            {
                // On the first frame of play the idle timer is reset, so a ball that sat still
                // before play is not judged stopped right away.
                if (prevLevelState != GameManager.levelState)
                {
                    lastMovedTime = Time.fixedTime;
                    isMoving = true;
                }
                if (isAlive)
                {
                    // A live ball stops being alive if it is dead, has fallen more than 50 units
                    // below shotGlassY, has stopped moving, or has outlived BallMaxLifeSpan.
                    if (isDead || (this.transform.position.y + 50f < shotGlassY) || !isMoving || (Time.time - lifeStartTime > BallMaxLifeSpan))
                    {
                        isAlive = false;
                    }
                }
                else if (!isDead && !isAlive)
                {
                    // A not-alive, not-dead ball revives only if it is above that same height, its
                    // body is absent or awake, and it moved within the last 0.3 s.
                    if (this.transform.position.y + 50f >= shotGlassY)
                    {
                        if (ballBody == null || (ballBody && !ballBody.IsSleeping()))
                        {
                            if (Time.fixedTime - lastMovedTime < 0.3f)
                            {
                                isAlive = true;
                            }
                        }
                    }
                }
            }
            // Drops the oldest sample so that at most 10 positions are kept.
            if (prevPositions.Count >= 10)
            {
                prevPositions.RemoveAt(0);
            }
            prevPositions.Add(this.transform.position);
            prevLevelState = GameManager.levelState;
        }

        if(DoesAnimate)
        {
            if(animationStartTime > 0)
            {
                animate();
            }
        }
        checkDestroy();
    }
    bool pendingDestroy = false;
    /// <summary>
    /// ChangeToCat sets pendingDestroy and then calls this. Update also calls it, for objects that
    /// reach the end of the testing path.
    /// </summary>
    void checkDestroy()
    {
        if(pendingDestroy)
        {
            pendingDestroy = false;
            Destroy(this.gameObject);
        }
    }
    /// <summary>
    /// Each time animationSpeed has elapsed, advances one entry. Reaching index 0 replaces the ball
    /// with the cat instead. With 4 entries, the steps show 2, then 1, then call ChangeToCat, so
    /// the change happens after 3 × 0.2 = 0.6 s at the default speed.
    /// </summary>
    void animate()
    {
        if (Time.time - animationStartTime >= animationSpeed)
        {
            animationStartTime = Time.time;
            if (currentAnimatedObject == null)
            {
                currentAnimatedObject = this.gameObject;
            }
            else
            {
                List<GameObject> gameObjects = GameManager.GetSelfAndAllChildren(this.gameObject, false);
                int currentIndex = gameObjects.IndexOf(currentAnimatedObject);
                currentIndex += transitionDirection;
                if (currentIndex == 0)
                {
                    ChangeToCat(currentAnimatedObject.transform.rotation, false, null);
                }
                else
                {
                    // The root object only has its sprite hidden, because deactivating it would
                    // also deactivate every child frame.
                    if (currentAnimatedObject == this.gameObject)
                    {
                        currentAnimatedObject.GetComponent<SpriteRenderer>().enabled = false;
                    }
                    else
                    {
                        currentAnimatedObject.SetActive(false);
                    }
                    currentAnimatedObject = gameObjects[currentIndex];
                    currentAnimatedObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// The impulse is the ball's velocity times the cat's total mass, applied to the body part
    /// alone. This gives the whole cat roughly the ball's velocity. The angular velocity is passed
    /// as torque unchanged.
    /// </summary>
    void accelerateCatTo(GameObject cat, Vector2 velocity, float angularVelocity)
    {
        Rigidbody2D body = GameManager.getDescendant(cat, "Cat_body").GetComponent<Rigidbody2D>();
        float bodyMass = GameManager.getTotalMass(cat);
        body.AddForce(velocity * bodyMass, ForceMode2D.Impulse);
        body.AddTorque(angularVelocity);
    }
    GameObject instCat;
    /// <summary>
    /// Spawns the cat at this position with the given rotation and carries over the ball's motion.
    /// Optionally it kills the cat or attaches it to a handle bar. It then disables the line
    /// renderer, sprites and collider, and destroys this object.
    /// </summary>
    public void ChangeToCat(Quaternion rotation, bool killOnSpawn, HandleBarCollision handlebarCollisionToConnect)
    {
        instCat = Instantiate(cat, this.transform.position, rotation);
        CatControllerScript catCont = instCat.GetComponent<CatControllerScript>();
        catCont.StartAsBall = true;
        // Start may not have run yet when Kill or animate triggers the change, so the body is
        // fetched here if missing.
        if (ballBody == null)
        {
            ballBody = this.GetComponent<Rigidbody2D>();
        }
        accelerateCatTo(instCat, ballBody.velocity, ballBody.angularVelocity);
        AliveTest catAliveTest = instCat.GetComponent<AliveTest>();
        if (catAliveTest != null)
        {
            catAliveTest.isTesting = true;
        }

        if (killOnSpawn)
        {
            catCont.KillCat(true);
        }
        if (handlebarCollisionToConnect != null)
        {
            handlebarCollisionToConnect.ForceConnectCat(instCat);
        }
        this.GetComponent<LineRenderer>().enabled = false;
        foreach (GameObject go in GameManager.GetSelfAndAllChildren(this.gameObject, true))
        {
            SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = false;
            }

            Collider2D collider2D = GetComponent<Collider2D>();
            if (collider2D != null)
            {
                collider2D.enabled = false;
            }
        }
        // The flag and the immediate call lead to the same Destroy; the flag is cleared inside
        // checkDestroy.
        pendingDestroy = true;
        checkDestroy();
    }
    public void Kill(Vector2 relativeVelocity)
    {
        // The isDead guard makes repeated calls spawn at most one cat.
        if (!isDead)
        {
            isDead = true;
            if (cat != null)
            {
                ChangeToCat(transform.rotation, true, null);
                if (instCat != null)
                {
                    // Only hits faster than 10 units/s qualify. Of those, a random 20% trigger the
                    // slow-motion follow on the cat's head, and only if the cat is on camera.
                    if (relativeVelocity.magnitude > 10)
                    {
                        if (Random.value <= 0.2f)
                        {
                            if (GameManager.IsVisibleToCamera(instCat.transform))
                            {
                                GameObject head = GameManager.getDescendant(instCat, "Cat_head");
                                if (head != null)
                                {
                                    GameManager.CameraController.SlowTimeAndFollowPlayer(0.2f, 0.7f, head, 2, 6, false, true);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Color channels run 0..1, so 150 of 255 gives a partly transparent black.
                this.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 150 / 255f);
            }
        }
    }
}
