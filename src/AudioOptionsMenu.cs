/*
 * Narrows three sub-slider rectangles in proportion to the sound-effects slider value. The widths
 * are recomputed only on frames where that value has changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioOptionsMenu : SettingsUI
{
    /// <summary>
    /// Starts at -1, so the first LateUpdate normally sees a difference and sizes the sub-sliders.
    /// </summary>
    float sfxSliderVal = -1;
    public Slider sfxSlider;
    public RectTransform[] sfxSubSliders;

    Vector2 sizeDeltaDefault;
    Vector2 sizeDelta;

    void Start ()
    {
        // With fewer than three sub-sliders the component disables itself, so LateUpdate never
        // indexes past the array.
        if (sfxSubSliders == null || sfxSubSliders.Length <3)
        {
            enabled = false;
            return;
        }

        sizeDeltaDefault = sfxSubSliders[0].sizeDelta;
        sizeDelta = sizeDeltaDefault;
    }
    
	void LateUpdate ()
    {
        float sliderVal = sfxSlider.value;
        if (sfxSliderVal != sliderVal)
        {
            sfxSliderVal = sliderVal;

            // Example: default width 200 and value 0.5 give 100. Value 0 gives 0, which is raised
            // to the minimum of 10.
            sizeDelta.x = Mathf.Clamp(sizeDeltaDefault.x * sfxSliderVal, 10f, sizeDeltaDefault.x);
            sfxSubSliders[0].sizeDelta = sizeDelta;
            sfxSubSliders[1].sizeDelta = sizeDelta;
            sfxSubSliders[2].sizeDelta = sizeDelta;
        }
    }
}
