/*
 * Runs the top level of the main menu: it shows the main buttons, hides them while opening one
 * section panel at a time, and brings them back through Show. Each panel is a CanvasGroup whose
 * alpha, interactable and blocksRaycasts flags are set together, and whose FinalMenuTransition
 * animates it in or out. timeInMenu counts unscaled seconds since the menu appeared, and several
 * buttons ignore presses for the first second. Opening a section records a button in
 * selectThisButton, and Show selects that button again on the way back. Two static flags carry
 * state across menu loads: whether the error log was already submitted, and a request to open the
 * beneath section at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuMainMenu : MonoBehaviour
{
    private void Awake()
    {
        // Every section starts fully hidden and non-interactive before the main buttons are shown.
        this.transition = base.GetComponent<FinalMenuTransition>();
        for (int i = 0; i < this.sectionGroups.Length; i++)
        {
            this.sectionGroups[i].alpha = 0f;
            this.sectionGroups[i].interactable = false;
            this.sectionGroups[i].blocksRaycasts = false;
        }
        this.Show();
    }

    private void OnEnable()
    {
        // Fetched again here because OnEnable can run before Awake has set the field.
        this.transition = base.GetComponent<FinalMenuTransition>();
    }

    private void Start()
    {
        // The error log offer is hidden when it was already submitted in this run or when there is
        // no earlier log file to send.
        if (FinalMenuMainMenu.HasSubmittedErrorLog || !SaveManager.HasPreviousLogFile())
        {
            this.errorLogGroup.interactable = false;
            this.errorLogGroup.blocksRaycasts = false;
            this.errorLogGroup.alpha = 0f;
            this.errorLogGroup.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // In a multiplayer session, once a second has passed and the main menu is showing, the
        // menu opens the co-op section by itself.
        if (this.timeInMenu > 1f && this.transition.Showing && NetworkManager.IsMultiplayer)
        {
            this.ScenariosCoop();
        }
        // Unscaled time keeps the counter running even when the time scale is zero.
        this.timeInMenu += Time.unscaledDeltaTime;
        // Another script can set this static flag; it is cleared at once so the beneath section is
        // opened only one time.
        if (FinalMenuMainMenu.GoToBeneathMenuStraightAway)
        {
            FinalMenuMainMenu.GoToBeneathMenuStraightAway = false;
            this.InstantBeneath();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ScenariosSolo()
    {
        // Presses in the first second of the menu are ignored.
        if (this.timeInMenu < 1f)
        {
            return;
        }
        this.Hide();
        this.scenariosSoloGroup.alpha = 1f;
        this.scenariosSoloGroup.interactable = true;
        this.scenariosSoloGroup.blocksRaycasts = true;
        this.scenariosSoloGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        // This button will be selected again when Show returns to the main buttons.
        this.selectThisButton = this.scenarioButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ArenaSolo()
    {
        if (this.timeInMenu < 1f)
        {
            return;
        }
        this.Hide();
        this.arenaSoloGroup.alpha = 1f;
        this.arenaSoloGroup.interactable = true;
        this.arenaSoloGroup.blocksRaycasts = true;
        this.arenaSoloGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        this.selectThisButton = this.arenaButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ScenariosCoop()
    {
        this.Hide();
        this.coopGroup.alpha = 1f;
        this.coopGroup.interactable = true;
        this.coopGroup.blocksRaycasts = true;
        this.coopGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        // Both co-op entry points open the same panel and differ only in which button Show selects
        // afterwards.
        this.selectThisButton = this.scenarioButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ArenaCoop()
    {
        this.Hide();
        this.coopGroup.alpha = 1f;
        this.coopGroup.interactable = true;
        this.coopGroup.blocksRaycasts = true;
        this.coopGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        this.selectThisButton = this.arenaButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Options()
    {
        if (this.timeInMenu < 1f)
        {
            return;
        }
        this.Hide();
        this.optionsGroup.alpha = 1f;
        this.optionsGroup.interactable = true;
        this.optionsGroup.blocksRaycasts = true;
        this.optionsGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        this.selectThisButton = this.optionsButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void UserLevels()
    {
        this.Hide();
        this.userLevelsGroup.alpha = 1f;
        this.userLevelsGroup.interactable = true;
        this.userLevelsGroup.blocksRaycasts = true;
        this.userLevelsGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        this.selectThisButton = this.ugcButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Credits()
    {
        // The credits scene load is requested first; the credits panel is shown only if one is
        // assigned.
        GameManager.LoadLevel("CoveCreditsScene", false, -1, 0UL);
        if (this.creditsGroup)
        {
            this.creditsGroup.alpha = 1f;
            this.creditsGroup.interactable = true;
            this.creditsGroup.blocksRaycasts = true;
            this.creditsGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void HideCredits()
    {
        if (this.creditsGroup)
        {
            this.creditsGroup.GetComponent<FinalMenuTransition>().TransitionOff();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Beneath()
    {
        if (this.timeInMenu < 1f)
        {
            return;
        }
        this.Hide();
        this.beneathGroup.alpha = 1f;
        this.beneathGroup.interactable = true;
        this.beneathGroup.blocksRaycasts = true;
        this.beneathGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        this.selectThisButton = this.beneathButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void InstantBeneath()
    {
        this.Hide();
        this.beneathGroup.alpha = 1f;
        this.beneathGroup.interactable = true;
        this.beneathGroup.blocksRaycasts = true;
        this.beneathGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        this.selectThisButton = this.beneathButton;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void LevelEditor()
    {
        GameManager.LoadLevel("LevelEditor", false, -1, 0UL);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CustomTextures()
    {
        GameManager.LoadLevel("CustomTextureMenu", false, -1, 0UL);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CustomMusic()
    {
        GameManager.LoadLevel("CustomMusicMenu", false, -1, 0UL);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Quit()
    {
        if (this.timeInMenu < 1f)
        {
            return;
        }
        // Presses less than 0.25 seconds apart are ignored, so one press cannot call
        // GameManager.Quit twice.
        if (Time.time - this.quitButtonPressedTime < 0.25f)
        {
            return;
        }
        this.quitButtonPressedTime = Time.time;
        GameManager.Quit();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SubmitErrorLog()
    {
        // The static flag outlives this menu, so Start hides the offer whenever the menu is shown
        // again in this run.
        FinalMenuMainMenu.HasSubmittedErrorLog = true;
        this.errorLogGroup.interactable = false;
        this.errorLogGroup.blocksRaycasts = false;
        this.errorLogGroup.alpha = 0f;
        this.errorLogGroup.gameObject.SetActive(false);
        this.errorLogGroupSubmitted.gameObject.SetActive(true);
        FinalMenuTransition submittedTransition = this.errorLogGroupSubmitted.GetComponent<FinalMenuTransition>();
        if (submittedTransition)
        {
            submittedTransition.TransitionOn();
        }
        SaveManager.UploadPreviousLogToServer();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Show()
    {
        for (int i = 0; i < this.childGroups.Length; i++)
        {
            this.childGroups[i].alpha = 1f;
            this.childGroups[i].interactable = true;
            this.childGroups[i].blocksRaycasts = true;
        }
        // Shows the main buttons, hides any control mapper and starts the exit transition of each
        // assigned section; null entries in sectionGroups are skipped.
        this.transition.TransitionOn();
        ControlMapperHelper.HideControlMapper();
        for (int j = 0; j < this.sectionGroups.Length; j++)
        {
            if (this.sectionGroups[j])
            {
                this.sectionGroups[j].interactable = false;
                this.sectionGroups[j].blocksRaycasts = false;
                this.sectionGroups[j].GetComponent<FinalMenuTransition>().TransitionOff();
            }
        }
        if (FinalMenu.Instance)
        {
            // The FinalMenu button selection is cleared before the remembered button is selected.
            FinalMenu.Instance.SelectFinalMenuButton(null);
        }
        InputSystem.SelectUIObject(this.selectThisButton);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Hide()
    {
        for (int i = 0; i < this.childGroups.Length; i++)
        {
            this.childGroups[i].alpha = 0f;
            this.childGroups[i].interactable = false;
            this.childGroups[i].blocksRaycasts = false;
        }
        // Clearing the UI selection stops the hidden buttons from keeping input focus.
        this.transition.TransitionOff();
        InputSystem.SelectUIObject(null);
    }

    /// <summary>
    /// Static, so it stays set for the rest of the run.
    /// </summary>
    private static bool HasSubmittedErrorLog;

    public CanvasGroup[] childGroups;

    private FinalMenuTransition transition;

    public CanvasGroup[] sectionGroups;

    public CanvasGroup scenariosSoloGroup;

    public CanvasGroup arenaSoloGroup;

    public CanvasGroup coopGroup;

    public CanvasGroup optionsGroup;

    public CanvasGroup userLevelsGroup;

    public CanvasGroup creditsGroup;

    public CanvasGroup beneathGroup;

    public CanvasGroup errorLogGroup;

    public CanvasGroup errorLogGroupSubmitted;

    public GameObject selectThisButton;

    public GameObject scenarioButton;

    public GameObject beneathButton;

    public GameObject arenaButton;

    public GameObject ugcButton;

    public GameObject optionsButton;

    public GameObject creditsButton;

    public Text[] levelEditorButtonTexts;

    public Text[] multiplayerButtonTexts;

    public Text[] playerCreatedLevelsButtonTexts;

    private float timeInMenu;

    public static bool GoToBeneathMenuStraightAway;

    private float quitButtonPressedTime;
}
