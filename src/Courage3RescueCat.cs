/*
 * Scripts the rescue-cat scene as a state machine. The cat calls for help as player 1 comes near,
 * then screams and lets go after a delay. It either dies or, if it lands holding a handlebar,
 * thanks the player with a short left-right wiggle and a longer speech. ThinkAndDo moves between
 * states using Time.fixedTime gaps, drives the cat by setting fields on its
 * PlayerControllerScript, and then runs DisplayDialog. DisplayDialog types SpeakingWords out
 * letter by letter, with the upper-left camera following the cat's head.
 */
using UnityEngine;
using UnityEngine.UI;

public class Courage3RescueCat : CatAI
{
    /// <summary>
    /// Starts as Hanging, the enum's first value.
    /// </summary>
    CatStates CatState;
    /// <summary>
    /// Time the current state began; each transition resets it.
    /// </summary>
    float stateStartTime = Time.fixedTime;
    float timeStartedSpeaking = -10;
    string textDisplayed = "";
    float lettersPerSecond = 20f;
    /// <summary>
    /// Seconds the full text stays on screen once it is typed out.
    /// </summary>
    float holdTimeAfterTextIsDisplayed = 5;

    /// <summary>
    /// Active states of the camera and canvas, saved when speech begins and restored when it ends.
    /// </summary>
    bool upperLeftCamPrevActivated;
    bool dialogCanvasPrevActivated;

    /// <summary>
    /// Died, Chat1 and Rescued have no case in ThinkAndDo, so in them the cat only finishes its
    /// dialog.
    /// </summary>
    enum CatStates { Hanging, SaidHelp1, SaidHelp2, SaidAaagh, LetGo, LandedInCart, Died, Chat1, SaidThanks, Rescued };

    public Courage3RescueCat(GameObject catGameObject) : base (catGameObject)
    {
        
    }

    public override void ThinkAndDo()
    {
        float distFromPlayer1 = (player1Body.transform.position - CatBody.transform.position).magnitude;
        switch (CatState)
        {
            case CatStates.Hanging:
                // Distance is measured between the two Cat_body objects.
                if (distFromPlayer1 < 150)
                {
                    // The spaces are typed like letters at 20 per second, so HELP! stays alone for
                    // a moment before the second line appears.
                    playerControllerScript.SpeakingWords = "HELP!             \nHEEEEELLLP!!";
                    CatState = CatStates.SaidHelp1;
                    stateStartTime = Time.fixedTime;
                }
                break;

            case CatStates.SaidHelp1:
                // Both are needed: at least 6 s since the first cry, and player 1 within 20.
                if (distFromPlayer1 < 20 && Time.fixedTime - stateStartTime > 6)
                {
                    playerControllerScript.SpeakingWords = "I can't hang on much longer! Please help me!!";
                    CatState = CatStates.SaidHelp2;
                    stateStartTime = Time.fixedTime;
                }
                break;
            case CatStates.SaidHelp2:
                if (Time.fixedTime - stateStartTime > 10)
                {
                    playerControllerScript.SpeakingWords = "AAAAAGGGGGGHHHHH!!!";
                    CatState = CatStates.SaidAaagh;
                    stateStartTime = Time.fixedTime;
                }
                break;
            case CatStates.SaidAaagh:
                if (Time.fixedTime - stateStartTime > 2.5f)
                {
                    playerControllerScript.LetGo = true;
                    CatState = CatStates.LetGo;
                    stateStartTime = Time.fixedTime;
                }
                break;
            case CatStates.LetGo:
                // Half a second after letting go, the fall is judged, and death is checked before
                // a caught handlebar. While neither holds, the state keeps waiting.
                if (Time.fixedTime - stateStartTime > 0.5f)
                {
                    if (catControllerScript.isDead)
                    {
                        playerControllerScript.SpeakingWords = "";
                        CatState = CatStates.Died;
                        stateStartTime = Time.fixedTime;
                    }
                    else if (catControllerScript.ConnectedHandleBar != null)
                    {
                        playerControllerScript.SpeakingWords = "";
                        CatState = CatStates.LandedInCart;
                        stateStartTime = Time.fixedTime;
                    }
                }
                break;

            case CatStates.LandedInCart:
                if (Time.fixedTime - stateStartTime > 2)
                {
                    playerControllerScript.SpeakingWords = "Oh my gosh! Thank you so much!";
                    // Starts a brief wiggle that SaidThanks finishes.
                    playerControllerScript.PressingLeftButton = true;
                    CatState = CatStates.SaidThanks;
                    stateStartTime = Time.fixedTime;
                }
                break;
            case CatStates.SaidThanks:
                // Checked largest first so the windows don't overlap: from 0.3 to 0.5 s right is
                // pressed instead of left, from 0.5 to 6 s both are released, and after 6 s the
                // longer speech starts.
                if (Time.fixedTime - stateStartTime > 6f)
                {
                    playerControllerScript.SpeakingWords = "My name is Fluffy! What's your name? I've been down in this mine for a long time. You really saved me back there, whew!  Can't wait to get something to eat and clean up, maybe grab some cat-nip if you know what I mean, hehe!";
                    CatState = CatStates.Chat1;
                    stateStartTime = Time.fixedTime;
                }
                else if (Time.fixedTime - stateStartTime > 0.5f)
                {
                    playerControllerScript.PressingRightButton = false;
                }
                else if (Time.fixedTime - stateStartTime > 0.3f)
                {
                    playerControllerScript.PressingLeftButton = false;
                    playerControllerScript.PressingRightButton = true;
                }

                break;
        }
        // Runs on every call whatever the state, so speech keeps typing in states with no case.
        DisplayDialog();
    }

