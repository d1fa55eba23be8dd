/*
 * Drives GameManager's static run state and the pause, restart, quit and level-end scripts through
 * EngineHost frames. The tests cover scoring arithmetic, place and word formatting, frozen time,
 * and the scene each transition lands in. Each test sets the counters directly before acting.
 * Scene changes take effect only after EngineHost.Frame, so every load is followed by a frame
 * before the active scene is read.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J01 score and places, J02 pause, J03 restart and quit, J04 scene flow.</summary>
public class RunStateTests : GameTest
{
    [Fact]
    public void Score_counts_levels_lives_coins_and_breakables()
    {
        GameManager.CurrentGameplayScene = 3;
        GameManager.numBalls = 4;
        GameManager.numCoins = 57;
        GameManager.bottlesBusted = 2;
        GameManager.cratesBusted = 1;

        // The game-over test in ScoreServerTests gets 372 from these same values with no lives
        // left, so the four lives here account for the 400 between the two totals.
        Assert.Equal(772, GameManager.GetPlayerScore());
    }

    /// <summary>
    /// The suffix rule looks at the last two digits: 11, 12 and 13 take th even inside 111, while
    /// 101 and 23 follow their last digit.
    /// </summary>
    [Theory]
    [InlineData(1, "1st")]
    [InlineData(2, "2nd")]
    [InlineData(3, "3rd")]
    [InlineData(4, "4th")]
    [InlineData(11, "11th")]
    [InlineData(12, "12th")]
    [InlineData(13, "13th")]
    [InlineData(23, "23rd")]
    [InlineData(111, "111th")]
    [InlineData(101, "101st")]
    public void Places_take_their_suffix_from_the_last_two_digits(int number, string place)
    {
        Assert.Equal(place, GameManager.NumberToPlace(number));
    }

    /// <summary>
    /// Only the final word turns ordinal when place is true, so 21 becomes twenty-first; irregular
    /// forms such as third, ninth and twelfth are covered, and negatives get a minus prefix.
    /// </summary>
    [Theory]
    [InlineData(0, false, "zero")]
    [InlineData(12, false, "twelve")]
    [InlineData(123, false, "one hundred and twenty-three")]
    [InlineData(2005, false, "two thousand and five")]
    [InlineData(3, true, "third")]
    [InlineData(9, true, "ninth")]
    [InlineData(12, true, "twelfth")]
    [InlineData(21, true, "twenty-first")]
    [InlineData(-5, false, "minus five")]
    public void Numbers_in_words_with_the_last_word_ordinal_for_a_place(int number, bool place, string words)
    {
        Assert.Equal(words, GameManager.NumberToWords(number, place));
    }

    [Fact]
    public void Pause_stops_time_and_shows_the_panel_and_resume_restores_both()
    {
        PlayLevel();
        GameObject canvas = GameObject.Find("ScoreCanvas");
        PauseScript pause = canvas.GetComponentInChildren<PauseScript>();

        pause.Pause();
        // One frame lets the pause take effect before Time.time is sampled; ten more frames must
        // then leave it unchanged.
        EngineHost.Frame();
        float pausedAt = Time.time;
        EngineHost.Frames(10);

        Assert.True(GameManager.isPaused);
        Assert.Equal(pausedAt, Time.time);
        Assert.True(GameManager.getDescendant(canvas, "PausePanel").activeSelf);

        GameManager.getDescendant(canvas, "ResumeButton").GetComponent<UnpauseScript>().UnPause();
        // Two frames are enough for Time.time to advance again, which shows the time scale was put
        // back.
        EngineHost.Frames(2);

        Assert.False(GameManager.isPaused);
        Assert.True(Time.time > pausedAt);
        Assert.False(GameManager.getDescendant(canvas, "PausePanel").activeSelf);
    }

    [Fact]
    public void A_press_over_the_pause_button_does_not_fling()
    {
        PlayLevel();
        LauncherController launcher = Object.FindObjectOfType<LauncherController>();
        Vector3 ball = launcher.GetLoadedBall().transform.position;

        // Marking the pointer as over the pause button makes the launcher ignore the drag, so the
        // ball stays loaded and no life is spent.
        GameObject.Find("PauseButton").GetComponent<PauseScript>().PointerEnter();
        Drag(ball, ball + new Vector3(-2, -2));

        Assert.True(launcher.isLoaded);
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
    }

    [Fact]
    public void Restart_unpauses_clears_the_run_and_loads_build_index_0()
    {
        PlayLevel();
        GameManager.numBalls = 2;
        GameManager.numCoins = 40;
        GameManager.cratesBusted = GameManager.bottlesBusted = 3;
        GameManager.CurrentGameplayScene = 4;
        GameObject.Find("PauseButton").GetComponent<PauseScript>().Pause();

        GameManager.getDescendant(GameObject.Find("ScoreCanvas"), "RestartButton").GetComponent<RestartGameScript>().RestartGame();
        EngineHost.Frame();

        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(1.0f, Time.timeScale);
        Assert.False(GameManager.isPaused);
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
        // The sum is zero only if coins, both breakable counts and the gameplay scene are all
        // reset to zero.
        Assert.Equal(0, GameManager.numCoins + GameManager.cratesBusted + GameManager.bottlesBusted + GameManager.CurrentGameplayScene);
        Assert.Null(GameObject.Find("ScoreCanvas"));
    }

    [Fact]
    public void Quit_asks_the_application_to_quit()
    {
        new GameObject("RestartButton").AddComponent<RestartGameScript>().QuitGame();

        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void Gameplay_loads_the_level_named_for_the_current_gameplay_scene()
    {
        GameManager.CurrentGameplayScene = 2;
        GameManager.LoadScene(GameManager.GameScenes.Gameplay);
        EngineHost.Frame();
        Assert.Equal("Courage_01", SceneManager.GetActiveScene().name);

        // A gameplay scene number past the last level wraps: 12 loads the level for 1, and the
        // counter itself is set back to 1.
        GameManager.CurrentGameplayScene = 12;
        GameManager.LoadScene(GameManager.GameScenes.Gameplay);
        EngineHost.Frame();
        Assert.Equal("01Gratitude02", SceneManager.GetActiveScene().name);
        Assert.Equal(1, GameManager.CurrentGameplayScene);

        GameManager.LoadScene(GameManager.GameScenes.TransitionScene);
        EngineHost.Frame();
        Assert.Equal("TransitionScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void The_end_of_a_level_goes_to_the_next_build_index_and_wraps_to_0()
    {
        PlayLevel();
        Object.FindObjectOfType<LevelEndScript>().goToNextScene();
        EngineHost.Frame();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        // Finishing a level moves both the build index and the gameplay counter forward by one.
        Assert.Equal(2, GameManager.CurrentGameplayScene);

        GameManager.LoadScene(GameManager.GameScenes.TransitionScene);
        EngineHost.Frame();
        // LevelEndScript lives on the score canvas, so the canvas is rebuilt inside
        // TransitionScene; finishing from there wraps to build index 0.
        EngineHost.Build(() => Level.ScoreCanvas());
        EngineHost.Frame();
        Object.FindObjectOfType<LevelEndScript>().goToNextScene();
        EngineHost.Frame();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }
}
