/*
 * Drives a ragdoll cat made of hinge-jointed body parts. It dresses those parts from a CatObject,
 * shirt and hat, lets the cat grip and release handlebars, applies player thrust, plays pose
 * actions and swaps head sprites. init runs once, from Start or from KillCat, whichever comes
 * first. It looks up parts and joints by child name, and every later method relies on those cached
 * references. Each physics step, FixedUpdate reads PlayerControllerScript input to call
 * connectCat, connectCat2 or disconnectCat, drain or rebuild thrust, and choose poses from
 * CatActionFactory; it then runs the current catAction. Update only redraws the head, while
 * catAction, pendingAction, the hand1/hand2 grip joints and the timing fields are shared across
 * all these paths.
 */
using System;
using System.Collections.Generic;
using EZCameraShake;
using UnityEngine;
using Random = UnityEngine.Random;

public class CatControllerScript : MonoBehaviour
{
    /// <summary>
    /// drawCatHead compares these values with CatHead.Emotion to pick a head sprite. init casts
    /// Random.Range(0, 5) to this type, so the five values must stay 0 to 4 with no gaps.
    /// </summary>
    public enum Emotions : int
    {
        Normal = 0,
        Frightened = 1,
        Scared = 2,
        Sad = 3,
        Angry = 4
    }

    /// <summary>
    /// PlaySound maps each value to one of the AudioClip fields below; a value with no case plays
    /// nothing.
    /// </summary>
    public enum CatSound : int
    {
        CatchFish = 0,
        Purr = 1,
        HitGrunt = 2,
        Growl = 3,
        SadMeow = 4,
        DieMeow = 5,
        ScaredMeow = 6
    }

    /// <summary>
    /// Supplies every body-part sprite and the Heads list. isPlayer1 reads it, so a null catObject
    /// means the cat is never treated as player 1.
    /// </summary>
    public CatObject catObject;
    /// <summary>
    /// When set and a FlingyCatsController exists, init replaces catObject with a random entry from
    /// AllCatObjects that is not excluded from random spawn.
    /// </summary>
    public bool RandomizeCatObject;
    public CatShirt catShirt;
    public CatHat catHat;

    /// <summary>
    /// Maximum thrust power. thrustLeft/thrustRight drain thrustForcePower toward 0 over
    /// ThrustForceDepletePowerDuration seconds of holding, and buildThrustForce refills it toward
    /// this cap.
    /// </summary>
    public float MagicHorizontalThrustForce = 10f;
    public float ThrustForceDepletePowerDuration = 0.1f;
    public float ThrustForceRebuildPowerDuration = 0.5f;
    /// <summary>
    /// Current thrust power, used both as the horizontal force and as the torque in each thrust
    /// step. It starts at the default cap, so the first press is at full power.
    /// </summary>
    public float thrustForcePower = 10.0f;

    /// <summary>
    /// Makes init snap the head, arms and legs into a fixed tucked pose before physics runs.
    /// </summary>
    public bool StartAsBall = false;
    public bool canDieWhenHit = true;
    /// <summary>
    /// Flips the body by negative x scale, mirrors the elbow, knee and tail-root limits, and swaps
    /// which hand takes the first and second grip.
    /// </summary>
    public bool isLeftFacing = false;

    /// <summary>
    /// Assigned by other code. On the next FixedUpdate where hasConnectedToHandleBar is false,
    /// connectCat grips it. disconnectCat moves it to PrevConnectedHandleBar, which is cleared 1.5
    /// s after release.
    /// </summary>
    public GameObject ConnectedHandleBar;
    public GameObject PrevConnectedHandleBar;
    /// <summary>
    /// Cached in FixedUpdate just before connectCat. connectCat2 does nothing while it is null.
    /// </summary>
    private Rigidbody2D handleBarBody;
    public bool hasConnectedToHandleBar = false;
    public HitchScript HitchScript;
    /// <summary>
    /// True while gripping a bar under a HangGliderScript. It disables the counter-braking force in
    /// thrustLeft/thrustRight.
    /// </summary>
    public bool overrideHitTheBrakes;

    public GameObject leftHand;
    /// <summary>
    /// Saved in init because connectCat may lift the left hand above the bar's sorting order, and
    /// disconnectCat restores this value.
    /// </summary>
    private int originalLeftHandSortingOrder;

    private GameObject catBody;
    private Rigidbody2D dynamicBody;
    private GameObject shirt;
    private GameObject leftArm;
    private GameObject leftForearm;
    private GameObject leftSleeve;
    private HingeJoint2D leftShoulder;
    private HingeJoint2D leftElbow;
    public GameObject rightArm;
    public GameObject rightForearm;
    private GameObject rightSleeve;
    public GameObject rightHand;
    public HingeJoint2D rightShoulder;
    private HingeJoint2D rightElbow;
    /// <summary>
    /// Grip joints added to a hand the first time connectCat or connectCat2 runs, then reused.
    /// Releases disable them and clear connectedBody rather than destroy them.
    /// </summary>
    private HingeJoint2D hand1;
    private HingeJoint2D hand2;
    public GameObject head; // made public for when head gets removed
    private SpriteRenderer headSpriteRenderer;
    private HingeJoint2D neck;
    private GameObject hat;
    private GameObject leftLeg;
    private GameObject leftShin;
    private HingeJoint2D leftHip;
    private HingeJoint2D leftKnee;
    private GameObject rightLeg;
    private GameObject rightShin;
    private HingeJoint2D rightHip;
    private HingeJoint2D rightKnee;
    /// <summary>
    /// Ordered from the joint on the body to the tip segment. Index 0 is the only tail joint that
    /// isLeftFacing re-limits.
    /// </summary>
    private List<HingeJoint2D> tailJointsBodyToTip;

    /// <summary>
    /// Action type of the last catAction that was run. FixedUpdate checks it to treat a Ball that
    /// follows a StartFlip specially.
    /// </summary>
    private CatAction.CatActions prevAction = CatAction.CatActions.Ragdoll;

    private PlayerControllerScript playerControllerScript;
    private List<GameObject> camerasFollowingMe = new List<GameObject>();
    /// <summary>
    /// Layers used while free (catLayer) and while gripping (ropeLayer). setLayers picks the normal
    /// or the Bg1 pair from this object's own layer.
    /// </summary>
    private int catLayer = (int)GameManager.GameObjectLayers.CatLayer;
    private int ropeLayer = (int)GameManager.GameObjectLayers.RopeLayer;
    private string defaultSortingLayer = "Default";
    private string behindWheelSortingLayer = "BehindWheelLayer";

    public bool wasHit = false;
    public GameObject wasHitBy;
    public bool isDead = false;
    public bool overrideIsDead = false;
    /// <summary>
    /// Time of the last grip or input. After 10 s without either while on a bar, FixedUpdate may
    /// start a random idle action.
    /// </summary>
    private float lastMovementTime = 0;
    public CatAction catAction;
    private bool wasInitialized;
    /// <summary>
    /// With invincibleIfConnectedTime, KillCat ignores hits that come within the first 2 s after
    /// init while the cat is gripping a bar.
    /// </summary>
    private float lifeStartTime;
    public float invincibleIfConnectedTime = 2f;

    public bool isPlayer1 => catObject != null && catObject.isPlayer1;
    public bool StartWithRandomEmotion = true;
    public CatControllerScript.Emotions Emotion;
    private CatControllerScript.Emotions prevEmotion;

    /// <summary>
    /// Blink timing ranges in seconds. A blink lasts 0.1 to 0.4 s, and the gap before the next one
    /// is 0.5 to 8 s.
    /// </summary>
    private float blinkTimeMin = 0.1f;
    private float blinkTimeMax = 0.4f;
    private float betweenBlinkTimeMin = 0.5f;
    private float betweenBlinkTimeMax = 8f;
    private float nextBlinkTime = 1f;
    private float nextBlinkDuration;
    
