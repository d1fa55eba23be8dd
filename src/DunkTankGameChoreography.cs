/*
 * Runs a carnival dunk-tank minigame as a state machine in Update: after a short delay the carney
 * cat taunts the player through the shared dialog panel, a yes/no prompt asks for one coin, and a
 * yes spends the coin and unlocks the launcher for one shot. Most steps advance only once the
 * current dialog line has closed. DunkButtonHit, fed by the bounce pad event, and the
 * ball-tracking code in Update both write DunkTankGameState to reach Won or Lost. Every ending
 * leads to levelEndScript.goToNextScene.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DunkTankGameChoreography : MonoBehaviour
{
    /// <summary>
    /// Its CatControllerScript is passed to every dialog line spoken here, and it is the cat that
    /// DunkButtonHit disconnects to dunk it.
    /// </summary>
    public GameObject carneyCat;

    private CatControllerScript carneyCatController;

    /// <summary>
    /// Set in Start; Update does nothing until stepRightUpTime seconds have passed since this time.
    /// </summary>
    private float startTime;

    private GameObject dialogPanel;
    private DialogScript dialogScript;

    private GameObject decisionPanel;
    private DecisionScript decisionScript;

    private GameObject decisionText;
    private TextMeshProUGUI decisionTextText;

    /// <summary>
    /// Lines the carney cat says, picked at random, each time its controller reports being hit.
    /// </summary>
    private List<string> ouchStatements = new List<string>
    {
        "10OUCH! WATCH WHERE YOU'RE FLINGING, PAL!",
        "10OOF! HEY DUMMY, THE BUTTON IS OVER THERE!",
        "10MEOW! YOU'RE NOT SUPPOSED TO HIT ME!",
        "10OWW! I DON'T GET PAID ENOUGH FOR THIS ABUSE!",
        "10YO! STOP HITTING ME, JERK!",
        "10HEY! THAT'S RUDE DUDE! QUIT IT!",
        "10OWWEE! THAT'S GOING TO LEAVE A MARK!",
        "10WAAA! I'M GOING TO CRY!",
        "10OOF! COME ON MAN! GIMME A BREAK!",
        "OUCH!",
        "OOF!",
        "THAT SMARTS!",
        "HEY!",
    };

    /// <summary>
    /// StepRightUp is the first member, so the default value of DunkTankGameState starts the
    /// sequence there.
    /// </summary>
    private enum DunkTankGameStates
    {
        StepRightUp,
        YouSir,
        PromptToPlay,
        DecidingToPlay,
        DecidedYes,
        DecidedNo,
        SuitYourself,
        TakingShot,
        ShotTaken,
        Won,
        Lost,
        Congratulations,
        BetterLuckNextTime,
        HitCarneyCat,
    }

    private DunkTankGameStates DunkTankGameState;
    /// <summary>
    /// Delay before the first taunt: with 1.4, the opening line appears on the first frame at least
    /// 1.4 s after Start.
    /// </summary>
    public float stepRightUpTime = 1.4f;

    private LevelEndScript levelEndScript;

    /// <summary>
    /// Ball count recorded when the player pays; a later drop below it marks the shot, and the same
    /// number names the ball object searched for afterwards.
    /// </summary>
    private int numBallsBeforeShot;
    private GameObject flungBall;
    private AliveTest flungBallAliveTest;
    /// <summary>
    /// Latches once the flung ball has been found, so the name lookup stops and the ball's
    /// AliveTest is watched instead.
    /// </summary>
    private bool aliveTestFound;

    private LauncherController launcherController;

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means the static OnBounced event only
    /// reaches this handler while the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        Bounce_pad_small_script.OnBounced += DunkButtonHit;
    }

    private void OnDisable()
    {
        Bounce_pad_small_script.OnBounced -= DunkButtonHit;
    }

    /// <summary>
    /// Dunks the cat only when a Player-tagged object bounces and the cat still hangs on its
    /// handlebar, so bounces after the disconnect do nothing. It does not check DunkTankGameState,
    /// so such a hit at any stage switches to Won, which Update acts on once the yowl closes.
    /// </summary>
    private void DunkButtonHit(GameObject collisionObject)
    {
        if (collisionObject.tag == "Player" && carneyCatController != null && carneyCatController.ConnectedHandleBar != null)
        {
            carneyCatController.disconnectCat();
            dialogPanel.SetActive(true);
            dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
            dialogScript.SetCatControllerScript(carneyCatController);
            dialogScript.statement = "MEEEEEEEOOOOOOOOOWWWWWWWWW!";
            dialogScript.statementStartTime = Time.time;
            dialogScript.DoUpdate();
            DunkTankGameState = DunkTankGameStates.Won;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        carneyCatController = carneyCat.GetComponent<CatControllerScript>();

        GameObject ScoreCanvas = GameObject.Find("ScoreCanvas");
        dialogPanel = GameManager.getDescendant(ScoreCanvas, "DialogPanel");
        dialogScript = dialogPanel.GetComponent<DialogScript>();
        dialogScript.TapToSkip = true;

        decisionPanel = GameManager.getDescendant(ScoreCanvas, "DecisionPanel");
        decisionScript = decisionPanel.GetComponent<DecisionScript>();

        decisionText = GameManager.getDescendant(decisionPanel, "DecisionText");
        decisionTextText = decisionText.GetComponent<TextMeshProUGUI>();
        decisionTextText.text = "";

        levelEndScript = FindObjectOfType<LevelEndScript>();

        startTime = Time.time;

        launcherController = FindObjectOfType<LauncherController>();
        // The launcher stays locked through the intro and the prompt; only the DecidedYes step
        // unlocks it.
        launcherController.launcherDisabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time - startTime >= stepRightUpTime)
        {
            if (DunkTankGameState == DunkTankGameStates.StepRightUp)
            {
                dialogPanel.SetActive(true);
                // AutoTalk is switched on here only, for the opening line, and this class never
                // switches it back off.
                dialogScript.AutoTalk = true;
                dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                dialogScript.SetCatControllerScript(carneyCatController);
                dialogScript.statement = "HEY THERE WIMP! YOU CLEARLY DON'T HAVE WHAT IT TAKES TO KNOCK ME INTO THE TANK!";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                DunkTankGameState = DunkTankGameStates.YouSir;
            }
            else
            {
                // The scripted chain runs only on frames where the dialog panel is inactive, so
                // each step waits for the previous line to be closed before showing the next one.
                if (!dialogPanel.activeSelf)
                {
                    if (DunkTankGameState == DunkTankGameStates.YouSir)
                    {
                        dialogPanel.SetActive(true);
                        dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                        dialogScript.SetCatControllerScript(carneyCatController);
                        dialogScript.statement = "DON'T WASTE YOUR MONEY! YOU DON'T HAVE A CHANCE! NAA NAAA NAAA!";
                        dialogScript.statementStartTime = Time.time;
                        dialogScript.DoUpdate();
                        DunkTankGameState = DunkTankGameStates.PromptToPlay;
                    }
                    else if (DunkTankGameState == DunkTankGameStates.PromptToPlay)
                    {
                        decisionPanel.SetActive(true);
                        // Shown once; the next state polls for the answer on later frames.
                        decisionScript.Prompt("PAY ONE COIN TO PLAY THE DUNK TANK GAME?", new List<string> { "YES", "NO" });
                        DunkTankGameState = DunkTankGameStates.DecidingToPlay;
                    }
                    else if (DunkTankGameState == DunkTankGameStates.DecidingToPlay)
                    {
                        // Polls each frame until the decision script reports a choice; any answer
                        // other than YES is treated as a refusal.
                        if (decisionScript.DecisionMade != "")
                        {
                            DunkTankGameState = decisionScript.DecisionMade == "YES" ? DunkTankGameStates.DecidedYes : DunkTankGameStates.DecidedNo;
                            decisionPanel.SetActive(false);
                        }
                    }
                    else if (DunkTankGameState == DunkTankGameStates.DecidedNo)
                    {
                        dialogPanel.SetActive(true);
                        dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                        dialogScript.SetCatControllerScript(carneyCatController);
                        dialogScript.statement = "HAHAHA! PATHETIC! MOVE ALONG THEN, RUBBER ARM.";
                        dialogScript.statementStartTime = Time.time;
                        dialogScript.DoUpdate();
                        DunkTankGameState = DunkTankGameStates.SuitYourself;
                    }
                    else if (DunkTankGameState == DunkTankGameStates.SuitYourself)
                    {
                        // Reached after the mocking line closes, so declining ends the level
                        // without a shot.
                        levelEndScript.goToNextScene();
                    }
                    else if (DunkTankGameState == DunkTankGameStates.DecidedYes)
                    {
                        dialogPanel.SetActive(true);
                        dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                        dialogScript.SetCatControllerScript(carneyCatController);
                        dialogScript.statement = "WELL WELL WELL. SO YOU THINK YOU CAN HIT THAT BUTTON FROM WAY OVER THERE DO YA? HAHAHA GOOD LUCK, KITTY CAT!";
                        dialogScript.statementStartTime = Time.time;
                        dialogScript.DoUpdate();
                        levelEndScript.GetComponent<AudioSource>().PlayOneShot(levelEndScript.blingSound);

                        // Pays the coin and snapshots the ball count before unlocking the
                        // launcher, so the first decrease seen in TakingShot is the shot. Example:
                        // with 3 balls the snapshot is 3, and numBalls falling to 2 moves the
                        // state to ShotTaken.
                        GameManager.numCoins--;
                        numBallsBeforeShot = GameManager.numBalls;
                        launcherController.launcherDisabled = false;
                        DunkTankGameState = DunkTankGameStates.TakingShot;
                    }
                    else if (DunkTankGameState == DunkTankGameStates.Won)
                    {
                        // Won is set by DunkButtonHit; this line waits for the yowl to close.
                        dialogPanel.SetActive(true);
                        dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                        dialogScript.SetCatControllerScript(carneyCatController);
                        dialogScript.statement = "CONGRATULATIONS SIR! HERE'S YOUR PRIZE!";
                        dialogScript.statementStartTime = Time.time;
                        dialogScript.DoUpdate();
                        DunkTankGameState = DunkTankGameStates.Congratulations;
                    }
                    else if (DunkTankGameState == DunkTankGameStates.Lost)
                    {
                        dialogPanel.SetActive(true);
                        dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                        dialogScript.SetCatControllerScript(carneyCatController);
                        dialogScript.statement = "SO CLOSE! BETTER LUCK NEXT TIME!";
                        dialogScript.statementStartTime = Time.time;
                        dialogScript.DoUpdate();
                        DunkTankGameState = DunkTankGameStates.BetterLuckNextTime;
                    }
                    else if (DunkTankGameState == DunkTankGameStates.Congratulations)
                    {
                        // The prize is one extra ball, added just before leaving the scene.
                        GameManager.numBalls++;
                        levelEndScript.goToNextScene();
                    }
                    else if (DunkTankGameState == DunkTankGameStates.BetterLuckNextTime)
                    {
                        levelEndScript.goToNextScene();
                    }
                    else if (DunkTankGameState == DunkTankGameStates.HitCarneyCat)
                    {
                        levelEndScript.goToNextScene();
                    }
                }

                // Checked on every frame past the intro, even while another line is showing, so a
                // hit replaces the current statement; clearing wasHit makes each hit speak only
                // once.
                if (carneyCatController.wasHit)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    // The int overload of Random.Range excludes the max, so the index lands in
                    // 0..Count-1.
                    dialogScript.statement = ouchStatements[Random.Range(0, ouchStatements.Count)];
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    carneyCatController.wasHit = false;
                }

                // One shot, as in the milk bottle game: the launcher is relocked once the ball is
                // flung, and a flung ball that goes out of play without hitting the button loses.
                if (DunkTankGameState == DunkTankGameStates.TakingShot)
                {
                    if (GameManager.numBalls < numBallsBeforeShot)
                    {
                        launcherController.launcherDisabled = true;
                        DunkTankGameState = DunkTankGameStates.ShotTaken;
                    }
                }
                else if (DunkTankGameState == DunkTankGameStates.ShotTaken)
                {
                    if (!aliveTestFound)
                    {
                        // The ball may not exist yet on the frame the count drops, so the search
                        // repeats each frame; with a snapshot of 3 it looks for RubberBall3.
                        flungBall = GameObject.Find("RubberBall" + numBallsBeforeShot.ToString());
                        if (flungBall != null)
                        {
                            flungBallAliveTest = flungBall.GetComponent<AliveTest>();
                            aliveTestFound = true;
                        }
                    }
                    else if (flungBallAliveTest == null || !flungBallAliveTest.isAlive || flungBallAliveTest.isDead)
                    {
                        // A flung ball whose AliveTest is missing, not alive or dead means a loss.
                        // If DunkButtonHit set Won first, the state is no longer ShotTaken and
                        // this check stops running.
                        DunkTankGameState = DunkTankGameStates.Lost;
                    }
                }
            }
        }
    }
}
