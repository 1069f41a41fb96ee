/*
 * Runs a three-tab options screen whose tabs are toggles; MenuOptionSelected shows the object
 * group of whichever toggle is on and hides the rest. For controllers, menuArea 0 means focus is
 * on the tab row and 1 means focus is inside a tab. Submit moves in, Cancel moves back out or
 * returns to the base menu, and Update keeps a usable object selected. SetForMenuArea recomputes
 * toggle navigation, tab labels and the close button whenever the area, tab or input device
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsTabbedMenu : MonoBehaviour {
    public GameObject[] gameAndInputObjects;
    public GameObject[] graphicsObjects;
    public GameObject[] soundObjects;

    public Toggle toggleGameAndInput;
    public Toggle toggleGraphics;
    public Toggle toggleSound;
    
    private Text toggleGameAndInputText, toggleGraphicsText, toggleSoundText;

    public GameObject gameAndInputFirstSelect;
    public GameObject graphicsFirstSelect;
    public GameObject soundFirstSelect;

	public GameObject selectButton;
	public GameObject backButton;
	public GameObject closeButton;

	private int menuArea;
	private bool controllerFocused;

	/// <summary>
	/// Starts at -1 so that the first tab turned on always differs and is applied.
	/// </summary>
	private int selectedTab = -1;

	private BaseMenu baseMenu;

	/// <summary>
	/// Resets to the tab row with every tab off. The label texts are cached before SetForMenuArea,
	/// which uses them.
	/// </summary>
	private void OnEnable() {
		menuArea = 0;

		baseMenu = FindObjectOfType<BaseMenu>();
		
		ObjectUtils.DeactivateGameobjects(gameAndInputObjects);
		ObjectUtils.DeactivateGameobjects(graphicsObjects);
		ObjectUtils.DeactivateGameobjects(soundObjects);

		toggleGameAndInput.isOn = false;
		toggleGraphics.isOn = false;
		toggleSound.isOn = false;

		InputSystem.SelectUIObject(toggleGameAndInput.gameObject);

		toggleGameAndInputText = toggleGameAndInput.GetComponentInChildren<Text>();
		toggleGraphicsText = toggleGraphics.GetComponentInChildren<Text>();
		toggleSoundText = toggleSound.GetComponentInChildren<Text>();

		MenuOptionSelected(-1);

		controllerFocused = InputSystem.ControllerFocused;

		SetForMenuArea();
	}

	private void Update() {
		if (InputSystem.GetButtonDown(InputSystem.ActionUISubmit)) {
			// Submit only moves focus from the tab row into the tab; going back is done by
			// Cancel while the back button shows.
			if (menuArea == 0) {
				menuArea = 1;
				SetForMenuArea();
				Debug.Log("Update()");
			}
		}
		else if (backButton.activeInHierarchy && InputSystem.GetButtonDown(InputSystem.ActionUICancel)) {
			// Leaving a tab reselects its toggle for the controller, then turns every toggle off
			// so the row starts fresh.
			if (menuArea == 1) {
				menuArea = 0;
				if (toggleGameAndInput.isOn) {
					InputSystem.SelectUIObject(toggleGameAndInput.gameObject);
				}
				else if (toggleGraphics.isOn) {
					InputSystem.SelectUIObject(toggleGraphics.gameObject);
				}
				else {
					InputSystem.SelectUIObject(toggleSound.gameObject);
				}
				toggleGameAndInput.isOn = false;
				toggleGraphics.isOn = false;
				toggleSound.isOn = false;
				SetForMenuArea();
			} else
			if (baseMenu != null) {
				baseMenu.SetMenuArea("Base");
			}
		}
		
		// Switching between controller and mouse redoes navigation and label state.
		if (controllerFocused != InputSystem.ControllerFocused) {
			controllerFocused = InputSystem.ControllerFocused;
			SetForMenuArea();
		}
		
		if (controllerFocused) {
			// With a controller, reselects when nothing usable is selected or focus is still on a
			// toggle inside a tab. The target is the first toggle on the row, or the open tab's
			// first control.
			if (InputSystem.SelectedUIObject() == null || !InputSystem.SelectedUIObject().activeInHierarchy ||
				(menuArea == 1 && (InputSystem.SelectedUIObject() == toggleGameAndInput.gameObject ||
					InputSystem.SelectedUIObject() == toggleGraphics.gameObject || InputSystem.SelectedUIObject() == toggleSound.gameObject))) {
				if (menuArea == 0) {
					InputSystem.SelectUIObject(toggleGameAndInput.gameObject);
				}
				else {
					if (toggleGameAndInput.isOn) {
						InputSystem.SelectUIObject(gameAndInputFirstSelect);
					}
					else if (toggleGraphics.isOn) {
						InputSystem.SelectUIObject(graphicsFirstSelect);
					}
					else if (toggleSound.isOn) {
						InputSystem.SelectUIObject(soundFirstSelect);
					}
				}
			}
		}
		else {
			// In mouse mode on the tab row, selection is cleared so no toggle stays highlighted.
			if (menuArea == 0) {
				if (InputSystem.SelectedUIObject() != null) {
					InputSystem.SelectUIObject(null);
				}
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void MenuOptionSelected(int index) {
		int selectedToggleIndex = GetSelectedToggleIndex();
		if (selectedToggleIndex == selectedTab) {
			return;
		}
		
		selectedTab = selectedToggleIndex;

		if (selectedTab == 0) {
			ObjectUtils.DeactivateGameobjects(graphicsObjects);
			ObjectUtils.DeactivateGameobjects(soundObjects);
			ObjectUtils.ActivateGameobjects(gameAndInputObjects);
		}
		else if (selectedTab == 1) {
			ObjectUtils.DeactivateGameobjects(gameAndInputObjects);   
			ObjectUtils.DeactivateGameobjects(soundObjects);
			ObjectUtils.ActivateGameobjects(graphicsObjects);
		}
		else if (selectedTab == 2) {
			ObjectUtils.DeactivateGameobjects(gameAndInputObjects);
			ObjectUtils.DeactivateGameobjects(graphicsObjects);
			ObjectUtils.ActivateGameobjects(soundObjects);
		}
		else {
			ObjectUtils.DeactivateGameobjects(gameAndInputObjects);
			ObjectUtils.DeactivateGameobjects(graphicsObjects);
			ObjectUtils.DeactivateGameobjects(soundObjects);
		}

		SetForMenuArea();
	}

	/// <summary>
	/// When several toggles are on, the first one in this order wins; -1 means none is on.
	/// </summary>
	private int GetSelectedToggleIndex() {
		if (toggleGameAndInput.isOn) {
			return 0;
		}

		if (toggleGraphics.isOn) {
			return 1;
		}

		if (toggleSound.isOn) {
			return 2;
		}
		return -1;
	}

	/// <summary>
	/// Inside a tab with a controller, toggle navigation is turned off so movement cannot escape
	/// through the tab row, and only the open tab's label shows. The close button appears only in
	/// mouse mode.
	/// </summary>
	private void SetForMenuArea() {
		if (controllerFocused) {
			if (menuArea == 0) {
				SetToggleNavigation(UnityEngine.UI.Navigation.Mode.Automatic);
				toggleGameAndInputText.enabled = true;
				toggleGraphicsText.enabled = true;
				toggleSoundText.enabled = true;
			}
			else {
				SetToggleNavigation(UnityEngine.UI.Navigation.Mode.None);
				toggleGameAndInputText.enabled = toggleGameAndInput.isOn;
				toggleGraphicsText.enabled = toggleGraphics.isOn;
				toggleSoundText.enabled = toggleSound.isOn;
			}
			closeButton.SetActive(false);
		}
		else {
			SetToggleNavigation(UnityEngine.UI.Navigation.Mode.Automatic);
			toggleGameAndInputText.enabled = true;
			toggleGraphicsText.enabled = true;
			toggleSoundText.enabled = true;

			closeButton.SetActive(true);
		}
	}

	/// <summary>
	/// Navigation is a struct, so each one is copied, changed and assigned back.
	/// </summary>
	private void SetToggleNavigation(UnityEngine.UI.Navigation.Mode navMode) {
		Navigation nav = toggleGameAndInput.navigation;
		nav.mode = navMode;
		toggleGameAndInput.navigation = nav;
		nav = toggleGraphics.navigation;
		nav.mode = navMode;
		toggleGraphics.navigation = nav;
		nav = toggleSound.navigation;
		nav.mode = navMode;
		toggleSound.navigation = nav;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void CloseMenu() {
		// Without a base menu, this closes through the parent settings UI instead.
		if (baseMenu != null) {
			baseMenu.SetMenuArea(baseMenu.defaultMenuArea);
		}
		else {
			GetComponentInParent<SettingsUI>().CloseSettings();
		}
	}
}
