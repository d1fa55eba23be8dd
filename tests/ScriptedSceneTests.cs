/*
 * Tests for the scripted scenes and the computer-controlled cats. Each test builds its objects
 * inside EngineHost.Build, then advances time with EngineHost.Frame or Frames, or with
 * Scenes.RunTo, which takes a start time and an offset from it. Contacts are injected with
 * EngineHost.Touch instead of relying on physics. The tests check emotions, dialog statements,
 * button presses, scene names and fades at chosen moments. Every test ends by requiring
 * EngineHost.Errors to be empty, so any logged error fails it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Emotions = CatControllerScript.Emotions;

/// <summary>J34 intro, J35 level 1 and the transition scene, J36 demo end and credits, J37 computer cats.</summary>
public class ScriptedSceneTests : GameTest
{
    /// <summary>
    /// Throws if the object has no Graphic, so pass only panels, texts and faders that have one.
    /// </summary>
    static float Alpha(GameObject o) { return o.GetComponent<Graphic>().color.a; }

    /// <summary>
    /// The panel is found again on every call rather than cached, so each read reflects the
    /// ScoreCanvas that currently exists.
    /// </summary>
    static DialogScript Dialog() { return GameManager.getDescendant(GameObject.Find("ScoreCanvas"), "DialogPanel").GetComponent<DialogScript>(); }

    /// <summary>Each line the speech panel starts within the given seconds (as it starts).</summary>
    static List<string> Lines(float seconds, System.Action onLine = null)
    {
        List<string> lines = new List<string>();
        for (float end = Time.time + seconds; Time.time < end; EngineHost.Frame())
        {
            // Comparing with the last recorded line is what skips the frames in which the same
            // statement is still being shown.
            if (Dialog().gameObject.activeSelf && lines.LastOrDefault() != Dialog().statement)
            {
                lines.Add(Dialog().statement);
                onLine?.Invoke();
            }
        }
        return lines;
    }

    /// <summary>
    /// Builds a launcher level with the intro choreography. The choreography gets a trigger
    /// collider, a fade canvas that carries a Canvas, a world panel and a chattering cat at (5, 0).
    /// </summary>
    IntroSceneChoreography Intro()
    {
        IntroSceneChoreography intro = null;
        // The component is assigned inside the build callback, so the local stays null until Build
        // has run it.
        EngineHost.Build(() =>
        {
            Scenes.LevelWithLauncher();
            intro = new GameObject("IntroChoreography").AddComponent<IntroSceneChoreography>();
            intro.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            intro.FadeCanvas = Scenes.Fader("FadeCanvas");
            intro.FadeCanvas.AddComponent<Canvas>();
            intro.WorldPanel = Scenes.Fader("WorldPanel", true);
            intro.cat = Scenes.Cat(new Vector3(5, 0), chatter: true).gameObject;
        });
        return intro;
    }

    [Fact]
    public void The_intro_turns_input_off_shows_and_fades_the_world_panel_then_goes_on()
    {
        // Clearing sessionId first is what lets the NotEqual assertion show that the intro itself
        // sets a session id.
        GameManager.sessionId = "";
        IntroSceneChoreography intro = Intro();
        FlingyCatsController input = Object.FindObjectOfType<FlingyCatsController>();
        GameObject text = GameManager.getDescendant(intro.WorldPanel, "StagePanelText");
        EngineHost.Frame();
        Assert.False(input.enabled);
        Assert.NotEqual("", GameManager.sessionId);

        // Timeline: the panel is still hidden at 2.4 s, half faded in by 4 s, still half at 7 s,
        // and gone by 9 s. At 12.9 s the fade canvas is nearly opaque with input off on Title. At
        // 13.2 s input is back on and the first level is loaded.
        Scenes.RunTo(0, 2.4f);
        Assert.False(intro.WorldPanel.activeSelf);
        Scenes.RunTo(0, 4);
        Assert.InRange(Alpha(intro.WorldPanel), 0.4f, 0.6f);
        Assert.InRange(Alpha(text), 0.4f, 0.6f);
        Scenes.RunTo(0, 7);
        Assert.InRange(Alpha(intro.WorldPanel), 0.4f, 0.6f);
        Scenes.RunTo(0, 9);
        Assert.True(Alpha(intro.WorldPanel) <= 0 && Alpha(text) <= 0);
        Scenes.RunTo(0, 12.9f);
        Assert.InRange(Alpha(intro.FadeCanvas), 0.9f, 1);
        Assert.False(input.enabled);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Scenes.RunTo(0, 13.2f);
        Assert.True(input.enabled);
        Assert.Equal("01Gratitude01", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Only_the_first_mine_cart_into_the_intro_trigger_stops_and_the_cat_shrieks()
    {
        IntroSceneChoreography intro = Intro();
        MineCartRiderScript[] carts = new MineCartRiderScript[2];
        EngineHost.Build(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                carts[i] = new GameObject("MineCart" + i).AddComponent<MineCartRiderScript>();
                carts[i].gameObject.AddComponent<BoxCollider2D>();
            }
        });
        EngineHost.Frames(2);
        foreach (MineCartRiderScript cart in carts)
        {
            // Both carts touch the trigger before any frame runs between them. The first cart
            // stops with MotorSpeed 0, while the second keeps -1000, which shows the trigger
            // reacts only once.
            EngineHost.Touch(intro.GetComponent<Collider2D>(), cart.GetComponent<Collider2D>());
        }
        EngineHost.Frames(2);
        Assert.Equal(new[] { 0f, -1000f }, carts.Select(c => c.MotorSpeed));
        Assert.Equal(Emotions.Frightened, intro.cat.GetComponent<CatControllerScript>().Emotion);
        Assert.Equal("EEEEEK!", Dialog().statement);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_title_letters_hang_until_the_first_fling_then_drop_the_tent_explodes_and_scene_1_loads()
    {
        IntroScaffoldScript scaffold = null;
        LauncherController launcher = null;
        EngineHost.Build(() =>
        {
            launcher = Scenes.LevelWithLauncher();
            new GameObject("IntroDialog").AddComponent<IntroDialogScript>();
            scaffold = new GameObject("IntroScaffold").AddComponent<IntroScaffoldScript>();
            for (int i = 0; i < 3; i++)
            {
                // Three letters hang from the scaffold, and two objects tagged Fire are made
                // alongside them (i = 0 and 1).
                Level.Part(scaffold.gameObject, "Letter", new Vector3(i, 5));
                if (i < 2)
                {
                    new GameObject("Fire").tag = "Fire";
                }
            }
            new GameObject("Tent").transform.position = new Vector3(40, 0);
            scaffold.FadeCanvas = Scenes.Fader("FadeCanvas");
            scaffold.ExplosionObject = EngineHost.Prefab("Explosion", e =>
            {
                e.AddComponent<AudioSource>();
                ExplosionBehavior blast = e.AddComponent<ExplosionBehavior>();
                blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
                blast.TagsToIgnore = new List<string>();
                e.AddComponent<DestroyTimer>().LifeSpan = 0.5f;
            });
        });
        // After 60 frames the letters are still static and every Fire object has been removed.
        // Flinging the loaded ball down and left then drops the letters at once.
        EngineHost.Frames(60);
        Rigidbody2D[] letters = scaffold.GetComponentsInChildren<Rigidbody2D>();
        Assert.All(letters, l => Assert.Equal(RigidbodyType2D.Static, l.bodyType));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Fire"));

        Vector3 ball = launcher.GetLoadedBall().transform.position;
        Drag(ball, ball + new Vector3(-2, -1.5f));
        Assert.All(letters, l => Assert.Equal(RigidbodyType2D.Dynamic, l.bodyType));
        float flung = Time.time;
        // By 1.1 s after the fling the two fires are back and the explosion sits at the tent's
        // (40, 0). The dialog, fade and load of build index 1 follow by 5 s.
        Scenes.RunTo(flung, 1.1f);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Fire").Length);
        Assert.Equal(new Vector3(40, 0), GameObject.Find("Explosion(Clone)").transform.position);
        Scenes.RunTo(flung, 2);
        Assert.StartsWith("Whoa!", Scenes.Shown(Dialog()));
        Scenes.RunTo(flung, 4.5f);
        Assert.True(Alpha(scaffold.FadeCanvas) > 0.5f);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Scenes.RunTo(flung, 5);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Level_1_throws_the_frightened_cat_to_the_launcher_and_swaps_it_for_a_loaded_one()
    {
        LauncherController launcher = null;
        CatControllerScript cat = null;
        EngineHost.Build(() =>
        {
            launcher = Scenes.LevelWithLauncher();
            // Turning off IsStartLauncher makes the launcher begin empty, which the Null check on
            // GetLoadedBall relies on.
            launcher.GetComponent<LauncherProperties>().IsStartLauncher = false;
            cat = Scenes.Cat(new Vector3(-6, 0), hang: false);
            Level1Choreography level1 = new GameObject("Level1Choreography").AddComponent<Level1Choreography>();
            level1.rubberBallPrefab = Object.FindObjectOfType<FlingyCatsController>().RubberBallPrefab;
            // catStartForce (6, 4) throws the frightened cat rightward toward the launcher at x =
            // 0, so its x velocity must be positive.
            level1.catStartForce = new Vector2(6, 4);
        });
        EngineHost.Frames(2);
        Rigidbody2D body = Scenes.Body(cat).attachedRigidbody;
        Assert.Equal(Emotions.Frightened, cat.Emotion);
        Assert.True(body.velocity.x > 0);
        Assert.Null(launcher.GetLoadedBall());

        GameObject bar = GameManager.getDescendant(launcher.gameObject, "Handlebar");
        // The contact carries the cat's own velocity, and after three frames the cat is gone and a
        // loaded ball takes its place. The test uses `cat == null` because Unity's overloaded
        // equality reports destroyed objects as null.
        EngineHost.Touch(Scenes.Body(cat), bar.GetComponent<Collider2D>(), body.velocity);
        EngineHost.Frames(3);
        float swapped = Time.time;
        Assert.True(cat == null);
        Assert.NotNull(launcher.GetLoadedBall());
        Assert.NotNull(bar.GetComponent<HandleBarCollision>().catControllerScript);
        Assert.True(Object.FindObjectOfType<CameraBounds>().enabled);
        // About 4.1 s after the swap the camera bounds are turned off and the level's first line
        // is shown.
        Scenes.RunTo(swapped, 4.1f);
        Assert.False(Object.FindObjectOfType<CameraBounds>().enabled);
        Assert.Equal("Wow. That was lucky.", Dialog().statement);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_transition_scene_frightens_its_cat_then_scares_it_and_goes_on_to_the_next_level()
    {
        // Lists the build's scenes in order, so the transition scene's next scene is 03Courage01.
        EngineHost.Reset("Courage_01", "TransitionScene", "03Courage01");
        CatControllerScript cat = null;
        TransitionSceneChoreography transition = null;
        // The handler builds the transition scene's contents only when that scene loads and
        // ignores every other load.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "TransitionScene")
            {
                return;
            }
            Scenes.LevelWithLauncher();
            cat = Scenes.Cat(new Vector3(-5, 0));
            cat.CatScaredMeow = Level.Sound("ScaredMeow");
            transition = new GameObject("Transition").AddComponent<TransitionSceneChoreography>();
        };
        GameManager.LoadScene(GameManager.GameScenes.TransitionScene);
        EngineHost.Frames(2);
        Assert.Equal(Emotions.Frightened, cat.Emotion);
        // The scared meow plays exactly once, from the head's AudioSource.
        Assert.Equal(new[] { "ScaredMeow" }, EngineHost.Played(cat.head.GetComponent<AudioSource>()).Select(c => c.name));
        // By 0.6 s the cat has gone from frightened to scared and the choreography has disabled
        // itself.
        Scenes.RunTo(0, 0.6f);
        Assert.Equal(Emotions.Scared, cat.Emotion);
        Assert.False(transition.enabled);

        Object.FindObjectOfType<LevelEndScript>().goToNextScene();
        EngineHost.Frame();
        Assert.Equal("03Courage01", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_demo_end_says_its_lines_then_when_the_balls_run_out_posts_the_score_and_shows_the_register_panel()
    {
        SpawnerScript spawner = null;
        GameObject register = null;
        EngineHost.Build(() =>
        {
            Scenes.LevelWithLauncher();
            register = Level.Child(GameObject.Find("ScoreCanvas"), "RegisterPanel");
            register.SetActive(false);
            spawner = new GameObject("Spawner").AddComponent<SpawnerScript>();
            spawner.ObjectToSpawn = EngineHost.Prefab("Crate");
            new GameObject("DemoEnd").AddComponent<DemoEndChoreography>();
        });
        EngineHost.Frame();
        // Faster typing and a short hold fit the opening lines into 3 s.
        Dialog().lettersPerSecond = 200;
        Dialog().holdTimeAfterStatement = 0.2f;
        List<bool> spawning = new List<bool>();
        // spawning records spawner.enabled at the start of each line, so only the fourth line,
        // "Good luck!", begins with the spawner on.
        List<string> lines = Lines(3, () => spawning.Add(spawner.enabled));
        Assert.Equal("Good luck!", lines[3]);
        Assert.Equal(new[] { false, false, false, true }, spawning);

        // Running out of balls brings exactly one closing line within 4.2 s. It also brings
        // PreSuccess, a disabled launcher, a stopped spawner and, eventually, a posted high score.
        GameManager.numBalls = 0;
        Assert.Equal(new[] { "That's it! Let's see how we did!" }, Lines(4.2f));
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        Assert.True(Object.FindObjectOfType<LauncherController>().launcherDisabled);
        Assert.False(spawner.enabled);
        Assert.True(EngineHost.RunUntil(() => GameManager.highScore != null));
        Assert.False(register.activeSelf);
        // The register panel stays hidden when the score arrives and appears only within the next
        // 300 frames.
        EngineHost.Frames(5 * 60);
        Assert.True(register.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_victory_credits_wait_for_a_player_then_roll_round_and_round()
    {
        EngineHost.Build(() =>
        {
            Scenes.Stage();
            new GameObject("Credits").AddComponent<VictoryCreditsChoreography>();
        });
        // With no cat in the stage the credits wait, so after 30 frames the panel is still hidden.
        EngineHost.Frames(30);
        Assert.False(Dialog().gameObject.activeSelf);

        EngineHost.Build(() => Scenes.Cat(Vector3.zero));
        Dialog().lettersPerSecond = 1000;
        Dialog().holdTimeAfterStatement = 0.05f;
        List<string> lines = Lines(12);
        Assert.Equal("Thank you for playing Flingy Cat!", lines[0]);
        Assert.Equal("Flingy Cat, Copyright 2021, RalneTia LLC", lines[47]);
        Assert.Equal(lines[0], lines[48]);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_trapped_cat_calls_for_help_lets_go_lands_in_the_cart_and_thanks_its_rescuer()
    {
        // With no gravity, the cats and the cart stay where they are placed until a test moves or
        // touches them.
        Physics2D.gravity = Vector2.zero;
        CatControllerScript cat = null;
        Text text = null;
        GameObject cart = null;
        EngineHost.Build(() =>
        {
            Scenes.Stage();
            text = Scenes.SpeechCanvas();
            Scenes.Cat(new Vector3(-3, 0));
            cat = Scenes.ComputerCat(new Vector3(2, 4), PlayerControllerScript.AICats.Courage3RescueCat);
            cart = Scenes.Bar("MineCart", new Vector3(2, 0));
        });
        EngineHost.Frames(20);
        Assert.StartsWith("HELP!", text.text);
        Assert.True(text.transform.parent.gameObject.activeSelf);
        // While it calls for help, the upper-left camera follows the rescue cat's head.
        Assert.Same(cat.head, GameObject.FindGameObjectWithTag("UpperLeftCamera").GetComponent<FollowPlayer>().objectToFollow);
        // Timeline: the plea shows by 6.5 s, a scream by 18 s while it still holds its bar, and it
        // has let go by 18.7 s.
        Scenes.RunTo(0, 6.5f);
        Assert.Equal("I can't hang on much longer! Please help me!!", text.text);
        Scenes.RunTo(0, 18);
        Assert.StartsWith("AAAA", text.text);
        Assert.NotNull(cat.ConnectedHandleBar);
        Scenes.RunTo(0, 18.7f);
        Assert.Null(cat.ConnectedHandleBar);

        // The downward contact stands for the fall into the cart at (2, 0).
        EngineHost.Touch(Scenes.Body(cat), cart.GetComponent<Collider2D>(), new Vector2(0, -1));
        PlayerControllerScript buttons = cat.GetComponent<PlayerControllerScript>();
        Scenes.RunTo(0, 20);
        Assert.Same(cart, cat.ConnectedHandleBar);
        Assert.Equal(("", false), (text.text, text.transform.parent.gameObject.activeSelf)); // the scream is cut off
        // By 21.15 s the thanks is being typed and the cat presses left. At 21.45 s it presses
        // right, so it alternates the two buttons.
        Scenes.RunTo(0, 21.15f);
        Assert.Equal("Oh ", text.text);
        Assert.Equal((true, false), (buttons.PressingLeftButton, buttons.PressingRightButton));
        Scenes.RunTo(0, 21.45f);
        Assert.Equal((false, true), (buttons.PressingLeftButton, buttons.PressingRightButton));
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>A trapeze cat hanging at (0, 4), a free bar up and to its right (and a spare one
    /// if given), and player 1.</summary>
    CatControllerScript Trapeze(Vector2 velocity, out GameObject target, Vector3? spare = null)
    {
        Physics2D.gravity = Vector2.zero;
        CatControllerScript cat = null;
        GameObject bar = null;
        EngineHost.Build(() =>
        {
            Scenes.Stage();
            Scenes.Cat(new Vector3(-5, 0));
            cat = Scenes.ComputerCat(new Vector3(0, 4), PlayerControllerScript.AICats.TrapezeCat);
            bar = Scenes.Bar("Trapeze", new Vector3(2.3f, 6.9f));
            if (spare != null)
            {
                Scenes.Bar("Spare", spare.Value);
            }
        });
        EngineHost.Frames(3);
        Scenes.Move(cat, velocity);
        EngineHost.Frames(2);
        target = bar;
        return cat;
    }

    [Theory]
    [InlineData(1, false, true)]
    [InlineData(-1, true, false)]
    public void The_trapeze_cat_pumps_its_swing_while_the_bar_is_out_of_reach(float speed, bool left, bool right)
    {
        // Moving right (speed 1) it presses right, and moving left it presses left. In both cases
        // it keeps its bar, because at these speeds the bar is not in reach.
        CatControllerScript cat = Trapeze(new Vector2(speed, 0), out _);
        PlayerControllerScript buttons = cat.GetComponent<PlayerControllerScript>();
        Assert.Equal((left, right), (buttons.PressingLeftButton, buttons.PressingRightButton));
        Assert.NotNull(cat.ConnectedHandleBar);
    }

    [Fact]
    public void The_trapeze_cat_lets_go_when_its_path_meets_a_free_bar_and_catches_it()
    {
        // At speed 3 the cat has already let go. The contact moving right then stands for reaching
        // the bar.
        CatControllerScript cat = Trapeze(new Vector2(3, 0), out GameObject target);
        Assert.Null(cat.ConnectedHandleBar);
        EngineHost.Touch(Scenes.Body(cat), target.GetComponent<Collider2D>(), new Vector2(1, 0));
        EngineHost.Frames(2);
        Assert.Same(target, cat.ConnectedHandleBar);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(0, 2, true)]
    [InlineData(-9.81f, 7.5f, false)]
    public void A_trapeze_cat_in_the_air_jumps_only_when_its_path_passes_under_the_bar(float gravity, float rise, bool jumps)
    {
        // The theory changes gravity and rise together. With no gravity and a rise of 2 the cat
        // jumps; with -9.81 and a rise of 7.5 it does not.
        CatControllerScript cat = Trapeze(new Vector2(3, 0), out _);
        Physics2D.gravity = new Vector2(0, gravity);
        Scenes.Move(cat, new Vector2(3, rise));
        EngineHost.Frames(2);
        Assert.Equal(jumps, cat.GetComponent<PlayerControllerScript>().PressingJumpButton);
    }

    [Fact]
    public void A_trapeze_cat_gives_up_a_bar_another_cat_takes_for_a_farther_free_one()
    {
        // A spare bar at (-2.8, 7.45) lies to the left. Another cat is forced onto the target, and
        // the trapeze cat moving left lets go.
        CatControllerScript cat = Trapeze(Vector2.zero, out GameObject taken, new Vector3(-2.8f, 7.45f));
        EngineHost.Build(() => taken.GetComponent<HandleBarCollision>().ForceConnectCat(Scenes.Cat(new Vector3(2.3f, 6), hang: false).gameObject));
        Scenes.Move(cat, new Vector2(-3, 0));
        EngineHost.Frames(3);
        Assert.Null(cat.ConnectedHandleBar);
    }

    [Fact]
    public void A_trapeze_cat_that_misses_the_bar_dies()
    {
        CatControllerScript cat = Trapeze(new Vector2(3, 0), out _);
        Assert.Null(cat.ConnectedHandleBar);
        // 245 frames after missing, the cat has been destroyed.
        EngineHost.Frames(4 * 60 + 5);
        Assert.True(cat == null);
    }
}
