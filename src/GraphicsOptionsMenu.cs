/*
 * Builds and drives the graphics settings list. On the first enable it lays out one row per
 * graphicsOptions entry: the fixed resolution row is index 0, the fixed fullscreen row is index 1,
 * and clones of templateButton fill the rest, stacked yOffset apart. Rows report back through
 * OptionChanged and OptionUnchanged, which keep a count of pending edits that shows or hides the
 * apply and cancel buttons. ChangeMade re-matches the preset. ApplyChanges and CancelChanges
 * forward to every row and zero the count. FindPresetForCurrentSettings and ApplyPreset keep the
 * preset scroller and the rows in step, adding a CUSTOM label when no preset matches.
 */
using System;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class GraphicsOptionsMenu : SettingsUI
{
	protected override void OnEnable()
	{
		base.OnEnable();
		this.templateButton.SetActive(false);
		// Row creation happens once per component; hasSetup stops a re-enable from cloning the
		// rows again.
		if (!this.hasSetup)
		{
			int numOptions = this.graphicsOptions.Length;
			this.graphicsMenuButtons = new FinalMenuScrollerGraphicsOption[numOptions];
			RectTransform rectTransform = this.templateButton.transform as RectTransform;
			// Starts at 1 because the resolution row at index 0 is wired after the loop. Index 1
			// reuses fullscreenScroller, and indices 2 and up clone templateButton.
			for (int i = 1; i < numOptions; i++)
			{
				GraphicsOptionsMenu.GraphicsMenuOption graphicsMenuOption = this.graphicsOptions[i];
				GameObject optionObject;
				if (i > 1)
				{
					optionObject = UnityEngine.Object.Instantiate<GameObject>(this.templateButton);
				}
				else
				{
					optionObject = this.fullscreenScroller;
				}
				optionObject.SetActive(true);
				RectTransform optionRect = optionObject.transform as RectTransform;
				optionRect.SetParent(rectTransform.parent);
				Vector2 anchoredPosition = rectTransform.anchoredPosition;
				// Each row sits relative to templateButton. With the default yOffset of -50, row 3
				// is placed 150 units below it.
				anchoredPosition.y += this.yOffset * i;
				optionRect.anchoredPosition = anchoredPosition;
				optionRect.localRotation = rectTransform.localRotation;
				optionRect.localScale = rectTransform.localScale;
				FinalMenuScrollerGraphicsOption optionButton = optionObject.GetComponent<FinalMenuScrollerGraphicsOption>();
				if (i == 1)
				{
					// The cast requires fullscreenScroller's FinalMenuScrollerGraphicsOption to be
					// a GraphicsMenuButtonFullscreen; otherwise it throws InvalidCastException.
					GraphicsMenuButtonFullscreen fullscreenButton = (GraphicsMenuButtonFullscreen)optionButton;
					fullscreenButton.graphicsOptionsMenu = this;
					this.graphicsMenuButtons[i] = fullscreenButton;
					// The fullscreen row gets no graphicsMenuOption, and its Init is held back
					// until the resolution row is linked to it.
					fullscreenButton.Label = graphicsMenuOption.name.ToUpper();
				}
				else
				{
					this.graphicsMenuButtons[i] = optionButton;
					optionButton.graphicsOptionsMenu = this;
					optionButton.graphicsMenuOption = graphicsMenuOption;
					optionButton.Label = graphicsMenuOption.name.ToUpper();
					optionButton.Init();
				}
			}
			Vector2 sizeDelta = this.scrollContent.GetComponent<RectTransform>().sizeDelta;
			// Content height covers every row plus 20. For example, 5 options at yOffset -50 give
			// 5*50+20 = 270.
			sizeDelta.y = numOptions * Mathf.Abs(this.yOffset) + 20f;
			this.scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			GraphicsMenuButtonResolution resolutionButton = this.resolutionScroller.GetComponent<GraphicsMenuButtonResolution>();
			// The resolution and fullscreen rows hold references to each other. Each row's Init
			// runs only after the reference it needs has been assigned.
			resolutionButton.fullscreenButton = (GraphicsMenuButtonFullscreen)this.graphicsMenuButtons[1];
			this.graphicsMenuButtons[0] = resolutionButton;
			resolutionButton.graphicsOptionsMenu = this;
			resolutionButton.doTranslation = false;
			resolutionButton.Label = this.graphicsOptions[0].name.ToUpper();
			resolutionButton.Init();
			((GraphicsMenuButtonFullscreen)this.graphicsMenuButtons[1]).resolutionButton = resolutionButton;
			this.graphicsMenuButtons[1].Init();
			this.hasSetup = true;
		}
		// Runs on every enable, so the preset label and the apply and cancel buttons reflect rows
		// that changed while the menu was hidden.
		this.FindPresetForCurrentSettings();
		this.applyButton.SetActive(this.numOptionsChanged > 0);
		this.cancelButton.SetActive(this.numOptionsChanged > 0);
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
		GameObject selectedObject = InputSystem.SelectedUIObject();
		// Keeps focus valid. If the selected object has just been hidden, focus moves to
		// templateButton while apply is hidden, and to apply otherwise. If nothing is selected,
		// the last valid selection is restored.
		if (selectedObject == null || !selectedObject.activeSelf)
		{
			if (selectedObject && !selectedObject.activeSelf)
			{
				if (!this.applyButton.activeSelf)
				{
					InputSystem.SelectUIObject(this.templateButton);
					this.previouslySelectedObject = this.templateButton;
				}
				else
				{
					InputSystem.SelectUIObject(this.applyButton);
					this.previouslySelectedObject = this.applyButton;
				}
			}
			else
			{
				InputSystem.SelectUIObject(this.previouslySelectedObject);
			}
		}
		else
		{
			this.previouslySelectedObject = selectedObject;
		}
		// Actions 28 and 17 are keyboard and gamepad shortcuts for apply and cancel, ignored while
		// a popup blocks input.
		if (!InputSystem.IsPopupPreventingInput())
		{
			if (InputSystem.GetButtonDown(28))
			{
				this.ApplyChanges();
			}
			else if (InputSystem.GetButtonDown(17))
			{
				this.CancelChanges();
			}
		}
		// The player scrolled the preset list, so the newly chosen preset is pushed to the rows.
		if (this.presetScroller.Index != this.selectedPreset)
		{
			this.selectedPreset = this.presetScroller.Index;
			this.ApplyPreset();
		}
	}

	public void ChangeMade()
	{
		this.FindPresetForCurrentSettings();
	}

	public void OptionChanged()
	{
		// The counter relies on rows pairing each OptionChanged with an OptionUnchanged. The first
		// pending edit shows the buttons, and the last revert hides them again.
		if (this.numOptionsChanged == 0)
		{
			this.applyButton.SetActive(true);
			this.cancelButton.SetActive(true);
		}
		this.numOptionsChanged++;
	}

	public void OptionUnchanged()
	{
		this.numOptionsChanged--;
		if (this.numOptionsChanged == 0)
		{
			this.applyButton.SetActive(false);
			this.cancelButton.SetActive(false);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ApplyChanges()
	{
		this.numOptionsChanged = 0;
		this.applyButton.SetActive(false);
		this.cancelButton.SetActive(false);
		int numOptions = this.graphicsOptions.Length;
		for (int i = 0; i < numOptions; i++)
		{
			// Unity's bool check skips slots that are unassigned or destroyed.
			if (this.graphicsMenuButtons[i])
			{
				this.graphicsMenuButtons[i].ChangesApplied();
			}
		}
		this.FindPresetForCurrentSettings();
	}

	[Beebyte.Obfuscator.SkipRename]
	public void CancelChanges()
	{
		this.numOptionsChanged = 0;
		this.applyButton.SetActive(false);
		this.cancelButton.SetActive(false);
		int numOptions = this.graphicsOptions.Length;
		for (int i = 0; i < numOptions; i++)
		{
			if (this.graphicsMenuButtons[i])
			{
				this.graphicsMenuButtons[i].ChangesCancelled();
			}
		}
		this.FindPresetForCurrentSettings();
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ResetBrightness()
	{
		// Puts every assigned brightness slider, including the handheld one, back to 1.
		if (this.brightnessSlider != null)
		{
			for (int i = 0; i < this.brightnessSlider.Length; i++)
			{
				if (this.brightnessSlider[i])
				{
					this.brightnessSlider[i].SetValue(1f);
				}
			}
		}
		if (this.brightnessHandheldSlider)
		{
			this.brightnessHandheldSlider.SetValue(1f);
		}
	}

	public void FindPresetForCurrentSettings()
	{
		// The first preset whose non-negative entries all equal each row's graphicsOptionsIndex
		// wins; a negative entry matches anything. For example, preset {2,-1,1} matches rows at 2,
		// any value, and 1. A preset with the wrong entry count is logged and skipped.
		int previousPreset = this.selectedPreset;
		this.selectedPreset = -1;
		int numOptions = this.graphicsOptions.Length;
		int numPresets = this.presets.Length;
		for (int i = 0; i < numPresets; i++)
		{
			if (numOptions != this.presets[i].optionQualities.Length)
			{
				Debug.LogError("Preset has incorrect number of options. " + this.presets[i].name);
			}
			else
			{
				int j;
				for (j = 0; j < numOptions; j++)
				{
					if (this.presets[i].optionQualities[j] >= 0 && this.presets[i].optionQualities[j] != this.graphicsMenuButtons[j].graphicsOptionsIndex)
					{
						break;
					}
				}
				if (j >= numOptions)
				{
					this.selectedPreset = i;
					break;
				}
			}
		}
		// With no match, selectedPreset becomes presets.Length, the index of the appended CUSTOM
		// label. The early return means rows are never pushed for custom.
		if (this.selectedPreset < 0)
		{
			this.selectedPreset = numPresets;
			string[] labelsWithCustom = new string[this.presets.Length + 1];
			for (int k = 0; k < this.presets.Length; k++)
			{
				labelsWithCustom[k] = this.presets[k].name;
			}
			labelsWithCustom[this.presets.Length] = "CUSTOM";
			this.presetScroller.Labels = labelsWithCustom;
			this.presetScroller.Index = this.selectedPreset;
			return;
		}
		string[] labels = new string[this.presets.Length];
		for (int l = 0; l < this.presets.Length; l++)
		{
			labels[l] = this.presets[l].name;
		}
		this.presetScroller.Labels = labels;
		// ApplyPreset runs only when the matched preset differs from the one held before the
		// search.
		if (previousPreset != this.selectedPreset)
		{
			this.ApplyPreset();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ApplyPreset()
	{
		int numPresets = this.presets.Length;
		int numOptions = this.graphicsOptions.Length;
		this.presetScroller.Index = this.selectedPreset;
		// The CUSTOM index equals numPresets, so only the scroller moves and no row is changed.
		if (this.selectedPreset < numPresets)
		{
			for (int i = 0; i < numOptions; i++)
			{
				if (this.presets[this.selectedPreset].optionQualities[i] >= 0)
				{
					this.graphicsMenuButtons[i].SetOption(this.presets[this.selectedPreset].optionQualities[i]);
				}
			}
		}
	}

	private static string GetPrefix()
	{
		return LocalisationManager.Translate("PRESET") + ": ";
	}

	private const string PRESETPREFIX = "PRESET";
	private const string PRESETPREFIXCOLON = ": ";
	private const string CUSTOM = "CUSTOM";
	public GraphicsOptionsMenu.GraphicsMenuPreset[] presets;
	public GraphicsOptionsMenu.GraphicsMenuOption[] graphicsOptions;
	private FinalMenuScrollerGraphicsOption[] graphicsMenuButtons;
	public float yOffset = -50f;
	public GameObject resolutionScroller;
	public GameObject fullscreenScroller;
	public GameObject templateButton;
	public RectTransform scrollContent;
	public GameObject applyButton;
	public GameObject cancelButton;
	public SettingSlider[] brightnessSlider;
	public SettingSlider brightnessHandheldSlider;
	public FinalMenuScrollerButton presetScroller;
	private int numOptionsChanged;
	/// <summary>
	/// -1 before any search; presets.Length means custom.
	/// </summary>
	private int selectedPreset = -1;
	private GameObject previouslySelectedObject;
	private float previousHorizontalInput;
	public bool hasSetup;

	[Serializable]
	public class GraphicsMenuPreset
	{
		public string name;
		/// <summary>
		/// One entry per graphicsOptions element, in the same order; a negative entry leaves that
		/// row unchecked and unchanged.
		/// </summary>
		public int[] optionQualities;
	}

	[Serializable]
	public class GraphicsMenuOption
	{
		public string name;
		public int[] qualityLevels;
		public string[] qualityLevelName;
		public short graphicsOption = -1;
	}
}
