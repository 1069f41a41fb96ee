/*
 * Binds one menu scroller to one game setting chosen in the inspector. When enabled, it reads the
 * setting's stored value into the scroller. After that, each LateUpdate compares the scroller's
 * index with the last index seen, and on a change writes the new value through the matching
 * InputSystem, GraphicsManager or ControlsHelp setter. Most settings have two positions: index 1
 * means on, and any other index means off.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuOptionScrollToggle : MonoBehaviour {
	public enum Setting {
        ControlsHelp,
		GamepadVibration,
        InvertYLook,
        LockCursor,
        ShowCrosshair,
        LookSensitivityMode,
        UseMaxFramerate,
        MotionBlur,
        SwapAttackThrow,
        SwapBlockRun,
        ModePerformanceResolution
	}

    public Setting setting;

    private FinalMenuScrollerButton scroller;
    /// <summary>
    /// Starts at -1, which never matches a real index, until OnEnable records the synced position.
    /// </summary>
    private int previousIndex = -1;

    void OnEnable() {
        scroller = GetComponent<FinalMenuScrollerButton>();
        SetScrollerToSetting();

        // Recorded after syncing, so the value just loaded is not written back on the next
        // LateUpdate. Only later changes by the user are applied.
        previousIndex = scroller.index;
    }

	void LateUpdate () {
		if (previousIndex != scroller.index) {
			previousIndex = scroller.index;
			switch (setting) {
				case Setting.ControlsHelp:
					// The boolean setters here treat any index other than 1 as off, so on a
					// scroller with more than two positions only position 1 means on.
					ControlsHelp.SetHelpVisibility(scroller.index == 1);
					break;
				case Setting.InvertYLook:
					InputSystem.SetInvertControls(scroller.index == 1);
					break;
                case Setting.LockCursor:
                    InputSystem.SetConfineCursorInMenus(scroller.index == 1);
                    break;
                case Setting.ShowCrosshair:
                    InputSystem.SetPermanentCrosshair(scroller.index == 1);
                    break;
                case Setting.GamepadVibration:
                    InputSystem.SetAllowVibration(scroller.index == 1);
                    break;
                case Setting.LookSensitivityMode:
                    InputSystem.SetLookSensitivityMode(scroller.index == 1);
                    break;
                case Setting.UseMaxFramerate:
                    Debug.Log("UseMaxFramerate Scroller changed to " + (scroller.index == 1));
                    GraphicsManager.SetUseMaxFramerate(scroller.index == 1);
                    break;
                case Setting.MotionBlur:
                    // Motion blur is stored as a quality level: index 1 writes quality 1 and index
                    // 0 writes quality 0.
                    GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.MotionBlur, scroller.index == 1 ? 1 : 0);
                    break;
                case Setting.SwapAttackThrow:
                    InputSystem.SetSwapAttackThrow(scroller.index == 1);
                    break;
                case Setting.SwapBlockRun:
                    InputSystem.SetSwapBlockRun(scroller.index == 1);
                    break;
                case Setting.ModePerformanceResolution:
                    // Passes the raw index, so scroller positions correspond one to one with the
                    // value that SetScrollerToSetting reads back from
                    // GraphicsManager.ModePerformanceResolution.
                    GraphicsManager.SetModePerformanceResolution(scroller.index);
                    break;
			}
		}
	}

    /// <summary>
    /// Runs on every enable, so reopening the menu shows the currently stored value of each
    /// setting.
    /// </summary>
    private void SetScrollerToSetting() {
        switch (setting) {
            case Setting.ControlsHelp:
                scroller.SetToIndex(ControlsHelp.ShowControlsHelpActual ? 1 : 0);
                break;
            case Setting.InvertYLook:
                scroller.SetToIndex(InputSystem.ControlsInverted ? 1 : 0);
                break;
            case Setting.LockCursor:
                scroller.SetToIndex(InputSystem.ConfineCursor ? 1 : 0);
                break;
            case Setting.ShowCrosshair:
                scroller.SetToIndex(InputSystem.PermanentCrosshair ? 1 : 0);
                break;
            case Setting.GamepadVibration:
                scroller.SetToIndex(InputSystem.AllowVibration ? 1 : 0);
                break;
            case Setting.LookSensitivityMode:
                scroller.SetToIndex(InputSystem.LookSensitivityModeLinear ? 1 : 0);
                break;
            case Setting.UseMaxFramerate:
                scroller.SetToIndex(GraphicsManager.UseMaxFramerate ? 1 : 0);
                break;
            case Setting.MotionBlur:
                // Any quality of 1 or more shows as on. For example, quality 2 shows index 1, and
                // toggling off and on again then writes quality 1.
                scroller.SetToIndex(GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.MotionBlur) < 1 ? 0 : 1);
                break;
            case Setting.SwapAttackThrow:
                scroller.SetToIndex(InputSystem.SwapAttackThrow ? 1 : 0);
                break;
            case Setting.SwapBlockRun:
                scroller.SetToIndex(InputSystem.SwapBlockRun ? 1 : 0);
                break;
            case Setting.ModePerformanceResolution:
                scroller.SetToIndex(GraphicsManager.ModePerformanceResolution);
                break;
        }
    }
}
