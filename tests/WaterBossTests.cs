/*
 * Tests for the water boss fight, its opening and the bridge cutscene. Boss builds the boss rig
 * and everything it looks up, and Path builds an ordered list of path points. HitWithBall copies
 * the static Ball, which Boss sets, so Boss must run first. RunTo logs dialog lines frame by
 * frame. Hinge motors are not solved, so Motors turns the crane arm and the hammer by hand on each
 * frame of the bridge test. The constructor turns gravity off for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Spit = BossPathPointVars.SpitObjects;

/// <summary>J42 the boss fight, J43 the boss opening, J44 the bridge cutscene.</summary>
public class WaterBossTests : GameTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with zero gravity.
    /// </summary>
    public WaterBossTests()
    {
        Physics2D.gravity = Vector2.zero;
    }

    /// <summary>A path: a container whose children, in order, are the points.</summary>
    static GameObject Path(string name, params (Vector3 at, Action<BossPathPointVars> set)[] points)
    {
        GameObject path = new GameObject(name);
        for (int i = 0; i < points.Length; i++)
        {
            BossPathPointVars vars = Level.Child(path, name + i, points[i].at).AddComponent<BossPathPointVars>();
            points[i].set?.Invoke(vars);
        }
        return path;
    }

    /// <summary>
    /// Pairs a position with an optional point setup, for passing to Path.
    /// </summary>
    static (Vector3, Action<BossPathPointVars>) At(float x, float y, Action<BossPathPointVars> set = null) { return (new Vector3(x, y), set); }

    /// <summary>
    /// Adds each component type in turn and returns the same object, so calls can be chained.
    /// </summary>
    static GameObject With(GameObject go, params Type[] components)
    {
        foreach (Type component in components)
        {
            go.AddComponent(component);
        }
        return go;
    }

    /// <summary>
    /// The MusicManager gets an AudioSource and the two clips the opening and bridge tests check
    /// for.
    /// </summary>
    static void Music()
    {
        MusicManager manager = With(new GameObject("MusicManager"), typeof(AudioSource)).AddComponent<MusicManager>();
        manager.SpringBirds = Level.Sound("SpringBirds");
        manager.WaterBossMusic = Level.Sound("WaterBossMusic");
    }

    /// <summary>
    /// Set by Boss to the player ball prefab and copied by HitWithBall. Because it is static, each
    /// Boss call replaces it.
    /// </summary>
    static GameObject Ball;

    /// <summary>The boss (head, spit location, jaw, hit box, sounds, what it spits, its paths) and
    /// the launcher, camera, pointer controller and dialog panel it looks up.</summary>
    static Water_boss Boss(GameObject path = null, Action<Water_boss> extra = null)
    {
        Water_boss boss = null;
        EngineHost.Build(() =>
        {
            GameObject cat = Level.CatPrefab();
            Ball = Level.BallPrefab(cat);
            Level.Controller(Ball, cat);
            new GameObject("Launcher").AddComponent<LauncherProperties>();
            Scenes.DialogPanel(With(new GameObject("ScoreCanvas"), typeof(AudioSource)));

            // The kinematic root at (0, -5) is tagged Boss and has a circle collider of radius 2.
            // The rocks test touches that collider.
            GameObject root = With(Body(null, "Water_boss", new Vector3(0, -5), RigidbodyType2D.Kinematic), typeof(Animator), typeof(AudioSource));
            root.tag = "Boss";
            root.AddComponent<CircleCollider2D>().radius = 2;
            GameObject head = Body(root, "Water_monster_boss_head", new Vector3(2, -5), RigidbodyType2D.Kinematic);
            Level.Child(head, "SpitLocation", new Vector3(1, 0));
            GameObject jaw = With(Level.Child(root, "Water_monster_boss_jaw", new Vector3(2.5f, -0.5f)), typeof(KillJawCollisions));
            jaw.AddComponent<BoxCollider2D>().isTrigger = true;
            // This trigger on the mid body is the hit box that HitWithBall touches.
            With(Body(root, "Water_monster_boss_mid", new Vector3(0, -5), RigidbodyType2D.Kinematic), typeof(Water_boss_hit)).AddComponent<BoxCollider2D>().isTrigger = true;
            Level.CameraHolder(head);

            boss = root.AddComponent<Water_boss>();
            foreach (string clip in new[] { "Roar", "BiteMiss", "BiteHit", "Pain1", "Pain2", "Pain3", "Explode", "Spit" })
            {
                // Each name must match a public field of Water_boss, and the field is set by
                // reflection to a sound of the same name.
                typeof(Water_boss).GetField(clip).SetValue(boss, Level.Sound(clip));
            }
            Type[] spat = { typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator), typeof(AudioSource) };
            boss.PufferPrefab = EngineHost.Prefab("Puffer", p => With(p, spat).AddComponent<Puffer_squish>());
            boss.RadiactiveBallPrefab = EngineHost.Prefab("RadioactiveBall", p => With(p, spat).AddComponent<RadioactiveBallScript>().ExplosionPrefab = EngineHost.Prefab("Explosion"));
            boss.BossExplosionPrefab = EngineHost.Prefab("BossExplosion");
            boss.WaterBubblePrefab = EngineHost.Prefab("WaterBubble", p => With(p, typeof(Rigidbody2D), typeof(WaterBubbleScript)));
            // All three phases share this one list, so the boss swims the same path in each.
            boss.FirstPathPoints = boss.SecondPathPoints = boss.ThirdPathPoints = new List<GameObject> { path ?? Path("Loop", At(0, -5), At(6, -5), At(6, -9)) };
            // Three after-hit paths, each running from (-4, -8) to (4, -8).
            boss.AfterHitPathPoints = Enumerable.Range(0, 3).Select(i => Path("AfterHit" + i, At(-4, -8), At(4, -8))).ToList();
            extra?.Invoke(boss);
        });
        return boss;
    }

    /// <summary>A live player ball entering the boss's hit box at this speed.</summary>
    static void HitWithBall(float speed)
    {
        GameObject ball = Object.Instantiate(Ball, new Vector3(0, -3), Quaternion.identity);
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(speed, 0);
        // One frame runs before the contact, so the copy is live and moving at the given speed
        // when it reaches the hit box.
        EngineHost.Frame();
        EngineHost.Touch(ball.GetComponent<Collider2D>(), GameObject.Find("Water_monster_boss_mid").GetComponent<Collider2D>());
    }

    [Fact]
    public void Three_hits_from_fast_live_balls_each_anger_the_boss_and_the_third_kills_it_and_wins()
    {
        Water_boss boss = Boss(extra: b => b.enabled = false);
        DialogScript dialog = GameManager.getDescendant(GameObject.Find("ScoreCanvas"), "DialogPanel").GetComponent<DialogScript>();
        EngineHost.Build(() => Scenes.Cat(new Vector3(-20, 10)));
        // The game's clock is past 90 s when the fight starts (the opening enables the boss); a
        // hit counts once afterHitAngryTime has passed since lastHitTime, -1 at first.
        Scenes.RunTo(0, 100);
        boss.enabled = true;
        Scenes.RunTo(100, 89);
        Assert.Equal("", dialog.statement); // no complaint about the launcher yet
        Scenes.RunTo(100, 91);
        Assert.EndsWith("here!!", dialog.statement);
        // Speed 10 does not count as a hit, while the loop's speed 15 does.
        HitWithBall(10); // not faster than the limit
        for (int hit = 1; hit <= 3; hit++)
        {
            HitWithBall(15);
            // Each loop pass lands one counted hit, then one ignored hit, and the pain clip played
            // matches the hit number. The wait ends when the anger clears (lastHitTime back below
            // 0) or, after the third hit, when numHits passes 3.
            HitWithBall(15); // ignored: the boss is angry
            Assert.Equal(hit, boss.numHits);
            Assert.Equal("Pain" + hit, EngineHost.Played(boss.GetComponent<AudioSource>()).Last().name);
            Assert.True(Carnival.Until(() => boss.lastHitTime < 0 || boss.numHits > 3, boss.afterHitAngryTime + 1));
        }

        // Once the boss is dead it explodes and its head is detached from the root.
        Assert.True(Carnival.Until(() => GameManager.levelState == GameManager.LevelState.Success, 6));
        Assert.Equal(6, boss.numHits);
        Assert.True(boss.GetComponent<Animator>().GetBool("isDead"));
        Assert.NotNull(GameObject.Find("BossExplosion(Clone)"));
        Assert.Null(GameObject.Find("Water_monster_boss_head").transform.parent);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Advances whole frames of 0.02 s each.
    /// </summary>
    static void Step(int fixedSteps)
    {
        for (int i = 0; i < fixedSteps; i++)
        {
            EngineHost.Frame(0.02f);
        }
    }

    [Fact]
    public void The_boss_swims_each_point_at_its_speed_and_turning_and_spits_what_the_point_says()
    {
        Water_boss boss = Boss(Path("Loop",
            At(4, -5, v =>
            {
                v.rotationSpeed = 100;
                v.transform.rotation = Quaternion.Euler(0, 0, 30);
                v.BossAnimation = BossPathPointVars.BossAnimations.SwimLight;
                v.ObjectToShoot = Spit.Puffer;
                v.shotVelocityMin = v.shotVelocityMax = new Vector2(-3, 2);
                v.shotDelay = 0.1f;
            }),
            At(4, -1, v => v.ObjectToShoot = Spit.RadioactiveBall),
            At(0, -1, v => v.speed = 0.2f)));
        Step(3);
        // After three steps (0.06 s) the boss has moved 0.4 toward the first point and already has
        // that point's 30° rotation and light swim animation.
        Assert.Equal(new Vector3(0.4f, -5), boss.transform.position);
        Assert.Equal(30, boss.transform.eulerAngles.z, 3);
        Assert.Equal("Base Layer.Water_boss_swim_light", EngineHost.PlayedState(boss.GetComponent<Animator>()));

        Step(9);
        // After twelve steps in all, it reaches (4, -5) and spits a puffer. The puffer's shot
        // velocity of (-3, 2) is checked only loosely, and the puffer ignores the boss's
        // collisions.
        Assert.Equal(new Vector3(4, -5), boss.transform.position);
        Puffer_squish puffer = Object.FindObjectOfType<Puffer_squish>();
        Assert.True(puffer.GetComponent<Rigidbody2D>().velocity.x < -2 && puffer.GetComponent<Rigidbody2D>().velocity.y > 1);
        Assert.Equal(boss.gameObject, puffer.GetComponent<ColliderRules>().colliderToIgnore);

        // Within a second it reaches (0, -1). By then there is one puffer and one radioactive
        // ball, so each point spits only once.
        Assert.True(Carnival.Until(() => boss.transform.position == new Vector3(0, -1), 1));
        Assert.Single(Object.FindObjectsOfType<Puffer_squish>());
        Assert.Single(Object.FindObjectsOfType<RadioactiveBallScript>());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_jaws_kill_a_cat_and_bite_and_spat_puffers_are_out_of_their_reach_for_0_3_s()
    {
        Water_boss boss = Boss(Path("Loop", At(0, -5, v => v.ObjectToShoot = Spit.Puffer), At(60, -5)));
        Collider2D jaw = GameObject.Find("Water_monster_boss_jaw").GetComponent<Collider2D>();
        Animator animator = boss.GetComponent<Animator>();
        Assert.True(Carnival.Until(() => Object.FindObjectOfType<Puffer_squish>() != null, 1));
        Puffer_squish puffer = Object.FindObjectOfType<Puffer_squish>();

        // Touched right after it is spat, the puffer keeps its lifeSpan of 20 and no bite starts.
        EngineHost.Touch(puffer.GetComponent<Collider2D>(), jaw);
        Assert.Equal(20, puffer.lifeSpan);
        Assert.False(animator.GetBool("isBite"));
        EngineHost.Frames(20);
        // 20 frames later the same touch bites, cutting the puffer's lifeSpan below 2.
        EngineHost.Touch(puffer.GetComponent<Collider2D>(), jaw);
        Assert.True(puffer.lifeSpan < 2);
        Assert.True(animator.GetBool("isBite"));
        // When the puffer leaves the jaw, the bite ends in BiteMiss.
        EngineHost.Touch(puffer.GetComponent<Collider2D>(), jaw, default(Vector2), EngineHost.Contact.Exit);
        EngineHost.Frames(10);
        Assert.Equal("BiteMiss", boss.GetComponent<AudioSource>().clip.name);

        EngineHost.Frames(60);
        Assert.False(animator.GetBool("isBite"));
        // After 60 more frames the bite is over. A fresh cat at (2, -5) whose body touches the jaw
        // dies, and the bite ends in BiteHit.
        CatControllerScript cat = Object.Instantiate(Level.CatPrefab(), new Vector3(2, -5), Quaternion.identity).GetComponent<CatControllerScript>();
        EngineHost.Frame();
        EngineHost.Touch(GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Collider2D>(), jaw);
        EngineHost.Frames(10);
        Assert.True(cat.isDead);
        Assert.True(animator.GetBool("isBite"));
        Assert.Equal("BiteHit", boss.GetComponent<AudioSource>().clip.name);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_hit_boss_sinks_then_swims_its_after_hit_path_flashing_red_until_its_anger_passes()
    {
        Water_boss boss = Boss();
        SpriteRenderer head = GameObject.Find("Water_monster_boss_head").GetComponent<SpriteRenderer>();
        EngineHost.Frames(600);
        HitWithBall(15);
        EngineHost.Frames(3);
        Assert.Equal("Base Layer.Water_boss_hit", EngineHost.PlayedState(boss.GetComponent<Animator>()));

        // Runs 1.5 s with a condition that never holds. After that, the head is tinted red (full
        // red, reduced green).
        Carnival.Until(() => false, 1.5f);
        Assert.Equal(1, head.color.r);
        Assert.True(head.color.g < 1);
        // The boss then reaches (4, -8), the end of its after-hit path, and the head turns white
        // once lastHitTime is reset.
        Assert.True(Carnival.Until(() => boss.transform.position == new Vector3(4, -8), 8));
        Assert.True(Carnival.Until(() => boss.lastHitTime < 0, 10));
        Assert.Equal(Color.white, head.color);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_roaring_boss_blows_up_to_100_bubbles_and_popped_ones_are_reused()
    {
        Water_boss boss = Boss(Path("Loop", At(0, -5, v => v.BossAnimation = BossPathPointVars.BossAnimations.Roar)));
        // Roaring at its only point, within 60 frames the boss plays Roar and produces exactly 100
        // bubbles.
        EngineHost.Frames(60);
        Assert.Contains(EngineHost.Played(boss.GetComponent<AudioSource>()), c => c.name == "Roar");
        WaterBubbleScript[] bubbles = Object.FindObjectsOfType<WaterBubbleScript>();
        Assert.Equal(100, bubbles.Length);

        // A popped bubble is deactivated and then active again on the next frame, so bubbles are
        // reused rather than made anew.
        bubbles[0].Pop();
        Assert.False(bubbles[0].gameObject.activeSelf);
        EngineHost.Frame();
        Assert.True(bubbles[0].gameObject.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_boss_passing_the_rocks_sets_off_one_blast_and_the_scaffolds_decay_away()
    {
        List<GameObject> boards = new List<GameObject>();
        UnderwaterRocksBehavior rocks = null;
        Water_boss boss = Boss(null, b =>
        {
            GameObject scaffold = new GameObject("UnderwaterScaffold");
            for (int i = 0; i < 3; i++)
            {
                // Three boards at x = 10, 11 and 12, y = -6, under one scaffold that the rocks
                // hold.
                boards.Add(Level.Part(scaffold, "Board" + i, new Vector3(10 + i, -6)));
            }
            GameObject area = new GameObject("UnderwaterRocks");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            rocks = area.AddComponent<UnderwaterRocksBehavior>();
            rocks.UnderwaterScaffolds = new List<GameObject> { scaffold };
            rocks.ExplosionForce = 60;
            rocks.Explosion = EngineHost.Prefab("Explosion", e =>
            {
                ExplosionBehavior blast = With(e, typeof(AudioSource)).AddComponent<ExplosionBehavior>();
                blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
                blast.TagsToIgnore = new List<string>();
            });
        });
        EngineHost.Frames(2);
        // The second contact must not add a second blast or a second BrokenBoardScript to any
        // board.
        EngineHost.Touch(boss.GetComponent<Collider2D>(), rocks.GetComponent<Collider2D>());
        EngineHost.Touch(boss.GetComponent<Collider2D>(), rocks.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.False(rocks.enabled);
        // Each board gets exactly one decay script at 5 per second, and all boards are destroyed
        // within 20 s.
        Assert.All(boards, b => Assert.Equal(5, b.GetComponents<BrokenBoardScript>().Single().AutoDamagePerSecond));
        Assert.Equal(60, Object.FindObjectsOfType<ExplosionBehavior>().Single().MaxExplosionForce);
        Assert.True(Carnival.Until(() => boards.All(b => b == null), 20));
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>Runs frames to the given time, noting each new line the dialog panel shows (once its
    /// cue digits are out).</summary>
    static void RunTo(float time, List<string> said, Action eachFrame = null)
    {
        DialogScript dialog = Carnival.Panel("DialogPanel").GetComponent<DialogScript>();
        while (Time.time < time)
        {
            eachFrame?.Invoke();
            EngineHost.Frame();
            if (!string.IsNullOrEmpty(dialog.statement) && !char.IsDigit(dialog.statement[0]) && (said.Count == 0 || said.Last() != dialog.Speaker + ": " + dialog.statement))
            {
                said.Add(dialog.Speaker + ": " + dialog.statement);
            }
        }
    }

    [Fact]
    public void The_opening_tumbles_the_barrels_turns_the_water_green_kills_the_fish_and_says_its_lines_in_order()
    {
        Water water = null;
        Rigidbody2D barrel = null;
        FishScript fish = null;
        Puffer_squish puffer = null;
        Water_boss boss = Boss(null, b =>
        {
            // The boss starts disabled here, and the opening's own choreography has enabled it by
            // 6.5 s.
            b.enabled = false;
            Music();
            Carnival.HangingCat(Level.CatPrefab(), new Vector3(-5, 2)).gameObject.AddComponent<CharacterDialog>();
            GameObject lake = new GameObject("Water");
            lake.AddComponent<SpriteRenderer>().color = Color.blue;
            Level.Child(lake, "WaterSurface").AddComponent<SpriteRenderer>().color = Color.blue;
            water = lake.AddComponent<Water>();
            barrel = Body(new GameObject("Barrels"), "ToxicBarrel", new Vector3(20, 5)).GetComponent<Rigidbody2D>();
            barrel.tag = "ToxicBarrel";
            GameObject swimmer = With(Level.Part(new GameObject("School"), "Fish", new Vector3(5, -3)), typeof(AudioSource));
            swimmer.GetComponent<Rigidbody2D>().gravityScale = 0;
            fish = swimmer.AddComponent<FishScript>();
            fish.FishSprites = new List<Sprite> { Level.Sprite("Fish0"), Level.Sprite("Fish1") };
            puffer = Object.Instantiate(b.PufferPrefab).GetComponent<Puffer_squish>();
            new GameObject("WaterBossChoreography").AddComponent<WaterBossChoreography>().ColorToChangeTo = Color.green;
        });
        List<string> said = new List<string>();
        RunTo(0.1f, said);
        Assert.Equal(GameManager.LevelState.PrePlaying, GameManager.levelState);
        // By 0.1 s the level is still PrePlaying and the barrel has been flung left and up.
        Assert.True(barrel.velocity.x < -50 && barrel.velocity.y > 30);

        RunTo(4.5f, said);
        // Halfway through the colour change the green channel is about 0.5 at one decimal. By 6.5
        // s it is 1 and the surface matches.
        Assert.Equal(0.5f, water.GetCurrentWaterColor().g, 1);
        Assert.False(fish.isDead || boss.enabled);
        RunTo(6.5f, said);
        Assert.Equal(1, water.GetCurrentWaterColor().g, 1);
        Assert.Equal(water.GetCurrentWaterColor(), GameObject.Find("WaterSurface").GetComponent<SpriteRenderer>().color);
        // A dead fish has negative gravity scale, and the puffer's lifeSpan has been cut below 7.
        Assert.True(fish.isDead && fish.GetComponent<Rigidbody2D>().gravityScale < 0);
        Assert.True(puffer.lifeSpan < 7);
        Assert.True(boss.enabled);

        RunTo(11.5f, said);
        // Each logged line is cut at its first '!' or '.', and the four lines must appear in this
        // order. A line with neither character would make Substring throw.
        Assert.Equal(new[] { "Cat: YUM", "Cat: OH MAN", "WaterBoss: RAAAAAAAAAAAAAAA", "Cat: EEEEEEK" }, said.Select(l => l.Substring(0, l.IndexOfAny(new[] { '!', '.' }))));
        Assert.Contains(EngineHost.Played(boss.GetComponent<AudioSource>()), c => c.name == "Roar");
        Assert.Equal("WaterBossMusic", Object.FindObjectOfType<MusicManager>().audioSource.clip.name);
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        Assert.True(Object.FindObjectOfType<CharacterDialog>().enabled);
        Assert.Empty(EngineHost.Errors);
    }

    static GameObject Body(GameObject parent, string name, Vector3 at, RigidbodyType2D type = RigidbodyType2D.Dynamic)
    {
        // A null parent makes a root object; otherwise the object is made as a child of the
        // parent.
        GameObject body = parent == null ? new GameObject(name) : Level.Child(parent, name);
        body.transform.position = at;
        body.AddComponent<Rigidbody2D>().bodyType = type;
        body.AddComponent<SpriteRenderer>();
        return body;
    }

    static HingeJoint2D Hinge(GameObject on, float limit, float speed)
    {
        // Limits run from -limit to +limit, and the motor uses the given speed with a maximum
        // torque of 1000.
        HingeJoint2D hinge = on.AddComponent<HingeJoint2D>();
        hinge.useLimits = true;
        hinge.limits = new JointAngleLimits2D { min = -limit, max = limit };
        hinge.motor = new JointMotor2D { motorSpeed = speed, maxMotorTorque = 1000 };
        return hinge;
    }

    /// <summary>
    /// Adds CharacterDialog to the cat so it can speak its lines.
    /// </summary>
    static CatControllerScript Talker(CatControllerScript cat) { return With(cat.gameObject, typeof(CharacterDialog)).GetComponent<CatControllerScript>(); }

    /// <summary>The bridge scene: crane (arm on a hinge, rope ending in the construction cat's bar),
    /// construction cat and hammer, train and engineer, barrels, fade canvas, player and boss.</summary>
    static WaterBoss2Choreography BridgeScene()
    {
        WaterBoss2Choreography scene = null;
        Boss(null, boss =>
        {
            boss.enabled = false;
            Music();
            Talker(Carnival.HangingCat(Level.CatPrefab(), new Vector3(-10, 0)));

            GameObject crane = Body(null, "Crane", new Vector3(30, 10), RigidbodyType2D.Static);
            crane.AddComponent<CraneController>();
            GameObject arm = Body(crane, "Big_arm", new Vector3(34, 12), RigidbodyType2D.Kinematic);
            Hinge(arm, 20, 0).connectedBody = crane.GetComponent<Rigidbody2D>();
            With(arm, typeof(AudioSource), typeof(CraneArmController)).AddComponent<TargetJoint2D>().enabled = false;
            CraneRopeScript rope = Body(arm, "Crane_rope", new Vector3(38, 12), RigidbodyType2D.Kinematic).AddComponent<CraneRopeScript>();
            rope.NameTag = "Rope";
            rope.Link = Level.Sprite("Link", 0.1f, 0.5f);
            rope.NumLinks = 4;
            CatControllerScript builder = Talker(Carnival.HangingCat(Level.CatPrefab(Level.Tabby(false)), new Vector3(38, 9), crane));
            // The rope's WreckingBall is the bar the construction cat already holds.
            rope.WreckingBall = builder.GetComponent<CatControllerScript>().ConnectedHandleBar;
            HammeringScript hammering = builder.gameObject.AddComponent<HammeringScript>();
            hammering.enabled = false;
            hammering.HammerImpactSound = Level.Sound("HammerImpact");
            hammering.ReverberatingPing = Level.Sound("Ping");
            hammering.HammerPrefab = EngineHost.Prefab("Hammer", h => Hinge(With(h, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(AudioSource)), 45, 300));

            GameObject train = new GameObject("MineCartTrain");
            MineCartTrainController trainController = train.AddComponent<MineCartTrainController>();
            trainController.MineCartTrainRolling = Level.Sound("Rolling");
            foreach (string name in new[] { "MineCart_for_Cat", "MineCart2" })
            {
                // Each cart's x is its name length minus 5: "MineCart_for_Cat" lands at 11 and
                // "MineCart2" at 4, both at y = -2.
                With(Body(train, name, new Vector3(name.Length - 5, -2)), typeof(AudioSource), typeof(WheelJoint2D)).AddComponent<MineCartRiderScript>().isMotorizedAllTheTime = true;
            }
            Talker(Carnival.HangingCat(Level.CatPrefab(Level.Tabby(false)), new Vector3(13, -1), GameObject.Find("MineCart_for_Cat")));
            GameObject barrels = new GameObject("ToxicBarrels");
            Body(barrels, "Barrel", new Vector3(20, -1)).AddComponent<MetalBarrelCollision>();

            GameObject fade = new GameObject("CameraFadeCanvas");
            fade.AddComponent<UnityEngine.UI.Image>().color = Color.black;
            scene = new GameObject("WaterBoss2Choreography").AddComponent<WaterBoss2Choreography>();
            scene.CameraFadeCanvas = fade;
            scene.CraneArm = arm;
            scene.constructionCat = builder.gameObject;
            // The engineer is whichever cat holds the handlebar inside the cat's mine cart.
            scene.trainEngineerCat = GameObject.Find("MineCart_for_Cat").GetComponentInChildren<HandleBarCollision>().catControllerScript.gameObject;
            // One Freezer instance serves all three freeze fields.
            scene.FrozenMineCartTrain = scene.FrozenTrainEngineerCat = scene.FrozenToxicBarrels = ScriptableObject.CreateInstance<Assets.Scripts.ScriptableObjects.Freezer>();
        });
        // Joints are not solved: each hanging cat holds its right arm up, where its second hand
        // grabs the bar (the stand-in's joint angles count from their first read, done at rest).
        foreach (CatControllerScript cat in Object.FindObjectsOfType<CatControllerScript>())
        {
            GameObject arm = GameManager.getDescendant(cat.gameObject, "Cat_arm_front");
            // Takes the angle of the body hinge joined to the front arm as the rest angle. Setting
            // the arm to rest - 150 then raises it.
            float rest = GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponents<HingeJoint2D>().First(h => h.connectedBody.gameObject == arm).jointAngle;
            arm.transform.localRotation = Quaternion.Euler(0, 0, rest - 150);
        }
        return scene;
    }

    /// <summary>Joints are not solved: turns the crane arm at its motor's speed until its upper
    /// limit (what lowering waits for), and swings a held hammer to the limit its motor drives it to
    /// (a hair past each limit, for the rounding of rotations).</summary>
    static void Motors()
    {
        HingeJoint2D arm = GameObject.Find("Big_arm").GetComponent<HingeJoint2D>();
        // The arm turns by |motorSpeed| × deltaTime each frame, capped just past its upper limit.
        // For example, at speed 2.5 and 0.02 s per frame it turns 0.05° per frame.
        float angle = Mathf.Min(arm.transform.eulerAngles.z + Mathf.Abs(arm.motor.motorSpeed) * Time.deltaTime, arm.limits.max + 0.01f);
        arm.transform.rotation = Quaternion.Euler(0, 0, angle);
        HammeringScript hammering = Object.FindObjectOfType<HammeringScript>();
        // The hammer is moved only while its hinge exists and is enabled, and it snaps to +45.01°
        // or -45.01° according to the sign of its motor speed.
        if (hammering != null && hammering.hammerHinge != null && hammering.hammerHinge.enabled)
        {
            JointMotor2D motor = hammering.hammerHinge.motor;
            hammering.hammer.transform.rotation = Quaternion.Euler(0, 0, motor.motorSpeed > 0 ? 45.01f : -45.01f);
        }
    }

    [Theory]
    [InlineData(0.13f)]
    [InlineData(0f)]
    public void The_crane_rope_shrinks_and_grows_at_its_anchor_and_swings_freely_there(float limits)
    {
        CraneRopeScript rope = null;
        EngineHost.Build(() =>
        {
            rope = Body(null, "Crane_rope", Vector3.zero, RigidbodyType2D.Kinematic).AddComponent<CraneRopeScript>();
            rope.Link = Level.Sprite("Link", 0.1f, 0.5f);
            rope.NumLinks = 4;
            rope.JointAngleLimits = limits;
        });
        // Shrinking to 3 links and growing back to 4 leaves NumLinks - 1 children each time. The
        // single hinge joined to the rope's own body stays unlimited whatever the limits are.
        foreach (int numLinks in new[] { 4, 3, 4 })
        {
            rope.NumLinks = numLinks;
            EngineHost.Frame();
            Assert.Equal(numLinks - 1, rope.transform.childCount);
            Assert.False(rope.GetComponentsInChildren<HingeJoint2D>().Single(h => h.connectedBody == rope.GetComponent<Rigidbody2D>()).useLimits);
        }
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_bridge_cutscene_runs_train_crane_hammer_monster_scare_and_the_train_again_in_order()
    {
        WaterBoss2Choreography scene = BridgeScene();
        GameObject cart = GameObject.Find("MineCart_for_Cat");
        List<string> said = new List<string>();
        RunTo(3, said, Motors);
        // At 3 s the fade is about halfway. By 6 s it is hidden and the train runs with motor
        // speed -1500 and its rolling sound looping.
        Assert.Equal(0.5f, scene.CameraFadeCanvas.GetComponent<UnityEngine.UI.Image>().color.a, 1);
        RunTo(6, said, Motors);
        Assert.False(scene.CameraFadeCanvas.activeSelf);
        Assert.Equal(-1500, cart.GetComponent<WheelJoint2D>().motor.motorSpeed);
        Assert.True(cart.GetComponent<AudioSource>().loop && cart.GetComponent<AudioSource>().isPlaying);

        RunTo(30, said, Motors);
        Transform rope = GameObject.Find("Crane_rope").transform;
        Assert.Equal(3, rope.childCount);
        // By 30 s the builder's bar hangs from the rope's third child, and the arm motor is at
        // -2.5. The cart is kinematic, and hammering has not started.
        Assert.Equal(rope.GetChild(2).GetComponent<Rigidbody2D>(), scene.constructionCat.GetComponent<CatControllerScript>().ConnectedHandleBar.GetComponent<HingeJoint2D>().connectedBody);
        Assert.Equal(-2.5f, scene.CraneArm.GetComponent<HingeJoint2D>().motor.motorSpeed);
        Assert.Equal(RigidbodyType2D.Kinematic, cart.GetComponent<Rigidbody2D>().bodyType);
        HammeringScript hammering = scene.constructionCat.GetComponent<HammeringScript>();
        Assert.False(hammering.enabled);
        // By 60 s the final hammer hit is done, and the hammer has played both its impact sound
        // and the ping.
        RunTo(60, said, Motors);
        Assert.True(hammering.FinalHitDone);
        Assert.Contains(hammering.ReverberatingPing, EngineHost.Played(hammering.hammer.GetComponent<AudioSource>()));
        Assert.Contains(hammering.HammerImpactSound, EngineHost.Played(hammering.hammer.GetComponent<AudioSource>()));

        // By 80 s the boss is enabled, player 1 is scared and the cart is dynamic again.
        RunTo(80, said, Motors);
        Assert.True(Object.FindObjectOfType<Water_boss>().enabled);
        Assert.Equal(CatControllerScript.Emotions.Scared, GameManager.GetPlayer1().GetComponent<CatControllerScript>().Emotion);
        Assert.Equal(RigidbodyType2D.Dynamic, cart.GetComponent<Rigidbody2D>().bodyType);
        string[] lines = { "Choo choo!", "Coming through", "Keep coming.", "That's it, Ralph!", "YO STOP!!", "Alright, it's hammer time!",
            "Hmm...this is a little out of tune.", "Why did Mayor", "That's it!", "I hereby present", "Toot! Toot!" };
        Assert.Equal(lines.Length, said.Count);
        // Zip pairs the expected lines with the logged lines in order. The text after each
        // "Speaker: " must begin with its expected line, and the counts must match exactly.
        Assert.All(lines.Zip(said), line => Assert.StartsWith(line.First, line.Second.Substring(line.Second.IndexOf(": ") + 2)));
        Assert.Empty(EngineHost.Errors);
    }
}
