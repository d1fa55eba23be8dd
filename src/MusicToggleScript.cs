/*
 * Button label showing MUSIC ON or OFF; ToggleMusic flips GameManager.musicOn, which
 * MusicManager's Update reads to start or stop playback.
 */
using UnityEngine;
using TMPro;

public class MusicToggleScript : MonoBehaviour {
	TextMeshProUGUI musicToggleTextText;

	void Start() {
		musicToggleTextText = GameManager.getDescendant(gameObject, "Text (TMP)").GetComponent<TextMeshProUGUI>();
		updateText();
	}

	void updateText() {
		musicToggleTextText.text = "MUSIC" + '\x000B' + (GameManager.musicOn ? "ON" : "OFF");

	}

	public void ToggleMusic() {
		GameManager.musicOn = !GameManager.musicOn;
		updateText();
	}
}