    /// <summary>
    /// While Scared, drawCatHead switches to another scared head once this many seconds pass since
    /// the last head change.
    /// </summary>
    private float betweenScaredEyeShiftTime = 1f;
    private float lastTimeHeadChanged;

    public bool catIsTalking;
    /// <summary>
    /// -1 never equals a real index, so the first drawCatHead call always counts as a new head.
    /// </summary>
    private int prevHeadIndex = -1;
    public int headIndex;

    /// <summary>
    /// Time the regrip check in FixedUpdate counts from, and 0 turns the check off. The initial
    /// 0.01 passes the &gt; 0 test but fails the &gt; 0.01 test, so before any grip only the
    /// connectCat2 branch can fire, and connectCat2 does nothing while handleBarBody is null.
    /// </summary>
    private float timeCatConnected = 0.01f;
    /// <summary>
    /// Starts far in the past, so the 1.5 s check in FixedUpdate passes from the first step.
    /// </summary>
    private float timeCatDisconnected = -10f;
    private FlingyCatsController flingyCatsController;

    public GameObject FishPrefab;
    public bool isFishTosser;
    /// <summary>
    /// init sets this 4 s into the future and TryTossFish waits 1 s past it, so a fish tosser's
    /// first fish appears about 5 s after init.
    /// </summary>
    private float lastTossedFish;
    private GameObject fishInHand;

    public AudioClip CatchFishSound;
    public AudioClip CatPurrSound;
    public AudioClip CatHitGruntSound;
    public AudioClip CatGrowlSound;
    public AudioClip CatSadMeowSound;
    public AudioClip CatDieMeowSound;
    public AudioClip CatScaredMeow;

    /// <summary>
    /// Time.time at which the body's rotation lock ends; -10 means no lock is pending.
    /// </summary>
    private float timeToUnfreezeBody = -10f;
    private float timeToRelax;
    /// <summary>
    /// Defaults to Ball, so in the first FixedUpdate with no catAction, applyPendingAction starts a
    /// 0.4 s ball pose.
    /// </summary>
    private CatAction.CatActions pendingAction = CatAction.CatActions.Ball;
    public float timeOfDeath = 0f;

    /// <summary>
    /// Set by SetCatAction but read only in init, so it takes effect only if SetCatAction runs
    /// before init.
    /// </summary>
    private Vector2 initialVelocity = new Vector2();

