/*
 * Assembles every object of the level from new GameObjects, components and field values. Sprite,
 * Sound, Child, Part and Hinge are the building blocks the other methods share. The cat, the ball
 * and the balling frame are made through EngineHost.Prefab, so they stay outside the world and
 * serve only as templates, while the launcher, camera rig, coin, goal and canvas are placed
 * straight into it. Build calls the rest in an order fixed by references: the ball prefab and the
 * controller both need the cat prefab, and the coin needs the ball's sprite. Names, tags and
 * parent-child placement matter, because Build and Program find several of these objects again by
 * name.
 */
using System.Collections.Generic;
using EZCameraShake;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of a level: builds in code the objects a level's scene holds, under the names
/// the game's scripts look them up by. Scenes and art are not part of the project: sprites are
/// blank and sounds silent.
/// </summary>
public static class Level
{
    /// <summary>
    /// Width and height are in world units: BlankSprite sizes the rect at 100 pixels per unit with
    /// pixelsPerUnit 100, so Sprite("Coin", 0.4f, 0.4f) has a 40 by 40 rect and bounds 0.4 units
    /// across.
    /// </summary>
    public static Sprite Sprite(string name, float width = 1, float height = 1) { return EngineHost.BlankSprite(name, width, height); }

    /// <summary>
    /// Every clip made here has SilentClip's default length of half a second, which is how long an
    /// AudioSource that plays it counts as playing.
    /// </summary>
    public static AudioClip Sound(string name) { return EngineHost.SilentClip(name); }

    /// <summary>
    /// Parenting is done before localPosition is set, so the offset is measured from the parent;
    /// with the default offset the child sits exactly on the parent's origin.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3))
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>A body part: a dynamic body with a sprite and a box collider.</summary>
    public static GameObject Part(GameObject parent, string name, Vector3 localPosition, float width = 0.3f, float height = 0.3f)
    {
        // The part is placed through Child, so its offset is relative to the parent part and
        // offsets add up along a limb.
        GameObject part = Child(parent, name, localPosition);
        part.AddComponent<SpriteRenderer>().sprite = Sprite(name, width, height);
        // Limbs weigh 0.2 each; a caller that needs a heavier piece, like the cat's body,
        // overwrites the mass afterwards.
        part.AddComponent<Rigidbody2D>().mass = 0.2f;
        // The collider box is the same size as the sprite, so what is drawn and what collides
        // match.
        part.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return part;
    }

    /// <summary>
    /// Puts the joint on the first object and connects it to the second one's Rigidbody2D, so the
    /// second must have been made with Part; the limits are angles in degrees, ±90 unless given,
    /// and only take effect because useLimits is switched on.
    /// </summary>
    public static HingeJoint2D Hinge(GameObject on, GameObject to, float min = -90, float max = 90)
    {
        HingeJoint2D joint = on.AddComponent<HingeJoint2D>();
        joint.connectedBody = to.GetComponent<Rigidbody2D>();
        joint.useLimits = true;
        joint.limits = new JointAngleLimits2D { min = min, max = max };
        return joint;
    }

    /// <summary>The cat's look: a body part sprite each and a face per emotion, open and blinking.</summary>
    public static CatObject Tabby(bool isPlayer1 = true)
    {
        // The look is a ScriptableObject instance, not a GameObject, so it lives outside the world
        // and is only referenced by whoever holds it.
        CatObject cat = ScriptableObject.CreateInstance<CatObject>();
        cat.name = "Tabby";
        cat.isPlayer1 = isPlayer1;
        // Two heads are added per emotion, one open and one blinking; for Normal the sprites are
        // named "HeadNormal" and "HeadNormalBlink", so the list ends up with twice as many heads
        // as the enum has values.
        foreach (CatControllerScript.Emotions emotion in System.Enum.GetValues(typeof(CatControllerScript.Emotions)))
        {
            cat.Heads.Add(new CatHead { HeadSprite = Sprite("Head" + emotion), Emotion = emotion, talking = Talking.NotTalking });
            cat.Heads.Add(new CatHead { HeadSprite = Sprite("Head" + emotion + "Blink"), Emotion = emotion, talking = Talking.B_M_P_Blink });
        }
        // Only one random phrase is given, and only for the Normal emotion.
        cat.RandomPhrases.Add(new CatPhrase { Emotion = CatControllerScript.Emotions.Normal, Phrase = "Meow." });
        return cat;
    }

