/*
 * Checkbox for the controls-help setting: enabling shows the current value, and each press flips
 * it and ticks to match the result.
 */
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

public class InputMenuButtonControlsHelp : OptionsMenuToggleButton
{
	private void OnEnable()
	{
		this.tickImage.enabled = ControlsHelp.ShowControlsHelpActual;
	}

	[SkipRename]
	public override void ButtonPressed()
	{
		ControlsHelp.SetHelpVisibility(!ControlsHelp.ShowControlsHelpActual);
		this.tickImage.enabled = ControlsHelp.ShowControlsHelpActual;
	}
}
