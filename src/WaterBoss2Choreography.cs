/*
 * Plays a scripted cutscene as a chain of phases. FixedUpdate calls one phase method based on
 * curSceneState, and each phase steps through its own actionIndex cases, waiting until Time.time
 * reaches nextActionTime before running the next case. Every phase hands off by setting
 * curSceneState to its successor and resetting actionIndex to 0, so these fields and
 * nextActionTime are timing state shared by all phases. The flow runs fade-in, train arrival,
 * crane lowering, hammering, boss appearance, player scare, train restart, crane raising and the
 * bridge strike. Later phases rely on earlier ones: trainStarts unfreezes Freezer instances that
 * lowerConstructionCat creates, and monsterHitsBridge speaks through player1Dialog, which
 * catGetsScared looks up.
 */
using Assets.Scripts.ScriptableObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static WaterBoss2Choreography;

public class WaterBoss2Choreography : MonoBehaviour
{
    /// <summary>
    /// Time at or after which the current phase may run its next case. Phases that need a case to
    /// run every step leave it in the past. Start seeds it with the current time, so the first fade
    /// step runs at once.
    /// </summary>
    float nextActionTime;
    /// <summary>
    /// Step within the current phase's switch. Each phase resets it to 0 when it hands over to the
    /// next SceneStates value.
    /// </summary>
    int actionIndex;

    /// <summary>
    /// Defaults to FadeIn, the first enum value, so the cutscene starts there without any
    /// assignment.
    /// </summary>
    SceneStates curSceneState;

    // MAIN CAMERA
    GameObject cameraPan;
    public GameObject CameraFadeCanvas;
    /// <summary>
    /// Its alpha is ramped from 1 to 0 in fadeIn to reveal the scene.
    /// </summary>
    Image cameraFadeCanvasImage;

    // CRANE ARM
    public GameObject CraneArm;
    /// <summary>
    /// Its motor is replaced whole to lower or raise the arm. Its limitState tells
    /// lowerConstructionCat when lowering has finished.
    /// </summary>
    HingeJoint2D craneArmHingeJoint;

    // CONSTRUCTION CAT
    public GameObject constructionCat;
    /// <summary>
    /// Magnitude of the crane motor speed: lowering assigns the negative value and raising the
    /// positive one.
    /// </summary>
    public float CraneArmMotorSpeed = 2.5f;
    CharacterDialog constructionCatDialog;
    HammeringScript hammeringScript;
    CatControllerScript constructionCatControllerScript;
    GameObject constructionCatHead;

    // PLAYER 1
    GameObject player1;
    GameObject catHead;
    /// <summary>
    /// Both of these are looked up lazily in catGetsScared. monsterHitsBridge later speaks through
    /// player1Dialog, so it relies on that phase having found player 1.
    /// </summary>
    CatControllerScript player1CatcontrollerScript;
    CharacterDialog player1Dialog;

    // BOSS
    GameObject waterBoss;
    GameObject waterBossHead;
    Water_boss waterBossScript;

    // TRAIN
    MusicManager musicManager;
    /// <summary>
    /// Counts the first physics steps in FixedUpdate and stops increasing at 2.
    /// </summary>
    int updateCount;
    MineCartTrainController mineCartTrainController;
    GameObject firstCart;
    public GameObject trainEngineerCat;
    CharacterDialog trainEngineerCatDialog;
    CatControllerScript trainEngineerCatControllerScript;
    GameObject trainEngineerCatHead;
    GameObject toxicBarrels;
    MetalBarrelCollision[] metalBarrelCollisions;

    /// <summary>
    /// Freezer assets assigned in the Inspector. hereComesTheTrain uses them to unfreeze the train,
    /// the barrel group and the engineer cat.
    /// </summary>
    public Assets.Scripts.ScriptableObjects.Freezer FrozenMineCartTrain;
    public Assets.Scripts.ScriptableObjects.Freezer FrozenTrainEngineerCat;
    public Assets.Scripts.ScriptableObjects.Freezer FrozenToxicBarrels;