        /// <summary>
        /// Builds all cached part and joint references and applies the appearance. Everything else
        /// in this class assumes it has run.
        /// </summary>
        private void init()
        {
            // Set first, so that Start and KillCat both skip init once either has run it.
            wasInitialized = true;
            lifeStartTime = Time.time;

            // Layers are chosen before the cat's own parts are told to ignore each other's
            // collisions.
            setLayers();
            GameManager.IgnoreAllChildCollisions(gameObject);

            // Each part is found by its exact child name under the part found just before it, so
            // these names must match the prefab hierarchy.
            catBody = GameManager.getDescendant(gameObject, "Cat_body");
            shirt = GameManager.getDescendant(catBody, "Shirt");
            leftArm = GameManager.getDescendant(catBody, "Cat_arm");
            leftForearm = GameManager.getDescendant(leftArm, "Cat_forearm_left");
            leftSleeve = GameManager.getDescendant(leftArm, "LeftSleeve");
            rightArm = GameManager.getDescendant(catBody, "Cat_arm_front");
            rightForearm = GameManager.getDescendant(rightArm, "Cat_forearm_right");
            rightSleeve = GameManager.getDescendant(rightArm, "RightSleeve");
            head = GameManager.getDescendant(catBody, "Cat_head");
            headSpriteRenderer = head.GetComponent<SpriteRenderer>();
            hat = GameManager.getDescendant(head, "Hat");
            leftLeg = GameManager.getDescendant(catBody, "Cat_leg left");
            leftShin = GameManager.getDescendant(leftLeg, "Cat_foot left");
            rightLeg = GameManager.getDescendant(catBody, "Cat_leg right");
            rightShin = GameManager.getDescendant(rightLeg, "Cat_foot right");

            flingyCatsController = FindObjectOfType<FlingyCatsController>();
            if (RandomizeCatObject && flingyCatsController != null)
            {
                // If the random pick is excluded, the loop walks forward with wrap-around through
                // Count entries without stopping early. The last usable entry it visits wins. With
                // Count 4 and index 2 excluded, it visits 3, 0, 1, 2. If every entry is excluded,
                // catObject is left unchanged.
                int index = Random.Range(0, flingyCatsController.AllCatObjects.Count);
                if (!flingyCatsController.AllCatObjects[index].ExcludeFromRandomSpawn)
                {
                    catObject = flingyCatsController.AllCatObjects[index];
                }
                else
                {
                    for (int i = 0; i < flingyCatsController.AllCatObjects.Count; i++)
                    {
                        index++;
                        if (index >= flingyCatsController.AllCatObjects.Count)
                        {
                            index = 0;
                        }
                        if (!flingyCatsController.AllCatObjects[index].ExcludeFromRandomSpawn)
                        {
                            catObject = flingyCatsController.AllCatObjects[index];
                        }
                    }
                }
            }

            if (catObject != null)
            {
                catBody.GetComponent<SpriteRenderer>().sprite = catObject.BodySprite;
                leftArm.GetComponent<SpriteRenderer>().sprite = catObject.LeftArmSprite;
                leftForearm.GetComponent<SpriteRenderer>().sprite = catObject.LeftForearmSprite;
                leftHand.GetComponent<SpriteRenderer>().sprite = catObject.LeftHandSprite;
                rightArm.GetComponent<SpriteRenderer>().sprite = catObject.RightArmSprite;
                rightForearm.GetComponent<SpriteRenderer>().sprite = catObject.RightForearmSprite;
                rightHand.GetComponent<SpriteRenderer>().sprite = catObject.RightHandSprite;
                // The cat always starts on the first head, and drawCatHead changes it later.
                headSpriteRenderer.sprite = catObject.Heads[0].HeadSprite;
                leftLeg.GetComponent<SpriteRenderer>().sprite = catObject.LeftLegSprite;
                leftShin.GetComponent<SpriteRenderer>().sprite = catObject.LeftFootSprite;
                rightLeg.GetComponent<SpriteRenderer>().sprite = catObject.RightLegSprite;
                rightShin.GetComponent<SpriteRenderer>().sprite = catObject.RightFootSprite;

                // Tail segments are matched by name substring in the order end, short, long. A
                // segment whose name has none of these keeps its current sprite.
                List<GameObject> allTails = GameManager.GetSelfAndAllChildren(GameManager.getDescendant(catBody, "Tail"), true);

                foreach (var tail in allTails)
                {
                    if (tail.name.Contains("end"))
                    {
                        tail.GetComponent<SpriteRenderer>().sprite = catObject.TailEndSprite;
                    }
                    else if (tail.name.Contains("short"))
                    {
                        tail.GetComponent<SpriteRenderer>().sprite = catObject.ShortTailSprite;
                    }
                    else if (tail.name.Contains("long"))
                    {
                        tail.GetComponent<SpriteRenderer>().sprite = catObject.LongTailSprite;
                    }
                }

                // Cats that are not player 1 get a random emotion from all five values with 25%
                // probability. Otherwise they keep the value set on the component.
                if (!isPlayer1 && StartWithRandomEmotion)
                {
                    if (Random.value <= 0.25f)
                    {
                        Emotion = (CatControllerScript.Emotions) Random.Range(0, 5);
                    }
                }
            }

            if (catShirt != null)
            {
                // A left-facing cat uses the left-facing shirt sprite only when the shirt defines
                // one, and otherwise falls back to the normal sprite.
                shirt.GetComponent<SpriteRenderer>().sprite = (isLeftFacing && catShirt.ShirtFacingLeft != null) ? catShirt.ShirtFacingLeft : catShirt.Shirt;
                shirt.transform.localPosition = catShirt.Offset;

                leftSleeve.GetComponent<SpriteRenderer>().sprite = catShirt.LeftSleeve;
                leftSleeve.transform.localPosition = catShirt.LeftSleeveOffset;

                rightSleeve.GetComponent<SpriteRenderer>().sprite = catShirt.RightSleeve;
                rightSleeve.transform.localPosition = catShirt.RightSleeveOffset;
            }

            if (catHat != null)
            {
                hat.GetComponent<SpriteRenderer>().sprite = catHat.Hat;
                hat.transform.localPosition = catHat.Offset;
            }

            dynamicBody = catBody.GetComponent<Rigidbody2D>();

            // Each hinge on the body is identified by the rigidbody it connects to. Each limb's
            // second joint, the elbow or knee, is then found on that limb the same way.
            HingeJoint2D[] catHingedJoints = catBody.GetComponents<HingeJoint2D>();
            foreach (HingeJoint2D hj in catHingedJoints)
            {
                if (hj.connectedBody == leftArm.GetComponent<Rigidbody2D>())
                {
                    leftShoulder = hj;

                    foreach (HingeJoint2D leftArmHingedJoint in leftArm.GetComponents<HingeJoint2D>())
                    {
                        if (leftArmHingedJoint.connectedBody == leftForearm.GetComponent<Rigidbody2D>())
                        {
                            leftElbow = leftArmHingedJoint;
                        }
                    }
                }
                else if (hj.connectedBody == rightArm.GetComponent<Rigidbody2D>())
                {
                    rightShoulder = hj;

                    foreach (HingeJoint2D rightArmHingedJoint in rightArm.GetComponents<HingeJoint2D>())
                    {
                        if (rightArmHingedJoint.connectedBody == rightForearm.GetComponent<Rigidbody2D>())
                        {
                            rightElbow = rightArmHingedJoint;
                        }
                    }
                }
                else if (hj.connectedBody == leftLeg.GetComponent<Rigidbody2D>())
                {
                    leftHip = hj;

                    foreach (HingeJoint2D leftLegHingedJoint in leftLeg.GetComponents<HingeJoint2D>())
                    {
                        if (leftLegHingedJoint.connectedBody == leftShin.GetComponent<Rigidbody2D>())
                        {
                            leftKnee = leftLegHingedJoint;
                        }
                    }
                }
                else if (hj.connectedBody == rightLeg.GetComponent<Rigidbody2D>())
                {
                    rightHip = hj;
                    foreach (HingeJoint2D rightLegHingedJoint in rightLeg.GetComponents<HingeJoint2D>())
                    {
                        if (rightLegHingedJoint.connectedBody == rightShin.GetComponent<Rigidbody2D>())
                        {
                            rightKnee = rightLegHingedJoint;
                        }
                    }
                }
                else if (hj.connectedBody == head.GetComponent<Rigidbody2D>())
                {
                    neck = hj;
                }
                else if (hj.connectedBody.gameObject.name.ToLower().Contains("tail"))
                {
                    tailJointsBodyToTip = new List<HingeJoint2D>();
                    tailJointsBodyToTip.Add(hj);

                    var connectedTailObject = hj.connectedBody.gameObject;
                    var isDone = false;

                    while (!isDone)
                    {
                        var childTailHingeJoint = connectedTailObject.GetComponent<HingeJoint2D>();
                        if (childTailHingeJoint != null)
                        {
                            tailJointsBodyToTip.Add(childTailHingeJoint);
                            connectedTailObject = childTailHingeJoint.connectedBody.gameObject;
                        }
                        else
                        {
                            isDone = true;
                        }
                    }
                }
            }

            // Hack to make the cat embrace the ball if it starts that way.
            if (StartAsBall)
            {
                head.transform.localPosition = new Vector3(0.070186615f, 0.68774843f, 0f);
                head.transform.localRotation = new Quaternion(0f, 0f, -0.11318472f, 0.99357396f);

                leftArm.transform.localPosition = new Vector3(0.425745f, 0.364048f, 0f);
                leftArm.transform.localRotation = new Quaternion(0f, 0f, 0.26488817f, 0.9642792f);
                leftForearm.transform.localPosition = new Vector3(0.16374367f, 0.20823948f, 0f);
                leftForearm.transform.localRotation = new Quaternion(0f, 0f, 0.81766975f, 0.57568765f);

                rightArm.transform.localPosition = new Vector3(-0.02451706f, 0.3469777f, 0f);
                rightArm.transform.localRotation = new Quaternion(0, 0, 0.2648386f, 0.96429276f);
                rightForearm.transform.localPosition = new Vector3(0.16374367f, 0.20823948f, 0f);
                rightForearm.transform.localRotation = new Quaternion(0, 0, 0.81766975f, 0.57568765f);

                leftLeg.transform.localPosition = new Vector3(0.20802689f, -0.09657955f, 0f);
                leftLeg.transform.localRotation = new Quaternion(0, 0, 0.9969061f, 0.07860136f);
                leftShin.transform.localPosition = new Vector3(-0.14541233f, -0.06224194f, 0f);
                leftShin.transform.localRotation = new Quaternion(0, 0, -0.8616805f, 0.5074513f);

                rightLeg.transform.localPosition = new Vector3(-0.13432884f, -0.122787476f, 0f);
                rightLeg.transform.localRotation = new Quaternion(0, 0, 0.99691004f, 0.0785521f);
                rightShin.transform.localPosition = new Vector3(-0.14448003f, -0.05657634f, 0f);
                rightShin.transform.localRotation = new Quaternion(0, 0, -0.8616838f, 0.50744575f);
            }

            playerControllerScript = gameObject.GetComponent<PlayerControllerScript>();

            // Read before any grip changes the left hand's sorting order.
            originalLeftHandSortingOrder = leftHand.GetComponent<SpriteRenderer>().sortingOrder;

            if (isLeftFacing)
            {
                // Mirroring the body with a negative x scale reverses joint angles. Elbow and knee
                // limits become min = -max and max = -min, so (-10, 90) becomes (-90, 10). The
                // tail root is shifted by 180 degrees instead, so (20, 60) becomes (-160, -120).
                catBody.transform.localScale = new Vector3(-1f, 1f, 1f);

                JointAngleLimits2D limits;

                limits = new JointAngleLimits2D(); // Need to do this, otherwise the limits applied via the tail joints will not function
                limits.min = tailJointsBodyToTip[0].limits.min - 180;
                limits.max = tailJointsBodyToTip[0].limits.max - 180;
                tailJointsBodyToTip[0].limits = limits;

                limits.min = rightElbow.limits.max * -1;
                limits.max = rightElbow.limits.min * -1;
                rightElbow.limits = limits;

                limits.min = leftElbow.limits.max * -1;
                limits.max = leftElbow.limits.min * -1;
                leftElbow.limits = limits;

                limits.min = leftKnee.limits.max * -1;
                limits.max = leftKnee.limits.min * -1;
                leftKnee.limits = limits;

                limits.min = rightKnee.limits.max * -1;
                limits.max = rightKnee.limits.min * -1;
                rightKnee.limits = limits;
            }

            setListOfCamerasFollowingMe();

            // Scaling by the cat's total mass makes the impulse change the whole cat's velocity by
            // initialVelocity. For example, a total mass of 3 with (2, 0) gives an impulse of (6,
            // 0), applied to the body only.
            if (initialVelocity.magnitude > 0)
            {
                var catMass = GameManager.getTotalMass(gameObject);
                dynamicBody.AddForce(catMass * initialVelocity, ForceMode2D.Impulse);
            }

            // Delays the first fish; see lastTossedFish.
            lastTossedFish = Time.fixedTime + 4f;
        }

