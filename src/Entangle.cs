/*
 * Keeps stickTo active for lifetime seconds, then disables it and fades out: it enables the colour
 * gradients and restarts the light and audio curves with a curve through (1, 1) and (0, 0), using
 * multipliers of 2. It destroys the object 2.5 s later.
 */
using System.Collections;
using UnityEngine;

public class Entangle : MonoBehaviour
{
	public EnemyStickTo stickTo;

	public RFX4_ShaderColorGradient[] colorGradients;

	public RFX1_LightCurves lightCurves;

	public RFX1_AudioVolumeCurves[] volumeCurves;

	public float lifetime = 15f;

	private IEnumerator Start()
	{
		// Time is counted with Time.deltaTime, so both waits stretch or shrink with the time
		// scale.
		float t = 0f;
		while (t < lifetime)
		{
			t += Time.deltaTime;
			yield return null;
		}
		stickTo.Disable();
		for (int i = 0; i < colorGradients.Length; i++)
		{
			colorGradients[i].enabled = true;
		}
		lightCurves.LightCurve = AnimationCurve.EaseInOut(1f, 1f, 0f, 0f);
		lightCurves.GraphIntensityMultiplier = 2f;
		lightCurves.Restart();
		for (int j = 0; j < volumeCurves.Length; j++)
		{
			volumeCurves[j].AudioCurve = AnimationCurve.EaseInOut(1f, 1f, 0f, 0f);
			volumeCurves[j].GraphTimeMultiplier = 2f;
			volumeCurves[j].Restart();
		}
		t = 0f;
		while (t < 2.5f)
		{
			t += Time.deltaTime;
			yield return null;
		}
		Object.Destroy(base.gameObject);
	}
}
