/*
 * Checkbox for confining the cursor in menus: enabling shows the current value, and each press
 * flips it and ticks to match.
 */
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

public class InputMenuButtonLockCursor : OptionsMenuToggleButton
{
	private void OnEnable()
	{
		this.tickImage.enabled = InputSystem.ConfineCursor;
	}

	[SkipRename]
	public override void ButtonPressed()
	{
		InputSystem.SetConfineCursorInMenus(!InputSystem.ConfineCursor);
		this.tickImage.enabled = InputSystem.ConfineCursor;
	}
}
