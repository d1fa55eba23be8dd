using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J34 intro, J35 level 1 opening and transition, J36 demo end and credits, J37 computer cats.</summary>
public class ScriptedSceneTests : GameTest
{
    static float Alpha(GameObject o) { return o.GetComponent<Graphic>().color.a; }

    IntroSceneChoreography Intro()
    {
        IntroSceneChoreography intro = null;
        EngineHost.Build(() =>
        {
            Scenes.LevelWithLauncher(Vector3.zero);
            intro = new GameObject("IntroChoreography").AddComponent<IntroSceneChoreography>();
            intro.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            intro.FadeCanvas = Scenes.Fader("FadeCanvas", false).gameObject;
            intro.FadeCanvas.AddComponent<Canvas>();
            intro.WorldPanel = Scenes.WorldPanel();
            intro.cat = Scenes.Cat(new Vector3(5, 0), chatter: true).gameObject;
        });
        return intro;
    }

    [Fact]
    public void The_intro_turns_input_off_shows_and_fades_the_world_panel_then_goes_on()
    {
        GameManager.sessionId = "";
        IntroSceneChoreography intro = Intro();
        FlingyCatsController input = Object.FindObjectOfType<FlingyCatsController>();
        GameObject text = GameManager.getDescendant(intro.WorldPanel, "StagePanelText");
        EngineHost.Frame();
        Assert.False(input.enabled);
        Assert.NotEqual("", GameManager.sessionId);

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
        Assert.Equal(100, intro.FadeCanvas.GetComponent<Canvas>().sortingOrder);
        Assert.False(input.enabled);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);

        Scenes.RunTo(0, 13.2f);
        Assert.True(input.enabled);
        Assert.Equal("01Gratitude01", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_first_mine_cart_into_the_intro_trigger_stops_and_the_cat_shrieks()
    {
        IntroSceneChoreography intro = Intro();
        List<MineCartRiderScript> carts = new List<MineCartRiderScript>();
        EngineHost.Build(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                GameObject cart = new GameObject("MineCart" + i);
                cart.AddComponent<BoxCollider2D>();
                carts.Add(cart.AddComponent<MineCartRiderScript>());
            }
        });
        EngineHost.Frames(2);

        EngineHost.Touch(intro.GetComponent<Collider2D>(), carts[0].GetComponent<Collider2D>());
        EngineHost.Touch(intro.GetComponent<Collider2D>(), carts[1].GetComponent<Collider2D>());
        EngineHost.Frames(2);

