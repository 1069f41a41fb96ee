/*
 * Checkbox for inverted Y look: enabling shows the current value, and each press flips it and
 * ticks to match the result.
 */
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

public class InputMenuButtonInvertYLook : OptionsMenuToggleButton
{
	private void OnEnable()
	{
		this.tickImage.enabled = InputSystem.ControlsInverted;
	}

	[SkipRename]
	public override void ButtonPressed()
	{
		InputSystem.SetInvertControls(!InputSystem.ControlsInverted);
		this.tickImage.enabled = InputSystem.ControlsInverted;
	}
}
