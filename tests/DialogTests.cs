/*
 * Builds a small speech stage with a talking cat and checks how DialogScript types out statements,
 * chooses head sprites, plays voice clips and hides its panel. It also checks how CharacterDialog
 * and IntroDialogScript decide when to speak and what to say. Build sets up the stage, a talker
 * look with one added Sad phrase, and the cat, and stores the dialog, cat and CharacterDialog in
 * fields every test shares. Time is driven by Scenes.RunTo against a start time, so each check
 * sits just before or just after the moment it tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Emotions = CatControllerScript.Emotions;

/// <summary>J32 the speech panel, J33 chatter and scripted lines.</summary>
public class DialogTests : GameTest
{
    DialogScript dialog;
    CatControllerScript cat;
    CharacterDialog chat;

    void Build(bool chatter = false, Emotions emotion = Emotions.Normal)
    {
        Physics2D.gravity = Vector2.zero;
        EngineHost.Build(() =>
        {
            dialog = Scenes.Stage();
            CatObject look = Scenes.Talker();
            look.RandomPhrases.Add(new CatPhrase { Emotion = Emotions.Sad, Phrase = "Boo hoo." });
            cat = Scenes.Cat(new Vector3(0, -2), look, chatter);
            cat.Emotion = emotion;
            chat = cat.GetComponent<CharacterDialog>();
        });
        EngineHost.Frame();
    }

    /// <summary>
    /// The head image's sprite name, or null when it has no sprite.
    /// </summary>
    string Head() { return Scenes.Ui<UnityEngine.UI.Image>(dialog, "HeadImage").sprite?.name; }

    /// <summary>Says a line at 10 letters a second and reads the head as each of three letters comes.</summary>
    List<string> Heads(string statement, bool autoTalk, CatControllerScript speaker)
    {
        dialog.lettersPerSecond = 10;
        float start = Time.time;
        Scenes.Say(dialog, speaker, statement, autoTalk);
        // Readings at 0.05, 0.15 and 0.25 s fall midway through the first, second and third
        // letters at 10 letters a second.
        return Enumerable.Range(0, 3).Select(i => { Scenes.RunTo(start, 0.05f + 0.1f * i); return Head(); }).ToList();
    }

    [Fact]
    public void A_statement_is_typed_out_and_the_panel_hides_after_the_hold_time()
    {
        Build();
        dialog.lettersPerSecond = 10;
        dialog.holdTimeAfterStatement = 1;
        float start = Time.time;
        Scenes.Say(dialog, cat, "Hello there");

        // At 0.55 s, 5 letters of 'Hello there' are out. All 11 are out by 1.1 s, so with the 1 s
        // hold the panel still shows at 2.05 s and is hidden at 2.15 s, when the cat has stopped
        // talking.
        Scenes.RunTo(start, 0.55f);
        Assert.Equal("Hello", Scenes.Shown(dialog));
        Scenes.RunTo(start, 2.05f);
        Assert.Equal("Hello there", Scenes.Shown(dialog));
        Assert.True(dialog.gameObject.activeSelf);
        Scenes.RunTo(start, 2.15f);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.False(cat.catIsTalking);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void With_auto_talk_the_head_follows_the_letters_on_the_panel_and_the_cat()
    {
        Build();
        // Letters a, t, h give Vowel, Th, Th, and the cat's own head shows the last one too.
        Assert.Equal(new[] { "Vowel", "Th", "Th" }, Heads("ath", true, cat));
        Assert.Equal("Th", cat.catObject.Heads[cat.headIndex].HeadSprite.name);
    }

    [Fact]
    public void Without_auto_talk_the_cue_digits_pick_the_head_and_are_not_shown()
    {
        Build();
        // The digits before the letters choose the heads and are stripped, leaving 'abc' as the
        // statement.
        Assert.Equal(new[] { "Vowel", "Vowel", "MouthClosed" }, Heads("2ab3c", false, cat));
        Assert.Equal("abc", dialog.statement);
    }

    [Fact]
    public void The_water_boss_speaks_from_the_right_with_its_own_sprites()
    {
        Build();
        dialog.Speaker = DialogScript.Speakers.WaterBoss;
        // There is no speaker cat. The cues choose the boss sprites, and the third reading keeps
        // Boss1 because both letters are done. The head and text take the right-hand positions.
        Assert.Equal(new[] { "Boss0", "Boss1", "Boss1" }, Heads("0R1A", false, null));
        Assert.Equal(575f, Scenes.Ui<RectTransform>(dialog, "HeadPanel").anchoredPosition.x);
        Assert.Equal(-60f, Scenes.Ui<RectTransform>(dialog, "DialogText").anchoredPosition.x);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_scene_without_pointer_input_still_says_its_statements()
    {
        // Only a bare dialog panel under a ScoreCanvas, with no cat and no pointer input. The cues
        // are still stripped and no error is logged.
        EngineHost.Build(() => dialog = Scenes.DialogPanel(new GameObject("ScoreCanvas")));
        dialog.Speaker = DialogScript.Speakers.WaterBoss;
        Scenes.Say(dialog, null, "0R1A", false);
        EngineHost.Frames(2);
        Assert.Equal("RA", dialog.statement);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Voice_clips_play_for_the_vowels_on_the_cats_head()
    {
        Build();
        // 'a-eo' plays A, E and O through the cat's head; the hyphen adds no clip.
        Scenes.Say(dialog, cat, "a-eo");
        EngineHost.Frames(30);
        Assert.Equal(new[] { "A", "E", "O" }, EngineHost.Played(cat.head.GetComponent<AudioSource>()).Select(c => c.name));
    }

    [Fact]
    public void With_tap_to_skip_a_tap_shows_the_whole_statement_and_a_second_tap_closes_it()
    {
        Build();
        dialog.TapToSkip = true;
        Scenes.Say(dialog, cat, "A long line to read");
        EngineHost.Frames(3);

        // The first tap completes the typing and keeps the panel open. The second tap hides it.
        Scenes.Tap();
        Assert.Equal("A long line to read", Scenes.Shown(dialog));
        Assert.True(dialog.gameObject.activeSelf);
        Scenes.Tap();
        Assert.False(dialog.gameObject.activeSelf);
    }

    [Fact]
    public void The_panel_turns_see_through_while_dragging()
    {
        Build();
        Scenes.Say(dialog, cat, "Drag me back and let go!");
        EngineHost.Frame();
        float alpha = Scenes.Ui<UnityEngine.UI.Image>(dialog, "DialogPanel").color.a;
        float[] Alphas() { return new[] { "DialogPanel", "HeadImage", "DialogText" }.Select(n => Scenes.Ui<UnityEngine.UI.Graphic>(dialog, n).color.a).ToArray(); }

        // Holding the mouse down cuts the panel's alpha, and the head and text alphas, to a third.
        // Letting go restores them.
        EngineHost.SetMouse(Vector2.zero, true);
        EngineHost.Frames(3);
        Assert.Equal(new[] { alpha / 3, 1f / 3, 1f / 3 }, Alphas());
        EngineHost.SetMouse(new Vector2(0, 100), false);
        EngineHost.Frames(2);
        Assert.Equal(new[] { alpha, 1f, 1f }, Alphas());
    }

    [Fact]
    public void A_cat_with_chatter_says_one_of_its_phrases_for_its_emotion()
    {
        Build(true, Emotions.Sad);
        chat.RandomStatementFrequency = 1;
        chat.OddsToSpeakUponFrequency = 1;
        // With a 1 s interval and sure odds, nothing is said by 0.9 s, and the Sad phrase is on
        // show by 2 s.
        Scenes.RunTo(0, 0.9f);
        Assert.False(dialog.gameObject.activeSelf);
        Scenes.RunTo(0, 2);
        Assert.Equal("Boo hoo.", Scenes.Shown(dialog));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_failed_chatter_roll_waits_for_the_next_interval()
    {
        Build(true, Emotions.Sad);
        chat.RandomStatementFrequency = 1;
        // Odds of 0 make the roll at the first interval fail. The odds are raised after it, yet
        // nothing is said until the next interval, and the line is out by 2.2 s.
        chat.OddsToSpeakUponFrequency = 0;
        Scenes.RunTo(0, 1.1f);
        chat.OddsToSpeakUponFrequency = 1;
        Scenes.RunTo(0, 1.9f);
        Assert.False(dialog.gameObject.activeSelf);
        Scenes.RunTo(0, 2.2f);
        Assert.Equal("Boo hoo.", dialog.statement);
    }

    [Fact]
    public void Chatter_on_an_object_without_a_cat_starts_and_waits_quietly()
    {
        Build();
        // A CharacterDialog on an object with no cat and no statements must start and idle without
        // errors.
        EngineHost.Build(() => new GameObject("Sign").AddComponent<CharacterDialog>().RandomStatements = new List<string>());
        EngineHost.Frames(3);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(true, "", Emotions.Normal, "Meow.")]
    [InlineData(true, "Purr.", Emotions.Angry, "Purr.")]
    [InlineData(true, "", Emotions.Angry, "...")]
    [InlineData(false, "Purr.", Emotions.Normal, "Purr.")]
    public void A_random_line_comes_from_the_cats_phrases_or_the_characters_own(bool fromCat, string own, Emotions emotion, string said)
    {
        Build(true, emotion);
        chat.UseRandomStatementsFromCatObject = fromCat;
        // RemoveEmptyEntries makes an empty own string add no line, so the first and third rows
        // have no lines of their own.
        chat.RandomStatements.AddRange(own.Split(',', System.StringSplitOptions.RemoveEmptyEntries));
        chat.RandomStatementFrequency = 0.5f;
        chat.OddsToSpeakUponFrequency = 1;
        Scenes.RunTo(0, 0.6f);
        Assert.Equal(said, dialog.statement);
    }

    [Fact]
    public void A_change_of_emotion_makes_the_talking_cat_speak_at_once()
    {
        Build(true);
        // The cat is mid-speech when its emotion turns Sad, and the very next frame already shows
        // the Sad phrase.
        chat.Speak("Hi!");
        EngineHost.Frame();
        cat.Emotion = Emotions.Sad;
        EngineHost.Frame();
        Assert.Equal("Boo hoo.", dialog.statement);
    }

    [Theory]
    [InlineData(null, "Vowel")]
    [InlineData(false, "MouthClosed")]
    public void A_scripted_line_talks_by_its_letters_unless_told_to_follow_its_cues(bool? autoTalk, string head)
    {
        Build(true);
        // Speak without the flag types by the letters and opens on Vowel. Passing false follows
        // the '3' cue and shows MouthClosed. The cue digit is stripped either way.
        if (autoTalk == null)
        {
            chat.Speak("3as");
        }
        else
        {
            chat.Speak("3as", autoTalk.Value);
        }
        EngineHost.Frames(2);
        Assert.Equal("as", dialog.statement);
        Assert.Equal(head, Head());
    }

    [Fact]
    public void The_intro_chatter_cycles_its_lines_with_rests_and_says_its_line_after_the_explosion()
    {
        Build();
        IntroDialogScript intro = null;
        EngineHost.Build(() => intro = new GameObject("IntroDialog").AddComponent<IntroDialogScript>());
        float start = Time.time;
        // Silent until past 1.9 s, the first line by 2.1 s, still shown at 5.55 s, hidden by 6.5
        // s, and the next line by 6.7 s.
        Scenes.RunTo(start, 1.9f);
        Assert.False(dialog.gameObject.activeSelf);
        Scenes.RunTo(start, 2.1f);
        Assert.Equal("Hi there! Welcome to Flingy Cat!", dialog.statement);
        Scenes.RunTo(start, 5.55f);
        Assert.True(dialog.gameObject.activeSelf);
        Scenes.RunTo(start, 6.5f);
        Assert.False(dialog.gameObject.activeSelf);
        Scenes.RunTo(start, 6.7f);
        Assert.Equal("Fling to play!", dialog.statement);

        // Setting exploded makes the very next frame say the explosion line.
        intro.exploded = true;
        EngineHost.Frame();
        Assert.Equal("Whoa! Uh, okay? Here we go!", dialog.statement);
        Assert.Empty(EngineHost.Errors);
    }
}