    /// <summary>
    /// Runtime Freezer instances that lowerConstructionCat creates to freeze the train, barrels and
    /// engineer cat, and that trainStarts unfreezes. They stay null until the motor branch of
    /// lowerConstructionCat has run.
    /// </summary>
    Assets.Scripts.ScriptableObjects.Freezer frozenMineCartTrain2;
    Assets.Scripts.ScriptableObjects.Freezer frozenTrainEngineerCat2;
    Assets.Scripts.ScriptableObjects.Freezer frozenToxicBarrels2;

    // Bridge
    public GameObject OriginalBridge;
    public GameObject BustedBridge;
    /// <summary>
    /// Swapped in monsterHitsBridge: every piece in the first list is deactivated and every piece
    /// in the second is activated.
    /// </summary>
    public List<GameObject> OriginalBridgePiecesToDeactivate;
    public List<GameObject> BustedBridgePiecesToActivate;

    // Fire
    public GameObject FireParticlesPrefab;

    /// <summary>
    /// Caches the components the phases use. At least one MetalBarrelCollision must exist in the
    /// scene, because the barrel group is taken as the top-level parent of the first one found;
    /// with none, indexing [0] throws.
    /// </summary>
    void Start()
    {
        nextActionTime = Time.time;
        cameraFadeCanvasImage = CameraFadeCanvas.GetComponent<Image>();

        // An empty object with a kinematic Rigidbody2D serves as a movable camera target. Phases
        // place it or slide it with MoveTowards, then hand it to the camera controller to follow.
        cameraPan = new GameObject("Camera Pan");
        cameraPan.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

        craneArmHingeJoint = CraneArm.GetComponent<HingeJoint2D>();

        constructionCatDialog = constructionCat.GetComponent<CharacterDialog>();
        hammeringScript = constructionCat.GetComponent<HammeringScript>();
        constructionCatControllerScript = constructionCat.GetComponent<CatControllerScript>();
        constructionCatHead = GameManager.getDescendant(constructionCat, "Cat_head");

        waterBoss = GameObject.FindGameObjectWithTag("Boss");
        waterBossHead = GameManager.getDescendant(waterBoss, "Water_monster_boss_head");
        waterBossScript = waterBoss.GetComponent<Water_boss>();

        mineCartTrainController = MineCartTrainController.FindObjectOfType<MineCartTrainController>();
        firstCart = GameManager.getDescendant(mineCartTrainController.gameObject, "MineCart_for_Cat");
        trainEngineerCatDialog = trainEngineerCat.GetComponent<CharacterDialog>();
        trainEngineerCatControllerScript = trainEngineerCat.GetComponent<CatControllerScript>();
        trainEngineerCatHead = GameManager.getDescendant(trainEngineerCat, "Cat_head");

        metalBarrelCollisions = UnityEngine.Object.FindObjectsOfType<MetalBarrelCollision>();
        toxicBarrels = GameManager.getTopLevelParent(metalBarrelCollisions[0].gameObject);

        // Time.timeScale is global and persists across scene loads, so it is set back to the
        // game's original scale here.
        Time.timeScale = GameManager.origTimeScale;
    }

    /// <summary>
    /// Phases listed in the order they run. Each phase method names its successor explicitly, so
    /// only FadeIn's position as value 0 affects the flow.
    /// </summary>
    private enum SceneStates
    {
        FadeIn,
        HereComesTheTrain,
        LoweringConstructionCat,
        ConstructionCatUsesHammer,
        MonsterAppears,
        CatGetsScared,
        TrainStarts,
        ConstructionCatSeesTrain,
        MonsterHitsBridge,
    }

