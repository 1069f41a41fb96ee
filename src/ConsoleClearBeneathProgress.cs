/*
 * Confirmation popup for wiping the current Beneath save slot's progression. The Instance getter
 * spawns the prefab on first use and Awake registers it. Show records the open time and gives the
 * Rewired UI input module no game players, and OnDestroy hands it all players again. Update reads
 * the two bottom-row gamepad buttons: one clears progress once the popup has been up for more than
 * a second, and the other closes it on the following frame. Either way the popup is destroyed,
 * which resets the static state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConsoleClearBeneathProgress : MonoBehaviour
{
    float timePoppedUp = 0;
    public static bool IsShowing = false;
    public TextMeshProUGUI saveStateText;
    public GameObject doItButtonImage;

    private static ConsoleClearBeneathProgress _Instance;
    public static ConsoleClearBeneathProgress Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = Instantiate(EntityManager.Instance.consoleClearBeneathProgress).GetComponent<ConsoleClearBeneathProgress>();
            }
            return _Instance;
        }
    }

    void Awake()
    {
        _Instance = this;
    }

    void OnEnable()
    {
    }

    void OnDestroy()
    {
        _Instance = null;
        IsShowing = false;
        Rewired.Integration.UnityUI.RewiredStandaloneInputModule inputModule = FindObjectOfType<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        if (inputModule)
        {
            inputModule.UseAllRewiredGamePlayers = true;
        }
    }
    
    void Start()
    {
        // Slots are stored from zero, so slot 0 is labelled 1.
        saveStateText.text = LocalisationManager.Translate("SAVE STATE") + " " + (SaveManager.CurrentBeneathSlot + 1);
    }

    private bool hideNext = false;

    void Update()
    {
        // Set by ButtonClose. The popup is destroyed here, and no input is read this frame.
        if (hideNext)
        {
            hideNext = false;
            Hide();
            return;
        }

        // realtimeSinceStartup ignores timeScale, so the one-second lock also runs while the game
        // is paused. If the popup is shown at 10.0, the button appears and clearing is allowed
        // from about 11.0 on.
        if (!doItButtonImage.activeSelf && timePoppedUp < Time.realtimeSinceStartup - 1f)
            doItButtonImage.SetActive(true);

        bool nah = InputSystem.GamepadButtonPressedBottomRow1();
        bool yah = InputSystem.GamepadButtonPressedBottomRow2();

        if (nah && timePoppedUp < Time.realtimeSinceStartup - 1f)
        {
            ButtonClearProgress();
        }
        else if(yah)
        {
            ButtonClose();
        }
    }

    public void Show()
    {
        timePoppedUp = Time.realtimeSinceStartup;
        doItButtonImage.SetActive(false);
        IsShowing = true;

        Rewired.Integration.UnityUI.RewiredStandaloneInputModule inputModule = FindObjectOfType<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        if(inputModule)
        {
            inputModule.UseAllRewiredGamePlayers = false;
            inputModule.RewiredPlayerIds = new int[0];
        }
    }

    public static void Hide()
    {
        if (_Instance)
            Destroy(_Instance.gameObject);   
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ButtonClearProgress()
    {
        Beneath.ClearProgression(SaveManager.CurrentBeneathSlot);
        FinalMenuBeneath finalMenuBeneath = FindObjectOfType<FinalMenuBeneath>();

        if (finalMenuBeneath)
        {
            finalMenuBeneath.SetTextForSlot();
        }

        Hide();
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ButtonClose()
    {
        hideNext = true;
    }
}
