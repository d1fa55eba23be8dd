/*
 * Runs a timed intro while GameManager.levelState is PrePlaying, with every time measured from
 * startTime. Start knocks the toxic barrels with an impulse and starts the bird music. Update then
 * tints the water toward ColorToChangeTo, enables the boss and the camera bounds, and plays four
 * one-shot statements through the shared dialog panel, each guarded by its own flag. The last
 * statement sets levelState to Playing, which ends Update's work, because all of it sits inside
 * the PrePlaying check.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterBossChoreography : MonoBehaviour
{
    /// <summary>
    /// Set in Start; every timing in Update is in seconds since then.
    /// </summary>
    float startTime;

    public float ChangeToGreenStartTime = 3f;
    public float ChangeToGreenEndTime = 6f;
    public float ZoomOutTime = 9f;
    public float TimeToSayYumFish = 1f;
    public float TimeToSayOhMan = 5f;
    public float TimeForMonsterToSayRaa = 8f;
    public float TimeToSayEek = 11f;

    /// <summary>
    /// Holds the water color captured when the tint begins. An alpha of 0 marks it as not yet
    /// captured.
    /// </summary>
    Color ColorToChangeFrom;
    public Color ColorToChangeTo;

    Water water;
    CameraBounds cameraBounds;
    Water_boss water_Boss;
    List<GameObject> toxicBarrels;

    MusicManager musicManager;

    GameObject dialogPanel;
    DialogScript dialogScript;

    /// <summary>
    /// Each flag makes its statement play once; they are set and never cleared.
    /// </summary>
    bool saidYumFish;
    bool saidOhMan;
    bool saidRaa;
    bool saidEek;

    // Start is called before the first frame update
    void Start()
    {
        // Prevent player from jumping
        GameManager.levelState = GameManager.LevelState.PrePlaying;

        startTime = Time.time;

        water = FindObjectOfType<Water>();
        cameraBounds = FindObjectOfType<CameraBounds>();
        water_Boss = FindObjectOfType<Water_boss>();

        // Each barrel gets an impulse of (-120, 70) and a random spin of up to 10 in either
        // direction. Every object with this tag must have a Rigidbody2D.
        GameObject[] entities = GameObject.FindGameObjectsWithTag("ToxicBarrel");
        foreach (GameObject entity in entities)
        {
            entity.GetComponent<Rigidbody2D>().AddForce(new Vector2(-120f, 70f), ForceMode2D.Impulse);
            entity.GetComponent<Rigidbody2D>().AddTorque(Random.Range(-10f, 10f), ForceMode2D.Impulse);
        }

        ColorToChangeFrom = new Color(0, 0, 0, 0);

        // Prepare for fish statements
        GameObject scoreCanvas = GameObject.Find("ScoreCanvas");
        // The intro statements are shown through this panel's DialogScript rather than through
        // each character's own dialog.
        dialogPanel = GameManager.getDescendant(scoreCanvas, "DialogPanel");
        dialogScript = dialogPanel.GetComponent<DialogScript>();

        // Play bird sounds
        musicManager = FindObjectOfType<MusicManager>();
        musicManager.SetCurrentlyPlaying(musicManager.SpringBirds);
    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.levelState == GameManager.LevelState.PrePlaying)
        {
            // Runs every frame of the intro: the first CatControllerScript found is the cat whose
            // own dialog is kept off until the last statement turns it back on.
            CatControllerScript catCS = FindObjectOfType<CatControllerScript>();
            CharacterDialog catDialog = catCS.GetComponent<CharacterDialog>();
            catDialog.enabled = false;

            // Change to color
            float elapsedTime = Time.time - startTime;

            // The tint runs only for elapsed times in [start, end), so t goes from 0 to just under
            // 1. With the defaults 3 and 6, at 4.5 s t = 1.5 / 3 = 0.5 and each channel is
            // halfway. These branches form one else-if chain, so at exactly ChangeToGreenEndTime
            // none of them applies, and the camera bounds are checked only on frames where the
            // boss branch does not run.
            if (elapsedTime >= ChangeToGreenStartTime && elapsedTime < ChangeToGreenEndTime)
            {
                // Save current color when it first changes
                if (ColorToChangeFrom.a == 0)
                {
                    // If the water color's own alpha is 0, it is captured again on each frame.
                    ColorToChangeFrom = water.GetCurrentWaterColor();
                }

                float t = (elapsedTime - ChangeToGreenStartTime) / (ChangeToGreenEndTime - ChangeToGreenStartTime);
                water.ChangeWaterColor(
                    new Color((ColorToChangeFrom.r + (ColorToChangeTo.r - ColorToChangeFrom.r) * t),
                    (ColorToChangeFrom.g + (ColorToChangeTo.g - ColorToChangeFrom.g) * t),
                    (ColorToChangeFrom.b + (ColorToChangeTo.b - ColorToChangeFrom.b) * t),
                    (ColorToChangeFrom.a + (ColorToChangeTo.a - ColorToChangeFrom.a) * t)));
            }
            else if (elapsedTime > ChangeToGreenEndTime && water_Boss.enabled == false)
            {
                // Enabled once. After that this check fails, which lets the camera-bounds branch
                // run.
                water_Boss.enabled = true;
            }
            else if (elapsedTime > ZoomOutTime && cameraBounds.enabled == false)
            {
                cameraBounds.enabled = true;
            }

            // Statements sequencing
            if (saidYumFish == false && elapsedTime >= TimeToSayYumFish)
            {
                // Each statement opens the panel, sets the speaker and string, stamps its start
                // time and calls DoUpdate straight away. The strings are passed on as they stand.
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.Cat;
                dialogScript.SetCatControllerScript(catCS);
                dialogScript.statement = "3Y2UM3!4!3! F2IS3H!!4 3 1   3   1   4 3";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                saidYumFish = true;
            }
            if (saidOhMan == false && elapsedTime >= TimeToSayOhMan)
            {
                // Before the sad line, every fish found gets isDead set and every puffer is
                // killed.
                FishScript[] fishScripts = FindObjectsOfType<FishScript>();
                foreach (FishScript script in fishScripts)
                {
                    script.isDead = true;
                }
                Puffer_squish[] pufferScripts = FindObjectsOfType<Puffer_squish>();
                foreach (Puffer_squish puffer in pufferScripts)
                {
                    puffer.KillPuffer();
                }

                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.Cat;
                dialogScript.SetCatControllerScript(catCS);
                catCS.Emotion = CatControllerScript.Emotions.Sad;
                dialogScript.statement = "2OH3 M2AN4.3..7";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                saidOhMan = true;
            }
            if (saidRaa == false && elapsedTime >= TimeForMonsterToSayRaa)
            {
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.WaterBoss;
                dialogScript.statement = "0R1A2A3AAAAAAAAA2A3A2A3A2!1!2 1";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                saidRaa = true;
                // The roar and the switch to boss music happen on the same frame as the boss's
                // statement.
                water_Boss.DoRoar();
                musicManager.SetCurrentlyPlaying(musicManager.WaterBossMusic);
            }
            if (saidEek == false && elapsedTime >= TimeToSayEek)
            {
                dialogPanel.SetActive(true);
                dialogScript.Speaker = DialogScript.Speakers.Cat;
                dialogScript.SetCatControllerScript(catCS);
                catCS.Emotion = CatControllerScript.Emotions.Frightened;
                dialogScript.statement = "2EEEEEEK7!2 A 7M2ON7ST2ER!7 6";
                dialogScript.statementStartTime = Time.time;
                dialogScript.DoUpdate();
                saidEek = true;
                // Switching to Playing ends the intro: the next Update skips the whole block, and
                // the cat's own dialog is enabled again.
                GameManager.levelState = GameManager.LevelState.Playing;
                catDialog.enabled = true;
            }
        }
    }
}
