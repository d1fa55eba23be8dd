using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J32 the speech panel, J33 chatter and scripted lines.</summary>
public class DialogTests : GameTest
{
    DialogScript dialog;
    CatControllerScript cat;

    CharacterDialog chat;

    void Build(bool chatter = false, CatControllerScript.Emotions emotion = CatControllerScript.Emotions.Normal)
    {
        Physics2D.gravity = Vector2.zero;
        EngineHost.Build(() =>
        {
            dialog = Scenes.Stage();
            CatObject look = Scenes.Talker();
            look.RandomPhrases.Add(new CatPhrase { Emotion = CatControllerScript.Emotions.Sad, Phrase = "Boo hoo." });
            cat = Scenes.Cat(new Vector3(0, -2), look, chatter);
            cat.Emotion = emotion;
            chat = cat.GetComponent<CharacterDialog>();
        });
        EngineHost.Frame();
    }

    string Head() { return Scenes.Part(dialog, "HeadImage").sprite?.name; }

    [Fact]
    public void A_statement_is_typed_out_and_the_panel_hides_after_the_hold_time()
    {
        Build();
        dialog.lettersPerSecond = 10;
        dialog.holdTimeAfterStatement = 1;
        float start = Time.time;
        Scenes.Say(dialog, cat, "Hello there");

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
    public void With_auto_talk_the_head_follows_the_letter_being_said()
    {
        Build();
        dialog.lettersPerSecond = 10;
        float start = Time.time;
        Scenes.Say(dialog, cat, "ath");
        List<string> heads = new List<string>();
        for (float t = 0.05f; t < 0.3f; t += 0.1f)
        {
            Scenes.RunTo(start, t);
            heads.Add(Head());
            heads.Add(cat.catObject.Heads[cat.headIndex].HeadSprite.name);
        }
        Assert.Equal(new[] { "Vowel", "Vowel", "Th", "Th", "Th", "Th" }, heads);
    }

    [Fact]
    public void Without_auto_talk_the_cue_digits_pick_the_head_and_are_not_shown()
    {
        Build();
        dialog.lettersPerSecond = 10;
        float start = Time.time;
        Scenes.Say(dialog, cat, "2ab3c", false);
        List<string> heads = new List<string>();
        for (float t = 0.05f; t < 0.3f; t += 0.1f)
        {
            Scenes.RunTo(start, t);
            heads.Add(Head());
        }
        Assert.Equal(new[] { "Vowel", "Vowel", "MouthClosed" }, heads);
        Assert.Equal("abc", dialog.statement);
    }

    [Fact]
    public void Voice_clips_play_for_the_vowels_on_the_cats_head()
    {
        Build();
        float start = Time.time;
        Scenes.Say(dialog, cat, "a-eo");
        Scenes.RunTo(start, 1);
        AudioSource voice = GameManager.getDescendant(cat.gameObject, "Cat_head").GetComponent<AudioSource>();
        Assert.Equal(new[] { "A", "E", "O" }, EngineHost.Played(voice).Select(c => c.name));
    }

    [Fact]
    public void With_tap_to_skip_a_tap_shows_the_whole_statement_and_a_second_tap_closes_it()
    {
        Build();
        dialog.TapToSkip = true;
        Scenes.Say(dialog, cat, "A long line to read");
        EngineHost.Frames(3);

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
        float alpha = Scenes.Part(dialog, "DialogPanel").color.a;

        EngineHost.SetMouse(Vector2.zero, true);
        EngineHost.Frames(3);
        Assert.Equal(alpha / 3, Scenes.Part(dialog, "DialogPanel").color.a, 4);
        Assert.Equal(1f / 3, Scenes.Part(dialog, "HeadImage").color.a, 4);

        EngineHost.SetMouse(new Vector2(0, 100), false);
        EngineHost.Frames(2);
        Assert.Equal(alpha, Scenes.Part(dialog, "DialogPanel").color.a);
        Assert.Equal(1f, Scenes.Part(dialog, "HeadImage").color.a, 4);
    }

    [Fact]
    public void The_water_boss_speaks_from_the_right_with_its_own_sprites()
    {
        Build();
        dialog.lettersPerSecond = 10;
        dialog.Speaker = DialogScript.Speakers.WaterBoss;
        float start = Time.time;
        dialog.gameObject.SetActive(true);
        dialog.statement = "0R1A";
        dialog.statementStartTime = start;
        List<string> heads = new List<string>();
        for (float t = 0.05f; t < 0.2f; t += 0.1f)
        {
            Scenes.RunTo(start, t);
            heads.Add(Head());
        }
        Assert.Equal(new[] { "Boss0", "Boss1" }, heads);
        Assert.Equal(575f, GameManager.getDescendant(dialog.gameObject, "HeadPanel").GetComponent<RectTransform>().anchoredPosition.x);
        Assert.Equal(-60f, GameManager.getDescendant(dialog.gameObject, "DialogText").GetComponent<RectTransform>().anchoredPosition.x);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_cat_with_chatter_says_one_of_its_phrases_for_its_emotion()
    {
        Build(true, CatControllerScript.Emotions.Sad);
        chat.RandomStatementFrequency = 1;
        chat.OddsToSpeakUponFrequency = 1;
        Scenes.RunTo(0, 0.9f);
        Assert.False(dialog.gameObject.activeSelf);

        Scenes.RunTo(0, 2);
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Equal("Boo hoo.", Scenes.Shown(dialog));
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(true, "", CatControllerScript.Emotions.Normal, "Meow.")]
    [InlineData(true, "Purr.", CatControllerScript.Emotions.Angry, "Purr.")]
    [InlineData(true, "", CatControllerScript.Emotions.Angry, "...")]
    [InlineData(false, "Purr.", CatControllerScript.Emotions.Normal, "Purr.")]
    public void A_random_line_comes_from_the_cats_phrases_or_the_characters_own(bool fromCat, string own, CatControllerScript.Emotions emotion, string said)
    {
        Build(true, emotion);
        chat.UseRandomStatementsFromCatObject = fromCat;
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
        chat.Speak("Hi!");
        EngineHost.Frame();
        cat.Emotion = CatControllerScript.Emotions.Sad;
        EngineHost.Frame();
        Assert.Equal("Boo hoo.", dialog.statement);
    }

    [Theory]
    [InlineData(null, "Vowel")]
    [InlineData(false, "MouthClosed")]
    public void A_scripted_line_talks_by_its_letters_unless_told_to_follow_its_cues(bool? autoTalk, string head)
    {
        Build(true);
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

        intro.exploded = true;
        EngineHost.Frame();
        Assert.Equal("Whoa! Uh, okay? Here we go!", dialog.statement);
        Assert.Empty(EngineHost.Errors);
    }
}
