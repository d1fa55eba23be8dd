using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The objects the carnival and water boss scenes add to a level: the speech and decision panels
/// under ScoreCanvas, a cat hanging from a fixed handlebar, and a booth with its launcher.
/// </summary>
public static class Carnival
{
    /// <summary>The decision panel: its question and the one "Button" it clones per choice.</summary>
    public static DecisionScript DecisionPanel(GameObject canvas)
    {
        Image panel = Scenes.Ui<Image>(canvas, "DecisionPanel");
        Scenes.Ui<TextMeshProUGUI>(panel.gameObject, "DecisionText");
        Button button = Scenes.Ui<Button>(panel.gameObject, "Button");
        Scenes.Ui<TextMeshProUGUI>(button.gameObject, "ButtonText");
        DecisionScript decision = panel.gameObject.AddComponent<DecisionScript>();
        panel.gameObject.SetActive(false);
        return decision;
    }

    /// <summary>Clicks the panel's button showing this choice, as the UI would.</summary>
    public static void Click(DecisionScript panel, string choice)
    {
        panel.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>().text == choice).onClick.Invoke();
    }

    /// <summary>A cat from Level.CatPrefab holding a handlebar fixed to a post (or to the holder given).</summary>
    public static CatControllerScript HangingCat(GameObject catPrefab, Vector3 position, GameObject holder = null)
    {
        GameObject post = holder ?? new GameObject("Post");
        if (holder == null)
        {
            post.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        }
        GameObject bar = Level.Handlebar();
        bar.transform.parent = post.transform;
        bar.transform.position = position + new Vector3(0, 1);
        bar.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        bar.GetComponent<HandleBarCollision>().Anchor = post;
        GameObject cat = UnityEngine.Object.Instantiate(catPrefab, position, Quaternion.identity);
        bar.GetComponent<HandleBarCollision>().ForceConnectCat(cat);
        return cat.GetComponent<CatControllerScript>();
    }

    /// <summary>A booth: the launcher, camera and canvas of a level with the two panels, and a carney
    /// (not player 1, not killed by a ball) that the given choreography is joined to.</summary>
    public static T Booth<T>(Action<GameObject> extra = null) where T : MonoBehaviour
    {
        T game = null;
        EngineHost.Build(() =>
        {
            GameObject cat = Level.CatPrefab();
            GameObject ball = Level.BallPrefab(cat);
            Level.Controller(ball, cat);
            LauncherController launcher = Level.Launcher(Vector3.zero);
            Level.CameraHolder(GameManager.getDescendant(launcher.gameObject, "Handlebar"));
            GameObject canvas = Level.ScoreCanvas().gameObject;
            Scenes.DialogPanel(canvas);
            DecisionPanel(canvas);
            CatControllerScript carney = HangingCat(Level.CatPrefab(Level.Tabby(false)), new Vector3(8, 1));
            carney.canDieWhenHit = false;
            game = new GameObject(typeof(T).Name).AddComponent<T>();
            typeof(T).GetField("carneyCat").SetValue(game, carney.gameObject);
            extra?.Invoke(game.gameObject);
        });
        return game;
    }

    /// <summary>Runs frames until the condition holds or the game time given has passed.</summary>
    public static bool Until(Func<bool> condition, float seconds = 30)
    {
        float end = Time.time + seconds;
        while (!condition() && Time.time < end)
        {
            EngineHost.Frame();
        }
        return condition();
    }

    public static GameObject Panel(string name) { return GameManager.getDescendant(GameObject.Find("ScoreCanvas"), name); }

    public static string Said() { return Panel("DialogPanel").GetComponent<DialogScript>().statement; }
}
