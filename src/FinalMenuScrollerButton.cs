/*
 * Runs a menu option that cycles through a list of labels, shown in two Text fields under a
 * translated header. The user changes it by clicking, with the arrows, or with a horizontal input
 * axis. SetToIndex is where the index is clamped or wrapped, the texts set, sounds played and the
 * arrows enabled; ButtonClicked and ArrowButtonClicked go through it and then fire
 * indexChangedCallback. The raw labels are kept once in originalLabels, so each language change
 * translates from the keys and not from text already translated. LateUpdate merges the button
 * highlight with arrow hovers reported by child arrow components and fades the panel and arrows in
 * or out.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

public class FinalMenuScrollerButton : FinalMenuElement, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	/// <summary>
	/// Setting new labels resets index to 0 if it is out of range and stores the new entries as
	/// keys. It then translates in place, so the passed array itself ends up holding translated
	/// text.
	/// </summary>
	public string[] Labels
	{
		get
		{
			return this.labels;
		}
		set
		{
			this.labels = value;
			if (this.index >= this.labels.Length)
			{
				this.Index = 0;
			}
			this.originalLabels = new string[this.labels.Length];
			for (int i = 0; i < this.originalLabels.Length; i++)
			{
				this.originalLabels[i] = this.labels[i];
			}
			this.OnLocalize();
		}
	}

	private void Awake()
	{
		// Stores the header and labels set in the inspector as translation keys before anything
		// translates them; setupOriginals stops SetTranslations from storing them a second time.
		this.setupOriginals = true;
		this.originalLabel = this.label;
		this.originalLabels = new string[this.labels.Length];
		for (int i = 0; i < this.originalLabels.Length; i++)
		{
			this.originalLabels[i] = this.labels[i];
		}
	}

	private void OnEnable()
	{
		this.Setup();
		// Removing the handler before adding it keeps repeated enables from subscribing it twice.
		I2.Loc.LocalizationManager.OnLocalizeEvent -= this.OnLocalize;
		I2.Loc.LocalizationManager.OnLocalizeEvent += this.OnLocalize;
	}

	private void OnDisable()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= this.OnLocalize;
	}

	public void OnLocalize()
	{
		this.SetTranslations();
	}

	private void SetTranslations()
	{
		// Stores the keys here if a translation runs before Awake has done so.
		if (!this.setupOriginals)
		{
			this.setupOriginals = true;
			this.originalLabel = this.label;
			this.originalLabels = new string[this.labels.Length];
			for (int i = 0; i < this.originalLabels.Length; i++)
			{
				this.originalLabels[i] = this.labels[i];
			}
		}
		string translatedLabel = LocalisationManager.Translate(this.originalLabel);
		this.label = (this.forceUppercase ? translatedLabel.ToUpper() : translatedLabel);
		for (int j = 0; j < this.originalLabels.Length; j++)
		{
			string suffix = "";
			string labelKey = this.originalLabels[j];
			// A prefixed key is split, and only the prefix is translated, with the rest appended
			// as it is; for example "CHALLENGE 3" gives Substring(9) = " 3", so the result is the
			// translation of "CHALLENGE" plus " 3".
			if (labelKey.StartsWith("CHALLENGE"))
			{
				suffix = labelKey.Substring(9, labelKey.Length - 9);
				labelKey = "CHALLENGE";
			}
			else if (labelKey.StartsWith("SAVE STATE"))
			{
				suffix = labelKey.Substring(10, labelKey.Length - 10);
				labelKey = "SAVE STATE";
			}
			string translatedOption = LocalisationManager.Translate(labelKey) + suffix;
			if (this.forceUppercaseForOptions)
			{
				this.labels[j] = translatedOption.ToUpper();
			}
			else
			{
				this.labels[j] = translatedOption;
			}
		}
		if (this.textHeaderLabel)
		{
			this.textHeaderLabel.text = this.label;
		}
		if (this.text1 && this.labels.Length != 0)
		{
			this.text1.text = this.labels[this.index];
		}
		if (this.text2 && this.labels.Length != 0)
		{
			this.text2.text = this.labels[this.index];
		}
	}

	private void Start()
	{
		this.SetTranslations();
	}

	public void Setup()
	{
		this.jalvirioButton = base.GetComponent<JALVIRIOButton>();
		this.highlighted = false;
		this.alpha = 0f;
		if (!this.canvasGroup)
		{
			this.canvasGroup = base.GetComponentInChildren<CanvasGroup>();
		}
		// The highlight group starts hidden; LateUpdate fades it in once the row is highlighted.
		this.canvasGroup.alpha = 0f;
		if (this.textHeaderLabel)
		{
			this.textHeaderLabel.text = this.label;
		}
		// Entry 0 is shown first; the SetToIndex call at the end replaces it with the entry at
		// index.
		if (this.text1 && this.labels.Length != 0)
		{
			this.text1.text = this.labels[0];
		}
		if (this.text2 && this.labels.Length != 0)
		{
			this.text2.text = this.labels[0];
		}
		// Clearing first keeps re-enables from stacking ButtonClicked listeners; outside play mode
		// none is added.
		this.jalvirioButton.onClick.RemoveAllListeners();
		if (Application.isPlaying)
		{
			this.jalvirioButton.onClick.AddListener(new UnityAction(this.ButtonClicked));
		}
		// Called without sound, so enabling the menu never plays a click or fail sound, even when
		// it clamps an out-of-range index.
		this.SetToIndex(this.index, false);
	}

	private void LateUpdate()
	{
		this.highlighted = this.jalvirioButton.IsHighlighted();
		// A hover on an arrow that SetToIndex made non-interactable is cleared, so it can no
		// longer keep the row highlighted.
		if (this.arrowHovered[0] && !this.leftButtonOff.interactable)
		{
			this.arrowHovered[0] = false;
		}
		if (this.arrowHovered[1] && !this.rightButtonOff.interactable)
		{
			this.arrowHovered[1] = false;
		}
		if (this.arrowHovered[0] || this.arrowHovered[1])
		{
			this.highlighted = true;
		}
		if (this.playRolloverSound && !this.wasHighlighted && this.highlighted)
		{
			FinalMenu.RolloverSound(true);
		}
		this.wasHighlighted = this.highlighted;
		if (this.highlighted)
		{
			float axis = InputSystem.GetAxis(14);
			// Steps left when the axis is below -0.25 and either 0.5 s have passed since the last
			// change or the axis has just left the 0.25 dead zone from rest. A fresh push steps at
			// once, while holding -1 repeats at most twice per second.
			if ((Time.time - this.lastButtonChangeTime > 0.5f || (Mathf.Abs(axis) > 0.25f && Mathf.Abs(this.previousHorizontalInput) <= 0.25f)) && axis < -0.25f)
			{
				this.ArrowButtonClicked(0);
				this.lastButtonChangeTime = Time.time;
			}
			else if (Time.time - this.lastButtonChangeTime > 0.5f || (Mathf.Abs(axis) > 0.25f && Mathf.Abs(this.previousHorizontalInput) <= 0.25f))
			{
				if (axis > 0.25f)
				{
					this.ArrowButtonClicked(1);
					this.lastButtonChangeTime = Time.time;
				}
			}
			this.previousHorizontalInput = axis;
		}
		// alpha moves through 0..1 at fadeSpeed per unscaled second, so a full fade takes 1/8 s
		// even when time scale is zero. It is shown as 1-(1-a)^3; for example a=0.5 gives 0.875.
		float maxAlpha = 1f;
		if (this.highlighted && this.alpha < maxAlpha)
		{
			this.alpha = Mathf.Clamp(this.alpha + Time.unscaledDeltaTime * this.fadeSpeed, 0f, maxAlpha);
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - this.alpha, 3f);
		}
		else if (!this.highlighted && this.alpha > 0f)
		{
			this.alpha = Mathf.Clamp01(this.alpha - Time.unscaledDeltaTime * this.fadeSpeed);
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - this.alpha, 3f);
		}
		// With a controller, each arrow shows while highlighted if a further step exists in its
		// direction or wrapping is on. With a pointer, the left arrow shows only while hovered and
		// the right one shows otherwise.
		if (InputSystem.ControllerFocused)
		{
			if (this.highlighted && (this.index < this.labels.Length-1 || this.allowWrap) && this.alphaArrows[1] < maxAlpha)
			{
				this.alphaArrows[1] = Mathf.Clamp(this.alphaArrows[1] + Time.unscaledDeltaTime * this.fadeSpeed, 0f, maxAlpha);
				this.rightButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[1], 3f);
			}
			else if ((!this.highlighted || (this.index >= this.labels.Length-1 && !this.allowWrap)) && this.alphaArrows[1] > 0f)
			{
				this.alphaArrows[1] = Mathf.Clamp01(this.alphaArrows[1] - Time.unscaledDeltaTime * this.fadeSpeed);
				this.rightButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[1], 3f);
			}
			if (this.highlighted && (this.index > 0 || this.allowWrap) && this.alphaArrows[0] < maxAlpha)
			{
				this.alphaArrows[0] = Mathf.Clamp(this.alphaArrows[0] + Time.unscaledDeltaTime * this.fadeSpeed, 0f, maxAlpha);
				this.leftButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[0], 3f);
				return;
			}
			if ((!this.highlighted || (this.index <= 0 && !this.allowWrap)) && this.alphaArrows[0] > 0f)
			{
				this.alphaArrows[0] = Mathf.Clamp01(this.alphaArrows[0] - Time.unscaledDeltaTime * this.fadeSpeed);
				this.leftButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[0], 3f);
				return;
			}
		}
		else
		{
			if (this.highlighted && !this.arrowHovered[0] && this.alphaArrows[1] < maxAlpha)
			{
				this.alphaArrows[1] = Mathf.Clamp(this.alphaArrows[1] + Time.unscaledDeltaTime * this.fadeSpeed, 0f, maxAlpha);
				this.rightButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[1], 3f);
			}
			else if ((!this.highlighted || this.arrowHovered[0]) && this.alphaArrows[1] > 0f)
			{
				this.alphaArrows[1] = Mathf.Clamp01(this.alphaArrows[1] - Time.unscaledDeltaTime * this.fadeSpeed);
				this.rightButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[1], 3f);
			}
			if (this.highlighted && this.arrowHovered[0] && this.alphaArrows[0] < maxAlpha)
			{
				this.alphaArrows[0] = Mathf.Clamp(this.alphaArrows[0] + Time.unscaledDeltaTime * this.fadeSpeed, 0f, maxAlpha);
				this.leftButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[0], 3f);
				return;
			}
			if ((!this.highlighted || !this.arrowHovered[0]) && this.alphaArrows[0] > 0f)
			{
				this.alphaArrows[0] = Mathf.Clamp01(this.alphaArrows[0] - Time.unscaledDeltaTime * this.fadeSpeed);
				this.leftButtonOn.alpha = 1f - Mathf.Pow(1f - this.alphaArrows[0], 3f);
			}
		}
	}

	[SkipRename]
	public void ButtonClicked()
	{
		// clickCallback runs before the index moves and so sees the old index;
		// indexChangedCallback runs after and sees the new one.
		if (this.clickCallback != null)
		{
			this.clickCallback();
		}
		this.SetToIndex(this.index + 1, true);
		// This fires even when SetToIndex clamped the value and the index stayed the same.
		if (this.indexChangedCallback != null)
		{
			this.indexChangedCallback();
		}
	}

	[SkipRename]
	public void ArrowButtonClicked(int arrowIndex)
	{
		// Index 1 goes through ButtonClicked, so clickCallback also fires; index 0 steps back
		// without it; any other value does nothing.
		if (arrowIndex == 1)
		{
			this.ButtonClicked();
			return;
		}
		if (arrowIndex == 0)
		{
			this.SetToIndex(this.index - 1, true);
			if (this.indexChangedCallback != null)
			{
				this.indexChangedCallback();
			}
		}
	}

	[SkipRename]
	public bool SetToIndex(int newIndex, bool allowSound = true)
	{
		bool withinRange = true;
		if (this.labels.Length != 0)
		{
			if (newIndex < 0 || newIndex >= this.labels.Length)
			{
				if (this.allowWrap)
				{
					if (newIndex < 0)
					{
						newIndex = this.labels.Length - 1;
					}
					else
					{
						newIndex = 0;
					}
				}
				else
				{
					if (newIndex < 0)
					{
						newIndex = 0;
					}
					else
					{
						newIndex = this.labels.Length - 1;
					}
					if (allowSound && this.playBackSoundOnFail)
					{
						FinalMenu.BackSound();
					}
					withinRange = false;
				}
			}
			this.text1.text = this.labels[newIndex];
			this.text2.text = this.labels[newIndex];
			// The click sound plays only on a move that stayed in range; a clamped move gets the
			// back sound instead.
			if (allowSound && withinRange && this.playClickSound)
			{
				FinalMenu.SelectSound();
			}
			// At an end without wrap, that arrow is hidden and stops taking clicks and raycasts;
			// LateUpdate reads interactable to drop stale hovers.
			this.leftButtonOff.alpha = ((newIndex == 0 && !this.allowWrap) ? 0f : 1f);
			this.leftButtonOff.interactable = (newIndex > 0 || this.allowWrap);
			this.leftButtonOff.blocksRaycasts = (newIndex > 0 || this.allowWrap);
			this.rightButtonOff.alpha = ((newIndex == this.labels.Length - 1 && !this.allowWrap) ? 0f : 1f);
			this.rightButtonOff.interactable = (newIndex < this.labels.Length - 1 || this.allowWrap);
			this.rightButtonOff.blocksRaycasts = (newIndex < this.labels.Length - 1 || this.allowWrap);
			this.index = newIndex;
		}
		return withinRange;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Overwritten on the next LateUpdate by the JALVIRIOButton state and arrow hovers.
		this.highlighted = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.highlighted = false;
	}

	public CanvasGroup canvasGroup;

	public string label;

	private string originalLabel;

	public string[] labels;

	/// <summary>
	/// Translation keys for labels, stored once; labels itself holds the translated display text.
	/// </summary>
	private string[] originalLabels;

	/// <summary>
	/// Writing this field directly skips SetToIndex, so texts and arrows are not refreshed; use
	/// Index for that.
	/// </summary>
	public int index;

	private bool setupOriginals;

	public Text textHeaderLabel;

	public Text text1;

	public Text text2;

	/// <summary>
	/// The *Off groups are the clickable arrows toggled by SetToIndex; the *On groups are overlays
	/// that LateUpdate fades.
	/// </summary>
	public CanvasGroup rightButtonOff;

	public CanvasGroup rightButtonOn;

	public CanvasGroup leftButtonOff;

	public CanvasGroup leftButtonOn;

	public bool allowWrap;

	public FinalMenuScrollerButton.ButtonClickedCallback clickCallback;

	public FinalMenuScrollerButton.IndexChangedCallback indexChangedCallback;

	public bool forceUppercase = true;

	public bool forceUppercaseForOptions = true;

	public bool playRolloverSound = true;

	public bool playClickSound = true;

	public bool playBackSoundOnFail = true;

	private bool highlighted;

	[NonSerialized]
	public bool[] arrowHovered = new bool[2];

	private bool wasHighlighted;

	private float fadeSpeed = 8f;

	private float alpha;

	private float[] alphaArrows = new float[2];

	private JALVIRIOButton jalvirioButton;

	private float previousHorizontalInput;

	/// <summary>
	/// Starts well in the past, so the first axis push is not held back by the 0.5 s repeat delay.
	/// </summary>
	private float lastButtonChangeTime = -10f;

	private const float MinTimeBetweenButtonSelectChanges = 0.5f;

	/// <summary>
	/// Assigning runs SetToIndex without sound, so out-of-range values are clamped or wrapped and
	/// the arrows refresh.
	/// </summary>
	public int Index
	{
		get
		{
			return this.index;
		}
		set
		{
			this.index = value;
			this.SetToIndex(this.index, false);
		}
	}

	public delegate void ButtonClickedCallback();

	public delegate void IndexChangedCallback();
}
