/*
 * Runs a scripted carnival rail game as a state machine in Update, starting after stepRightUpTime.
 * The greeting is shown at once. Each later state waits until the dialog panel has been dismissed,
 * then shows the next line or prompt and moves on. The states go from the rules, to the
 * pay-one-coin choice, to taking the shot, to a win or loss, and then to the next scene. The
 * launcher stays locked until the player pays and is locked again once a ball is flung. A player
 * object that stays in this object's trigger for one second wins the round. The flung ball going
 * out of play loses it. Saw blade hits and hits on the carney cat interrupt with random lines.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RailRollGameChoreography : MonoBehaviour
{

    public GameObject carneyCat;
    private CatControllerScript carneyCatController;
    float startTime;

    public float stepRightUpTime = 1.4f;
    GameObject dialogPanel;
    DialogScript dialogScript;
    GameObject decisionPanel;
    DecisionScript decisionScript;
    GameObject decisionText;
    TextMeshProUGUI decisionTextText;

    enum RailRollGameStates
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
        HitCarneyCat
    }
    /// <summary>
    /// Advanced only inside Update, except for the win and loss checks, which also run there each
    /// frame.
    /// </summary>
    RailRollGameStates RailRollGameState = RailRollGameStates.StepRightUp;
    LevelEndScript  levelEndScript;
    /// <summary>
    /// Snapshot of GameManager.numBalls taken when the player pays. The count dropping below it
    /// signals that a ball was flung.
    /// </summary>
    int numBallsBeforeShot;
    GameObject flungBall;
    AliveTest flungBallAliveTest;
    /// <summary>
    /// Stays true after the flung ball has been looked up, so the loss check runs from the next
    /// frame on.
    /// </summary>
    bool aliveTestFound;
    LauncherController launcherController;
    List<string> ouchStatements = new List<string>
    {
        "10OUCH! WATCH WHERE YOU'RE FLINGING, PAL!",
        "10OOF! HEY DUMMY, DID YOU FORGET THE RULES?!",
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
    List<string> buzzSawStatements = new List<string>
    {
        "YIKES!",
        "I THINK I'M GOING TO LOSE MY LUNCH.",
        "I TOLD YOU THIS GAME WAS DANGEROUS!",
        "I DON'T KNOW WHY THEY PUT BUZZ SAWS THERE INSTEAD OF SOMETHING A LITTLE LESS LETHAL.",
        "YOW! GOOD THING CATS HAVE NINE LIVES!",
        "CLEANUP, RAIL ROLL GAME!",
        "YOU SIGNED THE WAIVER. DON'T BOTHER TRYING TO SUE US.",
        "GROSS! I THINK I JUST GOT HIT BY A PIECE OF A JAW!",
        "HEY KITTY CAT, MAYBE THIS GAME IS TOO HARD FOR YOU?",
        "YOU'RE SUPPOSED TO AVOID THE BUZZ SAWS",
        "I JUST THREW UP A LITTLE",
        "THIS IS A GAME OF FINESSE, NOT BRUTE STRENGTH, BUDDY.",
    };

    /// <summary>
    /// Subscribes to a static event. The matching removal in OnDisable keeps a disabled or
    /// destroyed instance from receiving saw blade hits.
    /// </summary>
    void OnEnable()
    {
        Saw_blade_script.OnCollided += SawBladeHit;
    }

    void OnDisable()
    {
        Saw_blade_script.OnCollided -= SawBladeHit;
    }

    /// <summary>
    /// Speaks only for objects tagged Player, and only while the carney cat is still on its handle
    /// bar.
    /// </summary>
    void SawBladeHit(GameObject collisionObject)
    {
        if (collisionObject.tag == "Player" && carneyCatController != null)
        {
            if (carneyCatController.ConnectedHandleBar != null)
            {
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                dialogScript.SetCatControllerScript(carneyCatController);
                // Random.Range with int bounds excludes the maximum, so the index stays within the
                // list.
                dialogScript.statement = buzzSawStatements[Random.Range(0, buzzSawStatements.Count)];
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
            }
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // Looks up the dialog and decision panels under ScoreCanvas and clears the decision text.
        // It locks the launcher so nothing can be flung before the player pays.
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
        launcherController.launcherDisabled = true;
    }

    /// <summary>
    /// Set from the carney cat's wasHitBy. It is compared with ballInTrigger when the round is won.
    /// </summary>
    GameObject ballHitCarney = null;
    GameObject ballInTrigger = null;
    /// <summary>
    /// float.MaxValue means no win is pending. OnTriggerEnter2D sets it one second ahead.
    /// </summary>
    float timeToWin = float.MaxValue;

    // Update is called once per frame
    void Update()
    {
        // Nothing in Update happens until stepRightUpTime seconds after Start.
        if (Time.time - startTime >= stepRightUpTime)
        {
            // The greeting is shown without waiting for the panel. Every later state below waits
            // until the previous statement's panel has been closed.
            if (RailRollGameState == RailRollGameStates.StepRightUp)
            {
                dialogPanel.SetActive(true);
                dialogScript.AutoTalk = true;
                dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                dialogScript.SetCatControllerScript(carneyCatController);
                dialogScript.statement = "GREASING UP THE RAILS ALL DAY LONG, SPRAY SPRAY SPRA- HEY, YOU SIR! RAIL ROLL GAME! COME GIVE IT A TRY.";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                RailRollGameState = RailRollGameStates.YouSir;
            }
            else if (!dialogPanel.activeSelf)
            {
                if (RailRollGameState == RailRollGameStates.YouSir)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "ALL YOU HAVE TO DO IS ROLL UP THAT LITTLE HILL THERE, AVOID THE BUZZ SAWS AND END UP IN THAT TROUGH BELOW ME. EASY AS PIE!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    RailRollGameState = RailRollGameStates.PromptToPlay;
                }
                else if (RailRollGameState == RailRollGameStates.PromptToPlay)
                {
                    decisionPanel.SetActive(true);
                    decisionScript.Prompt("PAY ONE COIN TO PLAY THE RAIL ROLL GAME?", new List<string> {"YES", "NO"});
                    RailRollGameState = RailRollGameStates.DecidingToPlay;
                }
                else if (RailRollGameState == RailRollGameStates.DecidingToPlay)
                {
                    // An empty DecisionMade means no choice has been made yet. Any answer other
                    // than "YES" is treated as No.
                    if (decisionScript.DecisionMade != "")
                    {
                        RailRollGameState = decisionScript.DecisionMade == "YES" ? RailRollGameStates.DecidedYes : RailRollGameStates.DecidedNo ;
                        decisionPanel.SetActive(false);
                    }
                }
                else if (RailRollGameState == RailRollGameStates.DecidedNo)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "YOU SAW ME OILING THE TRACK DIDN'T YOU? DON'T TELL THE OTHER PATRONS!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    RailRollGameState = RailRollGameStates.SuitYourself;
                }
                else if (RailRollGameState == RailRollGameStates.SuitYourself)
                {
                    // Reached once the No reply has been dismissed.
                    levelEndScript.goToNextScene();
                }
                else if (RailRollGameState == RailRollGameStates.DecidedYes)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "EXCELLENT! NICE AND EASY NOW. GOOD LUCK, PAL!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    levelEndScript.GetComponent<AudioSource>().PlayOneShot(levelEndScript.blingSound);
                    // Charges the coin and snapshots the ball count before unlocking the launcher,
                    // so the drop after the shot can be detected.
                    GameManager.numCoins--;
                    numBallsBeforeShot = GameManager.numBalls;
                    launcherController.launcherDisabled = false;
                    RailRollGameState = RailRollGameStates.TakingShot;
                }
                else if(RailRollGameState == RailRollGameStates.Won)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    // If the ball in the trough is the same object that last hit the carney, the
                    // win gets the cheater line instead.
                    if (ballHitCarney == ballInTrigger)
                    {
                        dialogScript.statement = "WHO SAYS CHEATERS NEVER WIN! WAY TO USE ME AS A BACKBOARD!";

                    }
                    else
                    {
                        dialogScript.statement = "CONGRATULATIONS SIR! HERE'S YOUR PRIZE!";
                    }
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    RailRollGameState = RailRollGameStates.Congratulations;

                }
                else if (RailRollGameState == RailRollGameStates.Lost)
                {
                    dialogPanel.SetActive(true);
                    dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                    dialogScript.SetCatControllerScript(carneyCatController);
                    dialogScript.statement = "SO CLOSE! BETTER LUCK NEXT TIME!";
                    dialogScript.statementStartTime = Time.time;
                    dialogScript.DoUpdate();
                    RailRollGameState = RailRollGameStates.BetterLuckNextTime;
                }
                else if (RailRollGameState == RailRollGameStates.Congratulations)
                {
                    // The prize is one extra ball, added before leaving the scene.
                    GameManager.numBalls++;
                    levelEndScript.goToNextScene();
                }
                else if (RailRollGameState == RailRollGameStates.BetterLuckNextTime)
                {
                    levelEndScript.goToNextScene();
                }
                else if (RailRollGameState == RailRollGameStates.HitCarneyCat)
                {
                    levelEndScript.goToNextScene();
                }
            }

            // Checked every frame after the intro, whatever the state, so a hit replaces any
            // statement being shown.
            if(carneyCatController.wasHit)
            {
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.CatFacingLeft;
                dialogScript.SetCatControllerScript(carneyCatController);
                dialogScript.statement = ouchStatements[Random.Range(0, ouchStatements.Count)];
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                carneyCatController.wasHit = false;
                ballHitCarney = carneyCatController.wasHitBy;
            }
            // The win check comes first. Because of the else-if, a ball resting in the trough is
            // never judged lost. For example, entering at t = 10 sets timeToWin to 11, and the
            // first frame after 11 with the ball still inside wins.
            if (RailRollGameState == RailRollGameStates.TakingShot && ballInTrigger != null)
            {
                if(Time.time > timeToWin)
                {
                    RailRollGameState = RailRollGameStates.Won;
                }

            }
            // As in the milk bottle game, the launcher is relocked once the ball is flung and the
            // flung ball is found by name; once it goes out of play outside the trough the round
            // is lost.
            else if (RailRollGameState == RailRollGameStates.TakingShot && GameManager.numBalls < numBallsBeforeShot)
            {
                // Relocks the launcher every frame after the shot, so only one ball can be flung.
                launcherController.launcherDisabled = true;
                if (!aliveTestFound)
                {
                    // The name comes from the pre-shot count. With 3 balls before the shot it
                    // searches for "RubberBall3". The search repeats each frame until the ball is
                    // found.
                    flungBall = GameObject.Find("RubberBall" + numBallsBeforeShot.ToString());
                    if (flungBall != null)
                    {
                        flungBallAliveTest = flungBall.GetComponent<AliveTest>();
                        aliveTestFound = true;
                    }
                }
                else if (flungBallAliveTest == null || !flungBallAliveTest.isAlive || flungBallAliveTest.isDead)
                {
                    // A destroyed ball, or one whose AliveTest reports not alive or dead, loses
                    // the round.
                    RailRollGameState = RailRollGameStates.Lost;
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Entries count only while the shot is being taken. A later entry replaces the tracked
        // object and restarts the one-second hold.
        if (RailRollGameState == RailRollGameStates.TakingShot &&
            collision.gameObject.tag == "Player")
        {
            ballInTrigger = collision.gameObject;
            timeToWin = Time.time + 1;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Only the tracked object leaving cancels the pending win. Other objects leaving the
        // trigger are ignored.
        if (RailRollGameState == RailRollGameStates.TakingShot &&
            collision.gameObject == ballInTrigger)
        {
            ballInTrigger = null;
            timeToWin = float.MaxValue;
        }

    }
}
