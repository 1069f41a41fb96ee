/*
 * Runs a menu toggle with a translated label on two Text components, using the same localisation
 * flow as the standard button. Setup binds ToggleChanged to the toggle's value event. LateUpdate
 * fades a CanvasGroup toward a target set by both highlight and on/off state, and ToggleChanged
 * plays the select sound and runs clickCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
public class FinalMenuStandardToggle : FinalMenuElement, IPointerEnterHandler, IPointerExitHandler
{
    //new delegate and global for use with JALVIRIOButton
    public delegate void ButtonClickedCallback();

    public CanvasGroup canvasGroup;

    public string label;
    private string originalLabel;

    public bool forceUppercase = true;
    public bool playRolloverSound = true;
    public bool playClickSound = true;

    public Text text1;
    public Text text2;

    public ButtonClickedCallback clickCallback;


    bool highlighted = false;
    bool wasHighlighted = false;
    float fadeSpeed = 8f;
    float alpha = 0f;

    private void Awake()
    {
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
        //remove localisation callback
        LocalizationManager.OnLocalizeEvent -= OnLocalize;

        // The value listener added in Setup is removed on disable, so enabling again does not
        // leave two of them.
        jalvirioToggle.onValueChanged.RemoveListener(ToggleChanged);
    }

    public void OnLocalize()
    {
        string translation = LocalisationManager.Translate(originalLabel);
        if (forceUppercase)
        {
            label = translation.ToUpper();
        }
        else
        {
            label = translation;
        }
        
        if (text1)
        {
            text1.text = label;
        }

        if (text2)
        {
            text2.text = label;
        }
    }

    void Start()
    {
        OnLocalize();
    }

    JALVIRIOToggle jalvirioToggle;

    public void Setup()
    {
        highlighted = false;
        alpha = 0f;
        if (!canvasGroup)
        {
            canvasGroup = GetComponentInChildren<CanvasGroup>();
        }
        
        canvasGroup.alpha = 0f;

        if (text1)
        {
            text1.text = label;
        }

        if (text2)
        {
            text2.text = label;
        }

        jalvirioToggle = GetComponent<JALVIRIOToggle>();

        int numListeners = jalvirioToggle.onValueChanged.GetPersistentEventCount();
        for (int i = 0; i < numListeners; ++i)
        {
            if (jalvirioToggle.onValueChanged.GetPersistentTarget(i) == this)
            {
                jalvirioToggle.onValueChanged.RemoveListener(ToggleChanged);
                // Setting i to -1 makes the next loop step start again at 0, so the whole list is
                // scanned afresh after each removal until the count stops dropping.
                i = -1; //go back to start
                int newNumListeners = jalvirioToggle.onValueChanged.GetPersistentEventCount();
                if (newNumListeners == numListeners)
                {
                    break;
                }
                numListeners = newNumListeners;
            }
        }

        if (Application.isPlaying)
        {
            jalvirioToggle.onValueChanged.AddListener(ToggleChanged);
        }
    }

    private void LateUpdate()
    {
        highlighted = jalvirioToggle.IsHighlighted();

        if (playRolloverSound && !wasHighlighted && highlighted)
        {
            FinalMenu.RolloverSound();
        }

        wasHighlighted = highlighted;

        // The targets are 0.2 (on) or 0.07 (off) while highlighted, and 1 (on) or 0 (off)
        // otherwise. After easing, 0.2 shows as about 0.49 and 0.07 as about 0.2.
        float targetAlpha = highlighted ? (jalvirioToggle.isOn ? 0.2f : 0.07f) : (jalvirioToggle.isOn ? 1f : 0f);

        if (alpha < targetAlpha)
        {
            alpha = Mathf.Clamp(alpha + (Time.unscaledDeltaTime * fadeSpeed), 0f, targetAlpha);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);

            // text2 shows only when the target is above 0.5, which happens only in the
            // unhighlighted on state.
            text2.enabled = targetAlpha > 0.5f;
        }
        else if (alpha > targetAlpha)
        {
            // The lower clamp at targetAlpha stops a fade-down at its target rather than at 0.
            alpha = Mathf.Clamp(alpha - (Time.unscaledDeltaTime * fadeSpeed), targetAlpha, 1f);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);

            text2.enabled = targetAlpha > 0.5f;
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ToggleChanged(bool value)
    {
        if (playClickSound)
        {
            FinalMenu.SelectSound();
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
