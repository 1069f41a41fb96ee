/*
 * Runs a menu button whose label is shown on two Text components and translated on each
 * localisation event. Awake keeps the untranslated label, and OnLocalize or SetLabel translate it,
 * apply uppercase and write the result through the Label property. Setup binds ButtonClicked,
 * which plays the select or back sound and then runs clickCallback. LateUpdate fades a highlight
 * CanvasGroup in while the button is interactable and highlighted, and out otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
public class FinalMenuStandardButton : FinalMenuElement, IPointerEnterHandler, IPointerExitHandler
{
    //new delegate and global for use with JALVIRIOButton
    public delegate void ButtonClickedCallback();

    public CanvasGroup canvasGroup;

    public string label;
    private string originalLabel;

    public bool forceUppercase = true;
    public TextAnchor textAlignment = TextAnchor.MiddleCenter;

    public bool playRolloverSound = true;
    public bool playClickSound = true;

    public Text text1;
    public Text text2;

    public bool useBackSoundForClick = false;

    public ButtonClickedCallback clickCallback;


    bool highlighted = false;
    bool wasHighlighted = false;
    float fadeSpeed = 8f;
    float alpha = 0f;

    /// <summary>
    /// When set, the source text is shown as it is, though forceUppercase still applies.
    /// </summary>
    public bool dontTranslate = false;

    private void Awake()
    {
        jalvirioButton = GetComponent<JALVIRIOButton>();

        jalvirioButton.onClick.RemoveAllListeners();
        originalLabel = label;
    }

    private void OnEnable()
    {
        Setup();

        //add localisation callback
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
        LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    private void OnDisable()
    {
        if (Application.isPlaying)
        {
            jalvirioButton.onClick.RemoveListener(ButtonClicked);
        }

        //remove localisation callback
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    public void OnLocalize()
    {
        // The translation always starts from originalLabel, never from the current label, so the
        // text is never translated twice.
        string translation = dontTranslate ? originalLabel : LocalisationManager.Translate(originalLabel);
        if (forceUppercase)
        {
            Label = translation.ToUpper();
        }
        else
        {
            Label = translation;
        }
    }

    void Start()
    {
        OnLocalize();
    }

    /// <summary>
    /// Replacing the source means later localisation events keep showing this text instead of the
    /// Inspector label.
    /// </summary>
    public void SetLabel(string newLabel)
    {
        originalLabel = newLabel;

        string translation = dontTranslate ? originalLabel : LocalisationManager.Translate(originalLabel);
        if (forceUppercase)
        {
            Label = translation.ToUpper();
        }
        else
        {
            Label = translation;
        }
    }

    /// <summary>
    /// The setter takes display-ready text and does no translation; SetLabel is the path that also
    /// updates the source.
    /// </summary>
    public string Label
    {
        get
        {
            return label;
        }
        set
        {
            label = value;

            if (text1)
            {
                text1.text = label;
            }

            if (text2)
            {
                text2.text = label;
            }
        }
    }

    JALVIRIOButton jalvirioButton;

    public void Setup()
    {
        jalvirioButton = GetComponent<JALVIRIOButton>();

        highlighted = false;
        alpha = 0f;
        if (!canvasGroup)
        {
            canvasGroup = GetComponentInChildren<CanvasGroup>();
        }

        if (canvasGroup)
        {
            canvasGroup.alpha = 0f;
        }
        if (text1)
        {
            text1.alignment = textAlignment;
            text1.text = label;
        }

        if (text2)
        {
            text2.alignment = textAlignment;
            text2.text = label;
        }

        // Each time a persistent entry targets this component, ButtonClicked is removed and the
        // count is read again, and the same position is checked once more. The loop stops as soon
        // as a removal leaves the count unchanged.
        int numListeners = jalvirioButton.onClick.GetPersistentEventCount();
        for (int i = 0; i < numListeners; ++i)
        {
            if (jalvirioButton.onClick.GetPersistentTarget(i) == this)
            {
                jalvirioButton.onClick.RemoveListener(ButtonClicked);
                --i;
                int newNumListeners = jalvirioButton.onClick.GetPersistentEventCount();
                if (newNumListeners == numListeners)
                {
                    break;
                }
                numListeners = newNumListeners;
            }
        }

        if (Application.isPlaying)
        {
            jalvirioButton.onClick.AddListener(ButtonClicked);
        }
    }

    private void LateUpdate()
    {
        // A button that is not interactable never highlights, so it neither fades nor plays the
        // rollover sound.
        highlighted = jalvirioButton.interactable && jalvirioButton.IsHighlighted();

        if (playRolloverSound && !wasHighlighted && highlighted)
        {
            FinalMenu.RolloverSound();
        }

        wasHighlighted = highlighted;

        float targetAlpha = 1f;

        if (highlighted && alpha < targetAlpha)
        {
            alpha = Mathf.Clamp(alpha + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
            if (canvasGroup)
            {
                canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
            }
                
        }
        else if (!highlighted && alpha > 0f)
        {
            alpha = Mathf.Clamp01(alpha - (Time.unscaledDeltaTime * fadeSpeed));
            if (canvasGroup)
            {
                canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonClicked()
    {
        // useBackSoundForClick swaps the click sound for the back sound, and neither plays when
        // playClickSound is off.
        if (playClickSound && !useBackSoundForClick)
        {
            FinalMenu.SelectSound();
        }
        else if (playClickSound && useBackSoundForClick)
        {
            FinalMenu.BackSound();
        }
        
        if (clickCallback != null)
        {
            clickCallback();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        highlighted = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        highlighted = false;
    }
}
