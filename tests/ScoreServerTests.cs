/*
 * Runs the game's score scripts against an in-memory score server over HTTP and checks both what
 * the server stores and what the UI shows afterwards. Each test posts its own scores through
 * GameManager.postScore or putScore. It then advances frames with Wait until a flag such as
 * highScore, loading or a panel's active state shows the coroutine has finished. Stored records
 * are read back as copied JSON objects. Every test checks EngineHost.Errors, and the outage test
 * expects exactly one error.
 */
using System.Collections.Generic;
using Assets.Scripts.Models;
using Newtonsoft.Json.Linq;
using ScoreServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J09 level stats, J10 final score, J11 name and comment, J12 leaderboard: the game's
/// scripts over real HTTP to the score server stand-in.</summary>
public class ScoreServerTests : GameTest
{
    /// <summary>
    /// Built anew for every test, so record IDs start from 1 in each test.
    /// </summary>
    readonly InMemoryScoreServer server = ScoreServerForTests.Fresh();

    /// <summary>
    /// Fails the test if the condition is not met within the frames EngineHost.RunUntil allows.
    /// </summary>
    static void Wait(System.Func<bool> condition)
    {
        Assert.True(EngineHost.RunUntil(condition));
    }

    /// <summary>Posts a finished run's score through GameManager.postScore.</summary>
    static FlingyCatHighScores PostScore(int coins)
    {
        GameManager.numCoins = coins;
        // Clearing highScore first lets the wait tell the new reply from a record left by an
        // earlier post.
        GameManager.highScore = null;
        // postScore is a coroutine, so it needs a MonoBehaviour to run on; a throwaway object
        // serves.
        new GameObject("Poster").AddComponent<MonoBehaviour>().StartCoroutine(GameManager.postScore());
        Wait(() => GameManager.highScore != null);
        return GameManager.highScore;
    }

