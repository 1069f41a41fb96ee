/*
 * Animates a mixing desk. A coroutine toggles one random button in a random colour row between its
 * lit and normal material, pausing about 0–0.2 s between toggles. Meanwhile Update moves sliders
 * 0–3 toward heights taken from an FmodFFTSpectrum and copies each height onto its partner among
 * sliders 7–4. Under the LightsOut modifier the component destroys itself in OnEnable.
 */
using UnityEngine;

public class DiscoMixer : UnityEngine.MonoBehaviour
{
    public Renderer[] greenButtons;
    public Renderer[] redButtons;
    public Renderer[] blueButtons;
    /// <summary>
    /// Taken from the green row's length and used to index all three rows, so the red and blue rows
    /// need at least as many buttons.
    /// </summary>
    private int numButtonsInRow;
    public Material greenButton;
    public Material redButton;
    public Material blueButton;
    public Material normalButton;
    public Transform[] sliders;
    public float sliderMin;
    public float sliderMax;
    private AudioEqualizer equalizer;
    public FmodFFTSpectrum fft;
    private void OnEnable()
    {
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut))
        {
            UnityEngine.Object.Destroy(this);
            return;
        }

        equalizer = UnityEngine.Object.FindObjectOfType<AudioEqualizer>();

        // Replaces any inspector-set fft with the scene's spectrum; if none is found, Update
        // leaves the sliders where they are.
        fft = UnityEngine.Object.FindObjectOfType<FmodFFTSpectrum>();

        numButtonsInRow = greenButtons.Length;
    }
    private System.Collections.IEnumerator Start()
    {
        while (enabled)
        {
            // With int bounds the upper value is excluded, so row is 0, 1 or 2, choosing green,
            // red or blue.
            int row = UnityEngine.Random.Range(0, 3);

            if (row == 0)
            {
                Renderer renderer = greenButtons[UnityEngine.Random.Range(0, numButtonsInRow)];

                // A button showing the normal material lights up in its row's colour, and any
                // other material reverts to normal, so each pick toggles it.
                if (renderer.sharedMaterial == normalButton)
                {
                    renderer.sharedMaterial = greenButton;
                }
                else
                {
                    renderer.sharedMaterial = normalButton;
                }
            }
            else if (row == 1)
            {
                Renderer renderer3 = redButtons[UnityEngine.Random.Range(0, numButtonsInRow)];

                if (renderer3.sharedMaterial == normalButton)
                {
                    renderer3.sharedMaterial = redButton;
                }
                else
                {
                    renderer3.sharedMaterial = normalButton;
                }
            }
            else
            {
                Renderer renderer2 = blueButtons[UnityEngine.Random.Range(0, numButtonsInRow)];

                if (renderer2.sharedMaterial == normalButton)
                {
                    renderer2.sharedMaterial = blueButton;
                }
                else
                {
                    renderer2.sharedMaterial = normalButton;
                }
            }

            // Counts down a random 0–0.2 s of frame time and then waits one more frame, so at
            // least one frame passes between toggles even when the duration is zero.
            float duration = UnityEngine.Random.Range(0f, 0.2f);

            while (duration > 0f)
            {
                duration -= UnityEngine.Time.deltaTime;

                yield return null;
            }

            yield return null;
        }
    }
    private void Update()
    {
        if (fft)
        {
            
            UnityEngine.Vector3 localPosition = sliders[0].localPosition;
            
            // The target height maps the halved low band, clamped to 0–1, onto
            // sliderMin–sliderMax. The slider then moves 10 × frame time of the remaining gap,
            // about 0.17 of it at 60 fps.
            localPosition.y = UnityEngine.Mathf.Lerp(localPosition.y, UnityEngine.Mathf.Lerp(sliderMin, sliderMax, UnityEngine.Mathf.Clamp01(fft.lowEndNice*0.5f)), 10f * UnityEngine.Time.deltaTime);
            
            sliders[0].localPosition = localPosition;
            
            // The same vector, given slider 7's own x and z, puts slider 7 at slider 0's height
            // without moving it sideways.
            localPosition.x = sliders[7].localPosition.x;
            
            localPosition.z = sliders[7].localPosition.z;
            
            sliders[7].localPosition = localPosition;
            
            // Sliders 1 and 2 follow the full low and mid-low levels, and slider 3 follows half
            // the mid-low level; sliders 6, 5 and 4 mirror them.
            localPosition = sliders[1].localPosition;
            
            localPosition.y = UnityEngine.Mathf.Lerp(localPosition.y, UnityEngine.Mathf.Lerp(sliderMin, sliderMax, UnityEngine.Mathf.Clamp01(fft.lowEndNice)), 10f * UnityEngine.Time.deltaTime);
            
            sliders[1].localPosition = localPosition;
            
            localPosition.x = sliders[6].localPosition.x;
            
            localPosition.z = sliders[6].localPosition.z;
            
            sliders[6].localPosition = localPosition;
            
            localPosition = sliders[2].localPosition;
            
            localPosition.y = UnityEngine.Mathf.Lerp(localPosition.y, UnityEngine.Mathf.Lerp(sliderMin, sliderMax, UnityEngine.Mathf.Clamp01(fft.midLowEndNice)), 10f * UnityEngine.Time.deltaTime);
            
            sliders[2].localPosition = localPosition;
            
            localPosition.x = sliders[5].localPosition.x;
            
            localPosition.z = sliders[5].localPosition.z;
            
            sliders[5].localPosition = localPosition;
            
            localPosition = sliders[3].localPosition;
            
            localPosition.y = UnityEngine.Mathf.Lerp(localPosition.y, UnityEngine.Mathf.Lerp(sliderMin, sliderMax, UnityEngine.Mathf.Clamp01(fft.midLowEndNice * 0.5f)), 10f * UnityEngine.Time.deltaTime);
            
            sliders[3].localPosition = localPosition;
         
            localPosition.x = sliders[4].localPosition.x;
            
            localPosition.z = sliders[4].localPosition.z;
            
            sliders[4].localPosition = localPosition;
        }
    }
}
