/*
 * Drives the level's collectible, breakable and goal objects through scripted contacts and frame
 * steps, then checks counters, sounds, spawned objects and level state. Most tests start from
 * PlayLevel, often with gravity off through StillLevel so nothing drifts between touches. They
 * then build extra bodies with Built and Body, touch them with EngineHost.Touch at a chosen
 * relative velocity, and step frames. The GameManager counters are static fields read after each
 * step. Frame counts stand for time: the goal helpers take 60 frames as one second, and each wait
 * is chosen to fall just before or just after a timed change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Collect;

/// <summary>J23 coins, J24 crates, J25 bottles, J26 hazards, J27 the goal.</summary>
public class CollectTests : GameTest
{
    /// <summary>The example's level, held still: nothing here needs to fall.</summary>
    static void StillLevel()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
    }

    /// <summary>
    /// Gives the world point at screen x on the top edge with z dropped to zero, so distances to it
    /// compare in the 2D plane. The coin tests aim at x = 300.
    /// </summary>
    static Vector3 ScreenTop(float x)
    {
        Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(x, Screen.height));
        return new Vector3(point.x, point.y);
    }

    static Rigidbody2D Rb(Component c) { return c.GetComponent<Rigidbody2D>(); }

    /// <summary>
    /// Lists the clips EngineHost recorded on the component's AudioSource. Tests call Single() on
    /// it to demand exactly one sound.
    /// </summary>
    static List<AudioClip> Played(Component c) { return EngineHost.Played(c.GetComponent<AudioSource>()); }

    /// <summary>
    /// The main camera's local position. A shake shows up as a change between two reads.
    /// </summary>
    static Vector3 CameraAt { get { return Camera.main.transform.localPosition; } }

    [Fact]
    public void A_coin_touched_by_the_player_sounds_counts_once_and_flies_to_the_score_panel()
    {
        StillLevel();
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Collider2D paw = Part(Cat(new Vector3(4, 2)), "Cat_hand_left");
        // The distance before the touch, so the later check proves the coin moved at least one
        // unit toward the panel.
        float before = Vector3.Distance(coin.transform.position, ScreenTop(300));

        // Touching twice checks that the count and the sound happen only once per coin.
        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.Equal(1, GameManager.numCoins);
        Assert.Equal("Coin", Played(coin).Single().name);
        Assert.True(Vector3.Distance(coin.transform.position, ScreenTop(300)) < before - 1);
        EngineHost.Frames(40);
        // After 40 more frames the coin has reached the panel and been destroyed. Unity's
        // overloaded == makes a destroyed object compare equal to null.
        Assert.True(coin == null);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_coin_touched_by_something_else_stays()
    {
        PlayLevel();
        CoinScript coin = Object.FindObjectOfType<CoinScript>();

        // A plain rock body rather than a player part, so nothing is collected and the coin's
        // collider stays enabled.
        EngineHost.Touch(Built(() => Body("Rock", new Vector3(4, 3))), coin.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.Equal(0, GameManager.numCoins);
        Assert.Empty(Played(coin));
        Assert.True(coin.GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void The_hundredth_coin_resets_the_count_and_sends_nine_extra_balls_to_the_lives_one_by_one()
    {
        StillLevel();
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Vector3 start = coin.transform.position;
        // With 99 coins the next one is the hundredth: the count wraps to 0 and nine extra balls
        // are sent off.
        GameManager.numCoins = 99;
        int lives = GameManager.numBalls;

        EngineHost.Touch(Part(Cat(new Vector3(4, 2)), "Cat_hand_left"), coin.GetComponent<Collider2D>());
        // After 20 frames the first ball is out, showing the coin's ball sprite, and no life has
        // been added yet.
        EngineHost.Frames(20);
        GameObject first = GameObject.Find("ExtraBall");
        Assert.Equal(0, GameManager.numCoins);
        Assert.Equal(coin.ballSprite, first.GetComponent<SpriteRenderer>().sprite);
        Vector2 toLives = ((Vector2)(ScreenTop(300) - start)).normalized; // the top panel's right edge
        // The direction from the coin's start to the panel and the direction to the ball agree
        // within 0.01, so the ball flies straight toward the panel.
        Assert.True(Vector2.Distance(toLives, ((Vector2)(first.transform.position - start)).normalized) < 0.01f);
        Assert.Equal(lives, GameManager.numBalls);

        // Lives rise by one by frame 80 and by all nine by frame 200. After that no ExtraBall
        // object is left and the coin is gone.
        EngineHost.Frames(60);
        Assert.Equal(lives + 1, GameManager.numBalls);
        EngineHost.Frames(120);
        Assert.Equal(lives + 9, GameManager.numBalls);
        Assert.Null(GameObject.Find("ExtraBall"));
        Assert.True(coin == null);
    }

    [Fact]
    public void A_coin_trail_drops_a_coin_where_its_mover_starts_and_then_every_spacing()
    {
        GameObject coin = EngineHost.Prefab("TrailCoin");
        CreateCoinTrail mover = Built(() => new GameObject("Mover").AddComponent<CreateCoinTrail>());
        mover.CoinPrefab = coin;

        // Positions 0, 3, 6, 11, 12 give coins at 0, 6 and 12. There is no coin at 11, which is 5
        // past the last coin, but there is one at 12, only 1 past the previous frame. So the
        // spacing lies above 5 and at most 6, and it is measured from the last coin dropped.
        foreach (float x in new[] { 0f, 3f, 6f, 11f, 12f })
        {
            mover.transform.position = new Vector3(x, 0);
            EngineHost.Frame();
        }

        // The trail's coins are children of one 'Coin Trail' object, read here in child order.
        Transform trail = GameObject.Find("Coin Trail").transform;
        Assert.Equal(new[] { 0f, 6f, 12f }, Enumerable.Range(0, trail.childCount).Select(i => trail.GetChild(i).position.x));
    }

    [Fact]
    public void The_coin_sequencer_starts_the_coin_animations_one_by_one_then_turns_off()
    {
        CoinAnimationSequencer sequencer = Built(() =>
        {
            GameObject coins = new GameObject("Coins");
            for (int i = 0; i < 4; i++)
            {
                GameObject coin = Level.Child(coins, "Coin" + i);
                // The first three coins are on layer 6 and the fourth on layer 0. Only the first
                // three are counted below.
                coin.layer = i < 3 ? 6 : 0;
                coin.AddComponent<Animator>();
            }
            return coins.AddComponent<CoinAnimationSequencer>();
        });
        Animator[] animators = sequencer.GetComponentsInChildren<Animator>();

        List<int> running = new List<int>();
        // Records how many of the three layer-6 animators are running after each of eight frames.
        for (int frame = 0; frame < 8; frame++)
        {
            EngineHost.Frame();
            running.Add(animators.Take(3).Count(a => a.enabled));
        }

        // The expected 0,1,1,2,2,3,3,3 means one more animator every second frame, starting on the
        // second frame. After the third, the sequencer turns itself off, and the layer-0 coin's
        // animator is enabled by then as well.
        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3, 3 }, running);
        Assert.True(animators[3].enabled);
        Assert.False(sequencer.enabled);
    }

    [Fact]
    public void A_hard_hit_by_the_player_breaks_a_crate_into_boards_counts_it_and_releases_its_balls()
    {
        StillLevel();
        // The crate is built with the level controller's rubber ball prefab, whose clone is later
        // found moving.
        CrateScript crate = Built(() => Crate(new Vector3(3, 4), Object.FindObjectOfType<FlingyCatsController>().RubberBallPrefab));
        crate.SpawnLooseBall = true;
        Collider2D ball = Built(() => Body("Ball", new Vector3(2, 4), 1, "Player"));
        EngineHost.Frame();
        int lives = GameManager.numBalls;

        // A Player ball of mass 1 at 25 units per second, well past the 19 that leaves a crate
        // whole in the theory below.
        EngineHost.Touch(ball, crate.GetComponent<Collider2D>(), new Vector2(25, 0));
        EngineHost.Frame();

        BrokenBoardScript[] boards = Object.FindObjectsOfType<BrokenBoardScript>();
        // Two to four boards are thrown with a velocity. The crate loses its body, collider and
        // sprite, the Hook loses its hinge joint, and exactly one sound plays.
        Assert.InRange(boards.Length, 2, 4);
        Assert.All(boards, b => Assert.NotEqual(Vector2.zero, Rb(b).velocity));
        Assert.Equal(1, GameManager.cratesBusted);
        Assert.True(Rb(crate) == null && crate.GetComponent<Collider2D>() == null && crate.GetComponent<SpriteRenderer>() == null);
        Assert.Null(GameObject.Find("Hook").GetComponent<HingeJoint2D>());
        Assert.Single(Played(crate));
        Assert.NotEqual(Vector2.zero, Rb(GameObject.Find("RubberBall(Clone)").transform).velocity);
        // Two ExtraBallScript objects are sent, and they add two lives within the next 70 frames.
        Assert.Equal(2, Object.FindObjectsOfType<ExtraBallScript>().Length);

        EngineHost.Frames(70);
        Assert.Equal(lives + 2, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Mathf.Max below lifts the 0.1 and 0 rows to mass 1. So the rows are 2 × 11 = 22, which
    /// breaks; a SawBlade at 1 × 1 = 1, which breaks by its tag; 1 × 19 = 19, which holds; and a
    /// hitter with no body at speed 50, which holds. No breaking hitter is tagged Player, so the
    /// busted count stays 0 in every row.
    /// </summary>
    [Theory]
    [InlineData("Untagged", 2f, 11f, true)]
    [InlineData("SawBlade", 0.1f, 1f, true)]
    [InlineData("Player", 1f, 19f, false)]
    [InlineData("Player", 0f, 50f, false)]
    public void A_crate_breaks_past_mass_times_speed_or_to_a_saw_and_counts_only_for_the_player(string tag, float mass, float speed, bool breaks)
    {
        PlayLevel();
        CrateScript crate = Built(() => Crate(new Vector3(3, 4), null));
        Collider2D hitter = Built(() => Body("Hitter", new Vector3(2, 4), Mathf.Max(mass, 1), tag));
        if (mass == 0)
        {
            // This row checks that a hitter with no Rigidbody2D leaves the crate whole even at
            // speed 50.
            Object.DestroyImmediate(Rb(hitter));
        }
        EngineHost.Frame();

        EngineHost.Touch(hitter, crate.GetComponent<Collider2D>(), new Vector2(speed, 0));
        EngineHost.Frame();

        // A broken crate has lost its Rigidbody2D and left boards behind.
        Assert.Equal(breaks, Rb(crate) == null);
        Assert.Equal(breaks, Object.FindObjectsOfType<BrokenBoardScript>().Length > 0);
        Assert.Equal(0, GameManager.cratesBusted);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_broken_piece_hit_past_its_health_fades_out_and_goes_back_to_its_pool_for_the_next_break(bool glass)
    {
        // The pools are static, so they are cleared first. That way take hands out a fresh piece
        // here, and this same piece once it is returned.
        ObjectPool.BrokenBoards.Clear();
        ObjectPool.BrokenGlass.Clear();
        Physics2D.gravity = Vector2.zero;
        GameObject prefab = glass ? Piece<BrokenGlassScript>("Shard") : Piece<BrokenBoardScript>("Board");
        System.Func<Vector3, GameObject> take = at => glass ? ObjectPool.GetNewBrokenGlass(prefab, at, Quaternion.identity) : ObjectPool.GetNewBrokenBoard(prefab, at, Quaternion.identity);
        GameObject piece = take(new Vector3(1, 1));
        // A cart of mass 4 that hits the piece at 25 units per second, past the piece's health.
        Collider2D cart = Built(() => Body("MineCart", new Vector3(0, 1), 4));
        EngineHost.Frame();

        EngineHost.Touch(cart, piece.GetComponent<Collider2D>(), new Vector2(25, 0));
        // At 50 frames the piece is partway through its fade: it has moved to layer 17 and its
        // alpha is near half.
        EngineHost.Frames(50);
        Assert.Equal(17, piece.layer);
        Assert.InRange(piece.GetComponent<SpriteRenderer>().color.a, 0.4f, 0.6f);
        // By 110 frames it is inactive, back in its pool.
        EngineHost.Frames(60);
        Assert.False(piece.activeSelf);

        // The next take returns the same object, reset to the new position, full alpha and layer
        // 9.
        Assert.Same(piece, take(new Vector3(5, 5)));
        Assert.Equal((true, new Vector3(5, 5), 1f, 9), (piece.activeSelf, piece.transform.position, piece.GetComponent<SpriteRenderer>().color.a, piece.layer));
    }

    /// <summary>
    /// A Player ball at 25 shatters the bottle: it plays Smash, counts one bottle, leaves at least
    /// two shards, removes the collider and body, and moves the camera. At 15 it only plays Clink
    /// and none of these happen. In both rows the bottle's event reports the hit exactly once.
    /// </summary>
    [Theory]
    [InlineData(25f, "Smash", 1)]
    [InlineData(15f, "Clink", 0)]
    public void A_hard_hit_by_the_player_shatters_a_bottle_and_shakes_the_camera_and_a_soft_one_clinks(float speed, string sound, int busted)
    {
        StillLevel();
        GlassBottleScript bottle = Built(() => Bottle(new Vector3(3, 4)));
        Collider2D ball = Built(() => Body("Ball", new Vector3(2, 4), 1, "Player"));
        EngineHost.Frame();
        List<Collision2D> hits = new List<Collision2D>();
        // Collects each Collision2D the bottle raises, so the test can check that the ball was
        // reported as the collider.
        bottle.GlassBottleCollisionEvent.AddListener(hits.Add);
        Vector3 camera = CameraAt;

        EngineHost.Touch(ball, bottle.GetComponent<Collider2D>(), new Vector2(speed, 0));
        EngineHost.Frames(5);

        Assert.Same(ball, hits.Single().collider);
        Assert.Equal(sound, Played(bottle).Single().name);
        Assert.Equal(busted, GameManager.bottlesBusted);
        Assert.Equal(busted == 1, Object.FindObjectsOfType<BrokenGlassScript>().Length >= 2);
        Assert.Equal(busted == 1, bottle.GetComponent<Collider2D>() == null && Rb(bottle) == null);
        Assert.Equal(busted == 1, camera != CameraAt);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_barrel_clangs_at_a_soft_hit_and_past_its_force_explodes_pushing_bodies_by_distance_and_killing_a_near_cat()
    {
        StillLevel();
        // Around the barrel at x = 30: Rock 1 unit left, Ignored 1 right, Near 2 right, Far 4.5
        // right, and the cat 1 above.
        MetalBarrelCollision barrel = Built(() => Barrel(new Vector3(30, 5)));
        Collider2D rock = Built(() => Body("Rock", new Vector3(29, 5)));
        Collider2D near = Built(() => Body("Near", new Vector3(32, 5)));
        Collider2D far = Built(() => Body("Far", new Vector3(34.5f, 5)));
        Collider2D ignored = Built(() => Body("Ignored", new Vector3(31, 5), 1, "Ignored"));
        GameObject cat = Cat(new Vector3(30, 6));
        EngineHost.Frame();
        Vector3 camera = CameraAt;
        // Speed 8 only clangs and speed 12 below explodes, so the force threshold lies between
        // them.
        EngineHost.Touch(rock, barrel.GetComponent<Collider2D>(), new Vector2(8, 0));
        EngineHost.Frame();
        Assert.Equal("Clang", Played(barrel).Single().name);
        Assert.Null(GameObject.Find("Explosion(Clone)"));

        EngineHost.Touch(rock, barrel.GetComponent<Collider2D>(), new Vector2(12, 0));
        // Three frames let the explosion spawn, push the bodies and play its sound.
        EngineHost.Frames(3);

        GameObject explosion = GameObject.Find("Explosion(Clone)");
        Assert.True(barrel == null);
        Assert.Equal(new Vector3(30, 5), explosion.transform.position);
        Assert.Equal("Boom", Played(explosion.transform).Single().name);
        Assert.True(cat.GetComponent<CatControllerScript>().isDead);
        // The push falls off with distance: Near at 2 units moves faster than Far at 4.5, which
        // still moves. The Ignored-tagged body stays still even at 1 unit.
        Assert.True(Rb(near).velocity.x > Rb(far).velocity.x && Rb(far).velocity.x > 0);
        Assert.Equal(Vector2.zero, Rb(ignored).velocity);
        Assert.NotEqual(camera, CameraAt);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Splatters_fly_out_of_an_explosion_and_stick_to_the_body_they_hit_or_freeze_on_the_ground()
    {
        StillLevel();
        // An explosion placed by hand. Two frames later it has thrown three splatters.
        Object.Instantiate(Explosion(), new Vector3(30, 5), Quaternion.identity);
        Collider2D board = Built(() => Body("Board", new Vector3(31, 5)));
        Collider2D ground = Built(() => new GameObject("Ground").AddComponent<BoxCollider2D>());
        EngineHost.Frames(2);

        Collider2D[] splatters = Object.FindObjectsOfType<SplatterCollision>().Select(s => s.GetComponent<Collider2D>()).ToArray();
        Assert.Equal(3, splatters.Length);
        Assert.All(splatters, s => Assert.NotEqual(Vector2.zero, Rb(s).velocity));
        // The first splatter hits the board and then the ground. The second hits only the ground.
        EngineHost.Touch(splatters[0], board);
        EngineHost.Touch(splatters[0], ground);
        EngineHost.Touch(splatters[1], ground);

        // The first stays dynamic, joined to the board, so the later ground touch doesn't freeze
        // it. The second turns static and has no joint.
        Assert.Same(Rb(board), splatters[0].GetComponent<FixedJoint2D>().connectedBody);
        Assert.Equal(new[] { RigidbodyType2D.Dynamic, RigidbodyType2D.Static }, splatters.Take(2).Select(s => Rb(s).bodyType));
        Assert.Null(splatters[1].GetComponent<FixedJoint2D>());
    }

    [Fact]
    public void A_radioactive_ball_bursts_once_on_a_hit_then_swells_fades_and_goes()
    {
        StillLevel();
        RadioactiveBallScript ball = Built(() =>
        {
            GameObject body = Body("RadioactiveBall", new Vector3(30, 5)).gameObject;
            body.AddComponent<SpriteRenderer>().sprite = Level.Sprite("RadioactiveBall");
            return body.AddComponent<RadioactiveBallScript>();
        });
        ball.ExplosionPrefab = Explosion();
        Collider2D wall = Built(() => Body("Wall", new Vector3(31, 5), 1, "Untagged", RigidbodyType2D.Static));
        EngineHost.Frame();

        // Two hits, yet only one explosion follows.
        EngineHost.Touch(ball.GetComponent<Collider2D>(), wall, new Vector2(3, 0));
        EngineHost.Touch(ball.GetComponent<Collider2D>(), wall, new Vector2(3, 0));
        EngineHost.Frames(5);

        Assert.Single(Object.FindObjectsOfType<ExplosionBehavior>());
        // Five frames in, the ball has grown to 2 to 10 times its size and begun to fade. By frame
        // 15 it is gone.
        Assert.InRange(ball.transform.localScale.x, 2, 10);
        Assert.True(ball.GetComponent<SpriteRenderer>().color.a < 1);
        EngineHost.Frames(10);
        Assert.True(ball == null);
    }

    [Fact]
    public void A_flipped_waste_drum_spills_its_count_of_waste_that_spreads_and_fades()
    {
        // Upright with world gravity at zero, the drum spills nothing for 30 frames.
        GameObject drum = Built(() => WasteDrum(3));
        Physics2D.gravity = Vector2.zero;
        EngineHost.Frames(30);
        Assert.Empty(Object.FindObjectsOfType<ToxicSpillage>());

        // World gravity is zero, so this doesn't move the drum; only the negative scale sets off
        // the spill. Three spills land within 0.75 units, and the spill script turns off.
        Rb(drum.transform).gravityScale = -1;
        EngineHost.Frames(30);
        ToxicSpillage[] spilled = Object.FindObjectsOfType<ToxicSpillage>();
        Assert.Equal(3, spilled.Length);
        Assert.False(drum.GetComponent<SpillWaste>().enabled);
        Assert.All(spilled, s => Assert.InRange(Vector3.Distance(s.transform.position, drum.transform.position), 0, 0.75f));

        // After 60 more frames every spill has stopped, grown to scale 1 or more, and faded to
        // alpha 0.4 to 0.7.
        EngineHost.Frames(60);
        Assert.All(spilled, s => Assert.True(!s.enabled && s.transform.localScale.x >= 1));
        Assert.All(spilled, s => Assert.InRange(s.GetComponent<SpriteRenderer>().color.a, 0.4f, 0.7f));
    }

    [Theory]
    [InlineData("Water", true)]
    [InlineData("Untagged", false)]
    public void Fire_fizzles_out_only_in_water(string tag, bool fizzles)
    {
        // In water, after 60 frames the fire is unparented, its emission rate is 0 and one sound
        // has played. 40 frames later it is destroyed. An untagged contact changes none of these.
        FireController fire = Built(Fire);
        Collider2D pond = Built(() => new GameObject("Pond") { tag = tag }.AddComponent<BoxCollider2D>());
        EngineHost.Frame();
        // The starting emission rate, which a fire outside water must keep.
        float rate = fire.GetComponent<ParticleSystem>().emission.rateOverTime.constant;

        EngineHost.Touch(fire.GetComponent<Collider2D>(), pond);
        EngineHost.Frames(60);
        Assert.Equal(fizzles, fire.transform.parent == null);
        Assert.Equal(fizzles ? 0 : rate, fire.GetComponent<ParticleSystem>().emission.rateOverTime.constant);
        Assert.Equal(fizzles ? 1 : 0, Played(fire).Count);
        EngineHost.Frames(40);
        Assert.Equal(fizzles, fire == null);
    }

    /// <summary>
    /// Only a dynamic, untagged body on a layer outside the ignore list is removed. The WaterBubble
    /// tag, layer 9 or a kinematic body each keep the thing.
    /// </summary>
    [Theory]
    [InlineData("Untagged", 0, RigidbodyType2D.Dynamic, true)]
    [InlineData("WaterBubble", 0, RigidbodyType2D.Dynamic, false)]
    [InlineData("Untagged", 9, RigidbodyType2D.Dynamic, false)]
    [InlineData("Untagged", 0, RigidbodyType2D.Kinematic, false)]
    public void A_destroy_trigger_removes_dynamic_bodies_but_bubbles_and_ignored_layers(string tag, int layer, RigidbodyType2D type, bool removed)
    {
        Collider2D area = Built(() => new GameObject("DestroyTrigger").AddComponent<BoxCollider2D>());
        area.isTrigger = true;
        // Layer 9 goes on the trigger's ignore list for the third row.
        area.gameObject.AddComponent<DestroyTrigger>().ignoreLayers.Add(9);
        Collider2D thing = Built(() => Body("Thing", Vector3.zero, 1, tag, type));
        thing.gameObject.layer = layer;

        EngineHost.Touch(thing, area);
        EngineHost.Frame();

        Assert.Equal(removed, thing == null);
    }

    [Theory]
    [InlineData(GameManager.LevelState.Playing, true)]
    [InlineData(GameManager.LevelState.PreSuccess, false)]
    public void An_out_of_area_trigger_turns_off_win_triggers_and_removes_carts_before_a_win_and_fish_always(GameManager.LevelState state, bool removed)
    {
        Collider2D area = Built(() => new GameObject("OutOfArea").AddComponent<BoxCollider2D>());
        area.isTrigger = true;
        DisableOrDestroyTrigger trigger = area.gameObject.AddComponent<DisableOrDestroyTrigger>();
        // All three switches are on, so one trigger shows each behaviour.
        trigger.DisableWinTrigger = trigger.DestroyMineCartsUponEnter = trigger.DestroyFishUponEnter = true;
        Collider2D goal = Built(() => Level.Goal(new Vector3(5, 0)).transform.parent.gameObject.AddComponent<BoxCollider2D>());
        Collider2D cart = Built(() => Body("MineCart", Vector3.zero));
        cart.gameObject.AddComponent<MineCartRiderScript>();
        Collider2D fish = Built(() => Body("Fish", Vector3.zero));
        fish.gameObject.AddComponent<SpriteRenderer>();
        fish.gameObject.AddComponent<FishScript>();
        EngineHost.Frame();
        // In Playing, the goal's WinTrigger is deactivated and the cart removed. In PreSuccess
        // both stay. The fish is removed in either state.
        GameManager.levelState = state;

        foreach (Collider2D thing in new[] { goal, cart, fish })
        {
            EngineHost.Touch(thing, area);
        }
        EngineHost.Frame();

        Assert.Equal(removed, !GameManager.getDescendant(goal.gameObject, "WinTrigger").activeSelf);
        Assert.Equal(removed, cart == null);
        Assert.True(fish == null);
    }

    /// <summary>A goal in the example's level and a cat beside it, a second into the level.</summary>
    static (WinTriggerScript, GameObject) GoalAndCat(bool onCart = false)
    {
        StillLevel();
        // The goal stands at (20, 2) with the cat one unit above it. With onCart the goal is built
        // on a mine cart.
        Vector3 at = new Vector3(20, 2);
        WinTriggerScript win = Built(() => onCart ? GoalOnCart(at) : Level.Goal(at));
        GameObject cat = Cat(at + Vector3.up);
        EngineHost.Frames(60);
        return (win, cat);
    }

    static void EnterWithBall(WinTriggerScript win)
    {
        // A Player-tagged ball made at the trigger's own position and touched into it.
        EngineHost.Touch(Built(() => Body("Ball", win.transform.position, 1, "Player")), win.GetComponent<Collider2D>());
    }

    /// <summary>The ball enters the win trigger, the cat takes the goal's bar, and stays in the trigger.</summary>
    static void WinWith(WinTriggerScript win, GameObject cat)
    {
        EnterWithBall(win);
        EngineHost.Frame();
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        // The cat's left hand meets the Handlebar with a downward relative velocity of 2 while its
        // body stays in the win trigger.
        EngineHost.Touch(Part(cat, "Cat_hand_left"), Part(win.transform.parent.gameObject, "Handlebar"), new Vector2(0, -2));
        EngineHost.Touch(Part(cat, "Cat_body"), win.GetComponent<Collider2D>(), default(Vector2), EngineHost.Contact.Stay);
        EngineHost.Frame();
    }

    [Fact]
    public void The_player_cat_holding_the_goal_bar_in_the_win_trigger_wins_the_level()
    {
        (WinTriggerScript win, GameObject cat) = GoalAndCat();

        WinWith(win, cat);

        // The state reaches Success, and the bar's script records this cat as the one holding it.
        Assert.Equal(GameManager.LevelState.Success, GameManager.levelState);
        Assert.Same(cat.GetComponent<CatControllerScript>(), GameManager.getDescendant(win.transform.parent.gameObject, "Handlebar").GetComponent<HandleBarCollision>().catControllerScript);
    }

    [Fact]
    public void Without_the_cat_on_the_goal_bar_the_level_goes_back_to_its_old_state_after_0_4_s()
    {
        (WinTriggerScript win, GameObject cat) = GoalAndCat();
        Collider2D bar = Part(win.transform.parent.gameObject, "Handlebar");

        // The cat's body alone in the trigger leaves the level Playing. The ball entering is what
        // starts PreSuccess.
        EngineHost.Touch(Part(cat, "Cat_body"), win.GetComponent<Collider2D>());
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        EnterWithBall(win);
        EngineHost.Touch(Part(cat, "Cat_body"), win.GetComponent<Collider2D>(), default(Vector2), EngineHost.Contact.Stay);
        // At 60 frames a second, 20 frames is about 0.33 s and 30 frames is 0.5 s. These bracket
        // the 0.4 s after which PreSuccess falls back to Playing, with the bar left disabled.
        EngineHost.Frames(20);
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        EngineHost.Frames(10);

        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        Assert.False(bar.enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void After_a_win_on_a_mine_cart_the_warp_draws_cart_and_cat_into_the_black_hole_and_loads_the_transition_scene(bool stars)
    {
        (WinTriggerScript win, GameObject cat) = GoalAndCat(onCart: true);
        // The cart is two levels above the win trigger.
        Transform cart = win.transform.parent.parent;
        if (!stars)
        {
            // This row clears the prefab's white pixel sprite to check that the warp runs without
            // its stars.
            win.warpControllerPrefab.GetComponent<WarpScript>().WhitePixelSprite = null;
        }

        WinWith(win, cat);
        // 260 frames is about 4.3 s into the warp. By then cat and cart share the warpParent, the
        // cart has shrunk to between 1% and 99%, and a blackHole exists. One second later the
        // TransitionScene is active and the state is back to Playing.
        EngineHost.Frames(60 * 4 + 20);

        Assert.Equal("warpParent", cat.transform.parent.name);
        Assert.Same(cat.transform.parent, cart.parent);
        Assert.InRange(cart.lossyScale.x, 0.01f, 0.99f);
        Assert.NotNull(GameObject.Find("blackHole"));
        EngineHost.Frames(60);
        Assert.Equal("TransitionScene", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        Assert.Empty(EngineHost.Errors);
    }
}
