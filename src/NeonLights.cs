/*
 * Pulses a renderer's emission with the bass level from an FMOD spectrum. OnEnable removes the
 * component when the LightsOut modifier is set; otherwise it swaps in its own copy of the
 * material. Update writes a grey emission colour to that copy each frame, and OnDisable restores
 * the original and destroys the copy.
 */
using FMODUnity;
using UnityEngine;

public class NeonLights : MonoBehaviour
{
    public Renderer neonRenderer;
    private Material neonMaterial;
    private Material originalMaterial;
    public FmodFFTSpectrum fft;
    public float preMultiplier = 0.3f;
    public float power = 1f;
    public float multiplier = 1f;
    private float bassNice;

    void OnEnable()
    {
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false))
        {
            Destroy(this);
            return;
        }

        originalMaterial = neonRenderer.sharedMaterial;
        neonMaterial = new Material(originalMaterial);
        neonRenderer.sharedMaterial = neonMaterial;
        neonMaterial.EnableKeyword("_EMISSION");
    }

    private void OnDisable()
    {
        if (neonMaterial)
        {
            if (neonRenderer) neonRenderer.sharedMaterial = originalMaterial;
            DestroyImmediate(neonMaterial);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Fast attack, slow release: the level falls by 1 per second and jumps to any louder
        // reading.
        bassNice = Mathf.Clamp01(bassNice - Time.deltaTime);
        if (fft.bass > bassNice)
        {
            bassNice = fft.bass;
        }

        // With defaults, a level of 0.5 gives 0.15, then 4.5 after the * 30, clamped to 0..50.
        float value = bassNice;
        value *= preMultiplier;
        value = Mathf.Pow(value, power) * multiplier;
        value = Mathf.Clamp(value * 30f, 0f, 50f);

        neonMaterial.SetColor("_EmissionColor", new Color(value, value, value, 1f));
    }
}
