using Func = System.Func<UnityEngine.Vector3, UnityEngine.GameObject>;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J23 coins, J24 crates, J25 bottles, J26 hazards, J27 the goal.</summary>
public class CollectTests : GameTest
{
    static Collider2D Paw()
    {
        GameObject cat = Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, new Vector3(4, 2), Quaternion.identity);
        return GameManager.getDescendant(cat, "Cat_hand_left").GetComponent<Collider2D>();
    }

    static Vector3 ScreenTop(float x)
    {
        Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(x, Screen.height));
        point.z = 0;
        return point;
    }

    [Fact]
    public void A_coin_touched_by_the_player_sounds_counts_once_and_flies_to_the_score_panel()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Collider2D paw = Paw();
        float before = Vector3.Distance(coin.transform.position, ScreenTop(300));

        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.Equal(1, GameManager.numCoins);
        Assert.Equal("Coin", EngineHost.Played(coin.GetComponent<AudioSource>()).Single().name);
        Assert.True(Vector3.Distance(coin.transform.position, ScreenTop(300)) < before - 1);
        EngineHost.Frames(40);
        Assert.True(coin == null);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_coin_touched_by_something_else_stays()
    {
        PlayLevel();
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Collider2D rock = null;
        EngineHost.Build(() => rock = Collect.Body("Rock", new Vector3(4, 3)));

        EngineHost.Touch(rock, coin.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.Equal(0, GameManager.numCoins);
        Assert.Empty(EngineHost.Played(coin.GetComponent<AudioSource>()));
        Assert.True(coin.GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void The_hundredth_coin_resets_the_count_and_sends_nine_extra_balls_to_the_lives_one_by_one()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Vector3 touchedAt = coin.transform.position;
        GameManager.numCoins = 99;
        int lives = GameManager.numBalls;

        EngineHost.Touch(Paw(), coin.GetComponent<Collider2D>());
        EngineHost.Frames(20);
        GameObject first = GameObject.Find("ExtraBall");
        Assert.Equal(0, GameManager.numCoins);
        Assert.Equal(coin.ballSprite, first.GetComponent<SpriteRenderer>().sprite);
        Assert.True(Vector3.Distance(first.transform.position, ScreenTop(0)) < Vector3.Distance(touchedAt, ScreenTop(0)));
        Assert.Equal(lives, GameManager.numBalls);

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
        GameObject mover = null;
        EngineHost.Build(() =>
        {
            mover = new GameObject("Mover");
            mover.AddComponent<CreateCoinTrail>().CoinPrefab = coin;
        });

        foreach (float x in new[] { 0f, 3f, 6f, 11f, 12f })
        {
            mover.transform.position = new Vector3(x, 0);
            EngineHost.Frame();
        }

        Transform trail = GameObject.Find("Coin Trail").transform;
        Assert.Equal(new[] { 0f, 6f, 12f }, Enumerable.Range(0, trail.childCount).Select(i => trail.GetChild(i).position.x));
    }

    [Fact]
    public void The_coin_sequencer_starts_the_coin_animations_one_by_one_then_turns_off()
    {
        CoinAnimationSequencer sequencer = null;
        List<Animator> coins = new List<Animator>();
        Animator other = null;
        EngineHost.Build(() =>
        {
            sequencer = new GameObject("Coins").AddComponent<CoinAnimationSequencer>();
            for (int i = 0; i < 4; i++)
            {
                GameObject coin = Level.Child(sequencer.gameObject, "Coin");
                coin.layer = i < 3 ? 6 : 0;
                (i < 3 ? coins : new List<Animator>()).Add(other = coin.AddComponent<Animator>());
            }
        });

        List<int> running = new List<int>();
        for (int frame = 0; frame < 8; frame++)
        {
            EngineHost.Frame();
            running.Add(coins.Count(c => c.enabled));
        }

        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3, 3 }, running);
        Assert.True(other.enabled);
        Assert.False(sequencer.enabled);
    }

    [Fact]
    public void A_hard_hit_by_the_player_breaks_a_crate_into_boards_counts_it_and_releases_its_extra_balls()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        CrateScript crate = null;
        Collider2D ball = null;
        EngineHost.Build(() =>
        {
            crate = Collect.Crate(new Vector3(3, 4), Object.FindObjectOfType<FlingyCatsController>().RubberBallPrefab);
            ball = Collect.Body("Ball", new Vector3(2, 4), 1, "Player");
        });
        EngineHost.Frame();
        int lives = GameManager.numBalls;

        EngineHost.Touch(ball, crate.GetComponent<Collider2D>(), new Vector2(25, 0));
        EngineHost.Frame();

        BrokenBoardScript[] boards = Object.FindObjectsOfType<BrokenBoardScript>();
        Assert.InRange(boards.Length, 2, 4);
        Assert.All(boards, b => Assert.NotEqual(Vector2.zero, b.GetComponent<Rigidbody2D>().velocity));
        Assert.Equal(1, GameManager.cratesBusted);
        Assert.Null(crate.GetComponent<Rigidbody2D>());
        Assert.Null(crate.GetComponent<BoxCollider2D>());
        Assert.Null(crate.GetComponent<SpriteRenderer>());
        Assert.Null(GameObject.Find("Hook").GetComponent<HingeJoint2D>());
        Assert.Single(EngineHost.Played(crate.GetComponent<AudioSource>()));
        Assert.Equal(2, Object.FindObjectsOfType<ExtraBallScript>().Length);

        EngineHost.Frames(70);
        Assert.Equal(lives + 2, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData("Untagged", 2f, 11f, true)]
    [InlineData("SawBlade", 0.1f, 1f, true)]
    [InlineData("Player", 1f, 19f, false)]
    [InlineData("Player", 0f, 50f, false)]
    public void A_crate_breaks_past_mass_times_speed_or_to_a_saw_and_counts_only_for_the_player(string tag, float mass, float speed, bool breaks)
    {
        PlayLevel();
        CrateScript crate = null;
        Collider2D hitter = null;
        EngineHost.Build(() =>
        {
            crate = Collect.Crate(new Vector3(3, 4), null);
            hitter = Collect.Body("Hitter", new Vector3(2, 4), Mathf.Max(mass, 1), tag);
            if (mass == 0)
            {
                Object.DestroyImmediate(hitter.GetComponent<Rigidbody2D>());
            }
        });
        EngineHost.Frame();

        EngineHost.Touch(hitter, crate.GetComponent<Collider2D>(), new Vector2(speed, 0));
        EngineHost.Frame();

        Assert.Equal(breaks, crate.GetComponent<Rigidbody2D>() == null);
        Assert.Equal(breaks, Object.FindObjectsOfType<BrokenBoardScript>().Length > 0);
        Assert.Equal(0, GameManager.cratesBusted);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_broken_piece_hit_past_its_health_fades_out_and_goes_back_to_its_pool_for_the_next_break(bool glass)
    {
        ObjectPool.BrokenBoards.Clear();
        ObjectPool.BrokenGlass.Clear();
        Physics2D.gravity = Vector2.zero;
        GameObject prefab = glass ? Collect.Piece<BrokenGlassScript>("Shard") : Collect.Piece<BrokenBoardScript>("Board");
        Func take = at => glass ? ObjectPool.GetNewBrokenGlass(prefab, at, Quaternion.identity) : ObjectPool.GetNewBrokenBoard(prefab, at, Quaternion.identity);
        GameObject piece = take(new Vector3(1, 1));
        Collider2D cart = null;
        EngineHost.Build(() => cart = Collect.Body("MineCart", new Vector3(0, 1), 4));
        EngineHost.Frame();

        EngineHost.Touch(cart, piece.GetComponent<Collider2D>(), new Vector2(25, 0));
        EngineHost.Frames(50);
        Assert.Equal(17, piece.layer);
        Assert.InRange(piece.GetComponent<SpriteRenderer>().color.a, 0.4f, 0.6f);
        EngineHost.Frames(60);
        Assert.False(piece.activeSelf);

        Assert.Same(piece, take(new Vector3(5, 5)));
        Assert.True(piece.activeSelf);
        Assert.Equal(new Vector3(5, 5), piece.transform.position);
        Assert.Equal(1f, piece.GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(9, piece.layer);
    }

    static (GlassBottleScript, Collider2D, List<Collision2D>) BottleAndBall()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        GlassBottleScript bottle = null;
        Collider2D ball = null;
        EngineHost.Build(() =>
        {
            bottle = Collect.Bottle(new Vector3(3, 4));
            ball = Collect.Body("Ball", new Vector3(2, 4), 1, "Player");
        });
        EngineHost.Frame();
        List<Collision2D> hits = new List<Collision2D>();
        bottle.GlassBottleCollisionEvent.AddListener(hits.Add);
        return (bottle, ball, hits);
    }

    [Fact]
    public void A_hard_hit_by_the_player_shatters_a_bottle_counts_it_raises_its_event_and_shakes_the_camera()
    {
        (GlassBottleScript bottle, Collider2D ball, List<Collision2D> hits) = BottleAndBall();
        Vector3 camera = Camera.main.transform.localPosition;

        EngineHost.Touch(ball, bottle.GetComponent<Collider2D>(), new Vector2(25, 0));
        EngineHost.Frames(5);

        Assert.Same(ball, hits.Single().collider);
        Assert.InRange(Object.FindObjectsOfType<BrokenGlassScript>().Length, 2, 4);
        Assert.Equal(1, GameManager.bottlesBusted);
        Assert.Equal("Smash", EngineHost.Played(bottle.GetComponent<AudioSource>()).Single().name);
        Assert.NotEqual(camera, Camera.main.transform.localPosition);
        Assert.Null(bottle.GetComponent<PolygonCollider2D>());
        Assert.Null(bottle.GetComponent<Rigidbody2D>());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_soft_hit_only_clinks_a_bottle()
    {
        (GlassBottleScript bottle, Collider2D ball, List<Collision2D> hits) = BottleAndBall();
        Vector3 camera = Camera.main.transform.localPosition;

        EngineHost.Touch(ball, bottle.GetComponent<Collider2D>(), new Vector2(15, 0));
        EngineHost.Frames(5);

        Assert.Single(hits);
        Assert.Equal("Clink", EngineHost.Played(bottle.GetComponent<AudioSource>()).Single().name);
        Assert.Empty(Object.FindObjectsOfType<BrokenGlassScript>());
        Assert.Equal(0, GameManager.bottlesBusted);
        Assert.Equal(camera, Camera.main.transform.localPosition);
        Assert.NotNull(bottle.GetComponent<Rigidbody2D>());
    }

    static Rigidbody2D Rb(Collider2D c) { return c.GetComponent<Rigidbody2D>(); }

    [Fact]
    public void A_barrel_hit_past_its_force_explodes_pushing_bodies_by_distance_and_killing_a_near_cat()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        MetalBarrelCollision barrel = null;
        Collider2D rock = null, near = null, far = null, ignored = null;
        EngineHost.Build(() =>
        {
            barrel = Collect.Barrel(new Vector3(30, 5));
            rock = Collect.Body("Rock", new Vector3(29, 5));
            near = Collect.Body("Near", new Vector3(32, 5));
            far = Collect.Body("Far", new Vector3(34.5f, 5));
            ignored = Collect.Body("Ignored", new Vector3(31, 5), 1, "Ignored");
        });
        GameObject cat = Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, new Vector3(30, 6), Quaternion.identity);
        EngineHost.Frame();
        Vector3 camera = Camera.main.transform.localPosition;

        EngineHost.Touch(rock, barrel.GetComponent<Collider2D>(), new Vector2(12, 0));
        EngineHost.Frames(3);

        GameObject explosion = GameObject.Find("Explosion(Clone)");
        Assert.True(barrel == null);
        Assert.Equal(new Vector3(30, 5), explosion.transform.position);
        Assert.Equal("Boom", EngineHost.Played(explosion.GetComponent<AudioSource>()).Single().name);
        Assert.True(cat.GetComponent<CatControllerScript>().isDead);
        Assert.True(Rb(near).velocity.x > Rb(far).velocity.x && Rb(far).velocity.x > 0);
        Assert.Equal(Vector2.zero, Rb(ignored).velocity);
        Assert.NotEqual(camera, Camera.main.transform.localPosition);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(1f, 0.8f, 1.2f)]
    [InlineData(0.5f, 0.5f, 0.8f)]
    public void A_soft_hit_only_clangs_a_barrel_lower_where_gravity_is_light(float gravityScale, float minPitch, float maxPitch)
    {
        MetalBarrelCollision barrel = null;
        Collider2D rock = null;
        EngineHost.Build(() =>
        {
            barrel = Collect.Barrel(new Vector3(30, 5));
            barrel.GetComponent<Rigidbody2D>().gravityScale = gravityScale;
            rock = Collect.Body("Rock", new Vector3(29, 5));
        });
        EngineHost.Frame();

        EngineHost.Touch(rock, barrel.GetComponent<Collider2D>(), new Vector2(8, 0));
        EngineHost.Frame();

        AudioSource audio = barrel.GetComponent<AudioSource>();
        Assert.Equal("Clang", EngineHost.Played(audio).Single().name);
        Assert.InRange(audio.pitch, minPitch, maxPitch);
        Assert.Null(GameObject.Find("Explosion(Clone)"));
    }

    [Fact]
    public void Splatters_fly_out_of_an_explosion_and_stick_to_the_body_they_hit_or_freeze_on_the_ground()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        Object.Instantiate(Collect.Explosion(), new Vector3(30, 5), Quaternion.identity);
        Collider2D board = null, ground = null;
        EngineHost.Build(() =>
        {
            board = Collect.Body("Board", new Vector3(31, 5));
            ground = new GameObject("Ground").AddComponent<BoxCollider2D>();
        });
        EngineHost.Frames(2);

        SplatterCollision[] splatters = Object.FindObjectsOfType<SplatterCollision>();
        Assert.Equal(3, splatters.Length);
        Assert.All(splatters, s => Assert.NotEqual(Vector2.zero, s.GetComponent<Rigidbody2D>().velocity));
        EngineHost.Touch(splatters[0].GetComponent<Collider2D>(), board);
        EngineHost.Touch(splatters[0].GetComponent<Collider2D>(), ground);
        EngineHost.Touch(splatters[1].GetComponent<Collider2D>(), ground);

        Assert.Same(Rb(board), splatters[0].GetComponent<FixedJoint2D>().connectedBody);
        Assert.Equal(RigidbodyType2D.Dynamic, splatters[0].GetComponent<Rigidbody2D>().bodyType);
        Assert.Equal(RigidbodyType2D.Static, splatters[1].GetComponent<Rigidbody2D>().bodyType);
        Assert.Null(splatters[1].GetComponent<FixedJoint2D>());
    }

    [Fact]
    public void A_radioactive_ball_bursts_once_on_a_hit_then_swells_fades_and_goes()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        RadioactiveBallScript ball = null;
        Collider2D wall = null;
        EngineHost.Build(() =>
        {
            ball = Collect.Body("RadioactiveBall", new Vector3(30, 5)).gameObject.AddComponent<RadioactiveBallScript>();
            ball.gameObject.AddComponent<SpriteRenderer>().sprite = Level.Sprite("RadioactiveBall");
            ball.ExplosionPrefab = Collect.Explosion();
            wall = Collect.Body("Wall", new Vector3(31, 5), 1, "Untagged", RigidbodyType2D.Static);
        });
        EngineHost.Frame();

        EngineHost.Touch(ball.GetComponent<Collider2D>(), wall, new Vector2(3, 0));
        EngineHost.Touch(ball.GetComponent<Collider2D>(), wall, new Vector2(3, 0));
        EngineHost.Frames(5);

        Assert.Single(Object.FindObjectsOfType<ExplosionBehavior>());
        Assert.InRange(ball.transform.localScale.x, 2, 10);
        Assert.True(ball.GetComponent<SpriteRenderer>().color.a < 1);
        EngineHost.Frames(10);
        Assert.True(ball == null);
    }

    [Fact]
    public void A_flipped_waste_drum_spills_its_count_of_waste_that_spreads_and_fades()
    {
        GameObject waste = EngineHost.Prefab("ToxicWaste", w =>
        {
            w.transform.localScale = new Vector3(0.1f, 0.1f, 1);
            w.AddComponent<SpriteRenderer>().sprite = Level.Sprite("ToxicWaste");
            ToxicSpillage spill = w.AddComponent<ToxicSpillage>();
            spill.TargetScale = Vector3.one;
            spill.scaleSpeed = 1;
            spill.dissipateSpeed = 0.5f;
        });
        SpillWaste drum = null;
        EngineHost.Build(() =>
        {
            drum = Collect.Body("Drum", new Vector3(3, 3)).gameObject.AddComponent<SpillWaste>();
            drum.ToxicWastePrefab = waste;
            drum.ReleaseRate = 0.1f;
            drum.ReleaseRadius = 0.5f;
            drum.WasteCount = 3;
        });
        Physics2D.gravity = Vector2.zero;
        EngineHost.Frames(30);
        Assert.Empty(Object.FindObjectsOfType<ToxicSpillage>());

        drum.GetComponent<Rigidbody2D>().gravityScale = -1;
        EngineHost.Frames(30);
        ToxicSpillage[] spilled = Object.FindObjectsOfType<ToxicSpillage>();
        Assert.Equal(3, spilled.Length);
        Assert.False(drum.enabled);
        Assert.All(spilled, s => Assert.InRange(Vector3.Distance(s.transform.position, drum.transform.position), 0, 0.75f));

        EngineHost.Frames(60);
        Assert.All(spilled, s => Assert.False(s.enabled));
        Assert.All(spilled, s => Assert.True(s.transform.localScale.x >= 1));
        Assert.All(spilled, s => Assert.InRange(s.GetComponent<SpriteRenderer>().color.a, 0.4f, 0.7f));
    }

    [Theory]
    [InlineData("Water", true)]
    [InlineData("Untagged", false)]
    public void Fire_fizzles_out_only_in_water(string tag, bool fizzles)
    {
        FireController fire = null;
        Collider2D pond = null;
        EngineHost.Build(() =>
        {
            GameObject flame = Level.Child(new GameObject("Torch"), "Fire");
            flame.AddComponent<ParticleSystem>();
            flame.AddComponent<AudioSource>().clip = Level.Sound("Fizzle");
            flame.AddComponent<BoxCollider2D>().isTrigger = true;
            fire = flame.AddComponent<FireController>();
            pond = new GameObject("Pond") { tag = tag }.AddComponent<BoxCollider2D>();
        });
        EngineHost.Frame();
        float rate = fire.GetComponent<ParticleSystem>().emission.rateOverTime.constant;

        EngineHost.Touch(fire.GetComponent<Collider2D>(), pond);
        EngineHost.Frames(60);
        Assert.Equal(fizzles, fire.transform.parent == null);
        Assert.Equal(fizzles ? 0 : rate, fire.GetComponent<ParticleSystem>().emission.rateOverTime.constant);
        Assert.Equal(fizzles ? 1 : 0, EngineHost.Played(fire.GetComponent<AudioSource>()).Count);
        EngineHost.Frames(40);
        Assert.Equal(fizzles, fire == null);
    }

    [Theory]
    [InlineData("Untagged", 0, RigidbodyType2D.Dynamic, true)]
    [InlineData("WaterBubble", 0, RigidbodyType2D.Dynamic, false)]
    [InlineData("Untagged", 9, RigidbodyType2D.Dynamic, false)]
    [InlineData("Untagged", 0, RigidbodyType2D.Kinematic, false)]
    public void A_destroy_trigger_removes_dynamic_bodies_but_bubbles_and_ignored_layers(string tag, int layer, RigidbodyType2D type, bool removed)
    {
        Collider2D area = null, thing = null;
        EngineHost.Build(() =>
        {
            area = new GameObject("DestroyTrigger").AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            area.gameObject.AddComponent<DestroyTrigger>().ignoreLayers.Add(9);
            thing = Collect.Body("Thing", Vector3.zero, 1, tag, type);
            thing.gameObject.layer = layer;
        });

        EngineHost.Touch(thing, area);
        EngineHost.Frame();

        Assert.Equal(removed, thing == null);
    }

    [Theory]
    [InlineData(GameManager.LevelState.Playing, true)]
    [InlineData(GameManager.LevelState.PreSuccess, false)]
    public void An_out_of_area_trigger_turns_off_win_triggers_and_removes_mine_carts_until_the_level_is_won_and_fish_always(GameManager.LevelState state, bool removed)
    {
        Collider2D area = null, goal = null, cart = null, fish = null;
        EngineHost.Build(() =>
        {
            area = new GameObject("OutOfArea").AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            DisableOrDestroyTrigger trigger = area.gameObject.AddComponent<DisableOrDestroyTrigger>();
            trigger.DisableWinTrigger = trigger.DestroyMineCartsUponEnter = trigger.DestroyFishUponEnter = true;
            goal = Level.Goal(new Vector3(5, 0)).transform.parent.gameObject.AddComponent<BoxCollider2D>();
            cart = Collect.Body("MineCart", Vector3.zero);
            cart.gameObject.AddComponent<MineCartRiderScript>();
            fish = Collect.Body("Fish", Vector3.zero);
            fish.gameObject.AddComponent<SpriteRenderer>();
            fish.gameObject.AddComponent<FishScript>();
        });
        EngineHost.Frame();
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

    static (WinTriggerScript, GameObject) GoalAndCat(Vector3 at, GameObject cart = null)
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        WinTriggerScript win = null;
        EngineHost.Build(() =>
        {
            win = Level.Goal(at);
            if (cart != null)
            {
                win.transform.parent.parent = cart.transform;
                win.warpControllerPrefab = EngineHost.Prefab("Warp", w =>
                {
                    w.SetActive(false);
                    w.AddComponent<AudioSource>();
                    WarpScript warp = w.AddComponent<WarpScript>();
                    warp.SuckSound = Level.Sound("Suck");
                    warp.BlackHoleSprite = Level.Sprite("BlackHole", 2, 2);
                    warp.WhitePixelSprite = Level.Sprite("WhitePixel", 0.01f, 0.01f);
                    warp.NumStars = 10;
                });
            }
        });
        GameObject cat = Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, at + Vector3.up, Quaternion.identity);
        EngineHost.Frames(60);
        return (win, cat);
    }

    static Collider2D Part(GameObject root, string name) { return GameManager.getDescendant(root, name).GetComponent<Collider2D>(); }

    static void WinWith(WinTriggerScript win, GameObject cat)
    {
        Collider2D ball = null;
        EngineHost.Build(() => ball = Collect.Body("Ball", win.transform.position, 1, "Player"));
        EngineHost.Touch(ball, win.GetComponent<Collider2D>());
        EngineHost.Frame();
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        EngineHost.Touch(Part(cat, "Cat_hand_left"), Part(win.transform.parent.gameObject, "Handlebar"), new Vector2(0, -2));
        EngineHost.Touch(Part(cat, "Cat_body"), win.GetComponent<Collider2D>(), default(Vector2), EngineHost.Contact.Stay);
        EngineHost.Frame();
    }

    [Fact]
    public void The_player_cat_holding_the_goal_bar_in_the_win_trigger_wins_the_level()
    {
        (WinTriggerScript win, GameObject cat) = GoalAndCat(new Vector3(20, 2));

        WinWith(win, cat);

        Assert.Equal(GameManager.LevelState.Success, GameManager.levelState);
        Assert.Same(cat.GetComponent<CatControllerScript>(), GameManager.getDescendant(win.transform.parent.gameObject, "Handlebar").GetComponent<HandleBarCollision>().catControllerScript);
    }

    [Fact]
    public void Without_the_cat_on_the_goal_bar_the_level_goes_back_to_its_old_state_after_0_4_s()
    {
        (WinTriggerScript win, GameObject cat) = GoalAndCat(new Vector3(20, 2));
        GameObject bar = GameManager.getDescendant(win.transform.parent.gameObject, "Handlebar");

        EngineHost.Touch(Part(cat, "Cat_body"), win.GetComponent<Collider2D>());
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        EngineHost.Build(() => Collect.Body("Ball", win.transform.position, 1, "Player"));
        EngineHost.Touch(GameObject.Find("Ball").GetComponent<Collider2D>(), win.GetComponent<Collider2D>());
        EngineHost.Touch(Part(cat, "Cat_body"), win.GetComponent<Collider2D>(), default(Vector2), EngineHost.Contact.Stay);
        EngineHost.Frames(20);
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        EngineHost.Frames(10);

        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        Assert.False(bar.GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void After_a_win_on_a_mine_cart_the_warp_draws_cart_and_cat_into_the_black_hole_and_loads_the_transition_scene()
    {
        GameObject cart = null;
        EngineHost.Build(() => cart = Collect.Body("MineCart", new Vector3(20, 1)).gameObject);
        cart.AddComponent<MineCartRiderScript>();
        (WinTriggerScript win, GameObject cat) = GoalAndCat(new Vector3(20, 2), cart);

        WinWith(win, cat);
        EngineHost.Frames(60 * 4 + 20);

        Assert.Equal("warpParent", cat.transform.parent.name);
        Assert.Same(cat.transform.parent, cart.transform.parent);
        Assert.InRange(cart.transform.lossyScale.x, 0.01f, 0.99f);
        Assert.NotNull(GameObject.Find("blackHole"));
        EngineHost.Frames(60);
        Assert.Equal("TransitionScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
    }
}
