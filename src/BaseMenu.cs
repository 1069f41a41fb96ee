/*
 * Drives the main menu: a row of mode toggles on a left panel, a set of named menu areas that
 * controller buttons move between, a pair of background images that scroll and crossfade, and a
 * list of buttons for installed workshop levels. OnEnable enters the default area, records it as
 * the base area and hides every other area's objects. Each toggle change goes through
 * MenuOptionSelected, which reads which toggle is on, shows that mode's objects and switches area
 * through SetMenuArea. Update handles Submit/Cancel navigation, keeps controller selection alive
 * and refreshes the workshop list on a timer, whose change callback rebuilds the level buttons.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
public class BaseMenu : MonoBehaviour
{
    public string defaultMenuArea="Base";


    /// <summary>
    /// One named screen state; previous and next hold other areas' names and are looked up by
    /// SetMenuArea, so an empty name makes that direction do nothing.
    /// </summary>
    [System.Serializable]
    public class MenuArea
    {
        public string name;
        public string previous;
        public string next;
        /// <summary>
        /// Selected in the EventSystem each time SetMenuArea enters this area.
        /// </summary>
        public GameObject firstSelection;
        /// <summary>
        /// Reselected by Update whenever a controller is in use and the current selection is null
        /// or inactive.
        /// </summary>
        public GameObject onControllerSelect;
        /// <summary>
        /// When set, a UI Submit press calls NextMenuArea; the B flag below does the same for
        /// Cancel and PreviousMenuArea.
        /// </summary>
        public bool nextMenuWithA;
        public bool previousMenuWithB;
        public delegate void ActivateMenuArea();
        public delegate void DeactivateMenuArea();
        /// <summary>
        /// Activated on entering the area and deactivated on leaving it.
        /// </summary>
        public GameObject[] activateObjects;
        public ActivateMenuArea activateCallback;
        public DeactivateMenuArea deactivateCallback;
    }


    public MenuArea[] menuAreas;
    /// <summary>
    /// Null until the first SetMenuArea call; after that it only changes to an area found in
    /// menuAreas.
    /// </summary>
    private MenuArea currentMenuArea;

    /// <summary>
    /// Reset to 0 by SetMenuArea and counted up in Update; Submit/Cancel are only acted on once it
    /// exceeds MinFramesOnMenuArea.
    /// </summary>
    private int numFramesOnMenuArea = 0;
    private const int MinFramesOnMenuArea = 2;

    /// <summary>
    /// The default area captured in OnEnable; mode branches store their toggle in its
    /// firstSelection so leaving an area reselects the toggle that opened it.
    /// </summary>
    private MenuArea baseMenuArea;

    public const string ScenarioMenuAreaName = "ScenarioLevelSelect";
    public const string ArenaMenuAreaName = "ArenaFirst";
    public const string WorkshopMenuAreaName = "WorkshopFirst";

    //menu areas
    public GameObject[] scenariosObjects;
    public GameObject[] beneathObjects;
    public GameObject[] arenaObjects;
    public GameObject[] levelEditorObjects;
    public GameObject[] workshopObjects;
    public GameObject[] optionsObjects;
    public GameObject[] creditsObjects;

    //buttons
    public CanvasGroup leftPanelGroup;
    /// <summary>
    /// Fetched from the toggles in OnEnable and used by SetLeftPanelGroups to let the open mode's
    /// toggle ignore the dimmed panel alpha.
    /// </summary>
    private CanvasGroup scenariosCanvasGroup, beneathCanvasGroup, arenaCanvasGroup, levelEditorCanvasGroup, workshopCanvasGroup, optionsCanvasGroup, creditsCanvasGroup;
    public Toggle scenariosToggle;
    public Toggle beneathToggle;
    public Toggle arenaToggle;
    public Toggle levelEditorToggle;
    public Toggle workshopToggle;
    public Toggle optionsToggle;
    public Toggle creditsToggle;
    public Button quitButton;

    //background images
    public Texture2D[] backgroundImages;
    public RawImage background1;
    public RawImage background2;

    /// <summary>
    /// Last seen controller-focus state; Update compares it with InputSystem each frame to detect a
    /// switch between controller and keyboard/mouse.
    /// </summary>
    private bool controllerFocused;


    /// <summary>
    /// Static, so it keeps its value across menu instances; scenario, beneath and arena set it, the
    /// default branch resets it to -1 and the other modes leave it unchanged.
    /// </summary>
    public static int CurrentMenuGameMode = -1;

    //workshop
        private List<ulong> playedLevels; //I.D of levels
    /// <summary>
    /// Content of the workshop scroll view; its height is resized to fit the buttons in
    /// SetupLevelButtons.
    /// </summary>
    public RectTransform scrollContent;
    public GameObject templateButton;
    public Text downloadingLevelsText;

    /// <summary>
    /// Kept in fields so only the alpha changes during crossfades; image 2 starts fully
    /// transparent.
    /// </summary>
    private Color background1Colour = Color.white;
    private Color background2Colour = new Color(1, 1, 1, 0);
    public Vector3 backgroundStartPos = new Vector3(100, 0, 0);
    public Vector3 backgroundEndPos = new Vector3(-100, 0, 0);
    public float backgroundScrollTime = 10;
    public float backgroundCrossfadeTime = 3;

    /// <summary>
    /// Order matters here: SetMenuArea runs before BaseActivated is attached, so entering the base
    /// area the first time does not reset the toggles, and the base area's callback is replaced
    /// with = so re-enabling never stacks it.
    /// </summary>
    private void OnEnable()
    {
        GameManager.InMenu = true;
        controllerFocused = InputSystem.ControllerFocused;
        // Rebuilt on each enable from the saved played list; it decides which workshop titles get
        // the unplayed prefix.
        playedLevels = new List<ulong>();
        playedLevels.AddRange(JALVIRIOSteamUGC.GetPlayedLevelsArray());

        // Registered here and removed in OnDisable, so the list is only rebuilt while the menu is
        // active; the direct call fills it once straight away.
        JALVIRIOSteamUGC.RegisterSubscribedLevelChange(UpdateUGCLevelList);
        UpdateUGCLevelList();

        ObjectUtils.DeactivateGameobjects(scenariosObjects);
        ObjectUtils.DeactivateGameobjects(beneathObjects);
        ObjectUtils.DeactivateGameobjects(arenaObjects);
        ObjectUtils.DeactivateGameobjects(levelEditorObjects);
        ObjectUtils.DeactivateGameobjects(workshopObjects);
        ObjectUtils.DeactivateGameobjects(optionsObjects);
        ObjectUtils.DeactivateGameobjects(creditsObjects);

        SetMenuArea(defaultMenuArea);
        baseMenuArea = currentMenuArea;
        currentMenuArea.activateCallback = BaseActivated;
        // Hides objects of every area except the one just entered, whatever state the scene was
        // saved in.
        for (int i = 0, c = menuAreas.Length; i < c; i++)
        {
            if (menuAreas[i] != currentMenuArea)
            {
                ObjectUtils.DeactivateGameobjects(menuAreas[i].activateObjects);
            }
        }

        //controller
        if (controllerFocused && currentMenuArea.onControllerSelect != null)
        {
            EventSystem.current.SetSelectedGameObject(currentMenuArea.onControllerSelect);

        }


        scenariosCanvasGroup = scenariosToggle.GetComponent<CanvasGroup>();
        beneathCanvasGroup = beneathToggle.GetComponent<CanvasGroup>();
        arenaCanvasGroup = arenaToggle.GetComponent<CanvasGroup>();
        levelEditorCanvasGroup = levelEditorToggle.GetComponent<CanvasGroup>();
        workshopCanvasGroup = workshopToggle.GetComponent<CanvasGroup>();
        optionsCanvasGroup = optionsToggle.GetComponent<CanvasGroup>();
        creditsCanvasGroup = creditsToggle.GetComponent<CanvasGroup>();

        //join a lobby passed on the command line
        if (SteamNetworkManager.CommandLineLobbyId != SteamNetworkManager.NullID)
        {
            SteamNetworkManager.JoinLobby(SteamNetworkManager.CommandLineLobbyId);
            SteamNetworkManager.CommandLineLobbyId = SteamNetworkManager.NullID;
        }
    }

    private void OnDisable()
    {
        JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(UpdateUGCLevelList);
    }

    /// <summary>
    /// Runs as a coroutine for as long as the component is enabled, yielding one frame per step.
    /// </summary>
    IEnumerator Start()
    {
        // With the defaults (scroll 10, crossfade 3) each cycle lasts 10 seconds and the fade
        // covers its last 3.
        float crossFadeSpeed = 1.0f / backgroundCrossfadeTime;
        float scrollSpeedRecip = (1.0f / backgroundScrollTime);
        bool onImage1 = true;

        while (enabled)
        {
            bool crossfading = false;
            // t counts down from the scroll time; the fade starts once t drops below the crossfade
            // time and cT then climbs by deltaTime/3 so it reaches 1 at about the end of the
            // cycle.
            float t = backgroundScrollTime;
            float cT = 0;
            while (t > 0)
            {

                if (!crossfading)
                {
                    if (t < backgroundCrossfadeTime)
                    {
                        crossfading = true;
                    }
                }
                if (crossfading)
                {
                    cT += Time.deltaTime * crossFadeSpeed;
                    if (cT >= 1)
                    {
                        cT = 1;
                        crossfading = false;
                    }

                    // The outgoing image's alpha is sqrt(1 - cT) and the incoming one's is cT
                    // squared; at cT = 0.5 that gives about 0.71 and 0.25, so the old image stays
                    // mostly visible until late in the fade.
                    background1Colour.a = onImage1 ? Mathf.Pow((1 - cT), 0.5f) : Mathf.Pow(cT, 2);
                    background2Colour.a = !onImage1 ? Mathf.Pow((1 - cT), 0.5f) : Mathf.Pow(cT, 2);
                    background1.color = background1Colour;
                    background2.color = background2Colour;
                }
                t -= Time.deltaTime;
                if (t < 0)
                {
                    t = 0;
                }

                // a moves from the midpoint to the end and b from the start to the midpoint as t
                // falls; with start x 100 and end x -100, the current image slides from 0 to -100
                // while the next one slides from 100 to 0.
                Vector3 a = Vector3.Lerp(backgroundEndPos, backgroundStartPos, t * scrollSpeedRecip*0.5f);
                Vector3 b = Vector3.Lerp(backgroundEndPos, backgroundStartPos, t * scrollSpeedRecip*0.5f + 0.5f);
                background1.transform.localPosition = onImage1 ? a : b;
                background2.transform.localPosition = !onImage1 ? a : b;



                yield return null;
            }
            // Swap roles: the image that just faded in becomes current, fully opaque at the
            // midpoint, and the other is parked invisible at the start position for the next
            // cycle.
            onImage1 = !onImage1;

              background1Colour.a = onImage1 ? 1 : 0;
              background2Colour.a = !onImage1 ? 1 : 0;
            background1.color = background1Colour;
            background2.color = background2Colour;


            background1.transform.localPosition = onImage1 ? Vector3.Lerp(backgroundEndPos, backgroundStartPos, 0.5f): Vector3.Lerp(backgroundEndPos, backgroundStartPos, 1);
            background2.transform.localPosition = !onImage1 ? Vector3.Lerp(backgroundEndPos, backgroundStartPos, 0.5f) :Vector3.Lerp(backgroundEndPos, backgroundStartPos, 1);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A Submit or Cancel press is ignored during the first three Updates after an area change,
        // since the counter only exceeds 2 on the fourth frame; this keeps one press from moving
        // through two areas.
        if (numFramesOnMenuArea > MinFramesOnMenuArea)
        {
            if (currentMenuArea.nextMenuWithA)
            {
                if (InputSystem.GetButtonDown(InputSystem.ActionUISubmit))
                {
                    Debug.Log("NextMenuArea()");
                    NextMenuArea();
                }
            }
            if (currentMenuArea.previousMenuWithB)
            {
                if (InputSystem.GetButtonDown(InputSystem.ActionUICancel))
                {
                    PreviousMenuArea();
                }
            }
        }

        // Visibility follows the download flag every frame; the text itself is only animated while
        // the workshop area is open.
        downloadingLevelsText.enabled = JALVIRIOSteamUGC.IsDownloadingLevel;

        numFramesOnMenuArea++;
        // Only on a change of input device is the left panel restyled, not every frame.
        if (controllerFocused != InputSystem.ControllerFocused)
        {
            //controller was and now isn't, or was not but now is
            controllerFocused = InputSystem.ControllerFocused;
            SetLeftPanelGroups();

        }


        //if there is a controller selectable preference and the event system isn't reporting the correct one as selected or its not on the correct object
        if (controllerFocused && currentMenuArea.onControllerSelect != null)
        {
            // Restores a controller selection when a mouse click cleared it or the selected object
            // was hidden.
            if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.activeInHierarchy == false)
            {
                EventSystem.current.SetSelectedGameObject(currentMenuArea.onControllerSelect);
            }
        }

        //if its multiplayer and not one of the exceptions, enable the scenarios
        if (NetworkManager.IsMultiplayer)
        {
            // In multiplayer every area other than the scenario and arena ones forces the
            // scenarios toggle on, which moves the menu back to scenarios.
            if (currentMenuArea.name != ScenarioMenuAreaName && currentMenuArea.name != ArenaMenuAreaName)
            {
                scenariosToggle.isOn = true;
            }
        }


        if (IsCurrentMenuArea(WorkshopMenuAreaName))
        {
            // checkWorkshopTime starts at 1, so the first refresh comes one second after opening
            // the workshop; later refreshes come every 15 seconds while downloading, 7.5
            // otherwise.
            checkWorkshopTime -= Time.deltaTime;
            if (checkWorkshopTime < 0)
            {
                checkWorkshopTime = JALVIRIOSteamUGC.IsDownloadingLevel ? 15f : 7.5f;

                //refresh workshop on timer
                JALVIRIOSteamUGC.GetSubscribedLevels();
            }


            //animated 'downloading levels' text
            int t = Mathf.FloorToInt(Time.realtimeSinceStartup) % 3;
            if (t == 0) downloadingLevelsText.text = "Downloading levels.";
            if (t == 1) downloadingLevelsText.text = "Downloading levels..";
            if (t == 2) downloadingLevelsText.text = "Downloading levels...";
        }
    }

    /// <summary>
    /// Compares by reference, so only the same MenuArea instance matches.
    /// </summary>
    public bool IsCurrentMenuArea(MenuArea area)
    {
        return currentMenuArea == area;
    }
    /// <summary>
    /// Matches by name and is false before any area has been entered.
    /// </summary>
    public bool IsCurrentMenuArea(string name)
    {
        return currentMenuArea != null && currentMenuArea.name == name;
    }
    /// <summary>
    /// Turning the toggle on lets its change handling open the area; clearing the selection drops
    /// focus from the clicked button.
    /// </summary>
    public void SwitchToScenarios()
    {
        scenariosToggle.isOn = true;
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void SwitchToArena()
    {
        arenaToggle.isOn = true;
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Index of the mode whose objects are shown, -1 when none; compared with the toggle state so
    /// repeated calls with no change do nothing.
    /// </summary>
    int selectedIndex = -1;
    public const int ButtonIndex_Scenarios = 0;
    private const int ButtonIndex_Beneath = 1;
    public const int ButtonIndex_Arena = 2;
    private const int ButtonIndex_LevelEditor = 3;
    private const int ButtonIndex_Workshop = 4;
    private const int ButtonIndex_Options = 5;
    private const int ButtonIndex_Credits = 6;
    private const string BigButtonSound = "MenuBigButton";
    private const string ErrorSound = "MenuError";

    /// <summary>
    /// Ignores its argument and reads which toggle is on instead, so any toggle event can call it;
    /// it acts only when that index differs from selectedIndex, then hides all mode objects, plays
    /// a sound, shows the chosen mode's objects and enters its area.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void MenuOptionSelected(int index)
    {
        int n = GetSelectedToggleIndex();
        if (n != selectedIndex)
        {
            selectedIndex = n;
            HideAllMenuObjects();



            if (selectedIndex == ButtonIndex_Scenarios) //scenario
            {
                JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(scenariosObjects);
                SetMenuArea(ScenarioMenuAreaName);
                CurrentMenuGameMode = 0;
                // Stored so that going back to the base area reselects the scenarios toggle.
                baseMenuArea.firstSelection = scenariosToggle.gameObject;
            }
            else if (selectedIndex == ButtonIndex_Beneath) //beneath
            {
                JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(beneathObjects);
                SetMenuArea("BeneathFirst");
                CurrentMenuGameMode = 2;
                baseMenuArea.firstSelection = beneathToggle.gameObject;
            }
            else if (selectedIndex == ButtonIndex_Arena) //arena
            {
                JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(arenaObjects);
                SetMenuArea(ArenaMenuAreaName);
                CurrentMenuGameMode = 1;
                baseMenuArea.firstSelection = arenaToggle.gameObject;
            }
            else if (selectedIndex == ButtonIndex_LevelEditor) //level editor
            {

                //skip the user straight to the level editor screen
                GameManager.LoadLevel("LevelEditor");

                JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(levelEditorObjects);
                SetMenuArea("LevelEditorFirst");
                baseMenuArea.firstSelection = levelEditorToggle.gameObject;
            }
            else if (selectedIndex == ButtonIndex_Workshop) //workshop
            {
                JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(workshopObjects);
                SetMenuArea(WorkshopMenuAreaName);
                baseMenuArea.firstSelection = workshopToggle.gameObject;
            }
            else if (selectedIndex == ButtonIndex_Options) //options
            {
                JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(optionsObjects);
                SetMenuArea("OptionsFirst");
                baseMenuArea.firstSelection = optionsToggle.gameObject;
            }
            else if (selectedIndex == ButtonIndex_Credits) //credits
            {
                JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
                ObjectUtils.ActivateGameobjects(creditsObjects);
                SetMenuArea("CreditsFirst");
                baseMenuArea.firstSelection = creditsToggle.gameObject;
            }
            else
            {
                // Reached when every toggle is off, as happens after BaseActivated; it returns to
                // the default area.
                SetMenuArea(defaultMenuArea);
            CurrentMenuGameMode = -1;
            }

            // Restyles the panel for the new selectedIndex.
            SetLeftPanelGroups();
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    public void Quit()
    {
        JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        GameManager.Quit();
    }

    /// <summary>
    /// Checks toggles in a fixed order and returns the first that is on; -1 when none is.
    /// </summary>
    int GetSelectedToggleIndex()
    {
        if (scenariosToggle.isOn == true)
        {
            return ButtonIndex_Scenarios;
        }
        else if (beneathToggle.isOn == true)
        {
            return ButtonIndex_Beneath;
        }
        else if (arenaToggle.isOn == true)
        {
            return ButtonIndex_Arena;
        }
        else if (levelEditorToggle.isOn == true)
        {
            return ButtonIndex_LevelEditor;
        }
        else if (workshopToggle.isOn == true)
        {
            return ButtonIndex_Workshop;
        }
        else if (optionsToggle.isOn == true)
        {
            return ButtonIndex_Options;
        }
        else if (creditsToggle.isOn == true)
        {
            return ButtonIndex_Credits;
        }
        return -1;
    }

    void HideAllMenuObjects()
    {
        ObjectUtils.DeactivateGameobjects(scenariosObjects);
        ObjectUtils.DeactivateGameobjects(arenaObjects);
        ObjectUtils.DeactivateGameobjects(beneathObjects);
        ObjectUtils.DeactivateGameobjects(levelEditorObjects);
        ObjectUtils.DeactivateGameobjects(workshopObjects);
        ObjectUtils.DeactivateGameobjects(optionsObjects);
        ObjectUtils.DeactivateGameobjects(creditsObjects);
    }

    /// <summary>
    /// Moves along the area's next or previous link; an empty link name leaves the area unchanged.
    /// </summary>
    public void NextMenuArea()
    {
        SetMenuArea(currentMenuArea.next);
    }

    public void PreviousMenuArea()
    {
        SetMenuArea(currentMenuArea.previous);
    }

    /// <summary>
    /// Leaves the current area (hides its objects, runs its deactivate callback) before entering
    /// the new one, then selects its first object and only then records it as current, so callbacks
    /// still see the old area as current. A null or empty name is ignored; an unknown name logs an
    /// error and keeps the current area.
    /// </summary>
    public void SetMenuArea(string menuAreaName)
    {
        if (!string.IsNullOrEmpty(menuAreaName))
        {
            MenuArea newArea = GetMenuArea(menuAreaName);
            if (newArea != null)
            {
                //if first area (usually null)
                if (currentMenuArea != null)
                {
                    ObjectUtils.DeactivateGameobjects(currentMenuArea.activateObjects);
                    if (currentMenuArea.deactivateCallback != null)
                    {
                        currentMenuArea.deactivateCallback();
                    }
                }
                //new area
                ObjectUtils.ActivateGameobjects(newArea.activateObjects);
                if (newArea.activateCallback != null)
                {
                    newArea.activateCallback();
                }
                EventSystem.current.SetSelectedGameObject(newArea.firstSelection);

                currentMenuArea = newArea;
                // Restarts the frame gate checked in Update.
                numFramesOnMenuArea = 0;
            }
            else
            {
                Debug.LogError("Attempted to go to MenuArea that doesnt exist: " + menuAreaName);
            }
        }
    }

    /// <summary>
    /// Adds to the existing delegate rather than replacing it.
    /// </summary>
    public void AddActivateCallback(MenuArea menuArea, MenuArea.ActivateMenuArea callback)
    {
        menuArea.activateCallback += callback;
    }

    /// <summary>
    /// Linear search by name returning the first match, or null if none matches.
    /// </summary>
    public MenuArea GetMenuArea(string name)
    {
        MenuArea menuArea = null;
        for (int i = 0, c = menuAreas.Length; i < c; i++)
        {
            if (menuAreas[i].name == name)
            {
                menuArea = menuAreas[i];
                break;
            }
        }
        return menuArea;
    }

    /// <summary>
    /// Runs whenever the base area is entered after OnEnable: hides all mode objects and turns
    /// every toggle off, which makes GetSelectedToggleIndex return -1.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    void BaseActivated()
    {
        HideAllMenuObjects();
        scenariosToggle.isOn = false;
        beneathToggle.isOn = false;
        arenaToggle.isOn = false;
        levelEditorToggle.isOn = false;
        workshopToggle.isOn = false;
        optionsToggle.isOn = false;
        creditsToggle.isOn = false;

    }


    /// <summary>
    /// With a controller, the panel is dimmed to 0.2 and the open mode's toggle ignores parent
    /// groups so it alone stays at full alpha; navigation between panel buttons is off while a mode
    /// is open so focus stays inside that area. With nothing open, or with keyboard/mouse, the
    /// panel is at full alpha and navigation is automatic.
    /// </summary>
    void SetLeftPanelGroups()
    {
        if (InputSystem.ControllerFocused)
        {
            //controller mode
            leftPanelGroup.alpha = 0.2f;


            // Reset all first so that only the toggle set below stands out.
            scenariosCanvasGroup.ignoreParentGroups = false;
            beneathCanvasGroup.ignoreParentGroups = false;
            arenaCanvasGroup.ignoreParentGroups = false;
            levelEditorCanvasGroup.ignoreParentGroups = false;
            workshopCanvasGroup.ignoreParentGroups = false;
            optionsCanvasGroup.ignoreParentGroups = false;
            creditsCanvasGroup.ignoreParentGroups = false;


            // No mode open: let the controller move freely through the panel.
            if (selectedIndex == -1)
            {
                var nav = scenariosToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                scenariosToggle.navigation = nav;

                nav = beneathToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                beneathToggle.navigation = nav;

                nav = arenaToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                arenaToggle.navigation = nav;

                nav = levelEditorToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                levelEditorToggle.navigation = nav;

                nav = workshopToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                workshopToggle.navigation = nav;

                nav = optionsToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                optionsToggle.navigation = nav;

                nav = creditsToggle.navigation;
                nav.mode = Navigation.Mode.Automatic;
                creditsToggle.navigation = nav;

                nav = quitButton.navigation;
                nav.mode = Navigation.Mode.Automatic;
                quitButton.navigation = nav;
            }
            else
            {
                var nav = scenariosToggle.navigation;
                nav.mode = Navigation.Mode.None;
                scenariosToggle.navigation = nav;

                nav = beneathToggle.navigation;
                nav.mode = Navigation.Mode.None;
                beneathToggle.navigation = nav;

                nav = arenaToggle.navigation;
                nav.mode = Navigation.Mode.None;
                arenaToggle.navigation = nav;

                nav = levelEditorToggle.navigation;
                nav.mode = Navigation.Mode.None;
                levelEditorToggle.navigation = nav;

                nav = workshopToggle.navigation;
                nav.mode = Navigation.Mode.None;
                workshopToggle.navigation = nav;

                nav = optionsToggle.navigation;
                nav.mode = Navigation.Mode.None;
                optionsToggle.navigation = nav;

                nav = creditsToggle.navigation;
                nav.mode = Navigation.Mode.None;
                creditsToggle.navigation = nav;

                nav = quitButton.navigation;
                nav.mode = Navigation.Mode.None;
                quitButton.navigation = nav;
            }



                if (selectedIndex == 0) //scenario
                {
                    scenariosCanvasGroup.ignoreParentGroups = true;
                }
                else if (selectedIndex == 1) //beneath
                {
                    beneathCanvasGroup.ignoreParentGroups = true;
                }
                else if (selectedIndex == 2) //arena
                {
                    arenaCanvasGroup.ignoreParentGroups = true;
                }
                else if (selectedIndex == 3) //level editor
                {
                    levelEditorCanvasGroup.ignoreParentGroups = true;
                }
                else if (selectedIndex == 4) //workshop
                {
                    workshopCanvasGroup.ignoreParentGroups = true;
                }
                else if (selectedIndex == 5) //options
                {
                    optionsCanvasGroup.ignoreParentGroups = true;
                }
                else if (selectedIndex == 6) //credits
                {
                    creditsCanvasGroup.ignoreParentGroups = true;
                }
                else
                {
                    // No mode open, so the dimming set above is undone.
                    leftPanelGroup.alpha = 1;
                }
        }
        else
        {
            //keyboard/mouse mode
            leftPanelGroup.alpha = 1;

            var nav = scenariosToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            scenariosToggle.navigation = nav;

            nav = beneathToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            beneathToggle.navigation = nav;

            nav = arenaToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            arenaToggle.navigation = nav;

            nav = levelEditorToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            levelEditorToggle.navigation = nav;

            nav = workshopToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            workshopToggle.navigation = nav;

            nav = optionsToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            optionsToggle.navigation = nav;

            nav = creditsToggle.navigation;
            nav.mode = Navigation.Mode.Automatic;
            creditsToggle.navigation = nav;

            nav = quitButton.navigation;
            nav.mode = Navigation.Mode.Automatic;
            quitButton.navigation = nav;


            scenariosCanvasGroup.ignoreParentGroups = false;
            beneathCanvasGroup.ignoreParentGroups = false;
            arenaCanvasGroup.ignoreParentGroups = false;
            levelEditorCanvasGroup.ignoreParentGroups = false;
            workshopCanvasGroup.ignoreParentGroups = false;
            optionsCanvasGroup.ignoreParentGroups = false;
            creditsCanvasGroup.ignoreParentGroups = false;
        }
    }

    /// <summary>
    /// Opens the workshop page in the browser through GameManager.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]	
    public void ButtonOpenWorkshop()
    {
        GameManager.OpenURL("http://steamcommunity.com/app/STEAM_APP_ID/workshop/");
    }

    public GameObject[] buttons;
    /// <summary>
    /// Vertical gap between level buttons; 45 matches the per-button height used for the scroll
    /// content.
    /// </summary>
    float offsetY = -45;
    float checkWorkshopTime = 1;

    /// <summary>
    /// Builds a display name and enabled flag per installed entry, then rebuilds the buttons.
    /// Up-to-date and out-of-date levels are playable, and marked with a leading "~ " if not in the
    /// played list; missing-files and downloading levels get a translated tag and a disabled
    /// button; unavailable or non-level entries get a null name so no button is made. An available
    /// level in any other state adds no entry, so count can be below the installed total.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void UpdateUGCLevelList()
    {
        string[] levelNames = new string[JALVIRIOSteamUGC.InstalledLevels.Count];
        bool[] enableButtons = new bool[JALVIRIOSteamUGC.InstalledLevels.Count];

        int count = 0;
        for (int i = 0; i < JALVIRIOSteamUGC.InstalledLevels.Count; i++)
        {
            if (JALVIRIOSteamUGC.InstalledLevels[i].IsAvailable() && JALVIRIOSteamUGC.InstalledLevels[i].IsLevel())
            {
                if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.UpToDate || JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate)
                {
                    levelNames[count] = (playedLevels.IndexOf(JALVIRIOSteamUGC.InstalledLevels[i].publishedFileId.m_PublishedFileId) < 0 ? "~ " : "") + JALVIRIOSteamUGC.InstalledLevels[i].title;
                    enableButtons[count] = true;
                    count++;
                }
                else if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles)
                {
                    string levelName = JALVIRIOSteamUGC.InstalledLevels[i].title;
                    levelNames[count] = "[" + LocalisationManager.Translate("Level Files Missing") + "] " + levelName;
                    enableButtons[count] = false;
                    count++;
                }
                else if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.Downloading)
                {
                    string levelName = JALVIRIOSteamUGC.InstalledLevels[i].title;
                    levelNames[count] = "[" + LocalisationManager.Translate("Downloading Level") + "] " + levelName;
                    enableButtons[count] = false;
                    count++;
                }
            }
            else
            {
                levelNames[count] = null;
                enableButtons[count] = false;
                count++;
            }
        }
        SetupLevelButtons(levelNames, enableButtons, count);
    }

    /// <summary>
    /// Destroys the previous buttons and clones the template once per non-null name, stacking them
    /// 45 units apart under the template's parent. buttons is sized to count, so slots past the
    /// last made button stay null when names were skipped.
    /// </summary>
    public void SetupLevelButtons(string[] levelNames, bool[] enableButtons, int count)
    {
        //clean up buttons
        for (int i = 0; i < buttons.Length; i++)
        {
            Destroy(buttons[i]);
        }
        buttons = new GameObject[count];

        int index = 0;
        for (int i = 0; i < count; i++)
        {
            if (levelNames[i] != null)
            {
                RectTransform template = templateButton.GetComponent<RectTransform>();
                buttons[index] = Instantiate(templateButton);
                RectTransform button = buttons[index].GetComponent<RectTransform>();
                buttons[index].SetActive(true);
                buttons[index].GetComponentInChildren<Text>().text = levelNames[i];
                button.SetParent(template.parent);
                Vector2 pos = template.anchoredPosition;
                // index counts only created buttons, so gaps left by null names close up; the
                // third button (index 2) sits 90 units below the template.
                pos.y += offsetY * index;
                button.anchoredPosition = pos;
                button.sizeDelta = template.sizeDelta;
                button.right = template.right;
                button.localScale = template.localScale;




                Button b = buttons[index].GetComponent<Button>();
                b.interactable = enableButtons[i];

                Button.ButtonClickedEvent clickedEvent = new Button.ButtonClickedEvent();
                // A per-iteration copy is needed because the lambda would otherwise capture the
                // single loop variable and every button would get its final value. The value
                // passed is the position in levelNames.
                int thisI = i;
                clickedEvent.AddListener(() =>
                {
                    LoadLevel(thisI);
                });
                b.onClick = clickedEvent;


                index++;
            }
        }

        Vector2 s = scrollContent.GetComponent<RectTransform>().sizeDelta;
        // Height is 45 per button plus 20 of padding; four buttons give 200.
        s.y = index * 45 + 20;
        scrollContent.GetComponent<RectTransform>().sizeDelta = s;
    }

    /// <summary>
    /// Does nothing for entries that are missing files or downloading. Otherwise it sets up the
    /// level editor's play globals from the entry's file, rejects files whose version is 0 or above
    /// the editor's current version, records the level as played both in saved data and in
    /// GameManager's session list, and loads the play scene.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void LoadLevel(int index)
    {
        if (JALVIRIOSteamUGC.InstalledLevels[index].state != JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles && JALVIRIOSteamUGC.InstalledLevels[index].state != JALVIRIOSteamUGC.UGCInstalled.State.Downloading)
        {
            LevelEditor.TestingLevel = false;
            LevelEditor.LevelFileToPlay = JALVIRIOSteamUGC.InstalledLevels[index].levelFile;
            byte levelReleaseVersion;
            LevelEditor.LoadingLevelName = LevelEditor.GetLevelNameFromFile(LevelEditor.LevelFileToPlay, out levelReleaseVersion);
            // The title from the installed entry is what gets shown.
            LevelEditor.LoadingLevelName = JALVIRIOSteamUGC.InstalledLevels[index].title;
            if (levelReleaseVersion == 0 || levelReleaseVersion > LevelEditor.CurrentVersion)
            {
                Debug.LogError("Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of Paint the Town Red.\nCurrent Editor Version: " + LevelEditor.CurrentVersion + ", Level Editor Version: " + levelReleaseVersion);
                return;
            }
            if (LevelEditor.LevelFileToPlay != null)
            {
                Debug.Log("Setting level as played: " + JALVIRIOSteamUGC.InstalledLevels[index].title);
                JALVIRIOSteamUGC.SetLevelAsPlayed(JALVIRIOSteamUGC.InstalledLevels[index].publishedFileId.m_PublishedFileId);
                GameManager.PlayedUGCLevels.Add(JALVIRIOSteamUGC.InstalledLevels[index].publishedFileId.m_PublishedFileId);
                GameManager.LoadLevel("LevelEditorPlay");
            }
            else
            {
                Debug.LogError("Could not find subscribed level file");
            }
        }
    }
}
