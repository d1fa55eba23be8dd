/*
 * Runs the end of the demo level. Once a player cat exists, it feeds four intro lines one at a
 * time into the shared dialog panel and turns the spawners back on with the last of them. When the
 * ball count reaches zero, it says a closing line, sets the level to PreSuccess, disables the
 * launcher, posts the score and later shows the register panel. Every step is driven from Update
 * by timestamps and one-shot flags. Each new line waits for the dialog panel to be inactive, which
 * DialogScript does itself after a line has been typed and held.
 */
using System.Collections.Generic;
using UnityEngine;

public class DemoEndChoreography : MonoBehaviour
{
    GameObject dialogPanel;
    DialogScript dialogScript;
    GameObject registerPanel;
    private bool postedScore = false;
    private bool showedRegisterPanel = false;
    private bool saidTimesUp = false;
    private float timeToSayTimesUp = -1f;
    private float timeToShowPanel = -1f;
    private int statementIndex = 0;

    private List<string> statements = new List<string>() { "We hope you enjoyed playing Flingy Cat!",
     "Destroy as many crates and milk bottles as you can to go for the high score!",
     "You have been given some extra lives as ammo!",
     "Good luck!" };

    // Start is called before the first frame update
    void Start()
    {
        GameObject scoreCanvas = GameObject.Find("ScoreCanvas");
        dialogPanel = GameManager.getDescendant(scoreCanvas, "DialogPanel");
        dialogScript = dialogPanel.GetComponent<DialogScript>();
        // If there is no player yet, Update does this binding later. AutoTalk makes the dialog
        // head move its mouth letter by letter.
        if (GameManager.GetPlayer1() != null)
        {
            dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
            dialogScript.AutoTalk = true;
        }

        registerPanel = GameManager.getDescendant(scoreCanvas, "RegisterPanel");

        // The spawners stay off until the fourth intro line starts.
        enableSpawners(false);

        
    }

    private void enableSpawners(bool enable)
    {
        //find all spanwers in scene and disable them until later
        if (!enable)
        {
            foreach (Object spawner in FindObjectsByType(typeof(SpawnerScript), FindObjectsSortMode.None))
            {
                ((SpawnerScript)spawner).enabled = false;
            }

        }
        else
        {
            foreach (Object spawner in FindObjectsByType(typeof(SpawnerScript), FindObjectsSortMode.None))
            {
                ((SpawnerScript)spawner).enabled = true;
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Nothing else runs until a player cat exists and is bound to the dialog.
        if (dialogScript.GetCatControllerScript() == null)
        {
            if (GameManager.GetPlayer1() == null)
            {
                return;
            }
             
             dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
            dialogScript.AutoTalk = true;
        }


        // The panel is inactive both before the first line and after DialogScript hides a finished
        // one, so each time it is free the next intro line starts.
        if (!dialogPanel.activeSelf)
        {
            if (statementIndex < statements.Count)
            {
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.Cat;
                dialogScript.statement = statements[statementIndex];
                statementIndex++;
                // Time.time becomes the start of the typing for this line. DoUpdate then renders
                // it at once instead of waiting for the panel's own next Update.
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                // Four equals the number of intro lines here, so the spawners return as the last
                // line begins.
                if (statementIndex == 4)
                {
                    enableSpawners(true);
                }
               

            }
        }

        // Covers one ball left as well as zero, but only zero leads anywhere: the first zero frame
        // sets a 4 s delay, and once it passes and the panel is free the wrap-up below runs once.
        if (GameManager.numBalls <= 1)
        {

            string statement = "";

            if (GameManager.numBalls == 0 && timeToSayTimesUp < 0)
            {
                timeToSayTimesUp = Time.time + 4;
            } else if (GameManager.numBalls == 0 && !saidTimesUp && timeToSayTimesUp <= Time.time && !dialogPanel.activeSelf)
            {
                statement = "That's it! Let's see how we did!";
                // These steps run once, guarded by saidTimesUp, and the register panel is
                // scheduled for 5 s later.
                GameManager.levelState = GameManager.LevelState.PreSuccess;
                FindObjectOfType<LauncherController>().launcherDisabled = true;
                enableSpawners(false);
                saidTimesUp = true;
                StartCoroutine(GameManager.postScore());
                postedScore = true;
                timeToShowPanel = Time.time + 5f;
            } else
            {
                statement = "";
            }

      
            // The wrap-up waits above for the panel to be free, so this line follows any intro
            // line still showing.
            if (statement != "" && !dialogPanel.activeSelf)
            {
            

                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.Cat;
                dialogScript.statement = statement;
                dialogScript.statementStartTime =  Time.time;
                dialogScript.DoUpdate();

            }

        }

        // The register panel needs the posted score, a non-null GameManager.highScore and the 5 s
        // wait. showedRegisterPanel limits it to one showing, so closing it later does not bring
        // it back.
        if (postedScore && !showedRegisterPanel && GameManager.highScore != null)
        {
            if (!registerPanel.activeSelf)
            {
                if (timeToShowPanel <= Time.time)
                {
                    showedRegisterPanel = true;
                    registerPanel.SetActive(true);
                }
            }
        }
    }
}
