/*
 * Plays the example level through pointer input, the launcher, flung balls and handlebar contacts,
 * asserting on scene objects and on GameManager's shared ball count and level state. Most tests
 * call StillLevel, then press, move and release the mouse or a touch through EngineHost, step
 * frames and read positions, velocities and flags; Fling and Drag carry out a whole pull and
 * release. Contacts are forced with EngineHost.Touch, passing a relative velocity where hit speed
 * matters. Several tests finish by requiring EngineHost.Errors to be empty.
 */
using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J13 pointer input, J15 launch, J16 ball in play, J17 ball contacts.</summary>
public class LaunchTests : GameTest
{
    /// <summary>
    /// Returns the first LauncherController found, so tests that add a second launcher read this
    /// beforehand.
    /// </summary>
    static LauncherController Launcher { get { return Object.FindObjectOfType<LauncherController>(); } }

    static Collider2D GoalBar { get { return GameManager.getDescendant(GameObject.Find("Goal"), "Handlebar").GetComponent<Collider2D>(); } }

    static void Near(Vector2 expected, Vector2 actual, float within = 0.01f)
    {
        Assert.True(Vector2.Distance(expected, actual) < within, "expected " + expected + ", was " + actual);
    }

    /// <summary>The example's level with nothing falling and the camera held, so world and screen
    /// points keep their places.</summary>
    static void StillLevel()
    {
        // Zero gravity keeps a flung ball on a straight line at constant speed, which the speed
        // and direction checks rely on; a disabled FollowPlayer keeps ScreenPoint's
        // world-to-screen mapping fixed.
        Physics2D.gravity = Vector2.zero;
        PlayLevel();
        GameObject.Find("CameraHolder").GetComponent<FollowPlayer>().enabled = false;
    }

    /// <summary>Pulls the loaded ball back by pull, lets go and returns the flung ball.</summary>
    static GameObject Fling(Vector3 pull)
    {
        GameObject ball = Launcher.GetLoadedBall();
        Drag(ball.transform.position, ball.transform.position + pull);
        return ball;
    }

    static void Point(Vector3 world, bool held, bool touch)
    {
        if (touch)
        {
            // A touch is released by passing null, while the mouse keeps its position and sends
            // the held flag. One frame then runs so the controller sees the change.
            EngineHost.SetTouch(held ? ScreenPoint(world) : (Vector2?)null);
        }
        else
        {
            EngineHost.SetMouse(ScreenPoint(world), held);
        }
        EngineHost.Frame();
    }

