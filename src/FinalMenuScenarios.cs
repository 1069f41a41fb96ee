/*
 * Drives the scenario selection menu, which has a level scroller, a mode scroller where index 1
 * selects challenge mode, and a leaderboard display scroller. Update and LateUpdate poll the
 * scroller indices against stored previous values and act only on a change. They update difficulty
 * state, leaderboards, the menu background and which controls are visible. The modifiers panel is
 * a separate canvas group swapped in and out by OpenModifiers and CloseModifiers, and Play loads
 * the chosen level.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuScenarios : MonoBehaviour
{
    public CanvasGroup modifiersGroup;
    public Selectable[] transitionOrder;
    public FinalMenuScrollerButton levelScroller;
    public FinalMenuScrollerButton levelScrollerConsoles;
    public FinalMenuScrollerButton modeScroller;
    public FinalMenuScrollerButton leaderboardScroller;
    public GameObject modifiersButtonObject;
    public FinalMenuLeaderboardUI leaderboardUI;
    private CanvasGroup scenarioMenuGroup;
    private FinalMenuTransition transition;
    private bool wasShowing = false;
    public CanvasGroup bestTimeCanvasGroup;
    public Text bestTimeHeader;
    public Text bestTimeText;
    /// <summary>
    /// The previous indices start at -1, so the first Update and LateUpdate treat the current
    /// scroller positions as a change and apply them.
    /// </summary>
    private int previousLevelIndex = -1;
    private int previousLeaderboardIndex = -1;
    private int previousModeIndex = -1;
    public FinalMenuStandardButton playButton;

    private CanvasGroup leaderboardCanvas;

    /// <summary>
    /// Maps a level scroller position to a level index. Positions 0 to 2 and 5 map to themselves,
    /// and positions 3 and 4 both map to level 3. Every other value, negatives included, maps to 4,
    /// which LateUpdate treats as the testing entry.
    /// </summary>
    public static int LevelScrollerIndexToLevelIndex(int inIndex) {
        if (inIndex == 0) {
            return 0;
        }
        if (inIndex == 1) {
            return 1;
        }
        if (inIndex == 2) {
            return 2;
        }
        if (inIndex == 3) {
            return 3; // cove
        }
        if (inIndex == 4) {
            return 3; // cove night
        }
        if (inIndex == 5) {
            return 5;
        }
        // testing
        return 4;
    }

    void OnEnable () {
        scenarioMenuGroup = GetComponent<CanvasGroup>();
        transition = GetComponent<FinalMenuTransition>();
        // The modifiers panel starts hidden, transparent and unclickable.
        modifiersGroup.interactable = false;
        modifiersGroup.blocksRaycasts = false;
        modifiersGroup.ignoreParentGroups = false;
        modifiersGroup.alpha = 0f;
        leaderboardCanvas = leaderboardUI.GetComponent<CanvasGroup>();
    }

    void Start () {
        
        // If the challenge mode flag is on but the player never chose it, the flag is reset to
        // normal mode before the mode scroller reads it.
        if (DifficultyManager.ChallengeMode && !DifficultyManager.ChallengeModeChosen) {
            DifficultyManager.SetMode(false);
        }
        
        // The mode scroller starts at the stored mode, and the best time is shown only when that
        // mode is 1.
        modeScroller.SetToIndex(DifficultyManager.GetMode());

        if (bestTimeCanvasGroup) {
            bestTimeCanvasGroup.alpha = DifficultyManager.GetMode() == 1 ? 1f : 0f;
        }
    }

    void Update () {
        if (previousModeIndex != modeScroller.index) {
            previousModeIndex = modeScroller.index;
            // Records whether the player picked challenge mode. Start checks this flag the next
            // time this menu starts.
            DifficultyManager.ChallengeModeChosen = previousModeIndex == 1;
            SetButtonTransitions();

            if (bestTimeCanvasGroup) {
                bestTimeCanvasGroup.alpha = previousModeIndex == 1 ? 1f : 0f;
            }
        }

        // Background auto change is turned off while the menu shows and back on during the frame
        // it stops showing. wasShowing is updated last, so each show or hide edge is handled once.
        if (wasShowing && !transition.Showing) {
            MenuBackgroundManager.CanAutoChange = true;
        } else if (transition.Showing) {
            MenuBackgroundManager.CanAutoChange = false;
        }

        // When the menu appears, the background follows the mapped level index of the selected
        // scroller position.
        if (!wasShowing && transition.Showing) {
            MenuBackgroundManager.DesiredIndex = LevelScrollerIndexToLevelIndex(levelScroller.index);
        }

        wasShowing = transition.Showing;
    }

    private void LateUpdate() {
        // Runs only when the level scroller moves. For example, position 4 maps to level 3, so
        // level 3's leaderboard and background are shown. Position 6 maps to 4, which hides the
        // leaderboard, the mode scroller and the modifiers button.
        if (previousLevelIndex != levelScroller.index) {
            int index = LevelScrollerIndexToLevelIndex(levelScroller.index);
            previousLevelIndex = levelScroller.index;
            bool showTestingLeaderboard = index == 4;
            
            // leaderboards
            if (!showTestingLeaderboard) {
                leaderboardUI.ShowLeaderboardForLevel(index);
                if (leaderboardCanvas) {
                    leaderboardCanvas.alpha = 1f;
                }
                MenuBackgroundManager.DesiredIndex = index;
            } else {
                MenuBackgroundManager.DesiredIndex = 4;
                if (leaderboardCanvas) {
                    leaderboardCanvas.alpha = 0f;
                }
            }

            // don't allow challenge mode for testing
            modeScroller.gameObject.SetActive(!showTestingLeaderboard);
            
            // leaderboard display switch
            leaderboardScroller.gameObject.SetActive(!showTestingLeaderboard && modeScroller.index == 1);

            // modifiers
            modifiersButtonObject.SetActive(!showTestingLeaderboard && modeScroller.index == 0);

            // change transitioning stuff
            SetButtonTransitions();
        }

        // board type
        if (previousLeaderboardIndex != leaderboardScroller.index) {
            // The leaderboard scroller index is cast directly to DisplayType, so the scroller
            // positions must follow that enum's order. The board reloads only when SetDisplayType
            // returns true.
            int index = LevelScrollerIndexToLevelIndex(levelScroller.index);
            previousLeaderboardIndex = leaderboardScroller.index;
            if (leaderboardUI.SetDisplayType((FinalMenuLeaderboardUI.DisplayType)previousLeaderboardIndex)) {
                leaderboardUI.ShowLeaderboardForLevel(index);
            }
        }
    }

    private void SetButtonTransitions() {

    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void OpenModifiers() {
        // Each modifier toggle is refreshed from its stored setting before the panel opens.
        foreach (var toggle in GameObject.FindObjectsOfType<ModifierToggle>()) {
            toggle.SetToggleToModifierSetting();
        }
        scenarioMenuGroup.interactable = false;
        scenarioMenuGroup.blocksRaycasts = false;
        modifiersGroup.interactable = true;
        modifiersGroup.blocksRaycasts = true;
        // Makes the panel ignore the settings of parent canvas groups, so a non-interactive parent
        // does not disable it. CloseModifiers turns this back off.
        modifiersGroup.ignoreParentGroups = true;
        modifiersGroup.alpha = 1f;
        modifiersGroup.GetComponent<FinalMenuTransition>().TransitionOn();
        // Clearing the selection leaves no scenario control focused behind the panel.
        InputSystem.SelectUIObject(null);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CloseModifiers() {
        scenarioMenuGroup.interactable = true;
        scenarioMenuGroup.blocksRaycasts = true;
        modifiersGroup.interactable = false;
        modifiersGroup.blocksRaycasts = false;
        modifiersGroup.ignoreParentGroups = false;
        modifiersGroup.alpha = 0f;
        modifiersGroup.GetComponent<FinalMenuTransition>().TransitionOff();
        // Focus returns to the modifiers button, so controller navigation resumes from the point
        // where the panel was opened.
        InputSystem.SelectUIObject(modifiersButtonObject);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Play() {
        DifficultyManager.SetMode(modeScroller.index == 1);
        // The night flag is computed from the raw scroller index, because the level mapping sends
        // positions 3 and 4 to the same level.
        PaintTheTownRed.PirateCoveNight = PaintTheTownRed.IsPirateCoveNightIndex(levelScroller.index);
        GameManager.LoadLevel(PaintTheTownRed.GetLevelName(LevelScrollerIndexToLevelIndex(levelScroller.index)));
    }
}
