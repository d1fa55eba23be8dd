/*
 * When the game is paused, a click calls GameManager.Pause and hides CreditsPanel. Otherwise it
 * restarts the game through this object's RestartGameScript.
 */
using UnityEngine;

public class CloseCreditsButtonScript : MonoBehaviour
{
    public void CloseCreditsButtonClick()
    {
        if (GameManager.isPaused)
        {
            GameManager.Pause();
            GameObject.Find("CreditsPanel").SetActive(false);
        }
        else
        {
            RestartGameScript restartGameScript = GetComponent<RestartGameScript>();
            restartGameScript.RestartGame();
        }
    }
}
