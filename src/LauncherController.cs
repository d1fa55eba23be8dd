/*
 * Runs a slingshot launcher. While this launcher is the start launcher, Update loads a new ball
 * once the cooldown has passed and balls remain; when none remain, it checks whether the level has
 * failed. handleControls then turns pointer drags into a stretch: a hinge joint on the cat's foot
 * is pulled toward the drag, and the rope's link sprites are swapped for one stretched rubber
 * band. On release, flingBall launches the ball with the same clamped force the preview used.
 * loadLauncher also takes start status from every other launcher and unloads them, so the
 * loaded-ball fields and GameManager.numBalls are shared state between launchers.
 */
using System;
using UnityEngine;

public class LauncherController : MonoBehaviour
{
    FlingyCatsController flingyCatsController;
    LauncherProperties launcherProperties;

    bool canMove;
    GameObject FlingAnchor;
    GameObject FlingHandlebar;
    HandleBarCollision flingHandlebarCollision;

    StandardRopeScript ropeScript;

    GameObject rubberBand;
    GameObject rubberBandTopKnot;
    bool wasDragging;

    /// <summary>
    /// This class sets it only in flingBall and never clears it.
    /// </summary>
    public bool justFlung;
    /// <summary>
    /// Created on the first drag frame in handleControls. Its connectedAnchor is moved on every
    /// drag frame, and this class destroys it only when a release falls short of
    /// minimumStretchDistance.
    /// </summary>
    HingeJoint2D stretchJoint;
    Vector2 stretchJointStartPosition;
    /// <summary>
    /// Rest distance from the anchor to the handlebar. The drag target sits this far from the
    /// anchor plus 5% of the clamped drag length.
    /// </summary>
    float startRadius;

    public bool isLoaded;
    GameObject loadedBall;
    Rigidbody2D loadedBallBody;
    FlingBall loadedFlingBall;

    /// <summary>
    /// Starting far in the past makes the cooldown test in Update pass at once. For example, at
    /// time 0 with a 1.5 s cooldown, 0 - (-10) = 10 &gt;= 1.5, so the first ball loads on the first
    /// frame.
    /// </summary>
    float flingStartTime = -10;

    AudioSource audioSource;

    public bool launcherDisabled;

    public bool doCheckIfGameOver = true;

    /// <summary>
    /// When true, flingBall leaves GameManager.numBalls unchanged.
    /// </summary>
    public bool unlimitedBalls;

    /// <summary>
    /// Returns null whenever the launcher is unloaded, because loadedBall still points at the last
    /// flung ball after isLoaded is cleared.
    /// </summary>
    public GameObject GetLoadedBall()
    {
        if (!isLoaded)
        {
            return null;
        }
        return loadedBall;
    }

    // Start is called before the first frame update
    void Start()
    {
        flingyCatsController = GameObject.FindObjectOfType<FlingyCatsController>();
        launcherProperties = GetComponent<LauncherProperties>();
        // These lookups are by child name, so the prefab needs a FlingScaffold with a
        // StandardRopeScript and, under it, a Handlebar with a HandleBarCollision.
        FlingAnchor = GameManager.getDescendant(this.gameObject, "FlingScaffold");
        ropeScript = FlingAnchor.GetComponent<StandardRopeScript>();
        FlingHandlebar = GameManager.getDescendant(FlingAnchor, "Handlebar");
        flingHandlebarCollision = FlingHandlebar.GetComponent<HandleBarCollision>();
        startRadius = Vector2.Distance(FlingAnchor.transform.position, FlingHandlebar.transform.position);
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // A launcher that is not the start launcher does nothing per frame, even if it is loaded.
        if (launcherProperties.IsStartLauncher)
        {
            if (GameManager.numBalls > 0 )
            {
                if (!isLoaded)
                {
                    // Cooldown, measured from the last fling. flingBall records that time from
                    // Time.fixedTime, while this test reads Time.time.
                    if (Time.time - flingStartTime >= launcherProperties.TimeBetweenFlings)
                    {
                        // Spawns a fresh ball (null existing ball) and attaches its cat to the
                        // handlebar.
                        loadLauncher(true, null);                        
                    }
                }
            }
            else if (GameManager.numBalls <= 0 && (GameManager.levelState == GameManager.LevelState.Playing || GameManager.levelState == GameManager.LevelState.Failure))
            {
                // Reached only once balls have run out and the level is Playing or already
                // Failure.
                checkIfGameOver();
            }

            // Runs every frame, even with no balls left, so a loaded ball can still be dragged and
            // released.
            handleControls();
        }
    }