    /// <summary>The cat prefab: the ragdoll rig CatControllerScript finds by name and joint.</summary>
    public static GameObject CatPrefab(CatObject look = null)
    {
        // Prefab runs the lambda at once and returns the finished root, so every part below is
        // built in prefab mode and kept out of the world; look is captured and read only during
        // that build.
        return EngineHost.Prefab("Cat", cat =>
        {
            // The Player tag and layer 11 go on the root only; the parts below are not given them.
            cat.tag = "Player";
            cat.layer = 11;
            // The body is the root of the ragdoll at the cat's origin, and with mass 1 it is five
            // times as heavy as each 0.2 limb.
            GameObject body = Part(cat, "Cat_body", Vector3.zero, 0.5f, 0.7f);
            body.GetComponent<Rigidbody2D>().mass = 1;
            // Shirt and the two sleeves get an empty SpriteRenderer and no body, so they ride
            // along with their part without taking part in physics.
            Child(body, "Shirt").AddComponent<SpriteRenderer>();
            // Each arm piece is a child of the one before, so offsets add up: the left hand sits
            // 0.2 + 0.2 + 0.2 = 0.6 across and 0.3 + 0.1 + 0.1 = 0.5 up from the body.
            GameObject leftArm = Part(body, "Cat_arm", new Vector3(0.2f, 0.3f));
            GameObject leftForearm = Part(leftArm, "Cat_forearm_left", new Vector3(0.2f, 0.1f));
            GameObject leftHand = Part(leftForearm, "Cat_hand_left", new Vector3(0.2f, 0.1f), 0.1f, 0.1f);
            Child(leftArm, "LeftSleeve").AddComponent<SpriteRenderer>();
            // The right arm mirrors the left with negative x, so its hand ends at (-0.6, 0.5) from
            // the body.
            GameObject rightArm = Part(body, "Cat_arm_front", new Vector3(-0.2f, 0.3f));
            GameObject rightForearm = Part(rightArm, "Cat_forearm_right", new Vector3(-0.2f, 0.1f));
            GameObject rightHand = Part(rightForearm, "Cat_hand_right", new Vector3(-0.2f, 0.1f), 0.1f, 0.1f);
            Child(rightArm, "RightSleeve").AddComponent<SpriteRenderer>();
            // The head sits 0.6 above the body and carries the cat's AudioSource.
            GameObject head = Part(body, "Cat_head", new Vector3(0, 0.6f), 0.4f, 0.4f);
            head.AddComponent<AudioSource>();
            // The hat is made with Child, not Part, so it gets no collider and no mass setting,
            // and its hinge to the head's body has no limits switched on.
            GameObject hat = Child(head, "Hat", new Vector3(0, 0.25f));
            hat.AddComponent<SpriteRenderer>();
            hat.AddComponent<HingeJoint2D>().connectedBody = head.GetComponent<Rigidbody2D>();
            // The legs sit 0.15 either side of the body's centre and 0.45 down, and each foot
            // hangs 0.25 below its leg.
            GameObject leftLeg = Part(body, "Cat_leg left", new Vector3(0.15f, -0.45f));
            GameObject leftFoot = Part(leftLeg, "Cat_foot left", new Vector3(0, -0.25f));
            GameObject rightLeg = Part(body, "Cat_leg right", new Vector3(-0.15f, -0.45f));
            GameObject rightFoot = Part(rightLeg, "Cat_foot right", new Vector3(0, -0.25f));
            // Tail is a plain holder without a body; the three tail parts are siblings under it at
            // x 0, -0.2 and -0.4, and only the hinges below chain them together.
            GameObject tail = Child(body, "Tail", new Vector3(-0.3f, -0.3f));
            GameObject tailLong = Part(tail, "Cat_tail_long", Vector3.zero);
            GameObject tailShort = Part(tail, "Cat_tail_short", new Vector3(-0.2f, 0));
            GameObject tailEnd = Part(tail, "Cat_tail_end", new Vector3(-0.4f, 0));

            // Each hinge sits on the inner piece and holds the outer one: the arms swing freely
            // through ±180, the legs and the first tail piece use the ±90 default, and the head
            // turns only ±30.
            Hinge(body, leftArm, -180, 180);
            Hinge(body, rightArm, -180, 180);
            Hinge(body, leftLeg);
            Hinge(body, rightLeg);
            Hinge(body, head, -30, 30);
            Hinge(body, tailLong);
            // Forearms bend only from 0 to 150 degrees and feet only from -150 to 0, so these
            // joints fold one way each, in opposite directions.
            Hinge(leftArm, leftForearm, 0, 150);
            Hinge(rightArm, rightForearm, 0, 150);
            Hinge(leftLeg, leftFoot, -150, 0);
            Hinge(rightLeg, rightFoot, -150, 0);
            // The tail is chained long to short to end, so it bends at two joints beyond its hinge
            // on the body.
            Hinge(tailLong, tailShort);
            Hinge(tailShort, tailEnd);

            // The controller is added last so its hand fields can point at parts that already
            // exist; when no look is given, every call makes a new Tabby.
            CatControllerScript controller = cat.AddComponent<CatControllerScript>();
            controller.catObject = look ?? Tabby();
            controller.leftHand = leftHand;
            controller.rightHand = rightHand;
            cat.AddComponent<PlayerControllerScript>();
            cat.AddComponent<AliveTest>();
        });
    }

