/*
 * Drives a backlight panel: it clones the renderer's material so emission can change per instance
 * and makes it flicker around a brightness chosen by backlightLevel (0–12). The level is shown on
 * 13 LEDs. In auto mode a coroutine steps the level by one toward autoLevel every 0.15 s, while
 * Increase/DecreaseBacklight switch auto off. It works with MicroficheFilmPrintType on the same
 * object, which sets autoLevel and resets its film type when the level changes here.
 */
using UnityEngine;

public class MicroficheBacklight : MonoBehaviour
{
	private const string SmallButtonSound = "MenuSmallButton";
	private const float BacklightAdditionMin = -0.9f;
	private const float BacklightAdditionMax = 1.5f;
	private const int NumBacklightLevel = 13;
	/// <summary>
	/// 1/12 maps levels 0–12 onto 0–1 for the Lerp below.
	/// </summary>
	private const float NumBacklightLevelRecip = 1.0f/12.0f;
	private const string EmissionColorParam = "_EmissionColor";

	public Renderer backlight;
	public Material ledOff, ledOn;
	public Renderer[] leds;
	public int backlightLevel = 6, autoLevel = 6;
	public bool auto = true;
	
	private Material backlightMaterial;
	private Material originalMaterial;
	private bool started;


	private void OnEnable()
	{
		originalMaterial = backlight.sharedMaterial;
		backlightMaterial = new Material(originalMaterial);
        backlightMaterial.EnableKeyword("_EMISSION");
		backlight.sharedMaterial = backlightMaterial;

		// Unity calls Start only once, so after a disable (which stops all coroutines) the flag
		// lets a re-enable restart the loops.
		if (started)
			StartCoroutine(Start());
	}

	private void OnDisable()
	{
		StopAllCoroutines();

		if (backlightMaterial)
		{
			// The original material is restored before the clone is destroyed, so the renderer is
			// never left pointing at a destroyed material.
			if (backlight) backlight.sharedMaterial = originalMaterial;
			DestroyImmediate(backlightMaterial);
			backlightMaterial = null;
		}
	}

	private System.Collections.IEnumerator Start()
	{
		started = true;

		SetLEDs();

		StartCoroutine(AutoLight());

		while (enabled)
		{
			// At level 6 the Lerp gives -0.9 + 2.4 × 0.5 = 0.3, so emission ranges from 1.33 to
			// 1.40; level 0 gives 0.13–0.2 and level 12 gives 2.53–2.6.
			var backLightAmount = Random.Range(1.03f, 1.1f) + Mathf.Lerp(BacklightAdditionMin, BacklightAdditionMax, backlightLevel * NumBacklightLevelRecip);
			backlightMaterial.SetColor(EmissionColorParam,  new Color(backLightAmount, backLightAmount, backLightAmount, 1));

			yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
		}
	}

	private System.Collections.IEnumerator AutoLight()
	{
		var wfs = new WaitForSeconds(0.15f);

		while (enabled)
		{
			if (auto)
				DoAutoBacklight();

			yield return wfs;
		}
	}

	/// <summary>
	/// Resets the target to 6, takes one step toward it straight away, and leaves the rest of the
	/// steps to AutoLight.
	/// </summary>
	public void AutoBacklight()
	{
		JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		autoLevel = 6;

		if (backlightLevel < autoLevel)
		{
			++backlightLevel;

			if (backlightLevel >= NumBacklightLevel)
				backlightLevel = NumBacklightLevel - 1;
		}

		if (backlightLevel > autoLevel)
		{
			--backlightLevel;

			if (backlightLevel < 0)
				backlightLevel = 0;
		}

		GetComponent<MicroficheFilmPrintType>().SetFilmTypeToAuto();

		SetLEDs();

		auto = true;
	}

	private void DoAutoBacklight()
	{
		if (backlightLevel < autoLevel)
		{
			++backlightLevel;

			if (backlightLevel >= NumBacklightLevel)
				backlightLevel = NumBacklightLevel - 1;
		}

		if (backlightLevel > autoLevel)
		{
			--backlightLevel;

			if (backlightLevel < 0)
				backlightLevel = 0;
		}

		SetLEDs();

		auto = true;
	}

	public void IncreaseBacklight()
	{
		JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		auto = false;

		++backlightLevel;

		if (backlightLevel >= NumBacklightLevel)
			backlightLevel = NumBacklightLevel - 1;

		SetLEDs();

		GetComponent<MicroficheFilmPrintType>().SetFilmTypeToAuto();
	}

	public void DecreaseBacklight()
	{
		JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		auto = false;

		--backlightLevel;

		if (backlightLevel < 0)
			backlightLevel = 0;

		SetLEDs();

		GetComponent<MicroficheFilmPrintType>().SetFilmTypeToAuto();
	}
	
	private void SetLEDs()
	{
		// LEDs 0 up to backlightLevel are lit, so level 6 lights seven of them; leds needs at
		// least 13 entries.
		for (int i = 0; i < NumBacklightLevel; ++i)
			leds[i].sharedMaterial = backlightLevel >= i ? ledOn : ledOff;
	}
}
