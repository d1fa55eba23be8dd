/*
 * Sets this object's AudioListener on or off from GameManager.soundOn, once at start.
 */
using UnityEngine;

public class ListenerController : MonoBehaviour {
	private AudioListener listener;

	void Start () {
		listener = GetComponent<AudioListener>();
		listener.enabled = GameManager.soundOn;
	}
}