    /// <summary>The rubber ball a launcher loads: the flung cat rolled up.</summary>
    public static GameObject BallPrefab(GameObject catPrefab)
    {
        // The rolled-up frame is its own prefab, built once and listed three times below, so every
        // balling frame shows the same blank sprite.
        GameObject frame = EngineHost.Prefab("CatBalling", f => f.AddComponent<SpriteRenderer>().sprite = Sprite("CatBalling"));
        return EngineHost.Prefab("RubberBall", ball =>
        {
            // The ball carries the same Player tag as the cat.
            ball.tag = "Player";
            ball.AddComponent<SpriteRenderer>().sprite = Sprite("RubberBall", 0.6f, 0.6f);
            ball.AddComponent<Rigidbody2D>();
            // A radius of 0.3 matches the 0.6-unit sprite, so the circle fills the drawn ball.
            ball.AddComponent<CircleCollider2D>().radius = 0.3f;
            ball.AddComponent<LineRenderer>();
            ball.AddComponent<AudioSource>();
            FlingBall flingBall = ball.AddComponent<FlingBall>();
            // FlingBall here and AliveTest below both get the cat prefab itself, which stays
            // outside the world.
            flingBall.CatPrefab = catPrefab;
            flingBall.CatsBallingPrefabs = new List<GameObject> { frame, frame, frame };
            flingBall.FurPoofPrefabs = new List<GameObject>();
            AliveTest aliveTest = ball.AddComponent<AliveTest>();
            aliveTest.cat = catPrefab;
            aliveTest.DoesAnimate = true;
            ball.AddComponent<BallBounce>().bounceSound = Sound("Bounce");
        });
    }

    /// <summary>The camera rig: a holder that follows and zooms, and the main camera that shakes.</summary>
    public static GameObject CameraHolder(GameObject objectToFollow)
    {
        // The holder is a root object, and the camera is its child at z -10, behind the z 0 plane
        // every level object is placed on.
        GameObject holder = new GameObject("CameraHolder");
        GameObject mainCamera = Child(holder, "Main Camera", new Vector3(0, 0, -10));
        // Camera.main finds the camera by this tag, and Program's Screen conversion goes through
        // Camera.main, so without the tag no mouse position can be computed.
        mainCamera.tag = "MainCamera";
        Camera camera = mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CameraShaker>();
        // FollowPlayer lives on the holder but is handed the child camera and the object to follow
        // directly.
        FollowPlayer followPlayer = holder.AddComponent<FollowPlayer>();
        followPlayer.theCam = camera;
        followPlayer.objectToFollow = objectToFollow;
        holder.AddComponent<CameraController>();
        holder.AddComponent<CameraBounds>().enabled = false;
        holder.AddComponent<CameraPerspective>();
        return holder;
    }

