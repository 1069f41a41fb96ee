/*
 * Top-level options page that opens one graphics, audio or input page at a time, parented beside
 * itself. While that page or the control mapper is open, it hides itself through its CanvasGroup.
 * Action 20 backs out one level each press: first the control mapper, then the open page, then
 * this menu itself.
 */
using System;
using Beebyte.Obfuscator;
using I2.Loc;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OptionsMenu : SettingsUI
{
	protected override void OnEnable()
	{
		base.OnEnable();
		this.canvasGroup = base.GetComponent<CanvasGroup>();
	}

	private void Update()
	{
		if (InputSystem.GetButtonDown(20))
		{
			if (ControlMapperHelper.IsControlMapperOpen())
			{
				ControlMapperHelper.HideControlMapper();
			}
			else if (this.settingsUIInstance)
			{
				UnityEngine.Object.Destroy(this.settingsUIInstance);
				this.settingsUIInstance = null;
			}
			else
			{
				this.CloseSettings();
			}
		}
		if (this.settingsUIInstance || ControlMapperHelper.IsControlMapperOpen())
		{
			this.canvasGroup.alpha = 0f;
			this.canvasGroup.blocksRaycasts = false;
			this.canvasGroup.interactable = false;
		}
		else
		{
			// settingsWasShowing holds last frame's state, so focus returns to firstSelectedItem
			// once, on the frame a page disappears.
			if (this.settingsWasShowing)
			{
				InputSystem.SelectUIObject(this.firstSelectedItem);
			}
			this.canvasGroup.alpha = 1f;
			this.canvasGroup.blocksRaycasts = true;
			this.canvasGroup.interactable = true;
		}
		this.settingsWasShowing = (this.settingsUIInstance != null);
	}

	private void LateUpdate()
	{
		// A child page's OnDestroy sets the shared flag false. Setting it back here every frame
		// keeps it true while this menu is alive.
		SettingsUI.SettingsShowing = true;
	}

	public void OpenGraphicsOptions()
	{
		this.OpenSettings(this.settingsUIGraphics);
	}

	public void OpenAudioOptions()
	{
		this.OpenSettings(this.settingsUIAudio);
	}

	public void OpenInputOptions()
	{
		this.OpenSettings(this.settingsUIInput);
	}

	public void OpenSettings(GameObject settingsUI)
	{
		// Clearing the reference straight away lets the check below pass, even though Unity
		// destroys the old page at the end of the frame.
		if (this.settingsUIInstance)
		{
			UnityEngine.Object.Destroy(this.settingsUIInstance);
			this.settingsUIInstance = null;
		}
		// No page is opened while a GIF is being created.
		if (!GifEncode.CreatingGif && !this.settingsUIInstance)
		{
			this.settingsUIInstance = UnityEngine.Object.Instantiate<GameObject>(settingsUI);
			InputSystem.SelectUIObject(this.settingsUIInstance.GetComponent<SettingsUI>().firstSelectedItem);
			Transform settingsTransform = this.settingsUIInstance.transform;
			settingsTransform.SetParent(base.transform.parent);
			// Reset after reparenting so the page sits at its parent's origin at unit scale.
			settingsTransform.localPosition = default(Vector3);
			settingsTransform.localScale = new Vector3(1f, 1f, 1f);
		}
	}

	private CanvasGroup canvasGroup;
	public GameObject settingsUIGraphics;
	public GameObject settingsUIAudio;
	public GameObject settingsUIInput;
	private GameObject settingsUIInstance;
	private bool settingsWasShowing;
}
