/*
 * Drives the high score registration panel. Once GameManager.highScore exists, it requests that
 * score's rank once and shows the placing when it arrives. Continue uploads the entered name and
 * comments. After GameManager.highScoreUpdated turns true, it fetches the leaderboard and swaps to
 * the leaderboard panel. If the fetch ends with no entries, the game restarts. The loading spinner
 * follows GameManager.loading every frame.
 */
using TMPro;
using UnityEngine;

public class RegisterHighScoreController : MonoBehaviour
{
    bool didLookup = false;
    bool gettingRank = false;
    float timeLoadingSpinnerActive = float.MaxValue;

    GameObject registerPanelText;
    TextMeshProUGUI registerPanelTextText;
    public TMP_InputField nameInputField;
    public TMP_InputField commentsInputField;
    public GameObject leaderboarPanel;
    bool requestedLeaderboard = false;
    public GameObject loadingSpinnerPanel;
    bool clickedContinue = false;

    void Start()
    {
        registerPanelText = GameObject.Find("RegisterPanelText");
        registerPanelTextText = registerPanelText.GetComponent<TextMeshProUGUI>();
    }

    private void Update()
    {

        if (GameManager.highScore != null && !didLookup)
        {
            // didLookup limits the rank request to one. highScoreUpdated is cleared first, so the
            // Continue path waits for it to become true again.
            didLookup = true;
            GameManager.highScoreUpdated = false;
            gettingRank = true;
            StartCoroutine(GameManager.getHighScoreRank(GameManager.highScore.ID));
        }
        else
        {
            // A rank above zero means the lookup has returned.
            if(GameManager.highScoreRank > 0)
            {
                gettingRank = false;
                registerPanelTextText.text = "You got " + GameManager.NumberToPlace(GameManager.highScoreRank) + " place!";
            }
        }
        if (clickedContinue && !requestedLeaderboard && GameManager.highScoreUpdated)
        {
            GameManager.leaderboard.Clear();
            StartCoroutine(GameManager.getLeaderboard());
            requestedLeaderboard = true;
        }
        // Once loading has finished with an empty leaderboard, the game restarts instead of
        // showing the panel.
        if(clickedContinue && requestedLeaderboard)
        {
            if (GameManager.leaderboard.Count > 0)
            {
                requestedLeaderboard = false;
                loadingSpinnerPanel.SetActive(false);
                leaderboarPanel.SetActive(true);
                FindObjectOfType<LeaderboardScript>().UpdateLeaderboard();
                gameObject.SetActive(false);
            }
            else
            {
                if (!GameManager.loading)
                {
                    GameManager.RestartGame();
                }
            }
        }
        if(GameManager.loading)
        {
            if(!loadingSpinnerPanel.activeSelf)
            {
                loadingSpinnerPanel.SetActive(true);
            }
        }
        else
        {
            if(loadingSpinnerPanel.activeSelf)
            {
                loadingSpinnerPanel.SetActive(false);
            }
        }
    }

    public void OnContinueClick()
    {
        GameManager.highScore.PlayerName = nameInputField.text;
        GameManager.highScore.PlayerComments = commentsInputField.text;
        StartCoroutine(GameManager.putScore(GameManager.highScore));
        clickedContinue = true;
    }

}
