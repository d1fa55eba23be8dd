/*
 * Button handler that mutes and unmutes sound through GameManager's static flag and volume,
 * remembering the pre-mute volume to restore it, then syncs the volume slider and this button's
 * label.
 */
using UnityEngine;
using TMPro;

public class SoundToggleScript : MonoBehaviour
{
    private TextMeshProUGUI soundToggleTextText;
    private float unMutedVolume = 1f;

    void Start()
    {
        soundToggleTextText = GameManager.getDescendant(gameObject, "Text (TMP)").GetComponent<TextMeshProUGUI>();
        updateText();
    }

    public void updateText()
    {
        soundToggleTextText.text = "SOUND\x000B" + (GameManager.soundOn ? "ON" : "OFF");
    }

    public void ToggleSound()
    {
        GameManager.soundOn = !GameManager.soundOn;
        if (GameManager.soundOn)
        {
            GameManager.soundVolume = unMutedVolume;
        }
        else
        {
            // Saved only on muting, so unmuting before any mute restores the initial 1.
            unMutedVolume = GameManager.soundVolume;
            GameManager.soundVolume = 0f;
        }
        FindObjectOfType<SoundVolumeSliderController>().slider.value = GameManager.soundVolume;
        updateText();
    }
}
