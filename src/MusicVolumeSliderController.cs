/*
 * Keeps a UI slider and GameManager.musicVolume in step: the slider starts at the stored volume
 * and writes its changes back.
 */
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class MusicVolumeSliderController : MonoBehaviour
{
    Slider slider;

    void Start()
    {
        slider = GetComponent<Slider>();
        slider.value = GameManager.musicVolume;
    }

    public void OnSliderValueChange()
    {
        GameManager.musicVolume = slider.value;
    }
}
