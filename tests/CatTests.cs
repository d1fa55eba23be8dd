using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ScriptableObjects;
using UnityEngine;
using Xunit;

/// <summary>J14 keys and buttons, J18 handlebars, J19 poses, J20 looks, J21 death, J22 camera, J06 freezer.</summary>
public class CatTests : CatTest
{
    // ---------------------------------------------------------------- J14 keys and buttons

    [Fact]
    public void Keys_swing_the_hanging_cat_left_and_right_and_L_lets_go()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f));
        Grab(cat, bar);
        PlayerControllerScript player = cat.GetComponent<PlayerControllerScript>();

        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.Frames(10);
        Assert.True(player.PressingLeftButton);
        Assert.True(Body(cat).velocity.x < 0);
        Assert.True(cat.thrustForcePower < cat.MagicHorizontalThrustForce);

        EngineHost.SetKey(KeyCode.A, false);
        EngineHost.Frames(60);
        Assert.True(cat.thrustForcePower > 8);
        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(10);
        Assert.False(player.PressingLeftButton);
        Assert.True(player.PressingRightButton);
        Assert.True(Body(cat).velocity.x > 0);

        EngineHost.SetKey(KeyCode.D, false);
        EngineHost.SetKey(KeyCode.L, true);
        EngineHost.Frame();
        Assert.True(player.PressingLetGoButton);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
        EngineHost.SetKey(KeyCode.L, false);
        EngineHost.Frames(3);
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(player.LetGo);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void On_screen_buttons_give_little_and_big_jumps_slam_and_free_air_poses()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        PlayerControllerScript player = cat.GetComponent<PlayerControllerScript>();

        player.JumpButtonPointerDown();
        EngineHost.Frames(2);
        Assert.True(player.SlamWheelDown);
        Assert.Equal(CatAction.CatActions.Ball, cat.catAction.Action);
        player.JumpButtonPointerUp();
        EngineHost.Frame();
        Assert.True(player.DoLittleJump);
        EngineHost.Frame();
        Assert.False(player.DoLittleJump || player.SlamWheelDown);

        player.JumpButtonPointerDown();
        EngineHost.Frames(30);
        Assert.False(player.SlamWheelDown);
        player.JumpButtonPointerUp();
        EngineHost.Frame();
        Assert.True(player.DoBigJump && !player.DoLittleJump);

        Until(() => cat.catAction.HasEnded, 4);
        player.LetGoButtonPointerDown();
        EngineHost.Frames(2);
        Assert.Equal(CatAction.CatActions.StretchOut, cat.catAction.Action);
        player.LeftButtonPointerDown();
        EngineHost.Frames(5);
        Assert.True(player.PressingLeftButton && Body(cat).velocity.x < 0);
    }

    [Fact]
    public void A_computer_cat_thinks_each_frame_and_ignores_the_keys()
    {
        Scene();
        SpawnCat(new Vector3(5, 0));
        CatControllerScript rescue = SpawnCat(Vector3.zero, Level.Tabby(false), PlayerControllerScript.AICats.Courage3RescueCat);
        PlayerControllerScript brain = rescue.GetComponent<PlayerControllerScript>();
        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.Frames(2);

        Assert.IsType<Courage3RescueCat>(brain.CatAI);
        Assert.StartsWith("HELP!", brain.SpeakingWords);
        Assert.False(brain.PressingLeftButton);
    }

    // ---------------------------------------------------------------- J18 handlebars

    [Fact]
    public void A_touched_bar_is_gripped_and_let_go_of()
    {
        Scene(camera: true);
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f));
        bar.ToFollow = HandleBarCollision.ObjectToFollow.Cat;
        bar.MinOrthoAdjust = 2;
        bar.ObjectToActivateOnlyWhenConnected = new GameObject("Lamp");
        bar.ObjectToActivateOnlyWhenConnected.SetActive(false);
        FollowPlayer follow = Holder.GetComponent<FollowPlayer>();

        Grab(cat, bar);
        HingeJoint2D grip = cat.leftHand.GetComponent<HingeJoint2D>();
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
        Assert.Equal(cat, bar.catControllerScript);
        Assert.True(grip.enabled);
        Assert.Equal(bar.GetComponent<Rigidbody2D>(), grip.connectedBody);
        Assert.Equal(10, Part(cat, "Cat_head").layer);
        Assert.Equal(7.3f, follow.minOrthoSize, 3);
        Assert.Equal(Part(cat, "Cat_body"), follow.objectToFollow);
        Assert.True(bar.ObjectToActivateOnlyWhenConnected.activeSelf);
        RaiseFrontArm(cat);
        Assert.Equal(bar.GetComponent<Rigidbody2D>(), cat.rightHand.GetComponent<HingeJoint2D>().connectedBody);

        cat.GetComponent<PlayerControllerScript>().LetGo = true;
        EngineHost.Frame();
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(grip.enabled || cat.rightHand.GetComponent<HingeJoint2D>().enabled);
        Assert.Equal(11, Part(cat, "Cat_head").layer);
        Assert.Null(bar.catControllerScript);
        Assert.Equal(5.3f, follow.minOrthoSize, 3);
        Assert.False(bar.ObjectToActivateOnlyWhenConnected.activeSelf);
        Assert.Equal(bar.gameObject, cat.PrevConnectedHandleBar);
        EngineHost.Frames(95);
        Assert.Null(cat.PrevConnectedHandleBar);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_bar_grabs_no_dead_cat_no_second_cat_and_not_the_cat_that_just_let_go()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        CatControllerScript other = SpawnCat(new Vector3(2, 0), Level.Tabby(false));
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f));
        Grab(cat, bar);
        Grab(other, bar);
        Assert.Null(other.ConnectedHandleBar);

        cat.disconnectCat();
        EngineHost.Frames(40);
        Assert.True(bar.GetComponent<Collider2D>().enabled);
        Grab(cat, bar);
        Assert.Null(cat.ConnectedHandleBar);

        other.KillCat();
        Grab(other, bar);
        Assert.Null(other.ConnectedHandleBar);
        EngineHost.Frames(60);
        Grab(cat, bar);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
    }

    [Fact]
    public void Player_1_taps_on_a_launcherless_bar_to_be_thrown_as_a_ball()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f));
        Grab(cat, bar);
        Body(cat).velocity = new Vector2(30, 10);

        Controller.DidTap = true;
        EngineHost.Frame();

        FlingBall ball = Object.FindObjectOfType<FlingBall>();
        Assert.Null(Object.FindObjectOfType<CatControllerScript>());
        Assert.NotNull(ball);
        Assert.Equal(RigidbodyType2D.Dynamic, ball.ballBody.bodyType);
        Assert.True(ball.ballBody.velocity.x > 0);
        Assert.False(bar.GetComponent<Collider2D>().enabled);
        Assert.True(bar.ignoreCollisionUntil > Time.time);
    }

    [Fact]
    public void Letting_go_of_a_towed_bar_unhooks_the_hitch_first()
    {
        Scene();
        GameObject truck = null, trailer = null;
        HingeJoint2D tow = null;
        HitchScript hitch = null;
        EngineHost.Build(() =>
        {
            truck = new GameObject("Truck");
            truck.AddComponent<Rigidbody2D>();
            trailer = new GameObject("Trailer");
            trailer.AddComponent<Rigidbody2D>();
            tow = trailer.AddComponent<HingeJoint2D>();
            tow.connectedBody = truck.GetComponent<Rigidbody2D>();
            GameObject hitchObject = new GameObject("Hitch") { tag = "Hitch" };
            hitch = hitchObject.AddComponent<HitchScript>();
            hitch.HitchAnchorBody = trailer.GetComponent<Rigidbody2D>();
            hitch.HitchBallBody = truck.GetComponent<Rigidbody2D>();
        });
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f), trailer);
        Grab(cat, bar);
        Assert.Equal(hitch, cat.HitchScript);

        cat.GetComponent<PlayerControllerScript>().LetGo = true;
        EngineHost.Frame();
        Assert.False(tow.enabled);
        Assert.Null(hitch.HitchBallBody);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);

        cat.GetComponent<PlayerControllerScript>().LetGo = true;
        EngineHost.Frame();
        Assert.Null(cat.ConnectedHandleBar);
    }

    [Fact]
    public void A_hang_glider_bar_lifts_the_brakes_while_held()
    {
        Scene();
        GameObject glider = null;
        EngineHost.Build(() => glider = Make("Glider", typeof(HangGliderScript)));
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f), glider);

        Grab(cat, bar);
        Assert.True(cat.overrideHitTheBrakes);
        Body(cat).velocity = new Vector2(3, 0);
        cat.GetComponent<PlayerControllerScript>().LeftButtonPointerDown();
        EngineHost.Frame();
        Assert.True(Body(cat).velocity.x > 2.5f);

        cat.disconnectCat();
        Assert.False(cat.overrideHitTheBrakes);
    }

    // ---------------------------------------------------------------- J19 poses

    [Theory]
    [InlineData(CatAction.CatActions.Flail)]
    [InlineData(CatAction.CatActions.StartFlip)]
    [InlineData(CatAction.CatActions.Ball)]
    [InlineData(CatAction.CatActions.ArmScratch)]
    [InlineData(CatAction.CatActions.Pullup)]
    [InlineData(CatAction.CatActions.StretchOut)]
    [InlineData(CatAction.CatActions.Ragdoll)]
    [InlineData(CatAction.CatActions.DeathMangle)]
    [InlineData(CatAction.CatActions.Celebrate)]
    [InlineData(CatAction.CatActions.Throw)]
    public void A_pose_drives_the_hinge_motors_and_ends_with_them_off(CatAction.CatActions action)
    {
        Random.InitState(7);
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        cat.GetComponent<AliveTest>().enabled = false; // a free cat would fade away while posing
        CatAction pose = Pose(action, cat);
        cat.catAction = pose;
        EngineHost.Frames(2);

        Assert.Equal(action, pose.Action);
        foreach (CatMotion now in pose.CatMovements.Where(m => !m.HasEnded).Select(m => m.CatMotions.First(c => !c.HasEnded)))
        {
            Assert.Equal(now.MotorOn, now.TheJoint.useMotor);
            Assert.Equal(now.MaxTorque, now.TheJoint.motor.maxMotorTorque);
        }
        Until(() => cat.catAction != pose || pose.HasEnded, 75);
        Assert.True(pose.HasEnded);
        Assert.All(pose.CatMovements.SelectMany(m => m.CatMotions), m => Assert.False(m.TheJoint.useMotor));
    }

    [Fact]
    public void A_movement_runs_its_motions_in_turn_so_the_throw_winds_up_then_throws()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HingeJoint2D shoulder = Hinge(cat, "Cat_body", "Cat_arm_front");
        cat.SetCatAction(CatAction.CatActions.Ragdoll);
        cat.SetCatAction(CatAction.CatActions.Throw);
        EngineHost.Frames(20);
        Assert.Equal(CatAction.CatActions.Throw, cat.catAction.Action);
        Assert.True(shoulder.useMotor && shoulder.motor.motorSpeed < 0);
        EngineHost.Frames(60);
        Assert.True(shoulder.useMotor && shoulder.motor.motorSpeed > 0);
    }

    [Theory]
    [InlineData(CatAction.CatActions.Flail, CatAction.CatActions.Flail)]
    [InlineData(CatAction.CatActions.Celebrate, CatAction.CatActions.Celebrate)]
    [InlineData(CatAction.CatActions.None, CatAction.CatActions.Ragdoll)]
    public void A_requested_action_replaces_a_ragdoll_on_the_next_step(CatAction.CatActions requested, CatAction.CatActions running)
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        cat.SetCatAction(CatAction.CatActions.Ragdoll);
        cat.SetCatAction(requested);
        EngineHost.Frame();
        Assert.Equal(running, cat.catAction.Action);
    }

    [Fact]
    public void A_flip_ending_in_the_air_turns_into_a_ball()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        cat.GetComponent<AliveTest>().enabled = false;
        CatAction flip = Pose(CatAction.CatActions.StartFlip, cat);
        cat.catAction = flip;
        Until(() => flip.HasEnded, 1);
        EngineHost.Frames(2);
        Assert.Equal(CatAction.CatActions.Ball, cat.catAction.Action);
    }

    // ---------------------------------------------------------------- J20 looks

    [Fact]
    public void A_rope_spawns_a_random_cat_dressed_for_its_gender_on_its_bar()
    {
        Random.InitState(3);
        Scene();
        CatObject her = Level.Tabby(false), him = Level.Tabby(false);
        her.Gender = Gender.Female;
        him.Gender = Gender.Male;
        Controller.AllCatObjects[0].ExcludeFromRandomSpawn = true;
        Controller.AllCatObjects.AddRange(new[] { her, him });
        foreach (Gender gender in new[] { Gender.Neutral, Gender.Female, Gender.Male })
        {
            CatShirt shirt = ScriptableObject.CreateInstance<CatShirt>();
            shirt.Gender = gender;
            shirt.Shirt = Level.Sprite(gender + "Shirt");
            Controller.AllCatShirts.Add(shirt);
            CatHat hat = ScriptableObject.CreateInstance<CatHat>();
            hat.Gender = gender;
            hat.Hat = Level.Sprite(gender + "Hat");
            Controller.AllCatHats.Add(hat);
        }
        List<StandardRopeScript> ropes = new List<StandardRopeScript>();
        EngineHost.Build(() =>
        {
            GameObject frame = Make("Frame", typeof(Rigidbody2D));
            for (int i = 0; i < 12; i++)
            {
                StandardRopeScript rope = Level.Rope(frame, "Rope" + i, new Vector3(3 * i, 0), frame.GetComponent<Rigidbody2D>(), Level.Handlebar());
                rope.OddsToSpawnCat = 1;
                ropes.Add(rope);
            }
        });
        EngineHost.Frames(2);

        CatControllerScript[] cats = Object.FindObjectsOfType<CatControllerScript>();
        Assert.Equal(12, cats.Length);
        foreach (CatControllerScript cat in cats)
        {
            Assert.Contains(cat.catObject, new[] { her, him });
            Assert.Contains(cat.catShirt?.Gender ?? Gender.Neutral, new[] { Gender.Neutral, cat.catObject.Gender });
            Assert.Contains(cat.catHat?.Gender ?? Gender.Neutral, new[] { Gender.Neutral, cat.catObject.Gender });
            Assert.Equal(cat.catShirt?.Shirt, Part(cat, "Shirt").GetComponent<SpriteRenderer>().sprite);
            Assert.Equal(cat.catHat?.Hat, Part(cat, "Hat").GetComponent<SpriteRenderer>().sprite);
        }
        Assert.Contains(cats, c => c.catShirt != null && c.catShirt.Gender != Gender.Neutral);
        Assert.Contains(cats, c => c.catHat != null && c.catHat.Gender != Gender.Neutral);

        GameObject handlebar = GameManager.getDescendant(ropes[0].gameObject, "Handlebar");
        CatControllerScript first = cats.OrderBy(c => Vector3.Distance(c.transform.position, handlebar.transform.position)).First();
        Assert.Equal(handlebar.transform.position, first.transform.position);
        Grab(first, handlebar.GetComponent<HandleBarCollision>());
        Assert.Equal(handlebar, first.ConnectedHandleBar);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_face_follows_the_emotion_and_blinks()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        SpriteRenderer head = Part(cat, "Cat_head").GetComponent<SpriteRenderer>();
        Assert.Equal("HeadNormal", head.sprite.name);

        cat.Emotion = CatControllerScript.Emotions.Sad;
        EngineHost.Frame();
        Assert.Equal("HeadSad", head.sprite.name);
        Until(() => head.sprite.name == "HeadSadBlink", 2);
        Assert.InRange(Time.time, 1, 1.05f);
        EngineHost.Frame();
        Assert.Equal("HeadSad", head.sprite.name);
    }

    // ---------------------------------------------------------------- J21 death

    [Fact]
    public void Death_ground_kills_the_launcher_cat_costs_a_life_and_the_next_ball_loads()
    {
        Physics2D.gravity = Vector2.zero;
        PlayLevel();
        LauncherController launcher = Object.FindObjectOfType<LauncherController>();
        GameObject firstBall = launcher.GetLoadedBall();
        CatControllerScript cat = firstBall.GetComponent<FlingBall>().cat.GetComponent<CatControllerScript>();
        GameObject ground = null;
        EngineHost.Build(() => ground = Make("DeathGround", typeof(BoxCollider2D), typeof(DeathGroundCollision)));
        EngineHost.Frames(150);

        EngineHost.Touch(ColliderOf(ground), ColliderOf(Part(cat, "Cat_body")), new Vector2(0, 8));

        Assert.True(cat.isDead);
        Assert.Equal(CatAction.CatActions.DeathMangle, cat.catAction.Action);
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);
        Until(() => launcher.isLoaded, 5);
        Assert.NotEqual(firstBall, launcher.GetLoadedBall());
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
    }

    [Fact]
    public void The_last_cat_dying_fails_the_level()
    {
        Physics2D.gravity = Vector2.zero;
        GameManager.numBalls = 1;
        PlayLevel();
        EngineHost.Frames(150);
        Object.FindObjectOfType<LauncherController>().GetLoadedBall().GetComponent<FlingBall>().cat.GetComponent<CatControllerScript>().KillCat();
        EngineHost.Frames(5);
        Assert.Equal(0, GameManager.numBalls);
        Assert.Equal(GameManager.LevelState.Failure, GameManager.levelState);
    }

    [Theory]
    [InlineData("jaws")]
    [InlineData("puffer")]
    [InlineData("explosion")]
    public void Jaws_puffers_and_explosions_kill_the_cat(string killer)
    {
        GameManager.CanLoseLives = true;
        GameManager.NumLives = 3;
        Scene(camera: true);
        CatControllerScript cat = SpawnCat(Vector3.zero);
        Collider2D body = ColliderOf(Part(cat, "Cat_body"));
        EngineHost.Build(() =>
        {
            GameObject thing = Make(killer, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource));
            thing.transform.position = new Vector3(1, 0);
            if (killer == "jaws")
            {
                thing.GetComponent<Collider2D>().isTrigger = true;
                thing.AddComponent<KillJawCollisions>();
            }
            else if (killer == "puffer")
            {
                thing.AddComponent<Animator>();
                thing.AddComponent<Puffer_squish>();
            }
            else
            {
                ExplosionBehavior blast = thing.AddComponent<ExplosionBehavior>();
                blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
                blast.TagsToIgnore = new List<string>();
            }
        });
        EngineHost.Frame();
        EngineHost.Touch(ColliderOf(GameObject.Find(killer)), body, new Vector2(-5, 0));

        Assert.True(cat.isDead);
        Assert.Equal(CatAction.CatActions.DeathMangle, cat.catAction.Action);
        Assert.Equal(2, GameManager.NumLives);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_cat_holding_a_bar_cannot_die_in_its_first_two_seconds()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f));
        Grab(cat, bar);
        cat.KillCat(true);
        Assert.False(cat.isDead);
        EngineHost.Frames(120);
        cat.KillCat(true);
        Assert.True(cat.isDead);
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(Part(cat, "Hat").GetComponent<HingeJoint2D>().enabled);
    }

    // ---------------------------------------------------------------- J22 camera

    GameObject target;
    FollowPlayer follow;

    void CameraOn(bool frame = false)
    {
        EngineHost.Build(() =>
        {
            target = Make("Target", typeof(Rigidbody2D));
            Holder = Level.CameraHolder(target);
            follow = Holder.GetComponent<FollowPlayer>();
            follow.BufferFrameSide = frame ? Level.Sprite("Side") : null;
        });
        EngineHost.Frame();
    }

    static Vector3 Zone() { return (GameObject.Find("frameSide1").transform.position + GameObject.Find("frameSide3").transform.position) / 2; }

    [Fact]
    public void The_camera_keeps_its_target_inside_the_dead_zone()
    {
        CameraOn(frame: true);
        EngineHost.Frame();
        Vector3 zone = Zone();
        target.transform.position = new Vector3(-1, 0.5f);
        EngineHost.Frames(5);
        Assert.Equal(zone, Zone());

        Vector3 camera = Holder.transform.position;
        target.transform.position = new Vector3(8, -6);
        EngineHost.Frames(5);
        Assert.True(Holder.transform.position.x > camera.x + 6 && Holder.transform.position.y < camera.y - 4);
        Vector3 t = target.transform.position;
        Assert.InRange(t.x, GameObject.Find("frameSide1").transform.position.x - 1e-3f, GameObject.Find("frameSide3").transform.position.x + 1e-3f);
        Assert.InRange(t.y, GameObject.Find("frameSide2").transform.position.y - 1e-3f, GameObject.Find("frameSide0").transform.position.y + 1e-3f);
    }

    [Fact]
    public void The_camera_zooms_out_with_speed_and_back_in_at_rest()
    {
        CameraOn();
        Camera camera = Camera.main;
        target.GetComponent<Rigidbody2D>().velocity = new Vector2(15, 0);
        EngineHost.Frames(120);
        float fast = camera.orthographicSize;
        Assert.InRange(fast, 8, 15);
        target.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        EngineHost.Frames(120);
        Assert.InRange(camera.orthographicSize, follow.minOrthoSize, fast - 1);
    }

    [Fact]
    public void Slow_motion_follows_a_player_then_restores_time_and_the_camera()
    {
        CameraOn();
        CameraBounds bounds = Holder.GetComponent<CameraBounds>();
        bounds.CameraTop = 5;
        bounds.CameraBottom = -5;
        bounds.CameraSide = -8;
        bounds.enabled = true;
        GameObject other = new GameObject("Other");
        EngineHost.Frame();

        Holder.GetComponent<CameraController>().SlowTimeAndFollowPlayer(0.25f, 0.5f, other, 2, 6, false, false);
        EngineHost.Frame();
        Assert.Equal(0.25f, Time.timeScale);
        Assert.False(Holder.GetComponent<CameraPerspective>().enabled || bounds.enabled);
        Assert.Equal(other, follow.objectToFollow);
        Assert.Equal(6, follow.maxOrthoSize);

        EngineHost.Frames(130);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Holder.GetComponent<CameraPerspective>().enabled && bounds.enabled);
        Assert.Equal(target, follow.objectToFollow);
    }

    [Fact]
    public void Camera_bounds_hold_the_view_to_their_box()
    {
        CameraOn();
        follow.enabled = false;
        CameraBounds bounds = Holder.GetComponent<CameraBounds>();
        bounds.CameraTop = 6;
        bounds.CameraBottom = -2;
        bounds.CameraSide = -3;
        bounds.enabled = true;
        EngineHost.Frames(600);

        Camera camera = Camera.main;
        Assert.Equal(-3, camera.ViewportToWorldPoint(Vector3.zero).x, 1);
        Assert.Equal(6, camera.ViewportToWorldPoint(Vector3.one).y, 1);
        Assert.Equal(-2, camera.ViewportToWorldPoint(Vector3.zero).y, 1);
    }

    [Fact]
    public void A_cat_killed_shakes_the_camera_and_it_settles_back()
    {
        Scene(camera: true);
        CatControllerScript cat = SpawnCat(Vector3.zero);
        Transform main = Camera.main.transform;
        Vector3 rest = main.localPosition;
        cat.KillCat();
        EngineHost.Frames(10);
        Assert.NotEqual(rest, main.localPosition);
        EngineHost.Frames(150);
        Assert.Equal(rest, main.localPosition);
    }

    // ---------------------------------------------------------------- J06 freezer

    [Fact]
    public void The_freezer_restores_a_cat_tree_with_its_grip_on_the_bar()
    {
        Scene();
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(new Vector3(0.4f, 0.4f));
        Grab(cat, bar);
        RaiseFrontArm(cat);
        Body(cat).velocity = new Vector2(2, 1);
        Vector2 leftAnchor = cat.leftHand.GetComponent<HingeJoint2D>().connectedAnchor;
        Vector3 head = Part(cat, "Cat_head").transform.position;

        Freezer freezer = ScriptableObject.CreateInstance<Freezer>();
        freezer.Freeze(cat.gameObject);
        Assert.Equal(RigidbodyType2D.Kinematic, Body(cat).bodyType);
        cat.disconnectCat();
        Part(cat, "Cat_head").transform.position = new Vector3(9, 9);
        Body(cat).velocity = Vector2.zero;

        freezer.Unfreeze(cat.gameObject);
        Assert.Equal(head, Part(cat, "Cat_head").transform.position);
        Assert.Equal(new Vector2(2, 1), Body(cat).velocity);
        Assert.Equal(RigidbodyType2D.Dynamic, Body(cat).bodyType);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
        Assert.Equal(cat, bar.catControllerScript);
        HingeJoint2D restored = cat.leftHand.GetComponents<HingeJoint2D>().Last();
        Assert.Equal(bar.GetComponent<Rigidbody2D>(), restored.connectedBody);
        Assert.Equal(leftAnchor, restored.connectedAnchor);
        Assert.Equal(bar.GetComponent<Rigidbody2D>(), cat.rightHand.GetComponents<HingeJoint2D>().Last().connectedBody);
    }
}