    /// <summary>
    /// Sets Failure unless some Player-tagged object still counts as alive. It counts if it has an
    /// AliveTest reporting isAlive, or if it is the player-1 cat, not dead and still hanging on a
    /// handlebar. With no Player objects at all, failure is set.
    /// </summary>
    private void checkIfGameOver()
    {
        if (!doCheckIfGameOver)
        {
            return;
        }

        bool enableFailure = true;

        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in players)
        {
            AliveTest pat = player.GetComponent<AliveTest>();
            if (pat != null && pat.isAlive)
            {
                enableFailure = false;
                break;
            }

            CatControllerScript ccs = player.GetComponent<CatControllerScript>();
            if (ccs != null && ccs.isPlayer1 && !ccs.isDead && ccs.ConnectedHandleBar != null)
            {
                enableFailure = false;
                break;
            }
        }

        if (enableFailure)
        {
            GameManager.levelState = GameManager.LevelState.Failure;
        }
        
    }

    /// <summary>
    /// canMove is reset each frame and is granted only while loaded, unpaused, not over the pause
    /// button, Playing, and not disabled.
    /// </summary>
    private void handleControls()
    {
        canMove = false;
        if (isLoaded)
        {
            if (!GameManager.isPaused && !GameManager.pointerOverPause && GameManager.levelState == GameManager.LevelState.Playing && !launcherDisabled)
            {
                canMove = true;
                // Keeps the ball static for as long as it can be controlled, so physics does not
                // move it during the stretch.
                loadedBallBody.bodyType = RigidbodyType2D.Static;
            }

            if (canMove)
            {
                if (flingyCatsController == null)
                {
                    flingyCatsController = GameObject.FindObjectOfType<FlingyCatsController>();
                }

                // The release is detected as a falling edge: wasDragging is set while dragging, so
                // the release branch runs exactly once, on the first frame after Dragging turns
                // false.
                if (flingyCatsController.Dragging)
                {
                    wasDragging = true;
                    if (stretchJoint == null)
                    {
                        // The joint is added to the cat's right foot, at (0, -0.14) in the foot's
                        // local space. Auto-configure is off and no body is connected, so
                        // connectedAnchor is the world point the foot is pulled toward.
                        GameObject foot = GameManager.getDescendant(loadedFlingBall.cat, "Cat_foot right");
                        stretchJoint = foot.AddComponent<HingeJoint2D>();
                        stretchJoint.anchor = new Vector2(0, -0.14f);
                        stretchJoint.autoConfigureConnectedAnchor = false;
                        stretchJointStartPosition = stretchJoint.connectedAnchor;
                    }

                    loadedFlingBall.ballBody.transform.position = loadedFlingBall.catBody.transform.position;

                    // Points from the current pointer back to where the drag started, so the
                    // launch goes opposite to the pull.
                    Vector2 dragVector = flingyCatsController.DragStartPosition - flingyCatsController.DragPosition;

                    // With the default properties, a drag of length 2 gives 600, plus 300 = 900,
                    // which is kept. A drag of 6 gives 1800 + 300 = 2100, which is clamped to
                    // 2000. A zero drag stays at zero, because its normalized vector is zero.
                    Vector2 launchForce = dragVector * launcherProperties.flingForce;
                    launchForce += launchForce.normalized * launcherProperties.minFlingForce;
                    if (launchForce.magnitude > launcherProperties.maxFlingForce)
                    {
                        launchForce = launchForce.normalized * launcherProperties.maxFlingForce;
                    }

                    // Converts the force into the velocity one physics step would give, used only
                    // for the ghost preview. For example, 900 × 0.02 / mass 2 = 9 units/s.
                    launchForce *= Time.fixedDeltaTime;

                    Vector2 startVelocity = launchForce / loadedBallBody.mass;

                    //line up the predict ghost collider                     
                    loadedFlingBall.ShowGhostBallProjection(startVelocity);

                    // This clamp comes after the force has been computed, so it limits only the
                    // visual stretch, not the launch strength.
                    if (dragVector.magnitude > launcherProperties.maxDragDist)
                    {
                        dragVector *= launcherProperties.maxDragDist / dragVector.magnitude;
                    }

                    // At the 2.7 clamp with the default properties, the foot target sits 0.135
                    // beyond startRadius.
                    float deltaDist = dragVector.magnitude * .05f;
                    Vector2 dragDir = dragVector.normalized;
                    // A zero drag has no direction. Falling back to straight up places the target
                    // startRadius directly below the anchor.
                    if (dragDir.magnitude <= 0)
                    {
                        dragDir = new Vector2(0, 1);
                    }

                    Vector2 dragStickVector = dragDir * (startRadius + deltaDist);
                    // Anchor minus the start-ward direction puts the target on the pointer's side
                    // of the anchor, so the foot follows the pull.
                    stretchJoint.connectedAnchor = new Vector2(FlingAnchor.transform.position.x, FlingAnchor.transform.position.y) - dragStickVector;

                    // Built only on the first drag frame. Every child of the scaffold whose name
                    // contains "link" or "knot" must have a SpriteRenderer, or this loop throws.
                    if (rubberBand == null)
                    {
                        //hide links and knot render
                        GameObject[] pieces = GameManager.GetSelfAndAllChildren(FlingAnchor, true).ToArray();
                        foreach (GameObject piece in pieces)
                        {
                            if (piece.name.ToLower().Contains("link") || piece.name.ToLower().Contains("knot"))
                            {
                                piece.GetComponent<SpriteRenderer>().enabled = false;
                            }
                        }

                        rubberBand = new GameObject("rubberBand");
                        SpriteRenderer sr = rubberBand.AddComponent<SpriteRenderer>();
                        sr.sprite = launcherProperties.RubberbandSprite;
                        rubberBand.transform.parent = FlingAnchor.transform;
                        rubberBand.layer = FlingAnchor.layer;
                        // The band (order 10) draws over the new top knot (order 9).
                        sr.sortingOrder = 10;

                        rubberBandTopKnot = new GameObject("rubberBandTopKnot");
                        SpriteRenderer knotSr = rubberBandTopKnot.AddComponent<SpriteRenderer>();
                        knotSr.sprite = ropeScript.TopKnot;
                        rubberBandTopKnot.transform.parent = FlingAnchor.transform;
                        rubberBandTopKnot.layer = FlingAnchor.layer;
                        knotSr.sortingOrder = 9;
                    }
                    // The band spans from the rope's top knot point (the anchor plus its offset)
                    // to the handlebar. It is centred at their midpoint, with its up axis along
                    // the span.
                    var position = FlingAnchor.transform.position + ropeScript.TopKnotPosition;

                    rubberBand.transform.position = (position + FlingHandlebar.transform.position) * .5f;
                    rubberBand.transform.up = position - FlingHandlebar.transform.position;

                    rubberBandTopKnot.transform.position = position;
                    rubberBandTopKnot.transform.up = rubberBand.transform.up;

                    var diff = position - FlingHandlebar.transform.position;
                    // The ratio of the span to the sprite's full height. For example, a span of 2
                    // on a sprite 1 unit tall gives a y scale of 2 and an x scale of 0.5, so the
                    // band thins as it stretches.
                    var factor = diff.magnitude / (launcherProperties.RubberbandSprite.bounds.extents.y * 2);
                    rubberBand.transform.localScale = new Vector3(1 / factor, factor, 1);
                }
                else if (wasDragging)
                {
                    //fling
                    wasDragging = false;
                    // A short release does not fling: the joint is removed and the ball stays
                    // loaded. The rope sprites are restored in both cases.
                    if (Vector2.Distance(flingyCatsController.DragPosition, flingyCatsController.DragStartPosition) >= launcherProperties.minimumStretchDistance)
                    {
                        flingBall();
                    }
                    else
                    {
                        Destroy(stretchJoint);
                        stretchJoint = null;
                    }

                    BringLinksBack();
                }
            }

            //handle ghost balls
            float DistBetweenDrag = Vector2.Distance(flingyCatsController.DragStartPosition, flingyCatsController.DragPosition);
            //dragging and showing ghost balls
            if (canMove && !loadedFlingBall.ghostBallsEnabled && flingyCatsController.Dragging && DistBetweenDrag >= launcherProperties.minimumStretchDistance)
            {
                // Shown once when the drag first crosses the threshold. The ghostBallsEnabled
                // guard keeps the stretch sound, with random pitch and volume, from repeating
                // every frame.
                loadedFlingBall.enableGhostBalls(true);
                audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                audioSource.PlayOneShot(launcherProperties.StretchSound, UnityEngine.Random.Range(0.5f, 1f));
            }
            else if (loadedFlingBall.ghostBallsEnabled) 
            {
                //not dragging but have ghost balls showing
                if (!flingyCatsController.Dragging || DistBetweenDrag < launcherProperties.minimumStretchDistance)
                {
                    // Hidden when the pointer is released or pulled back under the threshold.
                    loadedFlingBall.enableGhostBalls(false);
                }                
            }
        }
    }

    /// <summary>
    /// Does nothing if already loaded. forceConnectCat attaches the ball's cat to the handlebar and
    /// disables the ball's collider.
    /// </summary>
    public void loadLauncher(bool forceConnectCat, GameObject existingBall)
    {
        if (isLoaded)
        {
            return;
        }

        isLoaded = true;
        if (existingBall == null)
        {
            loadedBall = Instantiate(flingyCatsController.RubberBallPrefab);
            // Named after the ball count at load time.
            loadedBall.name = "RubberBall" + GameManager.numBalls;
        }
        else
        {
            loadedBall = existingBall;
            // A reused ball adds one to the count, which the decrement in flingBall later cancels
            // unless unlimitedBalls is set.
            GameManager.numBalls += 1;
        }
       
        //if is alive is on, it will register startling catbodies
        AliveTest aliveTest = loadedBall.GetComponent<AliveTest>();
        aliveTest.enabled = false;
        loadedBallBody = loadedBall.GetComponent<Rigidbody2D>();
        loadedBallBody.bodyType = RigidbodyType2D.Static;
        // The ball is parked static on the handlebar, and init runs before its cat is read for the
        // force-connect.
        loadedBall.transform.position = FlingHandlebar.transform.position;

        loadedFlingBall = loadedBall.GetComponent<FlingBall>();
        loadedFlingBall.init();

        if (forceConnectCat)
        {
            flingHandlebarCollision.ForceConnectCat(loadedFlingBall.cat);
            Collider2D ballCollider = loadedBall.GetComponent<Collider2D>();
            ballCollider.enabled = false;
        }

        //handle setting to a new start launcher
        if (!launcherProperties.IsStartLauncher)
        {
            // Promotes this launcher. Every other launcher loses start status, and any loaded one
            // is marked unloaded, has its rope restored, and has its ball and cat destroyed.
            LauncherProperties[] lProps = GameObject.FindObjectsOfType<LauncherProperties>();
            foreach (LauncherProperties lProp in lProps)
            {
                if (lProp != launcherProperties)
                {
                    lProp.IsStartLauncher = false;
                    LauncherController lController = lProp.GetComponent<LauncherController>();
                    if (lController.isLoaded)
                    {
                        //bring back the links as if it was fire (since inactive)
                        lController.isLoaded = false;
                        lController.BringLinksBack();

                        //ball and cat placed in original spot, destroy
                        FlingBall fb = lController.loadedFlingBall;
                        if (fb != null)
                        {
                            if (fb.cat != null)
                            {
                                Destroy(fb.cat);
                            }

                            //destroy ball
                            Destroy(fb.gameObject);
                        }
                    }
                }
            }

            //now set this one to the default one
            launcherProperties.IsStartLauncher = true;
        }

    }

    void enableHandleBarAndAnchorColliders(bool enable)
    {
        BoxCollider2D handleBox = FlingHandlebar.GetComponent<BoxCollider2D>();
        handleBox.enabled = enable;

        //disable while being thrown so it doesn't hit the handle bar
        if (!enable)
        {
            // The handlebar ignores collisions for the same span as the cooldown, for example 1.5
            // s after a fling.
            flingHandlebarCollision.ignoreCollisionUntil = Time.time + launcherProperties.TimeBetweenFlings;            
        }
    }
    /// <summary>
    /// Public, so it can be called from outside a drag. startDead is passed to Fling and also
    /// silences the fling sound.
    /// </summary>
    public void flingBall(bool startDead = false)
    {
        enableHandleBarAndAnchorColliders(false);
        // Takes the same minimum and maximum as the preview, so the flight follows the ghost
        // projection.
        Vector2 dragVector = flingyCatsController.DragStartPosition - flingyCatsController.DragPosition;

        Vector2 launchForce = dragVector * launcherProperties.flingForce;
        launchForce += launchForce.normalized * launcherProperties.minFlingForce;
        if (launchForce.magnitude > launcherProperties.maxFlingForce)
        {
            launchForce = launchForce.normalized * launcherProperties.maxFlingForce;
        }
        // Fling receives the force before the per-step scaling the preview applied.
        loadedFlingBall.Fling(launchForce, launcherProperties.flingTorque, startDead);

        if (!unlimitedBalls)
        {
            GameManager.numBalls -= 1;
        }
        flingStartTime = Time.fixedTime;
        justFlung = true;
        // Unloading lets Update load the next ball once the cooldown has passed.
        isLoaded = false;

        if (!startDead)
        {
            // The volume is the force as a fraction of the maximum. For example, 900 / 2000 plays
            // at 0.45.
            audioSource.PlayOneShot(launcherProperties.FlingSound, launchForce.magnitude / launcherProperties.maxFlingForce);
        }
    }

    private void BringLinksBack()
    {
        Destroy(rubberBand);
        Destroy(rubberBandTopKnot);
        // Only rubberBand is nulled, because it alone decides whether the next drag rebuilds both
        // objects.
        rubberBand = null;

        GameObject[] pieces = GameManager.GetSelfAndAllChildren(FlingAnchor, true).ToArray();
        foreach (GameObject piece in pieces)
        {
            if (piece.name.ToLower().Contains("link") || piece.name.ToLower().Contains("knot"))
            {
                piece.GetComponent<SpriteRenderer>().enabled = true;
            }
        }
    }
}