    private void FixedUpdate()
    {
        // On the first two physics steps only, this switches the music and turns off both
        // random-statement options on every CharacterDialog found at that time.
        if (updateCount < 2)
        {
            musicManager = FindObjectOfType<MusicManager>();
            musicManager.SetCurrentlyPlaying(musicManager.SpringBirds);
            CharacterDialog[] characterDialogs = FindObjectsOfType<CharacterDialog>();
            foreach (CharacterDialog dialog in characterDialogs)
            {
                dialog.UseCharacterDialogRandomStatements = false;
                dialog.UseRandomStatementsFromCatObject = false;
            }

            updateCount++;
        }

        // Only the current phase runs in each step. If a phase changes curSceneState, the new
        // phase starts on the next step.
        switch (curSceneState)
        {
            case SceneStates.FadeIn:
                fadeIn();
                break;
            case SceneStates.HereComesTheTrain:
                hereComesTheTrain();
                break;
            case SceneStates.LoweringConstructionCat:
                lowerConstructionCat();
                break;
            case SceneStates.ConstructionCatUsesHammer:
                constructionCatUsesHammer();
                break;
            case SceneStates.MonsterAppears:
                monsterAppears();
                break;
            case SceneStates.CatGetsScared:
                catGetsScared();
                break;
            case SceneStates.TrainStarts:
                trainStarts();
                break;
            case SceneStates.ConstructionCatSeesTrain:
                constructionCatSeesTrain();
                break;
            case SceneStates.MonsterHitsBridge:
                monsterHitsBridge();
                break;
        }
    }

