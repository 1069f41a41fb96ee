/*
 * Lights a strip of bulbs in patterns driven by the low-frequency level from an FFT spectrum.
 * Update shapes the bass value, compares it with a decaying peak and picks one of four patterns.
 * SetLightPattern records which strip lights are on, and Update then writes emission and
 * point-light intensity from that state each frame. Each bulb renderer gets its own emissive
 * material copy on enable, and the original is restored on disable.
 */
using UnityEngine;

public class DiscoStripLight : MonoBehaviour
{
	public float preMultiplier = 0.3f;

	public float power = 1f;

	public float multiplier = 1f;

	public UnityEngine.Light[] lights;

	public Renderer[] lightRenderers;

	private bool[] lightOn;

	public UnityEngine.Light[] pointLights;

	public FmodFFTSpectrum fft;

	private int numLights;

	private Material[] lightMaterials;

	private Material[] originalMaterials;

	private const string EmissionColourString = "_EmissionColor";

	/// <summary>
	/// Patterns 0 to 3 are even bulbs, odd bulbs, all bulbs and none. Indices must stay ascending
	/// because SetLightPattern walks them with a single cursor.
	/// </summary>
	private static int[][] LightPatterns = new int[4][]
	{
		new int[5] { 0, 2, 4, 6, 8 },
		new int[4] { 1, 3, 5, 7 },
		new int[9] { 0, 1, 2, 3, 4, 5, 6, 7, 8 },
		new int[0]
	};

	private float lightTime;

	private float lightTime2;

	private int lastLowPattern;

	private int currentLightPattern;

	private float currentBass;

	private void OnEnable()
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false))
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		numLights = lights.Length;
		lightMaterials = new Material[numLights];
		originalMaterials = new Material[numLights];
		for (int i = 0; i < numLights; i++)
		{
			originalMaterials[i] = lightRenderers[i].sharedMaterial;
			lightMaterials[i] = new Material(originalMaterials[i]);
			lightMaterials[i].EnableKeyword("_EMISSION");
			lightRenderers[i].sharedMaterial = lightMaterials[i];
		}
		lightOn = new bool[numLights];
	}

	private void OnDisable()
	{
		for (int i = 0; i < numLights; i++)
		{
			if (lightMaterials[i] != null)
			{
				lightRenderers[i].sharedMaterial = originalMaterials[i];
				UnityEngine.Object.DestroyImmediate(lightMaterials[i]);
			}
		}
	}

	private void Start()
	{
		SetLightPattern(3);
	}

	private void Update()
	{
		if (!fft)
		{
			return;
		}
		float bass = fft.lowEnd * preMultiplier;
		bass = Mathf.Pow(bass, power) * multiplier;
		// The stored peak decays by 1 per second, and a new hit must beat it by more than 0.2. For
		// example, with a peak of 0.3 and a bass of 0.6, the peak becomes 0.6 and, being above
		// 0.45, the pattern toggles between odd and even.
		currentBass = Mathf.Clamp01(currentBass - Time.deltaTime * 1f);
		if (bass > currentBass + 0.2f)
		{
			currentBass = bass;
			if (bass > 0.7f)
			{
				SetLightPattern(2);
			}
			else if (bass > 0.45f)
			{
				lastLowPattern = ((lastLowPattern != 1) ? 1 : 0);
				SetLightPattern(lastLowPattern);
			}
		}
		else if (currentLightPattern != 3 && currentBass < 0.2f)
		{
			SetLightPattern(3);
		}
		for (int i = 0; i < numLights; i++)
		{
			float stripIntensity = 5f;
			float emission = ((!lightOn[i]) ? 0f : 10f);
			lights[i].intensity = stripIntensity;
			lightMaterials[i].SetColor("_EmissionColor", new Color(emission, emission, emission, 1f));
		}
		for (int j = 0; j < pointLights.Length; j++)
		{
			// Point lights go dark in the empty pattern, are brightest when all bulbs are lit, and
			// run at about half that for the alternating patterns.
			float intensity = ((currentLightPattern != 3) ? ((currentLightPattern != 2) ? 3.5f : 7.5f) : 0f);
			pointLights[j].intensity = intensity;
		}
	}

	private void SetLightPattern(int patternIndex)
	{
		currentLightPattern = patternIndex;
		int patternLength = LightPatterns[patternIndex].Length;
		int patternCursor = 0;
		int rendererCount = lightRenderers.Length;
		// The loop runs over the renderers but writes lightOn and lights, so those arrays need at
		// least as many entries as lightRenderers. Bulbs past index 8 are never lit.
		for (int i = 0; i < rendererCount; i++)
		{
			bool isOn = false;
			if (LightPatterns[patternIndex].Length != 0)
			{
				for (; patternCursor < patternLength && LightPatterns[patternIndex][patternCursor] < i; patternCursor++)
				{
				}
				isOn = patternCursor < patternLength && LightPatterns[patternIndex][patternCursor] == i;
			}
			lightOn[i] = isOn;
			lights[i].enabled = isOn;
		}
	}
}
