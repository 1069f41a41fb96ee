/*
 * Shared static state and data types for the level editor UI: button colours, global flags, tables
 * of key hints for each edit mode and sub mode, selector window and cursor modes, and serializable
 * structs that group the UI controls of each property panel. The static fields are shared by every
 * instance and hold their values across the whole run. The structs only bundle references to
 * InputField, Toggle, Dropdown and CanvasGroup controls, so Unity can fill them in the inspector
 * as one field per panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class LevelEditorUI : MonoBehaviour
{
    public static Color UnselectedButtonColour = Color.black;
    public static Color SelectedButtonColour = Color.red;
    /// <summary>
    /// Color times a float scales all four channels, alpha included, so red (1,0,0,1) becomes
    /// (0.2,0,0,0.2): a dark and mostly transparent tint.
    /// </summary>
    public static Color HoveredButtonColour = Color.red * 0.2f;

    public static bool DrawNavMesh = false;
    public static bool MouseObscured = false;
    public static bool MenuOverlayActive = false;
    public static bool UpdatingProperties = false;
    public static int CustomAppearanceStartIndex = 0;

    /// <summary>
    /// Starts at None.
    /// </summary>
    public static SelectorWindowSetting CurrentSelectorSetting = SelectorWindowSetting.None;

    /// <summary>
    /// Key hint table grouped by edit mode: each entry pairs an edit mode and sub mode with the
    /// label of a key, the action text, whether a selection is needed, and the key codes. Mouse
    /// entries pass KeyCode.End as their key. Because the constructor also maps an End alternate to
    /// the main key, both of their key codes are End. Several actions repeat across sub modes, for
    /// example "Select Room" under both EditRooms and PaintRooms. Props and Characters list only
    /// EditRooms entries.
    /// </summary>
    public static ModifierKeyInfo[] RoomSubModifierStrings = new ModifierKeyInfo[]
    {
		// Rooms
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.AddRooms, "LEFT MOUSE", "Create Room", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms, "LEFT MOUSE", "Select Room", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.PaintRooms, "LEFT MOUSE", "Select Room", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms, "SHIFT", "Move/Connect Wall", true, KeyCode.LeftShift, KeyCode.RightShift),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms, "CTRL", "Move Room", true, KeyCode.LeftControl, KeyCode.RightControl),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms, "C", "Add Corner", true, KeyCode.C),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms, "X", "Delete Corner", true, KeyCode.X),
        new ModifierKeyInfo(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms, "Del", "Delete Room", true, KeyCode.Delete, KeyCode.Backspace),

		// Props
		new ModifierKeyInfo(LevelEditor.EditMode.Props, LevelEditor.SubMode.EditRooms, "C", "Place Prop", false, KeyCode.C),
        new ModifierKeyInfo(LevelEditor.EditMode.Props, LevelEditor.SubMode.EditRooms, "Del", "Delete Prop", true, KeyCode.Delete, KeyCode.Backspace),

		// Characters
		new ModifierKeyInfo(LevelEditor.EditMode.Characters, LevelEditor.SubMode.EditRooms, "C", "Place Enemy", false, KeyCode.C),
        new ModifierKeyInfo(LevelEditor.EditMode.Characters, LevelEditor.SubMode.EditRooms, "Del", "Delete Character", true, KeyCode.Delete, KeyCode.Backspace),

		// Platforms
		new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.AddRooms, "LEFT MOUSE", "Create Platform", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms, "LEFT MOUSE", "Select Platform", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.PaintRooms, "LEFT MOUSE", "Select Platform", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms, "SHIFT", "Move Wall", true, KeyCode.LeftShift, KeyCode.RightShift),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms, "CTRL", "Move Platform", true, KeyCode.LeftControl, KeyCode.RightControl),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms, "C", "Add Corner", true, KeyCode.C),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms, "X", "Delete Corner", true, KeyCode.X),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms, "Del", "Delete Platform", true, KeyCode.Delete, KeyCode.Backspace),

		// Logic
		new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.AddRooms, "LEFT MOUSE", "Create Zone", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "LEFT MOUSE", "Select Zone/Prop", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.PaintRooms, "LEFT MOUSE", "Select Zone/Prop", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "SHIFT", "Move Wall", true, KeyCode.LeftShift, KeyCode.RightShift),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "CTRL", "Move Zone", true, KeyCode.LeftControl, KeyCode.RightControl),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "C", "Add Corner", true, KeyCode.C),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "X", "Delete Corner", true, KeyCode.X),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "T", "Connect to Character/Prop", true, KeyCode.T),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "Del", "Delete Zone", true, KeyCode.Delete, KeyCode.Backspace),
    };

    /// <summary>
    /// Separate two-entry table for Logic mode under EditRooms, holding only the prop selection and
    /// connection hints.
    /// </summary>
    public static ModifierKeyInfo[] LogicPropSubModifierStrings = new ModifierKeyInfo[]
    {
		// Selecting Props
		new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "LEFT MOUSE", "Select Prop", false, KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms, "T", "Connect to Character/Prop", true, KeyCode.T),
    };

    /// <summary>
    /// One key hint row. keyCodeAlt always holds a usable key: either a real second key or a copy
    /// of keyCode.
    /// </summary>
    public struct ModifierKeyInfo
    {
        public LevelEditor.EditMode editMode;
        public LevelEditor.SubMode subMode;
        public KeyCode keyCode;
        public KeyCode keyCodeAlt;
        public string textKey;
        public string textInfo;
        public bool requiresSelection;

        /// <summary>
        /// keyCodeAlt defaults to KeyCode.End, which here means "no second key".
        /// </summary>
        public ModifierKeyInfo(LevelEditor.EditMode editMode, LevelEditor.SubMode subMode, string textKey, string textInfo, bool requiresSelection, KeyCode keyCode, KeyCode keyCodeAlt = KeyCode.End)
        {
            this.editMode = editMode;
            this.subMode = subMode;
            this.keyCode = keyCode;
			// With ("C", KeyCode.C) and no alternate, both fields become C. With (Delete,
			// Backspace) the alternate stays Backspace. An explicit KeyCode.End alternate
			// therefore can't be stored apart from keyCode.
			if (keyCodeAlt != KeyCode.End)
			{
				this.keyCodeAlt = keyCodeAlt;
			}
			else
			{
				this.keyCodeAlt = keyCode;
			}
            this.textKey = textKey;
            this.textInfo = textInfo;
            this.requiresSelection = requiresSelection;
        }
    }

	public static List<int> CustomMusicListIndicies = new List<int>();
	public static Dictionary<int, int> CustomMusicListIndiciesMap = new Dictionary<int, int>();
	public static List<string> MusicNamesForDropdowns = new List<string>();

    /// <summary>
    /// Starts at Normal.
    /// </summary>
    public static CursorType CurrentCursorMode = CursorType.Normal;
    public static int CursorModeChangedCallCount = 0;
    public static bool UpdatingGameSettings = false;

    /// <summary>
    /// None plus five window kinds, numbered 0 to 5 in declaration order.
    /// </summary>
    public enum SelectorWindowSetting
    {
        None,
        Paint,
        Props,
        Weapons,
        SingleDoors,
        DoubleDoors
    }

    /// <summary>
    /// Cursor modes numbered 0 to 3. Normal is also the default value of the enum.
    /// </summary>
    public enum CursorType
    {
        Normal,
        Add,
        Subtract,
        Delete
    }

    /// <summary>
    /// The Serializable attribute lets Unity show and save this struct as a field of the
    /// MonoBehaviour, so its controls can be assigned in the inspector. Position and rotation each
    /// use one InputField per axis.
    /// </summary>
    [System.Serializable]
    public struct ObjectProperties
    {
        public InputField posX;
        public InputField posY;
        public InputField posZ;
        public InputField rotX;
        public InputField rotY;
        public InputField rotZ;
    }

    /// <summary>
    /// One Toggle for each flag of a weapon.
    /// </summary>
    [System.Serializable]
    public struct WeaponProperties
    {
        public Toggle canBePickedUpByEnemies;
        public Toggle fixedInPlace;
        public Toggle unbreakable;
        public Toggle staticWeaponProp;
    }

    /// <summary>
    /// Room panel controls: height and vertical position, which surfaces exist, UV settings with
    /// paint toggles for each surface, and the door options.
    /// </summary>
    [System.Serializable]
    public struct RoomProperties
    {
        public InputField yPosition;
        public InputField wallHeight;
        public Toggle ceiling;
        public Toggle floor;
        public Toggle showCeiling;

        public InputField floorUV;
        public InputField wallsUV;
        public InputField ceilingUV;
        public Toggle paintFloor;
        public Toggle paintWalls;
        public Toggle paintCeiling;

        /// <summary>
        /// CanvasGroup wrapping the door type dropdown, so the group can be handled as one unit.
        /// </summary>
        public CanvasGroup doorTypesGroup;
        public Dropdown doorTypes;
        public Toggle allowIntersects;
    }

    /// <summary>
    /// Stairs panel: one rotation axis, three sizes, UV fields and paint toggles.
    /// </summary>
    [System.Serializable]
    public struct StairsProperties
    {
        public InputField rotationY;
        public InputField depth;
        public InputField height;
        public InputField width;

        public InputField topUV;
        public InputField sideUV;
        public Toggle openUnder;
        public Toggle paintStairs;
        public Toggle paintSides;
    }

    /// <summary>
    /// Platform panel: the same UV and paint controls as rooms, but without the ceiling, floor or
    /// door toggles.
    /// </summary>
    [System.Serializable]
    public struct PlatformProperties
    {
        public InputField yPosition;
        public InputField height;

        public InputField floorUV;
        public InputField wallsUV;
        public InputField ceilingUV;
        public Toggle paintFloor;
        public Toggle paintWalls;
        public Toggle paintCeiling;
    }

    /// <summary>
    /// Character panel: dropdowns for type and look, toggles for behaviour, number fields for stats
    /// and trigger ranges, and a scale range enabled by customScale.
    /// </summary>
    [System.Serializable]
    public struct CharacterProperties
    {
        public Dropdown enemyType;
        public Dropdown appearance;
        public Dropdown bodyType;
        public Dropdown nonCombatAnimation;
        public Dropdown faction;
        public Toggle attackPlayerFirst;
        public Toggle canBeKnockedDown;
        public Toggle survivesBrainDamage;
        public Toggle dropsWeaponOnKnockdown;
        public Toggle canPickUpWeapons;
        public Toggle explodesOnKills;
        public Toggle randomlyMoveBeforeCombat;
        public Toggle unbreakableBones;
        public Toggle proximityTrigger;
        public Toggle visionConeTrigger;
        public Toggle hasWeapon;
        public Toggle hasShield;
        public InputField health;
        public InputField attackSpeed;
        public InputField attackDamage;
        public InputField proximityRange;
        public InputField visionConeRange;
        public Toggle customScale;
        public InputField minScale;
        public InputField maxScale;
    }

    /// <summary>
    /// Zone panel: vertical extent, trigger and effect dropdowns, and toggles for combat, end,
    /// one-shot and kill behaviour.
    /// </summary>
    [System.Serializable]
    public struct ZoneProperties
    {
        public InputField yPosition;
        public InputField height;
        public Toggle startsCombat;
        public Toggle endZone;
        public Dropdown triggerWhen;
        public Dropdown logicEffect;
        public Toggle worksOnce;
        public Toggle killsEnemies;
        public Toggle killsPlayers;
    }

    /// <summary>
    /// Logic prop panel: only an effect dropdown and an unpress toggle.
    /// </summary>
    [System.Serializable]
    public struct LogicPropProperties
    {
        public Dropdown logicEffect;
        public Toggle canUnpress;
    }
}