    /// <summary>
    /// Typewriter display in three phases. On new words it saves and shows the camera and canvas
    /// and aims the camera at Cat_head. While typing it shows 1 + elapsed × 20 letters. Once every
    /// letter is shown, it holds for 5 s plus length / 20, then clears SpeakingWords and restores
    /// the saved states.
    /// </summary>
    void DisplayDialog()
    {
        if (this.playerControllerScript.SpeakingWords != "")
        {
            if (textDisplayed == "")
            {
                //  Cat has started saying things, so prepare for it
                timeStartedSpeaking = Time.fixedTime;
                upperLeftCamPrevActivated = upperLeftCamera.activeInHierarchy;
                dialogCanvasPrevActivated = dialogCanvas.activeInHierarchy;
                // Only the first letter is stored here; the canvas text is written from the next
                // call onward.
                textDisplayed = playerControllerScript.SpeakingWords.Substring(0, 1);
                upperLeftCamera.SetActive(true);
                dialogCanvas.SetActive(true);
                FollowPlayer followPlayerScript = upperLeftCamera.GetComponent<FollowPlayer>();
                followPlayerScript.objectToFollow = GameManager.getDescendant(gameObject, "Cat_head");
                followPlayerScript.minOrthoSize = 1.0f; // scale of UI elements
                followPlayerScript.maxOrthoSize = 2.0f; // scale of UI elements
            }
            else if (textDisplayed == playerControllerScript.SpeakingWords)
            {
                // Example: the 19-letter scream closes 5 + 19 / 20 = 5.95 s after it began.
                if (Time.fixedTime - timeStartedSpeaking >= holdTimeAfterTextIsDisplayed + textDisplayed.Length / lettersPerSecond)
                {
                    // Clearing SpeakingWords here lets the next words start a fresh display.
                    playerControllerScript.SpeakingWords = "";
                    textDisplayed = "";
                    canvasText.GetComponent<Text>().text = textDisplayed;
                    upperLeftCamera.SetActive(upperLeftCamPrevActivated);
                    dialogCanvas.SetActive(dialogCanvasPrevActivated);
                }
            }
            else
            {
                float sayingWordsDuration = Time.fixedTime - timeStartedSpeaking;
                // Example: 0.5 s in gives 1 + 10 = 11 letters; the cap keeps Substring inside the
                // string.
                int numLettersDisplayed = 1 + (int)(sayingWordsDuration * lettersPerSecond);
                if(numLettersDisplayed > playerControllerScript.SpeakingWords.Length)
                {
                    numLettersDisplayed = playerControllerScript.SpeakingWords.Length;
                }
                textDisplayed = playerControllerScript.SpeakingWords.Substring(0, numLettersDisplayed);
                canvasText.GetComponent<Text>().text = textDisplayed;
            }
        }
        else if (textDisplayed != "")
        {
            // Words cut off while on show close the display, as the end of the hold does.
            textDisplayed = "";
            canvasText.GetComponent<Text>().text = textDisplayed;
            upperLeftCamera.SetActive(upperLeftCamPrevActivated);
            dialogCanvas.SetActive(dialogCanvasPrevActivated);
        }
    }
}
