/*
 * Main drives one level from outside the game in a fixed order, and each step relies on the frames
 * run before it: the server address is published, the world is reset and built, then input and
 * contacts are fed in with frames run between them. The helpers turn world points into screen
 * pixels for SetMouse and find colliders by object name, so they depend on the MainCamera tag and
 * on the names Level gives.
 */
using System;
using ScoreServer;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the host's part for one level. It starts the score server stand-in, builds the
/// level, runs frames, drags the launcher's ball back and lets go, delivers the contacts the
/// flight meets (the coin, the win trigger, the goal's handlebar), taps through the end screen
/// and prints what the game's scripts made of it.
/// </summary>
public static class Program
{
    /// <summary>
    /// WorldToViewportPoint gives 0 to 1 across the view, and this scales it to pixels: a point at
    /// the camera's centre maps to (0.5, 0.5), which is half the screen width and half the height.
    /// </summary>
    static Vector2 Screen(Vector3 world) { return Camera.main.WorldToViewportPoint(world) * new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height); }

    static Collider2D ColliderOf(string name) { return GameObject.Find(name).GetComponent<Collider2D>(); }

    static Collider2D GoalBar() { return GameManager.getDescendant(GameObject.Find("Goal"), "Handlebar").GetComponent<Collider2D>(); }

    /// <summary>
    /// The press and the release happen on separate frames at the screen's corner, so the button is
    /// seen going down and then coming up.
    /// </summary>
    static void Tap()
    {
        EngineHost.SetMouse(Vector2.zero, true);
        EngineHost.Frame();
        EngineHost.SetMouse(Vector2.zero, false);
        EngineHost.Frame();
    }

    public static void Main()
    {
        using InMemoryScoreServer server = InMemoryScoreServer.Start();
        Environment.SetEnvironmentVariable("SCORE_SERVER_URL", server.Url);
        EngineHost.Reset("01Gratitude01", "01Gratitude02");
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name);
        EngineHost.Build(Level.Build);
        // Ten frames let every script get its Start before the loaded ball is asked for.
        EngineHost.Frames(10);

        LauncherController launcher = GameObject.FindObjectOfType<LauncherController>();
        GameObject ball = launcher.GetLoadedBall();
        Console.WriteLine("Loaded " + ball.name + "; lives " + GameManager.numBalls + ", level " + GameManager.levelState);

        Vector3 start = ball.transform.position;
        EngineHost.SetMouse(Screen(start), true);
        EngineHost.Frame();
        // The drag moves in ten equal steps of (-0.2, -0.15) and reaches (-2, -1.5) from the ball
        // on the last step, where the button is then released.
        for (int i = 1; i <= 10; i++)
        {
            EngineHost.SetMouse(Screen(start + new Vector3(-0.2f, -0.15f) * i), true);
            EngineHost.Frame();
        }
        EngineHost.SetMouse(Screen(start + new Vector3(-2, -1.5f)), false);
        EngineHost.Frames(2);
        Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
        Console.WriteLine("Flung: velocity " + body.velocity + "; lives " + GameManager.numBalls);

        EngineHost.Frames(20);
        EngineHost.Touch(ball.GetComponent<Collider2D>(), ColliderOf("Coin"), body.velocity);
        EngineHost.Frames(5);
        Console.WriteLine("Coin touched: coins " + GameManager.numCoins);

        EngineHost.Touch(ball.GetComponent<Collider2D>(), ColliderOf("WinTrigger"));
        EngineHost.Frame();
        Console.WriteLine("In the win trigger: level " + GameManager.levelState);
        EngineHost.Touch(ball.GetComponent<Collider2D>(), GoalBar(), body.velocity);
        EngineHost.Frames(3);
        CatControllerScript cat = GoalBar().GetComponent<HandleBarCollision>().catControllerScript;
        Console.WriteLine("The ball turned into a cat holding the goal's handlebar: " + (cat != null));
        EngineHost.Touch(GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Collider2D>(), ColliderOf("WinTrigger"), default(Vector2), EngineHost.Contact.Stay);
        EngineHost.Frame();
        Console.WriteLine("Level " + GameManager.levelState + "; score " + GameManager.GetPlayerScore());

        // Waits at most RunUntil's default ten seconds for the server to hold level stats and for
        // loading to end, before the extra frames run.
        EngineHost.RunUntil(() => server.LevelStats.Count > 0 && !GameManager.loading);
        // 120 frames at the default 1/60 second make two seconds of game time.
        EngineHost.Frames(120);
        Console.WriteLine("Lives after the extra ball: " + GameManager.numBalls + "; coins " + GameManager.numCoins + "; score " + GameManager.GetPlayerScore());
        lock (server.LevelStats)
        {
            Console.WriteLine("Level stats on the score server: " + server.LevelStats[0].ToString(Newtonsoft.Json.Formatting.None));
        }

        Tap();
        Console.WriteLine("Next scene: " + SceneManager.GetActiveScene().name + " (build index " + SceneManager.GetActiveScene().buildIndex + ")");
        if (EngineHost.Errors.Count > 0)
        {
            Console.WriteLine("Script errors: " + string.Join(Environment.NewLine, EngineHost.Errors));
        }
    }
}