    public static FlingyCatsController Controller(GameObject ballPrefab, GameObject catPrefab)
    {
        FlingyCatsController controller = new GameObject("FlingyCatsController").AddComponent<FlingyCatsController>();
        controller.RubberBallPrefab = ballPrefab;
        controller.CatPrefab = catPrefab;
        // The controller starts knowing one look, taken from the cat prefab; catPrefab must carry
        // a CatControllerScript, as CatPrefab's result does, or reading catObject fails.
        controller.AllCatObjects.Add(catPrefab.GetComponent<CatControllerScript>().catObject);
        return controller;
    }

    /// <summary>A handlebar hanging from a rope of links under a fixed anchor.</summary>
    public static StandardRopeScript Rope(GameObject parent, string name, Vector3 localPosition, Rigidbody2D topAnchor, GameObject handlebar)
    {
        GameObject scaffold = Child(parent, name, localPosition);
        StandardRopeScript rope = scaffold.AddComponent<StandardRopeScript>();
        rope.TopAnchor = topAnchor;
        rope.TopKnot = Sprite("TopKnot", 0.2f, 0.2f);
        rope.Link = Sprite("Link", 0.1f, 0.3f);
        rope.HandleBar = Sprite("Handlebar", 0.8f, 0.1f);
        rope.NumLinks = 3;
        rope.OddsToSpawnCat = 0;
        rope.handleBar = handlebar;
        // The handlebar is moved under the scaffold after the rope script holds it, so it lives
        // and is destroyed with the rope's object.
        handlebar.transform.parent = scaffold.transform;
        return rope;
    }

