/*
 * Shows a leaderboard after a button click. The click shows a spinner, starts GameManager's
 * leaderboard coroutine and sets a waiting flag. Update then polls until GameManager.loading
 * clears, and either opens the leaderboard panel or, with no entries, just hides the spinner.
 */
using UnityEngine;

public class LeaderboardButtonScript : MonoBehaviour
{
    public GameObject leaderboardPanel;
    bool waitingForLeaderboardData = false;
    public GameObject loadingSpinnerPanel; 
    // Update is called once per frame
    void Update()
    {
        // Polls each frame until the leaderboard request stops loading.
        if (waitingForLeaderboardData)
        {
            // An empty list at the end of loading takes the else branch: the spinner hides and no
            // panel opens.
            if (GameManager.leaderboard.Count > 0 && !GameManager.loading)
            {
                waitingForLeaderboardData = false;
                loadingSpinnerPanel.SetActive(false);                
                leaderboardPanel.SetActive(true);
                FindObjectOfType<LeaderboardScript>().UpdateLeaderboard();

                //if from the pause panel, then disable the pause panel                
                if (GameManager.isPaused)
                {
                    // GameObject.Find returns only active objects, so this relies on the pause
                    // panel being open while paused.
                    GameObject pausePanel = GameObject.Find("PausePanel");
                    pausePanel.SetActive(false);                    
                }

            }
            else if (!GameManager.loading)
            {
                waitingForLeaderboardData = false;
                loadingSpinnerPanel.SetActive(false);
            }

        }
    }

    public void LeaderboardButtonClick()
    {
        // Further clicks while a request is pending are ignored.
        if (!waitingForLeaderboardData)
        {
            loadingSpinnerPanel.SetActive(true);
            StartCoroutine(GameManager.getLeaderboard());
            waitingForLeaderboardData = true;
        }
    }
}
