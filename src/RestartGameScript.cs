/*
 * Button handlers that restart the game or quit the application.
 */
using UnityEngine;

public class RestartGameScript : MonoBehaviour
{
    public void RestartGame()
    {
        GameManager.RestartGame();
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
