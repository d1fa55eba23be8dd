/*
 * Exercises a cat's controls, handlebar grips, poses, looks, deaths, camera and freezer by
 * building small scenes through the CatTest helpers and stepping the engine with EngineHost. Each
 * test sets up a cat and its surroundings and then drives input through EngineHost.SetKey, the
 * on-screen button handlers or public flags. It advances a fixed number of frames, or runs Until a
 * condition holds, and then asserts on component state. The camera tests share the target and
 * follow fields, which CameraOn must fill before they are read. Tests whose outcome depends on
 * random choices seed Random.InitState first so they repeat from run to run.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ScriptableObjects;
using UnityEngine;
using Xunit;
using Act = CatAction.CatActions;

/// <summary>J14 keys and buttons, J18 handlebars, J19 poses, J20 looks, J21 death, J22 camera, J06 freezer.</summary>
public class CatTests : CatTest
{
    // J14

    [Fact]
    public void Keys_swing_the_hanging_cat_both_ways_and_L_lets_go()
    {
        CatControllerScript cat = Cat();
        HandleBarCollision bar = Bar();
        Grab(cat, bar);
        PlayerControllerScript player = cat.GetComponent<PlayerControllerScript>();

        // While A is held for 10 frames, PressingLeftButton must be set, the hanging cat must move
        // left, and thrustForcePower must stay at 0.
        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.Frames(10);
        Assert.True(player.PressingLeftButton && Body(cat).velocity.x < 0);
        Assert.Equal(0, cat.thrustForcePower);
        EngineHost.SetKey(KeyCode.A, false);
        // Once A is released, 60 frames must build thrustForcePower above 8.
        EngineHost.Frames(60);
        Assert.True(cat.thrustForcePower > 8);
        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(10);
        // Switching to D must clear the left flag, so the two directions are never both pressed.
        Assert.True(player.PressingRightButton && !player.PressingLeftButton && Body(cat).velocity.x > 0);

        EngineHost.SetKey(KeyCode.D, false);
        // With L held for one frame the cat still holds the bar; it drops only after L is released
        // and a few frames pass, and LetGo ends up cleared.
        EngineHost.SetKey(KeyCode.L, true);
        EngineHost.Frame();
        Assert.NotNull(cat.ConnectedHandleBar);
        EngineHost.SetKey(KeyCode.L, false);
        EngineHost.Frames(3);
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(player.LetGo);
    }

    [Fact]
    public void On_screen_buttons_give_little_and_big_jumps_slam_and_free_air_poses()
    {
        CatControllerScript cat = Cat();
        PlayerControllerScript player = cat.GetComponent<PlayerControllerScript>();

        // A press lasting 2 frames sets SlamWheelDown and curls the cat into Ball; a quick release
        // then raises DoLittleJump for one frame, after which both flags are clear.
        player.JumpButtonPointerDown();
        EngineHost.Frames(2);
        Assert.True(player.SlamWheelDown);
        Assert.Equal(Act.Ball, cat.catAction.Action);
        player.JumpButtonPointerUp();
        EngineHost.Frame();
        Assert.True(player.DoLittleJump);
        EngineHost.Frame();
        Assert.False(player.DoLittleJump || player.SlamWheelDown);

        // Held for 30 frames, the press loses SlamWheelDown, so the release counts as a big jump
        // and not a little one.
        player.JumpButtonPointerDown();
        EngineHost.Frames(30);
        Assert.False(player.SlamWheelDown);
        player.JumpButtonPointerUp();
        EngineHost.Frame();
        Assert.True(player.DoBigJump && !player.DoLittleJump);

        cat.catAction = Pose(Act.Flail, cat); // a flail gives way to a pose at once
        // The let-go button swaps the running Flail for StretchOut within 2 frames.
        player.LetGoButtonPointerDown();
        EngineHost.Frames(2);
        Assert.Equal(Act.StretchOut, cat.catAction.Action);
    }

    [Fact]
    public void A_computer_cat_thinks_each_frame_and_ignores_the_keys()
    {
        Scene();
        EngineHost.Build(() => Scenes.SpeechCanvas());
        // A player cat at (5, 0) goes in first; the second cat is given an AICats value and must
        // get a Courage3RescueCat brain.
        SpawnCat(new Vector3(5, 0));
        PlayerControllerScript brain = SpawnCat(Vector3.zero, Level.Tabby(false), PlayerControllerScript.AICats.Courage3RescueCat).GetComponent<PlayerControllerScript>();
        // The held A key must leave the computer cat's PressingLeftButton false while its brain
        // speaks words starting with HELP!.
        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.Frames(2);

        Assert.IsType<Courage3RescueCat>(brain.CatAI);
        Assert.StartsWith("HELP!", brain.SpeakingWords);
        Assert.False(brain.PressingLeftButton);
        Assert.Empty(EngineHost.Errors);
    }

    // J18

    [Fact]
    public void A_touched_bar_is_gripped_with_both_hands_and_let_go_of()
    {
        // camera: true gives the scene a camera holder whose FollowPlayer is read through Holder.
        CatControllerScript cat = Cat(camera: true);
        HandleBarCollision bar = Bar();
        // The bar's MinOrthoAdjust of 2 raises the camera's minOrthoSize from 5.3 to 7.3 while the
        // cat holds on, and it falls back to 5.3 after the cat lets go.
        bar.MinOrthoAdjust = 2;
        // The lamp starts off and must be shown only while a cat is connected to the bar.
        GameObject lamp = bar.ObjectToActivateOnlyWhenConnected = new GameObject("Lamp");
        lamp.SetActive(false);
        FollowPlayer follow = Holder.GetComponent<FollowPlayer>();
        Rigidbody2D barBody = bar.GetComponent<Rigidbody2D>();

        Grab(cat, bar);
        HingeJoint2D grip = cat.leftHand.GetComponent<HingeJoint2D>();
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
        Assert.Equal(cat, bar.catControllerScript);
        Assert.True(grip.enabled && grip.connectedBody == barBody);
        // The head's layer must be 10 while the cat hangs and 11 after it lets go.
        Assert.Equal(10, Part(cat, "Cat_head").layer);
        Assert.Equal(7.3f, follow.minOrthoSize, 3);
        Assert.Equal(Part(cat, "Cat_body"), follow.objectToFollow);
        Assert.True(lamp.activeSelf);
        // Only the left hand grips on contact; the right hand's hinge joins the same bar body once
        // the front arm is raised.
        RaiseFrontArm(cat);
        HingeJoint2D grip2 = cat.rightHand.GetComponent<HingeJoint2D>();
        Assert.Equal(barBody, grip2.connectedBody);

        // Setting LetGo must, within 2 frames, disable both hand hinges, clear the bar's
        // catControllerScript and hand camera framing back.
        cat.GetComponent<PlayerControllerScript>().LetGo = true;
        EngineHost.Frames(2);
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(grip.enabled || grip2.enabled);
        Assert.Equal(11, Part(cat, "Cat_head").layer);
        Assert.Null(bar.catControllerScript);
        Assert.Equal(5.3f, follow.minOrthoSize, 3);
        Assert.False(lamp.activeSelf);
        // PrevConnectedHandleBar keeps the released bar for a while and must be cleared 95 frames
        // later.
        Assert.Equal(bar.gameObject, cat.PrevConnectedHandleBar);
        EngineHost.Frames(95);
        Assert.Null(cat.PrevConnectedHandleBar);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_bar_grabs_no_second_cat_no_dead_cat_and_not_the_cat_that_just_let_go()
    {
        CatControllerScript cat = Cat();
        CatControllerScript other = SpawnCat(new Vector3(2, 0), Level.Tabby(false));
        HandleBarCollision bar = Bar();
        Grab(cat, bar);
        // While the first cat holds the bar, the second cat's grab must fail.
        Grab(other, bar);
        Assert.Null(other.ConnectedHandleBar);

        // After disconnectCat and 40 frames, the bar's collider is back on, yet the same cat's
        // grab still fails, as does the grab of a cat killed with KillCat.
        cat.disconnectCat();
        EngineHost.Frames(40);
        Assert.True(bar.GetComponent<Collider2D>().enabled);
        Grab(cat, bar);
        other.KillCat();
        Grab(other, bar);
        Assert.Null(cat.ConnectedHandleBar ?? other.ConnectedHandleBar);
        EngineHost.Frames(60);
        // Only after 60 more frames, 100 in all since letting go, may the first cat connect again.
        Grab(cat, bar);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
    }

    [Fact]
    public void Player_1_taps_on_a_launcherless_bar_to_be_thrown_as_a_ball()
    {
        CatControllerScript cat = Cat();
        HandleBarCollision bar = Bar();
        Grab(cat, bar);
        // Velocity (30, 10) gives the cat a rightward speed that the thrown ball must keep.
        Body(cat).velocity = new Vector2(30, 10);

        // A tap by player 1 on a bar with no launcher turns the cat into a FlingBall. No
        // CatControllerScript remains, the ball is dynamic, and the bar's ignoreCollisionUntil
        // lies ahead of the current time.
        Controller.DidTap = true;
        EngineHost.Frame();

        FlingBall ball = Object.FindObjectOfType<FlingBall>();
        Assert.Null(Object.FindObjectOfType<CatControllerScript>());
        Assert.Equal(RigidbodyType2D.Dynamic, ball.ballBody.bodyType);
        Assert.True(ball.ballBody.velocity.x > 0);
        Assert.True(bar.ignoreCollisionUntil > Time.time);

        // The next bar is built and left for one frame before the ball touches it; the touch must
        // put a connected cat back on that bar within 3 frames.
        HandleBarCollision next = Bar();
        EngineHost.Frame();
        EngineHost.Touch(ball.GetComponent<Collider2D>(), ColliderOf(next.gameObject), ball.ballBody.velocity);
        EngineHost.Frames(3);
        Assert.True(next.catControllerScript != null && next.catControllerScript.hasConnectedToHandleBar);
    }

    [Fact]
    public void Letting_go_of_a_towed_bar_unhooks_the_hitch_first()
    {
        Scene();
        GameObject trailer = null;
        HitchScript hitch = null;
        EngineHost.Build(() =>
        {
            trailer = Make("Trailer", typeof(Rigidbody2D), typeof(HingeJoint2D));
            hitch = Make("Hitch", typeof(HitchScript)).GetComponent<HitchScript>();
            hitch.tag = "Hitch";
            hitch.HitchAnchorBody = trailer.GetComponent<Rigidbody2D>();
            hitch.HitchBallBody = Make("Truck", typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
            // The trailer's hinge is attached to the truck body that the hitch names as
            // HitchBallBody, so the bar on the trailer is towed through the hitch.
            trailer.GetComponent<HingeJoint2D>().connectedBody = hitch.HitchBallBody;
        });
        CatControllerScript cat = SpawnCat(Vector3.zero);
        HandleBarCollision bar = Bar(trailer);
        Grab(cat, bar);
        // Grabbing a bar on the trailer must give the cat this hitch as its HitchScript.
        Assert.Equal(hitch, cat.HitchScript);

        PlayerControllerScript player = cat.GetComponent<PlayerControllerScript>();
        // The first LetGo only unhooks the trailer: its hinge turns off and HitchBallBody is
        // cleared while the cat keeps the bar. A second LetGo is needed to drop the bar.
        player.LetGo = true;
        EngineHost.Frames(2);
        Assert.False(trailer.GetComponent<HingeJoint2D>().enabled);
        Assert.Null(hitch.HitchBallBody);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
        player.LetGo = true;
        EngineHost.Frames(2);
        Assert.Null(cat.ConnectedHandleBar);
    }

    [Fact]
    public void A_hang_glider_bar_lifts_the_brakes_while_held()
    {
        Scene();
        GameObject glider = null;
        EngineHost.Build(() => glider = Make("Glider", typeof(HangGliderScript)));
        CatControllerScript cat = SpawnCat(Vector3.zero);
        Grab(cat, Bar(glider));
        // Holding a bar on a HangGliderScript object sets overrideHitTheBrakes.
        Assert.True(cat.overrideHitTheBrakes);
        Body(cat).velocity = new Vector2(3, 0);
        // With the override set, a left press for one frame must leave the cat's speed of 3 above
        // 2.5; disconnectCat must clear the override again.
        cat.GetComponent<PlayerControllerScript>().LeftButtonPointerDown();
        EngineHost.Frame();
        Assert.True(Body(cat).velocity.x > 2.5f);

        cat.disconnectCat();
        Assert.False(cat.overrideHitTheBrakes);
    }

    // J19

    [Theory]
    [InlineData(Act.Flail)]
    [InlineData(Act.StartFlip)]
    [InlineData(Act.Ball)]
    [InlineData(Act.ArmScratch)]
    [InlineData(Act.Pullup)]
    [InlineData(Act.StretchOut)]
    [InlineData(Act.Ragdoll)]
    [InlineData(Act.DeathMangle)]
    [InlineData(Act.Celebrate)]
    [InlineData(Act.Throw)]
    public void A_pose_drives_the_hinge_motors_and_ends_with_them_off(Act action)
    {
        // Seed 4 makes any random choice a pose makes repeat from run to run.
        Random.InitState(4);
        CatControllerScript cat = Cat();
        cat.GetComponent<AliveTest>().enabled = false; // a free cat would fade away while posing
        CatAction pose = cat.catAction = Pose(action, cat);
        EngineHost.Frames(2);

        // Two frames in, for each unfinished movement, the first unfinished motion must have set
        // its joint's motor on or off and applied its MaxTorque.
        foreach (CatMotion now in pose.CatMovements.Where(m => !m.HasEnded).Select(m => m.CatMotions.First(c => !c.HasEnded)))
        {
            Assert.Equal(now.MotorOn, now.TheJoint.useMotor);
            Assert.Equal(now.MaxTorque, now.TheJoint.motor.maxMotorTorque);
        }
        // Until waits, with 75 as its bound, for the pose to end; after that every joint the pose
        // used must have its motor off.
        Until(() => pose.HasEnded, 75);
        Assert.True(pose.HasEnded);
        Assert.All(pose.CatMovements.SelectMany(m => m.CatMotions), m => Assert.False(m.TheJoint.useMotor));
    }

    [Theory]
    [InlineData(1, 2)]
    [InlineData(0.1f, 0.1f)]
    public void A_sprite_turning_motion_turns_the_limb_back_when_it_reaches_its_target_or_its_time_is_up(float minTime, float maxTime)
    {
        CatControllerScript cat = Cat();
        HingeJoint2D elbow = Hinge(cat, "Cat_arm", "Cat_forearm_left");
        // The forearm gets a sprite so the motion has one to turn.
        elbow.connectedBody.GetComponent<SpriteRenderer>().sprite = Level.Sprite("Forearm");
        float before = elbow.connectedBody.transform.eulerAngles.z;
        // The two rows give the motion a window of 1 to 2 or of 0.1 to 0.1. In both cases, once
        // the motion ends, the forearm must be back at its starting angle to 2 decimal places.
        CatMotion turn = new CatMotion(elbow, 40, true, 90, 500, minTime, maxTime, true);
        // The motion is wrapped in a Flail action holding a single movement, so no other motion
        // moves the elbow.
        cat.catAction = new CatAction(Act.Flail, new List<CatMovement> { new CatMovement(new List<CatMotion> { turn }, 1) });
        Until(() => turn.HasEnded, 3);
        Assert.True(turn.HasEnded);
        Assert.Empty(EngineHost.Errors);
        Assert.Equal(0, Mathf.DeltaAngle(before, elbow.connectedBody.transform.eulerAngles.z), 2);
    }

    [Fact]
    public void A_movement_runs_its_motions_in_turn_so_the_throw_winds_up_then_throws()
    {
        CatControllerScript cat = Cat();
        HingeJoint2D shoulder = Hinge(cat, "Cat_body", "Cat_arm_front");
        // Throw is requested over a Ragdoll, which gives way on the next step.
        cat.SetCatAction(Act.Ragdoll);
        cat.SetCatAction(Act.Throw);
        // After 20 frames the shoulder motor must be turning at a negative speed for the wind-up;
        // after 60 more it must turn at a positive speed for the throw.
        EngineHost.Frames(20);
        Assert.Equal(Act.Throw, cat.catAction.Action);
        Assert.True(shoulder.useMotor && shoulder.motor.motorSpeed < 0);
        EngineHost.Frames(60);
        Assert.True(shoulder.useMotor && shoulder.motor.motorSpeed > 0);
    }

    /// <summary>
    /// Flail and Celebrate requested over a Ragdoll take over after one frame, while a Ball request
    /// leaves the Ragdoll running.
    /// </summary>
    [Theory]
    [InlineData(Act.Flail, Act.Flail)]
    [InlineData(Act.Celebrate, Act.Celebrate)]
    [InlineData(Act.Ball, Act.Ragdoll)]
    public void A_requested_action_replaces_a_ragdoll_on_the_next_step(Act requested, Act running)
    {
        CatControllerScript cat = Cat();
        cat.SetCatAction(Act.Ragdoll);
        cat.SetCatAction(requested);
        EngineHost.Frame();
        Assert.Equal(running, cat.catAction.Action);
    }

    [Fact]
    public void A_flip_ending_in_the_air_turns_into_a_ball()
    {
        CatControllerScript cat = Cat();
        // When the StartFlip pose ends, the cat must be in Ball within 2 more frames.
        CatAction flip = cat.catAction = Pose(Act.StartFlip, cat);
        Until(() => flip.HasEnded, 1);
        EngineHost.Frames(2);
        Assert.Equal(Act.Ball, cat.catAction.Action);
    }

    [Fact]
    public void A_cat_hanging_idle_for_10_s_rolls_for_a_pullup_or_an_ear_scratch()
    {
        // Seed 1 fixes which of the two idle actions the roll picks.
        Random.InitState(1);
        CatControllerScript cat = Cat();
        Grab(cat, Bar());
        // Raising the front arm puts both hands on the bar before the idle wait begins.
        RaiseFrontArm(cat);
        Until(() => cat.catAction.Action == Act.Pullup || cat.catAction.Action == Act.ArmScratch, 60);
        Assert.True(cat.catAction.Action == Act.Pullup || cat.catAction.Action == Act.ArmScratch);
        // The roll must come only after more than 10 of game time have passed.
        Assert.True(Time.time > 10);
    }

    // J20

    [Fact]
    public void A_rope_spawns_a_random_cat_dressed_for_its_gender_on_its_bar()
    {
        // Seed 3 fixes which looks and clothes the ropes pick.
        Random.InitState(3);
        Scene();
        // The first cat in the catalogue is excluded, and no spawned cat may use it.
        Controller.AllCatObjects[0].ExcludeFromRandomSpawn = true;
        // One look, one shirt and one hat are added per gender; each clothing sprite is named
        // after its gender, so a mismatch would show up in the sprite checks.
        foreach (Gender gender in new[] { Gender.Neutral, Gender.Female, Gender.Male })
        {
            CatObject look = Level.Tabby(false);
            CatShirt shirt = ScriptableObject.CreateInstance<CatShirt>();
            CatHat hat = ScriptableObject.CreateInstance<CatHat>();
            look.Gender = shirt.Gender = hat.Gender = gender;
            shirt.Shirt = hat.Hat = Level.Sprite(gender + "Clothes");
            Controller.AllCatObjects.Add(look);
            Controller.AllCatShirts.Add(shirt);
            Controller.AllCatHats.Add(hat);
        }
        GameObject bar = null;
        EngineHost.Build(() =>
        {
            // Twelve frames stand 3 units apart, each with a rope whose OddsToSpawnCat is 1 so
            // every rope spawns a cat. bar keeps only the last handlebar built.
            for (int i = 0; i < 12; i++)
            {
                GameObject frame = Make("Frame", typeof(Rigidbody2D));
                frame.transform.position = new Vector3(3 * i, 0);
                Level.Rope(frame, "Rope", Vector3.zero, frame.GetComponent<Rigidbody2D>(), bar = Level.Handlebar()).OddsToSpawnCat = 1;
            }
        });
        EngineHost.Frames(2);

        CatControllerScript[] cats = Object.FindObjectsOfType<CatControllerScript>();
        Assert.Equal(12, cats.Length);
        foreach (CatControllerScript cat in cats)
        {
            Assert.False(cat.catObject.ExcludeFromRandomSpawn);
            // A shirt or hat must be Neutral or match the cat's gender; a missing item counts as
            // Neutral.
            Assert.Contains(cat.catShirt?.Gender ?? Gender.Neutral, new[] { Gender.Neutral, cat.catObject.Gender });
            Assert.Contains(cat.catHat?.Gender ?? Gender.Neutral, new[] { Gender.Neutral, cat.catObject.Gender });
            // The Shirt and Hat parts must show the chosen items' sprites, or null when no item
            // was chosen.
            Assert.Equal(cat.catShirt?.Shirt, Part(cat, "Shirt").GetComponent<SpriteRenderer>().sprite);
            Assert.Equal(cat.catHat?.Hat, Part(cat, "Hat").GetComponent<SpriteRenderer>().sprite);
        }
        // At least one cat must wear both a shirt and a hat, with a gendered shirt, so dressing is
        // shown to happen.
        Assert.Contains(cats, c => c.catShirt != null && c.catHat != null && c.catShirt.Gender != Gender.Neutral);
        // Exactly one cat must stand on the last bar, one cat per rope.
        Assert.Single(cats, c => c.transform.position == bar.transform.position);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_face_follows_the_emotion_and_blinks()
    {
        CatControllerScript cat = Cat();
        SpriteRenderer head = Part(cat, "Cat_head").GetComponent<SpriteRenderer>();
        Assert.Equal("HeadNormal", head.sprite.name);

        // Sad must swap the head sprite to HeadSad on the next frame.
        cat.Emotion = CatControllerScript.Emotions.Sad;
        EngineHost.Frame();
        Assert.Equal("HeadSad", head.sprite.name);
        // The blink sprite must appear between 1 and 1.05 of game time, and one frame later the
        // open-eyed sprite must return.
        Until(() => head.sprite.name == "HeadSadBlink", 2);
        Assert.InRange(Time.time, 1, 1.05f);
        EngineHost.Frame();
        Assert.Equal("HeadSad", head.sprite.name);
    }

    // J21

    static CatControllerScript LauncherCat(LauncherController launcher)
    {
        // Follows the launcher's loaded ball, through its FlingBall's cat, to the
        // CatControllerScript that rides in it.
        return launcher.GetLoadedBall().GetComponent<FlingBall>().cat.GetComponent<CatControllerScript>();
    }

    [Fact]
    public void Death_ground_kills_the_launcher_cat_a_life_goes_and_the_next_ball_loads()
    {
        PlayLevel();
        LauncherController launcher = Object.FindObjectOfType<LauncherController>();
        GameObject firstBall = launcher.GetLoadedBall();
        CatControllerScript cat = LauncherCat(launcher);
        GameObject ground = null;
        EngineHost.Build(() => ground = Make("DeathGround", typeof(BoxCollider2D), typeof(DeathGroundCollision)));
        // The loaded cat is left for 150 frames before the death ground touches its body while
        // moving at (0, 8).
        EngineHost.Frames(150);

        EngineHost.Touch(ColliderOf(ground), ColliderOf(Part(cat, "Cat_body")), new Vector2(0, 8));

        Assert.True(cat.isDead);
        Assert.Equal(Act.DeathMangle, cat.catAction.Action);
        // The death must remove one ball from initialNumBalls, and Until, bounded by 5, waits for
        // the launcher to load a different ball.
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);
        Until(() => launcher.isLoaded, 5);
        Assert.NotEqual(firstBall, launcher.GetLoadedBall());
    }

    [Fact]
    public void The_last_cat_dying_fails_the_level()
    {
        // With numBalls set to 1 before the level starts, the loaded cat is the last one, so
        // killing it leaves 0 and must set the level state to Failure.
        GameManager.numBalls = 1;
        PlayLevel();
        EngineHost.Frames(150);
        LauncherCat(Object.FindObjectOfType<LauncherController>()).KillCat();
        EngineHost.Frames(5);
        Assert.Equal(0, GameManager.numBalls);
        Assert.Equal(GameManager.LevelState.Failure, GameManager.levelState);
    }

    [Theory]
    [InlineData("jaws")]
    [InlineData("puffer")]
    [InlineData("explosion")]
    public void Jaws_puffers_and_explosions_kill_the_cat_and_shake_the_camera(string killer)
    {
        // Lives can be lost and start at 3, so a single death must leave 2.
        GameManager.CanLoseLives = true;
        GameManager.NumLives = 3;
        CatControllerScript cat = Cat(camera: true);
        GameObject thing = null;
        EngineHost.Build(() =>
        {
            thing = Make(killer, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(Animator));
            thing.transform.position = new Vector3(1, 0);
            // The jaws collider is a trigger and the puffer's and the explosion's are solid; each
            // killer gets its own script.
            thing.GetComponent<Collider2D>().isTrigger = killer == "jaws";
            if (killer == "explosion")
            {
                ExplosionBehavior blast = thing.AddComponent<ExplosionBehavior>();
                blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
                blast.TagsToIgnore = new List<string>();
            }
            else
            {
                thing.AddComponent(killer == "jaws" ? typeof(KillJawCollisions) : typeof(Puffer_squish));
            }
        });
        // The camera's resting local position is recorded so a shake shows up as a different
        // position after the hit.
        Vector3 rest = Camera.main.transform.localPosition;
        EngineHost.Frame();
        // The killer touches the cat's body while moving at (-5, 0), one frame after it is built.
        EngineHost.Touch(ColliderOf(thing), ColliderOf(Part(cat, "Cat_body")), new Vector2(-5, 0));
        EngineHost.Frames(5);

        Assert.True(cat.isDead);
        Assert.Equal(Act.DeathMangle, cat.catAction.Action);
        Assert.Equal(2, GameManager.NumLives);
        Assert.NotEqual(rest, Camera.main.transform.localPosition);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_cat_holding_a_bar_cannot_die_in_its_first_two_seconds()
    {
        CatControllerScript cat = Cat();
        Grab(cat, Bar());
        // KillCat(true) right after grabbing must be ignored. After 120 frames, two seconds by the
        // test's name, the same call kills the cat, drops the bar and disables the hat's hinge.
        cat.KillCat(true);
        Assert.False(cat.isDead);
        EngineHost.Frames(120);
        cat.KillCat(true);
        Assert.True(cat.isDead);
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(Part(cat, "Hat").GetComponent<HingeJoint2D>().enabled);
    }

    // J22

    GameObject target;
    /// <summary>
    /// Filled by CameraOn; the camera tests read target and follow only after calling it.
    /// </summary>
    FollowPlayer follow;

    /// <summary>
    /// Builds a camera holder following a fresh Rigidbody2D target, gives it a BufferFrameSide
    /// sprite only when frame is true, and lets 2 frames settle the camera.
    /// </summary>
    void CameraOn(bool frame = false)
    {
        EngineHost.Build(() =>
        {
            Holder = Level.CameraHolder(target = Make("Target", typeof(Rigidbody2D)));
            follow = Holder.GetComponent<FollowPlayer>();
            follow.BufferFrameSide = frame ? Level.Sprite("Side") : null;
        });
        EngineHost.Frames(2);
    }

    /// <summary>
    /// Finds frameSide0 to frameSide3 by name. The dead-zone test treats 1 and 3 as the left and
    /// right edges and 2 and 0 as the bottom and top.
    /// </summary>
    static Vector3 Side(int i) { return GameObject.Find("frameSide" + i).transform.position; }

    [Fact]
    public void The_camera_keeps_its_target_inside_the_dead_zone()
    {
        CameraOn(frame: true);
        // The sum of sides 1 and 3 stands for the zone's place; moving the target to (-1, 0.5)
        // must not change it.
        Vector3 zone = Side(1) + Side(3);
        target.transform.position = new Vector3(-1, 0.5f);
        EngineHost.Frames(5);
        Assert.Equal(zone, Side(1) + Side(3));

        Vector3 camera = Holder.transform.position;
        // A jump to (8, -6) must move the holder more than 6 right and 4 down and leave the target
        // within 1e-3 of the frame's edges.
        Vector3 t = target.transform.position = new Vector3(8, -6);
        EngineHost.Frames(5);
        Assert.True(Holder.transform.position.x > camera.x + 6 && Holder.transform.position.y < camera.y - 4);
        Assert.InRange(t.x, Side(1).x - 1e-3f, Side(3).x + 1e-3f);
        Assert.InRange(t.y, Side(2).y - 1e-3f, Side(0).y + 1e-3f);
    }

    [Fact]
    public void The_camera_zooms_out_with_speed_and_back_in_at_rest()
    {
        CameraOn();
        // A speed of 15 for 120 frames must zoom the orthographic size into 8 to 15. At rest it
        // must come back in by at least 1 but not below minOrthoSize.
        target.GetComponent<Rigidbody2D>().velocity = new Vector2(15, 0);
        EngineHost.Frames(120);
        float fast = Camera.main.orthographicSize;
        Assert.InRange(fast, 8, 15);
        target.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        EngineHost.Frames(120);
        Assert.InRange(Camera.main.orthographicSize, follow.minOrthoSize, fast - 1);
    }

    [Fact]
    public void Slow_motion_follows_a_player_then_restores_time_and_the_camera()
    {
        CameraOn();
        CameraBounds bounds = Holder.GetComponent<CameraBounds>();
        CameraPerspective perspective = Holder.GetComponent<CameraPerspective>();
        // The bounds are switched on first so the slow-motion call can be seen to suspend them and
        // then bring them back.
        bounds.CameraTop = 5;
        bounds.CameraBottom = -5;
        bounds.CameraSide = -8;
        bounds.enabled = true;
        GameObject other = new GameObject("Other");

        // Only 0.25 and 6 are checked, as the time scale and maxOrthoSize while other is followed.
        Holder.GetComponent<CameraController>().SlowTimeAndFollowPlayer(0.25f, 0.5f, other, 2, 6, false, false);
        EngineHost.Frame();
        Assert.Equal(0.25f, Time.timeScale);
        Assert.False(perspective.enabled || bounds.enabled);
        Assert.Equal(other, follow.objectToFollow);
        Assert.Equal(6, follow.maxOrthoSize);

        // After 130 frames the time scale must be 1 again, perspective and bounds back on, and the
        // camera following the target again.
        EngineHost.Frames(130);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(perspective.enabled && bounds.enabled);
        Assert.Equal(target, follow.objectToFollow);
    }

    [Fact]
    public void Camera_bounds_hold_the_view_to_their_box()
    {
        CameraOn();
        // FollowPlayer is turned off so only the bounds move the camera.
        follow.enabled = false;
        CameraBounds bounds = Holder.GetComponent<CameraBounds>();
        bounds.CameraTop = 6;
        bounds.CameraBottom = -2;
        bounds.CameraSide = -3;
        bounds.enabled = true;
        // After 600 frames the view's left edge must sit at the CameraSide of -3, its bottom at -2
        // and its top at 6, each to 1 decimal place.
        EngineHost.Frames(600);

        Vector3 bottomLeft = Camera.main.ViewportToWorldPoint(Vector3.zero), topRight = Camera.main.ViewportToWorldPoint(Vector3.one);
        Assert.Equal(-3, bottomLeft.x, 1);
        Assert.Equal(-2, bottomLeft.y, 1);
        Assert.Equal(6, topRight.y, 1);
    }

    // J06

    [Fact]
    public void The_freezer_restores_a_cat_tree_with_its_grip_on_the_bar()
    {
        CatControllerScript cat = Cat();
        HandleBarCollision bar = Bar();
        Rigidbody2D barBody = bar.GetComponent<Rigidbody2D>();
        Grab(cat, bar);
        RaiseFrontArm(cat);
        Body(cat).velocity = new Vector2(2, 1);
        // The left hand's connectedAnchor is kept so the restored grip can be compared with it.
        Vector2 anchor = cat.leftHand.GetComponent<HingeJoint2D>().connectedAnchor;
        Vector3 head = Part(cat, "Cat_head").transform.position;

        Freezer freezer = ScriptableObject.CreateInstance<Freezer>();
        freezer.Freeze(cat.gameObject);
        Vector3 frozenAt = Body(cat).transform.position;
        // For 10 frames after Freeze the body must not move.
        EngineHost.Frames(10);
        Assert.Equal(frozenAt, Body(cat).transform.position);
        // Disconnecting, moving the head and zeroing the velocity disturb the cat so the restore
        // is visible.
        cat.disconnectCat();
        Part(cat, "Cat_head").transform.position = new Vector3(9, 9);
        Body(cat).velocity = Vector2.zero;

        // Unfreeze must bring back the head's position, the velocity of (2, 1), a dynamic body,
        // the bar link both ways and the left grip's anchor.
        freezer.Unfreeze(cat.gameObject);
        Assert.Equal(head, Part(cat, "Cat_head").transform.position);
        Assert.Equal(new Vector2(2, 1), Body(cat).velocity);
        Assert.Equal(RigidbodyType2D.Dynamic, Body(cat).bodyType);
        Assert.Equal(bar.gameObject, cat.ConnectedHandleBar);
        Assert.Equal(cat, bar.catControllerScript);
        // Last() takes each hand's newest HingeJoint2D, since a hand may carry several after the
        // restore.
        HingeJoint2D left = cat.leftHand.GetComponents<HingeJoint2D>().Last(), right = cat.rightHand.GetComponents<HingeJoint2D>().Last();
        Assert.True(left.connectedBody == barBody && right.connectedBody == barBody);
        Assert.Equal(anchor, left.connectedAnchor);
    }
}
