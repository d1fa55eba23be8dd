/*
 * Runs ride scenarios: wheel bikes, a hitched trailer, mine carts, fish loads, a scaffold and
 * bending rails. Each test builds a scene through the Rides and Level helpers, grips the cat onto
 * a handle, presses keys and feeds contacts through EngineHost, then checks motor speeds,
 * velocities, joints and pooled objects. The fields wheel, cat and ground are filled by BuildBike
 * or Ride and read by the test that called them. Gravity is zeroed in most scenes, so any vertical
 * velocity comes from the code under test. Destroyed objects are checked with == null, which
 * Unity's overloaded equality reports as true after Destroy.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J45 wheels, J46 mine carts.</summary>
public class RideTests : GameTest
{
    /// <summary>
    /// Set by BuildBike, Ride or a test's own Build. xUnit makes a new instance for each test, so
    /// no value carries over between tests.
    /// </summary>
    WheelController wheel;
    CatControllerScript cat;
    Collider2D ground;

    Rigidbody2D WheelBody { get { return wheel.GetComponent<Rigidbody2D>(); } }

    void BuildBike()
    {
        Physics2D.gravity = Vector2.zero;
        EngineHost.Build(() =>
        {
            new GameObject("WheelParticles");
            wheel = Rides.Wheel(new GameObject("Bike"), "Wheel", Vector3.zero);
            cat = Rides.Cat(new Vector3(0, -1));
            ground = Rides.Ground("Ground", new Vector3(0, -0.5f));
        });
        // The grab waits for a first frame after the scene is built.
        EngineHost.Frame();
        Rides.Grab(cat, wheel.gameObject);
    }

    void Land(Vector2 normal)
    {
        // An Enter contact at (0, 2) with the given normal. Vector2.up is a floor; a downward
        // normal is a ceiling.
        EngineHost.Touch(wheel.GetComponent<Collider2D>(), ground, new Vector2(0, 2), EngineHost.Contact.Enter, normal);
    }

    [Fact]
    public void A_cat_on_a_wheel_drives_its_motor_both_ways_and_jumps_off_the_ground()
    {
        BuildBike();
        WheelJoint2D axle = wheel.Axle.GetComponent<WheelJoint2D>();

        // D sets the motor to -800, A to +600, and with no key held the motor is switched off.
        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(3);
        Assert.True(axle.useMotor);
        Assert.Equal(-800, axle.motor.motorSpeed);
        EngineHost.SetKey(KeyCode.D, false);
        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.Frames(3);
        Assert.Equal(600, axle.motor.motorSpeed);
        EngineHost.SetKey(KeyCode.A, false);
        EngineHost.Frames(3);
        Assert.False(axle.useMotor);

        Land(Vector2.up);
        // A three-frame tap on J after landing gives an upward speed of about 7.
        Rides.Key(KeyCode.J, 3);

        Assert.InRange(WheelBody.velocity.y, 6.9f, 7.1f);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(30, 1, 12)]
    [InlineData(3, -1, 0)]
    public void A_long_press_jumps_big_and_a_ceiling_gives_nothing(int frames, int normalY, float speed)
    {
        BuildBike();
        Land(new Vector2(0, normalY));

        Rides.Key(KeyCode.J, frames);

        Assert.InRange(WheelBody.velocity.y, speed - 0.1f, speed + 0.1f);
    }

    [Fact]
    public void A_press_just_before_landing_jumps_on_landing()
    {
        BuildBike();
        // With no contact yet the press does nothing. Landing within the next 3 frames still uses
        // it.
        Rides.Key(KeyCode.J, 3);
        Assert.Equal(0, WheelBody.velocity.y);

        Land(Vector2.up);
        EngineHost.Frames(3);

        Assert.InRange(WheelBody.velocity.y, 6.9f, 7.1f);
    }

    [Fact]
    public void Holding_jump_in_the_air_slams_the_wheel_down()
    {
        BuildBike();
        Land(Vector2.up);
        EngineHost.Frame();
        // The Exit contact and 25 frames in the air come before J is held for 6 frames. With
        // gravity off, the downward speed can only come from the slam.
        EngineHost.Touch(wheel.GetComponent<Collider2D>(), ground, Vector2.zero, EngineHost.Contact.Exit);
        EngineHost.Frames(25);

        EngineHost.SetKey(KeyCode.J, true);
        EngineHost.Frames(6);

        Assert.True(WheelBody.velocity.y < -0.5f);
    }

    [Fact]
    public void The_break_layer_breaks_the_wheel_off_its_axle_and_it_drives_no_more()
    {
        BuildBike();
        WheelJoint2D axle = wheel.Axle.GetComponent<WheelJoint2D>();
        Collider2D breaker = null;
        // The breaker is on BreakWheelLayer, and touching it destroys the axle joint.
        EngineHost.Build(() => breaker = Rides.Ground("Breaker", Vector3.zero, (int)GameManager.GameObjectLayers.BreakWheelLayer));

        EngineHost.Touch(wheel.GetComponent<Collider2D>(), breaker, Vector2.one);
        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(3);

        Assert.True(wheel.isBroken);
        // The axle is compared with == so that Unity's destroyed-object check applies, which
        // Assert.Null would not use.
        Assert.True(axle == null);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_saw_blade_cracks_the_wheel_into_splinters_and_breaks_it_a_second_later()
    {
        BuildBike();
        WheelCollision collision = wheel.GetComponent<WheelCollision>();
        // The broken sprite and the splinter prefab are set on WheelCollision before the first saw
        // hit.
        collision.brokenWheel = Level.Sprite("BrokenWheel", 0.8f, 0.8f);
        collision.brokenBoard = EngineHost.Prefab("BrokenBoard", board =>
        {
            board.AddComponent<SpriteRenderer>().sprite = Level.Sprite("Splinter", 0.4f, 0.1f);
            board.AddComponent<Rigidbody2D>();
            board.AddComponent<BrokenBoardScript>();
        });
        Collider2D saw = null;
        EngineHost.Build(() => saw = Rides.Ground("SawBlade", Vector3.zero));
        saw.tag = "SawBlade";

        // The first saw hit only cracks the wheel: its sprite is swapped and four splinter hinges
        // are attached to its body.
        EngineHost.Touch(wheel.GetComponent<Collider2D>(), saw, Vector2.one);
        Assert.False(wheel.isBroken);
        Assert.Equal("BrokenWheel", wheel.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(4, Object.FindObjectsOfType<HingeJoint2D>().Count(j => j.connectedBody == WheelBody));

        // A second hit 70 frames later breaks the wheel.
        EngineHost.Frames(70);
        EngineHost.Touch(wheel.GetComponent<Collider2D>(), saw, Vector2.one);
        Assert.True(wheel.isBroken);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_cat_on_a_hitched_wheel_drives_the_whole_chain_and_letting_go_unhooks_the_hitch()
    {
        Physics2D.gravity = Vector2.zero;
        WheelController back = null, towed = null;
        HitchScript hitch = null;
        HingeJoint2D towbar = null;
        EngineHost.Build(() =>
        {
            new GameObject("WheelParticles");
            GameObject car = new GameObject("Car");
            wheel = Rides.Wheel(car, "Wheel", Vector3.zero);
            back = Rides.Wheel(car, "BackWheel", new Vector3(-2, 0), false);
            towed = Rides.Wheel(new GameObject("Trailer"), "TrailerWheel", new Vector3(-5, 0), false);
            // The towbar hinge joins the driven wheel to the trailer wheel, and the hitch records
            // those two bodies as anchor and ball.
            towbar = wheel.gameObject.AddComponent<HingeJoint2D>();
            towbar.connectedBody = towed.GetComponent<Rigidbody2D>();
            GameObject hitchObject = new GameObject("Hitch") { tag = "Hitch" };
            hitch = hitchObject.AddComponent<HitchScript>();
            hitch.HitchAnchorBody = wheel.GetComponent<Rigidbody2D>();
            hitch.HitchBallBody = towed.GetComponent<Rigidbody2D>();
            cat = Rides.Cat(new Vector3(0, -1));
        });
        EngineHost.Frame();
        Rides.Grab(cat, wheel.gameObject);

        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(3);
        EngineHost.SetKey(KeyCode.D, false);
        // Pressing D on the driven wheel sets -800 on all three axles, the trailer's included.
        Assert.All(new[] { wheel, back, towed }, w => Assert.Equal(-800, w.Axle.GetComponent<WheelJoint2D>().motor.motorSpeed));

        // Holding L for two frames unhooks the hitch: the towbar is disabled and the ball body is
        // cleared, while the cat still holds its handlebar.
        Rides.Key(KeyCode.L, 2);
        Assert.False(towbar.enabled);
        Assert.Null(hitch.HitchBallBody);
        Assert.NotNull(cat.ConnectedHandleBar);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_jump_blows_exhaust_rings_that_cool_grow_fade_and_go_back_to_the_pool()
    {
        // Emptied so that the count of 10 below is exact.
        ObjectPool.ExhaustCircles.Clear();
        BuildBike();
        Land(Vector2.up);
        Rides.Key(KeyCode.J, 3);
        ExhaustCircleScript[] rings = Object.FindObjectsOfType<ExhaustCircleScript>();
        // One jump makes 10 rings, and after 30 frames the first one has grown past scale 1.5.
        Assert.Equal(10, rings.Length);
        EngineHost.Frames(30);
        Assert.True(rings[0].transform.localScale.x > 1.5f);

        // After 300 more frames all 10 rings are inactive and back in the pool.
        EngineHost.Frames(300);

        Assert.Equal(10, ObjectPool.ExhaustCircles.Count);
        Assert.All(rings, r => Assert.False(r.gameObject.activeSelf));
    }

    [Fact]
    public void A_flat_tire_snaps_its_parts_back_when_one_strays()
    {
        GameObject tire = null, patch = null;
        EngineHost.Build(() =>
        {
            tire = new GameObject("FlatTire");
            tire.AddComponent<FlatTireScript>();
            // The patch starts at local (0.2, 0) with a Rim child under it. That starting spot is
            // what the tire restores.
            patch = Level.Child(tire, "Patch", new Vector3(0.2f, 0));
            Level.Child(patch, "Rim", new Vector3(0, 0.1f));
        });
        EngineHost.Frame();

        // The patch is moved to (1, 0) and rotated 40 degrees, and one frame puts it back at (0.2,
        // 0) with no rotation.
        patch.transform.localPosition = new Vector3(1, 0);
        patch.transform.Rotate(new Vector3(0, 0, 40));
        EngineHost.Frame();

        Assert.Equal(new Vector3(0.2f, 0), patch.transform.localPosition);
        Assert.Equal(0, patch.transform.eulerAngles.z, 3);
    }

    /// <summary>
    /// Builds a cart whose motor runs only while the cat is connected. setUp runs inside Build
    /// before the cat exists, and the grab on the "Handlebar" child comes after one frame.
    /// </summary>
    MineCartRiderScript Ride(System.Action<MineCartRiderScript> setUp = null)
    {
        Physics2D.gravity = Vector2.zero;
        MineCartRiderScript cart = null;
        EngineHost.Build(() =>
        {
            cart = Rides.Cart(Vector3.zero);
            cart.isMotorizedWhenCatConnectedOnly = true;
            setUp?.Invoke(cart);
            cat = Rides.Cat(new Vector3(0, 1));
        });
        EngineHost.Frame();
        Rides.Grab(cat, cart.gameObject, "Handlebar");
        return cart;
    }

    [Fact]
    public void Boarding_starts_the_cart_and_a_wheel_hit_busts_it_throws_the_cat_and_spills_the_fish()
    {
        MineCartFish load = null;
        Collider2D rock = null;
        MineCartRiderScript cart = Ride(c =>
        {
            load = Rides.FishLoad(c.gameObject);
            // The load is disabled so that every fish counted later comes from the bust.
            load.enabled = false;
            rock = Rides.Ground("Rock", new Vector3(1, -0.4f));
            rock.gameObject.AddComponent<MineCartBustScript>();
        });
        WheelJoint2D[] wheels = cart.GetComponents<WheelJoint2D>();
        Assert.All(wheels, w => Assert.True(w.useMotor && w.motor.motorSpeed == -1000));
        // Boarding pins the cat's tail end to the cart with its HingeJoint2D.
        Assert.Equal(GameManager.getDescendant(cat.gameObject, "Cat_tail_end").GetComponent<Rigidbody2D>(), cart.GetComponent<HingeJoint2D>().connectedBody);

        // The rock hits Cart_Wheel1 at (-5, 0). Within 20 frames the cat is thrown off, wheel 1 is
        // disabled, wheel 0 loses its motor, the cart spins, and 10 to 19 fish spill.
        EngineHost.Touch(rock, GameManager.getDescendant(cart.gameObject, "Cart_Wheel1").GetComponent<Collider2D>(), new Vector2(-5, 0));
        EngineHost.Frames(20);

        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(wheels[1].enabled || wheels[0].useMotor);
        Assert.True(cart.GetComponent<Rigidbody2D>().angularVelocity > 0);
        Assert.InRange(Object.FindObjectsOfType<FishScript>().Length, 10, 19);
        Assert.False(load.enabled);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_cart_set_to_start_static_waits_for_its_rider()
    {
        Physics2D.gravity = Vector2.zero;
        MineCartRiderScript cart = null;
        EngineHost.Build(() =>
        {
            cart = Rides.Cart(Vector3.zero);
            cart.startStaticUntilConnected = true;
            cat = Rides.Cat(new Vector3(0, 1));
        });
        // Ninety frames without a rider leave the cart static. After the grab, 70 frames make it
        // dynamic.
        EngineHost.Frames(90);
        Assert.Equal(RigidbodyType2D.Static, cart.GetComponent<Rigidbody2D>().bodyType);

        Rides.Grab(cat, cart.gameObject, "Handlebar");
        EngineHost.Frames(70);
        Assert.Equal(RigidbodyType2D.Dynamic, cart.GetComponent<Rigidbody2D>().bodyType);
    }

    [Fact]
    public void A_controllable_cart_follows_its_riders_keys_and_stops_when_the_rider_lets_go()
    {
        MineCartRiderScript cart = Ride(c => c.MotorIsControllable = true);
        WheelJoint2D wheel = cart.GetComponent<WheelJoint2D>();

        // A gives +1000 and D gives -1000. Releasing both turns the motor off.
        EngineHost.SetKey(KeyCode.A, true);
        EngineHost.Frames(3);
        Assert.True(wheel.useMotor && wheel.motor.motorSpeed == 1000);
        EngineHost.SetKey(KeyCode.A, false);
        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(3);
        Assert.True(wheel.useMotor && wheel.motor.motorSpeed == -1000);
        EngineHost.SetKey(KeyCode.D, false);
        EngineHost.Frames(3);
        Assert.False(wheel.useMotor);

        // After letting go with L, D no longer drives the motor, the tail hinge is removed, and
        // the cat's arm collider is back on.
        Rides.Key(KeyCode.L, 2);
        EngineHost.SetKey(KeyCode.D, true);
        EngineHost.Frames(3);
        Assert.Null(cat.ConnectedHandleBar);
        Assert.False(wheel.useMotor);
        Assert.Null(cart.GetComponent<HingeJoint2D>());
        Assert.True(GameManager.getDescendant(cat.gameObject, "Cat_arm").GetComponent<BoxCollider2D>().enabled);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void The_tail_pin_lets_go_two_seconds_after_boarding_even_if_a_tap_threw_the_cat(bool thrown)
    {
        MineCartRiderScript cart = Ride();
        // The arm collider is off while the cat rides.
        Assert.False(GameManager.getDescendant(cat.gameObject, "Cat_arm").GetComponent<BoxCollider2D>().enabled);
        // DidTap decides whether the cat counts as thrown. When it does, the cat is destroyed
        // within the 130 frames.
        Object.FindObjectOfType<FlingyCatsController>().DidTap = thrown;

        EngineHost.Frames(130);

        // In both cases the tail pin is gone after 130 frames. A rider that was not thrown has its
        // arm collider back and still holds the handlebar.
        Assert.Null(cart.GetComponent<HingeJoint2D>());
        Assert.Empty(EngineHost.Errors);
        Assert.Equal(thrown, cat == null);
        if (!thrown)
        {
            Assert.True(GameManager.getDescendant(cat.gameObject, "Cat_arm").GetComponent<BoxCollider2D>().enabled);
            Assert.NotNull(cat.ConnectedHandleBar);
        }
    }

    [Fact]
    public void A_fish_cart_animates_drops_a_fish_per_frame_at_its_odds_and_dumps_its_load_when_tipped()
    {
        Physics2D.gravity = Vector2.zero;
        MineCartFish load = null;
        EngineHost.Build(() => load = Rides.FishLoad(Rides.Cart(Vector3.zero).gameObject));
        // A probability of 1 makes the outcome fixed: after 8 frames the sprite reads Fish2 and
        // exactly one fish exists.
        load.ejectFishProbability = 1;
        Sprite empty = Level.Sprite("Empty");
        load.GetComponent<SpriteRenderer>().sprite = empty;
        EngineHost.Frames(8);
        Assert.Equal("Fish2", load.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Single(Object.FindObjectsOfType<FishScript>());

        // Turning the load upside down dumps it: 11 to 20 fish in all, counting the one already
        // out. The sprite goes back to empty and the load is disabled.
        load.transform.Rotate(new Vector3(0, 0, 180));
        EngineHost.Frame();

        Assert.InRange(Object.FindObjectsOfType<FishScript>().Length, 11, 20);
        Assert.Equal(empty, load.GetComponent<SpriteRenderer>().sprite);
        Assert.False(load.enabled);
    }

    [Fact]
    public void Fish_gone_back_to_the_pool_come_out_again_without_using_up_the_fish_cap()
    {
        Physics2D.gravity = Vector2.zero;
        MineCartFish load = null;
        EngineHost.Build(() => load = Rides.FishLoad(Rides.Cart(Vector3.zero).gameObject));
        load.ejectFishProbability = 1;
        load.animationSpeed = 0;
        // MaxFish frames each return their one fish to the pool. Tipping afterwards still spills
        // 10 to 20, so reused fish do not use up the cap.
        for (int i = 0; i < ObjectPool.MaxFish; i++)
        {
            EngineHost.Frame();
            Object.FindObjectsOfType<FishScript>().Single().DeactivateFish();
        }

        load.transform.Rotate(new Vector3(0, 0, 180));
        EngineHost.Frame();
        Assert.InRange(Object.FindObjectsOfType<FishScript>().Length, 10, 20);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void An_empty_cart_is_removed_on_the_death_ground_but_not_with_a_rider(bool rider, bool removed)
    {
        // The rider case goes through Ride; the empty case builds the cart alone. Only the empty
        // cart is removed on the death ground.
        MineCartRiderScript cart = rider ? Ride(c => c.DestroyOnDeathGroundCollision = true) : null;
        if (!rider)
        {
            EngineHost.Build(() => cart = Rides.Cart(Vector3.zero));
            cart.DestroyOnDeathGroundCollision = true;
        }
        Collider2D deathGround = null;
        EngineHost.Build(() => deathGround = Rides.Ground("DeathGround", Vector3.down, (int)GameManager.GameObjectLayers.DeathGroundLayer));

        EngineHost.Touch(cart.GetComponent<Collider2D>(), deathGround, Vector2.one);
        EngineHost.Frame();

        Assert.Equal(removed, cart == null);
    }

    [Fact]
    public void A_scaffold_sets_the_cart_motors_once_as_the_cart_passes_and_then_switches_off()
    {
        MineCartRiderScript cart = null;
        ScaffoldWithCatScript scaffold = null;
        EngineHost.Build(() =>
        {
            cart = Rides.Cart(Vector3.zero);
            scaffold = new GameObject("ScaffoldWithCat").AddComponent<ScaffoldWithCatScript>();
            scaffold.transform.position = new Vector3(2, 0);
            scaffold.MineCartSpeed = -300;
        });
        // The cart at x = 0 has not reached the scaffold at x = 2, so its motors stay off.
        EngineHost.Frame();
        Assert.False(cart.GetComponent<WheelJoint2D>().useMotor);

        // Once the cart is past the scaffold, its motors run at MineCartSpeed, -300.
        cart.transform.position = new Vector3(3, 0);
        EngineHost.Frame();
        WheelJoint2D wheel = cart.GetComponent<WheelJoint2D>();
        Assert.True(wheel.useMotor && wheel.motor.motorSpeed == -300);
        // The motors are switched off by hand. A later pass at x = 8 leaves them off and finds the
        // scaffold disabled, so it acts only once.
        cart.setWheelMotors(false, 0);
        cart.transform.position = new Vector3(8, 0);
        EngineHost.Frame();

        Assert.False(wheel.useMotor);
        Assert.False(scaffold.enabled);
    }

    [Theory]
    [InlineData(2.2f, new[] { 0f, 1, 2, 8, 9 })]
    [InlineData(7.2f, new[] { 0f, 1, 2, 3, 4, 5, 6, 7 })]
    public void The_rails_blow_up_at_the_bend_time_and_lose_their_points_from_the_bend_on(float bendX, float[] kept)
    {
        BendRails rails = null;
        EngineHost.Build(() =>
        {
            GameObject rail = new GameObject("Rails");
            UnityEngine.U2D.SpriteShapeController shape = rail.AddComponent<UnityEngine.U2D.SpriteShapeController>();
            for (int i = 0; i < 10; i++)
            {
                shape.spline.InsertPointAt(i, new Vector3(i, 0));
            }
            rails = rail.AddComponent<BendRails>();
            rails.translation = Vector3.zero;
            rails.bendLocation = new Vector3(bendX, 0);
            rails.ExplosionPrefab = EngineHost.Prefab("Explosion", e =>
            {
                e.AddComponent<AudioSource>();
                e.AddComponent<ExplosionBehavior>().Explosions = new System.Collections.Generic.List<AudioClip> { Level.Sound("Boom") };
            });
            rails.FirePrefab = EngineHost.Prefab("Fire", f => f.AddComponent<ParticleSystem>());
        });
        UnityEngine.U2D.Spline spline = rails.GetComponent<UnityEngine.U2D.SpriteShapeController>().spline;
        // There is no explosion after 20 frames. After 40 there is one at (bendX, -2), fire
        // exists, and the spline has lost its points.
        EngineHost.Frames(20);
        Assert.Null(Object.FindObjectOfType<ExplosionBehavior>());

        EngineHost.Frames(20);

        Assert.Equal(new Vector3(bendX, -2), Object.FindObjectOfType<ExplosionBehavior>().transform.position);
        Assert.NotNull(GameObject.Find("Fire(Clone)"));
        Assert.Equal(kept, Enumerable.Range(0, spline.GetPointCount()).Select(i => spline.GetPosition(i).x));
        Assert.Empty(EngineHost.Errors);
    }
}
