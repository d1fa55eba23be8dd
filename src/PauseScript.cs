/*
 * Pause button: shows PausePanel under the top-level parent if not yet paused, hides it otherwise,
 * then calls GameManager.Pause; pointer events flag hovering.
 */
using UnityEngine;

public class PauseScript : MonoBehaviour {
	GameObject pausePanel;

	void Start() {
		pausePanel = GameManager.getDescendant(GameManager.getTopLevelParent(gameObject), "PausePanel");
	}

	public void Pause() {
		if (GameManager.isPaused) {
			pausePanel.SetActive(false);
		} else {
			pausePanel.SetActive(true);
		}
		GameManager.Pause();
	}

	public void PointerEnter() {
		GameManager.pointerOverPause = true;
	}

	public void PointerExit() {
		GameManager.pointerOverPause = false;
	}
}