    public static GameObject Handlebar(string name = "Handlebar")
    {
        // The sprite and the collider are both 0.8 by 0.1; the body is left dynamic here, and Goal
        // makes its own bar static.
        GameObject bar = new GameObject(name);
        bar.AddComponent<SpriteRenderer>().sprite = Sprite("Handlebar", 0.8f, 0.1f);
        bar.AddComponent<Rigidbody2D>();
        bar.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.1f);
        bar.AddComponent<AudioSource>();
        bar.AddComponent<HandleBarCollision>();
        return bar;
    }

    /// <summary>The slingshot: a frame, its fling scaffold and the handlebar a ball is loaded on.</summary>
    public static LauncherController Launcher(Vector3 position)
    {
        // The launcher root sits at the given position; its frame and scaffold are children two
        // units above it.
        GameObject launcher = new GameObject("Launcher");
        launcher.transform.position = position;
        launcher.AddComponent<AudioSource>();
        LauncherProperties properties = launcher.AddComponent<LauncherProperties>();
        properties.RubberbandSprite = Sprite("Rubberband", 0.1f, 1);
        properties.StretchSound = Sound("Stretch");
        properties.FlingSound = Sound("Fling");
        GameObject frame = Child(launcher, "LauncherFrame", new Vector3(0, 2));
        // The frame's static body is the fixed point the rope hangs from.
        frame.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        // Each call makes a new handlebar for its rope, under Handlebar's default name.
        Rope(launcher, "FlingScaffold", new Vector3(0, 2), frame.GetComponent<Rigidbody2D>(), Handlebar());
        // LauncherController is added after everything around it exists, and its component, not
        // the GameObject, is returned.
        return launcher.AddComponent<LauncherController>();
    }

    public static CoinScript Coin(Vector3 position, Sprite ballSprite)
    {
        GameObject coin = new GameObject("Coin");
        coin.transform.position = position;
        coin.layer = 6;
        coin.AddComponent<SpriteRenderer>().sprite = Sprite("Coin", 0.4f, 0.4f);
        // The collider is a trigger, so a ball passes through the coin and only trigger messages
        // are exchanged.
        coin.AddComponent<CircleCollider2D>().isTrigger = true;
        coin.AddComponent<AudioSource>().clip = Sound("Coin");
        CoinScript script = coin.AddComponent<CoinScript>();
        // The coin keeps the sprite it is given; Build passes the rubber ball's sprite.
        script.ballSprite = ballSprite;
        return script;
    }

    /// <summary>The goal: a win trigger beside the handlebar the cat must end up holding.</summary>
    public static WinTriggerScript Goal(Vector3 position)
    {
        GameObject goal = new GameObject("Goal");
        goal.transform.position = position;
        // The goal root has a static body, which fixes the whole goal in place.
        goal.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        GameObject trigger = Child(goal, "WinTrigger");
        trigger.tag = "WinTrigger";
        BoxCollider2D area = trigger.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        // The trigger box is 4 by 4 and centred on the goal: at Build's (9, 2) it covers x 7 to 11
        // and y 0 to 4.
        area.size = new Vector2(4, 4);
        GameObject bar = Handlebar();
        bar.transform.parent = goal.transform;
        // The bar is parented first and placed afterwards, so (0, 1) is relative to the goal: at
        // (9, 2) the bar ends up at (9, 3), inside the trigger area.
        bar.transform.localPosition = new Vector3(0, 1);
        bar.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        // The bar is made static like the goal and anchored to it.
        bar.GetComponent<HandleBarCollision>().Anchor = goal;
        // The script sits on the same child as the trigger box and the WinTrigger tag.
        return trigger.AddComponent<WinTriggerScript>();
    }

    static TextMeshProUGUI Text(GameObject parent, string name)
    {
        // The RectTransform is added before TextMeshProUGUI, so the text is created on an object
        // that already has a rect-based transform.
        GameObject text = Child(parent, name);
        text.AddComponent<RectTransform>();
        return text.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>The HUD and end screen: counters, the centre panel, and the pause button with its
    /// panel (resume, restart and quit).</summary>
    public static LevelEndScript ScoreCanvas()
    {
        GameObject canvas = new GameObject("ScoreCanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<AudioSource>();
        GameObject topPanel = Child(canvas, "TopPanel");
        RectTransform topRect = topPanel.AddComponent<RectTransform>();
        // Only the top panel's upper-right corner is moved, 300 units right of its anchors; the
        // other panels keep their default rects.
        topRect.offsetMax = new Vector2(300, 0);
        Text(topPanel, "LivesText");
        Text(topPanel, "CoinsText");
        Text(topPanel, "StageText");
        GameObject centerPanel = Child(canvas, "CenterPanel");
        centerPanel.AddComponent<RectTransform>();
        Text(centerPanel, "CenterText");
        GameObject topRightPanel = Child(canvas, "TopRightPanel");
        topRightPanel.AddComponent<RectTransform>();
        // PauseButton and the pause panel's two buttons are empty objects that carry only their
        // script.
        Child(topRightPanel, "PauseButton").AddComponent<PauseScript>();
        GameObject pausePanel = Child(canvas, "PausePanel");
        pausePanel.AddComponent<RectTransform>();
        Child(pausePanel, "ResumeButton").AddComponent<UnpauseScript>();
        Child(pausePanel, "RestartButton").AddComponent<RestartGameScript>();
        // The panel and its two buttons are built first and deactivated last, so all three start
        // inactive.
        pausePanel.SetActive(false);
        // LevelEndScript sits on the canvas root, and it is what the caller gets back.
        LevelEndScript levelEnd = canvas.AddComponent<LevelEndScript>();
        levelEnd.blingSound = Sound("Bling");
        levelEnd.winSound = Sound("Win");
        levelEnd.loseSound = Sound("Lose");
        return levelEnd;
    }

    /// <summary>The example's level: a launcher, a coin on the way and the goal beyond it.</summary>
    public static void Build()
    {
        GameObject cat = CatPrefab();
        GameObject ball = BallPrefab(cat);
        Controller(ball, cat);
        LauncherController launcher = Launcher(Vector3.zero);
        // The camera follows the launcher's handlebar, looked up under the launcher by Handlebar's
        // default name.
        CameraHolder(GameManager.getDescendant(launcher.gameObject, "Handlebar"));
        // The coin sits at (4, 3), between the launcher at the origin and the goal at (9, 2), and
        // takes the ball prefab's 0.6-unit sprite.
        Coin(new Vector3(4, 3), ball.GetComponent<SpriteRenderer>().sprite);
        Goal(new Vector3(9, 2));
        ScoreCanvas();
    }
}
