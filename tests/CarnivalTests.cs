/*
 * Drives the carnival booths through whole rounds, checking coins, balls, the carney's lines and
 * the return to scene build index 1. Each test builds a booth through Carnival.Booth, with an
 * optional callback that adds the parts that booth looks up. The test then answers the decision
 * panel and flings the launcher's ball. Contacts are reported by hand through EngineHost.Touch,
 * and Miss ends a shot by moving the ball away. The helpers only work in order: Answer waits for
 * the panel, and PayAndFling needs the launcher unlocked after a YES.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J38 decision prompt, J39 dunk tank, J40 milk bottles, J41 rail roll.</summary>
public class CarnivalTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this setup runs before each one.
    /// </summary>
    public CarnivalTests()
    {
        // Nothing holds the hanging carney up but a joint, and joints are not solved.
        Physics2D.gravity = Vector2.zero;
        // Three coins let a test tell a paid round (2 left) from a refused one (3 left) and from
        // paying at zero (-1).
        GameManager.numCoins = 3;
    }

    /// <summary>
    /// Looked up on every call rather than cached, so it always finds the launcher of the booth
    /// built by the running test.
    /// </summary>
    static LauncherController Launcher() { return UnityEngine.Object.FindObjectOfType<LauncherController>(); }

    static DecisionScript Decision() { return Carnival.Panel("DecisionPanel").GetComponent<DecisionScript>(); }

    /// <summary>Lets the barker talk until the decision panel shows, and answers it.</summary>
    static void Answer(string choice)
    {
        // If the panel never shows, the assert fails here rather than at the click.
        Assert.True(Carnival.Until(() => Carnival.Panel("DecisionPanel").activeSelf));
        Carnival.Click(Decision(), choice);
        EngineHost.Frame();
    }

    /// <summary>Pays, waits for the launcher to unlock and flings its ball; returns the ball.</summary>
    static GameObject PayAndFling()
    {
        // A YES is what unlocks the launcher, so the wait below depends on this answer.
        Answer("YES");
        Assert.True(Carnival.Until(() => !Launcher().launcherDisabled));
        GameObject ball = Launcher().GetLoadedBall();
        Vector3 at = ball.transform.position;
        // The drag starts on the loaded ball and ends 2 units left and 1.5 units below it, and the
        // same ball object is returned to the caller.
        Drag(at, at + new Vector3(-2, -1.5f));
        return ball;
    }

    static List<string> Lines(object game, string field)
    {
        // Reads a private instance field by name; a misspelt name makes GetField return null, so
        // the call throws rather than yielding an empty list.
        return (List<string>)game.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
    }

    /// <summary>
    /// Tests that call this then wait for the losing line and expect one ball fewer.
    /// </summary>
    static void Miss(GameObject ball) { ball.transform.position = new Vector3(0, -200); }

    /// <summary>
    /// Every round, won or lost, is expected to end with build index 1 active.
    /// </summary>
    static bool LeftTheBooth() { return SceneManager.GetActiveScene().buildIndex == 1; }

    static void Hit(GameObject ball, GameObject target)
    {
        EngineHost.Touch(ball.GetComponent<Collider2D>(), target.GetComponent<Collider2D>(), new Vector2(12, 0));
    }

    /// <summary>
    /// The collider is solid unless trigger is passed, so the part can take Touch reports as an
    /// ordinary body.
    /// </summary>
    static GameObject Part(GameObject parent, string name, bool trigger = false)
    {
        GameObject part = Level.Child(parent, name);
        part.AddComponent<BoxCollider2D>().isTrigger = trigger;
        return part;
    }

    [Fact]
    public void A_prompt_shows_the_question_and_a_button_per_choice_and_a_click_answers_it()
    {
        DecisionScript decision = null;
        EngineHost.Build(() => decision = Carnival.DecisionPanel(new GameObject("ScoreCanvas")));
        decision.gameObject.SetActive(true);
        EngineHost.Frame();

        decision.Prompt("PLAY?", new List<string> { "YES", "NO", "LATER" });
        // Sent while the first prompt is still open; the asserts below expect the first question
        // and its three buttons to stay.
        decision.Prompt("IGNORED WHILE OPEN?", new List<string> { "A" });
        EngineHost.Frame();
        Assert.Equal("PLAY?", GameManager.getDescendant(decision.gameObject, "DecisionText").GetComponent<TextMeshProUGUI>().text);
        // The two sort keys put "YES" first, "NO" second and the rest after, because false sorts
        // before true. Buttons read as LATER, NO, YES in any child order therefore compare as YES,
        // NO, LATER.
        Assert.Equal(new[] { "YES", "NO", "LATER" }, decision.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).OrderBy(t => t != "YES").ThenBy(t => t != "NO"));

        Carnival.Click(decision, "NO");
        EngineHost.Frame();

        Assert.Equal("NO", decision.DecisionMade);
        // After the click only one button is expected to be left under the panel.
        Assert.Single(decision.GetComponentsInChildren<Button>());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Dunk_tank_yes_pays_a_coin_and_a_ball_on_the_target_dunks_the_carney_and_wins()
    {
        GameObject button = null;
        DunkTankGameChoreography game = Carnival.Booth<DunkTankGameChoreography>(g =>
        {
            // The dunk booth needs a button with an Animator and a first child named
            // Bounce_pad_small whose script points back to the button; Hit below targets that
            // child.
            button = new GameObject("Dunk_button");
            button.AddComponent<Animator>();
            GameObject pad = Part(button, "Bounce_pad_small");
            pad.AddComponent<Bounce_pad_small_script>().parent = button;
        });
        CatControllerScript carney = game.carneyCat.GetComponent<CatControllerScript>();
        // Before anyone pays, the launcher must stay locked.
        EngineHost.Frames(2);
        Assert.True(Launcher().launcherDisabled);

        Assert.True(Carnival.Until(() => Carnival.Panel("DecisionPanel").activeSelf));
        Assert.StartsWith("DON'T WASTE YOUR MONEY", Carnival.Said());
        GameObject ball = PayAndFling();
        Assert.Equal(2, GameManager.numCoins);
        Assert.False(Carnival.Panel("DecisionPanel").activeSelf);
        // Flinging takes one ball from the count; a win is expected to hand it back (see the check
        // before the end).
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);

        Hit(ball, button.transform.GetChild(0).gameObject);
        // A hit on the pad is expected to drop the carney from his handlebar at once.
        Assert.Null(carney.ConnectedHandleBar);
        Assert.Equal("MEEEEEEEOOOOOOOOOWWWWWWWWW!", Carnival.Said());
        Assert.True(Carnival.Until(() => Carnival.Said().StartsWith("CONGRATULATIONS")));

        Assert.True(Carnival.Until(LeftTheBooth));
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Dunk_tank_a_missed_shot_loses_the_round_and_a_ball_on_the_carney_makes_him_say_ouch()
    {
        DunkTankGameChoreography game = Carnival.Booth<DunkTankGameChoreography>();
        GameObject ball = PayAndFling();
        // Two frames after the fling the launcher is locked again, so only one shot is allowed per
        // coin.
        EngineHost.Frames(2);
        Assert.True(Launcher().launcherDisabled);

        Hit(ball, GameManager.getDescendant(game.carneyCat, "Cat_body"));
        EngineHost.Frame();
        Assert.NotNull(game.carneyCat.GetComponent<CatControllerScript>().ConnectedHandleBar);
        // Stored lines are compared after any leading '1' and '0' characters are stripped, because
        // the text shown is expected without them.
        Assert.Contains(Carnival.Said(), Lines(game, "ouchStatements").Select(l => l.TrimStart('1', '0')));

        Miss(ball);
        Assert.True(Carnival.Until(() => Carnival.Said() == "SO CLOSE! BETTER LUCK NEXT TIME!"));
        Assert.True(Carnival.Until(LeftTheBooth));
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);
    }

    [Theory]
    [InlineData(typeof(DunkTankGameChoreography), "HAHAHA! PATHETIC!")]
    [InlineData(typeof(MilkBottleGameChoreography), "SUIT YOURSELF.")]
    [InlineData(typeof(RailRollGameChoreography), "YOU SAW ME OILING")]
    public void Saying_no_costs_nothing_and_the_carney_sends_the_cat_on(Type game, string reply)
    {
        // Booth is generic, so reflection builds the method for each booth type, with null as the
        // setup callback.
        typeof(Carnival).GetMethod("Booth").MakeGenericMethod(game).Invoke(null, new object[] { null });
        Answer("NO");

        Assert.True(Carnival.Until(() => Carnival.Said().StartsWith(reply)));
        Assert.True(Carnival.Until(LeftTheBooth));
        Assert.Equal(3, GameManager.numCoins);
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(typeof(DunkTankGameChoreography))]
    [InlineData(typeof(MilkBottleGameChoreography))]
    [InlineData(typeof(RailRollGameChoreography))]
    public void Paying_with_no_coins_is_not_refused_and_leaves_the_count_below_zero(Type game)
    {
        // Starting from zero shows that a YES is accepted without a balance check.
        GameManager.numCoins = 0;
        typeof(Carnival).GetMethod("Booth").MakeGenericMethod(game).Invoke(null, new object[] { null });
        Answer("YES");

        Assert.True(Carnival.Until(() => !Launcher().launcherDisabled));
        Assert.Equal(-1, GameManager.numCoins);
    }

    static MilkBottleDetector Shelf(List<GameObject> bottles)
    {
        // Builds a trigger shelf and three bottles, each with a body and two solid parts, so six
        // colliders can sit inside the trigger.
        GameObject shelf = new GameObject("MilkBottleDetector");
        shelf.AddComponent<BoxCollider2D>().isTrigger = true;
        MilkBottleDetector detector = shelf.AddComponent<MilkBottleDetector>();
        for (int i = 0; i < 3; i++)
        {
            GameObject bottle = new GameObject("Milk_bottle" + i);
            bottle.AddComponent<Rigidbody2D>();
            Part(bottle, "Bottle_top");
            Part(bottle, "Bottle_bottom");
            detector.MilkBottles.Add(bottle);
            bottles.Add(bottle);
        }
        return detector;
    }

    static void Shelve(MilkBottleDetector shelf, IEnumerable<GameObject> bottles, EngineHost.Contact contact)
    {
        // Every collider under each bottle reports the same contact against the shelf, with a zero
        // Vector2 as the third argument.
        foreach (Collider2D part in bottles.SelectMany(b => b.GetComponentsInChildren<Collider2D>()))
        {
            EngineHost.Touch(part, shelf.GetComponent<Collider2D>(), default(Vector2), contact);
        }
    }

    [Theory]
    [InlineData(3, true)]
    [InlineData(2, false)]
    public void Milk_bottles_win_only_when_the_one_shot_clears_every_bottle_off_the_shelf(int knockedOff, bool wins)
    {
        List<GameObject> bottles = new List<GameObject>();
        MilkBottleDetector shelf = null;
        MilkBottleGameChoreography game = Carnival.Booth<MilkBottleGameChoreography>(g => shelf = Shelf(bottles));
        EngineHost.Frame();
        Shelve(shelf, bottles, EngineHost.Contact.Enter);
        // Three bottles with two parts each gives six entries.
        Assert.Equal(6, shelf.MilkBottlePartsInsideTrigger.Count);
        Assert.True(Carnival.Until(() => Carnival.Panel("DialogPanel").activeSelf));
        // The dialog is expected within 0.1 seconds after the game's stepRightUpTime.
        Assert.InRange(Time.time, game.stepRightUpTime, game.stepRightUpTime + 0.1f);
        Assert.StartsWith("STEP RIGHT UP!", Carnival.Said());

        GameObject ball = PayAndFling();
        Assert.Equal(2, GameManager.numCoins);
        EngineHost.Frames(2);
        Assert.True(Launcher().launcherDisabled);
        // With 3, all six parts leave the trigger; with 2, the last bottle's two parts stay and
        // the round is lost.
        Shelve(shelf, bottles.Take(knockedOff), EngineHost.Contact.Exit);
        // Moving the ball away ends the shot, so the result is taken from the shelf state left by
        // the exits.
        Miss(ball);

        Assert.True(Carnival.Until(() => Carnival.Said().StartsWith(wins ? "CONGRATULATIONS" : "SO CLOSE!")));
        Assert.True(Carnival.Until(LeftTheBooth));
        Assert.Equal(GameManager.initialNumBalls - (wins ? 0 : 1), GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    static GameObject Trough(GameObject game)
    {
        // The game object itself becomes the trough trigger, and a Saw part carrying
        // Saw_blade_script is added for the saw test.
        game.AddComponent<BoxCollider2D>().isTrigger = true;
        Part(new GameObject("Saw_blade"), "Saw").AddComponent<Saw_blade_script>();
        return game;
    }

    [Theory]
    [InlineData(false, "CONGRATULATIONS SIR!")]
    [InlineData(true, "WHO SAYS CHEATERS NEVER WIN!")]
    public void Rail_roll_a_ball_resting_a_second_in_the_trough_wins_an_extra_life(bool offTheCarney, string line)
    {
        RailRollGameChoreography game = Carnival.Booth<RailRollGameChoreography>(g => Trough(g));
        GameObject ball = PayAndFling();
        Assert.Equal(2, GameManager.numCoins);
        // A hit on the carney before landing switches the winning line to the cheater's one.
        if (offTheCarney)
        {
            Hit(ball, GameManager.getDescendant(game.carneyCat, "Cat_body"));
            EngineHost.Frame();
        }
        // The ball is stopped so that it counts as resting once the trough contact is reported.
        ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        EngineHost.Touch(ball.GetComponent<Collider2D>(), game.GetComponent<Collider2D>());
        EngineHost.Frames(50);
        // Fifty frames after entry the line must still be missing, so the win waits for the ball
        // to rest and does not come on contact.
        Assert.DoesNotContain(line, Carnival.Said());

        Assert.True(Carnival.Until(() => Carnival.Said().StartsWith(line)));
        Assert.True(Carnival.Until(LeftTheBooth));
        Assert.Equal(GameManager.initialNumBalls, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Rail_roll_a_saw_blade_hit_draws_a_reaction_and_a_ball_lost_outside_the_trough_loses()
    {
        RailRollGameChoreography game = Carnival.Booth<RailRollGameChoreography>(g => Trough(g));
        GameObject ball = PayAndFling();
        Assert.True(Launcher().launcherDisabled);

        Hit(ball, GameObject.Find("Saw"));
        // The reaction must be one of the game's private buzzSawStatements lines, taken as stored.
        Assert.Contains(Carnival.Said(), Lines(game, "buzzSawStatements"));

        Miss(ball);
        Assert.True(Carnival.Until(() => Carnival.Said() == "SO CLOSE! BETTER LUCK NEXT TIME!"));
        Assert.True(Carnival.Until(LeftTheBooth));
        Assert.Equal(GameManager.initialNumBalls - 1, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }
}
