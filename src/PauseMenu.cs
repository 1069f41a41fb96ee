/*
 * Pause screen driven from LateUpdate by GameManager.Paused. On the first paused frame it enables
 * input and selects the first UI object. Every paused frame it relabels the resume and restart
 * buttons while a GIF is being made or uploaded. Settings pages and the control mapper are shown
 * in its place, and its own CanvasGroup is hidden while either is open. A separate GIF maker group
 * is shown only when neither is open. The button handlers resume, restart, abandon a Beneath run
 * or quit, and most refuse while a GIF is being created or uploaded.
 */
using System;
using Beebyte.Obfuscator;
using I2.Loc;
using Rewired;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
	private void Start()
	{
		this.canvasGroup = base.GetComponent<CanvasGroup>();
		// When testing a user-made level from the editor, the return-to-menu buttons read "RETURN
		// TO EDITOR" instead.
		if (GameManager.IsUGC && LevelEditor.TestingLevel)
		{
			for (int i = 0; i < this.returnToMenuText.Length; i++)
			{
				this.returnToMenuText[i].SetLabel(LocalisationManager.Translate("RETURN TO EDITOR"));
			}
		}
		// Restart is hidden for multiplayer clients. For a host it is hidden everywhere except
		// Beneath levels other than the hub.
		if (NetworkManager.IsMultiplayerAndNotHost || (NetworkManager.IsMultiplayerAndHost && (!GameManager.IsBeneath || GameManager.IsBeneathHub)))
		{
			this.restartButton.SetActive(false);
		}
	}

	private void LateUpdate()
	{
		if (GameManager.Paused)
		{
			// framesPaused counts consecutive paused frames, so 0 here means this is the first
			// one.
			if (this.framesPaused == 0)
			{
				this.canvasGroup.blocksRaycasts = true;
				this.canvasGroup.interactable = true;
				InputSystem.SelectFirstUIObject();
			}
			this.framesPaused++;
			if (GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
			{
				for (int i = 0; i < this.resumeButtonText.Length; i++)
				{
					this.resumeButtonText[i].Label = LocalisationManager.Translate("WAITING FOR GIF...");
				}
				for (int j = 0; j < this.restartLevelButtonText.Length; j++)
				{
					this.restartLevelButtonText[j].Label = LocalisationManager.Translate("WAITING FOR GIF...");
				}
			}
			else
			{
				for (int k = 0; k < this.resumeButtonText.Length; k++)
				{
					this.resumeButtonText[k].Label = LocalisationManager.Translate("RESUME");
				}
				if (!DisplayReplayTextures.uploadingGIF)
				{
					for (int l = 0; l < this.restartLevelButtonText.Length; l++)
					{
						this.restartLevelButtonText[l].Label = LocalisationManager.Translate(GameManager.IsBeneath ? "ABANDON RUN" : "RESTART LEVEL");
					}
				}
				else
				{
					for (int m = 0; m < this.restartLevelButtonText.Length; m++)
					{
						this.restartLevelButtonText[m].Label = LocalisationManager.Translate("WAITING FOR GIF...");
					}
				}
				// The back action is only read when no GIF is being created. It is ignored on the
				// first paused frame (framesPaused is 1 after the increment) and while chat was in
				// use. It closes the control mapper first, then an open page, and otherwise
				// unpauses.
				if (this.framesPaused > 1 && !ChatUI.WasTyping && InputSystem.GetButtonDown(20))
				{
					if (ControlMapperHelper.IsControlMapperOpen())
					{
						ControlMapperHelper.HideControlMapper();
					}
					else if (this.settingsUIInstance)
					{
						this.settingsUIInstance.GetComponent<FinalMenuOptionsClose>().DoClose();
					}
					else
					{
						GameManager.UnPause(true);
					}
				}
			}
			// The GIF maker appears only when nothing covers the pause menu, and is hidden again
			// whenever a page opens.
			if (!ControlMapperHelper.IsControlMapperOpen() && this.settingsUIInstance == null && this.IsGifMakerHidden())
			{
				this.ShowGifMaker();
			}
			if (this.settingsUIInstance || ControlMapperHelper.IsControlMapperOpen())
			{
				this.canvasGroup.alpha = 0f;
				this.canvasGroup.blocksRaycasts = false;
				this.canvasGroup.interactable = false;
			}
			else
			{
				// A page or the control mapper closed on an earlier frame, so focus is placed back
				// on the pause menu once.
				if (this.settingsWasShowing || this.controlMapperWasShowing)
				{
					InputSystem.SelectFirstUIObject();
				}
				// While a GIF is being made, or everyone is dead, the menu is dimmed to 0.4 and
				// takes no input.
				if (GifEncode.CreatingGif || GameManager.AllDead)
				{
					this.canvasGroup.alpha = 0.4f;
					this.canvasGroup.blocksRaycasts = false;
					this.canvasGroup.interactable = false;
				}
				else
				{
					this.canvasGroup.alpha = 1f;
					this.canvasGroup.blocksRaycasts = true;
					this.canvasGroup.interactable = true;
				}
			}
			// SettingsShowing is shared by every SettingsUI page, not only the one this menu
			// opened.
			this.settingsWasShowing = SettingsUI.SettingsShowing;
			this.controlMapperWasShowing = ControlMapperHelper.IsControlMapperOpen();
		}
		else
		{
			// On the first unpaused frame input is switched off; framesPaused then resets so the
			// next pause counts as a first frame.
			if (this.framesPaused > 0)
			{
				this.canvasGroup.blocksRaycasts = false;
				this.canvasGroup.interactable = false;
			}
			this.framesPaused = 0;
			if (!this.IsGifMakerHidden())
			{
				this.HideGifMaker();
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenSettings(GameObject settingsUI)
	{
		// Selection is cleared first, so focus never stays on an object in the page being
		// replaced.
		InputSystem.SelectUIObject(null);
		if (this.settingsUIInstance)
		{
			UnityEngine.Object.Destroy(this.settingsUIInstance);
			this.settingsUIInstance = null;
		}
		if (!GifEncode.CreatingGif && !this.settingsUIInstance)
		{
			this.settingsUIInstance = UnityEngine.Object.Instantiate<GameObject>(settingsUI);
			Transform settingsTransform = this.settingsUIInstance.transform;
			settingsTransform.SetParent(this.settingsUIParent);
			settingsTransform.localPosition = default(Vector3);
			settingsTransform.localScale = new Vector3(1f, 1f, 1f);
			// A zero sizeDelta makes the page's rect span exactly its anchors inside
			// settingsUIParent.
			settingsTransform.GetComponent<RectTransform>().sizeDelta = default(Vector2);
			this.settingsUIInstance.GetComponent<CanvasGroup>().alpha = 1f;
			this.settingsUIInstance.GetComponent<CanvasGroup>().interactable = true;
			this.settingsUIInstance.GetComponent<CanvasGroup>().blocksRaycasts = true;
			this.settingsUIInstance.GetComponent<FinalMenuTransition>().TransitionOn();
			// The page's back-to-main-menu behaviour is removed. An added FinalMenuOptionsClose is
			// hooked to the back button instead, and LateUpdate's back action also calls it.
			FinalMenuBackToMainMenu backToMainMenu = this.settingsUIInstance.GetComponent<FinalMenuBackToMainMenu>();
			if (backToMainMenu)
			{
				UnityEngine.Object.Destroy(backToMainMenu);
			}
			FinalMenuOptionsClose finalMenuOptionsClose = this.settingsUIInstance.AddComponent<FinalMenuOptionsClose>();
			Transform backButton = this.settingsUIInstance.transform.Find("BackButtonArea/ButtonBack");
			if (backButton)
			{
				backButton.GetComponent<JALVIRIOButton>().onClick.AddListener(new UnityEngine.Events.UnityAction(finalMenuOptionsClose.DoClose));
			}
			this.HideGifMaker();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenGraphicsOptions()
	{
		this.OpenSettings(this.settingsUIGraphics);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenInputOptions()
	{
		this.OpenSettings(this.settingsUIInput);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenAudioOptions()
	{
		this.OpenSettings(this.settingsUIAudio);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenInputSettings()
	{
		// Only acts while paused. The open page is destroyed, and Unity's null check treats the
		// reference as empty afterwards.
		if (GameManager.Paused)
		{
			ControlMapperHelper.ShowControlMapper();
			if (this.settingsUIInstance)
			{
				UnityEngine.Object.Destroy(this.settingsUIInstance);
			}
			this.HideGifMaker();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ResumeGame()
	{
		if (!GifEncode.CreatingGif)
		{
			GameManager.UnPause(true);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void RestartLevel()
	{
		if (GameManager.Paused && !GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
		{
			GameManager.RestartLevel();
			base.gameObject.SetActive(false);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ReturnToFacility()
	{
		if (GameManager.Paused && !GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
		{
			// Ends the Beneath run with false and loads the BeneathHub scene.
			Beneath.RunEnded(false);
			GameManager.LoadLevel("BeneathHub", false, -1, 0UL);
			base.gameObject.SetActive(false);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void QuitToMenu()
	{
		if (GameManager.Paused)
		{
			// Leaving a level-editor test removes the WeakEnemies and UnlimitedPower modifiers
			// before returning to the editor.
			if (LevelEditor.TestingLevel && SceneManager.GetActiveScene().name == "LevelEditorPlay")
			{
				LevelModifiers.RemoveModifier(LevelModifiers.Modifier.WeakEnemies);
				LevelModifiers.RemoveModifier(LevelModifiers.Modifier.UnlimitedPower);
				GameManager.LoadLevelEditor();
			}
			else
			{
				// Inside a Beneath run: end it with true, mark Exiting, then save. In the hub:
				// only save.
				if (GameManager.IsBeneath)
				{
					Beneath.RunEnded(true);
					Beneath.Exiting = true;
					Beneath.SaveIfChanged(true);
				}
				else if (GameManager.IsBeneathHub)
				{
					Beneath.SaveIfChanged(true);
				}
				GameManager.LoadMenu(true, false);
			}
			// The pause menu is deactivated after whichever branch ran.
			base.gameObject.SetActive(false);
		}
	}

	private void ShowGifMaker()
	{
		this.gifMakerGroup.alpha = 1f;
		this.gifMakerGroup.blocksRaycasts = true;
	}

	private void HideGifMaker()
	{
		this.gifMakerGroup.alpha = 0f;
		this.gifMakerGroup.blocksRaycasts = false;
	}

	private bool IsGifMakerHidden()
	{
		// Any alpha below 1 counts as hidden.
		return this.gifMakerGroup.alpha < 1f;
	}

	public FinalMenuStandardButton[] resumeButtonText;
	public FinalMenuStandardButton[] restartLevelButtonText;
	public FinalMenuStandardButton[] returnToMenuText;
	public GameObject restartButton;
	public GameObject settingsUIGraphics;
	public GameObject settingsUIAudio;
	public GameObject settingsUIInput;
	public Transform settingsUIParent;
	private GameObject settingsUIInstance;
	private UnityEngine.CanvasGroup settingsUICanvasGroup;
	public CanvasGroup gifMakerGroup;
	private CanvasGroup canvasGroup;
	private int framesPaused;
	private bool settingsWasShowing;
	private bool controlMapperWasShowing;
	private const string buttonText_ResumeNormal = "RESUME";
	private const string buttonText_ResumeCreatingGIF = "WAITING FOR GIF...";
	private const string buttonText_RestartLevelNormal = "RESTART LEVEL";
	private const string buttonText_ReturnToFacilityNormal = "ABANDON RUN";
	private const string buttonText_RestartLevelCreatingGIF = "WAITING FOR GIF...";
	private const string ButtonText_ReturnToEditor = "RETURN TO EDITOR";
}
