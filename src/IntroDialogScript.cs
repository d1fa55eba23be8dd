/*
 * Cycles the cat through a fixed list of intro lines on the shared DialogPanel. The next line is
 * shown once the panel has gone inactive and the previous line's rest time has run down. restTimes
 * is read with the same index as statements, so the two lists must stay the same length. Setting
 * exploded shows a special line at once, skipping the wait. Because the ternary keeps reading
 * exploded, every later line is that special line while the index and rest times keep advancing.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntroDialogScript : MonoBehaviour
{
   GameObject dialogPanel;
   DialogScript dialogScript;
   int statementIndex = 0;
   public bool exploded = false;
   private bool switchedToExplodedDialog = false;

   private List<string> statements = new List<string>()
      {
         "Hi there! Welcome to Flingy Cat!",
         "Fling to play!",
         "That's it, just drag me back and let go!",
         "Let's fling some cats!",
         "I'm done camping. I'm ready to play!",
         "Go, on! Fling me already!",
         "...",
         "zzzzzzzzzz", //8
         "", // 9
         "Oh! Who lives in a pineapple under the sea?", // 10
         "I don't really know, but I know it's not me!",
         "I'm ready to fling the whole day away.",
         "So get on with it kid, fling me today!"
      };
   /// <summary>
   /// restTimes[i] is the pause counted after line i's panel closes. Example: after "Fling to
   /// play!" (index 1) the next line waits 2 s.
   /// </summary>
   private List<float> restTimes = new List<float>
      {
         1,2,2,1,2,3,3,1,
         .4f,0,.1f,.1f,2
      };

   /// <summary>
   /// Pause before the very first line.
   /// </summary>
   private float restTime = 2;

   // Start is called before the first frame update
   void Start()
   {
      GameObject canvasObject = GameObject.Find("ScoreCanvas");
      dialogPanel = GameManager.getDescendant(canvasObject, "DialogPanel");
      dialogScript = dialogPanel.GetComponent<DialogScript>();
      if (GameManager.GetPlayer1() != null)
      {
         dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
         dialogScript.AutoTalk = true;
      }

   }

   // Update is called once per frame
   void Update()
   {
      // Without braces this condition guards only the nested check that rebinds the panel to the
      // player's cat.
      if (GameManager.GetPlayer1() != null && dialogPanel != null)

         if (dialogScript.GetCatControllerScript() == null)
         {
            dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
            dialogScript.AutoTalk = true;
         }

      // Runs when the panel is hidden, or once when the explosion is first noticed even if a line
      // is still showing.
      if (!dialogPanel.activeSelf || (exploded && !switchedToExplodedDialog))
      {
         if (exploded)
         {
            switchedToExplodedDialog = true;
            // Zeroing the wait makes the exploded line appear in this same frame.
            restTime = 0;
         }

         if (restTime > 0)
         {
            restTime -= Time.deltaTime;
            return;
         }

         dialogPanel.SetActive(true);
         dialogScript.Speaker = DialogScript.Speakers.Cat;
         dialogScript.statement = exploded ? "Whoa! Uh, okay? Here we go!" : statements[statementIndex];
         restTime = restTimes[statementIndex];

         statementIndex++;
         // Wraps to the first line, so the intro chatter repeats until the scene changes.
         if (statementIndex >= statements.Count)
         {
            statementIndex = 0;
         }
         // While the cat flies as a ball there is no player 1; the line is then said by the cat
         // the panel already has.
         if (GameManager.GetPlayer1() != null)
         {
            dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
         }
         dialogScript.AutoTalk = true;
         dialogScript.statementStartTime = Time.time;
         dialogScript.DoUpdate();
      }
   }

}
