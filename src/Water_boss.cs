using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Water_boss : MonoBehaviour
{

    /// <summary>
    /// Controls the animated water boss: its paths, attacks, hits and death.
    /// </summary>

    ///============================================
    /// Fields
    /// 

    /// Current hit count for the boss (set to -1 to get the boss to swim a couple
    /// of times around before being hit).
    /// The boss subsequently descends off the screen after hit 3.
    public int numHits = -1;

    /// The last time the boss was hit.
    public float lastHitTime = -1f;

    /// How long the boss stays angry after being hit, following the after hit paths.
    public float afterHitAngryTime = 10;

    /// Path points for the boss to travel.  THis is an arbitrary collection built
    /// at runtime, depending on state
    private List<GameObject> pathPoints = new List<GameObject>();

    /// the intro path points (swimming around before boss starts spitting)
    public List<GameObject> IntroPathPoints;

    /// List of path points for when the boss appears from offscreen for the 1st time.
    public List<GameObject> FirstPathPoints;

    /// List of path points for when the boss appears from offscreen for the 2nd time.
    public List<GameObject> SecondPathPoints;

    /// List of path points for when the boss appears from offscreen for the 3rd time.
    public List<GameObject> ThirdPathPoints;

    /// current speed of the boss
    private float curSpeed = 0.1f;

    /// Current rotational speed of the boss
    private float rotationSpeed = 1;

    /// animation for the boss swimming.
    private string swimAnimation = "Base Layer.Water_boss_swim";
    private string swimLightAnimation = "Base Layer.Water_boss_swim_light";
    private string backStrokeAnimation = "Base Layer.Water_boss_backstroke";
    private string flailingAnimation = "Base Layer.Water_boss_flailing";
    private string roarAnimation = "Base Layer.Water_boss_roar";
    private string openMouthAnimation = "Base Layer.Water_boss_open_mouth";
    private string hitAnimation = "Base Layer.Water_boss_hit";
    private string swimAndBiteAnimation = "Base Layer.Water_boss_swim_and_bite";

    private string currentAnimation = "";

    /// flag that tells the boss object that it was just hit.
    private bool wasJustHit;

    private Color bossColor = Color.white;

    /// After hit path points that are chosen at random.
    public List<GameObject> AfterHitPathPoints;

    /// Index into current array of AfterHitPathPoints.  The reason to set this
    /// an index is to remove that particular after hit, since gameobjects aren't
    /// cloned and reused.
    int afterHitPathPointsIndex = -1;

    /// Prefab used for boss spting it's puffers.
    public GameObject PufferPrefab;

    /// Prefab used for boss spitting a radioactive ball.
    public GameObject RadiactiveBallPrefab;

    public GameObject RadioactivePukePoints;

    public GameObject RadioactivePukePointsPier;

    /// <summary>
    /// AudioSource used to play Spit, BiteHit and BiteMiss.
    /// </summary>
    AudioSource audioSource;

    public AudioClip Roar;
    public AudioClip BiteMiss;
    public AudioClip BiteHit;
    public AudioClip Pain1;
    public AudioClip Pain2;
    public AudioClip Pain3;
    public AudioClip Explode;
    public AudioClip Spit;
    public GameObject BossExplosionPrefab;
    public GameObject WaterBubblePrefab;

    private GameObject head; // head object for the boss.
    private GameObject jaw; // jaw object for the boss.
    private GameObject spitLocation; // location in head object where spit comes from

    /// current point along the path objects that is being moved
    /// towards.
    public int currentPoint = 0;

    /// Time at current path point.
    private float timeAtCurrentPoint;

    /// Whether the boss will shoot puffers when it reaches the point (build
    /// up to doShoot so it can be determined if shooting when path point is reached.
    private bool doShoot;
    
    /// The bosspathpointvars of the current path point.  This properties dictates
    /// the objects shot, shot velocity, speed and rotation speed
    BossPathPointVars currentBossPathPointVars;

    /// reference to the animator of the boss.
    Animator animator;

    private bool wasYRotated = false;

    /// The time the boss last bit something.
    float bitTime;

    /// Whether the current path still starts with the previous start point,
    /// which is dropped once the boss has moved past it.
    bool firstTimeAround = false;
        
    /// Number of paths loaded since the boss was last hit.
    int numTimesOnCurrentHit = 0;

    /// attack launcher.
    LauncherProperties attackLauncher;

    /// Launcher used when the boss is at the pier and is in place to where
    /// the attack launcher can't hit him.
    LauncherProperties pierLauncher;

    /// Launcher that is currently active.
    LauncherProperties currentLauncher;

    /// Time that the current launcher was available.   Used to fire some dialog
    /// about being stuck on it.
    float timeStartedOnCurrentLauncher;

    /// dialog panel object for cat to get sassy with.
    GameObject dialogPanel;

    /// dialog script to play sassy things.
    DialogScript dialogScript;

    /// Last time that the cat spoke something sassy about the launcher not working.
    float timeLastSpoke = 0;

    /// Whether the boss is currently frozen.
    bool frozen = false;

    // number of things in the jaw.
    int numInJaw = 0;

    // Start is called before the first frame update
    void Start()
    {
        head = GameManager.getDescendant(gameObject,"Water_monster_boss_head");
        jaw = GameManager.getDescendant(gameObject, "Water_monster_boss_jaw");
        spitLocation = GameManager.getDescendant(head, "SpitLocation");
        animator = GetComponent<Animator>();
        loadPathPoints();
        gameObject.transform.position = pathPoints[currentPoint].transform.position;

        audioSource = GetComponent<AudioSource>();

        // the two launchers used to shoot balls.
        LauncherProperties[] launchers = FindObjectsOfType<LauncherProperties>();
        foreach(LauncherProperties props in launchers){
            if(props.name =="PierLauncher"){
                pierLauncher = props;
            }
            else{
                attackLauncher = props;
                currentLauncher = attackLauncher;
            }
        }
        // The fight starts here, so the time on the first launcher counts from now.
        timeStartedOnCurrentLauncher = Time.time;

        var scoreCanvas = GameObject.Find("ScoreCanvas");

        dialogPanel = GameManager.getDescendant(scoreCanvas, "DialogPanel");
        dialogScript = dialogPanel.GetComponent<DialogScript>();
    }

    /// <summary>
    /// Builds the path that the boss is on.  An arbitrary collection of path
    /// points are constructed from a list of path objects that get chosen from, based
    /// upon the current state of the boss.  The endpoints of the boss are the numbers
    /// of actual path points that the boss will use.  These path points will contain
    /// a BossPathPointVars object that determine properties of the boss actions at
    /// that point in time.
    /// </summary>
    private void loadPathPoints()
    {
        // The point being moved toward becomes the first point of the new path, so the boss
        // continues from where it is.
        GameObject startPoint = pathPoints.Count > 0 ? pathPoints[currentPoint] : null;
        GameObject endPoint = null;
        currentPoint = 0;

        // While still angry from a hit, the same randomly chosen after-hit path repeats until the
        // anger time runs out.
        if (lastHitTime > 0 && Time.time - lastHitTime < afterHitAngryTime)
        {
            if (afterHitPathPointsIndex < 0)
            {
                afterHitPathPointsIndex = Random.Range(0, AfterHitPathPoints.Count);
            }
            endPoint = AfterHitPathPoints[afterHitPathPointsIndex];
        }
        else
        {
            // if there's a place to remove the hit path points, do it now,
            // since we're not using them for their intended purpose.
            if (afterHitPathPointsIndex >= 0)
            {
                // The used after-hit path is removed so later hits pick a different one; with the
                // list empty, Random.Range returns 0 and the index lookup throws.
                AfterHitPathPoints.RemoveAt(afterHitPathPointsIndex);
                afterHitPathPointsIndex = -1;
            }

            switch (numHits)
            {
                case -1:
                    if (IntroPathPoints != null && IntroPathPoints.Count > 0)
                    {
                        endPoint = IntroPathPoints[0];
                    } else
                    {
                        // With no intro path the boss goes straight to the first-hit paths on the
                        // next load; this load has no end point, so the path holds only the start
                        // point.
                        numHits++;
                    }
                    break;
                case 0:
                    endPoint = FirstPathPoints[Random.Range(0, FirstPathPoints.Count)];
                    break;
                case 1:
                    endPoint = SecondPathPoints[Random.Range(0, SecondPathPoints.Count)];
                    break;
                case 2:
                    endPoint = ThirdPathPoints[Random.Range(0, ThirdPathPoints.Count)];
                    break;
                default:
                    break;
            }
            numTimesOnCurrentHit++;
        }

        pathPoints = new List<GameObject>();
        // Only on the first load, with no earlier path, is a start point made at the current
        // position.
        if (startPoint == null)
        {
            startPoint = new GameObject("StartPoint");
            startPoint.transform.position = this.transform.position;
            BossPathPointVars bossPathPointVars = startPoint.AddComponent<BossPathPointVars>();
            bossPathPointVars.animationSpeed = 1;
            bossPathPointVars.BossAnimation = BossPathPointVars.BossAnimations.Swim;
            bossPathPointVars.speed = .12f;
        }
        if (startPoint != null)
        {
            pathPoints.Add(startPoint);
            firstTimeAround = true;
        }
        if (endPoint != null)
        {
            // The end point object is only a container; its children, in order, are the path
            // points.
            var children = GameManager.GetSelfAndAllChildren(endPoint, false);
            foreach (GameObject child in children)
            {
                if(child != endPoint)
                {
                    pathPoints.Add(child);
                }
            }
        }        
    }

    private void setBossColor(Color color)
    {
        var sprites = GameManager.GetSelfAndAllChildren(gameObject, true);
        foreach(GameObject sprite in sprites)
        {
            SpriteRenderer renderer = sprite.GetComponent<SpriteRenderer>();
            if(renderer != null)
            {
                renderer.color = color;
            }
        }
    }

    private void FixedUpdate()
    {
        if (frozen) return;

        // Death sequence: 3 marks the hit that kills, 4 sinks and fades, 5 waits after the
        // break-apart, 6 is done.
        if(numHits == 3)
        {            
            numHits = 4;
            animator.SetBool("isDead", true);
            
            if(EZCameraShake.CameraShaker.Instance!=null)
                EZCameraShake.CameraShaker.Instance.ShakeOnce(.8f, 10, 1, 3);
        } else
        {
            if (numHits == 4)
            {
                float yDepth = gameObject.transform.position.y;
                // Above a depth of -27 the boss keeps cycling path points above that depth, then
                // just sinks straight down.
                if (yDepth > -27)
                {
                    Vector3 point = pathPoints[currentPoint].transform.position;
                    if (point.y > -27)
                    {
                        if (currentPoint == pathPoints.Count - 1)
                        {
                            currentPoint = 0;
                        }
                        else
                        {
                            currentPoint++;
                        }
                        point = pathPoints[currentPoint].transform.position;
                    }

                    gameObject.transform.position = Vector2.MoveTowards(transform.position, point, curSpeed * 4);
                }
                else {
                    curSpeed = .01f;
                    // once below the path points, have him sink down in the water!
                    gameObject.transform.position = Vector2.MoveTowards(transform.position, new Vector2(transform.position.x, transform.position.y - 1), curSpeed * 4);
                }

                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, 0, -180), rotationSpeed*4);

                // Fades red and blue out over 2.5 s from the last hit, turning the boss green;
                // past 2.5 s the components go negative.
                float timeSinceHit = Time.time - lastHitTime;
                float val = timeSinceHit / 2.5f;
                bossColor = new Color(1-val, 1, 1-val);
                setBossColor(bossColor);

                // After 2.5 s parts with rigidbodies are detached and flung apart; detaching all
                // first keeps the second pass from moving parts that are still parented.
                if (timeSinceHit > 2.5f)
                {
                    numHits++;
                    animator.enabled = false;

                    var children = GameManager.GetSelfAndAllChildren(gameObject, true);
                    foreach (var child in children)
                    {
                        Rigidbody2D rb = child.GetComponent<Rigidbody2D>();
                        if (rb != null)
                        {
                            child.transform.parent = null;
                        }
                    }

                    foreach (var child in children)
                    {
                        Rigidbody2D rb = child.GetComponent<Rigidbody2D>();
                        if (rb != null)
                        {
                            rb.bodyType = RigidbodyType2D.Dynamic;
                            rb.AddForce(new Vector2(Random.Range(-80f, 80f) * rb.mass, Random.Range(-80f, 80f) * rb.mass), ForceMode2D.Impulse);
                            rb.AddTorque(Random.Range(-80f, 80f), ForceMode2D.Impulse);

                        }
                    }
                    Instantiate(BossExplosionPrefab, transform.position, Quaternion.identity);
                    
                }
            }
            else
            {
                if (numHits == 5)
                {
                    // Level success fires 5.5 s after the fatal hit.
                    if (Time.time - lastHitTime > 5.5f)
                    {

                        numHits++;
                        GameManager.levelState = GameManager.LevelState.Success;
                    }
                }
                else
                {
                    if (numHits < 3)
                    {
                        bool doSink = false;
                        bool stopHitAnimation = false;

                        if (bitTime > 0)
                        {
                            // The bite sound waits 0.1 s into the bite and picks hit or miss by
                            // whether anything is still in the jaw; the bite flag clears after 1
                            // s.
                            float timeSinceBit = Time.time - bitTime;
                            if (timeSinceBit >= 1)
                            {
                                bitTime = -1;
                                animator.SetBool("isBite", false);

                            } else if (timeSinceBit > .1f)
                            {
                                if (!audioSource.isPlaying)
                                {
                                    audioSource.clip = numInJaw == 0 ? BiteMiss : BiteHit;
                                    audioSource.pitch = 1;
                                    audioSource.Play();
                                }
                            }
                        }
                        // if hit, freak out for a bit in the after hit path
                        if (lastHitTime > 0)
                        {
                            float timeSinceHit = Time.time - lastHitTime;
                            if (timeSinceHit >= afterHitAngryTime)
                            {
                                lastHitTime = -1;
                                loadPathPoints();
                                bossColor = Color.white;
                                setBossColor(bossColor);
                            } else if (timeSinceHit >= 1.2f)
                            {
                                if (animator.GetBool("isHit"))
                                {
                                    animator.SetBool("isHit", false);
                                    // force start again, since if we were hit during hit animation, it'll need to start a new path start
                                    stopHitAnimation = true;
                                    bossColor = Color.white;
                                    setBossColor(bossColor);

                                }
                                // Fraction of the second; e.g. 3.25 s gives 0.25, which maps to
                                // 0.5, and 3.75 gives 0.25 mapped to 0.5 as well.
                                float val = timeSinceHit - Mathf.FloorToInt(timeSinceHit);
                                if (val < .5f)
                                {
                                    val = val * 2;
                                }
                                else
                                {
                                    val = (1 - val) * 2;
                                }
                                bossColor = new Color(1, val, val);
                                setBossColor(bossColor);

                            }
                            else
                            {
                                // For the first 1.2 s after a hit the boss sinks and plays the hit
                                // animation instead of following the path.
                                doSink = true;
                                float val = (Time.time - lastHitTime) / 2.5f;
                                bossColor = new Color(1 - val, 1, 1 - val);
                                setBossColor(bossColor);
                            }
                        }

                        Vector3 targetPosition = pathPoints[currentPoint].transform.position;

                        // if the boss is at the path point, create the next current point path.
                        if ((gameObject.transform.position == targetPosition || wasJustHit)||stopHitAnimation)
                        {
                            wasJustHit = false;
                            currentPoint++;
                            if (currentPoint > pathPoints.Count - 1)
                            {
                                currentPoint = 0;
                                loadPathPoints();
                            }
                            else
                            {
                                // Once past its second point, the carried-over start point is
                                // dropped and the index shifted, so later laps skip it.
                                if (currentPoint > 1 && firstTimeAround){
                                    pathPoints.RemoveAt(0);
                                    currentPoint--;
                                    firstTimeAround = false;
                                }
                            }
                            timeAtCurrentPoint = Time.time;
                            currentBossPathPointVars = pathPoints[currentPoint].GetComponent<BossPathPointVars>();
                            if (currentBossPathPointVars != null)
                            {
                                curSpeed = currentBossPathPointVars.speed;

                                // start shooting cycle if path object to shoot is set and progress to
                                // shoot cycle
                                rotationSpeed = currentBossPathPointVars.rotationSpeed;
                                if (currentBossPathPointVars.ObjectToShoot != BossPathPointVars.SpitObjects.empty)
                                {
                                    doShoot = true;
                                    animator.SetBool("isSpit1", true);
                                }

                                // only play one sound at a time since a gurgle might screw
                                // up a roar, for example
                                if (currentBossPathPointVars.SoundToPlay != null && !audioSource.isPlaying)
                                {
                                    audioSource.pitch = 1 + currentBossPathPointVars.SoundPitchShift;
                                    audioSource.PlayOneShot(currentBossPathPointVars.SoundToPlay);
                                    if(EZCameraShake.CameraShaker.Instance != null)
                                        EZCameraShake.CameraShaker.Instance.ShakeOnce(1, 10, .5f, 1);
                                }

                                string prevAnimation = currentAnimation;
                                
                                if (doSink)
                                {
                                    currentAnimation = hitAnimation;
                                    animator.speed = 1;
                                    animator.SetBool("isHit", true);
                                } else {
                                    animator.speed = currentBossPathPointVars.animationSpeed;
                                    
                                    // set the animation based on what the path point dictates
                                    switch (currentBossPathPointVars.BossAnimation)
                                    {
                                        case BossPathPointVars.BossAnimations.Backstroke:
                                            currentAnimation = backStrokeAnimation;    
                                            break;
                                        case BossPathPointVars.BossAnimations.Swim:
                                            currentAnimation = swimAnimation;
                                            animator.SetBool("isSwim", true);
                                            animator.SetBool("isSwimLight", false);
                                            animator.SetBool("isFlailing", false);
                                            animator.SetBool("isRoar", false);
                                            animator.SetBool("isBite", false);
                                            break;
                                        case BossPathPointVars.BossAnimations.SwimLight:
                                            currentAnimation = swimLightAnimation;
                                            animator.SetBool("isSwim", false);
                                            animator.SetBool("isSwimLight", true);
                                            animator.SetBool("isFlailing", false);
                                            animator.SetBool("isRoar", false);
                                            animator.SetBool("isBite", false);
                                            break;
                                        case BossPathPointVars.BossAnimations.Flailing:
                                            if (currentAnimation != flailingAnimation)
                                            {
                                                currentAnimation = flailingAnimation;
                                                animator.SetBool("isSwim", false);
                                                animator.SetBool("isSwimLight", false);
                                                animator.SetBool("isFlailing", true);
                                                animator.SetBool("isRoar", false);
                                                animator.SetBool("isBite", false);
                                            }
                                            break;
                                        case BossPathPointVars.BossAnimations.Roar:
                                            currentAnimation = roarAnimation;
                                            animator.SetBool("isSwim", false);
                                            animator.SetBool("isSwimLight", false);
                                            animator.SetBool("isFlailing", false);
                                            animator.SetBool("isRoar", true);
                                            animator.SetBool("isBite", false);
                                            DoRoar();
                                            break;
                                        case BossPathPointVars.BossAnimations.SwimAndBite:
                                            currentAnimation = swimAndBiteAnimation;
                                            animator.SetBool("isSwim", true);
                                            animator.SetBool("isSwimLight", false);
                                            animator.SetBool("isFlailing", false);
                                            animator.SetBool("isRoar", false);
                                            animator.SetBool("isBite", true);
                                            break;
                                        case BossPathPointVars.BossAnimations.None:
                                            currentAnimation = openMouthAnimation;
                                            animator.SetBool("isSwim", false);
                                            animator.SetBool("isSwimLight", false);
                                            animator.SetBool("isFlailing", false);
                                            animator.SetBool("isRoar", false);
                                            animator.SetBool("isBite", false);
                                            break;
                                    }
                                }
                                // Colour and Play are only applied when the animation changes, so
                                // repeating the same state does not restart it.
                                if (prevAnimation != currentAnimation)
                                {
                                    setBossColor(currentBossPathPointVars.BossColor);
                                    animator.Play(currentAnimation);                                    
                                }
                            }
                        }

                        // set new position, and a rotation - trying to make realistic-ish
                        if (doSink)
                        {
                            gameObject.transform.position = Vector2.MoveTowards(transform.position, new Vector2(transform.position.x, transform.position.y - 1), .01f);
                            Quaternion endRotation = pathPoints[currentPoint].transform.rotation;
                            transform.rotation = Quaternion.RotateTowards(transform.rotation, endRotation, rotationSpeed*4*.5f);
                        } else
                        {
                            transform.position = Vector2.MoveTowards(transform.position, new Vector2(targetPosition.x, targetPosition.y), curSpeed * 4);
                            Quaternion endRotation = pathPoints[currentPoint].transform.rotation;
                            // A rotation speed of 100 or more snaps straight to the point's
                            // rotation.
                            if (rotationSpeed >= 100)
                            {
                                transform.rotation = endRotation;
                            }
                            else
                            {
                                transform.rotation = Quaternion.RotateTowards(transform.rotation, endRotation, rotationSpeed * 4);
                            }
                        }
                        // do shoot logic when path point tells us to shoot wen we hit certain time at point
                        if (doShoot && currentBossPathPointVars != null)
                        {
                            // Spitting happens once per point, shotDelay seconds after the point
                            // was reached.
                            if (Time.time - timeAtCurrentPoint >= currentBossPathPointVars.shotDelay)
                            {
                                doShoot = false;
                                animator.SetBool("isSpit1", false);

                                Vector3 position = spitLocation.transform.position;
                                GameObject objectToInstantiate = null;
                                switch (currentBossPathPointVars.ObjectToShoot)
                                {
                                    case BossPathPointVars.SpitObjects.Puffer:
                                        objectToInstantiate = PufferPrefab;
                                        break;

                                    case BossPathPointVars.SpitObjects.RadioactiveBall:
                                        objectToInstantiate = RadiactiveBallPrefab;
                                        break;

                                    default:
                                        objectToInstantiate = PufferPrefab;
                                        break;
                                }
                                GameObject spitObject = Instantiate(objectToInstantiate, position, Quaternion.identity);

                                // ignore the bosses collider, since new spit is right on the bosses face
                                ColliderRules collisionScript = spitObject.AddComponent<ColliderRules>();
                                collisionScript.StartAsTrigger = false;
                                collisionScript.ChangeFromTriggerOnFirstTriggerExit = false;
                                collisionScript.colliderToIgnore = this.gameObject;
                                // The boss collider is ignored for 0.3 s because the spit appears
                                // on its face.
                                collisionScript.ignoreColliderTime = .3f;
                                collisionScript.Init();

                                // Each axis is picked independently between the point's min and
                                // max shot values.
                                Vector2 shotVelocity = new Vector2(Random.Range(currentBossPathPointVars.shotVelocityMin.x, currentBossPathPointVars.shotVelocityMax.x), Random.Range(currentBossPathPointVars.shotVelocityMin.y, currentBossPathPointVars.shotVelocityMax.y));
                                spitObject.GetComponent<Rigidbody2D>().AddForce(shotVelocity, ForceMode2D.Impulse);

                                audioSource.pitch = Random.Range(.8f, 1.2f);                            
                                audioSource.PlayOneShot(Spit, Random.Range(.7f, 1));
                            }
                        }
                    }
                }
            }
        }
    }

    void Update()
    {
        // switch between pier and attack launcher once the current one is no longer the start launcher
        if (!currentLauncher.IsStartLauncher)
        {
            currentLauncher = currentLauncher == attackLauncher ? pierLauncher : attackLauncher;
            timeStartedOnCurrentLauncher = Time.time;
        }

        // The cat complains after 90 s on one launcher, at most once every 20 s.
        if (Time.time - timeLastSpoke > 20 && Time.time - timeStartedOnCurrentLauncher > 90)
        {
            var player = GameManager.GetPlayer1();
            if (player != null)
            {
                var script = player.GetComponent<CatControllerScript>();
                script.Emotion = CatControllerScript.Emotions.Scared;
                
                dialogPanel.SetActive(true);
                dialogScript.AutoTalk = true;
                dialogScript.Speaker = DialogScript.Speakers.Cat;
                dialogScript.SetCatControllerScript(script);

                string statement = "";
                if (currentLauncher == attackLauncher)
                {
                    switch (Random.Range(0, 2))
                    {
                        case 0:
                            statement = "I gotta get outta here!!";
                            break;
                        case 1:
                            statement = "I'm going to get Overnuked from here!!";
                            break;
                    }
                } else
                {
                    switch (Random.Range(0, 2))
                    {
                        case 0:
                            statement = "I can't attack from here...";
                            break;
                        case 1:
                            statement = "I'm going to get overnuked from here!!";
                            break;
                    }
                }                
                dialogScript.statement = statement;
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                timeLastSpoke = Time.time;
            }
        }

        if (animator.GetBool("isRoar"))
        {
            // Roaring emits 5 bubbles per frame while fewer than 100 bubbles are active.
            if (FindObjectsOfType<WaterBubbleScript>().Length < 100)
            {
                for(int i = 0; i < 5; i++)
                {
                    var bubbleBody = ObjectPool.GetNewWaterBubble(WaterBubblePrefab, spitLocation.transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)), Quaternion.identity).GetComponent<Rigidbody2D>(); 
                    bubbleBody.AddForce(new Vector2(-1, 1) * Random.Range(1f, 20f) * bubbleBody.mass);
                }
            }
        }
    }

    /// <summary>
    /// Something with a rigidbody entered the boss's jaw: start the bite
    /// animation and count it as being in the jaw.
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only non-boss objects with rigidbodies count toward the jaw count, so enter and exit
        // stay balanced.
        if (collision.tag != "Boss" && collision.gameObject.GetComponent<Rigidbody2D>() != null)
        {
            animator.SetBool("isBite", true);
            bitTime = Time.time;
            numInJaw++;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag != "Boss" && collision.gameObject.GetComponent<Rigidbody2D>() != null)
        {
            numInJaw--;
        }
    }

    /// <summary>
    /// Registers a hit on the boss, unless it is still angry from the
    /// previous hit.  Plays a pain sound and sends the boss on an after hit path.
    /// </summary>
    public void BossHit()
    {
        // Hits during the anger time are ignored; with lastHitTime at -1 the first hit always
        // counts.
        if(lastHitTime < 0 || Time.time - lastHitTime > afterHitAngryTime)
        {
            numHits++;
            numTimesOnCurrentHit = 0;
            GameManager.CameraController.SlowTimeAndFollowPlayer(0.3f, .8f, gameObject, 8, 10, false, true);

            switch (numHits)
            {
                case 1:
                    audioSource.PlayOneShot(Pain1);
                    break;
                case 2:
                    audioSource.PlayOneShot(Pain2);
                    break;
                // Any hit past the second plays the third pain sound.
                default:
                    audioSource.PlayOneShot(Pain3);
                    break;
            }
            lastHitTime = Time.time;
            wasJustHit = true;
            loadPathPoints();

            if (EZCameraShake.CameraShaker.Instance != null)
                EZCameraShake.CameraShaker.Instance.ShakeOnce(.5f, 8, .1f, .2f);
        }

    }

    /// <summary>
    /// Returns the estimated seconds to reach pointTarget if it is the current point, otherwise -1;
    /// the speed step is applied each fixed update.
    /// </summary>
    public float getTimeFromNextPoint(int pointTarget)
    {
        if (pointTarget != currentPoint)
        {
            return -1;
        }
        Vector3 pointA = pathPoints[currentPoint].transform.position;
        Vector3 pointB = transform.position;
        float distance = Vector2.Distance(pointA, pointB);
        // E.g. distance 2, curSpeed 0.1 and 0.02 s steps give 0.02 * 2 / 0.4 = 0.1 s.
        return Time.fixedDeltaTime * distance / (curSpeed *  4);
    }

    public void freezePosition()
    {
        if (!frozen)
        {
            frozen = true;
        }
    }

    public void unfreezePosition()
    {
        frozen = false;
    }

    public void DoRoar()
    {
        audioSource.pitch = 1;
        audioSource.PlayOneShot(Roar, 1.5f);

        if(EZCameraShake.CameraShaker.Instance!=null)
            EZCameraShake.CameraShaker.Instance.ShakeOnce(.7f, 10, 1f, 2f);

    }
}
