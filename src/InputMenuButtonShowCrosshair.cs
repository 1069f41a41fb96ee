/*
 * Checkbox for a permanent crosshair: enabling shows the current value, and each press flips it
 * and ticks to match the result.
 */
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

public class InputMenuButtonShowCrosshair : OptionsMenuToggleButton
{
	private void OnEnable()
	{
		this.tickImage.enabled = InputSystem.PermanentCrosshair;
	}

	[SkipRename]
	public override void ButtonPressed()
	{
		InputSystem.SetPermanentCrosshair(!InputSystem.PermanentCrosshair);
		this.tickImage.enabled = InputSystem.PermanentCrosshair;
	}
}
