/*
 * Keeps the slider, the shared GameManager volume and on/off flag, and the global AudioListener
 * volume in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundVolumeSliderController : MonoBehaviour
{
    public Slider slider;

    // Start is called before the first frame update
    void Start()
    {
        slider = GetComponent<Slider>();
        // Starts the slider at the stored volume so it shows the current setting.
        slider.value = GameManager.soundVolume;
    }

    public void OnSliderValueChange()
    {
        // A value of zero counts as sound off and anything above zero as on. The toggle's text is
        // refreshed only when that state actually flips.
        if (slider.value > 0)
        {
            if (!GameManager.soundOn)
            {
                GameManager.soundOn = true;
                FindAnyObjectByType<SoundToggleScript>().updateText();
            }
        }
        else
        {
           if(GameManager.soundOn)
            {
                GameManager.soundOn = false;
                FindAnyObjectByType<SoundToggleScript>().updateText();
            }
        }

        GameManager.soundVolume = slider.value;
        AudioListener.volume = GameManager.soundVolume;
    }
}
