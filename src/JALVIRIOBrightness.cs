/*
 * Each frame, turns the camera brightness setting into an offset for the post-processing layer,
 * and clears that offset when disabled.
 */
using UnityEngine;

public class JALVIRIOBrightness : MonoBehaviour
{
	public float brightness = 1f;

	public const float MinBrightness = 0.5f;

	public const float StandardBrightness = 1f;

	public const float StandardBrightnessBeneathGeneralSwitch = 1.3f;

	public const float StandardBrightnessRuinsSwitch = 1.75f;

	public const float MaxBrightness = 3f;

	private void OnDisable()
	{
		UnityEngine.Rendering.PostProcessing.PostProcessLayer.BrighnessMod = 0f;
	}

	private void LateUpdate()
	{
		float baseBrightness = 1f;
		// Brightness is clamped to 0.5..3, and the mod works out to brightness minus 1. Positive
		// values are doubled, so 1.5 gives 1.0 while 0.7 gives -0.3.
		float brightnessOffset = Mathf.Clamp(CameraEffects.Brightness, 0.5f, 3f) - 1f;
		float brightnessMod = baseBrightness + brightnessOffset - 1f;
		if (brightnessMod > 0f)
		{
			brightnessMod *= 2f;
		}
		UnityEngine.Rendering.PostProcessing.PostProcessLayer.BrighnessMod = brightnessMod;
	}
}
