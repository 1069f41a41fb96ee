/*
 * Shows the on-screen interaction prompt. Callers call ShowInteract in each frame the prompt
 * should stay up; it writes the text and stamps showingFrame. LateUpdate treats the prompt as
 * shown only if that stamp equals the current frame, so the call must land before this LateUpdate
 * runs in that frame. The "Press ... to" prefix is built by DoTextTranslation and reused, and
 * rebuilt on language changes, at startup and when controller focus changes while shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InteractUI : MonoBehaviour
{
    private const string SoundInstructionPrompt = "InstructionPrompt";
    private const string PressText = "Press '{INPUTPICKUP}' to";

    public CanvasGroup canvasGroup;
    public TextMeshProUGUI text;
    public Text subtext;
    public Image nonSubtextLine;
    public Image subtextLine;

    public static InteractUI Instance;

    private bool wasControllerFocused = false;


    private float alpha;
    private float t;

    private string translatedPressText = "";

    /// <summary>
    /// Frame of the last ShowInteract call; -1 means never.
    /// </summary>
    public static int showingFrame = -1;
    public static bool showing = false;

    private SoundLibrary.Sound instructionSound;

    private void OnEnable()
    {
        this.instructionSound = SoundLibrary.GetSound(InteractUI.SoundInstructionPrompt);

        // Removing before adding means the handler is never attached twice.
        I2.Loc.LocalizationManager.OnLocalizeEvent = (I2.Loc.LocalizationManager.OnLocalizeCallback)System.Delegate.Remove(I2.Loc.LocalizationManager.OnLocalizeEvent, new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize));
        I2.Loc.LocalizationManager.OnLocalizeEvent = (I2.Loc.LocalizationManager.OnLocalizeCallback)System.Delegate.Combine(I2.Loc.LocalizationManager.OnLocalizeEvent, new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize));
    }

    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent = (I2.Loc.LocalizationManager.OnLocalizeCallback)System.Delegate.Remove(I2.Loc.LocalizationManager.OnLocalizeEvent, new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize));
    }

    public void OnLocalize()
    {
        this.DoTextTranslation();
    }

    private void DoTextTranslation()
    {
        // Cached so LateUpdate can tell when controller focus has changed since the text was
        // built.
        this.wasControllerFocused = InputSystem.ControllerFocused;

        this.translatedPressText = LocalisationManager.Translate(InteractUI.PressText);

        // If the translation kept the placeholder, the current pick-up input name or sprite is
        // inserted. The quote marks around an inserted sprite tag are then dropped, so a key name
        // stays quoted but an icon does not.
        if(this.translatedPressText.Contains("{INPUTPICKUP}"))
        {
            this.translatedPressText = this.translatedPressText.Replace("{INPUTPICKUP}", InputSystem.GetInputNameOrSpriteName(InputSystem.ActionPickUp));
            this.translatedPressText = this.translatedPressText.Replace("'<sprite", "<sprite");
            this.translatedPressText = this.translatedPressText.Replace("\">'", "\">");
        }
        else
        {
            // With no placeholder in the translation, the untranslated text is used so the input
            // name can still be inserted.
            this.translatedPressText = InteractUI.PressText;
            this.translatedPressText = this.translatedPressText.Replace("{INPUTPICKUP}", InputSystem.GetInputNameOrSpriteName(InputSystem.ActionPickUp));
            this.translatedPressText = this.translatedPressText.Replace("'<sprite", "<sprite");
            this.translatedPressText = this.translatedPressText.Replace("\">'", "\">");
        }

        // ShowInteract puts details after this prefix for left-to-right languages and before it
        // for right-to-left ones, so the separating space goes on the side that meets the details.
        if(LocalisationManager.IsCurrentLanguageRightToLeft() == false)
        {
            if(this.translatedPressText.EndsWith(" ") == false)
            {
                this.translatedPressText += " ";
            }
           
        }
        else
        {
            if(this.translatedPressText.StartsWith(" ") == false)
            {
                this.translatedPressText = " " + this.translatedPressText;
            }
        }
    }

    public static void ShowInteract(string details, bool overrideAllText = false, string subText = null, bool playSound = false)
    {
        if (Instance && GameManager.DeadOrWon == false)
        {
            var oldText = Instance.text.text;

            if (overrideAllText == false)
            {
                if(LocalisationManager.IsCurrentLanguageRightToLeft())
                {
                    Instance.text.text = details + Instance.translatedPressText;
                }
                else
                {
                    Instance.text.text = Instance.translatedPressText + details;
                }
            }
            else
            {
                Instance.text.text = details;
            }

            if(playSound)
            {
                // The sound plays if the prompt was not shown in the last 10 frames or its text
                // changed. Example: last shown at frame 100, frame 111 plays, while frame 110
                // plays only on new text.
                if(InteractUI.showingFrame < Time.frameCount - 10 || Instance.text.text != oldText)
                {
                    if(Instance.instructionSound != null)
                    {
                        JALVIRIOSoundManager.PlayOneShotSimple(Instance.instructionSound, CameraManager.GetCameraPosition());
                    }
                }
            }

            if(string.IsNullOrEmpty(subText) == false)
            {
                Instance.subtext.text = subText;
                Instance.subtext.enabled = true;
            }
            else
            {
                Instance.subtext.enabled = false;
            }
        }
        // Stamped even when the text was not updated because the game is over, so LateUpdate still
        // counts the prompt as shown.
        InteractUI.showingFrame = Time.frameCount;
    }

    private void Awake()
    {
        InteractUI.Instance = this;
        this.alpha = 0;

        this.canvasGroup.alpha = 0;

        this.DoTextTranslation();
    }

    private void OnDestroy()
    {
        InteractUI.Instance = null;
    }

    private IEnumerator Start()
    {
        this.DoTextTranslation();

        // Two frames later the text is rebuilt again, picking up any change to input names or
        // language during startup.
        yield return null;
        yield return null;

        this.DoTextTranslation();
    }

    private void LateUpdate()
    {
        bool isShowing = InteractUI.showingFrame == Time.frameCount;
        if(isShowing == false && InteractUI.showing)
        {
            InteractUI.showing = false;
        }
        else if(isShowing && InteractUI.showing == false)
        {
            InteractUI.showing = true;
        }

        // A focus change while hidden is still caught on the next show, since the cached flag is
        // only refreshed by a rebuild.
        if(InteractUI.showing && this.wasControllerFocused != InputSystem.ControllerFocused)
        {
            this.DoTextTranslation();
        }

        if(InteractUI.showing && this.alpha < 1f)
        {
            // At 5 per second a full fade takes 0.2 seconds; unscaled time lets it run while the
            // game is paused.
            this.t = Mathf.Clamp01(this.t + (Time.unscaledDeltaTime * 5f));
            this.alpha = PrideTor.SmoothStep(0f, 1f, this.t);
            this.canvasGroup.alpha = this.alpha;
        }
        else if(InteractUI.showing == false && this.alpha > 0f)
        {
            this.t = Mathf.Clamp01(this.t - (Time.unscaledDeltaTime * 5f));
            this.alpha = PrideTor.SmoothStep(1f, 0f, 1f - this.t);
            this.canvasGroup.alpha = this.alpha;
        }
    }
}