    // ------------------------------------------------------------------ J13 pointer input

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_press_drag_and_release_give_the_drag_in_world_units_and_a_still_press_a_tap(bool touch)
    {
        StillLevel();
        FlingyCatsController input = Object.FindObjectOfType<FlingyCatsController>();
        Vector3 from = new Vector3(3, 4), to = new Vector3(1.5f, 2.5f);

        // Pressing at (3,4) and holding at (1.5,2.5) must report both ends in world units, within
        // 0.01.
        Point(from, true, touch);
        Point(to, true, touch);
        Assert.True(input.Dragging);
        Near(from, input.DragStartPosition);
        Near(to, input.DragPosition);

        Point(to, false, touch);
        Assert.False(input.Dragging);
        Assert.False(input.DidTap);

        // A long drag, once released, gives no tap, but a press moved only 0.1 before release
        // does.
        Point(from, true, touch);
        Point(from + new Vector3(0.1f, 0), true, touch);
        Point(from + new Vector3(0.1f, 0), false, touch);
        Assert.True(input.DidTap);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_press_while_paused_or_over_the_pause_button_is_not_input()
    {
        StillLevel();
        FlingyCatsController input = Object.FindObjectOfType<FlingyCatsController>();
        // While paused, a press and a move of about 2.8 units start no drag; the release clears
        // the press before the next case.
        GameManager.isPaused = true;
        Point(Vector3.zero, true, false);
        Point(new Vector3(-2, -2), true, false);
        Assert.False(input.Dragging);
        Point(new Vector3(-2, -2), false, false);

        GameManager.isPaused = false;
        // Unpaused, hovering over the pause button alone swallows a press and release, giving
        // neither drag nor tap.
        GameObject.Find("PauseButton").GetComponent<PauseScript>().PointerEnter();
        Point(Vector3.zero, true, false);
        Point(Vector3.zero, false, false);

        Assert.False(input.Dragging);
        Assert.False(input.DidTap);
    }

    // ------------------------------------------------------------------ J15 launch

    [Fact]
    public void The_launcher_loads_a_ball_stretches_on_a_drag_flings_on_release_for_a_life_and_reloads()
    {
        StillLevel();
        LauncherController launcher = Launcher;
        GameObject ball = launcher.GetLoadedBall();
        GameObject scaffold = GameManager.getDescendant(launcher.gameObject, "FlingScaffold");
        GameObject bar = GameManager.getDescendant(scaffold, "Handlebar");
        FlingBall flingBall = ball.GetComponent<FlingBall>();
        // A new ball sits exactly on the scaffold's handlebar, carrying the cat that the
        // handlebar's collision script refers to.
        Assert.Equal(bar.transform.position, ball.transform.position);
        Assert.Same(flingBall.cat, bar.GetComponent<HandleBarCollision>().catControllerScript.gameObject);

        // The pull (−2, −1.5) has length 2.5 and is applied in five 0.5 steps, one frame each.
        Vector3 start = ball.transform.position, pull = new Vector3(-2, -1.5f);
        float[] bandRadius = new float[6];
        for (int i = 0; i <= 5; i++)
        {
            EngineHost.SetMouse(ScreenPoint(start + pull * (i / 5.0f)), true);
            EngineHost.Frame();
            // The right foot's hinge anchor marks the band's end: unpulled, it lies straight below
            // the scaffold, and once pulled it points along the pull.
            Vector2 anchor = GameManager.getDescendant(flingBall.cat, "Cat_foot right").GetComponent<HingeJoint2D>().connectedAnchor;
            bandRadius[i] = Vector2.Distance(scaffold.transform.position, anchor);
            Near(i == 0 ? new Vector2(0, -1) : (Vector2)pull.normalized, (anchor - (Vector2)scaffold.transform.position).normalized);
        }
        // The last step widens the band by 0.05 per unit pulled: 0.05 × 2.5 / 5 = 0.025.
        Assert.Equal(0.05f * pull.magnitude / 5, bandRadius[5] - bandRadius[4], 3);
        Assert.True(flingBall.ghostBallsEnabled);
        Assert.True(GameObject.Find("GhostBall9").GetComponent<SpriteRenderer>().enabled);
        Transform band = GameObject.Find("rubberBand").transform;
        Vector3 knot = GameObject.Find("rubberBandTopKnot").transform.position;
        Near((knot + bar.transform.position) * 0.5f, band.position);
        Assert.Equal(Vector3.Distance(knot, bar.transform.position), band.localScale.y, 3);

        // Five frames after release the ball moves opposite the pull, one ball is spent, and the
        // launcher, ghost balls and band are cleared; 90 frames later a different ball is loaded
        // at no further cost.
        EngineHost.SetMouse(ScreenPoint(start + pull), false);
        EngineHost.Frames(5);
        Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
        Near(-pull.normalized, body.velocity.normalized);
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);
        Assert.Null(launcher.GetLoadedBall());
        Assert.False(flingBall.ghostBallsEnabled);
        Assert.Null(GameObject.Find("rubberBand"));

        EngineHost.Frames(90);
        Assert.NotNull(launcher.GetLoadedBall());
        Assert.NotSame(ball, launcher.GetLoadedBall());
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(1.5f, 15)]
    [InlineData(8, 40)]
    public void The_fling_speed_grows_with_the_drag_from_the_minimum_force_up_to_the_maximum(float pullLength, float speed)
    {
        StillLevel();
        // (−0.6, −0.8) is a unit vector, so pullLength is the drag length: 1.5 yields speed 15 and
        // 8 yields 40.
        GameObject ball = Fling(new Vector3(-0.6f, -0.8f) * pullLength);
        EngineHost.Frames(3);
        Vector2 from = ball.transform.position;
        float fromTime = Time.fixedTime;
        EngineHost.Frames(30);

        // Speed is distance over fixedTime across 30 frames, taken after three settling frames and
        // compared to whole units.
        Assert.Equal(speed, Vector2.Distance(from, ball.transform.position) / (Time.fixedTime - fromTime), 0);
    }

