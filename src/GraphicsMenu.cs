/*
 * Drives a graphics options menu. Start reads each option's stored quality from GraphicsManager
 * into four button labels and two toggles. The Toggle methods flip motion blur, reflections, bloom
 * and noise, then relabel their button from the returned value. SetVSync and SetAntiAliasing copy
 * the toggle states back to GraphicsManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsMenu : MonoBehaviour
{
    /// <summary>
    /// Each pair names the action the button performs next, so the "On" text is shown while the
    /// option is enabled and offers to disable it.
    /// </summary>
    private const string ButtonText_MotionBlurOn = "DISABLE MOTION BLUR";
    private const string ButtonText_MotionBlurOff = "ENABLE MOTION BLUR";

    private const string ButtonText_SSRROn = "DISABLE DYNAMIC REFLECTIONS";
    private const string ButtonText_SSRROff = "ENABLE DYNAMIC REFLECTIONS";

    private const string ButtonText_BloomOn = "DISABLE BLOOM";
    private const string ButtonText_BloomOff = "ENABLE BLOOM";

    private const string ButtonText_NoiseOn = "DISABLE NOISE";
    private const string ButtonText_NoiseOff = "ENABLE NOISE";

    public Text motionBlurButtonText;
    public Text reflectionsButtonText;
    public Text bloomButtonText;
    public Text noiseButtonText;
    public Toggle vsyncToggle;
    public Toggle antiAliasingToggle;

    private void Start()
    {
        // A stored quality of 0 counts as off and any other value as on, so a 0 makes the button
        // offer to enable.
        this.motionBlurButtonText.text = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.MotionBlur) == 0 ? ButtonText_MotionBlurOff : ButtonText_MotionBlurOn;
        this.reflectionsButtonText.text = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.DynamicReflections) == 0 ? ButtonText_SSRROff : ButtonText_SSRROn;
        this.bloomButtonText.text = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Bloom) == 0 ? ButtonText_BloomOff : ButtonText_BloomOn;
        this.noiseButtonText.text = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Noise) == 0 ? ButtonText_NoiseOff : ButtonText_NoiseOn;
        // Unlike the buttons, the toggles count as on only when the quality is exactly 1.
        this.vsyncToggle.isOn = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.VSync) == 1;
        this.antiAliasingToggle.isOn = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AntiAliasing) == 1;
    }

    public void ToggleMotionBlur()
    {
        // The label is chosen from the value this call returns, 0 meaning off, rather than from a
        // separate read.
        int value = GraphicsManager.ToggleGraphicsOptionQuality(GraphicsManager.MotionBlur, 1);
        this.motionBlurButtonText.text = value == 0 ? ButtonText_MotionBlurOff : ButtonText_MotionBlurOn;
    }

    public void ToggleDynamicReflections()
    {
        int value = GraphicsManager.ToggleGraphicsOptionQuality(GraphicsManager.DynamicReflections, 1);
        this.reflectionsButtonText.text = value == 0 ? ButtonText_SSRROff : ButtonText_SSRROn;
    }

    public void ToggleBloom()
    {
        int value = GraphicsManager.ToggleGraphicsOptionQuality(GraphicsManager.Bloom, 1);
        this.bloomButtonText.text = value == 0 ? ButtonText_BloomOff : ButtonText_BloomOn;
    }

    public void ToggleNoise()
    {
        int value = GraphicsManager.ToggleGraphicsOptionQuality(GraphicsManager.Noise, 1);
        this.noiseButtonText.text = value == 0 ? ButtonText_NoiseOff : ButtonText_NoiseOn;
    }

    public void SetVSync()
    {
        // Writes only when the stored state differs from the toggle, so a call made while they
        // already match, such as after Start has synced the toggle, stores nothing.
        if (GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.VSync) == 1 != this.vsyncToggle.isOn)
        {
            GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.VSync, this.vsyncToggle.isOn ? 1 : 0);
        }
    }

    public void SetAntiAliasing()
    {
        if (GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AntiAliasing) == 1 != this.antiAliasingToggle.isOn)
        {
            GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.AntiAliasing, this.antiAliasingToggle.isOn ? 1 : 0);
        }
    }
}
