/*
 * Binds a UI Toggle to one LevelModifiers modifier. On enable it resolves the modifier, shows its
 * current setting and listens for changes; on a change it writes the setting back. Turning a
 * toggle on also forces linked toggles off or on and calls their handlers, so their modifiers
 * update too. In UGC mode, a modifier not allowed there deactivates the toggle.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class ModifierToggle : MonoBehaviour
{
	public LevelModifiers.Modifier modifier;

	public ModifierToggle[] disableWhenEnabled;

	public ModifierToggle[] enableWhenEnabled;

	public bool forUGCLevels;

	private void Awake()
	{
		if (forUGCLevels && !LevelModifiers.CanUseModifierInUGCLevel(modifier))
		{
			base.gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		if (forUGCLevels && !LevelModifiers.CanUseModifierInUGCLevel(modifier))
		{
			return;
		}
		// None is the unset value here: the real modifier is then read from the
		// object name after "Toggle-".
		if (modifier == LevelModifiers.Modifier.None)
		{
			modifier = LevelModifiers.FindModifierFromString(base.name.Replace("Toggle-", ""));
		}
		// Setting isOn before adding the listener keeps this sync from writing the value back.
		GetComponent<Toggle>().isOn = LevelModifiers.IsModifierSet(modifier, true);
		// OnDisable removes this listener, so enable and disable cycles do not stack handlers.
		GetComponent<Toggle>().onValueChanged.AddListener(ToggleModifier);
	}

	private void OnDisable()
	{
		if (GetComponent<Toggle>())
		{
			GetComponent<Toggle>().onValueChanged.RemoveListener(ToggleModifier);
		}
	}

	public void SetToggleToModifierSetting()
	{
		GetComponent<Toggle>().isOn = LevelModifiers.IsModifierSet(modifier, true);
	}

	[SkipRename]
	public void ToggleModifier(bool isChecked)
	{
		if (isChecked)
		{
			for (int i = 0; i < disableWhenEnabled.Length; i++)
			{
				disableWhenEnabled[i].GetComponent<Toggle>().isOn = false;
				// The direct call writes the linked modifier even when that toggle's listener is
				// not attached or its isOn did not change.
				disableWhenEnabled[i].ToggleModifier(isChecked: false);
			}
			for (int j = 0; j < enableWhenEnabled.Length; j++)
			{
				enableWhenEnabled[j].GetComponent<Toggle>().isOn = true;
				enableWhenEnabled[j].ToggleModifier(isChecked: true);
			}
		}
		// Writes the toggle's actual state rather than isChecked; for the direct calls above, the
		// two match.
		LevelModifiers.SetModifier(modifier, GetComponent<Toggle>().isOn);
	}
}
