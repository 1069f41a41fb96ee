/*
 * Shows smoothed frames per second and milliseconds per frame in text, recomputed about every 0.1
 * seconds of unscaled time from the frames counted in that window; Awake disables the component
 * when no Text is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleFPS : MonoBehaviour {
    const string FPSStringFormat = "#";
    const string MSStringFormat = "#.##ms";

    public Text text;

    float FPSAccumulatedTime = 0.0f;
    int FPSAccumulatedFrames = 0;

    const float FPSUpdateFrequency = 0.1f;

    float CurrentSmoothFPS = 0.0f;

    private void Awake()
    {
        if(!text)
        {
            enabled = false;
        }
    }

    void Update() {
        FPSAccumulatedTime += Time.unscaledDeltaTime;
        ++FPSAccumulatedFrames;
        if (FPSAccumulatedTime > FPSUpdateFrequency)
        {
            float inst = FPSAccumulatedFrames / FPSAccumulatedTime;
            // Blends 30% of the old reading with 70% of the new one, so going from 50 to a window
            // rate of 60 gives 57. Because smoothing starts at 0, the first reading is 70% of the
            // true rate.
            CurrentSmoothFPS = CurrentSmoothFPS * 0.3f + inst * 0.7f;
            string fpsString = Mathf.RoundToInt(CurrentSmoothFPS).ToString(FPSStringFormat);
            string msString = (1000.0f / CurrentSmoothFPS).ToString(MSStringFormat);

            text.text = fpsString + " | " + msString;

            FPSAccumulatedTime = 0.0f;
            FPSAccumulatedFrames = 0;
        }
    }
}