    [Theory]
    [InlineData(1.5f, 15)]
    [InlineData(8, 40)]
    public void A_ball_knocked_off_its_path_at_once_keeps_the_previewed_speed(float pullLength, float speed)
    {
        StillLevel();
        GameObject ball = Fling(new Vector3(-0.6f, -0.8f) * pullLength);
        // Clearing justFlung straight after the fling still leaves the same speeds three frames on
        // as the flight measurement above.
        ball.GetComponent<FlingBall>().justFlung = false;
        EngineHost.Frames(3);

        Assert.Equal(speed, ball.GetComponent<Rigidbody2D>().velocity.magnitude, 0);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(0.001f, false)]
    public void A_drag_shorter_than_minimumStretchDistance_cancels_and_costs_no_life(float beyondDrag, bool flings)
    {
        StillLevel();
        LauncherController launcher = Launcher;
        GameObject ball = launcher.GetLoadedBall();
        Vector3 from = ball.transform.position, to = from + new Vector3(-0.6f, -0.5f);
        Func<Vector3, Vector2> seen = world => Camera.main.ScreenToWorldPoint(ScreenPoint(world));
        // The minimum is the drag as the camera sees it, taken through ScreenPoint and back so
        // screen rounding matches the real drag; a drag exactly at the minimum flings and one
        // 0.001 short cancels.
        launcher.GetComponent<LauncherProperties>().minimumStretchDistance = Vector2.Distance(seen(to), seen(from)) + beyondDrag;

        Drag(from, to);

        // A cancelled drag keeps the launcher loaded, the ball Static and the count whole, and
        // drops the right foot's hinge; ghost balls and band go either way.
        Assert.Equal(!flings, launcher.isLoaded);
        Assert.Equal(GameManager.initialNumBalls - (flings ? 1 : 0), GameManager.numBalls);
        Assert.Equal(flings ? RigidbodyType2D.Dynamic : RigidbodyType2D.Static, ball.GetComponent<Rigidbody2D>().bodyType);
        Assert.False(ball.GetComponent<FlingBall>().ghostBallsEnabled);
        Assert.Null(GameObject.Find("rubberBand"));
        Assert.True(flings || GameManager.getDescendant(ball.GetComponent<FlingBall>().cat, "Cat_foot right").GetComponent<HingeJoint2D>() == null);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void With_no_balls_left_the_level_fails_once_no_ball_is_alive_and_no_player_cat_hangs(bool catHangsOn)
    {
        StillLevel();
        // With one ball left, the count hits 0 on the fling, but the level keeps playing while
        // that ball flies.
        GameManager.numBalls = 1;
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        EngineHost.Frames(10);
        Assert.Equal(0, GameManager.numBalls);
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);

        // Hitting the goal handlebar leaves a hanging cat, so the level stays in play; dropping
        // the ball far below instead, with justFlung cleared, fails it.
        if (catHangsOn)
        {
            EngineHost.Touch(ball.GetComponent<Collider2D>(), GoalBar, ball.GetComponent<Rigidbody2D>().velocity);
        }
        else
        {
            ball.GetComponent<FlingBall>().justFlung = false;
            ball.GetComponent<Rigidbody2D>().position = new Vector2(0, -100);
        }
        EngineHost.Frames(5);

        Assert.Equal(catHangsOn ? GameManager.LevelState.Playing : GameManager.LevelState.Failure, GameManager.levelState);
        Assert.Null(Launcher.GetLoadedBall());
    }

    // ------------------------------------------------------------------ J16 ball in play

    [Fact]
    public void A_flung_ball_is_alive_while_it_moves_and_turns_back_into_a_cat_when_it_stops()
    {
        StillLevel();
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        AliveTest aliveTest = ball.GetComponent<AliveTest>();
        EngineHost.Frames(30);
        Assert.True(aliveTest.isAlive);

        // Stopping the ball and clearing justFlung lets it come to rest; 135 frames later it is
        // dead, its sprite is hidden and some child of it is shown.
        ball.GetComponent<FlingBall>().justFlung = false;
        ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Vector3 restingAt = ball.transform.position;
        EngineHost.Frames(135);
        Assert.False(aliveTest.isAlive);
        Assert.False(ball.GetComponent<SpriteRenderer>().enabled);
        Assert.Contains(GameManager.GetSelfAndAllChildren(ball), frame => frame != ball && frame.activeSelf);

        // Unity's overloaded == treats a destroyed object as null, which Assert.Null would miss;
        // 45 more frames remove the ball, and a cat flagged StartAsBall stands where it rested.
        EngineHost.Frames(45);
        Assert.True(ball == null);
        CatControllerScript cat = Array.Find(Object.FindObjectsOfType<CatControllerScript>(), c => c.StartAsBall);
        Assert.Equal(restingAt, cat.transform.position);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(49, 20, true)]
    [InlineData(51, 20, false)]
    [InlineData(0, 0.5f, false)]
    public void A_flung_ball_dies_more_than_50_below_the_lowest_win_trigger_or_past_its_life_span(float belowTrigger, float lifeSpan, bool alive)
    {
        StillLevel();
        Launcher.GetLoadedBall().GetComponent<AliveTest>().BallMaxLifeSpan = lifeSpan;
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        EngineHost.Frames(2);
        // A positive belowTrigger parks the still ball that far below WinTrigger: at 49 it
        // survives with a 20 life span, and at 51 it dies. The zero row leaves it flying, and its
        // 0.5 life span runs out within the 42 frames.
        if (belowTrigger > 0)
        {
            ball.GetComponent<FlingBall>().justFlung = false;
            ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            ball.GetComponent<Rigidbody2D>().position = new Vector2(0, GameObject.Find("WinTrigger").transform.position.y - belowTrigger);
        }
        EngineHost.Frames(40);

        Assert.Equal(alive, ball.GetComponent<AliveTest>().isAlive);
    }

