/*
 * Drives the scenario level-select and setup screens: which level is shown with its neighbours,
 * the single-player or co-op layout, standard or challenge mode, the leaderboard type, and
 * starting the level. Start caches BaseMenu and MultiplayerMenu, registers callbacks for the two
 * menu areas and syncs the toggles to StartInCoop or the network state. Update handles the
 * controller shortcuts, play-button visibility and stick-driven level browsing. SetMultiplayer and
 * SetPlayMode act only when the toggle for their argument is already on, so callers set the
 * toggles first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenarioMenu : MonoBehaviour
{
    /// <summary>
    /// When set, both Start and the level-select activation callback force co-op on, whatever the
    /// network state.
    /// </summary>
    public static bool StartInCoop;

    /// <summary>
    /// Widths written to mainLevelPanel's sizeDelta.x for the single-player and co-op layouts; the
    /// height is kept.
    /// </summary>
    private const float MainLevelPanelWidthSP = 860;
    private const float MainLevelPanelWidthMP = 1050;

    #region Public variables

    public RectTransform mainLevelPanel;

    public GameObject[] singlePlayerObjects;
    public GameObject[] coopObjects;
    public Toggle toggleSingle;
    public Toggle toggleCoop;

    public GameObject[] standardObjects;
    public GameObject[] challengeObjects;
    public GameObject[] standardObjectsInLevelSetup;
    public GameObject[] challengeObjectsInLevelSetup;
    public Toggle toggleStandard;
    public Toggle toggleChallenge;

    public Button playButton;
    public Selectable playButtonStandardLeftSelect;
    public Selectable playButtonChallengeLeftSelect;

    public CanvasGroup bottomCanvasGroup;

    /// <summary>
    /// Index into levelArticles and levelSideArticles; the select methods keep it within
    /// 0..levelArticles.Length-1.
    /// </summary>
    public int selectedLevel = 0;
    public int selectedPlayMode = 0; // 0 = standard, 1 = challenge

    public RawImage mainArticle;
    public Image leftArticle;
    public Image leftArticle2;
    public Image rightArticle;
    public Image rightArticle2;
    public CanvasGroup leftArticleGroup;
    public CanvasGroup rightArticleGroup;
    /// <summary>
    /// One article per level, and its length sets the level count; levelSideArticles needs an entry
    /// for each level index, because neighbours are looked up by index.
    /// </summary>
    public GameObject[] levelArticles;
    public Sprite[] levelSideArticles;
    public Sprite blankSideArticle;

    public Image leftArticleArrow;
    public Image rightArticleArrow;

    public Toggle toggleLeaderboardGlobal;
    public Toggle toggleLeaderboardFriends;

    public LeaderboardMenu leaderboardMenu;

    #endregion

    /// <summary>
    /// Starts at -1 so that the first SetSelectedLevel always refreshes the leaderboard.
    /// </summary>
    private int previouslySelectedLevel = -1;

    #region Private variables

    private MultiplayerMenu multiplayerMenu;

    #endregion

    public GameObject chooseDifficulty;
    private BaseMenu baseMenu;
    private BaseMenu.MenuArea levelSelectMenuArea;
    private BaseMenu.MenuArea levelSetupMenuArea;
    private bool controllerFocused;
    private float previousHorizontalInput;
    private const float MinTimeBetweenLevelSelectChanges = 0.5f;
    private float lastLevelChangeTime = -10.0f;

    void Start()
    {
        // Expects one BaseMenu and one MultiplayerMenu in the scene; both are used immediately
        // below and by SetMultiplayer.
        baseMenu = FindObjectOfType<BaseMenu>();

        controllerFocused = InputSystem.ControllerFocused;

        multiplayerMenu = FindObjectOfType<MultiplayerMenu>();

        levelSelectMenuArea = baseMenu.GetMenuArea("ScenarioLevelSelect");
        // The callbacks re-sync the co-op toggles and reapply the play mode each time their area
        // is entered.
        baseMenu.AddActivateCallback(levelSelectMenuArea, LevelSelectMenuAreaActivated);

        levelSetupMenuArea = baseMenu.GetMenuArea("ScenarioSetup");
        baseMenu.AddActivateCallback(levelSetupMenuArea, LevelSetupMenuAreaActivated);

        // The leaderboard type follows whichever toggle is on at start; with neither on, the
        // leaderboard is left unchanged.
        if (toggleLeaderboardGlobal.isOn)
        {
            leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Global);
        }
        else if (toggleLeaderboardFriends.isOn)
        {
            leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Friends);
        }

        // The toggles are set before SetMultiplayer because it only acts when the toggle matching
        // its argument is on.
        if (StartInCoop)
        {
            toggleCoop.isOn = true;
            toggleSingle.isOn = false;
        }
        else
        {
            toggleCoop.isOn = NetworkManager.IsMultiplayer;
            toggleSingle.isOn = !NetworkManager.IsMultiplayer;
        }

        SetMultiplayer(StartInCoop || NetworkManager.IsMultiplayer ? 1 : 0);

        SetSelectedLevel();
        // Applies the mode set in the inspector, or 0 if SetSelectedLevel has just forced standard
        // for a level without challenge mode.
        ForceSetPlayMode(selectedPlayMode);
    }

    void Update()
    {
        bool isLinkedOnline = false;

        // A network session while the co-op toggle is off switches the layout to co-op by the same
        // path the button takes, since isCoop then reads false.
        if (!toggleCoop.isOn && NetworkManager.IsMultiplayer)
        {
            isLinkedOnline = true;
        }

        // Button 25 swaps single player and co-op. The toggles are flipped first so SetMultiplayer
        // sees the new state; switching to single player drops any connected session.
        if (isLinkedOnline || InputSystem.GetButtonDown(25))
        {
            bool isCoop = toggleCoop.isOn;
            toggleSingle.isOn = isCoop;
            toggleCoop.isOn = !isCoop;

            SetMultiplayer(isCoop ? 0 : 1);
        }

        // Button 24 swaps standard and challenge, only in the setup area; this sets the toggles
        // but does not call SetPlayMode.
        if (InputSystem.GetButtonDown(24) && baseMenu.IsCurrentMenuArea(levelSetupMenuArea))
        {
            if (toggleStandard.isOn)
            {
                toggleStandard.isOn = false;
                toggleChallenge.isOn = true;
            }
            else
            {
                toggleChallenge.isOn = false;
                toggleStandard.isOn = true;
            }
        }

        // In co-op, Play is shown only to the host, and only while no scene is loading, more than
        // one player is present and all are connected; single player always shows it.
        if (toggleCoop.isOn)
        {
            playButton.gameObject.SetActive(NetworkManager.IsMultiplayerAndHost && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers > 1 && NetworkManager.AllPlayersConnected);
        }
        else
        {
            playButton.gameObject.SetActive(true);
        }

        bool isLevelSelect = baseMenu.IsCurrentMenuArea("ScenarioLevelSelect");

        controllerFocused = InputSystem.ControllerFocused;

        // The choose-difficulty object is hidden only while a controller browses the level-select
        // area; the activeSelf checks keep SetActive from running every frame.
        if (!chooseDifficulty.activeSelf && (controllerFocused && !isLevelSelect || !controllerFocused))
        {
            chooseDifficulty.SetActive(true);
        }
        else if (chooseDifficulty.activeSelf && controllerFocused && isLevelSelect)
        {
            chooseDifficulty.SetActive(false);
        }

		if (controllerFocused && isLevelSelect)
        {
            float horizontalInput = InputSystem.GetAxis(14);

            // A level change fires once 0.5 s have passed since the last one, or at once when the
            // stick newly crosses 0.25. For example, holding right steps about every half second,
            // while a flick steps immediately.
            if (Time.time - lastLevelChangeTime > MinTimeBetweenLevelSelectChanges || (Mathf.Abs(horizontalInput) > 0.25f && Mathf.Abs(previousHorizontalInput) <= 0.25f))
            {
                if (horizontalInput < -0.25f)
                {
                    SelectPreviousLevel();
                }
                else if (horizontalInput > 0.25f)
                {
                    SelectNextLevel();
                }
            }

            previousHorizontalInput = horizontalInput;

            // While a controller browses levels, the bottom controls fade to 5% alpha and stop
            // taking input.
            bottomCanvasGroup.alpha = 0.05f;
            bottomCanvasGroup.interactable = false;
        }
        else
        {
            bottomCanvasGroup.alpha = 1f;
            bottomCanvasGroup.interactable = true;
            // This reset makes the first push after returning to controller browsing count as a
            // fresh crossing.
            previousHorizontalInput = 0.0f;
        }
    }

    /// <summary>
    /// Repeats Start's co-op sync each time the level-select area activates, so the layout matches
    /// the current network state.
    /// </summary>
    void LevelSelectMenuAreaActivated()
    {
        if (StartInCoop)
        {
            toggleCoop.isOn = true;
            toggleSingle.isOn = false;
        }
        else
        {
            toggleCoop.isOn = NetworkManager.IsMultiplayer;
            toggleSingle.isOn = !NetworkManager.IsMultiplayer;
        }

        SetMultiplayer(StartInCoop || NetworkManager.IsMultiplayer ? 1 : 0);
    }

    void LevelSetupMenuAreaActivated()
    {
        SetPlayMode(selectedPlayMode);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SelectPreviousLevel()
    {
        // The index is clamped rather than wrapped, so pressing past either end redraws the same
        // level without refetching the leaderboard.
        selectedLevel--;

        if (selectedLevel < 0)
        {
            selectedLevel = 0;
        }

        SetSelectedLevel();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SelectNextLevel()
    {
        selectedLevel++;

        if (selectedLevel >= levelArticles.Length)
        {
            selectedLevel = levelArticles.Length - 1;
        }

        SetSelectedLevel();
    }

    /// <summary>
    /// Shows only the selected level's article and fills up to two side previews on each side,
    /// padding past the ends with the blank sprite and disabling that side's arrow and group. With
    /// 4 levels and level 2 selected: left = 1, left2 = 0, right = 3, right2 = blank. It also hides
    /// challenge and forces standard for levels without challenge mode.
    /// </summary>
    void SetSelectedLevel()
    {
        int levelCount = levelArticles.Length;

        for (int i = 0; i < levelCount; i++)
        {
            levelArticles[i].SetActive(selectedLevel == i);
        }

        if (selectedLevel > 0)
        {
            leftArticle.sprite = levelSideArticles[selectedLevel - 1];

            if (selectedLevel > 1)
            {
                leftArticle2.sprite = levelSideArticles[selectedLevel - 2];
            }
            else
            {
                leftArticle2.sprite = blankSideArticle;
            }

            leftArticleArrow.enabled = true;
            leftArticleGroup.interactable = true;
        }
        else
        {
            leftArticleArrow.enabled = false;

            leftArticle.sprite = blankSideArticle;
            leftArticle2.sprite = blankSideArticle;

            leftArticleGroup.interactable = false;
        }

        if (selectedLevel < levelCount - 1)
        {
            rightArticle.sprite = levelSideArticles[selectedLevel + 1];

            if (selectedLevel < levelCount - 2)
            {
                rightArticle2.sprite = levelSideArticles[selectedLevel + 2];
            }
            else
            {
                rightArticle2.sprite = blankSideArticle;
            }

            rightArticleArrow.enabled = true;
            rightArticleGroup.interactable = true;
        }
        else
        {
            rightArticleArrow.enabled = false;
            rightArticle.sprite = blankSideArticle;
            rightArticle2.sprite = blankSideArticle;

            rightArticleGroup.interactable = false;
        }

        // This is stamped on every call, including clamped presses at either end, so those presses
        // also restart the 0.5 s wait.
        lastLevelChangeTime = Time.time;

        if (previouslySelectedLevel != selectedLevel)
        {
            leaderboardMenu.ShowLeaderboardForLevel(selectedLevel);
        }

        previouslySelectedLevel = selectedLevel;

        if (PaintTheTownRed.DoesLevelHaveChallengeMode(selectedLevel))
        {
            toggleChallenge.gameObject.SetActive(true);
        }
        else
        {
            toggleChallenge.gameObject.SetActive(false);
            // Forcing standard overwrites selectedPlayMode, so moving back to a challenge level
            // keeps standard until the mode is changed.
            ForceSetPlayMode(0);
        }
    }

    /// <summary>
    /// The toggles are set first because SetPlayMode only acts when the toggle for its mode is on.
    /// Any value other than 0 turns challenge on, but only 1 then applies the challenge layout.
    /// </summary>
    public void ForceSetPlayMode(int playMode)
    {
        if (playMode == 0)
        {
            toggleStandard.isOn = true;
            toggleChallenge.isOn = false;
        }
        else
        {
            toggleChallenge.isOn = true;
            toggleStandard.isOn = false;
        }

        SetPlayMode(playMode);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetPlayMode(int playMode)
    {
        // Setup-only objects are shown only while the setup area is current;
        // LevelSetupMenuAreaActivated reapplies the mode on entry so they appear then.
        bool inLevelSetup = baseMenu.IsCurrentMenuArea(levelSetupMenuArea);

        // This is stored before the toggle check, so a call whose toggle is off still changes
        // selectedPlayMode but leaves the layout as it is.
        selectedPlayMode = playMode;

        if (playMode == 0 && toggleStandard.isOn)
        {
            ObjectUtils.DeactivateGameobjects(challengeObjects);
            ObjectUtils.DeactivateGameobjects(challengeObjectsInLevelSetup);

            ObjectUtils.ActivateGameobjects(standardObjects);

            if (inLevelSetup)
            {
                ObjectUtils.ActivateGameobjects(standardObjectsInLevelSetup);
            }

            // Navigation is a struct, so it is copied, edited and assigned back for the change to
            // take effect.
            Navigation standardNavigation = playButton.navigation;
            standardNavigation.selectOnLeft = playButtonStandardLeftSelect;
            playButton.navigation = standardNavigation;
        }
        else if (playMode == 1 && toggleChallenge.isOn)
        {
            ObjectUtils.DeactivateGameobjects(standardObjects);
            ObjectUtils.DeactivateGameobjects(standardObjectsInLevelSetup);

            ObjectUtils.ActivateGameobjects(challengeObjects);

            if (inLevelSetup)
            {
                ObjectUtils.ActivateGameobjects(challengeObjectsInLevelSetup);
            }

            Navigation standardNavigation = playButton.navigation;
            standardNavigation.selectOnLeft = playButtonChallengeLeftSelect;
            playButton.navigation = standardNavigation;
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetMultiplayer(int multiplayer)
    {
        // The layout changes only when the argument matches the toggle that is on; a call whose
        // toggle is off does nothing.
        if (multiplayer == 0 && toggleSingle.isOn)
        {
            ObjectUtils.DeactivateGameobjects(coopObjects);
            multiplayerMenu.SetVisibilityOfCoopElements(false);

            ObjectUtils.ActivateGameobjects(singlePlayerObjects);

            mainLevelPanel.sizeDelta = new Vector2(MainLevelPanelWidthSP, mainLevelPanel.sizeDelta.y);

            // Leaving co-op disconnects any live session.
            if (NetworkManager.Instance.IsConnected)
            {
                Debug.Log("ScenarioMenu.SetMultiplayer disconnecting existing game session");
                NetworkManager.Instance.Disconnect();
            }
        }
        else if (multiplayer == 1 && toggleCoop.isOn)
        {
            ObjectUtils.DeactivateGameobjects(singlePlayerObjects);
            multiplayerMenu.SetVisibilityOfCoopElements(true);

            ObjectUtils.ActivateGameobjects(coopObjects);

            mainLevelPanel.sizeDelta = new Vector2(MainLevelPanelWidthMP, mainLevelPanel.sizeDelta.y);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetLeaderboardDisplayType(int blah)
    {
        // The type is read from whichever leaderboard toggle is on, and the current level's board
        // is refreshed only when SetDisplayType returns true.
        if (toggleLeaderboardGlobal.isOn)
        {
            if (leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Global))
            {
                leaderboardMenu.ShowLeaderboardForLevel(selectedLevel);
            }
        }
        else if (toggleLeaderboardFriends.isOn)
        {
            if (leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Friends))
            {
                leaderboardMenu.ShowLeaderboardForLevel(selectedLevel);
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void Play()
    {
        // Single player loads the selected level with the chosen mode. A multiplayer host always
        // passes true to SetMode and loads the level recorded for its server; multiplayer clients
        // do nothing here.
        if (!NetworkManager.IsMultiplayer)
        {
            DifficultyManager.SetMode(selectedPlayMode == 1);

            GameManager.LoadLevel(PaintTheTownRed.GetLevelName(selectedLevel), false, -1, 0);
        }
        else if (NetworkManager.IsMultiplayerAndHost)
        {
            DifficultyManager.SetMode(true);

            string levelName = ServerListManager.thisServer.levelName;
            DifficultyManager.GetMode();
            GameManager.LoadLevel(levelName, false, -1, 0);
        }
    }

    /// <summary>
    /// A selectedPlayMode of 0 gives "-Standard" and any other value gives "-Challenge".
    /// </summary>
    public string SelectedPlayModeSuffix()
    {
        if (selectedPlayMode == 0)
        {
            return "-Standard";
        }
        else
        {
            return "-Challenge";
        }
    }
}