        Assert.Equal(new[] { 0f, -1000f }, carts.Select(c => c.MotorSpeed));
        Assert.Equal(CatControllerScript.Emotions.Frightened, intro.cat.GetComponent<CatControllerScript>().Emotion);
        DialogScript dialog = Object.FindObjectOfType<DialogScript>();
        Assert.Equal("EEEEEK!", dialog.statement);
        Assert.Same(intro.cat.GetComponent<CatControllerScript>(), dialog.GetCatControllerScript());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_title_letters_hang_until_the_first_fling_then_drop_the_tent_explodes_and_scene_1_loads()
    {
        IntroScaffoldScript scaffold = null;
        LauncherController launcher = null;
        EngineHost.Build(() =>
        {
            launcher = Scenes.LevelWithLauncher(Vector3.zero);
            new GameObject("IntroDialog").AddComponent<IntroDialogScript>();
            scaffold = new GameObject("IntroScaffold").AddComponent<IntroScaffoldScript>();
            foreach (string letter in new[] { "F", "L", "I" })
            {
                Level.Part(scaffold.gameObject, letter, new Vector3(letter.Length, 5));
            }
            new GameObject("Tent").transform.position = new Vector3(40, 0);
            for (int i = 0; i < 2; i++)
            {
                new GameObject("Fire").tag = "Fire";
            }
            scaffold.FadeCanvas = Scenes.Fader("FadeCanvas", false).gameObject;
            scaffold.ExplosionObject = EngineHost.Prefab("Explosion", e =>
            {
                e.AddComponent<AudioSource>();
                ExplosionBehavior blast = e.AddComponent<ExplosionBehavior>();
                blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
                blast.TagsToIgnore = new List<string>();
                e.AddComponent<DestroyTimer>().LifeSpan = 0.5f;
            });
        });
        EngineHost.Frames(60);
        List<Rigidbody2D> letters = scaffold.GetComponentsInChildren<Rigidbody2D>().ToList();
        Assert.All(letters, l => Assert.Equal(RigidbodyType2D.Static, l.bodyType));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Fire"));

        Vector3 ball = launcher.GetLoadedBall().transform.position;
        Drag(ball, ball + new Vector3(-2, -1.5f));
        Assert.All(letters, l => Assert.Equal(RigidbodyType2D.Dynamic, l.bodyType));
        float flung = Time.time;
        Scenes.RunTo(flung, 1.1f);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Fire").Length);
        Assert.Equal(new Vector3(40, 0), GameObject.Find("Explosion(Clone)").transform.position);
        Scenes.RunTo(flung, 1.8f);
        Assert.True(Object.FindObjectOfType<IntroDialogScript>().exploded);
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
        Level1Choreography level1 = null;
        EngineHost.Build(() =>
        {
            launcher = Scenes.LevelWithLauncher(Vector3.zero);
            launcher.GetComponent<LauncherProperties>().IsStartLauncher = false;
            cat = Scenes.Cat(new Vector3(-6, 0), hang: false);
            level1 = new GameObject("Level1Choreography").AddComponent<Level1Choreography>();
            level1.rubberBallPrefab = Object.FindObjectOfType<FlingyCatsController>().RubberBallPrefab;
            level1.catStartForce = new Vector2(6, 4);
        });
        EngineHost.Frames(2);
        Rigidbody2D body = GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Rigidbody2D>();
        Assert.Equal(CatControllerScript.Emotions.Frightened, cat.Emotion);
        Assert.True(body.velocity.x > 0);
        Assert.Null(launcher.GetLoadedBall());

        GameObject bar = GameManager.getDescendant(launcher.gameObject, "Handlebar");
        EngineHost.Touch(body.GetComponent<Collider2D>(), bar.GetComponent<Collider2D>(), body.velocity);
        EngineHost.Frames(3);
        float swapped = Time.time;
        Assert.True(cat == null);
        Assert.NotNull(launcher.GetLoadedBall());
        Assert.NotNull(bar.GetComponent<HandleBarCollision>().catControllerScript);
        Assert.True(Object.FindObjectOfType<CameraBounds>().enabled);
        Scenes.RunTo(swapped, 4.1f);
        Assert.False(Object.FindObjectOfType<CameraBounds>().enabled);
        Assert.Equal("Wow. That was lucky.", Object.FindObjectOfType<DialogScript>().statement);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_transition_scene_frightens_its_cat_then_scares_it_and_goes_on_to_the_next_level()
    {
        EngineHost.Reset("Courage_01", "TransitionScene", "03Courage01");
        CatControllerScript cat = null;
        TransitionSceneChoreography transition = null;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "TransitionScene")
            {
                Scenes.LevelWithLauncher(new Vector3(5, 0));
                cat = Scenes.Cat(Vector3.zero);
                cat.CatScaredMeow = Level.Sound("ScaredMeow");
                transition = new GameObject("Transition").AddComponent<TransitionSceneChoreography>();
            }
        };
        GameManager.LoadScene(GameManager.GameScenes.TransitionScene);
        EngineHost.Frames(2);
        Assert.Equal(CatControllerScript.Emotions.Frightened, cat.Emotion);
        Assert.Equal(new[] { "ScaredMeow" }, EngineHost.Played(cat.head.GetComponent<AudioSource>()).Select(c => c.name));

