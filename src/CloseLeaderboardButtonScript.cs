/*
 * While paused, a click calls GameManager.Pause and hides LeaderboardPanel. Otherwise it restarts
 * the game through RestartGameScript on this same object.
 */
using UnityEngine;

public class CloseLeaderboardButtonScript : MonoBehaviour
{
    public void CloseLeaderboardButtonClick()
    {
        if (GameManager.isPaused)
        {
            GameManager.Pause();
            GameObject.Find("LeaderboardPanel").SetActive(false);
        }
        else
        {
            RestartGameScript restartGameScript = GetComponent<RestartGameScript>();
            restartGameScript.RestartGame();
        }
    }
}
