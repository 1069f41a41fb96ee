/*
 * Wraps the first Rewired player in a persistent component with static access. Awake reads the
 * input settings from SettingsManager into static fields, attaches every connected joystick to
 * player 0 and subscribes to controller connections. Each frame, Update counts down the rumble
 * timer and switches the shared ControllerFocused flag between gamepad and mouse/keyboard based on
 * recent activity. That flag decides whether prompt lookups return gamepad sprite tags or
 * keyboard/mouse names. The static query and setter methods use Player1 without null checks, so
 * Awake (or SetAllGamepadsToPlayer1) must run before any of them is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using Rewired;
using Beebyte.Obfuscator;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// All state is static, so every instance and caller shares one player, one focus flag and one
/// vibration timer; the component itself only supplies Awake and Update.
/// </summary>
public class InputSystem : MonoBehaviour
{
    public const string SettingInvertedControls = "InvertControls";
    public const string SettingAllowVibration = "AllowVibration";
    public const string SettingPermanentCrosshair = "PermanentCrosshair";
    public const string SettingInputSettingsVersion = "InputSettingsVersion";
    public const string SettingConfineCursor = "ConfineCursor";
    public const string SettingMouseSensitivity = "MouseSensitivity";

    public static float JoystickSensitivity = 1000f;
    /// <summary>
    /// Kept in step with the stored setting by MouseSensitivityChanged, which Awake registers with
    /// SettingsManager.
    /// </summary>
    public static float MouseSensitivity = 1f;
    public static float LookSensitivity = 1f;

    public static bool AllowVibration = true;
    /// <summary>
    /// Seconds left on the current rumble. Vibrate sets it and Update counts it down; zero means no
    /// rumble is pending.
    /// </summary>
    private static float VibrationTime = 0.0f;
    public static bool PermanentCrosshair = false;
    public static bool ConfineCursor = true;
    /// <summary>
    /// True once a gamepad stick or button is used, and false again after mouse or keyboard
    /// activity; prompt lookups, vibration and UI selection upkeep all branch on it.
    /// </summary>
    public static bool ControllerFocused = false;
    public static bool ControlsInverted = false;
    public static bool SwapAttackThrow = false;
    public static bool SwapBlockRun = false;
    public static bool LookSensitivityModeLinear = false;
    public static bool MenuActionSwapped = false;
    private static int previousNumJoysticksForPlayer = 0;
    private static bool updateControllerLayout = true;

    public static bool UsingPS4Controller = false;
    public static bool UsingSwitchController = false;

    private static int NumFramesMouseMovedWithController = 0;
    /// <summary>
    /// Time since the last selected-object check. It throttles that check in Update to at most one
    /// every 0.1 seconds while a controller is focused.
    /// </summary>
    private static float TimeSinceSelectedUICheck = 0.0f;

    /// <summary>
    /// Matched as substrings of the lowercased joystick name when a button press gives a gamepad
    /// focus.
    /// </summary>
    private const string PlaystationControllerName1 = "dualshock";
    private const string PlaystationControllerName2 = "playstation";

    /// <summary>
    /// Map category ids passed to SetMapsEnabled, so gameplay and menu bindings can be switched on
    /// and off independently.
    /// </summary>
    public const int MapDefault = 0;
    public const int MapMenu = 1;
    public const int MapGlobal = 2;

    /// <summary>
    /// Rewired action ids. They are not sequential, and each must equal the id of the matching
    /// action in the Rewired input configuration.
    /// </summary>
    public const int ActionMoveForward = 0;
    public const int ActionStrafe = 1;
    public const int ActionAttack = 2;
    public const int ActionPickUp = 3;
    public const int ActionDrop = 4;
    public const int ActionThrow = 5;
    public const int ActionKick = 6;
    public const int ActionBlock = 7;
    public const int ActionLookLeftRight = 8;
    public const int ActionLookUpDown = 9;
    public const int ActionRun = 10;
    public const int ActionJump = 11;
    public const int ActionCrouch = 23;
    public const int ActionPower = 18;
    public const int ActionPause = 20;
    public const int ActionPowerVertical = 21;
    public const int ActionPowerHorizontal = 22;
    public const int ActionPower1 = 29;
    public const int ActionPower2 = 30;
    public const int ActionPower3 = 31;

    public const int ActionUIHorizontal = 14;
    public const int ActionUIVertical = 15;
    public const int ActionUISubmit = 16;
    public const int ActionUICancel = 17;
    public const int ActionUITogglePlayMode = 24;
    public const int ActionUIToggleMultiplayer = 25;
    public const int ActionUIRightScrollUpDown = 26;
    public const int ActionUIRightScrollLeftRight = 27;
    public const int ActionUIApplyChanges = 28;
    public const int ActionUITabLeft = 32;
    public const int ActionUITabRight = 33;

    /// <summary>
    /// Rewired player 0. Every static query, map change and vibration call goes through it.
    /// </summary>
    private static Player Player1;

    private const string EmptyString = "";
    public const float SwitchVibrationModifier = 0.4f;

    private void Awake()
    {
        // Keeps this component, and so the Update loop that drives focus and rumble, alive across
        // scene loads.
        DontDestroyOnLoad(gameObject);

        Player1 = ReInput.players.GetPlayer(0);

        ReInput.configuration.autoAssignJoysticks = true;

        // Removes the trailing " +" from trigger element names when GetInputName reports them, so
        // "R2 +" is shown as "R2".
        ReplaceInputDisplayNames["Left Trigger +"] = "Left Trigger";
        ReplaceInputDisplayNames["Right Trigger +"] = "Right Trigger";
        ReplaceInputDisplayNames["L2 +"] = "L2";
        ReplaceInputDisplayNames["R2 +"] = "R2";

        // see if input settings version is correct
        int previousInputSettingsVersion = 0;
        // Stays 0 when no version was ever stored; the crosshair step below uses this to tell a
        // first run on this settings version.
        if (SettingsManager.HasSetting(SettingsManager.SettingKeys.InputSettingsVersion))
        {
            previousInputSettingsVersion = SettingsManager.GetInt(SettingsManager.SettingKeys.InputSettingsVersion);
        }
        // After this block the stored version is always 1, so the forced crosshair save at the
        // check below happens at most once per saved profile.
        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.InputSettingsVersion, 1);
        if (SettingsManager.GetInt(SettingsManager.SettingKeys.InputSettingsVersion) != 1)
        {
            SettingsManager.SaveSetting(SettingsManager.SettingKeys.InputSettingsVersion, 1);
        }

        // read the settings
        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.AllowVibration, true);
        AllowVibration = SettingsManager.GetBool(SettingsManager.SettingKeys.AllowVibration);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.InvertControls, false);
        ControlsInverted = SettingsManager.GetBool(SettingsManager.SettingKeys.InvertControls);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.SwapAttackThrow, false);
        SwapAttackThrow = SettingsManager.GetBool(SettingsManager.SettingKeys.SwapAttackThrow);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.SwapBlockRun, false);
        SwapBlockRun = SettingsManager.GetBool(SettingsManager.SettingKeys.SwapBlockRun);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.PermanentCrosshair, true);
        // Only profiles without a stored version get here; they have the crosshair saved as on,
        // whatever value they held before.
        if (previousInputSettingsVersion == 0)
        {
            // force setting to true in new input settings version - previously was off by default
            SettingsManager.SaveSetting(SettingsManager.SettingKeys.PermanentCrosshair, true);
        }
        PermanentCrosshair = SettingsManager.GetBool(SettingsManager.SettingKeys.PermanentCrosshair);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.ConfineCursor, true);
        ConfineCursor = SettingsManager.GetBool(SettingsManager.SettingKeys.ConfineCursor);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.MouseSensitivity, 1f);
        MouseSensitivity = SettingsManager.GetFloat(SettingsManager.SettingKeys.MouseSensitivity); 
        // The handler keeps the static field current when the setting changes elsewhere; it casts
        // the new value to float, so the value must be a boxed float.
        SettingsManager.RegisterHandler(SettingsManager.SettingKeys.MouseSensitivity, MouseSensitivityChanged);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.LookSensitivityMode, false);
        LookSensitivityModeLinear = SettingsManager.GetBool(SettingsManager.SettingKeys.LookSensitivityMode);

        SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.LookSensitivity, 1f);
        LookSensitivity = SettingsManager.GetFloat(SettingsManager.SettingKeys.LookSensitivity);
        SettingsManager.RegisterHandler(SettingsManager.SettingKeys.LookSensitivity, LookSensitivityChanged);

        // Joysticks plugged in later are attached to player 1 by OnControllerConnected.
        ReInput.ControllerConnectedEvent += OnControllerConnected;

        // assign all connected joysticks to this player
        if (Player1 != null)
        {
            foreach (var joystick in ReInput.controllers.Joysticks)
            {
                // The second argument removes the joystick from any other player, so player 0
                // holds every gamepad found at startup.
                Player1.controllers.AddController(joystick, true);
            }
        }
    }

    private void ReInput_InputSourceUpdateEvent()
    {
    }

    private void Update()
    {
        // check for duration
        if(VibrationTime > 0.0f) 
        {
            // Unscaled time keeps the rumble length correct while the game is paused or
            // time-scaled.
            VibrationTime -= Time.unscaledDeltaTime;
            // The rumble also stops early when vibration is switched off or focus returns to
            // mouse/keyboard.
            if (!AllowVibration || !ControllerFocused || VibrationTime <= 0.0f)
            {
                VibrationTime = 0.0f;
                StopVibration();
            }
        }
         
        // Focus moves to the controller when a stick axis passes the 0.25 dead zone or a button
        // was pressed in the last 0.2 seconds. For example, an axis 0 value of -0.3 gains focus,
        // while 0.2 does not.
        if (!ControllerFocused)
        {
            //update current joystick count
            int numjoysticks = Player1.controllers.joystickCount;

            // check if we now need to switch to joystick controls
            if (numjoysticks > 0)
            {
                var joysticks = Player1.controllers.Joysticks;
                for (int j = 0; j < numjoysticks; j++)
                {
                    // check axes first, then buttons
                    if (joysticks[j].axisCount > 0 && Mathf.Abs(joysticks[j].GetAxis(0)) > 0.25f)
                    {
                        ControllerFocused = true;
                    }
                    else if (joysticks[j].axisCount > 1 && Mathf.Abs(joysticks[j].GetAxis(1)) > 0.25f)
                    {
                        ControllerFocused = true;
                    }
                    else if (joysticks[j].axisCount > 2 && Mathf.Abs(joysticks[j].GetAxis(2)) > 0.25f)
                    {
                        ControllerFocused = true;
                    }
                    else if (ReInput.time.unscaledTime - joysticks[j].GetLastTimeAnyButtonPressed() < 0.2f)
                    {
                        ControllerFocused = true;
                        NumFramesMouseMovedWithController = 0;
                        var name = joysticks[j].name.ToLower();
                        UsingPS4Controller = name.Contains(PlaystationControllerName1) || name.Contains(PlaystationControllerName2);
                    }
                }
            }
        }
        else
        {
            // if controller focused, handle special case of losing selected UI object => reset focus
            TimeSinceSelectedUICheck += Time.unscaledDeltaTime;
            // The selection check only runs in menus or while paused, where controller navigation
            // depends on a live selection.
            if (GameManager.InMenu || GameManager.Paused)
            { 
                if (SelectedUIObject() != null && (TimeSinceSelectedUICheck > 0.1f))
                {
                    TimeSinceSelectedUICheck = 0f;
                    // Clearing a selection that is hidden or on an invisible canvas frees the
                    // selection so another object can be chosen.
                    if (!IsSelectedUIObjectValid())
                    {
                        SelectUIObject(null);
                    }
                }
            }

            // if controller and not focused check for focus change
            if (ReInput.time.unscaledTime - Player1.controllers.Mouse.GetLastTimeAnyButtonPressed() < 0.2f)
            {
                // mouse button pressed or moved
                ControllerFocused = false;
            }
            else if (ReInput.time.unscaledTime - Player1.controllers.Keyboard.GetLastTimeAnyButtonPressed() < 0.2f)
            {
                // keyboard button pressed
                ControllerFocused = false;
            } 
            else if (Player1.controllers.Mouse.GetAxisTimeActive(0) > 0.1f)
            {
                // mouse moved - wait a short while before registering this so that mouse doesn't need to move too much to switch back to mouse
                ControllerFocused = false;
            }

        }
    }

    /// <summary>
    /// Can be called before Awake; it fetches player 0 itself when needed. Joysticks the player
    /// already holds are skipped, so repeated calls add nothing twice.
    /// </summary>
    public static void SetAllGamepadsToPlayer1()
    {
        if (Player1 == null)
        {
            Player1 = ReInput.players.GetPlayer(0);
        }

        if (Player1 != null)
        {
            foreach (var joystick in ReInput.controllers.Joysticks)
            {
                if (!Player1.controllers.ContainsController(joystick))
                {
                    Player1.controllers.AddController(joystick, true);
                }
            }
        }
    }

    /// <summary>
    /// Connection handler registered in Awake. It only reacts to joysticks; keyboard and mouse
    /// connections return at once.
    /// </summary>
    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        // check a joystick was assigned
        if (args.controllerType != ControllerType.Joystick)
        {
            return;
        }

        // automatically add any gamepads to the player1
        Player1.controllers.AddController(ReInput.controllers.GetJoystick(args.controllerId), true);

        // re-apply any remapped buttons so the controls are setup with the correct bindings for any players with remapped buttons!
        if (MenuActionSwapped)
        {
            SetAppropriateControllerLayout(MenuActionSwapped);
        }
        updateControllerLayout = true;
    }

    #region Input_Interface
    /// <summary>
    /// Stores the choice in MenuActionSwapped so later connections can reapply it. For each
    /// joystick it removes both Menu-category layouts, then loads exactly one, so a joystick never
    /// holds both at once.
    /// </summary>
    public static void SetAppropriateControllerLayout(bool swappedMenuButtons)
    {
        MenuActionSwapped = swappedMenuButtons;
        // load appropriate joystick layout for player 0
        int numjoysticks = Player1.controllers.joystickCount;
        previousNumJoysticksForPlayer = numjoysticks;

        if (numjoysticks > 0)
        {
            var joysticks = Player1.controllers.Joysticks;
            for (int j = 0; j < numjoysticks; j++)
            {
                Player1.controllers.maps.RemoveMap(ControllerType.Joystick, joysticks[j].id, "Menu", "Default");
                Player1.controllers.maps.RemoveMap(ControllerType.Joystick, joysticks[j].id, "Menu", "DefaultActionCancel");
                Player1.controllers.maps.LoadMap(ControllerType.Joystick, joysticks[j].id, "Menu", swappedMenuButtons ? "DefaultActionCancel" : "Default", true);
            }

        }
    }

    /// <summary>
    /// True while any of the three popups is showing.
    /// </summary>
    public static bool IsPopupPreventingInput()
    {
        return ConsoleNoUser.IsShowing || ConsoleClearBeneathProgress.IsShowing || BeneathSaveManagementPopup.IsShowing;
    }

    public static float GetAxis(int actionID)
    {
        return Player1.GetAxis(actionID);
    }

    public static bool GetButton(int actionID)
    {
        return Player1.GetButton(actionID);
    }

    /// <summary>
    /// Only GetButtonDown applies this check; GetButton, GetButtonUp and GetAxis still report input
    /// while a popup is showing.
    /// </summary>
    public static bool GetButtonDown(int actionID)
    {
        if (IsPopupPreventingInput())
        {
            return false;
        }

        return Player1.GetButtonDown(actionID);
    }

    public static bool GetButtonUp(int actionID)
    {
        return Player1.GetButtonUp(actionID);
    }

    public static float GetButtonTimePressed(int actionID)
    {
        // Rewired reports these times as double; they are narrowed to float for callers.
        return (float)Player1.GetButtonTimePressed(actionID);
    }

    public static float GetButtonTimeUnpressed(int actionID)
    {
        return (float)Player1.GetButtonTimeUnpressed(actionID);
    }

    /// <summary>
    /// Returns a TextMeshPro sprite tag when a controller is focused and the action's first
    /// joystick element has a known name. In every other case it returns the uppercased
    /// GetInputName result. For example, with UsingPS4Controller set, an element named "Cross"
    /// lowercases to "cross" and gives the PS4Cross sprite; an unbound action gives "".
    /// </summary>
    public static string GetInputNameOrSpriteName(int actionID)
    {
        if (ControllerFocused && (Player1.controllers.joystickCount > 0))
        {
            // use controller
            var actionMap = Player1.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionID, true);
            if (actionMap != null)
            {
                if (actionMap.elementType == ControllerElementType.Button || actionMap.elementType == ControllerElementType.Axis)
                {
                    // xbox360 is fixed at false, so the first branch depends only on
                    // UsingPS4Controller. The Xbox set is used whenever neither the PS4 nor the
                    // Switch flag is set.
                    bool xbox360 = false;
                    bool usingSwitchControllerForDisplay = false;
                    bool usingXboxControllerForDisplay = false;

                    var PS4 = UsingPS4Controller;

                    usingSwitchControllerForDisplay = UsingSwitchController;
                    usingXboxControllerForDisplay = PS4 == false && xbox360 == false && usingSwitchControllerForDisplay == false;

                    // Element names are lowercased once, so every comparison below uses lowercase
                    // literals.
                    var name = actionMap.elementIdentifierName.ToLower();
                    if (PS4 || xbox360)
                    {
                        if (name == "x" || name == "cross" || name == "cross button" || name == "action bottom row 1") return "<sprite name=\"PS4Cross\">";
                        if (name == "square" || name == "square button" || name == "action top row 1") return "<sprite name=\"PS4Square\">";
                        if (name == "triangle" || name == "triangle button" || name == "action top row 2") return "<sprite name=\"PS4Triangle\">";
                        if (name == "circle" || name == "circle button" || name == "action bottom row 2") return "<sprite name=\"PS4Circle\">";
                        if (name == "l2" || name == "l2 button") return "<sprite name=\"PS4L2\">";
                        if (name == "r2" || name == "r2 button") return "<sprite name=\"PS4R2\">";
                        if (name == "l3" || name == "l3 button") return "<sprite name=\"PS4LeftStick\">";
                        if (name == "r3" || name == "r3 button") return "<sprite name=\"PS4RightStick\">";
                        if (name == "l1" || name == "l1 button") return "<sprite name=\"PS4L1\">";
                        if (name == "r1" || name == "r1 button") return "<sprite name=\"PS4R1\">";
                        if (name == "dpad") return "<sprite name=\"PS4DPad\">";
                    }
                    else if (usingSwitchControllerForDisplay)
                    { 
                        if (name == "a") return "<sprite name=\"SwitchA\">";
                        if (name == "b") return "<sprite name=\"SwitchB\">";
                        if (name == "x") return "<sprite name=\"SwitchX\">";
                        if (name == "y") return "<sprite name=\"SwitchY\">";
                        if (name == "zl" || name == "left trigger") return "<sprite name=\"SwitchLT\">";
                        if (name == "zr" || name == "right trigger") return "<sprite name=\"SwitchRT\">";
                        if (name == "left stick button" || name == "left stick") return "<sprite name=\"SwitchLeftStick\">";
                        if (name == "right stick button" || name == "right stick") return "<sprite name=\"SwitchRightStick\">";
                        if (name == "l" || name == "left shoulder") return "<sprite name=\"SwitchLB\">";
                        if (name == "r" || name == "right shoulder") return "<sprite name=\"SwitchRB\">";
                        if (name == "dpad") return "<sprite name=\"SwitchDPad\">";
                    }
                    else if (usingXboxControllerForDisplay)
                    {
                        if (name == "a") return "<sprite name=\"XboxA\">";
                        if (name == "b") return "<sprite name=\"XboxB\">";
                        if (name == "x") return "<sprite name=\"XboxX\">";
                        if (name == "y") return "<sprite name=\"XboxY\">";
                        if (name == "left trigger") return "<sprite name=\"XboxLT\">";
                        if (name == "right trigger") return "<sprite name=\"XboxRT\">";
                        if (name == "left stick button" || name == "xbox button") return "<sprite name=\"XboxLeftStick\">";
                        if (name == "right stick button") return "<sprite name=\"XboxRightStick\">";
                        if (name == "left shoulder" || name == "left bumper") return "<sprite name=\"XboxLB\">";
                        if (name == "right shoulder" || name == "right bumper") return "<sprite name=\"XboxRB\">";
                        if (name == "dpad") return "<sprite name=\"XboxDPad\">";
                    }
                }
            }
        }

        // Also reached for element types other than button or axis, and for names none of the sets
        // recognise.
        return GetInputName(actionID).ToUpper();
    }

    /// <summary>
    /// With a controller focused, only joystick bindings are checked. Otherwise the lookup tries
    /// keyboard, then mouse, then any controller. The first match's element name wins, and it may
    /// then be replaced through ReplaceInputDisplayNames.
    /// </summary>
    public static string GetInputName(int actionID)
    {
        // get either controller or keyboard button name associated with this action
        string inputName = null;
        if (ControllerFocused && (Player1.controllers.joystickCount > 0))
        {
            // use controller
            var actionMap = Player1.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionID, true);
            if (actionMap != null)
            {
                inputName = actionMap.elementIdentifierName;
            }
        }
        else
        {
            // use keyboard or mouse
            // try keyboard first
            var actionMap = Player1.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, actionID, true);
            if (actionMap != null)
            {
                inputName = actionMap.elementIdentifierName;
            }
            else
            {
                // try mouse
                actionMap = Player1.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, actionID, true);
                if (actionMap != null)
                {
                    inputName = actionMap.elementIdentifierName;
                }
                else
                {
                    // try any controller (may trigger warning if action is not bound to any inputs)
                    actionMap = Player1.controllers.maps.GetFirstElementMapWithAction(actionID, true);
                    if (actionMap != null)
                    {
                        inputName = actionMap.elementIdentifierName;
                    }
                }
            }
        }

        if (inputName != null)
        { 
            // check if we need to replace it
            if (ReplaceInputDisplayNames.TryGetValue(inputName, out string replaceName))
            {
                inputName = replaceName;
            }
        }
        else
        {
            // Callers always get a non-null string, so ToUpper in GetInputNameOrSpriteName cannot
            // hit a null.
            inputName = ""; // if no input for this action, just show empty string
        }

        return inputName;
    }

    public static Vector2 GetMousePosition()
    {
        // Position comes from Rewired's mouse, but the wheel below comes from Unity's built-in
        // Input, so the two use different sources.
        return ReInput.controllers.Mouse.screenPosition;
    }

    public static float GetMouseScrollWheel()
    {
        return Input.mouseScrollDelta.y;
    }

    public static bool LeftJoystickInUse()
    {
        // Looks only at the first joystick attached to player 1 and at axis index 0. Any nonzero
        // value counts, with no dead zone.
        return (Player1.controllers.Joysticks.Count > 0) && (Player1.controllers.Joysticks[0].Axes.Count > 0) && (Player1.controllers.Joysticks[0].Axes[0].value != 0);
    }

    public static bool RightJoystickInUse()
    {
        return (Player1.controllers.Joysticks.Count > 0) && (Player1.controllers.Joysticks[0].Axes.Count > 1) && (Player1.controllers.Joysticks[0].Axes[1].value != 0);
    }

    public static bool MouseMoved()
    {
        // True for any nonzero movement on mouse axis 0 or 1 in this frame.
        return (Player1.controllers.Mouse.Axes[0].value != 0) || (Player1.controllers.Mouse.Axes[1].value != 0);
    }

    /// <summary>
    /// Works through Rewired gamepad templates across every recognised gamepad, not only those held
    /// by player 1. justPressed is true only on the frame a button goes down, so holding the button
    /// returns false on later frames.
    /// </summary>
    public static bool GamepadButtonPressedBottomRow1()
    {
        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].actionBottomRow1.justPressed) return true;
        }

        return false;
    }

    public static bool GamepadButtonPressedBottomRow2()
    {        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].actionBottomRow2.justPressed) return true;
        }

        return false;
    }

    public static bool GamepadButtonPressedTopRow1()
    {        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].actionTopRow1.justPressed) return true;
        }

        return false;
    }

    public static bool GamepadButtonPressedTopRow2()
    {        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].actionTopRow2.justPressed) return true;
        }

        return false;
    }

    /// <summary>
    /// center2 is the template's second centre button.
    /// </summary>
    public static bool GamepadButtonPressedStart()
    {
        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].center2.justPressed) return true;
        }

        return false;
    }

    public static bool GamepadButtonPressedDPadDown()
    {
        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].dPad.down.justPressed) return true;
        }

        return false;
    }
    public static bool GamepadButtonPressedRightStick()
    {
        var joysticks=ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].rightStick.press.justPressed) return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing unless vibration is allowed and a controller is focused. Joysticks with no
    /// input for 15 seconds or more are skipped; for example, a joystick last touched at 100 s is
    /// skipped at 115 s. VibrationTime is set even if no joystick rumbles, and Update stops the
    /// rumble once it runs out.
    /// </summary>
    public static void Vibrate(float leftMotorStrength, float rightMotorStrength, float time)
    {
        if (!AllowVibration || !ControllerFocused)
            return;

        var joysticks = Player1.controllers.Joysticks;
        for (int i = 0, n = joysticks.Count; i < n; i++)
        {
            var j = joysticks[i];
            
            // Only vibrate controllers that have been used recently
            if (ReInput.time.unscaledTime - j.GetLastTimeAnyElementChanged(true) >= 15)
                continue;
            
            if (!j.supportsVibration) continue;
            
            j.SetVibration(leftMotorStrength, rightMotorStrength);
        }
        // A new call replaces any remaining time rather than adding to it.
        VibrationTime = time;
    }

    public static void StopVibration()
    {
        // Called from Update when the timer ends, as well as by outside callers. Joysticks without
        // vibration support are skipped.
        var joysticks = Player1.controllers.Joysticks;
        for (int i = 0, n = joysticks.Count; i < n; i++)
        {
            var j = joysticks[i];
            if (!j.supportsVibration) continue;
            j.SetVibration(0.0f, 0.0f);
            j.StopVibration();
        }
    }

    /// <summary>
    /// joystickIndex is a position in player 1's joystick list; an index out of range changes
    /// nothing. Only joysticks with the DualShock 4 extension have a light to set; others are
    /// skipped.
    /// </summary>
    public static void SetGamepadLightColour(int joystickIndex, Color colour)
    {
        var joysticks = Player1.controllers.Joysticks;
        for (int i = 0, n = joysticks.Count; i < n; i++)
        {
            if (i == joystickIndex)
            {
                var controller = joysticks[i].GetExtension<ControllerExtensions.DualShock4Extension>();
                if (controller != null) controller.SetLightColor(colour);
            }
        }
    }

    public static void SetAllGamepadsLightColour(Color colour)
    {
        var joysticks = Player1.controllers.Joysticks;
        for (int i = 0, n = joysticks.Count; i < n; i++)
        {
            var controller = joysticks[i].GetExtension<ControllerExtensions.DualShock4Extension>();
            if (controller != null) controller.SetLightColor(colour);
        }
    }

    public static void EnableGameplayControls()
    {
        // Turns on every map in the gameplay category for all of player 1's controllers.
        Player1.controllers.maps.SetMapsEnabled(true, MapDefault);
    }

    public static void DisableGameplayControls()
    {
        Player1.controllers.maps.SetMapsEnabled(false, MapDefault);
    }

    public static void EnableMenuControls()
    {
        Player1.controllers.maps.SetMapsEnabled(true, MapMenu);
    }

    public static void DisableMenuControls()
    {
        Player1.controllers.maps.SetMapsEnabled(false, MapMenu);
    }

    /// <summary>
    /// Returns null when the scene has no EventSystem, so callers don't have to check for one.
    /// </summary>
    public static UnityEngine.GameObject SelectedUIObject()
    {
        if (EventSystem.current == null)
        {
            return null;
        }

        return EventSystem.current.currentSelectedGameObject;
    }

    /// <summary>
    /// Valid means active in the hierarchy, with no CanvasGroup on the object or its parents at an
    /// alpha of exactly 0. For example, a parent group at 0.01 alpha still counts as valid.
    /// </summary>
    public static bool IsSelectedUIObjectValid()
    {
        var selectedOb = SelectedUIObject();
        if (selectedOb != null)
        {
            if (selectedOb.activeInHierarchy)
            {
                // make sure it's not on a transparent canvas
                var canvasGroups=selectedOb.GetComponentsInParent<CanvasGroup>();
                for (int i = 0, n = canvasGroups.Length; i < n; i++)
                {
                    if (canvasGroups[i].alpha == 0) return false;
                }

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Only a focused UnityEngine.UI.InputField on the selected object counts; any other selection
    /// returns false.
    /// </summary>
    public static bool IsAnInputFieldFocused()
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            // Check if selected object is an input field
            var inputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
            if (inputField)
            {
                return inputField.isFocused;
            }
        }

        return false;
    }

    public static void SelectUIObject(GameObject selectOb)
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(selectOb);
        }
    }

    /// <summary>
    /// If the EventSystem has no first-selected object set, this clears the selection.
    /// </summary>
    public static void SelectFirstUIObject()
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }
    }
    #endregion Input_Interface

    #region SettingHandling
    /// <summary>
    /// Each setter saves the value first, then updates the static field, so stored and in-memory
    /// values match after the call.
    /// </summary>
    public static void SetAllowVibration(bool allow)
    {
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.AllowVibration, allow);
        AllowVibration = allow;
    }

    public static void SetInvertControls(bool invert)
    {
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.InvertControls, invert);
        ControlsInverted = invert;
    }

    public static void SetSwapAttackThrow(bool swap)
    {
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.SwapAttackThrow, swap);
        SwapAttackThrow = swap;
    }

    public static void SetSwapBlockRun(bool swap)
    {
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.SwapBlockRun, swap);
        SwapBlockRun = swap;
    }

    public static void SetPermanentCrosshair(bool permanent)
    {
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.PermanentCrosshair, permanent);
        PermanentCrosshair = permanent;
    }

    public static void SetLookSensitivityMode(bool linear)
    {
        LookSensitivityModeLinear = linear;
    }

    public static void SetConfineCursorInMenus(bool confine)
    {
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.ConfineCursor, confine);
        ConfineCursor = confine;
    }

    /// <summary>
    /// Handler registered in Awake. The cast throws if newValue is not a boxed float, for example a
    /// boxed double.
    /// </summary>
    [SkipRename]
    public static void MouseSensitivityChanged(SettingsManager.SettingKeys settingName, System.Object oldValue, System.Object newValue)
    {
        MouseSensitivity = (float)newValue;
    }

    [SkipRename]
    public static void LookSensitivityChanged(SettingsManager.SettingKeys settingName, System.Object oldValue, System.Object newValue)
    {
        LookSensitivity = (float)newValue;
    }

    #endregion SettingHandling

    #region UI_Utils
    /// <summary>
    /// Converts a RectTransform to a screen rect whose origin is at the top left, using
    /// transform.position directly as pixel coordinates. For example, with size 100x50, scale 1,
    /// position (200,300), pivot (0.5,0.5) and a screen height of 1080: x = 200 - 50 = 150 and y =
    /// 1080 - 300 - 25 = 755, giving the rect (150, 755, 100, 50).
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        rect.x -= (transform.pivot.x * size.x);
        rect.y -= ((1.0f - transform.pivot.y) * size.y);
        return rect;
    }
    #endregion UI_Utils

    #region NamesReplacement
    /// <summary>
    /// Maps raw element names to the names shown in prompts. Awake fills it, and only GetInputName
    /// reads it.
    /// </summary>
    private static Dictionary<string, string> ReplaceInputDisplayNames = new Dictionary<string, string>(10);
    #endregion NamesReplacement
}
