/*
 * Drives the level editor's on-screen interface from the editor's current state. OnEnable
 * publishes the component as the static Instance that Start and Update call back through, captures
 * the message colours and fills the three music dropdowns; Start wires input validation and the
 * remaining menus. Each Update decides whether the mouse is over the menu overlay or any visible
 * obscuring panel, keeps the move/rotate/scale toggles in step with the active gizmo, shows the
 * group, ungroup and door-type controls, and turns number keys and Tab into mode changes.
 * LateUpdate fades error and warning messages and shows or hides the prefab save button and the
 * properties window. The Update*Properties methods copy the selected object's data into the
 * property fields while UpdatingProperties is true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

using Rewired;
using Pathfinding;

public partial class LevelEditorUI : MonoBehaviour
{
	/// <summary>
	/// UpdateInfoTexts compares message text against this value, so a message counts as showing
	/// only while its text is non-empty.
	/// </summary>
	const string EmptyString = "";
	/// <summary>
	/// Alpha drops by deltaTime times this value each frame, so a warning at alpha 1 fades out in
	/// about 1 / 0.7 ≈ 1.43 seconds.
	/// </summary>
	const float WarningTextFadeSpeed = 0.7f;
	const float ErrorTextFadeSpeed = 0.7f;
	/// <summary>
	/// {0} is wrapped in parentheses and followed by {1}; the trailing spaces are part of every
	/// formatted entry.
	/// </summary>
	const string ModiferKeyTextFormatUnselected = "({0}) {1}                    ";
	/// <summary>
	/// Matches the unselected format but wraps the whole entry in a red rich-text colour tag.
	/// </summary>
	const string ModiferKeyTextFormatSelected = "<color=red>({0}) {1}                    </color>";

	public Button mainButtonRooms;
	public Button mainButtonProps;
	public Button mainButtonCharacters;
	public Button mainButtonLogic;
	public Button mainButtonPlatforms;
	public Button mainButtonStairs;

	public CanvasGroup subButtonsGroupRooms;
	public Button subButtonAddRooms;
	public Button subButtonEditRooms;
	public Button subButtonPaintRooms;

	public CanvasGroup subButtonsGroupPlatforms;
	public Button subButtonAddPlatforms;
	public Button subButtonEditPlatforms;
	public Button subButtonPaintPlatforms;

	public CanvasGroup subButtonsGroupStairs;
	public Button subButtonAddStairs;
	public Button subButtonEditStairs;
	public Button subButtonPaintStairs;

	public CanvasGroup subButtonsGroupLogic;
	public Button subButtonAddZone;
	public Button subButtonEditLogic;

	public Text modifierKeysText;
	public Text deselectText;
	public Text camHelpIsoText;
	public Text camHelpFreeText;
	public Text unsavedChangesText;
	public Text infoText;
	public Text warningText;
	public Text errorText;

	/// <summary>
	/// Working copies of the text colours. Their alpha is lowered each frame and then written back
	/// to the Text components.
	/// </summary>
	Color warningTextColour;
	Color errorTextColour;

	public Texture2D cursorAdd;
	public Texture2D cursorSubtract;
	public Texture2D cursorDelete;

	public InputField levelName;
	public InputField ambientRed;
	public InputField ambientGreen;
	public InputField ambientBlue;
	public InputField fogRed;
	public InputField fogGreen;
	public InputField fogBlue;
	public InputField propDuplicationOffsetX;
	public InputField propDuplicationOffsetY;
	public InputField propDuplicationOffsetZ;
	
	public Dropdown preCombatMusic;
	public Dropdown combatMusic;
	public Dropdown victoryMusic;
	
	public Dropdown playerTextureDropdown;
	
	public Toggle gameModeAllKill;
	public Toggle gameModeEndZone;
	public Toggle gameModeFriendsTurn;
	public Toggle gameModePlayerFallDamage;
	public Toggle gameModeEnemyFallDamage;
	public Toggle toggleNavmesh;
	public Toggle hideWalls;
	public Toggle changeCameraMode;

	public InputField prefabNameField;
	public GameObject prefabSaveButton;
	public InputField loadSearch;
	public GameObject ungroupButton;
	public GameObject groupButton;
	
	public CanvasGroup gizmosCanvasGroup;
	public Toggle toggleMove;
	public Toggle toggleRotate;
	public Toggle toggleScale;

	public LevelEditorCustomTextureMenu customTextureMenu;
	public LevelEditorCustomMusicMenu customMusicMenu;

	public RoomProperties roomProperties;
	public PlatformProperties platformProperties;
	public ZoneProperties zoneProperties;
	public LogicPropProperties logicPropProperties;
	public StairsProperties stairsProperties;
	public ObjectProperties objectProperties;
	public WeaponProperties weaponProperties;
	public CharacterProperties characterProperties;
	public CanvasGroup propertiesWindow;
	public CanvasGroup roomPropertiesGroup;
	public CanvasGroup generalObjectPropertiesGroup;
	public CanvasGroup weaponPropertiesGroup;
	public CanvasGroup propPropertiesGroup;
	public CanvasGroup characterPropertiesGroup;
	public CanvasGroup logicPropertiesGroup;
	public CanvasGroup platformPropertiesGroup;
	public CanvasGroup stairsPropertiesGroup;
	public CanvasGroup logicPropertiesGroupZones;
	public CanvasGroup logicPropertiesGroupProps;
	public CanvasGroup logicPropertiesGroupWaypoints;

	public LevelEditorSelector selectorWindow;

	public GameObject menuOverlay;
	public GameObject playOverlayPanel;
	public GameObject uploadOverlayPanel;
	public GameObject saveOverlayPanel;
	public GameObject loadOverlayPanel;
	public GameObject settingsOverlayPanel;
	public GameObject customAppearancesOverlayPanel;
	public GameObject customMusicOverlayPanel;
	public GameObject quitOverlayPanel;
	public GameObject uploadedOverlayPanel;
	public GameObject uploadedFailedOverlayPanel;
	public GameObject uploadingOverlayPanel;
	public GameObject updateOverlayPanel;
	public GameObject savePrefabOverlayPanel;

	public GameObject playCombatMusicButton;
	public GameObject stopCombatMusicButton;
	public GameObject playPreCombatMusicButton;
	public GameObject stopPreCombatMusicButton;
	public GameObject playVictoryMusicButton;
	public GameObject stopVictoryMusicButton;

	/// <summary>
	/// In Update, any group here with alpha above zero whose screen rectangle holds the mouse marks
	/// the mouse as obscured for that frame.
	/// </summary>
	public CanvasGroup[] mouseObscuringUI;

	public RectTransform weaponCustomFieldsParent;
	public RectTransform propCustomFieldsParent;

	public GameObject prefabCustomBool;
	public GameObject prefabCustomField;
	public GameObject prefabCustomSlider;
	public GameObject prefabCustomDropdown;
	public GameObject prefabCustomString;

	public LevelEditorLoadUI loadUI;
        
	public static LevelEditorUI Instance;

	/// <summary>
	/// Letters, digits, underscore, hyphen and round brackets only.
	/// </summary>
	public const string ValidPrefabNameChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_-()";

	/// <summary>
	/// Runs before Start, so Instance is set by the time Start and Update call through it.
	/// SetupMusicForLists reads LevelEditor.Instance, so the editor has to exist when this
	/// component is enabled.
	/// </summary>
	void OnEnable()
	{
		Instance = this;

		// Color is a struct, so these are copies; zeroing their alpha leaves the Text components'
		// own colours untouched until UpdateInfoTexts writes the copies back.
		warningTextColour = warningText.color;
		errorTextColour = errorText.color;
		warningTextColour.a = 0.0f;
		errorTextColour.a = 0.0f;

		// The combat and pre-combat music controls are reset to their play state and the menu
		// overlay is hidden on each enable.
		playCombatMusicButton.SetActive( true );
		stopCombatMusicButton.SetActive( false );
		playPreCombatMusicButton.SetActive( true );
		stopPreCombatMusicButton.SetActive( false );
		menuOverlay.SetActive( false );

		SetupMusicForLists();
	}

	void OnDestroy()
	{
		Instance = null;
	}

	void Start()
	{
		// Sets up the mode buttons before the validators and menus are wired.
		Instance.SetButtonsForMode();

		// The delegate ignores the current text and the insert position and passes only the typed
		// character on. The character LevelNameValidate returns is the one the field inserts.
		levelName.onValidateInput += delegate (string input, int charIndex, char addedChar)
		{
			return LevelNameValidate(addedChar);
		};

		prefabNameField.onValidateInput += delegate (string input, int charIndex, char addedChar)
		{
			return PrefabNameValidate(addedChar);
		};

		FillEnemyDropdowns();

		SetupLoadUIButtons();
	}

	void Update()
	{
		// Flips y so it is measured from the top of the screen. With a height of 1080, a mouse y
		// of 100 becomes 980. The panel rectangles below are tested against this flipped point.
		Vector3 Mouse = Input.mousePosition;
		Mouse.y = Screen.height - Mouse.y;
		MenuOverlayActive = menuOverlay.activeInHierarchy;

		// When the menu overlay is open, the mouse counts as obscured without testing any panel,
		// and the controller cancel check is skipped.
		bool mouseObscured = MenuOverlayActive;

		if (!mouseObscured)
		{
			if (InputSystem.ControllerFocused)
			{
				if (InputSystem.GetButtonDown(InputSystem.ActionUICancel))
				{
					ButtonQuit();
				}
			}

			// Stops at the first visible panel that contains the mouse, because one hit is enough.
			for (int index = 0; index < mouseObscuringUI.Length; index++)
			{
				if (mouseObscuringUI[index].alpha > 0.0f)
				{
					if (InputSystem.RectTransformToScreenSpace( mouseObscuringUI[index].GetComponent<RectTransform>() ).Contains(Mouse))
					{
						mouseObscured = true;
						break;
					}
				}
			}
		}

		MouseObscured = mouseObscured;

		unsavedChangesText.enabled = LevelEditor.UnsavedChanges;
		
		// The gizmo toggles show only while at least one object is selected. Checking interactable
		// first means the group is rewritten only when its state flips, not every frame.
		if (RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects != 0)
		{
			if (!gizmosCanvasGroup.interactable)
			{
				gizmosCanvasGroup.alpha = 1.0f;
				gizmosCanvasGroup.interactable = true;
				gizmosCanvasGroup.blocksRaycasts = true;
			}

			bool wantMove = RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType == RTEditor.GizmoType.Translation;
			bool wantRotate = RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType == RTEditor.GizmoType.Rotation;

			bool wantScale = RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType == RTEditor.GizmoType.Scale;
			// The scale toggle is kept hidden while scaling is unavailable.
			var canToggleScale = LevelEditor.Instance.CanUseScale();
			if(!canToggleScale && toggleScale.gameObject.activeSelf)
            {
				//We don't want the scale toggle accessible if it doens't work, so only allow the toggle if it can be toggled, reverse it if it currently shouldn't be toggled whilst it is.
				toggleScale.gameObject.SetActive(false);
            }
			else if(canToggleScale && !toggleScale.gameObject.activeSelf)
            {
				toggleScale.gameObject.SetActive(true);
			}
			// A scale gizmo that cannot be used is shown as Move, so the toggles never show an
			// unusable mode.
			if (wantScale && !canToggleScale)
			{
				wantScale = false;
				wantMove = true;
			}

			// At most one branch runs, and only when the wanted toggle is off. Each change
			// therefore happens once and leaves exactly one toggle on; after that the toggles are
			// left alone.
			if (wantMove && !toggleMove.isOn)
			{
				toggleMove.isOn = true;
				toggleRotate.isOn = false;
				toggleScale.isOn = false;
			}
			else if (wantRotate && !toggleRotate.isOn)
			{
				toggleMove.isOn = false;
				toggleRotate.isOn = true;
				toggleScale.isOn = false;
			}
			else if (wantScale && !toggleScale.isOn)
			{
				toggleMove.isOn = false;
				toggleRotate.isOn = false;
				toggleScale.isOn = true;
			}
		}
		else
		{
			if (gizmosCanvasGroup.interactable)
			{
				gizmosCanvasGroup.alpha = 0.0f;
				gizmosCanvasGroup.interactable = false;
				gizmosCanvasGroup.blocksRaycasts = false;
			}
		}

		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
		{
			if (generalObjectPropertiesGroup.interactable)	//really just checking for whether we have selectedProp
			{
				// When a prop and a weapon are both selected, neither flag is true, and the weapon
				// group then shows only if multipleWeapons is set.
				bool weaponVisible = LevelEditor.Instance.HasSelectedWeapon() && !LevelEditor.Instance.HasSelectedProp();
				bool propVisible = LevelEditor.Instance.HasSelectedProp() && !LevelEditor.Instance.HasSelectedWeapon();

				// Groups are rewritten only when their state disagrees with the selection. For
				// example, if a single weapon is selected while the weapon group is hidden, the
				// weapon group is shown and the prop group hidden.
				if  ((LevelEditor.Instance.multipleWeapons != weaponPropertiesGroup.interactable) || (weaponVisible && !weaponPropertiesGroup.interactable) || (propVisible && !propPropertiesGroup.interactable))
				{
					weaponPropertiesGroup.alpha = (LevelEditor.Instance.multipleWeapons || weaponVisible) ? 1.0f : 0.0f;
					weaponPropertiesGroup.blocksRaycasts = (LevelEditor.Instance.multipleWeapons || weaponVisible);
					weaponPropertiesGroup.interactable = (LevelEditor.Instance.multipleWeapons || weaponVisible);

					propPropertiesGroup.alpha = (propVisible) ? 1.0f : 0.0f;
					propPropertiesGroup.blocksRaycasts = (propVisible);
					propPropertiesGroup.interactable = (propVisible);
				}
			}

			// Ungroup appears only for a single selected prop that is a parent. Otherwise Group
			// appears only when several props are selected.
			if (!LevelEditor.Instance.multipleProps && LevelEditor.Instance.selectedProp != null && LevelEditor.Instance.selectedProp.isParent)
			{
				ungroupButton.SetActive(true);
				groupButton.SetActive(false);
			}
			else
			{
				ungroupButton.SetActive(false);
				groupButton.SetActive(LevelEditor.Instance.multipleProps);
			}
		}
		else
		{
			ungroupButton.SetActive(false);
			groupButton.SetActive(false);
		}
		
		// Keys 1 to 6 switch the main mode, but not while an input field has focus or the menu
		// overlay is open.
		if (!Instance.IsUIFocused() && !MenuOverlayActive)
		{
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				ButtonMainEditRooms();
			}
			if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				ButtonMainEditProps();
			}
			if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				ButtonMainEditCharacters();
			}
			if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				ButtonMainEditLogic();
			}
			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				ButtonMainEditPlatforms();
			}
			if (Input.GetKeyDown(KeyCode.Alpha6))
			{
				ButtonMainEditStairs();
			}
		}

		// Tab cycles Paint → Add → Edit → Paint. Platforms and Stairs use the room sub-modes for
		// this too. The else-if chain makes one press advance exactly one step.
		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms || LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms || LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)	//these main modes have the paint functionality
		{
			if (!MenuOverlayActive)
			{
				if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms && Input.GetKeyDown(KeyCode.Tab))
				{
					ButtonSubAddRooms();
				}
				else if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms && Input.GetKeyDown(KeyCode.Tab))
				{
					ButtonSubEditRooms();
				}
				else if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms && Input.GetKeyDown(KeyCode.Tab))
				{
					ButtonSubPaintRooms();
				}
			}
			
			// In paint mode, the selector window opens once a room, platform or stairs is
			// selected.
			if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms && !selectorWindow.showing)
			{
				if (LevelEditor.Instance.selectedRoom || LevelEditor.Instance.selectedPlatform || LevelEditor.Instance.selectedStairs)
				{
					selectorWindow.Show();
				}
			}

			if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms && LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms)
			{
				bool hasSelectedWall = LevelEditor.Instance.selectedRoom && LevelEditor.Instance.selectedRoom.HasSelectedWall();
				if (hasSelectedWall)
				{
					UGCLevel.WallConnection wall = LevelEditor.Instance.selectedRoom.GetSelectedWall();
					byte doorType = LevelEditor.Instance.selectedRoom.GetDoorTypeOfSelectedWall(true);

					// Setting a dropdown's value raises its change event, so it is written only
					// when it differs from the selected wall's door type.
					if (roomProperties.doorTypes.value != doorType)
					{
						roomProperties.doorTypes.value = doorType;
					}
					
					// Only the four single-door types get single-door options; any other type
					// except none gets double-door options. This runs only while the selector is
					// closed, so the door prop is selected once per opening and not every frame.
					if(!selectorWindow.showing && doorType != UGCLevel.WallConnection.DoorType_None)
					{
						if(doorType == UGCLevel.WallConnection.DoorType_Single ||
							doorType == UGCLevel.WallConnection.DoorType_SingleRedKey ||
							doorType == UGCLevel.WallConnection.DoorType_SingleBlueKey ||
							doorType == UGCLevel.WallConnection.DoorType_SingleYellowKey)
						{
							LevelEditor.Instance.ShowSingleDoorOptions();
						}
                        else
                        {
							LevelEditor.Instance.ShowDoubleDoorOptions();
						}
						selectorWindow.Select(wall.doorProp, false);
						selectorWindow.Show();
					}
				}
				else
				{
					// With no wall selected, an open selector is closed.
					if (selectorWindow.showing)
					{
						selectorWindow.Hide();
					}
				}
				

				// The door-type group is visible exactly when a wall is selected, and it is
				// written only when that changes.
				if (roomProperties.doorTypesGroup.interactable != hasSelectedWall)
				{
					roomProperties.doorTypesGroup.alpha = hasSelectedWall ? 1.0f : 0.0f;
					roomProperties.doorTypesGroup.interactable = hasSelectedWall;
					roomProperties.doorTypesGroup.blocksRaycasts = hasSelectedWall;
				}
			}
			else
			{
				if (roomProperties.doorTypesGroup.interactable)
				{
					roomProperties.doorTypesGroup.alpha = 0.0f;
					roomProperties.doorTypesGroup.interactable = false;
					roomProperties.doorTypesGroup.blocksRaycasts = false;
				}
			}
		}
		else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic)
		{
			// In Logic mode, Tab alternates between the zone-adding and editing sub-modes.
			if (!MenuOverlayActive)
			{
				if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms && Input.GetKeyDown(KeyCode.Tab))
				{
					ButtonSubAddZone();
				}
				else if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms && Input.GetKeyDown(KeyCode.Tab))
				{
					ButtonSubEditLogic();
				}
			}
		}
	}

	/// <summary>
	/// Runs after every Update, so it sees the selection and mode changes made this frame.
	/// </summary>
	void LateUpdate()
	{
		UpdateInfoTexts();
		SetModifierText();

		// The active state is written only when it differs from what is wanted.
		bool showPrefabSave = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props && LevelEditor.Instance.HasSelectedObject();
		if( showPrefabSave != prefabSaveButton.activeSelf )
		{
			prefabSaveButton.SetActive( showPrefabSave );
		}

		DrawNavMesh = toggleNavmesh.isOn;

		// The properties window shows when the current main mode has a selection it can edit. Its
		// blocksRaycasts flag serves as the shown/hidden state, so it is rewritten only on a
		// change.
		if ((LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms && LevelEditor.Instance.selectedRoom) ||
			(LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms && LevelEditor.Instance.selectedPlatform) ||
			(LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic && (LevelEditor.Instance.selectedZone || LevelEditor.Instance.HasSelectedProp())) ||
			(LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs && LevelEditor.Instance.selectedStairs) ||
			(LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters && LevelEditor.Instance.selectedCharacter) ||
			(LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props && (LevelEditor.Instance.HasSelectedProp() || LevelEditor.Instance.HasSelectedWeapon() || LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)))
		{
			if (!propertiesWindow.blocksRaycasts)
			{
				propertiesWindow.alpha = 1.0f;
				propertiesWindow.interactable = true;
				propertiesWindow.blocksRaycasts = true;
			}
		}
		else
		{
			if (propertiesWindow.blocksRaycasts)
			{
				propertiesWindow.alpha = 0.0f;
				propertiesWindow.interactable = false;
				propertiesWindow.blocksRaycasts = false;
			}
		}
	}

	/// <summary>
	/// True while the menu overlay is open or any input field has focus. Update uses this to ignore
	/// the number-key shortcuts.
	/// </summary>
	public bool IsUIFocused()
	{
		return menuOverlay.activeInHierarchy || InputSystem.IsAnInputFieldFocused();
	}

	/// <summary>
	/// Builds one name list that is shared by all three dropdowns. CustomMusicListIndicies maps a
	/// dropdown position to a music id, and CustomMusicListIndiciesMap maps the id back to its
	/// position. Built-in tracks use their index as the id, and custom slots use 100 + slot. For
	/// example, with three built-in names and custom slots 0 and 5 filled, positions 0–4 hold ids
	/// 0, 1, 2, 100, 105, and the map gives [105] = 4.
	/// </summary>
	public void SetupMusicForLists()
	{
		// Clearing first lets this run again without duplicating entries.
		CustomMusicListIndicies.Clear();
		CustomMusicListIndiciesMap.Clear();
		preCombatMusic.ClearOptions();
		combatMusic.ClearOptions();
		victoryMusic.ClearOptions();
		MusicNamesForDropdowns.Clear();

		string[] builtInMusicNames = LevelEditor.Instance.music.names;
		for (int i = 0; i < builtInMusicNames.Length; i++)
		{
			CustomMusicListIndiciesMap[i] = MusicNamesForDropdowns.Count;
			MusicNamesForDropdowns.Add(builtInMusicNames[i]);
			CustomMusicListIndicies.Add(i);
		}

		// Scans 56 custom slots. Empty slots are skipped, so dropdown positions stay contiguous
		// while the ids keep their gaps.
		for (int i = 0; i < 56; i++)
		{
			if (!string.IsNullOrEmpty(LevelEditor.CustomMusicNames[i]))
			{
				CustomMusicListIndiciesMap[100 + i] = MusicNamesForDropdowns.Count;
				MusicNamesForDropdowns.Add(LevelEditor.CustomMusicNames[i]);
				CustomMusicListIndicies.Add(100 + i);
			}
		}
		
		// The same list goes to all three dropdowns, so one position means the same track in each.
		preCombatMusic.AddOptions(MusicNamesForDropdowns);
		combatMusic.AddOptions(MusicNamesForDropdowns);
		victoryMusic.AddOptions(MusicNamesForDropdowns);
	}

	//warning: doesn't actually update the level itself, this only updates the text in the ui
	[Beebyte.Obfuscator.SkipRename]
	public void UpdateLevelInfo()
	{
		levelName.text = LevelEditor.Instance.ugcLevel.levelName;
	}
	
	/// <summary>
	/// Shows one message at a time, in the order error, warning, info. A message fades until its
	/// alpha reaches zero, and then its text is cleared, which lets the next tier show on the
	/// following frame.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	void UpdateInfoTexts()
	{
		if (errorText.text != EmptyString)
		{
			errorTextColour.a -= Time.deltaTime * ErrorTextFadeSpeed;

			infoText.enabled = false;
			warningText.enabled = false;
			errorText.enabled = true;

			// The warning keeps fading while the error hides it, so it can expire before the error
			// does.
			if (warningText.text != EmptyString)
			{
				warningTextColour.a -= Time.deltaTime * WarningTextFadeSpeed;
			}

			// Clamps the alpha at zero and clears the text, which ends this tier.
			if (errorTextColour.a <= 0.0f)
			{
				errorTextColour.a = 0.0f;
				errorText.text = EmptyString;
			}

			errorText.color = errorTextColour;
		}
		else if (warningText.text != EmptyString)
		{
			warningTextColour.a -= Time.deltaTime * WarningTextFadeSpeed;

			infoText.enabled = false;
			warningText.enabled = true;
			errorText.enabled = false;

			if (warningTextColour.a <= 0.0f)
			{
				warningTextColour.a = 0.0f;
				warningText.text = EmptyString;
			}

			warningText.color = warningTextColour;
		}
		else
		{
			// Info text shows only on a frame where infoTextFrame equals the current frame count,
			// so it has to be refreshed every frame to stay visible.
			if (infoTextFrame == Time.frameCount)
			{
				infoText.enabled = true;
				warningText.enabled = false;
				errorText.enabled = false;
			}
			else
			{
				infoText.enabled = false;
				warningText.enabled = false;
				errorText.enabled = false;
			}
		}
	}

	/// <summary>
	/// Used when a value's text contains "e" (exponent form). The value is first rounded to five
	/// decimals; if it is still in exponent form, it is rounded to a whole number. For example, if
	/// 1.2e-07 is formatted with an "e", then 1.2e-07 × 100000 = 0.012 rounds to 0, and the result
	/// is "0".
	/// </summary>
	public static string SanitizeFloatToString(float val)
	{
		string str = FloatToString(val);

		if (str.Contains("e"))
		{
			val = Mathf.Round(val * 100000.0f) / 100000.0f;
			str = FloatToString(val);
		}

		if (str.Contains("e"))
		{
			val = Mathf.Round(val);
			str = FloatToString(val);
		}

		return str;
	}

	/// <summary>
	/// Applies only the five-decimal rounding step and returns the number rather than text. Unlike
	/// the string version, it has no whole-number fallback.
	/// </summary>
	public static float SanitizeFloat(float val)
	{

		if (FloatToString(val).Contains("e"))
		{
			val = Mathf.Round(val * 100000.0f) / 100000.0f;
		}

		return val;
	}

	/// <summary>
	/// Needs a selected room. UpdatingProperties stays true for all the field writes below and is
	/// cleared after the last one.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public void UpdateRoomProperties()
	{
		UpdatingProperties = true;

		string height = SanitizeFloatToString(LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight);
		string yPos = SanitizeFloatToString(LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition);
		roomProperties.ceiling.isOn = LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveCeiling;
		roomProperties.floor.isOn = LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveFloor;
		// Show-ceiling is on only when the room has a ceiling and its ceiling backfaces are on.
		roomProperties.showCeiling.isOn = (LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveCeiling && LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnCeiling);
		roomProperties.allowIntersects.isOn = LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnWalls;
		// The UV scales go through FloatToString directly; only height and y position are
		// sanitized.
		roomProperties.floorUV.text = FloatToString(LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleFloor);
		roomProperties.wallsUV.text = FloatToString(LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleWalls);
		roomProperties.ceilingUV.text = FloatToString(LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleCeiling);
		roomProperties.wallHeight.text = height;
		roomProperties.yPosition.text = yPos;

		UpdatingProperties = false;
	}

	/// <summary>
	/// Needs a selected platform and follows the same flag pattern as the room version.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public void UpdatePlatformProperties()
	{
		UpdatingProperties = true;

		string height = SanitizeFloatToString(LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight);
		string yPos = SanitizeFloatToString(LevelEditor.Instance.selectedPlatform.roomInfo.yPosition);
		platformProperties.floorUV.text = FloatToString(LevelEditor.Instance.selectedPlatform.roomInfo.uvScaleFloor);
		platformProperties.wallsUV.text = FloatToString(LevelEditor.Instance.selectedPlatform.roomInfo.uvScaleWalls);
		platformProperties.ceilingUV.text = FloatToString(LevelEditor.Instance.selectedPlatform.roomInfo.uvScaleCeiling);
		platformProperties.height.text = height;
		platformProperties.yPosition.text = yPos;

		UpdatingProperties = false;
	}

	/// <summary>
	/// Needs a selected zone. It shows only the zone group and hides the prop and waypoint groups.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public void UpdateZoneProperties()
	{
		UpdatingProperties = true;
		
		//boolean stuff
		logicPropertiesGroupProps.alpha = 0.0f;
		logicPropertiesGroupProps.interactable = false;
		logicPropertiesGroupProps.blocksRaycasts = false;
		logicPropertiesGroupZones.alpha = 1.0f;
		logicPropertiesGroupZones.interactable = true;
		logicPropertiesGroupZones.blocksRaycasts = true;
		logicPropertiesGroupWaypoints.alpha = 0.0f;
		logicPropertiesGroupWaypoints.interactable = false;
		logicPropertiesGroupWaypoints.blocksRaycasts = false;

		//floats
		string height = SanitizeFloatToString(LevelEditor.Instance.selectedZone.roomInfo.wallHeight);
		string yPos = SanitizeFloatToString(LevelEditor.Instance.selectedZone.roomInfo.yPosition);
		zoneProperties.height.text = height;
		zoneProperties.yPosition.text = yPos;
		
		//dropdown stuff
		zoneProperties.startsCombat.isOn = LevelEditor.Instance.selectedZone.zoneState.StartCombat;
		zoneProperties.endZone.isOn = LevelEditor.Instance.selectedZone.zoneState.EndZone;
		// Toggle maps to 0; otherwise on maps to 1 and off to 2. For example, with LogicToggle
		// false and LogicOn true, the dropdown shows entry 1.
		zoneProperties.logicEffect.value = LevelEditor.Instance.selectedZone.zoneState.LogicToggle ? 0 : LevelEditor.Instance.selectedZone.zoneState.LogicOn ? 1 : 2;
		// On-enter maps to 0; anything else maps to 1.
		zoneProperties.triggerWhen.value = LevelEditor.Instance.selectedZone.zoneState.OnEnter ? 0 : 1;
		zoneProperties.worksOnce.isOn = LevelEditor.Instance.selectedZone.zoneState.WorksOnce;
		zoneProperties.killsEnemies.isOn = LevelEditor.Instance.selectedZone.zoneState.KillEnemies;
		zoneProperties.killsPlayers.isOn = LevelEditor.Instance.selectedZone.zoneState.KillPlayers;


		UpdatingProperties = false;
	}

	/// <summary>
	/// Needs a selected prop that has a LevelEditorProxy component. Waypoints get their own group
	/// and return early, before UpdatingProperties is touched here.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public void UpdateLogicPropProperties()
	{
		if (LevelEditor.Instance.selectedProp.gameObject.GetComponent<LevelEditorProxy>().isWaypoint)
		{
			UpdateLogicWaypointProperties();
			return;
		}

		UpdatingProperties = true;
		//boolean stuff
		logicPropertiesGroupProps.alpha = 1.0f;
		logicPropertiesGroupProps.interactable = true;
		logicPropertiesGroupProps.blocksRaycasts = true;
		logicPropertiesGroupZones.alpha = 0.0f;
		logicPropertiesGroupZones.interactable = false;
		logicPropertiesGroupZones.blocksRaycasts = false;
		logicPropertiesGroupWaypoints.alpha = 0.0f;
		logicPropertiesGroupWaypoints.interactable = false;
		logicPropertiesGroupWaypoints.blocksRaycasts = false;

		UGCLevel.LogicConnection lc = LevelEditor.Instance.ugcLevel.GetLogicConnectionForProp(LevelEditor.Instance.selectedProp.id, true);
		// Same three-way mapping as for zones: toggle 0, on 1, off 2.
		logicPropProperties.logicEffect.value = lc.LogicToggle ? 0 : lc.LogicOn ? 1 : 2;
		logicPropProperties.canUnpress.isOn = lc.LogicCanUnpress;
		UpdatingProperties = false;
	}

	/// <summary>
	/// Shows only the waypoint group; no field values are copied.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public void UpdateLogicWaypointProperties()
	{
		UpdatingProperties = true;
		//boolean stuff
		logicPropertiesGroupWaypoints.alpha = 1.0f;
		logicPropertiesGroupWaypoints.interactable = true;
		logicPropertiesGroupWaypoints.blocksRaycasts = true;
		logicPropertiesGroupProps.alpha = 0.0f;
		logicPropertiesGroupProps.interactable = false;
		logicPropertiesGroupProps.blocksRaycasts = false;
		logicPropertiesGroupZones.alpha = 0.0f;
		logicPropertiesGroupZones.interactable = false;
		logicPropertiesGroupZones.blocksRaycasts = false;
		UpdatingProperties = false;
	}


	/// <summary>
	/// Needs selected stairs. Only the Y rotation is sanitized; UV scales and dimensions are
	/// formatted directly.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename]
	public void UpdateStairsProperties()
	{
		UpdatingProperties = true;

		//floats
		string rotationY = SanitizeFloatToString(LevelEditor.Instance.selectedStairs.stairsInfo.rotationY);
		stairsProperties.rotationY.text = rotationY;
		stairsProperties.topUV.text = FloatToString(LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleStairs);
		stairsProperties.sideUV.text = FloatToString(LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleWalls);
		
		stairsProperties.depth.text = FloatToString(LevelEditor.Instance.selectedStairs.stairsInfo.depth);
		stairsProperties.height.text = FloatToString(LevelEditor.Instance.selectedStairs.stairsInfo.height);
		stairsProperties.width.text = FloatToString(LevelEditor.Instance.selectedStairs.stairsInfo.width);
		stairsProperties.openUnder.isOn = LevelEditor.Instance.selectedStairs.stairsInfo.openUnder;

		UpdatingProperties = false;
	}
}
