/*
 * Checks the score canvas's HUD and the success and failure screens, with the taps that lead on
 * from them. It also checks the credits panel and the music and sound settings, with their
 * toggles, sliders, music manager and audio listener. EndScreen builds the level with the extra
 * high-score texts, and an ad controller when asked, then runs three frames. Tap presses mouse or
 * touch for one frame and releases on the next, so each tap is a full press and release. Scene
 * changes are read from SceneManager's build index, and settings from the static GameManager
 * fields.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J28 end screen, J29 credits, J30 music, J31 sound.</summary>
public class EndScreenAndMenuTests : GameTest
{
    /// <summary>
    /// The TextMeshPro text of the named descendant.
    /// </summary>
    static string Text(GameObject under, string name) { return GameManager.getDescendant(under, name).GetComponent<TextMeshProUGUI>().text; }

    /// <summary>The example's level with the score panel of the high-score levels, and the ad
    /// controller where the level shows an ad.</summary>
    static LevelEndScript EndScreen(bool ad = false)
    {
        LevelEndScript end = null;
        EngineHost.Build(() =>
        {
            Level.Build();
            end = GameObject.Find("ScoreCanvas").GetComponent<LevelEndScript>();
            GameObject scores = Level.Child(end.gameObject, "HighScorePanel");
            foreach (string name in new[] { "CratesText", "MilkBottlesText", "ScoreText" })
            {
                Level.Child(scores, name).AddComponent<TextMeshProUGUI>();
            }
            end.ShowAdOnThisLevel = ad;
            if (ad)
            {
                new GameObject("GoogleAdMobController").AddComponent<GoogleAdMobController>();
            }
        });
        EngineHost.Frames(3);
        return end;
    }

    static void Tap(bool touch = false)
    {
        EngineHost.SetMouse(Vector2.zero, !touch);
        // Touch when asked, otherwise the mouse button; the other input stays off.
        EngineHost.SetTouch(touch ? Vector2.zero : (Vector2?)null);
        EngineHost.Frame();
        EngineHost.SetMouse(Vector2.zero, false);
        EngineHost.SetTouch(null);
        EngineHost.Frame();
    }

    [Fact]
    public void The_hud_texts_follow_the_counters()
    {
        LevelEndScript end = EndScreen();
        // The counters are set so the HUD shows two-digit padding: 7 becomes 'x 07', and scene 3
        // becomes 'World 01 - 03'.
        GameManager.numBalls = 7;
        GameManager.numCoins = 42;
        GameManager.cratesBusted = 2;
        GameManager.bottlesBusted = 3;
        GameManager.CurrentGameplayScene = 3;

        EngineHost.Frame();

        GameObject hud = end.gameObject;
        Assert.Equal(new[] { "x 07", "x 42", "World 01 - 03", "x 02", "x 03", "1067" },
            new[] { "LivesText", "CoinsText", "StageText", "CratesText", "MilkBottlesText", "ScoreText" }.Select(name => Text(hud, name)));
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void On_success_the_extra_balls_fly_to_the_lives_one_by_one_and_a_tap_goes_to_the_next_scene(bool touch)
    {
        LevelEndScript end = EndScreen();
        end.numBallsToAdd = 3;
        int lives = GameManager.numBalls;
        GameObject holder = GameObject.Find("CameraHolder");
        // Following is turned off so the camera stays where it is moved.
        holder.GetComponent<FollowPlayer>().enabled = false;
        holder.transform.position += new Vector3(40, 20); // the camera has followed the cat away
        EngineHost.SetTouch(touch ? Vector2.zero : (Vector2?)null); // a finger still down from the play
        EngineHost.Frame();

        // Success shows the centre panel, hides the top-right one and plays Win.
        GameManager.levelState = GameManager.LevelState.Success;
        EngineHost.Frame();
        Assert.True(GameManager.getDescendant(end.gameObject, "CenterPanel").activeSelf);
        Assert.False(GameManager.getDescendant(end.gameObject, "TopRightPanel").activeSelf);
        Assert.Equal("Win", EngineHost.Played(end.GetComponent<AudioSource>()).Last().name);

        // After the finger lifts and 66 frames pass, the flying NewBall sits above the screen
        // centre and inside the view even though the camera moved. Lives rise by one 8 frames
        // later, and by all three after 30 more.
        EngineHost.SetTouch(null);
        EngineHost.Frames(66);
        GameObject flying = GameObject.Find("NewBall");
        Vector3 centre = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f));
        Assert.True(flying.transform.position.y > centre.y);
        Vector3 inView = Camera.main.WorldToViewportPoint(flying.transform.position);
        Assert.True(inView.x > 0 && inView.x < 1 && inView.y > 0 && inView.y < 1);
        Assert.Equal(lives, GameManager.numBalls);
        EngineHost.Frames(8);
        Assert.Equal(lives + 1, GameManager.numBalls);
        EngineHost.Frames(30);
        Assert.Equal(lives + 3, GameManager.numBalls);
        Assert.Null(GameObject.Find("NewBall"));

        // The tap reaches build index 1 within 30 frames. Lives keep the three added, and the
        // current gameplay scene reads 2.
        Tap(touch);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 30));
        Assert.Equal(lives + 3, GameManager.numBalls);
        Assert.Equal(2, GameManager.CurrentGameplayScene);
    }

    [Fact]
    public void A_tap_while_the_stats_are_still_posting_goes_on_once_they_are_done()
    {
        EndScreen();
        GameManager.levelState = GameManager.LevelState.Success;
        EngineHost.Frame();
        // Waits until loading ends, then sets it again so the tap arrives while the stats are
        // still posting.
        Assert.True(EngineHost.RunUntil(() => !GameManager.loading, 30));
        GameManager.loading = true;

        Tap();
        EngineHost.Frames(5);
        // Still scene 0 five frames after the tap; two frames after loading clears, the scene is
        // 1.
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);

        GameManager.loading = false;
        EngineHost.Frames(2);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(2, GameManager.CurrentGameplayScene);
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void Where_the_level_shows_an_ad_the_tap_goes_on_through_it_or_straight_on_when_it_failed_to_load(bool failToLoad, int shown)
    {
        EndScreen(ad: true);
        GoogleAdMobController ads = Object.FindObjectOfType<GoogleAdMobController>();
        int opened = 0;
        ads.OnAdOpeningEvent.AddListener(() => opened++);
        // A failed load reported before the success makes the tap go on without opening an ad.
        if (failToLoad)
        {
            ads.OnAdFailedToLoadEvent.Invoke();
        }
        GameManager.levelState = GameManager.LevelState.Success;
        EngineHost.Frame();
        EngineHost.RunUntil(() => !GameManager.loading, 30);

        Tap();
        EngineHost.Frame();

        Assert.Equal(shown, opened);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void On_failure_game_over_shows_and_a_tap_restarts_the_game(bool touch)
    {
        LevelEndScript end = EndScreen();
        // No balls are left, so Failure ends in a game over. The 30 coins show that the restart
        // clears them.
        GameManager.numBalls = 0;
        GameManager.numCoins = 30;
        EngineHost.SetTouch(touch ? Vector2.zero : (Vector2?)null); // a finger still down from the play
        EngineHost.Frame();

        GameManager.levelState = GameManager.LevelState.Failure;
        EngineHost.Frame();
        Assert.Equal("GAME OVER\x0B\x0B(TAP TO CONTINUE)", Text(end.gameObject, "CenterText"));
        Assert.Equal("Lose", EngineHost.Played(end.GetComponent<AudioSource>()).Last().name);
        EngineHost.SetTouch(null);
        EngineHost.Frames(2);
        // The canvas is still there two frames after the release, so the held touch did not
        // restart the game.
        Assert.NotNull(GameObject.Find("ScoreCanvas"));

        Tap(touch);
        EngineHost.Frame();
        // After the tap the score canvas is gone, the scene is 0, balls are back to
        // initialNumBalls and coins are 0.
        Assert.Null(GameObject.Find("ScoreCanvas"));
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
        Assert.Equal(0, GameManager.numCoins);
    }

    static GameObject CreditsPanel(GameObject parent)
    {
        // A hidden credits panel whose close button carries both the restart and the close
        // scripts.
        GameObject panel = Level.Child(parent, "CreditsPanel");
        GameObject close = Level.Child(panel, "CloseCreditsButton");
        close.AddComponent<RestartGameScript>();
        close.AddComponent<CloseCreditsButtonScript>();
        panel.SetActive(false);
        return panel;
    }

    [Fact]
    public void Credits_open_over_the_pause_panel_and_close_back_into_the_game()
    {
        PlayLevel();
        GameObject canvas = GameObject.Find("ScoreCanvas");
        GameObject pausePanel = GameManager.getDescendant(canvas, "PausePanel");
        GameObject credits = null;
        CreditsButtonScript button = null;
        EngineHost.Build(() =>
        {
            credits = CreditsPanel(canvas);
            button = Level.Child(pausePanel, "CreditsButton").AddComponent<CreditsButtonScript>();
            button.creditsPanel = credits;
        });
        // Pause first; the credits button then hides the pause panel and shows the credits.
        GameObject.Find("PauseButton").GetComponent<PauseScript>().Pause();
        EngineHost.Frame();

        button.CreditsButtonClicked();
        Assert.False(pausePanel.activeSelf);
        Assert.True(credits.activeSelf);

        // Closing during a pause hides the credits, unpauses with time scale 1, and keeps the
        // score canvas.
        credits.GetComponentInChildren<CloseCreditsButtonScript>().CloseCreditsButtonClick();
        EngineHost.Frame();
        Assert.False(credits.activeSelf);
        Assert.False(GameManager.isPaused);
        Assert.Equal(1.0f, Time.timeScale);
        Assert.NotNull(GameObject.Find("ScoreCanvas"));
    }

    [Fact]
    public void Credits_closed_outside_a_pause_restart_the_game()
    {
        GameObject credits = null;
        CreditsButtonScript button = null;
        EngineHost.Build(() =>
        {
            GameObject title = new GameObject("TitleCanvas");
            credits = CreditsPanel(title);
            button = Level.Child(title, "CreditsButton").AddComponent<CreditsButtonScript>();
            button.creditsPanel = credits;
        });
        GameManager.numCoins = 12;

        // Outside a pause, closing restarts the game: the title canvas is gone and coins are back
        // to 0.
        button.CreditsButtonClicked();
        Assert.True(credits.activeSelf);
        credits.GetComponentInChildren<CloseCreditsButtonScript>().CloseCreditsButtonClick();
        EngineHost.Frame();

        Assert.Null(GameObject.Find("TitleCanvas"));
        Assert.Equal(0, GameManager.numCoins);
    }

    static T Labelled<T>(string name) where T : Component
    {
        // A button object with the 'Text (TMP)' child that the toggle scripts write their label
        // into.
        GameObject button = new GameObject(name);
        Level.Child(button, "Text (TMP)").AddComponent<TextMeshProUGUI>();
        return button.AddComponent<T>();
    }

    static Slider VolumeSlider<T>(System.Action<T> changed) where T : Component
    {
        Slider slider = new GameObject("VolumeSlider").AddComponent<Slider>();
        T controller = slider.gameObject.AddComponent<T>();
        // Wires the slider's change to the controller's handler.
        slider.onValueChanged.AddListener(value => changed(controller));
        return slider;
    }

    [Fact]
    public void The_music_toggle_and_volume_slider_change_the_music_settings_and_the_label()
    {
        // The stored volume of 0.6 is what the slider shows after one frame.
        GameManager.musicVolume = 0.6f;
        MusicToggleScript toggle = null;
        Slider slider = null;
        EngineHost.Build(() =>
        {
            toggle = Labelled<MusicToggleScript>("MusicToggle");
            slider = VolumeSlider<MusicVolumeSliderController>(c => c.OnSliderValueChange());
        });
        EngineHost.Frame();
        Assert.Equal("MUSIC\vON", Text(toggle.gameObject, "Text (TMP)"));
        Assert.Equal(0.6f, slider.value);

        // The toggle turns music off and relabels it. Moving the slider to 0.25 stores that as
        // musicVolume.
        toggle.ToggleMusic();
        slider.value = 0.25f;

        Assert.False(GameManager.musicOn);
        Assert.Equal("MUSIC\vOFF", Text(toggle.gameObject, "Text (TMP)"));
        Assert.Equal(0.25f, GameManager.musicVolume);
    }

    /// <summary>
    /// Clips loaded once and shared. Their names are what the stage theory compares against.
    /// </summary>
    static readonly AudioClip TitleMusic = Level.Sound("Title"), Birds = Level.Sound("Birds"), SpringTrack = Level.Sound("Spring"), CarnivalTrack = Level.Sound("Carnival");

    static MusicManager Music(AudioClip clip)
    {
        GameObject music = new GameObject("Music");
        music.AddComponent<AudioSource>().clip = clip;
        MusicManager manager = music.AddComponent<MusicManager>();
        manager.SpringBirds = Birds;
        manager.SpringTracks = new System.Collections.Generic.List<AudioClip> { SpringTrack };
        manager.CarnivalTracks = new System.Collections.Generic.List<AudioClip> { CarnivalTrack };
        // Minimum and maximum spring intervals are both 1 s, so the switch from birds to a track
        // happens at a set time.
        manager.SpringTrackFrequencyMinSeconds = manager.SpringTrackFrequencyMaxSeconds = 1;
        return manager;
    }

    [Fact]
    public void One_music_object_plays_on_across_scenes_with_the_next_scenes_track_and_follows_the_setting()
    {
        GameManager.CurrentStage = GameManager.Stage.Caves;
        // Every scene loaded after this gets its own Music object with Birds. The test expects the
        // first manager to be the only one left, to take that clip, and to keep playing.
        SceneManager.sceneLoaded += (scene, mode) => Music(Birds);
        EngineHost.Build(() => Music(TitleMusic));
        EngineHost.Frame();
        MusicManager music = MusicManager.instance;
        Assert.True(music.audioSource.isPlaying);

        SceneManager.LoadScene(1);
        EngineHost.Frames(2);
        Assert.Same(music, Object.FindObjectsOfType<MusicManager>().Single());
        Assert.Equal(Birds, music.audioSource.clip);
        Assert.True(music.audioSource.isPlaying);

        // The musicOn flag stops playback and restarts it on the next frame.
        GameManager.musicOn = false;
        EngineHost.Frame();
        Assert.False(music.audioSource.isPlaying);
        GameManager.musicOn = true;
        EngineHost.Frame();
        Assert.True(music.audioSource.isPlaying);
    }

    /// <summary>
    /// After 150 frames a spring stage's volume has fallen below 0.3, half of the stored 0.6, while
    /// Caves keeps its volume. After 270 frames the clip is the stage's track, or Birds in Caves,
    /// and is still playing.
    /// </summary>
    [Theory]
    [InlineData(GameManager.Stage.Spring, "Spring")]
    [InlineData(GameManager.Stage.SpringCarnival, "Carnival")]
    [InlineData(GameManager.Stage.Caves, "Birds")]
    public void In_spring_stages_the_birds_fade_into_a_track_of_the_stage(GameManager.Stage stage, string track)
    {
        GameManager.CurrentStage = stage;
        GameManager.musicVolume = 0.6f;
        MusicManager music = null;
        EngineHost.Build(() => music = Music(Birds));

        EngineHost.Frames(150);
        Assert.Equal(stage != GameManager.Stage.Caves, music.audioSource.volume < 0.3f);
        EngineHost.Frames(120);
        Assert.Equal(track, music.audioSource.clip.name);
        Assert.True(music.audioSource.isPlaying);
    }

    [Fact]
    public void The_sound_toggle_mutes_and_restores_the_volume_and_moves_the_slider_with_it()
    {
        GameManager.soundVolume = 0.8f;
        SoundToggleScript toggle = null;
        Slider slider = null;
        EngineHost.Build(() =>
        {
            toggle = Labelled<SoundToggleScript>("SoundToggle");
            slider = VolumeSlider<SoundVolumeSliderController>(c => c.OnSliderValueChange());
        });
        EngineHost.Frame();
        // The stored sound volume reaches AudioListener.volume by the first frame.
        Assert.Equal(0.8f, AudioListener.volume);

        // Off sets the flag, the slider and the listener volume to 0 and the label to OFF. On
        // restores 0.8 everywhere.
        toggle.ToggleSound();
        Assert.Equal((false, 0f, 0f, "SOUND\vOFF"), (GameManager.soundOn, slider.value, AudioListener.volume, Text(toggle.gameObject, "Text (TMP)")));
        toggle.ToggleSound();
        Assert.Equal((true, 0.8f, 0.8f, "SOUND\vON"), (GameManager.soundOn, slider.value, AudioListener.volume, Text(toggle.gameObject, "Text (TMP)")));
    }

    [Fact]
    public void The_sound_slider_at_0_turns_sound_off_and_above_0_back_on_with_the_toggle_label()
    {
        GameManager.soundVolume = 0.8f;
        SoundToggleScript toggle = null;
        Slider slider = null;
        EngineHost.Build(() =>
        {
            toggle = Labelled<SoundToggleScript>("SoundToggle");
            slider = VolumeSlider<SoundVolumeSliderController>(c => c.OnSliderValueChange());
        });
        EngineHost.Frame();

        // Slider at 0 turns sound off. At 0.5 it turns sound back on and stores 0.5 as the volume.
        slider.value = 0;
        Assert.Equal((false, 0f, "SOUND\vOFF"), (GameManager.soundOn, AudioListener.volume, Text(toggle.gameObject, "Text (TMP)")));
        slider.value = 0.5f;
        Assert.Equal((true, 0.5f, 0.5f, "SOUND\vON"), (GameManager.soundOn, GameManager.soundVolume, AudioListener.volume, Text(toggle.gameObject, "Text (TMP)")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void The_listener_follows_the_sound_setting_at_scene_start(bool soundOn)
    {
        GameManager.soundOn = soundOn;
        AudioListener listener = null;
        EngineHost.Build(() =>
        {
            listener = new GameObject("Main Camera").AddComponent<AudioListener>();
            listener.gameObject.AddComponent<ListenerController>();
        });

        // After one frame the listener's enabled state matches soundOn.
        EngineHost.Frame();

        Assert.Equal(soundOn, listener.enabled);
    }
}
