/*
 * Cycles a print setting and a film setting, three values each, and lights the matching LEDs.
 * Changing the film setting switches the article images between normal and inverted materials. It
 * also tells the MicroficheBacklight on the same object which autoLevel to approach. Film index 0
 * is the auto setting, the one SetFilmTypeToAuto returns to.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroficheFilmPrintType : MonoBehaviour
{
	private const string SmallButtonSound = "MenuSmallButton";

	public Renderer[] printTypeLEDs;
	public Renderer[] filmTypeLEDs;
	public RawImage[] articleImages;
	public Material ledOff, ledOn, ledOnAuto;
	public Material articleNormal, articleInverted;

	public bool filmTypeAuto = true;
	private int printTypeIndex, filmTypeIndex;
	private MicroficheBacklight backlight;

	private void Start()
	{
		backlight = GetComponent<MicroficheBacklight>();
		SetLEDs();
	}

	public void SetPrintType()
	{
		JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		// Cycles 0 → 1 → 2 → 0.
		printTypeIndex = (printTypeIndex + 1) % 3;
		SetLEDs();
	}

	public void SetFilmTypeToAuto()
	{
		// With the index at 0, the loop below always picks articleNormal.
		filmTypeIndex = 0;

		for (int i=0; i<articleImages.Length; ++i)
			articleImages[i].material = filmTypeIndex == 1 ? articleInverted : articleNormal;

		SetLEDs();
	}

	public void SetFilmType()
	{
		JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		filmTypeIndex = (filmTypeIndex + 1) % 3;

		for (int i=0; i<articleImages.Length; ++i)
			articleImages[i].material = filmTypeIndex == 1 ? articleInverted : articleNormal;

		// Index 1 uses inverted images and a target backlight of 1. The backlight then steps down
		// toward it over later AutoLight ticks.
		if (filmTypeIndex == 1)
			backlight.autoLevel = 1;
		else
			backlight.autoLevel = 6;
		backlight.auto = true;
		
		SetLEDs();
	}

	private void SetLEDs()
	{
		// Print
		for (int i = 0; i < 3; ++i)
			printTypeLEDs[i].sharedMaterial = printTypeIndex == i ? ledOn : ledOff;

		// Film
		filmTypeLEDs[0].sharedMaterial = filmTypeIndex == 0 ? ledOn : ledOff;
		filmTypeLEDs[1].sharedMaterial = filmTypeIndex == 1 ? ledOn : ledOff;
		// In auto mode (index 0) the third LED uses the ledOnAuto material alongside the first
		// LED; at index 2 it is simply on.
		filmTypeLEDs[2].sharedMaterial = filmTypeIndex == 0 ? ledOnAuto : filmTypeIndex == 2 ? ledOn : ledOff;
	}
}