    [Fact]
    public void A_hard_hit_puffs_fur_that_flies_off_and_fades_away()
    {
        StillLevel();
        // A minimal FurPoof prefab is added to the loaded ball's list, so the clone found by name
        // below comes from it.
        GameObject poof = EngineHost.Prefab("FurPoof", p =>
        {
            p.AddComponent<SpriteRenderer>();
            p.AddComponent<Rigidbody2D>();
            p.AddComponent<FurPoofScript>();
        });
        Launcher.GetLoadedBall().GetComponent<FlingBall>().FurPoofPrefabs.Add(poof);
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        Collider2D wall = null;
        EngineHost.Build(() => wall = new GameObject("Wall").AddComponent<BoxCollider2D>());

        // Relative speed 10 makes no puff and 10.5 does; the puff starts within 0.5 of where the
        // ball was hit.
        EngineHost.Touch(ball.GetComponent<Collider2D>(), wall, new Vector2(-10, 0));
        Assert.Null(GameObject.Find("FurPoof(Clone)"));
        Vector3 hitAt = ball.transform.position;
        EngineHost.Touch(ball.GetComponent<Collider2D>(), wall, new Vector2(-10.5f, 0));
        EngineHost.Frame();
        GameObject puff = GameObject.Find("FurPoof(Clone)");
        Assert.InRange(puff.transform.position.x, hitAt.x - 0.5f, hitAt.x + 0.5f);
        Assert.InRange(puff.transform.position.y, hitAt.y - 0.5f, hitAt.y + 0.5f);

        // About half faded after 60 frames, the puff is destroyed 62 frames later.
        EngineHost.Frames(60);
        Assert.Equal(0.5f, puff.GetComponent<SpriteRenderer>().color.a, 1);
        EngineHost.Frames(62);
        Assert.True(puff == null);
    }

    [Fact]
    public void The_ghost_path_follows_gravity_and_drag_step_by_step()
    {
        Physics2D.gravity = new Vector2(0, -10);
        Rigidbody2D body = new GameObject("Ball").AddComponent<Rigidbody2D>();
        body.gravityScale = 2;
        body.drag = 0.5f;
        Vector2 start = new Vector2(1, 2), velocity = new Vector2(3, 4);

        // Plots 800 ghost points from (1,2) at velocity (3,4), under gravity −10 at scale 2 and
        // drag 0.5.
        Vector2[] path = FlingBall.Plot(body, start, velocity, 800);

        // Per step t: the shift gains g t^2 and then keeps k = 1 - t drag of itself.
        double t = 0.02 / 8, k = 1 - t * 0.5, gy = -20 * t * t;
        // Each step is t = 0.0025 with k = 0.99875, so after n steps the x offset is 3 t sum, with
        // sum = k + k² + … + kⁿ, and y adds the gravity term gy k/(1−k)(n − sum); steps 1 and 800
        // are checked within 0.001.
        foreach (int n in new[] { 1, 800 })
        {
            double sum = k * (1 - Math.Pow(k, n)) / (1 - k);
            Near(new Vector2((float)(1 + 3 * t * sum), (float)(2 + 4 * t * sum + gy * k / (1 - k) * (n - sum))), path[n - 1], 0.001f);
        }
    }

    // ------------------------------------------------------------------ J17 ball contacts

