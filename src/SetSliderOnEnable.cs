/*
 * Each time it is enabled, it loads the slider's value from the PlayerPrefs float at key, if one
 * is stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSliderOnEnable : MonoBehaviour {

    public Slider slider;
    public string key;

    void OnEnable()
    {
        if (PlayerPrefs.HasKey(key))
        {
            slider.value = PlayerPrefs.GetFloat(key);
        }
    }
}
