/*
 * Base for settings pages. The static SettingsShowing flag is set on enable and cleared on destroy
 * or by CloseSettings, which destroys the page. The flag is shared by all pages, so destroying one
 * clears it even if another is still open. firstSelectedItem gives openers the object to focus.
 */
using System;
using Beebyte.Obfuscator;
using I2.Loc;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
	public static bool SettingsShowing;
	
	protected virtual void OnEnable()
	{
		SettingsUI.SettingsShowing = true;
	}

	protected virtual void OnDestroy()
	{
		SettingsUI.SettingsShowing = false;
	}

	[SkipRename]
	public virtual void CloseSettings()
	{
		UnityEngine.Object.Destroy(base.gameObject);
		SettingsUI.SettingsShowing = false;
	}

	public GameObject firstSelectedItem;
}
