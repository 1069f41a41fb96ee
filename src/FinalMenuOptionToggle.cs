/*
 * Links an on/off toggle to one of five settings, in the same way as the scroller version.
 * OnEnable copies the stored value into the toggle's isOn, and LateUpdate writes isOn back through
 * the matching setter whenever it differs from the value last seen.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuOptionToggle : MonoBehaviour {
	public enum Setting {
        ControlsHelp,
        GamepadVibration,
        InvertYLook,
        LockCursor,
        ShowCrosshair
	}

	public Setting setting;
    /// <summary>
    /// Holds the last isOn value seen. It is updated before the switch, so it is also the value
    /// passed to the setter.
    /// </summary>
    private bool previous;
    private JALVIRIOToggle toggle;

	void OnEnable () {
        toggle = GetComponent<JALVIRIOToggle>();
        SetScrollerToSetting();
        // Captured after syncing, so the value just loaded is not pushed back as a change.
        previous = toggle.isOn;
	}
	
	void LateUpdate () {
        if (previous != toggle.isOn) {
            previous = toggle.isOn;
            switch (setting) {
                case Setting.ControlsHelp:
                    ControlsHelp.SetHelpVisibility(previous);
                    break;
                case Setting.InvertYLook:
                    InputSystem.SetInvertControls(previous);
                    break;
                case Setting.LockCursor:
                    InputSystem.SetConfineCursorInMenus(previous);
                    break;
                case Setting.ShowCrosshair:
                    InputSystem.SetPermanentCrosshair(previous);
                    break;
                case Setting.GamepadVibration:
                    InputSystem.SetAllowVibration(previous);
                    break;
            }
        }
	}

    /// <summary>
    /// Copies each stored setting into isOn. It runs on every enable, so reopening the menu shows
    /// current values.
    /// </summary>
    private void SetScrollerToSetting() {
        switch (setting) {
            case Setting.ControlsHelp:
                toggle.isOn = ControlsHelp.ShowControlsHelpActual;
                break;
            case Setting.InvertYLook:
                toggle.isOn = InputSystem.ControlsInverted;
                break;
            case Setting.LockCursor:
                toggle.isOn = InputSystem.ConfineCursor;
                break;
            case Setting.ShowCrosshair:
                toggle.isOn = InputSystem.PermanentCrosshair;
                break;
            case Setting.GamepadVibration:
                toggle.isOn = InputSystem.AllowVibration;
                break;
        }
    }
}