    /// <summary>
    /// Step 0 places the camera target at a fixed point and waits 1 s. Step 1 then fades the black
    /// overlay out over 4 s and passes to HereComesTheTrain.
    /// </summary>
    void fadeIn()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                case 0:
                    cameraPan.transform.position = new Vector3(-252.6f, 0f, 0f);
                    GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 27f, cameraPan, 6f, 10f, true);
                    Camera.main.orthographicSize = 6;

                    actionIndex = 1;
                    nextActionTime = Time.time + 1f;
                    break;
                case 1:
                    // nextActionTime is not moved in this step, so Time.time - nextActionTime is
                    // the time since the fade began. At 2 s alpha is 1 - 2/4 = 0.5; at 4 s or
                    // later the canvas is hidden.
                    cameraFadeCanvasImage.color = new Color(0f, 0f, 0f, 1f - (Time.time - nextActionTime) / 4f);
                    if (Time.time - nextActionTime >= 4)
                    {
                        CameraFadeCanvas.SetActive(false);

                        curSceneState = SceneStates.HereComesTheTrain;
                        actionIndex = 0;
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Collects every dynamic Rigidbody2D whose name contains "Cart", sorts them nearest-first to
    /// the boss head, and gives each a chance of a fire child that shrinks with rank. With n carts,
    /// rank i is lit when Random.value * (n - i) / n &gt; 0.4, so ranks where (n - i) / n is at
    /// most 0.4 are never lit. For n = 5, rank 0 is lit with chance 0.6, rank 1 with 0.5 and rank 2
    /// about 0.33; ranks 3 and 4 are never lit. With no carts found, nothing happens.
    /// </summary>
    void addFireToMineCarts()
    {
        List<GameObject> carts = new List<GameObject>();
        Rigidbody2D[] rigidbodies = FindObjectsOfType<Rigidbody2D>();
        foreach (Rigidbody2D rigidbody in rigidbodies)
        {
            if (rigidbody.bodyType == RigidbodyType2D.Dynamic && rigidbody.name.Contains("Cart"))
            {
                carts.Add(rigidbody.gameObject);
            }
        }

        GameObject[] cartsOrderedByDistanceToBoss = carts.OrderBy(entry => Vector2.Distance(entry.transform.position, waterBossHead.transform.position)).ToArray();
        for (int i = 0; i < cartsOrderedByDistanceToBoss.Length; i++)
        {
            if (UnityEngine.Random.value * ((float)(cartsOrderedByDistanceToBoss.Length - i) / cartsOrderedByDistanceToBoss.Length) > 0.4f)
            {
                // The fire is parented to the cart so it moves with it. Carts whose name starts
                // with "Mine" get a random local offset within ±0.4 in x and ±0.6 in y; the others
                // get it at the cart's origin.
                Instantiate(FireParticlesPrefab, cartsOrderedByDistanceToBoss[i].transform).transform.localPosition = (cartsOrderedByDistanceToBoss[i].name.StartsWith("Mine")) ? new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(-0.6f, 0.6f)) : Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Entered once the train has reached the bridge trigger. Breaks the bridge, sets the carts and
    /// both hats on fire, plays the construction cat's reaction lines, then throws the hammer at
    /// the boss and waits for the hit.
    /// </summary>
    void monsterHitsBridge()
    {
        if (Time.time >= nextActionTime)
        {
            GameObject hat;

            switch (actionIndex)
            {
                // Begin animation
                case 0:

                    foreach (GameObject piece in OriginalBridgePiecesToDeactivate)
                    {
                        piece.SetActive(false);
                    }
                    foreach (GameObject piece in BustedBridgePiecesToActivate)
                    {
                        piece.SetActive(true);
                    }

                    mineCartTrainController.StopMineCartTrainRollingLoop();

                    addFireToMineCarts();

                    hat = GameManager.getDescendant(constructionCatHead, "Hat");
                    Instantiate(FireParticlesPrefab, hat.transform).transform.localPosition = Vector3.zero;
                    hat = GameManager.getDescendant(trainEngineerCatHead, "Hat");
                    Instantiate(FireParticlesPrefab, hat.transform).transform.localPosition = Vector3.zero;

                    actionIndex = 1;
                    nextActionTime = Time.time + 2f;
                    break;

                case 1:
                    // Lower Construction Cat
                    CraneArm.GetComponent<HingeJoint2D>().enabled = false;
                    // With the hinge disabled, every TargetJoint2D on the arm is switched on, so
                    // those joints take over the arm.
                    TargetJoint2D[] targetJoints = CraneArm.GetComponents<TargetJoint2D>();
                    foreach (TargetJoint2D joint in targetJoints)
                    {
                        joint.enabled = true;
                    }
                    CraneArm.GetComponent<CraneArmController>().StopIdling();

                    // 2147483647f is int.MaxValue written as a float literal.
                    constructionCatControllerScript.invincibleIfConnectedTime = 2147483647f;

                    // Disable hammer collider
                    hammeringScript.DisableHammerCollider();

                    trainEngineerCatControllerScript.KillCat(false);

                    constructionCatDialog.Speak("YOWEE!", true);
                    constructionCatControllerScript.Emotion = CatControllerScript.Emotions.Frightened;
                    constructionCatControllerScript.PlaySound(CatControllerScript.CatSound.ScaredMeow);

                    actionIndex = 2;
                    nextActionTime = Time.time + 2f;

                    break;

                case 2:
                    // Disconnect hat

                    constructionCatControllerScript.DisconnectHat();

                    constructionCatDialog.Speak("Hot hot hot!", true);
                    actionIndex = 3;
                    nextActionTime = Time.time + 3.5f;
                    break;

                case 3:
                    constructionCatDialog.Speak("My bridge! My life's work... Destroyed!", true);
                    constructionCatControllerScript.Emotion = CatControllerScript.Emotions.Sad;
                    constructionCatControllerScript.PlaySound(CatControllerScript.CatSound.SadMeow);

                    actionIndex = 4;
                    nextActionTime = Time.time + 5f;
                    break;

                case 4:
                    // Uses the dialog found in catGetsScared, so player 1 must have been found in
                    // that phase.
                    player1Dialog.Speak("Hang in there, buddy!", true);
                    actionIndex = 5;
                    nextActionTime = Time.time + 2f;
                    break;

                case 5:
                    constructionCatControllerScript.Emotion = CatControllerScript.Emotions.Angry;
                    actionIndex = 6;
                    nextActionTime = Time.time + 3f;
                    break;

                case 6:
                    constructionCatDialog.Speak("That sea monster... This is all his fault!", true);
                    constructionCatControllerScript.PlaySound(CatControllerScript.CatSound.Growl);

                    actionIndex = 7;
                    nextActionTime = Time.time + 5f;
                    break;

                // Throw hammer at the boss
                case 7:
                    GameObject bossMiddle = GameManager.getDescendant(waterBoss, "Water_monster_boss_mid");
                    // Aims 1.8 units to the right of the Water_monster_boss_mid descendant of the
                    // boss.
                    hammeringScript.ThrowHammer(bossMiddle.transform.position + new Vector3(1.8f, 0f), 15f);
                    // Follows the hammer. The first argument is 0.25 here, where the other calls
                    // pass GameManager.origTimeScale.
                    GameManager.CameraController.SlowTimeAndFollowPlayer(0.25f, 2f, hammeringScript.hammer, 5, 8, true);
                    actionIndex = 8;
                    // Setting nextActionTime to the current time lets case 8 run from the next
                    // step on, and it keeps the throw time for case 8's timeout.
                    nextActionTime = Time.time;
                    break;

                case 8:
                    // Wait until hammer has hit the boss and a bit after to give it time
                    if (waterBossScript.lastHitTime > -1) 
                    {
                        // A lastHitTime above -1 is taken as the sign that the boss has been hit.
                        actionIndex = 9;
                    }
                    else
                    { 
                        // nextActionTime holds the throw time, so this fallback calls BossHit on
                        // the first step more than 2.2 s after the throw. For example, a throw at
                        // 40.0 triggers it just after 42.2.
                        if (Time.time - nextActionTime > 2.2f)
                        {
                            // BAIL OUT -- Hammer has gone off screen or something bad happened, so call the boss hit anyway
                            waterBossScript.BossHit();
                            actionIndex = 9;
                        }
                    }  
                    break;
            }
        }
    }

    /// <summary>
    /// Starts the train and unfreezes it along with the barrels and the engineer cat. After 8 s it
    /// moves the camera to the engineer cat and plays two lines. The waits add up to 8 + 3 + 5 + 8
    /// = 24 s before the crane phase.
    /// </summary>
    void hereComesTheTrain()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                // Start train moving
                case 0:
                    // A negative motor speed with a large torque drives the train; trainStarts
                    // uses the same pair.
                    mineCartTrainController.SetMotorSpeedAndTorque(-1500f, 100000f);
                    mineCartTrainController.PlayMineCartTrainRollingLoop();

                    FrozenMineCartTrain.Unfreeze(mineCartTrainController.gameObject);
                    FrozenToxicBarrels.Unfreeze(toxicBarrels);
                    FrozenTrainEngineerCat.Unfreeze(trainEngineerCat);

                    actionIndex = 1;
                    nextActionTime = Time.time + 8f;
                    break;

                case 1:
                    GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 60f, trainEngineerCatHead, 5f, 8f, true);

                    nextActionTime = Time.time + 3f;
                    actionIndex = 2;
                    break;

                case 2:
                    trainEngineerCatDialog.Speak("Choo choo! Here comes the train!", true);
                    actionIndex = 3;
                    nextActionTime = Time.time + 5f;
                    break;

                case 3:
                    trainEngineerCatDialog.Speak("Coming through with some newfangled fuel. Back in my day it was coal or kerosene, and we liked it!", true);
                    actionIndex = 4;
                    nextActionTime = Time.time + 8f;
                    break;

                case 4:
                    // Only actionIndex is reset, because lowerConstructionCat checks the hinge and
                    // its motor before any timing.
                    curSceneState = SceneStates.LoweringConstructionCat;
                    actionIndex = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Pans from the engineer cat to the construction cat, plays a line and raises the crane arm.
    /// Then, every step, it holds the boss near waypoint 5 until the train enters the bridge
    /// trigger, and moves to MonsterHitsBridge 1 s after that.
    /// </summary>
    void constructionCatSeesTrain()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                case 0:
                    cameraPan.transform.position = trainEngineerCatHead.transform.position;
                    // The camera follows the pan object rather than the head, so case 1 can slide
                    // the view between the two cats.
                    GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 27f, cameraPan, 3f, 10f, true);

                    actionIndex = 1;
                    break;

                case 1:
                    // MoveTowards moves the target at most 2 units per physics step, so a target 7
                    // units away arrives in four steps (2, 2, 2, 1). Within 0.1 units, the camera
                    // switches to following the cat head itself.
                    cameraPan.transform.position = Vector3.MoveTowards(cameraPan.transform.position, constructionCatHead.transform.position, 2f);
                    if (Vector3.Distance(cameraPan.transform.position, constructionCatHead.transform.position) < 0.1f)
                    {
                        GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 7f, constructionCatHead, 3f, 10f, true);
                        actionIndex = 2;
                        nextActionTime = Time.time + 0.5f;
                    }
                    break;

                case 2:
                    constructionCatDialog.Speak("Wow. A minecart train full of nuclear waste. Raise me up Ralph!", true);

                    actionIndex = 3;
                    nextActionTime = Time.time + 3.5f;
                    break;

                case 3:
                    // Raise construction cat
                    JointMotor2D motor = new JointMotor2D();
                    // JointMotor2D is a struct and HingeJoint2D.motor returns a copy, so a new
                    // motor is filled in and assigned back whole. It keeps the existing
                    // maxMotorTorque and uses the positive speed.
                    motor.motorSpeed = CraneArmMotorSpeed;
                    motor.maxMotorTorque = craneArmHingeJoint.motor.maxMotorTorque;
                    craneArmHingeJoint.motor = motor;
                    CraneArm.GetComponent<CraneArmController>().RaiseArm();

                    actionIndex = 4;
                    break;

                case 4:
                    // Pause waterBossScript when it reaches point 5
                    float timeFromPoint5 = waterBossScript.getTimeFromNextPoint(5);
                    // While this case waits, the boss is frozen on any step where
                    // getTimeFromNextPoint(5) lies between 0 and 1 inclusive. It is released once
                    // the train is in the bridge trigger.
                    if (timeFromPoint5 >= 0f && timeFromPoint5 <= 1f)
                    {
                        waterBossScript.freezePosition();
                    }

                    // Wait until minecart has entered trigger.
                    if (OriginalBridge.GetComponent<BridgeController>().MineCartTrainHasEnteredTrigger == true)
                    {
                        actionIndex = 5;
                        nextActionTime = Time.time + 1f; // Wait a bit so cats can fly off before boss pops up
                        waterBossScript.unfreezePosition();
                    }
                    break;

                case 5:
                    curSceneState = SceneStates.MonsterHitsBridge;
                    actionIndex = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Unfreezes the train, barrels and engineer cat through the Freezer instances made in
    /// lowerConstructionCat, so it must run after that phase has created them. It then slides the
    /// camera target from where catGetsScared left it to the engineer cat, plays a line, and hands
    /// over to ConstructionCatSeesTrain.
    /// </summary>
    void trainStarts()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                case 0:
                    frozenTrainEngineerCat2.Unfreeze(trainEngineerCat);
                    frozenToxicBarrels2.Unfreeze(toxicBarrels);
                    frozenMineCartTrain2.Unfreeze(mineCartTrainController.gameObject);

                    mineCartTrainController.PlayMineCartTrainRollingLoop();
                    mineCartTrainController.SetMotorSpeedAndTorque(-1500f, 100000f);
                    actionIndex = 1;
                    nextActionTime = Time.time + 3f;
                    break;

                case 1:
                    // Reached 3 s after the restart. The target moves up to 2 units per step, and
                    // this case repeats until it is within 0.1 units of the head.
                    cameraPan.transform.position = Vector3.MoveTowards(cameraPan.transform.position, trainEngineerCatHead.transform.position, 2f);
                    if (Vector3.Distance(cameraPan.transform.position, trainEngineerCatHead.transform.position) < 0.1f)
                    {
                        GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 27f, trainEngineerCatHead, 3f, 10f, true);
                        actionIndex = 2;
                        nextActionTime = Time.time + 0.5f;
                    }

                    break;

                case 2:
                    trainEngineerCatDialog.Speak("Toot! Toot!", true);
                    curSceneState = SceneStates.ConstructionCatSeesTrain;
                    actionIndex = 0;
                    // This 1.5 s delay applies to the first case of ConstructionCatSeesTrain.
                    nextActionTime = Time.time + 1.5f;

                    break;
            }
        }
    }

    /// <summary>
    /// Parks the camera target on the boss head, then slides it to player 1's head while making
    /// that cat frightened. After 1.5 s the cat becomes scared and TrainStarts begins.
    /// </summary>
    void catGetsScared()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                case 0:
                    cameraPan.transform.position = waterBossHead.transform.position;
                    GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 27f, cameraPan, 3f, 10f, true);

                    actionIndex = 1;
                    break;

                case 1:
                    // Player 1 may not exist yet, so the lookup is retried every step until it
                    // succeeds. The head lookup is retried the same way, and the case does not
                    // advance until both are found.
                    if (player1 == null)
                    {
                        player1 = GameManager.GetPlayer1();
                        if (player1 != null)
                        {
                            player1CatcontrollerScript = player1.GetComponent<CatControllerScript>();
                            player1Dialog = player1.GetComponent<CharacterDialog>();
                        }
                    }

                    if (player1 != null)
                    {
                        if (catHead == null)
                        {
                            catHead = GameManager.getDescendant(player1, "Cat_head");
                        }

                        if (catHead != null)
                        {
                            player1CatcontrollerScript.Emotion = CatControllerScript.Emotions.Frightened;

                            cameraPan.transform.position = Vector3.MoveTowards(cameraPan.transform.position, catHead.transform.position, 2f);
                            if (Vector3.Distance(cameraPan.transform.position, catHead.transform.position) < 0.1f)
                            {
                                actionIndex = 2;
                                nextActionTime = Time.time + 1.5f;
                            }
                        }
                    }

                    break;

                case 2:
                    player1CatcontrollerScript.Emotion = CatControllerScript.Emotions.Scared;

                    // nextActionTime has already passed here, so trainStarts runs its first case
                    // on the next step.
                    curSceneState = SceneStates.TrainStarts;

                    actionIndex = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Case 0 only advances the index, so the camera turn waits one physics step. The boss script
    /// is enabled 1 s after the camera turns to the boss head, and 3 s later the boss music starts
    /// and CatGetsScared begins.
    /// </summary>
    void monsterAppears()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                case 0:
                    actionIndex = 1;
                    break;

                case 1:
                    GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 27f, waterBossHead, 5f, 10f, true);

                    actionIndex = 2;
                    nextActionTime = Time.time + 1f;
                    break;

                case 2:
                    waterBossScript.enabled = true;

                    actionIndex = 3;
                    nextActionTime = Time.time + 3f;
                    break;

                case 3:
                    actionIndex = 0;
                    curSceneState = SceneStates.CatGetsScared;
                    musicManager.SetCurrentlyPlaying(musicManager.WaterBossMusic);
                    break;
            }
        }
    }

    /// <summary>
    /// Enables the hammering script after the first line, raises the strike pitch through the timed
    /// lines, then requests a final hit. Case 4 sets no delay, so case 5 polls FinalHitDone from
    /// the next step on. The closing lines come 1 s and 3 s after the hit, and MonsterAppears
    /// follows 7 s after the last one.
    /// </summary>
    void constructionCatUsesHammer()
    {
        if (Time.time >= nextActionTime)
        {
            switch (actionIndex)
            {
                case 0:
                    constructionCatDialog.Speak("Alright, it's hammer time!", true);
                    actionIndex = 1;
                    nextActionTime = Time.time + 1f;
                    break;

                case 1:
                    hammeringScript.enabled = true;
                    actionIndex = 2;
                    nextActionTime = Time.time + 3f;
                    break;

                case 2:
                    constructionCatDialog.Speak("Hmm...this is a little out of tune. Tighten'er up Ralph!", true);
                    actionIndex = 3;
                    nextActionTime = Time.time + 6f;
                    break;

                case 3:
                    hammeringScript.IncreasePitchPerStrike(0.1f);
                    constructionCatDialog.Speak("Why did Mayor Fluffyton name this bridge \"Port Rail Bridge 13?\"", true);
                    actionIndex = 4;
                    nextActionTime = Time.time + 8f;
                    break;

                case 4:
                    hammeringScript.DoFinalHit();
                    actionIndex = 5;
                    break;

                case 5:
                    if (hammeringScript.FinalHitDone == true)
                    {
                        actionIndex = 6;
                        nextActionTime = Time.time + 1f;
                    }
                    break;

                case 6:
                    constructionCatDialog.Speak("That's it!", true);
                    actionIndex = 7;
                    nextActionTime = Time.time + 3f;
                    break;

                case 7:
                    constructionCatDialog.Speak("I hereby present \"The Wooden Gate Bridge\". My grandkittens will be so proud.", true);
                    actionIndex = 8;
                    nextActionTime = Time.time + 7f;
                    break;

                case 8:
                    actionIndex = 0;
                    curSceneState = SceneStates.MonsterAppears;
                    break;
            }
        }
    }

    /// <summary>
    /// Unlike the other phases, this checks the hinge limit on every step before any timing, so the
    /// phase ends as soon as the arm reaches its upper limit, whatever dialog step it is on. On the
    /// first step the motor is not yet at -CraneArmMotorSpeed, so it is set and the one-time setup
    /// runs. After that the speeds match, and only the timed lines run.
    /// </summary>
    void lowerConstructionCat()
    {
        // When arm has been lowered, start cat hammering
        if (craneArmHingeJoint.limitState == JointLimitState2D.UpperLimit)
        {
            // Stops the arm and moves on to hammering, resetting actionIndex for that phase.
            CraneArm.GetComponent<CraneArmController>().StopArm();
            curSceneState = SceneStates.ConstructionCatUsesHammer;
            actionIndex = 0;
        }
        // When arm is still moving... Check to see if the cat has hit the bridge yet
        else
        {
            // Lower arm
            if (craneArmHingeJoint.motor.motorSpeed != -CraneArmMotorSpeed)
            {
                // A new motor struct is built and assigned back, because HingeJoint2D.motor
                // returns a copy. It keeps the existing maxMotorTorque and uses the negative
                // speed.
                JointMotor2D motor = new JointMotor2D();
                motor.motorSpeed = -CraneArmMotorSpeed;
                motor.maxMotorTorque = craneArmHingeJoint.motor.maxMotorTorque;
                craneArmHingeJoint.motor = motor;
                CraneArm.GetComponent<CraneArmController>().LowerArm();

                constructionCatDialog.Speak("Keep coming.", true);
                nextActionTime = Time.time + 3f;

                GameManager.CameraController.SlowTimeAndFollowPlayer(GameManager.origTimeScale, 60f, constructionCatHead, 5f, 8f, true);

                // These Freezer instances hold the train, barrels and engineer cat while the
                // construction scenes play. trainStarts relies on them having been set here.
                frozenMineCartTrain2 = ScriptableObject.CreateInstance<Freezer>();
                frozenMineCartTrain2.Freeze(mineCartTrainController.gameObject, true);

                frozenToxicBarrels2 = ScriptableObject.CreateInstance<Freezer>();
                frozenToxicBarrels2.Freeze(toxicBarrels, true);

                frozenTrainEngineerCat2 = ScriptableObject.CreateInstance<Freezer>();
                frozenTrainEngineerCat2.Freeze(trainEngineerCat, true);
            }
            else if (Time.time >= nextActionTime)
            {
                // actionIndex arrives as 0 from hereComesTheTrain. After case 1 it is 2, which
                // matches no case, so nothing further happens until the hinge reaches its limit.
                switch (actionIndex)
                {
                    case 0:
                        constructionCatDialog.Speak("That's it, Ralph!", true);
                        actionIndex = 1;
                        nextActionTime = Time.time + 4.5f;
                        break;

                    case 1:
                        constructionCatDialog.Speak("YO STOP!!", true);
                        actionIndex = 2;
                        nextActionTime = Time.time + 2.5f;
                        break;
                }
            }
        }
    }
}
