/*
 * Shows the credit lines one at a time through the dialog panel under ScoreCanvas, with the
 * player's cat as speaker. Start attaches the cat if a player already exists, and Update attaches
 * it later if it was missing. Each time the panel is found inactive, Update reactivates it, loads
 * the next line, records the start time and calls DoUpdate. A new line therefore appears only
 * after the panel has become inactive again. The index wraps after the last line, so the credits
 * loop indefinitely.
 */
using System.Collections.Generic;
using UnityEngine;

public class VictoryCreditsChoreography : MonoBehaviour
{   
    /// <summary>
    /// Looked up once in Start. Update uses it and dialogScript without null checks, so both must
    /// be found there.
    /// </summary>
    GameObject dialogPanel;
    DialogScript dialogScript;
    /// <summary>
    /// Index of the next line to show. The wrap in Update keeps it between 0 and Count-1.
    /// </summary>
    int statementIndex;

    /// <summary>
    /// Lines are shown in list order, one per panel activation.
    /// </summary>
    List<string> statements = new List<string>()
    {
            "Thank you for playing Flingy Cat!",
            "A game by RalneTia LLC.",
            "Developers: Alex Example and Sam Sample",
            "Special thanks to FreeSound.org and the following sound contributors:",
            "\"cat2 \" by sound_artist_01, https://freesound.org/people/sound_artist_01/sounds/4914/",
            "\"forest sounds >> splash01\" by sound_artist_02, https://freesound.org/s/85599/",
            "\"Bullet_Flyby_2\" by sound_artist_03, https://freesound.org/s/90782/",
            "\"The Big Circle >> leaves 1\" by sound_artist_04, https://freesound.org/s/157957/",
            "\"Monsters pack >> monster_eat1\" by sound_artist_05, https://freesound.org/s/160980/",
            "\"Monsters pack >> monster_pain4\" by sound_artist_05, https://freesound.org/s/166032/",
            "\"Monsters pack >> monster_pain1\" by sound_artist_05, https://freesound.org/s/166035/",
            "\"Monsters pack >> monster_pain5\" by sound_artist_05, https://freesound.org/s/166039/",
            "\"Stream Bed natural Glitch >> splash7\" by sound_artist_06, https://freesound.org/s/190080/",
            "\"Water explosion 1\" by sound_artist_07, https://freesound.org/s/212689/",
            "\"Metal Ping 192kHz\" by sound_artist_08, https://freesound.org/people/sound_artist_08/sounds/219024/",
            "\"Balloon Pop\" by sound_artist_09, https://freesound.org/s/222373/",
            "\"Single Rock Hitting wood 3\" by sound_artist_10, https://freesound.org/s/319223/",
            "\"Single rock hitting wood\" by sound_artist_10, https://freesound.org/s/319226/",
            "\"Single Rock hitting wood 2\" by sound_artist_10, https://freesound.org/s/319228/",
            "\"Single Rock hit dirt 2\" by sound_artist_10, https://freesound.org/s/319229/",
            "\"splash\" by sound_artist_11, https://freesound.org/s/327047/",
            "\"percussive metal objects >> 7_barrel03\" by sound_artist_12, https://freesound.org/s/328924/",
            "\"Spooky Sucking Air\" by sound_artist_13, https://freesound.org/s/331620/",
            "\"Spring Birds Loop with Low-Cut (New Jersey)\" by sound_artist_14, https://freesound.org/s/345852/",
            "\"Explosions >> Clean Explosions\" by sound_artist_15, https://freesound.org/s/352143/",
            "\"Outside >> Basketball bounce\" by sound_artist_16, https://freesound.org/s/396309/",
            "\"sizzle3-water-into-hot-pan\" by sound_artist_17, https://freesound.org/people/sound_artist_17/sounds/405754/",
            "\"Chewing, Carrot, A\" by sound_artist_18, https://freesound.org/s/412068/",
            "\"Cat, Screaming, A\" by sound_artist_18, https://freesound.org/people/sound_artist_18/sounds/415209/",
            "\"Cat\" by sound_artist_19, https://freesound.org/people/sound_artist_19/sounds/424596/",
            "\"orecart_move_1\" by sound_artist_20, https://freesound.org/people/sound_artist_20/sounds/435711/",
            "\"Cat Meow\" by sound_artist_21, https://freesound.org/people/sound_artist_21/sounds/436541/",
            "\"Aggressive Snatch\" by sound_artist_22, https://freesound.org/s/444416/",
            "\"Nunavik >> fish slap ground or snow writhing wet\" by sound_artist_23, https://freesound.org/s/450830/",
            "\"Original Synth Generated >> bounce2\" by sound_artist_24, https://freesound.org/s/456568/",
            "\"Scary Monsters vol. 2 >> Monster roar 5\" by sound_artist_25, https://freesound.org/s/464950/",
            "\"GlassBottle\" by sound_artist_26, https://freesound.org/people/sound_artist_26/sounds/478607/",
            "\"Tumbling Rocks\" by sound_artist_27, https://freesound.org/s/488660/",
            "\"Long Splash and squishy sound\" by sound_artist_28, https://freesound.org/s/516190/",
            "\"Armory (Weapon Sounds) >> hard Swing 1\" by sound_artist_29, https://freesound.org/s/523230/",
            "\"Metal Impact\" by sound_artist_30, https://freesound.org/s/530486/",
            "\"Piano Jump Scare Stinger\" by sound_artist_31, https://freesound.org/people/sound_artist_31/sounds/534218/",
            "\"Sound Effect General >> Balloon Pop One\" by sound_artist_32, https://freesound.org/s/537897/",
            "\"Slow Leather Stretch\" by sound_artist_33, https://freesound.org/s/559003/",
            "\"boat crane\" by sound_artist_34, https://freesound.org/people/sound_artist_34/sounds/570909/",
            "\"explosion_wide_edit\" by sound_artist_35, https://freesound.org/s/587174/",
            "\"explosion_big_02\" by sound_artist_35, https://freesound.org/s/587193/",
            "Flingy Cat, Copyright 2021, RalneTia LLC"
    };