    [Fact]
    public void A_ball_meeting_a_launchers_handlebar_reloads_that_launcher_with_it()
    {
        StillLevel();
        LauncherController first = Launcher, second = null;
        EngineHost.Build(() =>
        {
            // A second launcher at (6,0) starts as not the start launcher; first was read before
            // it existed.
            second = Level.Launcher(new Vector3(6, 0));
            second.GetComponent<LauncherProperties>().IsStartLauncher = false;
        });
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        EngineHost.Frames(10);
        GameObject bar = GameManager.getDescendant(second.gameObject, "Handlebar");

        // After the ball touches the second launcher's handlebar and 100 frames pass, that
        // launcher holds the same ball at its bar, the spent ball is refunded, the start flag
        // moves to it and the first launcher stays empty.
        EngineHost.Touch(ball.GetComponent<Collider2D>(), bar.GetComponent<Collider2D>(), ball.GetComponent<Rigidbody2D>().velocity);
        EngineHost.Frames(100);

        Assert.Same(ball, second.GetLoadedBall());
        Assert.Equal(bar.transform.position, ball.transform.position);
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
        Assert.Same(ball.GetComponent<FlingBall>().cat, bar.GetComponent<HandleBarCollision>().catControllerScript.gameObject);
        Assert.True(second.GetComponent<LauncherProperties>().IsStartLauncher);
        Assert.False(first.GetComponent<LauncherProperties>().IsStartLauncher);
        Assert.False(first.isLoaded);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_ball_meeting_a_free_handlebar_becomes_a_cat_holding_it()
    {
        StillLevel();
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        EngineHost.Frames(10);

        // The goal handlebar picks a cat and sets its ConnectedHandleBar at once, but
        // hasConnectedToHandleBar and the ball's removal come two frames later.
        EngineHost.Touch(ball.GetComponent<Collider2D>(), GoalBar, ball.GetComponent<Rigidbody2D>().velocity);
        CatControllerScript cat = GoalBar.GetComponent<HandleBarCollision>().catControllerScript;
        Assert.Same(GoalBar.gameObject, cat.ConnectedHandleBar);
        Assert.False(cat.hasConnectedToHandleBar);
        EngineHost.Frames(2);

        Assert.True(cat.hasConnectedToHandleBar);
        Assert.True(ball == null);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(true, 10.5f, true, false)]
    [InlineData(false, 10.5f, false, true)]
    [InlineData(true, 10, false, false)]
    public void A_fast_ball_kills_a_cat_it_hits_or_marks_it_hit(bool canDieWhenHit, float speed, bool dies, bool markedHit)
    {
        StillLevel();
        GameObject ball = Fling(new Vector3(-2, -1.5f));
        CatControllerScript cat = Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, new Vector3(3, 3), Quaternion.identity).GetComponent<CatControllerScript>();
        cat.canDieWhenHit = canDieWhenHit;
        EngineHost.Frames(2);

        // The head is hit at 10.5 or 10: above 10, a killable cat dies and an unkillable one is
        // marked hit by this ball; at 10 nothing changes.
        EngineHost.Touch(ball.GetComponent<Collider2D>(), GameManager.getDescendant(cat.gameObject, "Cat_head").GetComponent<Collider2D>(), new Vector2(-speed, 0));

        Assert.Equal(dies, cat.isDead);
        Assert.Equal(markedHit, cat.wasHit);
        Assert.Equal(markedHit ? ball : null, cat.wasHitBy);
    }

    [Theory]
    [InlineData("free", true)]
    [InlineData("ignoring", false)]
    [InlineData("dead", false)]
    [InlineData("just let go", false)]
    [InlineData("holding another", false)]
    public void A_handlebar_grabs_a_cat_unless_ignoring_or_the_cat_is_dead_holding_or_just_let_go_of_it(string state, bool grabs)
    {
        StillLevel();
        CatControllerScript cat = Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, new Vector3(9, 3), Quaternion.identity).GetComponent<CatControllerScript>();
        EngineHost.Frames(2);
        HandleBarCollision bar = GoalBar.GetComponent<HandleBarCollision>();
        // ignoreCollisionUntil one second ahead blocks grabbing, and 0 is already past.
        // PrevConnectedHandleBar set to this bar means the cat has just let go, and
        // ConnectedHandleBar set to the launcher means it holds another.
        bar.ignoreCollisionUntil = state == "ignoring" ? Time.time + 1 : 0;
        cat.isDead = state == "dead";
        cat.PrevConnectedHandleBar = state == "just let go" ? bar.gameObject : null;
        cat.ConnectedHandleBar = state == "holding another" ? Launcher.gameObject : null;

        EngineHost.Touch(GameManager.getDescendant(cat.gameObject, "Cat_hand_left").GetComponent<Collider2D>(), GoalBar);

        Assert.Equal(grabs, bar.catControllerScript == cat);
        // Only the free cat is grabbed; one holding the launcher keeps it, and the rest hold
        // nothing.
        Assert.Equal(grabs ? bar.gameObject : state == "holding another" ? Launcher.gameObject : null, cat.ConnectedHandleBar);
    }
}
