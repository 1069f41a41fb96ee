/*
 * Shows one graphics setting as a horizontal selector over a list of quality-level labels, which
 * the user steps through with the arrow buttons, a click, or the horizontal UI axis. Init or
 * SetToGraphicsOptionValue reads the current quality from GraphicsManager, builds the label list
 * and selects the matching entry. Every move goes through SetToIndex, which updates the texts and
 * arrows and then calls SetGraphicsOption to tell the owning GraphicsOptionsMenu whether the
 * pending entry now differs from the applied one. ChangesApplied writes the pending entry to
 * GraphicsManager and ChangesCancelled reverts it. Untranslated texts are kept in originalLabel
 * and originalLabels and translated again on each localisation event, while LateUpdate drives the
 * highlight and arrow fades every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
public class FinalMenuScrollerGraphicsOption : FinalMenuElement, IPointerEnterHandler, IPointerExitHandler
{
    //new delegate and global for use with JALVIRIOButton
    public delegate void ButtonClickedCallback();

    public CanvasGroup canvasGroup;

    public string label;
    private string originalLabel;

    public string[] labels;
    private string[] originalLabels;

    /// <summary>
    /// Because index is assigned before SetToIndex runs, an in-range value looks unchanged there,
    /// so SetGraphicsOption is not called; only a value that gets clamped or wrapped triggers it.
    /// </summary>
    public int Index
    {
        get
        {
            return index;
        }
        set
        {
            index = value;
            SetToIndex(index, false);
        }
    }

    /// <summary>
    /// Replacing the list also snapshots it as the untranslated source and translates it again, so
    /// a later localisation event rebuilds these entries instead of the old ones.
    /// </summary>
    public string[] Labels
    {
        get
        {
            return labels;
        }
        set
        {
            labels = value;

            // Resets to the first entry when the old index falls outside the new array; the
            // visible text is refreshed by OnLocalize below.
            if (index >= labels.Length)
            {
                index = 0;
            }

            // Only on the first snapshot does the current header text become its untranslated
            // source; afterwards Label or Awake own that value.
            if(!setupOriginals)
            {
                originalLabel = label;
            }

            // The per-element copy keeps the source strings intact when SetTranslations later
            // writes translated text into labels.
            originalLabels = new string[labels.Length];
            for (int i = 0; i < originalLabels.Length; i++)
            {
                originalLabels[i] = labels[i];
            }

            setupOriginals = true;

            OnLocalize();
        }
    }
    /// <summary>
    /// The setter stores the untranslated source, then translates it and shows it in the header;
    /// unlike SetTranslations it does not apply forceUppercase.
    /// </summary>
    public string Label
    {
        get
        {
            return label;
        }
        set
        {
            originalLabel = value;

            // The option list is snapshotted here too if no originals exist yet, so a later
            // SetTranslations does not capture already-translated text as its source.
            if (!setupOriginals)
            {
                originalLabels = new string[labels.Length];
                for (int i = 0; i < originalLabels.Length; i++)
                {
                    originalLabels[i] = labels[i];
                }
            }

            setupOriginals = true;

            label = LocalisationManager.Translate(value);

            if (textHeaderLabel)
            {
                textHeaderLabel.text = label;
            }
                
        }
    }

    public bool forceUppercase = true;
    public bool forceUppercaseForOptions = true;

    public bool playRolloverSound = true;
    public bool playClickSound = true;
    public bool playBackSoundOnFail = true;

    /// <summary>
    /// Entry 0 is the left arrow and entry 1 the right, matching the arrowIndex used by
    /// ArrowButtonClicked.
    /// </summary>
    [System.NonSerialized]
    public bool[] arrowHovered = new bool[2];
    float fadeSpeed = 8f;
    /// <summary>
    /// Fade progress of the left [0] and right [1] arrow highlights in the range 0 to 1, before the
    /// cubic easing is applied.
    /// </summary>
    float[] alphaArrows = new float[2];

    /// <summary>
    /// Starting at -10 makes Time.time - lastButtonChangeTime at least 10, which is above the 0.5 s
    /// limit, so the first axis push is never held back.
    /// </summary>
    float lastButtonChangeTime = -10f;

    public int index;

    /// <summary>
    /// True once originalLabel and originalLabels hold untranslated sources; each path that would
    /// otherwise capture them checks this first.
    /// </summary>
    private bool setupOriginals = false;

    public Text textHeaderLabel;
    public Text text1;
    public Text text2;

    public CanvasGroup rightButtonOff;
    public CanvasGroup rightButtonOn;

    public CanvasGroup leftButtonOff;
    public CanvasGroup leftButtonOn;

    public bool allowWrap = false;

    public ButtonClickedCallback clickCallback;

    public GameObject changedHighlight;

    /// <summary>
    /// Running Setup on inspector edits previews the texts and arrows in the editor; Setup adds the
    /// click listener only in play mode.
    /// </summary>
    private void OnValidate()
    {
        Setup();
    }

    /// <summary>
    /// The sources are captured here, before Start or a localisation event can overwrite label and
    /// labels with translations.
    /// </summary>
    private void Awake()
    {
        setupOriginals = true;
        originalLabel = label;

        originalLabels = new string[labels.Length];
        for (int i = 0; i < originalLabels.Length; i++)
        {
            originalLabels[i] = labels[i];
        }
    }

    /// <summary>
    /// Removing before adding keeps at most one subscription to the localisation event.
    /// </summary>
    private void OnEnable()
    {
        changedHighlight.SetActive(false);

        Setup();

        //add localisation callback
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
        LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    private void OnDisable()
    {
        //remove localisation callback
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    public bool doTranslation = true;

    public void OnLocalize()
    {
        SetTranslations();
    }
    /// <summary>
    /// The header and every option are rebuilt from the stored sources, so translating again never
    /// works on text that is already translated.
    /// </summary>
    private void SetTranslations()
    {
        if(!setupOriginals)
        {
            setupOriginals = true;
            originalLabel = label;

            originalLabels = new string[labels.Length];
            for (int i = 0; i < originalLabels.Length; i++)
            {
                originalLabels[i] = labels[i];
            }
        }

        string origCopyTranslate = LocalisationManager.Translate(originalLabel);
            
        if(forceUppercase)
        {
            label = origCopyTranslate.ToUpper();
        }
        else
        {
            label = origCopyTranslate;
        }
        
        for (int i = 0; i < originalLabels.Length; i++)
        {
            string post = "";

            // An option starting with "CHALLENGE" or "SAVE STATE" has only that prefix translated
            // and the rest appended as it is; for example "CHALLENGE 3" translates "CHALLENGE" and
            // appends " 3".
            string label = originalLabels[i];
            if (label.StartsWith("CHALLENGE"))
            {
                post = label.Substring(9, label.Length - 9);
                label = "CHALLENGE";
            }
            else if (label.StartsWith("SAVE STATE"))
            {
                post = label.Substring(10, label.Length - 10);
                label = "SAVE STATE";
            }

            string newLabel = LocalisationManager.Translate(label) + post;
            if (forceUppercaseForOptions)
            {
                labels[i] = newLabel.ToUpper();
            }
            else
            {
                labels[i] = newLabel;
            }
        }

        // The loop's local label is out of scope here, so this is the translated header field.
        if (textHeaderLabel)
        {
            textHeaderLabel.text = label;
        }

        // The current index is used as it stands and must already lie inside labels.
        if (text1 && labels.Length > 0)
        {
            text1.text = labels[index];
        }

        if (text2 && labels.Length > 0)
        {
            text2.text = labels[index];
        }
    }

    void Start()
    {
        SetTranslations();
    }

    JALVIRIOButton jalvirioButton;
    /// <summary>
    /// Resets the fade, fills the texts with the first option, and rebinds the click handler so
    /// repeated calls from OnEnable and OnValidate don't add ButtonClicked twice. The final
    /// SetToIndex then shows the current entry and sets the arrow states.
    /// </summary>
    public void Setup()
    {
        jalvirioButton = GetComponent<JALVIRIOButton>();

        highlighted = false;
        alpha = 0f;
        if (!canvasGroup)
        {
            canvasGroup = GetComponentInChildren<CanvasGroup>();
        }

        canvasGroup.alpha = 0f;

        if (textHeaderLabel)
        {
            textHeaderLabel.text = label;
        }

        if (text1 && labels.Length > 0)
        {
            text1.text = labels[0];
        }

        if (text2 && labels.Length > 0)
        {
            text2.text = labels[0];
        }

        jalvirioButton.onClick.RemoveAllListeners();
        if (Application.isPlaying)
        {
            jalvirioButton.onClick.AddListener(ButtonClicked);
        }

        SetToIndex(index, false);
    }

    bool highlighted = false;
    bool wasHighlighted = false;
    float alpha = 0f;

    float previousHorizontalInput = 0f;
    /// <summary>
    /// The interval in seconds at which a held horizontal axis steps the selection again.
    /// </summary>
    const float MinTimeBetweenButtonSelectChanges = 0.5f;

    private void LateUpdate()
    {
        highlighted = jalvirioButton.IsHighlighted();

        // A hovered arrow that is no longer interactable, because the list end was reached without
        // wrapping, stops counting as a hover.
        if (arrowHovered[0])
        {
            if (!leftButtonOff.interactable)
            {
                arrowHovered[0] = false;
            }
        }
        if (arrowHovered[1])
        {
            if (!rightButtonOff.interactable)
            {
                arrowHovered[1] = false;
            }
        }
        if (arrowHovered[0] || arrowHovered[1])
        {
            highlighted = true;
        }

        if (playRolloverSound && !wasHighlighted && highlighted)
        {
            FinalMenu.RolloverSound();
        }

        wasHighlighted = highlighted;

        if (highlighted)
        {
            float horzAxis = InputSystem.GetAxis(InputSystem.ActionUIHorizontal);

            // For example, holding the stick right steps once and then again every 0.5 s, while
            // releasing it into the 0.25 dead zone and pushing again steps at once.
            if ((Time.time - lastButtonChangeTime) > MinTimeBetweenButtonSelectChanges ||
                (Mathf.Abs(horzAxis) > 0.25f && Mathf.Abs(previousHorizontalInput) <= 0.25f)) //if we haven't moved for a while or we just pushed the axis return
            {
                if (horzAxis < -0.25f)
                {
                    ArrowButtonClicked(0);
                    lastButtonChangeTime = Time.time;
                }
                else if (horzAxis > 0.25f)
                {
                    ArrowButtonClicked(1);
                    lastButtonChangeTime = Time.time;
                }
            }

            // This value is updated only while the element is highlighted, so the dead-zone check
            // compares against the last highlighted frame.
            previousHorizontalInput = horzAxis;
        }

        float targetAlpha = 1f;

        if (highlighted && alpha < targetAlpha)
        {
            alpha = Mathf.Clamp(alpha + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
            // This is a cubic ease-out: progress 0.5 gives a canvas alpha of 1 - 0.5³ = 0.875. At
            // fadeSpeed 8 a full fade takes 1/8 s of unscaled time, so it also runs while the game
            // is paused.
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
        }
        else if (!highlighted && alpha > 0f)
        {
            alpha = Mathf.Clamp01(alpha - (Time.unscaledDeltaTime * fadeSpeed));
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
        }

        // With a controller, each arrow highlight shows while this element is highlighted and
        // another entry exists in that direction, or wrapping is on. With a pointer, the right one
        // shows unless the left arrow is hovered, and the left one only while it is hovered.
        if (InputSystem.ControllerFocused)
        {
            if (highlighted && (index < labels.Length - 1 || allowWrap))
            {
                if (alphaArrows[1] < targetAlpha)
                {
                    alphaArrows[1] = Mathf.Clamp(alphaArrows[1] + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
                    rightButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[1], 3f);
                }
            }
            else if (!highlighted || (index >= labels.Length - 1 && !allowWrap))
            {
                if (alphaArrows[1] > 0f)
                {
                    alphaArrows[1] = Mathf.Clamp01(alphaArrows[1] - (Time.unscaledDeltaTime * fadeSpeed));
                    rightButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[1], 3f);
                }
            }

            if (highlighted && (index > 0 || allowWrap))
            {
                if (alphaArrows[0] < targetAlpha)
                {
                    alphaArrows[0] = Mathf.Clamp(alphaArrows[0] + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
                    leftButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[0], 3f);
                }
            }
            else if (!highlighted || (index <= 0 && !allowWrap))
            {
                if (alphaArrows[0] > 0f)
                {
                    alphaArrows[0] = Mathf.Clamp01(alphaArrows[0] - (Time.unscaledDeltaTime * fadeSpeed));
                    leftButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[0], 3f);
                }
            }
        }
        else
        {
            if (highlighted && !arrowHovered[0])
            {
                if (alphaArrows[1] < targetAlpha)
                {
                    alphaArrows[1] = Mathf.Clamp(alphaArrows[1] + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
                    rightButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[1], 3f);
                }
            }
            else if (!highlighted || arrowHovered[0])
            {
                if (alphaArrows[1] > 0f)
                {
                    alphaArrows[1] = Mathf.Clamp01(alphaArrows[1] - (Time.unscaledDeltaTime * fadeSpeed));
                    rightButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[1], 3f);
                }
            }

            if (highlighted && arrowHovered[0])
            {
                if (alphaArrows[0] < targetAlpha)
                {
                    alphaArrows[0] = Mathf.Clamp(alphaArrows[0] + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
                    leftButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[0], 3f);
                }
            }
            else if (!highlighted || !arrowHovered[0])
            {
                if (alphaArrows[0] > 0f)
                {
                    alphaArrows[0] = Mathf.Clamp01(alphaArrows[0] - (Time.unscaledDeltaTime * fadeSpeed));
                    leftButtonOn.alpha = 1f - Mathf.Pow(1f - alphaArrows[0], 3f);
                }
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonClicked()
    {
        if (clickCallback != null)
        {
            clickCallback();
        }

        SetToIndex(index + 1);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ArrowButtonClicked(int arrowIndex)
    {
        if(arrowIndex == 1)
        {
            ButtonClicked();
        }
        else if(arrowIndex == 0)
        {
            SetToIndex(index - 1);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public bool SetToIndex(int newIndex, bool allowSound = true)
    {
        bool success = true;

        if (newIndex < 0 || newIndex >= labels.Length)
        {
            if (allowWrap)
            {
                if (newIndex < 0)
                {
                    newIndex = labels.Length - 1;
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
                    newIndex = labels.Length - 1;
                }

                if (allowSound && playBackSoundOnFail)
                {
                    FinalMenu.BackSound();
                }
                success = false;
            }
        }
        
        text1.text = labels[newIndex];
        text2.text = labels[newIndex];

        if (allowSound && success && playClickSound)
        {
            FinalMenu.SelectSound();
        }

        //update arrows
        leftButtonOff.alpha = newIndex == 0 && !allowWrap ? 0f : 1f;
        // At a list end without wrapping, the inactive arrow hides and stops taking clicks and
        // raycasts, which also clears its hover in LateUpdate.
        leftButtonOff.interactable = newIndex > 0 || allowWrap;
        leftButtonOff.blocksRaycasts = newIndex > 0 || allowWrap;

        rightButtonOff.alpha = newIndex == labels.Length -1 && !allowWrap ? 0f : 1f;
        rightButtonOff.interactable = newIndex < labels.Length - 1 || allowWrap;
        rightButtonOff.blocksRaycasts = newIndex < labels.Length - 1 || allowWrap;
        // The change is measured before index is overwritten, so SetGraphicsOption runs only on a
        // real move.
        bool changed = index != newIndex;
        index = newIndex;
        // graphicsOptionsIndex mirrors the selection as the pending value that is compared with
        // appliedGraphicsOptionsIndex.
        graphicsOptionsIndex = index;

        if (changed)
        {
            SetGraphicsOption();
        }

        return success;
    }

    /// <summary>
    /// LateUpdate recomputes highlighted every frame, so this value holds only until the next
    /// LateUpdate.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        highlighted = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        highlighted = false;
    }

    /// <summary>
    /// The pending entry and the entry matching GraphicsManager's current quality; they differ
    /// while a change is waiting to be applied.
    /// </summary>
    public int graphicsOptionsIndex;
    protected int appliedGraphicsOptionsIndex;

    [System.NonSerialized]
    public GraphicsOptionsMenu.GraphicsMenuOption graphicsMenuOption;
    [System.NonSerialized]
    public GraphicsOptionsMenu graphicsOptionsMenu;

    /// <summary>
    /// True while this element has reported a pending change, so OptionChanged and OptionUnchanged
    /// are each sent once per transition.
    /// </summary>
    protected bool optionChanged = false;

    /// <summary>
    /// Finds the entry whose quality level matches the current quality; with qualityLevels {0, 2,
    /// 4} and quality 2 the index becomes 1, and with duplicates the last match wins. Labels is set
    /// before Index so the range check uses the new list. If nothing matches, an error is logged
    /// and the selection is left unchanged.
    /// </summary>
    public virtual void Init()
    {
        if (graphicsMenuOption != null && graphicsMenuOption.graphicsOption >= 0)
        {
            int quality = GraphicsManager.GetGraphicsOptionQuality(graphicsMenuOption.graphicsOption);

            int numQualityOptions = graphicsMenuOption.qualityLevels.Length;
            bool foundQuality = false;
            string[] qualityLabels = new string[numQualityOptions];

            for (int i = 0; i < numQualityOptions; ++i)
            {
                if (graphicsMenuOption.qualityLevels[i] == quality)
                {
                    appliedGraphicsOptionsIndex = i;
                    graphicsOptionsIndex = appliedGraphicsOptionsIndex;
                    foundQuality = true;
                }
                qualityLabels[i] = graphicsMenuOption.qualityLevelName[i];
            }

            Labels = qualityLabels;

            if (foundQuality == false)
            {
                Debug.LogError("GraphicsMenuButton.Init did not find quality. " + label + " : " + quality);
                return;
            }

            Index = graphicsOptionsIndex;
        }
    }

    public virtual bool IsChanged()
    {
        return appliedGraphicsOptionsIndex != graphicsOptionsIndex;
    }

    /// <summary>
    /// Reports a move into or out of the changed state to the menu and shows or hides the marker.
    /// ChangeMade is sent unless ignoreChange is set, and the displayed index is resynced last.
    /// </summary>
    public virtual void SetGraphicsOption(bool ignoreChange = false)
    {
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            if (optionChanged == false)
            {
                graphicsOptionsMenu.OptionChanged();
            }

            optionChanged = true;

            changedHighlight.SetActive(true);
        }
        else if (optionChanged == true)
        {
            graphicsOptionsMenu.OptionUnchanged();
            optionChanged = false;

            changedHighlight.SetActive(false);
        }

        if(ignoreChange == false)
        {
            graphicsOptionsMenu.ChangeMade();
        }

        if(Index != graphicsOptionsIndex)
        {
            Index = graphicsOptionsIndex;
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public virtual void SetOption(int index)
    {
        graphicsOptionsIndex = index;
        SetGraphicsOption(true);
    }

    /// <summary>
    /// GraphicsManager is written only when the pending entry differs and an option is bound; in
    /// every case the pending entry becomes the applied baseline.
    /// </summary>
    public virtual void ChangesApplied()
    {
        optionChanged = false;

        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex && graphicsMenuOption != null)
        {
            //we turn off the dynamic optimisation system as it presumes the user is triggering changes for fps
            GraphicsManager.SetDynamicOptimisation(false);
            GraphicsManager.SetGraphicsOptionQuality(graphicsMenuOption.graphicsOption, graphicsMenuOption.qualityLevels[graphicsOptionsIndex]);
        }
        appliedGraphicsOptionsIndex = graphicsOptionsIndex;


        changedHighlight.SetActive(false);
    }

    /// <summary>
    /// Reverts the pending entry to the applied one; the shown entry is refreshed only when an
    /// option is bound.
    /// </summary>
    public virtual void ChangesCancelled()
    {
        graphicsOptionsIndex = appliedGraphicsOptionsIndex;
        optionChanged = false;

        changedHighlight.SetActive(false);
        if (graphicsMenuOption != null)
        {   
            Index = graphicsOptionsIndex;
        }
    }

    /// <summary>
    /// Repeats Init's lookup to resync the selector with the quality GraphicsManager reports now,
    /// including Init's log text on a failed match.
    /// </summary>
    public virtual void SetToGraphicsOptionValue()
    {
        if (graphicsMenuOption != null && graphicsMenuOption.graphicsOption >= 0)
        {
            int quality = GraphicsManager.GetGraphicsOptionQuality(graphicsMenuOption.graphicsOption);

            int numQualityOptions = graphicsMenuOption.qualityLevels.Length;
            bool foundQuality = false;
            string[] qualityLabels = new string[numQualityOptions];

            for (int i = 0; i < numQualityOptions; ++i)
            {
                if (graphicsMenuOption.qualityLevels[i] == quality)
                {
                    appliedGraphicsOptionsIndex = i;
                    graphicsOptionsIndex = appliedGraphicsOptionsIndex;
                    foundQuality = true;
                }
                qualityLabels[i] = graphicsMenuOption.qualityLevelName[i];
            }

            Labels = qualityLabels;

            if (foundQuality == false)
            {
                Debug.LogError("GraphicsMenuButton.Init did not find quality. " + label + " : " + quality);
                return;
            }

            Index = graphicsOptionsIndex;
        }
    }
}