    // Start is called before the first frame update
    void Start()
    {
        // Expects an active object named ScoreCanvas in the scene when Start runs.
        GameObject scoreCanvas = GameObject.Find("ScoreCanvas");
        dialogPanel = GameManager.getDescendant(scoreCanvas, "DialogPanel");

        dialogScript = dialogPanel.GetComponent<DialogScript>();

        // The player may not exist yet. Update covers a player that appears later.
        if(GameManager.GetPlayer1() != null)
        {
            dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
            dialogScript.AutoTalk = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Re-attaches the cat whenever DialogScript has none, such as when the player appears
        // after Start; until one exists there is no one to speak the credits.
        if (dialogScript.GetCatControllerScript() == null)
        {
            // Returning early means no credit line is shown until a player exists.
            if (GameManager.GetPlayer1() == null)
            {
                return;
            }
            dialogScript.SetCatControllerScript(GameManager.GetPlayer1().GetComponent<CatControllerScript>());
            dialogScript.AutoTalk = true;
        }

        // An inactive panel is the signal to show the next line.
        if (!dialogPanel.activeSelf)
        {
            dialogPanel.SetActive(true);
            dialogScript.Speaker = DialogScript.Speakers.Cat;

            // Reads the line before incrementing. With a three-line list the order is 0, 1, 2, 0,
            // and so on.
            dialogScript.statement = statements[statementIndex];
            statementIndex++;
            if (statementIndex >= statements.Count)
            {
                statementIndex = 0;
            }

            // Records the moment this line is shown, before DoUpdate is called.
            dialogScript.statementStartTime = Time.time;
            dialogScript.DoUpdate();
        }
    }
}