        Scenes.RunTo(0, 0.6f);
        Assert.Equal(CatControllerScript.Emotions.Scared, cat.Emotion);
        Assert.False(transition.enabled);
        Object.FindObjectOfType<LevelEndScript>().goToNextScene();
        EngineHost.Frame();
        Assert.Equal("03Courage01", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.Errors);
    }

    static DialogScript Dialog() { return GameManager.getDescendant(GameObject.Find("ScoreCanvas"), "DialogPanel").GetComponent<DialogScript>(); }

    /// <summary>Each new line the speech panel starts, until the given seconds have passed.</summary>
    static List<string> Lines(float seconds, System.Action<string> onLine = null)
    {
        List<string> lines = new List<string>();
        DialogScript dialog = Dialog();
        for (float end = Time.time + seconds; Time.time < end; EngineHost.Frame())
        {
            if (dialog.gameObject.activeSelf && (lines.Count == 0 || lines[lines.Count - 1] != dialog.statement))
            {
                lines.Add(dialog.statement);
                onLine?.Invoke(dialog.statement);
            }
        }
        return lines;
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
        Dialog().lettersPerSecond = 200;
        Dialog().holdTimeAfterStatement = 0.2f;

        List<bool> spawning = new List<bool>();
        List<string> lines = Lines(3, line => spawning.Add(spawner.enabled));
        Assert.Equal(4, lines.Count);
        Assert.Equal("Good luck!", lines[3]);
        Assert.Equal(new[] { false, false, false, true }, spawning);

        GameManager.numBalls = 0;
        Assert.Equal(new[] { "That's it! Let's see how we did!" }, Lines(4.2f));
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        Assert.True(Object.FindObjectOfType<LauncherController>().launcherDisabled);
        Assert.False(spawner.enabled);
        Assert.True(EngineHost.RunUntil(() => GameManager.highScore != null));
        Assert.False(register.activeSelf);
        EngineHost.Frames(5 * 60);
        Assert.True(register.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_victory_credits_wait_for_a_player_then_roll_round_and_round()
    {
        EngineHost.Build(() => Scenes.Stage());
        EngineHost.Build(() => new GameObject("Credits").AddComponent<VictoryCreditsChoreography>());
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
        GameObject camera = GameObject.FindGameObjectWithTag("UpperLeftCamera");
        EngineHost.Frames(20);
        Assert.StartsWith("HELP!", text.text);
        Assert.True(text.transform.parent.gameObject.activeSelf);
        Assert.Same(cat.head, camera.GetComponent<FollowPlayer>().objectToFollow);

        Scenes.RunTo(0, 6.5f);
        Assert.Equal("I can't hang on much longer! Please help me!!", text.text);
        Scenes.RunTo(0, 18);
        Assert.StartsWith("AAAA", text.text);
        Assert.NotNull(cat.ConnectedHandleBar);
        Scenes.RunTo(0, 18.7f);
        Assert.Null(cat.ConnectedHandleBar);

        EngineHost.Touch(GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Collider2D>(), cart.GetComponent<Collider2D>(), new Vector2(0, -1));
        PlayerControllerScript buttons = cat.GetComponent<PlayerControllerScript>();
        Scenes.RunTo(0, 21.15f);
        Assert.Same(cart, cat.ConnectedHandleBar);
        Assert.StartsWith("Oh my gosh!", text.text);
        Assert.Equal((true, false), (buttons.PressingLeftButton, buttons.PressingRightButton));
        Scenes.RunTo(0, 21.45f);
        Assert.Equal((false, true), (buttons.PressingLeftButton, buttons.PressingRightButton));
        Assert.Empty(EngineHost.Errors);
    }

    CatControllerScript Trapeze(out GameObject from, out GameObject to)
    {
        Physics2D.gravity = Vector2.zero;
        CatControllerScript cat = null;
        GameObject target = null;
        EngineHost.Build(() =>
        {
            Scenes.Stage();
            Scenes.Cat(new Vector3(-5, 0));
            cat = Scenes.ComputerCat(new Vector3(0, 4), PlayerControllerScript.AICats.TrapezeCat);
            target = Scenes.Bar("Trapeze", new Vector3(2.3f, 6.9f));
        });
        EngineHost.Frames(3);
        from = cat.ConnectedHandleBar;
        to = target;
        return cat;
    }

    [Theory]
    [InlineData(1, false, true)]
    [InlineData(-1, true, false)]
    public void The_trapeze_cat_pumps_its_swing_while_the_bar_is_out_of_reach(float speed, bool left, bool right)
    {
        CatControllerScript cat = Trapeze(out _, out _);
        Scenes.Move(cat, new Vector2(speed, 0));
        EngineHost.Frame();
        PlayerControllerScript buttons = cat.GetComponent<PlayerControllerScript>();
        Assert.Equal((left, right), (buttons.PressingLeftButton, buttons.PressingRightButton));
        Assert.NotNull(cat.ConnectedHandleBar);
    }

    [Fact]
    public void The_trapeze_cat_lets_go_when_its_path_meets_a_free_bar_and_takes_the_next_one_from_there()
    {
        CatControllerScript cat = Trapeze(out GameObject from, out GameObject to);
        Scenes.Move(cat, new Vector2(3, 0));
        EngineHost.Frames(2);
        Assert.Null(cat.ConnectedHandleBar);

        EngineHost.Touch(GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Collider2D>(), to.GetComponent<Collider2D>(), new Vector2(1, 0));
        EngineHost.Frames(2);
        Assert.Same(to, cat.ConnectedHandleBar);
        Assert.Null(from.GetComponent<HandleBarCollision>().catControllerScript);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_trapeze_cat_that_misses_the_bar_dies()
    {
        CatControllerScript cat = Trapeze(out _, out _);
        Scenes.Move(cat, new Vector2(3, 0));
        EngineHost.Frames(2);
        Assert.Null(cat.ConnectedHandleBar);
        EngineHost.Frames(4 * 60 + 5);
        Assert.True(cat == null);
    }
}
