/*
 * Shows a two-image spinner while the static Loading flag is set. Every quarter second of unscaled
 * time it swaps which image is enabled, and on every second swap both images turn a further 90
 * degrees. Once Loading has been seen true and then false, the component destroys its own
 * GameObject, so each instance covers one loading period.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingIndicator : MonoBehaviour {
    public Image connectingImage1;
    public Image connectingImage2;

    RectTransform connectingImage1Rect;
    RectTransform connectingImage2Rect;
    
    public static bool Loading;
    /// <summary>
    /// Records that Loading was seen true, for the start-of-load reset and the self-destroy.
    /// </summary>
    bool wasLoading;
    
    bool state1 = true;
    float t;
    const float ChangeFrequency = 0.25f;

    void OnEnable()
    {
        connectingImage1Rect = connectingImage1.GetComponent<RectTransform>();
        connectingImage2Rect = connectingImage2.GetComponent<RectTransform>();
        connectingImage1.enabled = false;
        connectingImage2.enabled = false;
        connectingImage1Rect.localRotation = Quaternion.identity;
        // Image 2 copies image 1's rotation here and in Rotate, so both always point the same way.
        connectingImage2Rect.localRotation = connectingImage1Rect.localRotation;
    }

    void Rotate()
    {
        connectingImage1Rect.Rotate(0, 0, -90f, Space.Self);
        connectingImage2Rect.localRotation = connectingImage1Rect.localRotation;
    }

    void SetToState1()
    {
        state1 = true;
        connectingImage1.enabled = true;
        connectingImage2.enabled = false;
    }

    void SetToState2()
    {
        state1 = false;
        connectingImage2.enabled = true;
        connectingImage1.enabled = false;
    }
    // Update is called once per frame
    void Update()
    {
        if (Loading)
        {
            if (wasLoading == false)
            {
                SetToState1();
            }
            wasLoading = true;
            t += Time.unscaledDeltaTime;
            if (t > ChangeFrequency)
            {
                // Resetting to 0 instead of subtracting 0.25 drops any overshoot from a long
                // frame.
                t = 0;
                if (state1)
                {
                    SetToState2();
                }
                else
                {
                    Rotate();
                    SetToState1();
                }
            }
        }
        else
        {
            if (wasLoading == true)
            {
                // Only after a load was seen; while Loading has never been true, the indicator
                // stays hidden and waits.
                Destroy(gameObject);
            }
        }
    }
}
