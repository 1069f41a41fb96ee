/*
 * Drives the main menu scene. OnEnable marks the game as in a menu, hides the canvas, shows the
 * build string and hooks both brightness settings to CameraEffects. Start shows the canvas two
 * frames later and then waits a little longer before setting the fade target again. Each Update
 * adds to MenuTime, re-runs element selection when needed and fades out the logo group near the
 * end of the FmodTimeRemaining countdown. The static sound helpers read MenuTime, so menu sounds
 * stay silent for the first 0.2 seconds of each visit. Buttons register through
 * AddFinalMenuButton, and SelectFinalMenuButton marks one of them as selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenu : MonoBehaviour
{
	private void OnEnable()
	{
		// Instance is static, so other code can reach the live menu; OnDestroy clears it again.
		FinalMenu.Instance = this;
		// MenuTime restarts at zero on every enable, which silences the sound helpers again for
		// the first 0.2 seconds.
		FinalMenu.MenuTime = 0f;
		GameManager.InMenu = true;
		this.canvasGameObject.SetActive(false);
		// FmodTimeRemaining is static and outlives this object, so once it has reached -1 on an
		// earlier visit the logo stays hidden on every later enable.
		if (FinalMenu.FmodTimeRemaining <= -1f)
		{
			this.fmodLogoCanvasGroup.gameObject.SetActive(false);
		}
		this.buildInfoText.text = PaintTheTownRed.RuntimeVersion + "     r" + PaintTheTownRed.RuntimeBuildID;
		FadeScreen.SnapToValue(0f);
		FadeScreen.CrossFadeTarget = 0f;
		// Each handler is registered before the current value is copied into CameraEffects, so the
		// effect starts from the stored setting and then follows later changes; OnDisable removes
		// both handlers.
		SettingsManager.RegisterHandler(SettingsManager.SettingKeys.Brightness, new SettingsManager.HandleSettingModified(this.BrightnessSettingChanged));
		CameraEffects.Brightness = SettingsManager.GetFloat(SettingsManager.SettingKeys.Brightness);
		SettingsManager.RegisterHandler(SettingsManager.SettingKeys.BrightnessHandheld, new SettingsManager.HandleSettingModified(this.BrightnessHandheldSettingChanged));
		CameraEffects.BrightnessHandheld = SettingsManager.GetFloat(SettingsManager.SettingKeys.BrightnessHandheld);
	}

	private void OnDisable()
	{
		SettingsManager.DeregisterHandler(SettingsManager.SettingKeys.Brightness, new SettingsManager.HandleSettingModified(this.BrightnessSettingChanged));
		SettingsManager.DeregisterHandler(SettingsManager.SettingKeys.BrightnessHandheld, new SettingsManager.HandleSettingModified(this.BrightnessHandheldSettingChanged));
	}

	private void OnDestroy()
	{
		FinalMenu.Instance = null;
	}

	private IEnumerator Start()
	{
		// The canvas stays hidden for the first two frames; LoadingNewLevel is cleared only when
		// it appears.
		yield return null;
		yield return null;
		this.canvasGameObject.SetActive(true);
		GameManager.LoadingNewLevel = false;
		if (this.selectFirstUI)
		{
			InputSystem.SelectUIObject(this.selectFirstUI);
		}
		int lastWaitFrames;
		// Yields five times (waitFrames 5, 4, 3, 2, 1), then waits 0.2 seconds of scaled time
		// before setting the fade target to zero again.
		for (int waitFrames = 5; waitFrames > 0; waitFrames = lastWaitFrames - 1)
		{
			yield return null;
			lastWaitFrames = waitFrames;
		}
		float waitTime = 0.2f;
		// Counts Time.deltaTime, so this wait only advances while Time.timeScale is above zero.
		while (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}
		FadeScreen.CrossFadeTarget = 0f;
		yield break;
	}

	private void Update()
	{
		FinalMenu.MenuTime += Time.deltaTime;
		// Selection is re-run whenever nothing is selected or FinalMenuSelectElement asks for a
		// check.
		if (InputSystem.SelectedUIObject() == null || FinalMenuSelectElement.RequireCheck)
		{
			FinalMenuSelectElement.SelectElement();
		}
		// -1 is the stop value: the countdown runs in unscaled time from 4, and alpha is only set
		// once it drops below 0, as Clamp01(1 + remaining). At -0.25 the alpha is 0.75. At -1 the
		// group is deactivated and this branch never runs again.
		if (FinalMenu.FmodTimeRemaining > -1f)
		{
			FinalMenu.FmodTimeRemaining -= Time.unscaledDeltaTime;
			if (FinalMenu.FmodTimeRemaining < 0f)
			{
				this.fmodLogoCanvasGroup.alpha = Mathf.Clamp01(1f + FinalMenu.FmodTimeRemaining);
				if (FinalMenu.FmodTimeRemaining <= -1f)
				{
					this.fmodLogoCanvasGroup.gameObject.SetActive(false);
				}
			}
		}
	}

	public void AddFinalMenuButton(FinalMenuButton finalMenuButton)
	{
		// A button that is already in the list is ignored, so it is never added twice.
		if (this.finalMenuButtons.Contains(finalMenuButton))
		{
			return;
		}
		this.finalMenuButtons.Add(finalMenuButton);
	}

	public void SelectFinalMenuButton(FinalMenuButton finalMenuButton)
	{
		// Every button is cleared first, so at most one stays selected; passing null leaves none
		// selected.
		for (int i = 0; i < this.finalMenuButtons.Count; i++)
		{
			this.finalMenuButtons[i].Selected = false;
		}
		if (finalMenuButton)
		{
			finalMenuButton.Selected = true;
		}
	}

	public static void SelectSound()
	{
		// Inside the menu the sound plays only after 0.2 seconds have passed; outside the menu it
		// always plays.
		if (FinalMenu.MenuTime > 0.2f || !GameManager.InMenu)
		{
			JALVIRIOSoundManager.PlayOneShot2D(FinalMenu.SoundSelect, JALVIRIOSoundManager.SoundType.Notification);
		}
	}

	public static void BackSound()
	{
		if (FinalMenu.MenuTime > 0.2f || !GameManager.InMenu)
		{
			JALVIRIOSoundManager.PlayOneShot2D(FinalMenu.SoundBack, JALVIRIOSoundManager.SoundType.Notification);
		}
	}

	public static void RolloverSound(bool doChecks = true)
	{
		// Passing doChecks false skips the time and menu checks.
		if (!doChecks || FinalMenu.MenuTime > 0.2f || !GameManager.InMenu)
		{
			JALVIRIOSoundManager.PlayOneShot2D(FinalMenu.SoundRollover, JALVIRIOSoundManager.SoundType.Notification);
		}
	}

	[SkipRename]
	public void BrightnessSettingChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue)
	{
		// The setting must hold a boxed float; any other type makes this cast throw.
		CameraEffects.Brightness = (float)newValue;
	}

	[SkipRename]
	public void BrightnessHandheldSettingChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue)
	{
		CameraEffects.BrightnessHandheld = (float)newValue;
	}

	public const string SoundSelect = "FinalMenu_Select";

	public const string SoundBack = "FinalMenu_Back";

	public const string SoundRollover = "FinalMenu_Rollover";

	public Image pttrLogo;

	public Text buildInfoText;

	public GameObject selectFirstUI;

	public GameObject selectFirstUIConsole;

	public GameObject canvasGameObject;

	/// <summary>
	/// MenuTime is static and shared by every caller of the sound helpers.
	/// </summary>
	private static float MenuTime = 0f;

	/// <summary>
	/// Starts at 4 once per run; it is never reset here, so the logo fade happens only on the first
	/// menu visit.
	/// </summary>
	public static float FmodTimeRemaining = 4f;

	public CanvasGroup fmodLogoCanvasGroup;

	private List<FinalMenuButton> finalMenuButtons = new List<FinalMenuButton>();

	private float fadeLogoSpeed = 8f;

	public static FinalMenu Instance;
}
