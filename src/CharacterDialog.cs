/*
 * Makes a character speak through the shared DialogPanel under ScoreCanvas. Every
 * RandomStatementFrequency seconds it rolls against OddsToSpeakUponFrequency to say a random line;
 * if the panel is already showing, it waits a random extra time instead. When the dialog's current
 * cat is this character's cat and its emotion changes, it speaks at once if auto-talk is on. Speak
 * can also be called directly: it hands the cat, speaker and text to DialogScript and shows the
 * panel. Lines come from the cat object's phrases for the current emotion, from RandomStatements,
 * or from both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDialog : MonoBehaviour
{
    public List<Sprite> HeadSprites;

    public bool UseRandomStatementsFromCatObject = true;

    public bool UseCharacterDialogRandomStatements = true;

    public DialogScript.Speakers Speaker;

    public List<string> RandomStatements; // Only if UseRandomStatements is checked

    public float RandomStatementFrequency = 8.0f;

    public float OddsToSpeakUponFrequency = .3f;

    public float WaitMaxTimeIfInterrupted = 5.0f;

    private GameObject dialogPanel;
    private DialogScript dialogScript;

    private float timeLastSpoke;

    private CatControllerScript catControllerScript;

    private CatControllerScript.Emotions catEmotion;

    // Start is called before the first frame update
    void Start()
    {
        // Without a ScoreCanvas, dialogPanel stays null and Update does nothing at all.
        GameObject scoreCanvasGameObject = GameObject.Find("ScoreCanvas");
        if (scoreCanvasGameObject != null)
        {
            dialogPanel = GameManager.getDescendant(scoreCanvasGameObject, "DialogPanel");
            dialogScript = dialogPanel.GetComponent<DialogScript>();
            timeLastSpoke = Time.time;
        }
        

        catControllerScript = GetComponent<CatControllerScript>();
        if (catControllerScript != null)
        {
            catEmotion = catControllerScript.Emotion;
            // A left-facing cat overrides whatever Speaker was set in the Inspector.
            if (catControllerScript.isLeftFacing)
            {
                Speaker = DialogScript.Speakers.CatFacingLeft;
            }
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        if (dialogPanel != null)
        {
            if (Time.time - timeLastSpoke >= RandomStatementFrequency)
            {
                if (dialogPanel.activeSelf)
                {
                    // The delay is added to the last speaking time, not to now. Example: last
                    // spoke at 10 with frequency 8; the panel is busy at 18 and the roll adds 2,
                    // so the next check falls due at 20.
                    timeLastSpoke = timeLastSpoke + Random.Range(.1f, WaitMaxTimeIfInterrupted);
                }
                else
                {
                    // Each roll restarts the interval, so a failed roll waits for the next one.
                    timeLastSpoke = Time.time;
                    SpeakRandomly(false);
                }
            }
            else
            {
                // Emotion changes are watched only on frames when random speech is not due, and
                // only while the dialog shows this character's cat. The new emotion is recorded
                // even when AutoTalk is off, so the change is not acted on later.
                if (catControllerScript != null && dialogScript.GetCatControllerScript() == catControllerScript 
                    && catControllerScript.Emotion != catEmotion)
                {
                    if (dialogScript.AutoTalk)
                    {
                        SpeakRandomly(true);
                    }
                    catEmotion = catControllerScript.Emotion;
                }
            }
        }
    }

    private void SpeakRandomly(bool forceSpeak)
    {
        // With both sources turned off, the character never speaks on its own timer.
        if (UseCharacterDialogRandomStatements || UseRandomStatementsFromCatObject)
        {
            if (forceSpeak || Random.value <= OddsToSpeakUponFrequency)
            {
                string statement = GetRandomStatement();
                Speak(statement, true);
            }
        }
    }

    public void Speak(string statement, bool autoTalk = true)
    {
        // Speaking by any route restarts the random speech interval, and the line said answers
        // the current emotion, so the emotion check in Update does not talk over it.
        timeLastSpoke = Time.time;

        List<CatHead> catHeads = new List<CatHead>();
        if (catControllerScript != null)
        {
            dialogScript.SetCatControllerScript(catControllerScript);
            catEmotion = catControllerScript.Emotion;
        }
        dialogScript.AutoTalk = autoTalk;
        if (catControllerScript != null && catControllerScript.catObject != null
            && catControllerScript.catObject.RandomPhrases != null)
            catHeads = catControllerScript.catObject.Heads; // These are the possible heads that will talk, dictated by their emotion

        // Showing the panel here means that, at the next timer tick, the random-speech path sees
        // it active and postpones.
        dialogPanel.gameObject.SetActive(true);
        dialogScript.Speaker = Speaker;
        dialogScript.statement = statement;
        dialogScript.statementStartTime = Time.time;

        // Update OK
        dialogScript.DoUpdate();
    }

    private string GetRandomStatement()
    {
        // "..." is returned when neither source gives a line, for example when no cat phrase
        // matches the emotion and RandomStatements is empty.
        string statement = "...";

        List<string> randomPhrases = new List<string>();
        List<CatHead> catHeads = new List<CatHead>();

        if (UseRandomStatementsFromCatObject)
        {
            if (catControllerScript != null)
            {
                dialogScript.SetCatControllerScript(catControllerScript);
            }
            dialogScript.AutoTalk = true;
            if (catControllerScript != null && catControllerScript.catObject != null
                && catControllerScript.catObject.RandomPhrases != null)
            {
                catHeads = catControllerScript.catObject.Heads; // These are the possible heads that will talk, dictated by their emotion
                foreach (var randomPhrase in catControllerScript.catObject.RandomPhrases)
                {
                    if (randomPhrase.Emotion == catControllerScript.Emotion)
                    {
                        randomPhrases.Add(randomPhrase.Phrase);
                    }
                }
            }
            if (randomPhrases.Count > 0)
                statement = randomPhrases[Random.Range(0, randomPhrases.Count)];
        }

        if (UseCharacterDialogRandomStatements)
        {
            if (RandomStatements.Count > 0) // This is checked in the editor to prevent accidental random dialog from the object
            {
                // When both sources have lines, a coin flip chooses between them. Example: with
                // three Happy cat phrases and two RandomStatements, about half of the lines come
                // from each list.
                if (randomPhrases.Count == 0 || Random.value > 0.5f)
                {
                    statement = RandomStatements[Random.Range(0, RandomStatements.Count)];
                }
            }
        }

        return statement;
    }
}
