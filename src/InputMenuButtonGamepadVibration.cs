/*
 * Checkbox for gamepad vibration: enabling shows the current value, and each press flips it and
 * ticks to match the result.
 */
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

public class InputMenuButtonGamepadVibration : OptionsMenuToggleButton
{
	private void OnEnable()
	{
		this.tickImage.enabled = InputSystem.AllowVibration;
	}

	[SkipRename]
	public override void ButtonPressed()
	{
		InputSystem.SetAllowVibration(!InputSystem.AllowVibration);
		this.tickImage.enabled = InputSystem.AllowVibration;
	}
}