        // Use this for initialization
        void Start(){
            // KillCat may already have run init before Start is called.
            if (!wasInitialized)
            {
                init();
            }
        }

        // Setting correct collider layers based on wether playing local or online
        private void setLayers()
        {
            // The background layers (Background1 and above) select the Bg1 pair of cat and rope
            // layers. This keeps two groups of cats from colliding through shared layers.
            if (gameObject.layer >= (int)GameManager.GameObjectLayers.Background1)
            {
                catLayer = (int)GameManager.GameObjectLayers.Bg1CatLayer;
                ropeLayer = (int)GameManager.GameObjectLayers.Bg1RopeLayer;
            }
            else
            {
                catLayer = (int)GameManager.GameObjectLayers.CatLayer;
                ropeLayer = (int)GameManager.GameObjectLayers.RopeLayer;
            }
        }

        private void setListOfCamerasFollowingMe()
        {
            // Rebuilt from scratch on each call. It collects cameras tagged MainCamera whose
            // top-level parent has an active FollowPlayer that is following this cat or one of its
            // parts.
            camerasFollowingMe = new List<GameObject>();

            GameObject[] allCameras = GameObject.FindGameObjectsWithTag("MainCamera");

            foreach (GameObject cam in allCameras)
            {
                // don't want to look for component in the main camera because it also has the FollowPlayer component
                GameObject mainCameraParentObject = GameManager.getTopLevelParent(cam);
                FollowPlayer mainCameraParentObjFollowPlayer = mainCameraParentObject.GetComponent<FollowPlayer>();
                if (mainCameraParentObjFollowPlayer != null &&
                    mainCameraParentObjFollowPlayer.isActiveAndEnabled)
                {
                    GameObject followedCat = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(mainCameraParentObjFollowPlayer.objectToFollow);

                    if (followedCat != null)
                    {
                        if (followedCat == gameObject)
                        {
                            camerasFollowingMe.Add(mainCameraParentObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters within one step: grip changes happen first, then thrust, free-air poses,
        /// the regrip check, the body unlock and idle or fish behaviour, and finally the chosen
        /// catAction is run.
        /// </summary>
        void FixedUpdate ()
        {
            if (!isDead)
            {
                // Runs on the first step after ConnectedHandleBar is assigned. handleBarBody must
                // be cached before connectCat, because both grip methods read it.
                if (!hasConnectedToHandleBar && (ConnectedHandleBar != null))
                {
                    handleBarBody = ConnectedHandleBar.GetComponent<Rigidbody2D>();
                    connectCat();
                    lastMovementTime = Time.fixedTime;
                }

                if (hasConnectedToHandleBar && (ConnectedHandleBar != null))
                {
                    // Player 1 tapping while on a bar that has no launcherController swaps the cat
                    // for a rubber ball at the body's position, carrying its velocity and spin.
                    // The bar's collider is switched off and its collisions ignored for 0.4 s. The
                    // cat object is destroyed, and the return skips the rest of this step.
                    var shouldThrowBall = isPlayer1 && flingyCatsController.DidTap && ConnectedHandleBar.GetComponent<HandleBarCollision>().launcherController == null;

                    if (shouldThrowBall)
                    {
                        ConnectedHandleBar.GetComponent<BoxCollider2D>().enabled = false;
                        ConnectedHandleBar.GetComponent<HandleBarCollision>().ignoreCollisionUntil = Time.time + 0.4f;

                        var ball = Instantiate(flingyCatsController.RubberBallPrefab);
                        ball.transform.position = dynamicBody.transform.position;
                        ball.transform.rotation = dynamicBody.transform.rotation;

                        FlingBall ballControllerScript = ball.GetComponent<FlingBall>();
                        ballControllerScript.init();
                        ballControllerScript.Fling(dynamicBody.velocity, dynamicBody.angularVelocity, false);
                        flingyCatsController.DidTap = false;

                        Destroy(gameObject);
                        return;
                    }
                    else if (shouldThrowBall || playerControllerScript.LetGo)
                    {
                        flingyCatsController.DidTap = false;
                        playerControllerScript.LetGo = false;
                        if (HitchScript != null && HitchScript.HitchBallBody != null)
                        {
                            HitchScript.Detach();
                        }
                        else
                        {
                            disconnectCat();
                        }
                    }
                }
                else if (!hasConnectedToHandleBar && ConnectedHandleBar == null && playerControllerScript.LetGo)
                {
                    // A LetGo press while not gripping is discarded, so it cannot release the next
                    // grip as soon as it happens.
                    playerControllerScript.LetGo = false;
                }

                // Each held button thrusts every step, and both can act in the same step. Power
                // rebuilds only on steps when neither is held.
                if (playerControllerScript.PressingLeftButton)
                {
                    thrustLeft();
                    lastMovementTime = Time.fixedTime;
                }

                if (playerControllerScript.PressingRightButton)
                {
                    thrustRight();
                    lastMovementTime = Time.fixedTime;
                }

                if (!playerControllerScript.PressingLeftButton && !playerControllerScript.PressingRightButton)
                {
                    buildThrustForce();
                }

                if (ConnectedHandleBar == null)
                {
                    // The previous bar is forgotten 1.5 s after release.
                    if ((Time.fixedTime - timeCatDisconnected > 1.5f) && (PrevConnectedHandleBar != null))
                    {
                        PrevConnectedHandleBar = null;
                    }

                    // New free-air poses start only when no action, or only a flail, is running. The
                    // let-go button gives a stretched-out pose and jump gives a ball, each lasting 3 s.
                    if ((catAction == null ||
                         catAction.HasEnded) ||
                        catAction.Action == CatAction.CatActions.Flail)
                    {
                        // Let-go has priority over jump when both are held.
                        if (playerControllerScript.PressingLetGoButton)
                        {
                            catAction = CatActionFactory.GetStretchedOut(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 3f);
                            lastMovementTime = Time.fixedTime;
                        }
                        else if (playerControllerScript.PressingJumpButton)
                        {
                            catAction = CatActionFactory.GetBall(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 3f);
                            lastMovementTime = Time.fixedTime;
                        }
                    }

                    if (catAction != null)
                    {
                        // Removal of angular momentum after the launch. Using torque for a certain time period.
                        if ((catAction.Action == CatAction.CatActions.Ball) &&
                            !catAction.HasEnded && this.prevAction == CatAction.CatActions.StartFlip)
                        {
                            float timeInAnimation = Time.fixedTime - catAction.StartTime;

                            if (timeInAnimation < 0.2f)
                            {
                                dynamicBody.AddTorque(-600);
                                dynamicBody.AddForce(new Vector2(0f, 100f));
                            }
                            else if (timeInAnimation < 0.3f)
                            {
                                dynamicBody.AddTorque(-300);
                            }
                            else if (timeInAnimation < 0.4f)
                            {
                                dynamicBody.AddTorque(-150);
                            }
                        }
                        else if ((catAction.HasEnded) &&
                            (catAction.Action == CatAction.CatActions.StartFlip))
                        {
                            // A finished StartFlip is always followed by a 5 s ball pose.
                            catAction = CatActionFactory.GetBall(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 5f);
                        }
                    }
                }

                // Regrip check. connectCat sets timeCatConnected to t + 0.05, so from t + 0.85
                // each step tests whether the right shoulder is within 40 degrees of its upper
                // limit; with max 120 it needs an angle above 80. When that holds, connectCat2
                // adds the second hand and the 0 stops further checks. Until then, a 0.5 s
                // stretched-out pose keeps being restarted.
                if ((timeCatConnected > 0) &&
                    ((Time.time - timeCatConnected) > 0.8f))
                {
                    if (rightShoulder.jointAngle > (rightShoulder.limits.max - 40))
                    {
                        connectCat2();
                        timeCatConnected = 0;
                    }
                    else if (timeCatConnected > 0.01f)
                    {
                        catAction = CatActionFactory.GetStretchedOut(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 0.5f);
                    }
                }

                if (timeToUnfreezeBody > 0)
                {
                    // The rotation lock set by disconnectRightArm ends here, and -10 marks that no
                    // lock is pending.
                    if (Time.time >= timeToUnfreezeBody)
                    {
                        catBody.GetComponent<Rigidbody2D>().freezeRotation = false;
                        timeToUnfreezeBody = -10;
                    }
                }

                if (isFishTosser)
                {
                    TryTossFish();
                }
                else
                {
                    // After 10 s on a bar without input, Random.Range(0, 5) returns 0 to 4. A 0
                    // starts a 200 s pull-up. A 1 frees the right arm for 3 s and scratches an
                    // ear. Values 2 to 4 do nothing. The timer resets in all cases, so the next
                    // roll comes 10 s later.
                    if (ConnectedHandleBar != null && (Time.fixedTime - lastMovementTime > 10))
                    {
                        var chanceOfAction = Random.Range(0, 5);

                        if (chanceOfAction == 0)
                        {
                            catAction = CatActionFactory.GetPullup(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 200f);
                        }
                        else if (chanceOfAction == 1)
                        {
                            disconnectRightArm(3f);
                            catAction = CatActionFactory.GetScratchEar(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 3f);
                        }

                        lastMovementTime = Time.fixedTime;
                    }
                }
            }

            // A Ragdoll action is used as a gap in which a pending Celebrate, Throw or Flail
            // replaces it before it runs.
            if (catAction != null)
            {
                if (catAction.Action == CatAction.CatActions.Ragdoll &&
                (pendingAction == CatAction.CatActions.Celebrate || pendingAction == CatAction.CatActions.Throw || pendingAction == CatAction.CatActions.Flail))
                {
                    this.applyPendingAction();
                }

                // Runs even after death, so a death pose keeps playing. prevAction records what
                // actually ran this step.
                catAction.Run();
                prevAction = catAction.Action;
            }
            else if (!isDead)
            {
                this.applyPendingAction();
            }
        }

        /// <summary>
        /// Called every step for fish tossers, or from outside with forceToss. A tap or force
        /// throws the held fish. Whenever the hand is empty and 1 s has passed since the last toss,
        /// a new fish is attached.
        /// </summary>
        public void TryTossFish(bool forceToss = false)
        {
            var rb = rightHand.GetComponent<Rigidbody2D>();

            // Captured before this call adds any impulse, so a new fish matches the hand's earlier
            // speed.
            Vector2 handVelocity = rb.velocity;

            // DidTap is cleared even when no fish is held, so that tap is used up either way.
            if (flingyCatsController.DidTap | forceToss)
            {
                flingyCatsController.DidTap = false;

                // remove fish from hand
                if (fishInHand != null)
                {
                    // The right arm is freed and the body rotation locked for 10 s, and the hand
                    // gets an impulse of (3, 10). The fish's joint is removed before ThrowFish, so
                    // it leaves the hand with (5, 8).
                    disconnectRightArm(10f, true);
                    catAction = CatActionFactory.GetCelebration(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 10f);
                    
                    rb.AddForce(new Vector2(3, 10), ForceMode2D.Impulse);

                    Destroy(fishInHand.GetComponent<FixedJoint2D>());
                    fishInHand.GetComponent<FishScript>().ThrowFish(new Vector2(5, 8), rb.angularVelocity);
                    fishInHand = null;
                    lastTossedFish = Time.fixedTime;
                }
            }

            if (fishInHand == null)
            {
                if (Time.fixedTime - lastTossedFish > 1f)
                {
                    // The pooled fish takes the hand's velocity times its own mass as an impulse,
                    // so both start moving together. It is then held with a FixedJoint2D and drawn
                    // on WheelLayer at order 85.
                    var fish = ObjectPool.GetNewFish(FishPrefab, rightHand.transform.position, rightHand.transform.rotation);
                    var fishSpriteRenderer = fish.GetComponent<SpriteRenderer>();
                    fishSpriteRenderer.sortingLayerName = "WheelLayer";
                    fishSpriteRenderer.sortingOrder = 85;

                    Rigidbody2D rbFish = fish.GetComponent<Rigidbody2D>();
                    rbFish.AddForce(handVelocity * rbFish.mass, ForceMode2D.Impulse);

                    FixedJoint2D fishJoint = fish.AddComponent<FixedJoint2D>();
                    fishJoint.connectedBody = rb;
                    fishInHand = fish;

                    // Each new fish restarts the 10 s arm release and the celebration pose.
                    disconnectRightArm(10f, true);
                    catAction = CatActionFactory.GetCelebration(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 10f);
                }
            }
        }

        void Update()
        {
            // The head is redrawn only when the cat has at least one head sprite.
            if ((catObject != null) &&
                (catObject.Heads != null) &&
                (catObject.Heads.Count > 0))
            {
                drawCatHead();
            }
        }

        /// <summary>
        /// Chooses which head sprite to show. A change of Emotion or headIndex forces a new head.
        /// With no change, a Scared cat shifts heads every second, and a blink head returns to open
        /// eyes after its duration. An open-eyed head blinks once nextBlinkTime is reached. For
        /// example, if the rolls at Time 10 give a gap of 3 and a duration of 0.2, the blink starts
        /// at 13 and ends after 13.2.
        /// </summary>
        private void drawCatHead()
        {
            CatHead previousCatHead = catObject.Heads[headIndex];

            bool isNewHead = Emotion != prevEmotion || !(prevHeadIndex == headIndex);

            bool blink = false;

            bool isScaredEyesShift = false;

            if (isNewHead == false)
            {
                if (Emotion == Emotions.Scared)
                {
                    if (Time.time - lastTimeHeadChanged > betweenScaredEyeShiftTime)
                    {
                        isScaredEyesShift = true;
                        isNewHead = true;
                    }
                }
                else if (previousCatHead.talking.ToString().Contains("Blink"))
                {
                    if (Time.time > (nextBlinkTime + nextBlinkDuration))
                    {
                        blink = false;
                        isNewHead = true;
                        nextBlinkTime = Time.time + Random.Range(betweenBlinkTimeMin, betweenBlinkTimeMax);
                        nextBlinkDuration = Random.Range(blinkTimeMin, blinkTimeMax);
                    }
                }
                else if (Time.time >= nextBlinkTime)
                {
                    blink = true;
                    isNewHead = true;
                }
            }
            else if (Emotion == Emotions.Frightened || Emotion == Emotions.Scared)
            {
                pendingAction = CatAction.CatActions.Ragdoll;
            }

            if (isNewHead)
            {
                // While talking, no search is done and whatever headIndex already holds is drawn.
                if (!catIsTalking)
                {
                    prevHeadIndex = headIndex;

                    // Takes the first head other than the current one whose emotion matches. A
                    // scared eye shift accepts any matching head. Otherwise the blink flag decides
                    // between blink and non-blink heads, using the talking value's name. If
                    // nothing matches, headIndex and the sprite stay the same.
                    for (var i = 0; i < catObject.Heads.Count; i++)
                    {
                        if (i != headIndex)
                        {
                            CatHead catHead = catObject.Heads[i];

                            if (catHead.Emotion == Emotion)
                            {
                                if (isScaredEyesShift)
                                {
                                    headIndex = i;
                                    break;
                                }

                                if (blink && catHead.talking.ToString().Contains("Blink"))
                                {
                                    headIndex = i;
                                    break;
                                }
                                else if (!blink && !catHead.talking.ToString().Contains("Blink"))
                                {
                                    headIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                }

                headSpriteRenderer.sprite = catObject.Heads[headIndex].HeadSprite;

                // lastTimeHeadChanged moves only on a real index change. So a Scared cat with one
                // scared head retries the search every frame.
                if (headIndex != prevHeadIndex)
                {
                    lastTimeHeadChanged = Time.time;
                }
                
                // Recording both values makes the next call see no change unless something else
                // edits them.
                prevEmotion = Emotion;
                prevHeadIndex = headIndex;
            }
        }

        /// <summary>
        /// Releases the grip. ConnectedHandleBar must be non-null, because it is dereferenced at
        /// once. Timers are reset so the regrip check stops, and the wheel, glider brakes, cart,
        /// layers, activation object and cameras are all undone.
        /// </summary>
        public void disconnectCat()
        {
            timeCatConnected = 0;
            timeCatDisconnected = Time.fixedTime;

            HandleBarCollision handleBarCollisionScript = ConnectedHandleBar.GetComponent<HandleBarCollision>();

            // Peddle power
            WheelController wheelControllerScript = handleBarCollisionScript.Anchor.GetComponent<WheelController>();
            if (wheelControllerScript != null)
            {
                wheelControllerScript.SetIsActivated(isActive: false, null);
            }

            if (ConnectedHandleBar.GetComponentInParent<HangGliderScript>() != null)
            {
                overrideHitTheBrakes = false;
            }

            // The bar ignores collisions for 0.5 s, so the falling cat is not immediately caught
            // again.
            handleBarCollisionScript.ignoreCollisionUntil = Time.fixedTime + 0.5f;
            hasConnectedToHandleBar = false;
            // The joints are unhooked and disabled but kept, so that connectCat and connectCat2
            // can reuse them.
            if (hand1 != null)
            {
                if (hand1.connectedBody != null)
                {
                    hand1.connectedBody = null;
                }
                hand1.enabled = false;
            }

            if (hand2 != null)
            {
                if (hand2.connectedBody != null)
                {
                    hand2.connectedBody = null;
                }
                hand2.enabled = false;
            }

            MineCartRiderScript mineCartRiderScript = ConnectedHandleBar.gameObject.transform.parent.GetComponent<MineCartRiderScript>(); 
            if (mineCartRiderScript != null)
            {
                mineCartRiderScript.DisconnectCat(gameObject);
            }

            if (hand1 != null && hand1.attachedRigidbody != null)
            {
                // Gives the first grip hand's body an upward force of 1000 in this step.
                hand1.attachedRigidbody.AddForce(new Vector2(0, 1000f));
            }

            PrevConnectedHandleBar = ConnectedHandleBar;
            ConnectedHandleBar = null;

            if (handleBarCollisionScript.GetComponentInParent<CraneController>() != null)
            {
                GameManager.ChangeSortingLayer(gameObject, defaultSortingLayer);
            }

            GameManager.ChangeLayer(gameObject, catLayer);
            leftHand.GetComponent<SpriteRenderer>().sortingOrder = originalLeftHandSortingOrder;

            if (handleBarCollisionScript.ObjectToActivateOnlyWhenConnected != null)
            {
                handleBarCollisionScript.ObjectToActivateOnlyWhenConnected.SetActive(false);
            }

            // Subtracts the bar's ortho adjustments, which connectCat adds, and points the cameras
            // back at the body.
            foreach (GameObject cam in camerasFollowingMe)
            {
                FollowPlayer followPlayerScript = cam.GetComponent<FollowPlayer>();
                followPlayerScript.UpdateTarget(catBody, followPlayerScript.minOrthoSize - handleBarCollisionScript.MinOrthoAdjust, followPlayerScript.maxOrthoSize - handleBarCollisionScript.MaxOrthoAdjust);
            }

            // Clears the bar's back-reference to this cat.
            handleBarCollisionScript.catControllerScript = null;
        }

        /// <summary>
        /// Points the following cameras at the body. Zoom includes the bar's adjustments only while
        /// a bar is gripped.
        /// </summary>
        public void FocusCamerasOnCat()
        {
            HandleBarCollision handleBarCollisionScript = null;

            if (ConnectedHandleBar != null)
            {
                handleBarCollisionScript = ConnectedHandleBar.GetComponent<HandleBarCollision>();
            }

            foreach (GameObject cam in camerasFollowingMe)
            {
                FollowPlayer followPlayerScript = cam.GetComponent<FollowPlayer>();

                if (handleBarCollisionScript != null)
                {
                    followPlayerScript.UpdateTarget(catBody, followPlayerScript.minOrthoSize - handleBarCollisionScript.MinOrthoAdjust, followPlayerScript.maxOrthoSize - handleBarCollisionScript.MaxOrthoAdjust);
                }
                else
                {
                    followPlayerScript.UpdateTarget(catBody, followPlayerScript.minOrthoSize, followPlayerScript.maxOrthoSize);
                }
            }
        }

        /// <summary>
        /// Frees the right hand: the second grip's hand, or a left-facing cat's first. Setting
        /// timeCatConnected ahead means FixedUpdate regrips (connectCat2) only after
        /// timeToStayDisconnected plus 0.8 s. The optional body lock ends at the same time.
        /// </summary>
        public void disconnectRightArm(float timeToStayDisconnected, bool lockBodyRotation = false)
        {
            // For example, at fixedTime 20 with 10 s, the regrip check in FixedUpdate starts at
            // 30.8, and a requested rotation lock ends at Time.time 30.
            timeCatConnected = Time.fixedTime + timeToStayDisconnected;

            HingeJoint2D hand = isLeftFacing ? hand1 : hand2;
            if (hand != null)
            { 
                hand.connectedBody = null;
                hand.enabled = false;
            }

            if (lockBodyRotation)
            {
                catBody.GetComponent<Rigidbody2D>().freezeRotation = true;
                timeToUnfreezeBody = timeToStayDisconnected + Time.time;
            }
        }

        /// <summary>
        /// Adds the second hand's grip once the arm has swung up. It is called only from the regrip
        /// check, and does nothing without a cached handleBarBody.
        /// </summary>
        private void connectCat2()
        {
            if (handleBarBody != null)
            {
                if (hand2 == null)
                { 
                    // The second grip goes on the hand not used by connectCat: the right hand
                    // normally, the left hand when facing left.
                    hand2 = isLeftFacing ? leftHand.AddComponent<HingeJoint2D>() : rightHand.AddComponent<HingeJoint2D>();
                }

                hand2.enabled = true;
                hand2.autoConfigureConnectedAnchor = false;

                HandleBarCollision handleBarCollisionScript = ConnectedHandleBar.GetComponent<HandleBarCollision>();

                // A left-facing cat's right hand is its first grip, which disconnectRightArm frees:
                // it takes hold again where connectCat put it.
                if (!hand1.enabled)
                {
                    hand1.enabled = true;
                    hand1.connectedBody = handleBarCollisionScript.Anchor2 != null ? handleBarCollisionScript.Anchor.GetComponent<Rigidbody2D>() : handleBarBody;
                }

                // A bar with Anchor2 is held at each anchor body's origin. Without one, both hands
                // hold the same bar body at different fixed offsets.
                if (handleBarCollisionScript.Anchor2 != null)
                {
                    hand2.connectedBody = handleBarCollisionScript.Anchor2.GetComponent<Rigidbody2D>();
                    hand2.anchor = new Vector2(0, 0);
                    hand2.connectedAnchor = new Vector2(0, 0);
                }
                else
                {
                    hand2.connectedBody = handleBarBody;
                    hand2.anchor = new Vector2(0, 0);
                    hand2.connectedAnchor = new Vector2(-0.306523f, -0.03546488f);
                }

                // Replaces any pose, such as the repeated stretched-out pose, with a 0.2 s
                // ragdoll.
                catAction = CatActionFactory.GetRagdoll(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 0.2f);
            }
        }

        /// <summary>
        /// Makes the first grip. It needs ConnectedHandleBar and handleBarBody set, as FixedUpdate
        /// does before calling it. It then activates the wheel, cart and glider handling, switches
        /// layers, finds a hitch and retargets cameras.
        /// </summary>
        private void connectCat()
        {
            hasConnectedToHandleBar = true;
            HandleBarCollision handleBarCollisionScript = ConnectedHandleBar.GetComponent<HandleBarCollision>();

            if (hand1 == null)
            { 
                hand1 = isLeftFacing ? rightHand.AddComponent<HingeJoint2D>() : leftHand.AddComponent<HingeJoint2D>();
            }

            hand1.enabled = true;
            hand1.autoConfigureConnectedAnchor = false;

            if (handleBarCollisionScript.Anchor2 != null)
            {
                hand1.connectedBody = handleBarCollisionScript.Anchor.GetComponent<Rigidbody2D>();
                hand1.anchor = new Vector2(0, 0);
                hand1.connectedAnchor = new Vector2(0, 0);
            }
            else
            {
                // On a single-body bar the left hand is drawn one order above the bar, even on a
                // left-facing cat.
                leftHand.GetComponent<SpriteRenderer>().sortingOrder = ConnectedHandleBar.GetComponent<SpriteRenderer>().sortingOrder + 1;
                hand1.connectedBody = handleBarBody;
                hand1.anchor = new Vector2(0, 0);
                hand1.connectedAnchor = new Vector2(0.3781746f, 0.04457166f);
            }

            // Starts the regrip check, which first tests the shoulder 0.85 s after this grip.
            timeCatConnected = Time.time + 0.05f;

            WheelController wheelControllerScript = handleBarCollisionScript.Anchor.GetComponent<WheelController>();
            if (wheelControllerScript != null)
            {
                wheelControllerScript.SetIsActivated(isActive: true, gameObject);
            }

            // A cart's handlebar sits under the cart: grabbing it boards the cart.
            MineCartRiderScript mineCartRiderScript = ConnectedHandleBar.transform.parent?.GetComponent<MineCartRiderScript>();
            if (mineCartRiderScript != null)
            {
                mineCartRiderScript.ConnectCat(gameObject);
            }

            if (ConnectedHandleBar.GetComponentInParent<HangGliderScript>() != null)
            {
                overrideHitTheBrakes = true;
            }

            // The bar's collider is switched off while held, and disconnectCat's collision delay
            // governs when it catches again.
            ConnectedHandleBar.GetComponent<Collider2D>().enabled = false;
            catAction = CatActionFactory.GetRagdoll(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 0.2f);
            // Run at once, so the ragdoll pose applies in this step; FixedUpdate runs it again
            // later in the same step.
            catAction.Run();

            if (handleBarCollisionScript.gameObject.GetComponentInParent<CraneController>() != null)
            {
                GameManager.ChangeSortingLayer(gameObject, behindWheelSortingLayer);
            }

            GameManager.ChangeLayer(gameObject, ropeLayer);

            var topParent = GameManager.getTopLevelParent(ConnectedHandleBar);

            // Picks the first Hitch-tagged object whose anchor or ball body shares the bar's
            // top-level parent. If none matches, HitchScript keeps its previous value.
            GameObject[] hitches = GameObject.FindGameObjectsWithTag("Hitch");

            foreach (var hitch in hitches)
            {
                var hitchScript = hitch.GetComponent<HitchScript>();
                if (hitchScript != null)
                {
                    if (hitchScript.HitchAnchorBody != null)
                    {
                        if (GameManager.getTopLevelParent(hitchScript.HitchAnchorBody.gameObject) == topParent)
                        {
                            HitchScript = hitchScript;
                            break;
                        }
                    }

                    if (hitchScript.HitchBallBody != null)
                    {
                        if (GameManager.getTopLevelParent(hitchScript.HitchBallBody.gameObject) == topParent)
                        {
                            HitchScript = hitchScript;
                            break;
                        }
                    }
                }
            }

            if (handleBarCollisionScript.ObjectToActivateOnlyWhenConnected != null)
            {
                handleBarCollisionScript.ObjectToActivateOnlyWhenConnected.SetActive(true);
            }

            foreach (GameObject cam in camerasFollowingMe)
            {
                FollowPlayer followPlayerScript = cam.GetComponent<FollowPlayer>();
                GameObject objToFollow = catBody;

                if ((handleBarCollisionScript.ToFollow == HandleBarCollision.ObjectToFollow.Cat) || 
                    (handleBarCollisionScript.ToFollow == HandleBarCollision.ObjectToFollow.Average))
                {
                    objToFollow = catBody;
                }
            
                // Handlebar mode follows the Anchor if it has a Rigidbody2D, or else its parent if
                // that has one; otherwise it stays on the body. Cat and Average both follow the
                // body.
                if (handleBarCollisionScript.ToFollow == HandleBarCollision.ObjectToFollow.Handlebar)
                {
                    if (handleBarCollisionScript.Anchor.GetComponent<Rigidbody2D>() == null)
                    {
                        if (handleBarCollisionScript.Anchor.transform.parent != null)
                        {
                            if ((handleBarCollisionScript.Anchor.transform.parent.GetComponent<Rigidbody2D>() != null))
                            {
                                objToFollow = handleBarCollisionScript.Anchor.transform.parent.gameObject;
                            }
                        }
                    }
                    else
                    {
                        objToFollow = handleBarCollisionScript.Anchor;
                    }

                    if (objToFollow == null)
                    {
                        objToFollow = catBody;
                    }
                }

                followPlayerScript.UpdateTarget(objToFollow, followPlayerScript.minOrthoSize + handleBarCollisionScript.MinOrthoAdjust, followPlayerScript.maxOrthoSize + handleBarCollisionScript.MaxOrthoAdjust);
            }
        }

        /// <summary>
        /// Pushes left and spins the opposite way from thrustRight, spending power each step. Drain
        /// per step is Max / (Deplete / dt). With 10, 0.1 and 0.02, that is 10 / 5 = 2, so full
        /// power is gone after 5 steps, or 0.1 s.
        /// </summary>
        private void thrustLeft()
        {
            dynamicBody.AddForce(new Vector2(-thrustForcePower, 0));
            dynamicBody.AddTorque(thrustForcePower);

            this.thrustForcePower -= MagicHorizontalThrustForce / (ThrustForceDepletePowerDuration / Time.fixedDeltaTime);

            if (this.thrustForcePower < 0)
            {
                this.thrustForcePower = 0;
            }

            // Unless on a glider, a cat still moving right gets an extra force of -vx × body mass
            // × 8, so reversing direction is quick.
            if (!overrideHitTheBrakes)
            {
                if (dynamicBody.velocity.x > 0)
                {
                    dynamicBody.AddForce(new Vector2(-dynamicBody.velocity.x * dynamicBody.mass * 8, 0));
                }
            }
        }

        /// <summary>
        /// Mirror of thrustLeft. The brake applies while the cat is still moving left.
        /// </summary>
        private void thrustRight()
        {
            dynamicBody.AddForce(new Vector2(thrustForcePower, 0));
            dynamicBody.AddTorque(-thrustForcePower);
       
            this.thrustForcePower -= MagicHorizontalThrustForce / (ThrustForceDepletePowerDuration / Time.fixedDeltaTime);

            if (this.thrustForcePower < 0)
            {
                this.thrustForcePower = 0;
            }

            if (!overrideHitTheBrakes)
            {
                if (dynamicBody.velocity.x < 0)
                {
                    dynamicBody.AddForce(new Vector2(-dynamicBody.velocity.x * dynamicBody.mass * 8, 0));
                }
            }
        }
    
        /// <summary>
        /// Refills in proportion to the missing fraction, so power approaches the cap ever more
        /// slowly. With Max 10, a rebuild time of 0.5 and dt 0.02, the base step is 0.4: from 0 it
        /// adds 0.4, then 0.384 from 0.4, and so on. The clamp keeps the result at or below Max.
        /// </summary>
        private void buildThrustForce()
        {
            float percentageOfMaxPower = thrustForcePower / MagicHorizontalThrustForce;
            thrustForcePower += (1 - percentageOfMaxPower) * MagicHorizontalThrustForce / (ThrustForceRebuildPowerDuration / Time.fixedDeltaTime);

            if (this.thrustForcePower > MagicHorizontalThrustForce)
            {
                this.thrustForcePower = MagicHorizontalThrustForce;
            }
        }

        private void armsRelax()
        {
            leftShoulder.useMotor = false;
            rightShoulder.useMotor = false;
            leftElbow.useMotor = false;
            rightElbow.useMotor = false;
        }

        /// <summary>
        /// Kills the cat once, and runs init first if Start has not yet. It may fire a launcher
        /// still holding this cat's ball.
        /// </summary>
        public void KillCat(bool forceDeathMangle = false)
        {
            if (!wasInitialized)
            {
                init();
            }

            // A cat gripping a bar survives hits within invincibleIfConnectedTime of init. For
            // example, with 2 s, a hit at 1 s while gripping is ignored, but a free cat dies at
            // any time.
            if (Time.time - lifeStartTime > invincibleIfConnectedTime || ConnectedHandleBar == null)
            {
                if (!isDead)
                {
                    // A death pose is set when forced, or when some other action is running. With
                    // no action and no force, none is set, and applyPendingAction will not run for
                    // a dead cat.
                    if (forceDeathMangle || (catAction != null && catAction.Action != CatAction.CatActions.DeathMangle))
                    {
                        catAction = CatActionFactory.GetDeathMangle(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip);
                    }

                    isDead = true;
                    Emotion = Emotions.Frightened;

                    if (GameManager.CanLoseLives)
                    { 
                        // Lives never go below zero.
                        if (GameManager.NumLives > 0)
                        {
                            GameManager.NumLives--;
                        }
                    }
                    
                    timeOfDeath = Time.time;
                    
                    if (CameraShaker.Instance != null)
                    {
                        CameraShaker.Instance.ShakeOnce(magnitude: 1f, roughness: 6f, fadeInTime: 0.1f, fadeOutTime: 2f);
                    }

                    if (ConnectedHandleBar != null)
                    {
                        disconnectCat();
                    }

                    DisconnectHat();

                    // Finds a ball whose cat is this object and that a launcher still has loaded,
                    // then fires that launcher. The return stops after the first match.
                    FlingBall[] flingBalls = GameObject.FindObjectsOfType<FlingBall>();

                    foreach (FlingBall ball in flingBalls)
                    {
                        if (ball.cat == gameObject)
                        {
                            LauncherController[] launchers = GameObject.FindObjectsOfType<LauncherController>();
                            foreach (LauncherController launcher in launchers)
                            {
                                if (launcher.GetLoadedBall() == ball.gameObject)
                                {
                                    launcher.flingBall(true);
                                    return;
                                }
                            }                
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disabling the hat's hinge leaves the hat free to fall under physics.
        /// </summary>
        public void DisconnectHat()
        {
            if (hat != null)
            {
                hat.GetComponent<HingeJoint2D>().enabled = false;    
            }
        }

        /// <summary>
        /// Queues an action for applyPendingAction and stores a launch velocity that only init
        /// uses. Ragdoll takes effect at once for 10 s. Celebrate, Throw and Flail wait for the
        /// next Ragdoll action in FixedUpdate. Ball starts only when catAction is null.
        /// </summary>
        public void SetCatAction(CatAction.CatActions action, Vector2 velocity = default(Vector2))
        {
            pendingAction = action;
            initialVelocity = velocity;

            if (action == CatAction.CatActions.Ragdoll)
            {
                catAction = CatActionFactory.GetRagdoll(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 10f);
            }
        }

        /// <summary>
        /// Turns the queued action into a catAction: Ball for 0.4 s, Celebrate for 10 s with the
        /// right arm freed, Throw with the factory default, and Flail for 10. Any other value
        /// leaves catAction as it is.
        /// </summary>
        private void applyPendingAction()
        {
            if (pendingAction == CatAction.CatActions.Ball)
            {
                catAction = CatActionFactory.GetBall(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 0.4f);
            }
            else if (pendingAction == CatAction.CatActions.Celebrate)
            {
                disconnectRightArm(10f, true);
                catAction = CatActionFactory.GetCelebration(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 10f);
            }
            else if (pendingAction == CatAction.CatActions.Throw) 
            { 
                catAction = CatActionFactory.GetThrow(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip);
            }
            else if (pendingAction == CatAction.CatActions.Flail)
            {
                catAction = CatActionFactory.GetFlail(neck, leftShoulder, leftElbow, rightShoulder, rightElbow, leftHip, leftKnee, rightHip, rightKnee, tailJointsBodyToTip, 10);
            }
            // Reset on every call, so each queued action is applied at most once.
            pendingAction = CatAction.CatActions.Ragdoll;
        }

        /// <summary>
        /// Plays the chosen clip on the head's AudioSource. A missing clip plays nothing.
        /// </summary>
        public void PlaySound(CatSound catSound, bool overrideCurrentSound = false)
        {
            AudioClip audioClip = null;
            switch (catSound) {
                case CatSound.CatchFish:
                    audioClip = this.CatchFishSound;
                    break;
                case CatSound.DieMeow:
                    audioClip = this.CatDieMeowSound;
                    break;
                case CatSound.Growl:
                    audioClip = this.CatGrowlSound;
                    break;
                case CatSound.HitGrunt:
                    audioClip = this.CatHitGruntSound;
                    break;
                case CatSound.Purr:
                    audioClip = this.CatPurrSound;
                    break;
                case CatSound.SadMeow:
                    audioClip = this.CatSadMeowSound;
                    break;
                case CatSound.ScaredMeow:
                    audioClip = this.CatScaredMeow;
                    break;
            }

            if (audioClip != null)
            {
                var audioSource = head.GetComponent<AudioSource>();

                // By default a sound already playing is not interrupted and the new one is
                // skipped. overrideCurrentSound stops it first.
                if (overrideCurrentSound)
                {
                    if (audioSource.isPlaying)
                    {
                        audioSource.Stop();
                    }
                }

                if (!audioSource.isPlaying)
                {
                    audioSource.PlayOneShot(audioClip);
                }
            }
        }
}
