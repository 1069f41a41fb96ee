/*
 * Input settings page that opens the control mapper. On the frame Update sees the mapper go from
 * open to closed, it returns focus to firstSelectedItem.
 */
using Beebyte.Obfuscator;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;

public class InputOptionsMenu : SettingsUI
{
	[SkipRename]
	public void OpenControlsRemapper()
	{
		ControlMapperHelper.ShowControlMapper();
	}

	private void Update()
	{
		if (this.controlMapperShowing && !ControlMapperHelper.IsControlMapperOpen())
		{
			InputSystem.SelectUIObject(this.firstSelectedItem);
		}
		this.controlMapperShowing = ControlMapperHelper.IsControlMapperOpen();
	}

	private bool controlMapperShowing;
}
