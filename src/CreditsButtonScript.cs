using UnityEngine;

public class CreditsButtonScript : MonoBehaviour
{
    public GameObject creditsPanel; // Assign in the Inspector
    public void CreditsButtonClicked()
    {
        if (GameManager.isPaused)
        {
            // Find matches only active objects and depends on this exact name.
            GameObject.Find("PausePanel").SetActive(false);
        }
        // Show the credits panel
        creditsPanel.SetActive(true);
    }
}
