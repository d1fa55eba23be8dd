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
}
