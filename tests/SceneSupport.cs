using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The objects the dialog and scripted scenes hold, under the names their scripts look up: the
/// speech panel under the ScoreCanvas, cats in the scene, the intro's panels.
/// </summary>
public static class Scenes
{
    /// <summary>A cat with a face for each mouth shape too, named for it ("Vowel", "Th", ...).</summary>
    public static CatObject Talker(bool isPlayer1 = true)
    {
        CatObject look = Level.Tabby(isPlayer1);
        foreach (Talking talking in Enum.GetValues(typeof(Talking)))
        {
            look.Heads.Add(new CatHead { HeadSprite = Level.Sprite(talking.ToString()), talking = talking });
        }
        return look;
    }

    /// <summary>A free handlebar fixed to an anchor of the given name.</summary>
    public static GameObject Bar(string anchorName, Vector3 position)
    {
        GameObject anchor = new GameObject(anchorName);
        anchor.transform.position = position;
        anchor.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        GameObject bar = Level.Handlebar();
        bar.tag = "Handlebar";
        bar.transform.parent = anchor.transform;
        bar.transform.localPosition = Vector3.zero;
        bar.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        bar.GetComponent<HandleBarCollision>().Anchor = anchor;
        return bar;
    }

    /// <summary>A cat in the scene (the cat prefab's copy), optionally with chatter, hanging from
    /// a bar of its own unless it is flying.</summary>
    public static CatControllerScript Cat(Vector3 position, CatObject look = null, bool chatter = false, bool hang = true)
    {
        GameObject cat = UnityEngine.Object.Instantiate(Level.CatPrefab(look ?? Talker()), position, Quaternion.identity);
        if (chatter)
        {
            cat.AddComponent<CharacterDialog>().RandomStatements = new List<string>();
        }
        if (hang)
        {
            Bar("Perch", position + new Vector3(0, 1)).GetComponent<HandleBarCollision>().ForceConnectCat(cat);
        }
        return cat.GetComponent<CatControllerScript>();
    }

    /// <summary>A computer cat, thought for by its PlayerControllerScript.</summary>
    public static CatControllerScript ComputerCat(Vector3 position, PlayerControllerScript.AICats kind)
    {
        CatControllerScript cat = Cat(position, Talker(false));
        cat.GetComponent<PlayerControllerScript>().AICat = kind;
        return cat;
    }

    public static T Ui<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = Level.Child(parent, name);
        child.AddComponent<RectTransform>();
        return child.AddComponent<T>();
    }

    /// <summary>The speech panel, hidden until a line is said, with its text, head and hat.</summary>
    public static DialogScript DialogPanel(GameObject canvas)
    {
        Image panel = Ui<Image>(canvas, "DialogPanel");
        panel.color = new Color(0, 0, 0, 200f / 255f);
        Ui<TextMeshProUGUI>(panel.gameObject, "DialogText");
        GameObject head = Ui<Image>(panel.gameObject, "HeadPanel").gameObject;
        Ui<Image>(head, "HeadImage");
        Ui<Image>(head, "HatImage");
        DialogScript dialog = panel.gameObject.AddComponent<DialogScript>();
        dialog.statement = "";
        dialog.catDialogM = EngineHost.SilentClip("M", 0.01f);
        dialog.catDialogA = EngineHost.SilentClip("A", 0.01f);
        dialog.catDialogE = EngineHost.SilentClip("E", 0.01f);
        dialog.catDialogO = EngineHost.SilentClip("O", 0.01f);
        dialog.WaterBossSprites = Enumerable.Range(0, 10).Select(i => Level.Sprite("Boss" + i)).ToList();
        panel.gameObject.SetActive(false);
        return dialog;
    }

    /// <summary>What a dialog scene holds at least: the pointer input, a camera and the
    /// ScoreCanvas with its speech panel.</summary>
    public static DialogScript Stage()
    {
        new GameObject("FlingyCatsController").AddComponent<FlingyCatsController>();
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        GameObject canvas = new GameObject("ScoreCanvas");
        canvas.AddComponent<AudioSource>();
        return DialogPanel(canvas);
    }

    /// <summary>A level's objects: the cat (with chatter) and ball prefabs, the pointer input, a
    /// launcher, the camera rig and the ScoreCanvas with its speech panel.</summary>
    public static LauncherController LevelWithLauncher()
    {
        GameObject cat = Level.CatPrefab(Talker());
        cat.AddComponent<CharacterDialog>().RandomStatements = new List<string>();
        Level.Controller(Level.BallPrefab(cat), cat);
        LauncherController launcher = Level.Launcher(Vector3.zero);
        Level.CameraHolder(GameManager.getDescendant(launcher.gameObject, "Handlebar"));
        DialogPanel(Level.ScoreCanvas().gameObject);
        return launcher;
    }

    /// <summary>An image that fades: a black canvas over the scene, or the intro's world panel
    /// (hidden, fading in, with its stage text).</summary>
    public static GameObject Fader(string name, bool worldPanel = false)
    {
        GameObject image = new GameObject(name);
        image.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        image.AddComponent<FadeImageScript>().FadeIn = worldPanel;
        if (worldPanel)
        {
            GameObject text = Level.Child(image, "StagePanelText");
            text.AddComponent<TextMeshProUGUI>();
            text.AddComponent<FadeUITextScript>().FadeIn = true;
            image.SetActive(false);
        }
        return image;
    }

    /// <summary>Where computer cats speak: the DialogCanvas's Text and the upper-left camera.</summary>
    public static Text SpeechCanvas()
    {
        GameObject canvas = new GameObject("DialogCanvas");
        GameObject camera = new GameObject("UpperLeftCamera");
        camera.tag = "UpperLeftCamera";
        FollowPlayer follow = camera.AddComponent<FollowPlayer>();
        follow.theCam = camera.AddComponent<Camera>();
        follow.objectToFollow = canvas;
        return Ui<Text>(canvas, "Text");
    }

    /// <summary>Says a line the way the choreographies do.</summary>
    public static void Say(DialogScript dialog, CatControllerScript cat, string statement, bool autoTalk = true)
    {
        if (cat != null)
        {
            dialog.SetCatControllerScript(cat);
        }
        dialog.AutoTalk = autoTalk;
        dialog.gameObject.SetActive(true);
        dialog.statement = statement;
        dialog.statementStartTime = Time.time;
        dialog.DoUpdate();
    }

    public static T Ui<T>(DialogScript dialog, string name) where T : Component
    {
        return GameManager.getDescendant(dialog.gameObject, name).GetComponent<T>();
    }

    public static string Shown(DialogScript dialog) { return Ui<TextMeshProUGUI>(dialog, "DialogText").text; }

    /// <summary>Frames until the given seconds have passed since the time given.</summary>
    public static void RunTo(float since, float seconds)
    {
        while (Time.time < since + seconds)
        {
            EngineHost.Frame();
        }
    }

    public static void Tap()
    {
        EngineHost.SetMouse(Vector2.zero, true);
        EngineHost.Frame();
        EngineHost.SetMouse(Vector2.zero, false);
        EngineHost.Frame();
    }

    public static void Move(CatControllerScript cat, Vector2 velocity)
    {
        foreach (Rigidbody2D body in cat.GetComponentsInChildren<Rigidbody2D>())
        {
            body.velocity = velocity;
        }
    }

    public static Collider2D Body(CatControllerScript cat) { return GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Collider2D>(); }
}
