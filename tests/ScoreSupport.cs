using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using ScoreServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The score server stand-in for the whole test run. GameManager reads SCORE_SERVER_URL once, in
/// its static initializer, so the server starts as the test assembly loads, before any test can
/// touch GameManager. A test that needs a clean slate or the server down restarts it at the same
/// address.
/// </summary>
public static class ScoreServerForTests
{
    static int port;

    public static InMemoryScoreServer Server { get; private set; }

    [ModuleInitializer]
    internal static void EnsureStarted()
    {
        if (Server == null)
        {
            Server = InMemoryScoreServer.Start();
            port = new Uri(Server.Url).Port;
            Environment.SetEnvironmentVariable("SCORE_SERVER_URL", Server.Url);
        }
    }

    /// <summary>An empty server at the game's address.</summary>
    public static InMemoryScoreServer Fresh()
    {
        Server.Dispose();
        return Server = InMemoryScoreServer.Start(port);
    }

    /// <summary>Runs the action with nothing listening at the game's address, then starts an
    /// empty server there again.</summary>
    public static void WhileDown(Action action)
    {
        Server.Dispose();
        try
        {
            action();
        }
        finally
        {
            Server = InMemoryScoreServer.Start(port);
        }
    }

    public static List<JObject> Copy(List<JObject> records)
    {
        lock (records)
        {
            return new List<JObject>(records);
        }
    }
}

/// <summary>The panels the score scripts look up, built as the scenes hold them.</summary>
public static class ScorePanels
{
    public static TextMeshProUGUI Text(GameObject parent, string name, string text = "")
    {
        GameObject go = Level.Child(parent, name);
        go.AddComponent<RectTransform>();
        TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return tmp;
    }

    static GameObject Panel(GameObject parent, string name)
    {
        GameObject panel = Level.Child(parent, name);
        panel.AddComponent<RectTransform>();
        panel.AddComponent<Image>();
        return panel;
    }

    /// <summary>The spinner panel, hidden until something loads.</summary>
    public static GameObject Spinner(GameObject canvas)
    {
        GameObject spinner = Panel(canvas, "LoadingSpinnerPanel");
        Panel(spinner, "LoadingSpinnerImage").AddComponent<LoadingSpinnerImageScript>();
        spinner.SetActive(false);
        return spinner;
    }

    /// <summary>The leaderboard panel, hidden: its content holds the hidden row template
    /// (place, name and score texts) and the rows; its close button restarts or unpauses.</summary>
    public static LeaderboardScript LeaderboardPanel(GameObject canvas)
    {
        GameObject panel = Panel(canvas, "LeaderboardPanel");
        GameObject content = Level.Child(panel, "Content");
        GameObject template = Level.Child(content, "ContentTemplate");
        Text(template, "PlaceText");
        Text(template, "NameText");
        Text(template, "LBScoreText");
        template.SetActive(false);
        GameObject close = Level.Child(panel, "CloseLeaderboardButton");
        close.AddComponent<RestartGameScript>();
        close.AddComponent<CloseLeaderboardButtonScript>();
        LeaderboardScript board = content.AddComponent<LeaderboardScript>();
        board.contentTemplate = template;
        panel.SetActive(false);
        return board;
    }

    /// <summary>The rows the leaderboard shows, each "place name score".</summary>
    public static List<string> Rows(LeaderboardScript board)
    {
        List<string> texts = new List<string>();
        foreach (GameObject item in GameManager.GetSelfAndAllChildren(board.gameObject, true))
        {
            TextMeshProUGUI text = item.GetComponent<TextMeshProUGUI>();
            if (text != null && item.activeInHierarchy)
            {
                texts.Add(text.text);
            }
        }
        List<string> rows = new List<string>();
        for (int i = 0; i + 2 < texts.Count; i += 3)
        {
            rows.Add(texts[i] + " " + texts[i + 1] + " " + texts[i + 2]);
        }
        return rows;
    }
}