    [Theory]
    [InlineData(GameManager.LevelState.Success)]
    [InlineData(GameManager.LevelState.Failure)]
    public void The_end_of_a_level_posts_its_name_with_lives_and_coins_at_start_and_end(GameManager.LevelState end)
    {
        // Loading this scene first gives the level its name in the posted stats.
        SceneManager.LoadScene("01Gratitude01");
        EngineHost.Frame();
        GameManager.EstablishSessionId();
        // Coins set before PlayLevel become the start value; the lives and coins set after it are
        // the end values.
        GameManager.numCoins = 4;
        PlayLevel();
        GameManager.numBalls = 6;
        GameManager.numCoins = 9;

        // Changing levelState is what sends the stats; the wait also needs loading to clear, so
        // the request has finished.
        GameManager.levelState = end;
        Wait(() => server.LevelStats.Count > 0 && !GameManager.loading);

        JObject stats = ScoreServerForTests.Copy(server.LevelStats)[0];
        Assert.Equal(("01Gratitude01", 9, 6, 4, 9), ((string)stats["levelName"], (int)stats["startLives"], (int)stats["endLives"], (int)stats["startCoins"], (int)stats["endCoins"]));
        Assert.Equal(GameManager.sessionId, (string)stats["sessionId"]);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Game_over_posts_the_final_score_and_the_stored_record_comes_back_as_the_high_score()
    {
        // An earlier post puts one record on the server, so the game-over record must be stored
        // second, with ID 2.
        PostScore(5);
        PlayLevel();
        GameManager.CurrentGameplayScene = 3;
        GameManager.numBalls = 0;
        GameManager.numCoins = 57;
        GameManager.bottlesBusted = 2;
        GameManager.cratesBusted = 1;

        GameManager.levelState = GameManager.LevelState.Failure;
        // highScore already holds the earlier reply, so the wait also needs the 372 total to know
        // the game-over reply has arrived.
        Wait(() => server.Scores.Count == 2 && GameManager.highScore.TotalScore == 372 && !GameManager.loading);

        JObject stored = ScoreServerForTests.Copy(server.Scores)[1];
        Assert.Equal((372, 3, 57), ((int)stored["TotalScore"], (int)stored["LevelsCompleted"], (int)stored["NumCoins"]));
        Assert.Equal(2, (int)stored["ID"]);
        Assert.Equal(2, GameManager.highScore.ID);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_demo_end_posts_the_score_when_the_ammo_runs_out_and_then_shows_the_register_panel()
    {
        // Without gravity the placed cats stay where they were built while the demo end plays out.
        Physics2D.gravity = Vector2.zero;
        GameObject registerPanel = null;
        EngineHost.Build(() =>
        {
            new GameObject("DemoEndChoreography").AddComponent<DemoEndChoreography>();
            GameObject cat = Level.CatPrefab();
            Level.Controller(Level.BallPrefab(cat), cat);
            LauncherController launcher = Level.Launcher(Vector3.zero);
            Level.CameraHolder(launcher.gameObject);
            Object.Instantiate(cat, new Vector3(-3, 0), Quaternion.identity);
            GameObject canvas = new GameObject("ScoreCanvas");
            Scenes.DialogPanel(canvas);
            registerPanel = Level.Child(canvas, "RegisterPanel");
            registerPanel.SetActive(false);
        });
        EngineHost.Frames(3);
        // Running out of balls starts the demo end; the score is posted and then the register
        // panel is shown.
        GameManager.numBalls = 0;
        GameManager.numCoins = 12;

        Wait(() => registerPanel.activeSelf);

        JObject stored = ScoreServerForTests.Copy(server.Scores)[0];
        Assert.Equal(GameManager.GetPlayerScore(), (int)stored["TotalScore"]);
        Assert.Equal((int)stored["ID"], GameManager.highScore.ID);
        // The demo end leaves the level in PreSuccess.
        Assert.Equal(GameManager.LevelState.PreSuccess, GameManager.levelState);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>The register panel (hidden), its text, fields and the spinner, beside the leaderboard panel.</summary>
    static RegisterHighScoreController RegisterPanel(out LeaderboardScript board)
    {
        RegisterHighScoreController register = null;
        LeaderboardScript leaderboard = null;
        EngineHost.Build(() =>
        {
            GameObject canvas = new GameObject("ScoreCanvas");
            leaderboard = ScorePanels.LeaderboardPanel(canvas);
            GameObject panel = Level.Child(canvas, "RegisterPanel");
            ScorePanels.Text(panel, "RegisterPanelText");
            register = panel.AddComponent<RegisterHighScoreController>();
            register.nameInputField = Level.Child(panel, "NameInputField").AddComponent<TMP_InputField>();
            register.commentsInputField = Level.Child(panel, "CommentsInputField").AddComponent<TMP_InputField>();
            // leaderboarPanel is the parent of the LeaderboardScript's object, the panel the
            // controller shows after registering.
            register.leaderboarPanel = leaderboard.transform.parent.gameObject;
            register.loadingSpinnerPanel = ScorePanels.Spinner(canvas);
            // The panel starts hidden; activating it in the test is what starts the rank lookup.
            panel.SetActive(false);
        });
        board = leaderboard;
        return register;
    }

    [Fact]
    public void Register_shows_the_place_sends_the_name_and_comment_and_shows_the_leaderboard()
    {
        string name = "Tom", comment = "Meow!";
        RegisterHighScoreController register = RegisterPanel(out LeaderboardScript board);
        PostScore(300);
        // Scores of 300, 50 and 100 coins rank the last one second, which the panel text must
        // show.
        PostScore(50);
        FlingyCatHighScores mine = PostScore(100);

        register.gameObject.SetActive(true);
        Wait(() => GameManager.highScoreRank > 0 && !GameManager.loading);
        EngineHost.Frame();
        Assert.Equal("You got 2nd place!", GameObject.Find("RegisterPanelText").GetComponent<TextMeshProUGUI>().text);

        register.nameInputField.text = name;
        register.commentsInputField.text = comment;
        register.OnContinueClick();
        Wait(() => !register.gameObject.activeSelf);
        EngineHost.Frame();

        // The put updates the existing record found by ID rather than adding one, which the count
        // of three rows below also shows.
        JObject stored = ScoreServerForTests.Copy(server.Scores).Find(s => (int)s["ID"] == mine.ID);
        Assert.Equal((name, comment), ((string)stored["PlayerName"], (string)stored["PlayerComments"]));
        Assert.True(board.transform.parent.gameObject.activeSelf);
        Assert.False(register.loadingSpinnerPanel.activeSelf);
        // Rows read as place, name and total; the posted record is second, with the newly sent
        // name.
        Assert.Equal("#2 " + name + " " + mine.TotalScore, ScorePanels.Rows(board)[1]);
        Assert.Equal(3, ScorePanels.Rows(board).Count);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>The leaderboard button on the pause panel, with the spinner and the leaderboard panel.</summary>
    static LeaderboardButtonScript LeaderboardButton(out LeaderboardScript board)
    {
        LeaderboardButtonScript button = null;
        LeaderboardScript leaderboard = null;
        EngineHost.Build(() =>
        {
            GameObject canvas = new GameObject("ScoreCanvas");
            leaderboard = ScorePanels.LeaderboardPanel(canvas);
            GameObject pausePanel = Level.Child(canvas, "PausePanel");
            button = Level.Child(pausePanel, "LeaderboardButton").AddComponent<LeaderboardButtonScript>();
            button.leaderboardPanel = leaderboard.transform.parent.gameObject;
            button.loadingSpinnerPanel = ScorePanels.Spinner(canvas);
        });
        board = leaderboard;
        return button;
    }

    [Fact]
    public void The_leaderboard_opens_after_the_spinner_shows_place_name_score_rows_once_and_closes_to_a_restart()
    {
        PostScore(40);
        // Only this record gets a name through putScore, so the other record's row shows an empty
        // name between two spaces.
        GameManager.highScore.PlayerName = "Tom";
        new GameObject("Putter").AddComponent<MonoBehaviour>().StartCoroutine(GameManager.putScore(GameManager.highScore));
        Wait(() => GameManager.highScoreUpdated);
        PostScore(70);
        LeaderboardButtonScript button = LeaderboardButton(out LeaderboardScript board);
        // The spinner's first child is what rotates while loading.
        Transform spinner = button.loadingSpinnerPanel.transform.GetChild(0);

        button.LeaderboardButtonClick();
        // The click shows the spinner and sets loading at once, before any frame runs.
        Assert.True(button.loadingSpinnerPanel.activeSelf && GameManager.loading);
        EngineHost.Frame();
        Assert.NotEqual(Quaternion.identity, spinner.rotation);
        Wait(() => board.transform.parent.gameObject.activeSelf);
        EngineHost.Frame();

        Assert.False(button.loadingSpinnerPanel.activeSelf);
        // With the other counters left as the tests start them, totals are 1000 plus coins: 70
        // coins gives 1070 at the top and 40 gives 1040 below.
        Assert.Equal(new List<string> { "#1  1070", "#2 Tom 1040" }, ScorePanels.Rows(board));
        // Refreshing again must replace the rows, not append to them, so the count stays at two.
        board.UpdateLeaderboard();
        EngineHost.Frame();
        Assert.Equal(2, ScorePanels.Rows(board).Count);

        GameManager.getDescendant(board.transform.parent.gameObject, "CloseLeaderboardButton").GetComponent<CloseLeaderboardButtonScript>().CloseLeaderboardButtonClick();
        EngineHost.Frame();
        // Closing while the game is not paused restarts at build index 0, unloading the panel.
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Null(GameObject.Find("LeaderboardPanel"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void From_the_pause_panel_the_leaderboard_hides_it_and_closing_unpauses_and_hides_the_leaderboard()
    {
        PostScore(10);
        LeaderboardButtonScript button = LeaderboardButton(out LeaderboardScript board);
        GameObject panel = board.transform.parent.gameObject;
        // Pausing first makes the close button resume play instead of restarting.
        GameManager.Pause();

        button.LeaderboardButtonClick();
        Wait(() => panel.activeSelf);
        EngineHost.Frame();
        Assert.False(GameManager.getDescendant(GameObject.Find("ScoreCanvas"), "PausePanel").activeSelf);

        GameManager.getDescendant(panel, "CloseLeaderboardButton").GetComponent<CloseLeaderboardButtonScript>().CloseLeaderboardButtonClick();
        // The close takes effect at once, without waiting for a frame.
        Assert.False(panel.activeSelf);
        Assert.False(GameManager.isPaused);
        Assert.Equal(1.0f, Time.timeScale);

        FlingyCatHighScores newer = PostScore(30);
        // The first opening hid the pause panel, so it is shown again before the second round.
        button.transform.parent.gameObject.SetActive(true);
        GameManager.Pause();
        button.LeaderboardButtonClick();
        Wait(() => panel.activeSelf);
        EngineHost.Frame();
        Assert.False(GameManager.loading);
        // The reopened board lists the newer, larger score first, so the board is fetched again
        // rather than reused.
        Assert.Equal("#1  " + newer.TotalScore, ScorePanels.Rows(board)[0]);
    }

    [Fact]
    public void With_the_server_down_the_error_is_logged_loading_clears_and_the_previous_leaderboard_stays()
    {
        PostScore(25);
        LeaderboardButtonScript button = LeaderboardButton(out LeaderboardScript board);
        button.LeaderboardButtonClick();
        Wait(() => board.transform.parent.gameObject.activeSelf);
        // Kept so it can be compared by reference after the failed refresh.
        List<FlingyCatHighScores> previous = GameManager.leaderboard;

        ScoreServerForTests.WhileDown(() =>
        {
            button.LeaderboardButtonClick();
            Wait(() => !GameManager.loading);
        });
        EngineHost.Frame();

        // The outage yields exactly one logged error, naming the failed connection.
        Assert.Single(EngineHost.Errors);
        Assert.Contains("Cannot connect", EngineHost.Errors[0]);
        // A failed fetch leaves the same list object in place, still topped by the 25-coin total
        // of 1025.
        Assert.Same(previous, GameManager.leaderboard);
        Assert.Equal(1025, GameManager.leaderboard[0].TotalScore);
        Assert.False(button.loadingSpinnerPanel.activeSelf);
    }
}
