/*
 * Turns the cat into a flung ball: init swaps the cat's pose for balling frames, Fling or
 * SetIsFlinged hands the ball to 2D physics, and animate plays the frames each frame from
 * flingStartTime. ShowGhostBallProjection fills ballPositions through Plot and places ten faint
 * ghost sprites along that path. After a Fling, FixedUpdate replays those stored positions as long
 * as justFlung holds. A collision clears justFlung, and physics then takes over. init must run
 * before the other members, so Start and SetIsFlinged call it when wasInitialized is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlingBall : MonoBehaviour
{
    private Collider2D ballCollider;
    public Rigidbody2D ballBody;
    /// <summary>
    /// Path from the last ShowGhostBallProjection call. FixedUpdate replays it after a Fling, so
    /// the ball follows the last shown projection.
    /// </summary>
    private Vector2[] ballPositions;
    /// <summary>
    /// Both the path replay and animate measure time from this value, so each Fling restarts the
    /// balling frames.
    /// </summary>
    private float flingStartTime;
    public bool justFlung = false;
    public bool isFlinged = false;

    public GameObject CatPrefab;
    public List<GameObject> CatsBallingPrefabs;

    public GameObject cat;
    public Rigidbody2D catBody;

    private List<GameObject> catsBalling;
    public List<GameObject> FurPoofPrefabs;

    //ghost balls
    public System.Collections.Generic.List<GameObject> ghostBalls = new System.Collections.Generic.List<GameObject>();

    public System.Collections.Generic.List<float> ghostBallActiveTime = new System.Collections.Generic.List<float>();

    private bool wasInitialized = false;
    private bool wasAnimating;
    public float animationSpeed = 0.2f;

    public bool ghostBallsEnabled;

    Vector2 prevPos = Vector2.zero;

    /// <summary>
    /// The first call stores the ball's starting values in GameManager.OriginalBallVariables, and
    /// later calls pass ballBody to RestoreOriginalsTo. The ten ghost balls are reused by name when
    /// they already exist in the scene.
    /// </summary>
    public void init()
    {
        wasInitialized = true;
        ballCollider = GetComponent<Collider2D>();
        ballCollider.enabled = true;
        ballBody = GetComponent<Rigidbody2D>();
        if (GameManager.OriginalBallVariables == null) { GameManager.OriginalBallVariables = new OriginalObjectVariables(this.gameObject); }
        else {  GameManager.OriginalBallVariables.RestoreOriginalsTo(ballBody); }

        if (ghostBalls.Count == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                GameObject ghostBall = GameObject.Find("GhostBall"+i.ToString());
                if (ghostBall == null)
                {
                    ghostBall = new GameObject("GhostBall" + i.ToString());
                }
                SpriteRenderer ghostBallSprite = ghostBall.GetComponent<SpriteRenderer>();
                if (ghostBallSprite == null)
                {
                    ghostBallSprite = ghostBall.AddComponent<SpriteRenderer>();
                }
                ghostBallSprite.sprite = GetComponent<SpriteRenderer>().sprite;
                ghostBallSprite.color = new Color(ghostBallSprite.color.r, ghostBallSprite.color.g, ghostBallSprite.color.b, .4f);
                ghostBall.layer = (int)GameManager.GameObjectLayers.TransparentFX;
                ghostBall.GetComponent<SpriteRenderer>().enabled = false;
                ghostBalls.Add(ghostBall);
                // Start times are staggered 0.2 s apart (0, 0.2 … 1.8), so the ghosts spread along
                // the path instead of overlapping.
                ghostBallActiveTime.Add(i * .2f);
            }
        }
        // Until it is flung, the ball is a hidden trigger that sits under the cat.
        ballCollider.isTrigger = true;
        GetComponent<SpriteRenderer>().enabled = false;
        if (cat == null) { cat = Instantiate(CatPrefab); catBody = GameManager.getDescendant(cat, "Cat_body").GetComponent<Rigidbody2D>(); }
        cat.transform.position = transform.position;
        List<GameObject> descendants = GameManager.GetSelfAndAllChildren(this.gameObject);
        // Old balling frames are removed first, so calling init again does not stack duplicate
        // children.
        foreach (GameObject descendant in descendants) { if (descendant != this.gameObject) { Destroy(descendant); } }
        foreach (GameObject catBallPrefab in CatsBallingPrefabs)
        {
            var newBallingPrefab = Instantiate(catBallPrefab);
            newBallingPrefab.transform.position = transform.position;
            newBallingPrefab.transform.parent = transform;
            // The frames start inactive, and animate turns them on one at a time.
            newBallingPrefab.SetActive(false);

        }
    }


    private void Start()
    {
        if (!wasInitialized) { init(); }
    }

    private void Update()
    {
        animate();
    }

    private void animate()
    {
        // A disabled collider means no ball is in play, so no frames are shown.
        if (!ballCollider.enabled) { return; }
        float currentTime = Time.time;
        float animationTime = currentTime - flingStartTime;
        
        if (animationTime < (animationSpeed * CatsBallingPrefabs.Count))
        {
            wasAnimating = true;
            int curIndex = (int)Mathf.Floor(animationTime / animationSpeed);
            curIndex += 1; //because we start with ball
            // The indexing counts on this list holding the ball first, followed by the balling
            // frames in the order init created them.
            List<GameObject> descendants = GameManager.GetSelfAndAllChildren(this.gameObject);
            // Example: with animationSpeed 0.2 and three frames, t = 0.45 gives floor(2.25) + 1 =
            // 3, the third frame. The previous frame (index 2) is then hidden.
            GameObject curFrame = descendants[curIndex];
            if (!curFrame.activeSelf)
            {
                // The first frame replaces the ball's own sprite rather than an earlier child.
                if (curIndex == 1) { GetComponent<SpriteRenderer>().enabled = false; }
                else { descendants[curIndex - 1].SetActive(false);  }
                curFrame.SetActive(true);
            }
        }
        else if (wasAnimating)
        {
            // wasAnimating makes this cleanup run only once, when the animation ends: the last
            // frame is hidden and the ball sprite shows again.
            wasAnimating = false;
            List<GameObject> descendants = GameManager.GetSelfAndAllChildren(this.gameObject);
            descendants[CatsBallingPrefabs.Count].SetActive(false);
            GetComponent<SpriteRenderer>().enabled = true;
        }
        
    }

    private void disableAllBallingPrefabs()
    {
        List<GameObject> descendants = GameManager.GetSelfAndAllChildren(this.gameObject);
        foreach (GameObject descendant in descendants) 
        { if (descendant != this.gameObject && descendant.activeSelf) 
            { descendant.SetActive(false); } }
    }

    /// <summary>
    /// Puts the ball into flight like Fling but applies no force and leaves justFlung unchanged, so
    /// no path is replayed.
    /// </summary>
    public void SetIsFlinged()
    {
        if (!wasInitialized) { init(); }
        isFlinged = true;
        disableAllBallingPrefabs();
        if (cat != null) { Destroy(cat); }
        GetComponent<SpriteRenderer>().enabled = true;
        ballCollider.enabled = true;
        ballCollider.isTrigger = false;
        ballBody.bodyType = RigidbodyType2D.Dynamic;
        var aliveTest = GetComponent<AliveTest>();
        aliveTest.enabled = true;
        aliveTest.isTesting = true; aliveTest.lifeStartTime = Time.time;
    }

    public void Fling(Vector2 force, float torque, bool startDead = false)
    {
        if (cat != null) 
        {
            // The ball jumps to the cat's body before the cat is destroyed, so the flight starts
            // where the cat was.
            ballBody.position = catBody.position;
            Destroy(cat); }
        GetComponent<SpriteRenderer>().enabled = true;
        ballCollider.enabled = true;
        ballCollider.isTrigger = false;
        ballBody.bodyType = RigidbodyType2D.Dynamic;

        ballBody.AddForce(force);
        // Torque is scaled by the same sub-step, fixedDeltaTime/8, that Plot uses.
        ballBody.AddTorque(torque*Time.fixedDeltaTime/8.0f, ForceMode2D.Impulse);
        // FixedUpdate counts path samples from this time, and skips its first step again.
        flingStartTime = Time.fixedTime;
        justFlung = true;
        // Clearing prevPos stops the first replayed step from taking a velocity from an old
        // position.
        prevPos = Vector2.zero;
        var aliveTest = GetComponent<AliveTest>();
        aliveTest.enabled = true;
        aliveTest.isTesting = true; aliveTest.lifeStartTime = Time.time;
        // startDead still launches the ball, then kills it through AliveTest using the same force.
        if (startDead) { aliveTest.Kill(force);  }
    }

    private void FixedUpdate()
    {

        if (justFlung && ballPositions != null)
        {
            // Each physics step moves eight samples through the path. Example: with fixedDeltaTime
            // 0.02, after 0.1 s the index is 0.1/0.0025 = 40.
            int index = (int)((Time.fixedTime - flingStartTime)/(Time.fixedDeltaTime/8.0f));
            // Past the end of the path (1000 samples, 2.5 s at fixedDeltaTime 0.02), the replay
            // stops and physics moves the ball freely.
            if (index > ballPositions.Length - 1) { justFlung = false; return; }
            ballBody.position = ballPositions[index];
            if (prevPos != Vector2.zero) 
            {
                var pseudoVelocity = ((ballBody.position-prevPos)/(Time.fixedDeltaTime));
                // The velocity is set from the displacement over a full physics step. The body
                // then keeps matching motion when the replay stops or a collision ends it.
                ballBody.velocity = pseudoVelocity;
            }
            prevPos = ballBody.position;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Any contact ends the path replay.
        justFlung = false;
        // Only impacts faster than 10 units per second spawn fur, one instance of each
        // FurPoofPrefabs entry.
        if (collision.relativeVelocity.magnitude > 10f)
        {
            foreach (var prefab in FurPoofPrefabs)
            {
                ObjectPool.GetNewHairBall(prefab, transform.position, transform.rotation);
            }
        }
    }

    public void ShowGhostBallProjection(Vector2 velocity)
    {
        // The path is recomputed on every call from the ball's current position.
        ballPositions = Plot(ballBody, (Vector2)ballBody.transform.position, velocity, 1000);
        for (int i=0; i < ghostBalls.Count; i++)
        {
            ghostBallActiveTime[i] += Time.deltaTime;
            // Each ghost cycles through 2 seconds, then starts again at the path's beginning.
            if (ghostBallActiveTime[i] > 2.0f)
            {
                ghostBallActiveTime[i] = 0;
            }
            // 500 samples per second maps the 2-second cycle onto the 1000 plotted positions. The
            // next line clamps to the end if the path is shorter.
            int curIndex = (int)(ghostBallActiveTime[i] * 500);
            if (curIndex >= ballPositions.Length) { curIndex = ballPositions.Length - 1; }
            ghostBalls[i].transform.position = (Vector3)ballPositions[curIndex];

        }
    }

    public void enableGhostBalls(bool doEnable)
    {
        ghostBallsEnabled = doEnable;
        // The loop assumes init has created exactly ten ghost balls.
        for (int i=0; i<10; i++)
        {
            ghostBalls[i].GetComponent<SpriteRenderer>().enabled = ghostBallsEnabled;
        }
    }

    //most of this function is taken from 
    //https://forum.unity.com/threads/simulate-rigidbody-physics-forward-in-time.1062333/

    //note that this calls it with 8x the force (and then it corrects)
    //because of the difference between fixedUpdate and ActualPhysics

    //solution found from
    //https://answers.unity.com/questions/1050715/how-can-i-increase-the-fixedupdate-calls-per-secon.html

    public static Vector2[] Plot(Rigidbody2D rigidbody, Vector2 pos, Vector2 velocity, int steps)
    {
        // Entry 0 is the position after one sub-step, not the starting position.
        Vector2[] results = new Vector2[steps];

        float timestep = Time.fixedDeltaTime/8.0f;
        // Gravity is taken as a change of displacement per sub-step (acceleration × dt²). Example:
        // with gravity −9.81, scale 1 and dt 0.0025, that is about −6.1e-5 per step.
        Vector2 gravityAccel = Physics2D.gravity * rigidbody.gravityScale * timestep * timestep;

        // Drag shrinks the displacement by a fixed factor each sub-step. With drag 0 the factor is
        // 1.
        float drag = 1f - timestep * rigidbody.drag;
        Vector2 moveStep = velocity * timestep;
        for (int i = 0; i < steps; ++i)
        {
            moveStep += gravityAccel;
            moveStep *= drag;
            pos += moveStep;
            results[i] = pos;
        }

        return results;
    }
}
