using UnityEngine;

public class UnpauseScript : MonoBehaviour
{
    private GameObject pausePanel;


    // Start is called before the first frame update
    void Start()
    {
        pausePanel = GameObject.Find("PausePanel");
    }

    public void UnPause()
    {
        // Only acts while paused, so a second click cannot toggle pause back on through
        // GameManager.Pause.
        if (GameManager.isPaused)
        {
            GameManager.Pause();
            pausePanel.SetActive(false);
        }
    }
}
