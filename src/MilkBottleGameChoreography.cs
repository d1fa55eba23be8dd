/*
 * Runs the milk bottle mini-game as a state machine polled in Update once stepRightUpTime has
 * passed since Start. Dialog states advance one step each time the dialog panel is no longer
 * active: a pitch, a yes/no prompt, then a refusal or a paid shot. A paid shot costs a coin,
 * records the ball count and enables the launcher. The game is won when no bottle parts remain in
 * the detector's trigger, and lost when the fired ball stops being alive. Killing the carney cat
 * overrides any state. Every ending calls goToNextScene.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MilkBottleGameChoreography : MonoBehaviour
{
    public float stepRightUpTime = 1.4f;

    /// <summary>
    /// StepRightUp is the zero value, so the game starts there without an explicit assignment.
    /// </summary>
    private enum MilkBottleGameStates { StepRightUp, YouSir, PromptToPlay, DecidingToPlay, DecidedYes, DecidedNo, SuitYourself, TakingShot, ShotTaken, Won, Lost, Congratulations, BetterLuckNextTime, KilledCarneyCat }
    MilkBottleGameStates milkBottleGameState;

    public GameObject carneyCat;
    CatControllerScript carneyCatController;
    GameObject dialogPanel;
    DialogScript dialogScript;
    GameObject decisionPanel;
    DecisionScript decisionScript;
    GameObject decisionText;
    TextMeshProUGUI decisionTextText;
    float startTime;
    MilkBottleDetector milkBottleDetector;
    LevelEndScript levelEndScript;
    /// <summary>
    /// Ball count at payment; a drop below it marks the shot as taken, and the value also names the
    /// ball to track.
    /// </summary>
    int numBallsBeforeShot;
    GameObject flungBall = null;
    AliveTest flungBallAliveTest = null;
    bool aliveTestFound = false;

    LauncherController launcherController;

    void Start()
    {
        carneyCatController = carneyCat.GetComponent<CatControllerScript>();
        GameObject scoreCanvas = GameObject.Find("ScoreCanvas");
        dialogPanel = GameManager.getDescendant(scoreCanvas, "DialogPanel");
        dialogScript = dialogPanel.GetComponent<DialogScript>();
        dialogScript.TapToSkip = true;
        decisionPanel = GameManager.getDescendant(scoreCanvas, "DecisionPanel");
        decisionScript = decisionPanel.GetComponent<DecisionScript>();
        decisionText = GameManager.getDescendant(decisionPanel, "DecisionText");
        decisionTextText = decisionText.GetComponent<TextMeshProUGUI>();
        decisionTextText.text = "";
        milkBottleDetector = FindObjectOfType<MilkBottleDetector>();
        levelEndScript = FindObjectOfType<LevelEndScript>();
        startTime = Time.time;
        launcherController = FindObjectOfType<LauncherController>();
        // The launcher stays off until the player pays, so no ball can be fired before the deal.
        launcherController.launcherDisabled = true;
    }

    void Update()
    {
        if(Time.time - startTime >= stepRightUpTime)
        {
            // The opening line is shown as soon as the delay passes, without waiting for the
            // panel; AutoTalk is set only here.
            if(milkBottleGameState== MilkBottleGameStates.StepRightUp)
            {
                // First, say something
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                dialogScript.SetCatControllerScript(carneyCatController);
                dialogScript.AutoTalk = true;
                dialogScript.statement = "STEP RIGHT UP! STEP RIGHT UP! MILK BOTTLE GAME! KNOCK THEM DOWN AND WIN A PRIZE!";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                milkBottleGameState = MilkBottleGameStates.YouSir;
            }
            else if(!dialogPanel.activeSelf)
            {
                if(milkBottleGameState== MilkBottleGameStates.YouSir)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "YOU SIR! YOU LOOK LIKE A STRAPPING YOUNG CAT. WOULD YOU LIKE TO PLAY? ONLY ONE COIN!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    milkBottleGameState = MilkBottleGameStates.PromptToPlay;
                }
                else if (milkBottleGameState == MilkBottleGameStates.PromptToPlay)
                {
                    decisionPanel.SetActive(true);
                    decisionScript.Prompt("PAY ONE COIN TO PLAY THE MILK BOTTLE GAME?", new List<string>() { "YES", "NO" });
                    milkBottleGameState = MilkBottleGameStates.DecidingToPlay;
                }
                else if(milkBottleGameState == MilkBottleGameStates.DecidingToPlay)
                {
                    // Waits until DecisionMade holds a choice; "YES" leads to DecidedYes and any
                    // other answer to DecidedNo.
                    if(decisionScript.DecisionMade != "")
                    {
                        milkBottleGameState = (decisionScript.DecisionMade == "YES" ? MilkBottleGameStates.DecidedYes : MilkBottleGameStates.DecidedNo);
                        decisionPanel.SetActive(false);
                    }
                }
                else if(milkBottleGameState == MilkBottleGameStates.DecidedNo)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "SUIT YOURSELF. CAN'T WIN IF YOU DON'T PLAY, CHEAPSKATE!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    milkBottleGameState = MilkBottleGameStates.SuitYourself;
                }
                else if (milkBottleGameState == MilkBottleGameStates.SuitYourself)
                {
                    // The state stays SuitYourself, so goToNextScene is called on every frame the
                    // panel is closed.
                    levelEndScript.goToNextScene();
                }
                else if (milkBottleGameState == MilkBottleGameStates.DecidedYes)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "OKAY GREAT! ONE SHOT TO KNOCK ALL THREE BOTTLES OFF THE TABLE. GOOD LUCK!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    // Plays the sound, pays the coin, snapshots the ball count and arms the
                    // launcher. TakingShot is polled outside the panel check, so the shot is
                    // watched even while this line is on screen.
                    levelEndScript.GetComponent<AudioSource>().PlayOneShot(levelEndScript.blingSound);
                    GameManager.numCoins--;
                    numBallsBeforeShot = GameManager.numBalls;
                    launcherController.launcherDisabled = false;
                    milkBottleGameState = MilkBottleGameStates.TakingShot;
                }
                else if(milkBottleGameState == MilkBottleGameStates.Won)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "CONGRATULATIONS SIR! HERE'S YOUR PRIZE!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    milkBottleGameState = MilkBottleGameStates.Congratulations;
                }
                else if (milkBottleGameState == MilkBottleGameStates.Lost)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "SO CLOSE! BETTER LUCK NEXT TIME!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    milkBottleGameState = MilkBottleGameStates.BetterLuckNextTime;
                }
                else if (milkBottleGameState == MilkBottleGameStates.Congratulations)
                {
                    // The prize is one extra ball, added before leaving the scene.
                    GameManager.numBalls++;
                    levelEndScript.goToNextScene();
                }
                else if (milkBottleGameState == MilkBottleGameStates.BetterLuckNextTime)
                {
                    levelEndScript.goToNextScene();
                }
                else if (milkBottleGameState == MilkBottleGameStates.KilledCarneyCat)
                {
                    levelEndScript.goToNextScene();
                }
            }
            // Checked every frame after the delay, whatever the state, so killing the carney cat
            // cuts into the game and ends the scene once the scream's panel closes.
            if (carneyCatController.isDead && milkBottleGameState != MilkBottleGameStates.KilledCarneyCat)
            {
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                dialogScript.SetCatControllerScript(carneyCatController);
                dialogScript.statement = "AAAAAHHHGGG!";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                milkBottleGameState = MilkBottleGameStates.KilledCarneyCat;
            }
            if (milkBottleGameState == MilkBottleGameStates.TakingShot)
            {
                // A lower ball count than at payment means a ball has been fired; disabling the
                // launcher limits the player to one shot.
                if (GameManager.numBalls < numBallsBeforeShot)
                {
                    launcherController.launcherDisabled = true;
                    milkBottleGameState = MilkBottleGameStates.ShotTaken;
                }
            }
            else if (milkBottleGameState == MilkBottleGameStates.ShotTaken)
            {
                // Won as soon as no milk bottle parts are inside the detector's trigger; this is
                // tested before the loss check each frame, so a win counts even while the ball is
                // still alive.
                if (milkBottleDetector.MilkBottlePartsInsideTrigger.Count == 0)
                {
                    milkBottleGameState = MilkBottleGameStates.Won;
                }
                else if (!aliveTestFound)
                {
                    if (flungBallAliveTest == null)
                    {
                        // The fired ball is looked up by a name built from the pre-shot count,
                        // e.g. 3 balls before the shot gives RubberBall3; until it exists the
                        // search repeats each frame.
                        flungBall = GameObject.Find("RubberBall" + numBallsBeforeShot.ToString());
                        if (flungBall != null)
                        {
                            flungBallAliveTest = flungBall.GetComponent<AliveTest>();
                            aliveTestFound = true;
                        }
                    }
                }
                else if (aliveTestFound)
                {
                    // Lost when the ball's AliveTest is missing or destroyed (Unity's null check
                    // treats destroyed objects as null), is no longer alive, or reports dead.
                    if (flungBallAliveTest == null || !flungBallAliveTest.isAlive || flungBallAliveTest.isDead)
                    {
                        milkBottleGameState = MilkBottleGameStates.Lost;
                    }
                }
            }

        }
    }
}
