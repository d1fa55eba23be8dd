/*
 * Builds small prop scenes through EngineHost, steps frames or feeds contacts, and checks the
 * positions, motor speeds, pooled objects, played sounds and formatted text that result. Each test
 * creates its objects inside EngineHost.Build, whose lambda has to run before Build returns,
 * because the locals it assigns are read right after the call. Hits are fed with EngineHost.Touch
 * together with the velocity passed to it, so a test can pick the exact hit speed. The shared
 * helpers make cameras, collider-backed bodies, rocks and surfaces. Most tests zero gravity so
 * that only the props' own code moves anything.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;

/// <summary>J50 moving props, J51 water shimmer and bubbles, J52 impact sounds, J53 the text
/// samples.</summary>
public class PropTests : GameTest
{
    /// <summary>
    /// Makes a main camera tagged MainCamera at z = -10 and returns a second camera on its child
    /// BackgroundCamera1. The cloud and wind tests call this before they add their props.
    /// </summary>
    static Camera Cameras()
    {
        GameObject main = new GameObject("Main Camera") { tag = "MainCamera" };
        main.transform.position = new Vector3(0, 0, -10);
        main.AddComponent<Camera>();
        return Level.Child(main, "BackgroundCamera1").AddComponent<Camera>();
    }

    /// <summary>
    /// Every prop gets a BoxCollider2D beside its Rigidbody2D, so the contacts fed in later have a
    /// collider to use. The position defaults to the origin.
    /// </summary>
    static Rigidbody2D Body(string name, Vector3 position = default(Vector3))
    {
        GameObject prop = new GameObject(name);
        prop.transform.position = position;
        prop.AddComponent<BoxCollider2D>();
        return prop.AddComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Puts T on the same object as Body's collider and rigidbody, so T's GetComponent calls find
    /// both.
    /// </summary>
    static T Prop<T>(string name, Vector3 position = default(Vector3)) where T : Component
    {
        return Body(name, position).gameObject.AddComponent<T>();
    }

    [Fact]
    public void Clouds_scroll_and_recycle_objects_spin_sliders_turn_at_their_limits_and_trees_lean_back()
    {
        // With gravity off, bodies stay where they are placed, and the slider and tree checks read
        // only the positions and angles set below.
        Physics2D.gravity = Vector2.zero;
        CloudMovement cloud = null;
        Rotate_object wheel = null;
        SliderJoint2D slider = null;
        HingeJoint2D tree = null;
        EngineHost.Build(() =>
        {
            Cameras();
            cloud = new GameObject("Cloud").AddComponent<CloudMovement>();
            SpriteShapeController shape = cloud.gameObject.AddComponent<SpriteShapeController>();
            cloud.gameObject.AddComponent<SpriteShapeRenderer>();
            // Two spline points at x = -5 and x = 5 give the cloud shape a width before its first
            // update.
            shape.spline.InsertPointAt(0, new Vector3(-5, 0));
            shape.spline.InsertPointAt(1, new Vector3(5, 0));
            cloud.movementSpeed = 60;
            wheel = Prop<Rotate_object>("Wheel");
            wheel.rotate = true;
            wheel.rotationSpeed = 2;
            // Limits of -1 to 1 with a starting motor speed of 2. The positions 1.5 and -1.5 set
            // below push the platform past each limit in turn.
            slider = Prop<SliderMovement>("Platform").gameObject.AddComponent<SliderJoint2D>();
            slider.useLimits = true;
            slider.limits = new JointTranslationLimits2D { min = -1, max = 1 };
            slider.motor = new JointMotor2D { motorSpeed = 2 };
            tree = Prop<TreeController>("Tree").gameObject.AddComponent<HingeJoint2D>();
            tree.limits = new JointAngleLimits2D { min = -10, max = 10 };
        });
        EngineHost.Frame(0.02f);
        GameObject front = cloud.cloudInFront;
        // After one frame the back, middle and front clouds sit 10 apart. Taking 1.2 off each x
        // and rounding to three places gives -10, 0 and 10.
        Assert.Equal(new[] { -10f, 0, 10 }, new[] { cloud.cloudInBack, cloud.cloudInMiddle, front }.Select(c => (float)System.Math.Round(c.transform.position.x - 1.2f, 3)));

        // Moves the platform past its upper limit and leans the tree by +5 degrees inside its ±10
        // range before ten more frames run.
        slider.transform.position = new Vector3(1.5f, 0);
        tree.transform.Rotate(new Vector3(0, 0, 5));
        EngineHost.Frames(10);

        // The former front cloud now fills the back slot, 10 to the left of the middle one, so the
        // same object was moved rather than a new one made.
        Assert.Equal(front, cloud.cloudInBack);
        Assert.Equal(cloud.cloudInMiddle.transform.position.x - 10, front.transform.position.x, 3);
        // With rotationSpeed 2 the wheel is expected at 18 degrees after these eleven frames.
        Assert.Equal(18, wheel.transform.eulerAngles.z, 3);
        // Past the upper limit the slider's motor speed flips from 2 to -2, and a +5 degree lean
        // gives the tree a motor speed of -50.
        Assert.Equal(-2, slider.motor.motorSpeed);
        Assert.Equal(-50, tree.motor.motorSpeed, 3);
        // Going below -1 and rotating by -10 (a net lean of -5 degrees) reverses both checks: the
        // slider goes back to 2 and the tree to +50.
        slider.transform.position = new Vector3(-1.5f, 0);
        tree.transform.Rotate(new Vector3(0, 0, -10));
        EngineHost.Frames(3);
        Assert.Equal(2, slider.motor.motorSpeed);
        Assert.Equal(50, tree.motor.motorSpeed, 3);
    }

    [Fact]
    public void Wind_boxes_line_the_background_view_drift_and_push_what_the_wind_takes_and_debris_comes_back_in()
    {
        Physics2D.gravity = Vector2.zero;
        // Emptied so that no leaves left over from another test are handed out here.
        ObjectPool.Debris.Clear();
        WindScript wind = null;
        DebrisGenerator debris = null;
        Whirlwind whirlwind = null;
        EngineHost.Build(() =>
        {
            Cameras();
            wind = new GameObject("Wind").AddComponent<WindScript>();
            // Each wind box is a trigger 2 wide and 12 tall, and WindBoxScript handles what enters
            // it.
            wind.WindBoxPrefab = EngineHost.Prefab("WindBox", box =>
            {
                BoxCollider2D area = box.AddComponent<BoxCollider2D>();
                area.size = new Vector2(2, 12);
                area.isTrigger = true;
                box.AddComponent<WindBoxScript>();
            });
            // Equal minimum and maximum fix the wind at (100, 0) instead of a range.
            wind.MinWindSpeed = new Vector2(100, 0);
            wind.MaxWindSpeed = new Vector2(100, 0);
            debris = new GameObject("Debris").AddComponent<DebrisGenerator>();
            debris.DebrisPrefabs = new System.Collections.Generic.List<GameObject> { EngineHost.Prefab("Leaf", leaf =>
            {
                leaf.AddComponent<Rigidbody2D>();
                // NumberToGenerate = 2 is why exactly two leaves are expected below.
                leaf.AddComponent<DebrisVariables>().NumberToGenerate = 2;
            }) };
            whirlwind = new GameObject("Whirlwind").AddComponent<ParticleSystem>().gameObject.AddComponent<Whirlwind>();
            whirlwind.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        });
        EngineHost.Frame();
        // One frame is enough for 13 wind boxes to be laid out and for the whirlwind's orbital Z
        // speed to be set to 50.
        Assert.Equal(13, wind.WindBoxes.Count);
        Assert.Equal(50, whirlwind.GetComponent<ParticleSystem>().velocityOverLifetime.orbitalZ.constant);
        Rigidbody2D[] leaves = debris.GetComponentsInChildren<Rigidbody2D>();
        Assert.Equal(2, leaves.Length);
        // Both leaves are expected within 8.9 of x = 0.
        Assert.All(leaves, l => Assert.InRange(Mathf.Abs(l.position.x), 0, 8.9f));

        // Only the kite gets the AffectedByWind tag. The crate is the untagged control.
        Rigidbody2D kite = Body("Kite"), crate = Body("Crate");
        kite.tag = "AffectedByWind";
        // Twenty frames of Stay contacts put both bodies in box 6 and also put the crate in the
        // whirlwind.
        for (int i = 0; i < 20; i++)
        {
            EngineHost.Touch(wind.WindBoxes[6].GetComponent<Collider2D>(), kite.GetComponent<Collider2D>(), Vector2.zero, EngineHost.Contact.Stay);
            EngineHost.Touch(wind.WindBoxes[6].GetComponent<Collider2D>(), crate.GetComponent<Collider2D>(), Vector2.zero, EngineHost.Contact.Stay);
            EngineHost.Touch(whirlwind.GetComponent<Collider2D>(), crate.GetComponent<Collider2D>(), Vector2.zero, EngineHost.Contact.Stay);
            EngineHost.Frame(0.02f);
        }
        // The wind moves only the tagged kite: the crate keeps zero x velocity but is spun by the
        // whirlwind.
        Assert.True(kite.velocity.x > 0);
        Assert.Equal(0, crate.velocity.x);
        Assert.True(crate.angularVelocity > 0);

        // Box 0's starting local x, used to measure its drift of +1 over the next 60 frames.
        float firstX = wind.WindBoxes[0].transform.localPosition.x;
        // Puts a leaf far outside the view at x = 100. The check below expects it placed back
        // inside the left or the right box rectangle.
        leaves[0].position = new Vector2(100, 0);
        EngineHost.Frames(60);
        Assert.Equal(firstX + 1, wind.WindBoxes[0].transform.localPosition.x, 2);
        // Half-open bounds: a point on the max edge counts as outside.
        bool inside(Rect r, Vector2 p) => p.x >= r.xMin && p.x < r.xMax && p.y >= r.yMin && p.y < r.yMax;
        Assert.True(inside(wind.LeftBoxRect, leaves[0].position) || inside(wind.RightBoxRect, leaves[0].position));
        EngineHost.Frames(120);
        // After 120 more frames, no box sits at local x 12.9 or beyond, however far the drift
        // would otherwise carry it.
        Assert.True(wind.WindBoxes.Max(b => b.transform.localPosition.x) < 12.9f);
    }

    [Fact]
    public void A_balloon_lifts_what_hangs_on_it_adds_a_holding_cats_weight_and_pops_on_the_death_ground()
    {
        BalloonBehavior balloon = null;
        CatControllerScript cat = null;
        EngineHost.Build(() =>
        {
            balloon = Prop<BalloonBehavior>("Balloon", new Vector3(0, 5));
            balloon.gameObject.AddComponent<SpriteRenderer>();
            balloon.gameObject.AddComponent<CircleCollider2D>();
            balloon.gameObject.AddComponent<AudioSource>();
            // Equal minimum and maximum fix the upward force at (0, 5).
            balloon.balloonForceMinimum = balloon.balloonForceMaximum = new Vector2(0, 5);
            balloon.PopSound1 = balloon.PopSound2 = Level.Sound("Pop");
            // The crate hinged to the balloon is the load the balloon carries.
            Body("Crate").gameObject.AddComponent<HingeJoint2D>().connectedBody = balloon.GetComponent<Rigidbody2D>();
            // The handlebar is parented to the balloon and anchored to it, so the cat can grab the
            // balloon through it.
            GameObject bar = Level.Handlebar("handleBar");
            bar.transform.parent = balloon.transform;
            bar.GetComponent<HandleBarCollision>().Anchor = balloon.gameObject;
            cat = Rides.Cat(new Vector3(0, 4));
        });
        Rigidbody2D body = balloon.GetComponent<Rigidbody2D>();
        EngineHost.Frame(0.02f);
        Assert.True(body.gravityScale < -1);
        // The lift is the change in velocity over the second frame: -v1 + v2. Dividing it by 0.02
        // gives an acceleration of 9.81 × -gravityScale + 5. For example, a gravityScale of -2
        // would give 19.62 + 5 = 24.62.
        float lift = -body.velocity.y;
        EngineHost.Frame(0.02f);
        lift += body.velocity.y;
        Assert.Equal(9.81f * -body.gravityScale + 5, lift / 0.02f, 2);

        Rides.Grab(cat, balloon.gameObject);
        float before = body.velocity.y;
        EngineHost.Frame(0.02f);
        // Once the cat holds on, each frame's velocity change grows by 9.81 × the cat's total mass
        // × 0.02 over the unloaded lift, so the balloon makes up for the cat's weight.
        Assert.Equal(lift + 9.81f * GameManager.getTotalMass(cat.gameObject) * 0.02f, body.velocity.y - before, 3);

        // Touching anything on the death ground layer pops the balloon: gravityScale goes back to
        // 1, the sprite is hidden, and exactly one pop sound plays.
        EngineHost.Touch(balloon.GetComponent<CircleCollider2D>(), Rides.Ground("Spikes", Vector3.zero, (int)GameManager.GameObjectLayers.DeathGroundLayer));
        Assert.True(balloon.isPopped);
        Assert.Equal(1, body.gravityScale);
        Assert.False(balloon.GetComponent<SpriteRenderer>().enabled);
        Assert.Single(EngineHost.Played(balloon.GetComponent<AudioSource>()));
    }

    [Fact]
    public void A_crate_launcher_swallows_a_listed_body_and_fires_it_up_after_its_timer()
    {
        Physics2D.gravity = Vector2.zero;
        Crate_launcher launcher = null;
        Rigidbody2D crate = null, ball = null;
        EngineHost.Build(() =>
        {
            launcher = Prop<Crate_launcher>("CrateLauncher", new Vector3(3, 1));
            // A kinematic trigger takes the bodies touched into it without being pushed by them.
            launcher.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            launcher.GetComponent<BoxCollider2D>().isTrigger = true;
            // One 0.5 second clip named Launch_animation, so the state check below can match its
            // full path.
            launcher.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Launch_animation", length = 0.5f } } };
            // Equal minimum and maximum fix the launch speed at exactly 10.
            launcher.minPower = launcher.maxPower = 10;
            launcher.launchTimer = 0.5f;
            // Only the Crate tag is listed, so the untagged ball has to be ignored.
            launcher.tagsToLaunch.Add("Crate");
            crate = Body("Crate");
            crate.tag = "Crate";
            ball = Body("Ball");
        });
        EngineHost.Frame();

        // Both bodies touch the launcher, but only the listed crate is hidden. The launcher's
        // trigger is off while it is loaded, and its animator plays Base Layer.Launch_animation.
        EngineHost.Touch(launcher.GetComponent<Collider2D>(), ball.GetComponent<Collider2D>());
        EngineHost.Touch(launcher.GetComponent<Collider2D>(), crate.GetComponent<Collider2D>());
        EngineHost.Frames(3);
        Assert.True(ball.gameObject.activeSelf);
        Assert.False(crate.gameObject.activeSelf);
        Assert.False(launcher.GetComponent<Collider2D>().isTrigger);
        Assert.Equal("Base Layer.Launch_animation", EngineHost.PlayedState(launcher.GetComponent<Animator>()));

        // Thirty frames run past the 0.5 second launchTimer. The crate comes back moving at (0,
        // 10), straight up at the fixed power, and the trigger is restored.
        EngineHost.Frames(30);

        Assert.True(crate.gameObject.activeSelf);
        Assert.Equal(new Vector2(0, 10), crate.velocity);
        Assert.True(launcher.GetComponent<Collider2D>().isTrigger);
    }

    [Fact]
    public void A_spawner_keeps_up_to_its_cap_alive_and_removes_them_after_their_life_span()
    {
        Physics2D.gravity = Vector2.zero;
        SpawnerScript spawner = null;
        EngineHost.Build(() =>
        {
            spawner = new GameObject("Spawner").AddComponent<SpawnerScript>();
            spawner.ObjectToSpawn = EngineHost.Prefab("Barrel", b => b.AddComponent<Rigidbody2D>());
            spawner.SpawnFrequency = 0.1f;
            spawner.MaxAliveSpawnedObjects = 3;
            spawner.ObjectLifeSpan = 2;
        });
        // Instantiate names copies with a "(Clone)" suffix, so this picks out only the spawned
        // barrels.
        System.Func<Rigidbody2D[]> barrels = () => Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.name == "Barrel(Clone)").ToArray();
        EngineHost.Frames(60);
        // SpawnFrequency is 0.1 but MaxAliveSpawnedObjects is 3, so 60 frames end with exactly
        // three.
        Assert.Equal(3, barrels().Length);

        // A destroyed barrel is replaced within 10 frames.
        Object.Destroy(barrels()[0].gameObject);
        EngineHost.Frames(10);
        Assert.Equal(3, barrels().Length);

        // While levelState is Success the three barrels stay, even over frames past their 2 second
        // life span. The first frame back in Playing removes at least one.
        GameManager.levelState = GameManager.LevelState.Success;
        EngineHost.Frames(60);
        Assert.Equal(3, barrels().Length);
        GameManager.levelState = GameManager.LevelState.Playing;
        EngineHost.Frame();
        Assert.True(barrels().Length < 3);
    }

    [Theory]
    [InlineData(typeof(Bounce_pad_small), "Player", 0.5f, "Base Layer.Bounce_pad_s_animation")]
    [InlineData(typeof(Bounce_pad_large), "Crate", 5, null)]
    [InlineData(typeof(Bounce_pad_large_script), "Crate", 5, "Base Layer.Bounce_pad_l_animation")]
    [InlineData(typeof(Bounce_pad_small_script), "Player", 0.5f, null)]
    public void A_bounce_pad_plays_its_animation_on_a_hit_by_the_player_or_a_fast_one(System.Type script, string tag, float speed, string state)
    {
        GameObject pad = null;
        Rigidbody2D ball = null;
        EngineHost.Build(() =>
        {
            pad = new GameObject("BouncePad");
            pad.AddComponent<Animator>();
            // The pad script and its collider sit on the child "Pad", while the Animator that is
            // checked sits on the parent.
            Component padScript = Level.Child(pad, "Pad").AddComponent(script);
            padScript.gameObject.AddComponent<BoxCollider2D>();
            // The script type is only known at run time, so its public field "parent" is set by
            // reflection. All four tested types need that field.
            script.GetField("parent").SetValue(padScript, pad);
            ball = Body("Ball");
            ball.tag = tag;
        });
        EngineHost.Frame();

        EngineHost.Touch(pad.GetComponentInChildren<Collider2D>(), ball.GetComponent<Collider2D>(), new Vector2(0, speed));

        // A null state means no animation played. Only the small pad hit by the Player at 0.5 and
        // Bounce_pad_large_script hit at 5 play; the other two rows play nothing.
        Assert.Equal(state, EngineHost.PlayedState(pad.GetComponent<Animator>()));
    }

    [Fact]
    public void A_fast_hit_shakes_one_to_three_leaves_from_a_tree_and_rustles_it()
    {
        TreeController tree = null;
        Rigidbody2D ball = null;
        EngineHost.Build(() =>
        {
            GameObject trees = new GameObject("Trees");
            // The rustle clip sits on the parent Trees object, and the check below reads that
            // source.
            trees.AddComponent<AudioSource>().clip = Level.Sound("Rustle");
            tree = Prop<TreeController>("Tree");
            tree.gameObject.AddComponent<HingeJoint2D>();
            tree.transform.parent = trees.transform;
            tree.LeafPrefab = EngineHost.Prefab("Leaf", l => l.AddComponent<Rigidbody2D>());
            ball = Body("Ball", new Vector3(1, 2));
        });
        EngineHost.Frame();
        // A hit at speed 4 drops no leaves. Dropped leaves are counted by their DestroyTimer
        // components.
        EngineHost.Touch(tree.GetComponent<Collider2D>(), ball.GetComponent<Collider2D>(), new Vector2(0, 4));
        Assert.Empty(Object.FindObjectsOfType<DestroyTimer>());

        // At speed 8, one to three leaves appear at the ball's position (1, 2), and the rustle
        // plays exactly once.
        EngineHost.Touch(tree.GetComponent<Collider2D>(), ball.GetComponent<Collider2D>(), new Vector2(0, 8));

        DestroyTimer[] leaves = Object.FindObjectsOfType<DestroyTimer>();
        Assert.InRange(leaves.Length, 1, 3);
        Assert.All(leaves, l => Assert.Equal(new Vector3(1, 2), l.transform.position));
        Assert.Equal("Rustle", EngineHost.Played(tree.transform.parent.GetComponent<AudioSource>()).Single().name);
    }

    [Fact]
    public void Water_shimmer_lays_its_rows_evenly_inside_the_water_and_keeps_moving_some()
    {
        SpriteRenderer water = null;
        EngineHost.Build(() =>
        {
            water = new GameObject("Water").AddComponent<SpriteRenderer>();
            WaterShimmer shimmer = water.gameObject.AddComponent<WaterShimmer>();
            shimmer.WhitePixel = Level.Sprite("WhitePixel", 0.01f, 0.01f);
            // A 10 × 3 area centred at (0, -1), split into 3 rows.
            shimmer.WaveArea = new Vector2(10, 3);
            shimmer.WaveCenter = new Vector2(0, -1);
            shimmer.NumRows = 3;
        });
        EngineHost.Frame();
        SpriteRenderer[] waves = Object.FindObjectsOfType<SpriteRenderer>().Where(w => w.name.StartsWith("wave")).ToArray();
        Vector3[] laidOut = waves.Select(w => w.transform.position).ToArray();

        Assert.Equal(120, waves.Length);
        // The rows fall at y = -1.5, -0.5 and 0.5, one unit apart (height 3 / 3 rows).
        Assert.Equal(new[] { -1.5f, -0.5f, 0.5f }, laidOut.Select(p => (float)System.Math.Round(p.y, 2)).Distinct().OrderBy(y => y));
        // Half the 10-wide area, plus 0.1 of slack.
        Assert.All(laidOut, p => Assert.InRange(p.x, -5.1f, 5.1f));
        // The water is set to -119 and each row draws one step further up, at -118 to -116.
        Assert.Equal(-119, water.sortingOrder);
        Assert.Equal(new[] { -118, -117, -116 }, waves.Select(w => w.sortingOrder).Distinct().OrderBy(o => o));

        EngineHost.Frames(10);
        // Each wave is compared with its own starting position by index, so one moved wave is
        // enough.
        Assert.Contains(waves, w => w.transform.position != laidOut[System.Array.IndexOf(waves, w)]);
    }

    [Fact]
    public void A_bubble_rises_and_pops_back_into_the_pool_for_the_next_one()
    {
        Physics2D.gravity = Vector2.zero;
        // Emptied so that the Same check below can only match the bubble made in this test.
        ObjectPool.WaterBubbles.Clear();
        GameObject prefab = EngineHost.Prefab("Bubble", b =>
        {
            b.tag = "WaterBubble";
            b.AddComponent<Rigidbody2D>();
            b.AddComponent<WaterBubbleScript>();
        });
        GameObject bubble = ObjectPool.GetNewWaterBubble(prefab, new Vector3(0, -3), Quaternion.identity);
        EngineHost.Frames(30);
        Assert.True(bubble.transform.position.y > -3);

        // Pop deactivates the bubble, and the next request gets that same object back, reactivated
        // and moved to the new position.
        bubble.GetComponent<WaterBubbleScript>().Pop();
        Assert.False(bubble.activeSelf);
        GameObject next = ObjectPool.GetNewWaterBubble(prefab, new Vector3(2, -3), Quaternion.identity);

        Assert.Same(bubble, next);
        Assert.True(next.activeSelf);
        Assert.Equal(new Vector3(2, -3), next.transform.position);
    }

    /// <summary>
    /// Each material list gets a single clip, so the name of the clip played shows which list was
    /// chosen.
    /// </summary>
    static RockImpact Rock()
    {
        RockImpact rock = Prop<RockImpact>("Rock");
        rock.gameObject.AddComponent<AudioSource>();
        rock.ImpactWithStoneSounds.Add(Level.Sound("Stone1"));
        rock.ImpactWithWoodSounds.Add(Level.Sound("Wood1"));
        rock.ImpactWithMetalSounds.Add(Level.Sound("Metal1"));
        rock.ImpactWithGroundSounds.Add(Level.Sound("Ground1"));
        return rock;
    }

    /// <summary>
    /// A null material leaves sharedMaterial null. Any other value gets a PhysicsMaterial2D with
    /// that name, which is what the rock reads.
    /// </summary>
    static Collider2D Surface(string material)
    {
        Collider2D surface = Rides.Ground("Surface", Vector3.zero);
        surface.sharedMaterial = material == null ? null : new PhysicsMaterial2D { name = material };
        return surface;
    }

    [Fact]
    public void A_rock_sounds_the_material_it_hits_louder_for_faster_hits_but_not_again_too_soon()
    {
        RockImpact rock = null;
        EngineHost.Build(() => rock = Rock());
        // The first hit comes only after 30 frames, the same gap that later lets a second sound
        // through.
        EngineHost.Frames(30);
        AudioSource audio = rock.GetComponent<AudioSource>();

        // Stone at speed 10, then wood at 20 after only 6 frames (too soon, so skipped), then wood
        // at 4 after 30 frames.
        EngineHost.Touch(rock.GetComponent<Collider2D>(), Surface("Stone"), new Vector2(10, 0));
        EngineHost.Frames(6);
        EngineHost.Touch(rock.GetComponent<Collider2D>(), Surface("Wood"), new Vector2(20, 0));
        EngineHost.Frames(30);
        EngineHost.Touch(rock.GetComponent<Collider2D>(), Surface("Wood"), new Vector2(0, 4));

        Assert.Equal(new[] { "Stone1", "Wood1" }, EngineHost.Played(audio).Select(c => c.name));
        // Both volumes are the hit speed × 0.05: 10 gives 0.5 and 4 gives 0.2.
        Assert.Equal(new[] { 0.5f, 0.2f }, EngineHost.PlayedVolumes(audio).Select(v => (float)System.Math.Round(v, 3)));
    }

    [Theory]
    [InlineData("Metal", "Metal1")]
    [InlineData(null, "Ground1")]
    [InlineData("Ice", null)]
    public void The_rock_sound_is_picked_by_material_name_and_an_unknown_one_keeps_the_last(string material, string clip)
    {
        RockImpact rock = null;
        EngineHost.Build(() => rock = Rock());
        EngineHost.Frames(30);

        EngineHost.Touch(rock.GetComponent<Collider2D>(), Surface(material), new Vector2(10, 0));

        // An unknown material on a fresh rock plays nothing, so SingleOrDefault yields null.
        Assert.Equal(clip, EngineHost.Played(rock.GetComponent<AudioSource>()).SingleOrDefault()?.name);
    }

    [Fact]
    public void Collision_sounds_and_tire_bounces_are_louder_for_faster_hits_and_a_playing_sound_is_not_cut()
    {
        PlaySoundOnCollisionScript pot = null;
        TireBounce tire = null;
        EngineHost.Build(() =>
        {
            pot = Prop<PlaySoundOnCollisionScript>("Pot");
            pot.gameObject.AddComponent<AudioSource>();
            pot.randomSounds.Add(Level.Sound("Clang"));
            tire = Prop<TireBounce>("Tire");
            tire.gameObject.AddComponent<AudioSource>();
            tire.Bounce1 = tire.Bounce2 = Level.Sound("Boing");
        });
        EngineHost.Frame();
        Collider2D ground = Surface(null);

        // Two hits at 20 in a row: the second plays nothing because the first sound is still
        // playing. After 40 frames a hit at 10 plays again.
        EngineHost.Touch(pot.GetComponent<Collider2D>(), ground, new Vector2(0, 20));
        EngineHost.Touch(pot.GetComponent<Collider2D>(), ground, new Vector2(0, 20));
        EngineHost.Frames(40);
        EngineHost.Touch(pot.GetComponent<Collider2D>(), ground, new Vector2(0, 10));
        EngineHost.Touch(tire.GetComponent<Collider2D>(), ground, new Vector2(0, 10));

        // Pot volumes are speed × 0.005 (20 gives 0.1, 10 gives 0.05). The tire hit at 10 gives
        // 0.5.
        Assert.Equal(new[] { 0.1f, 0.05f }, EngineHost.PlayedVolumes(pot.GetComponent<AudioSource>()).Select(v => (float)System.Math.Round(v, 3)));
        Assert.Equal("Boing", EngineHost.Played(tire.GetComponent<AudioSource>()).Single().name);
        Assert.Equal(0.5f, EngineHost.PlayedVolumes(tire.GetComponent<AudioSource>()).Single(), 3);
    }

    [Fact]
    public void The_phone_number_validator_formats_digits_as_they_are_typed()
    {
        TMP_PhoneNumberValidator validator = ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>();
        string text = "";
        int caret = 0;

        foreach (char digit in "123")
        {
            // Each accepted digit is returned as typed, and the opening parenthesis and the
            // separator after the third digit are added.
            Assert.Equal(digit, validator.Validate(ref text, ref caret, digit));
        }
        Assert.Equal("(123) ", text);
        foreach (char digit in "4567890")
        {
            validator.Validate(ref text, ref caret, digit);
        }

        Assert.Equal("(123) 456-7890", text);
        // The caret ends at the length of the full 14-character number.
        Assert.Equal(14, caret);
    }

    [Theory]
    [InlineData("(12", 'x', 0, "(12", 3)]
    [InlineData("(123", '4', '4', "(123) 4", 7)]
    [InlineData("(123)", '4', '4', "(123) 4", 7)]
    [InlineData("(123) 456", '7', '7', "(123) 456-7", 11)]
    [InlineData("(123) 456-7890", '1', '1', "(123) 456-7890", 14)]
    public void The_validator_rejects_non_digits_adds_missing_separators_and_stops_at_a_full_number(string text, char typed, int returned, string result, int caret)
    {
        // The caret starts at the end of the preset text, as if the user were typing at the end.
        int pos = text.Length;
        Assert.Equal((char)returned, ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>().Validate(ref text, ref pos, typed));
        Assert.Equal(result, text);
        Assert.Equal(caret, pos);
    }

    [Theory]
    [InlineData(2, 1, "Selected values:\n2 - 1")]
    [InlineData(2, -1, "Error: Please make a selection")]
    public void The_dropdown_sample_reports_both_choices_or_asks_for_one(int plain, int withPlaceholder, string report)
    {
        DropdownSample sample = null;
        EngineHost.Build(() => sample = new GameObject("DropdownSample").AddComponent<DropdownSample>());
        // The sample's text and dropdown fields are private, so they are filled by reflection with
        // NonPublic and Instance binding.
        foreach ((string field, Component value) in new (string, Component)[] { ("text", sample.gameObject.AddComponent<TextMeshProUGUI>()),
            ("dropdownWithoutPlaceholder", new GameObject("Dropdown").AddComponent<TMP_Dropdown>()), ("dropdownWithPlaceholder", new GameObject("Placeholder").AddComponent<TMP_Dropdown>()) })
        {
            typeof(DropdownSample).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sample, value);
        }
        // A value of -1 on the placeholder dropdown means nothing was chosen, which gives the
        // error text.
        GameObject.Find("Dropdown").GetComponent<TMP_Dropdown>().value = plain;
        GameObject.Find("Placeholder").GetComponent<TMP_Dropdown>().value = withPlaceholder;

        sample.OnButtonClick();

        Assert.Equal(report, sample.GetComponent<TextMeshProUGUI>().text);
    }
}
