/*
 * Holds one pack's five head and five body toggles within an appearance row. Show reveals only the
 * entries the pack has in its head and body arrays, and resets every toggle to off.
 * ToggleValueChanged forwards user changes to the owning appearance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelEditorCustomTexturePackToggle : MonoBehaviour
{
	public Toggle[] headToggles;
	public Toggle[] bodyToggles;
	public LevelEditorCustomTextureAppearance appearance;

	public void Hide()
	{
		for (int i = 0; i < 5; i++)
		{
			headToggles[i].isOn = false;
			headToggles[i].gameObject.SetActive(false);
			bodyToggles[i].isOn = false;
			bodyToggles[i].gameObject.SetActive(false);
		}
	}

	public void Show(UGCTexturePack texturePack)
	{
		for (int i = 0; i < 5; i++)
		{
			if (texturePack.head[i])
			{
				headToggles[i].isOn = false;
				headToggles[i].gameObject.SetActive(true);
			}
			else
			{
				headToggles[i].isOn = false;
				headToggles[i].gameObject.SetActive(false);
			}
			if (texturePack.body[i])
			{
				bodyToggles[i].isOn = false;
				bodyToggles[i].gameObject.SetActive(true);
			}
			else
			{
				bodyToggles[i].isOn = false;
				bodyToggles[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetHeadToggle(int index, bool setOn)
	{
		headToggles[index].isOn = setOn;
	}

	public void SetBodyToggle(int index, bool setOn)
	{
		bodyToggles[index].isOn = setOn;
	}

	public void SetAllToOff()
	{
		for (int i = 0; i < headToggles.Length; i++)
		{
			headToggles[i].isOn = false;
		}
		for (int i = 0; i < bodyToggles.Length; i++)
		{
			bodyToggles[i].isOn = false;
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ToggleValueChanged()
	{
		// appearance is null until the owning row's Init assigns it, and changes made while
		// UpdatingGameSettings is set are ignored.
		if (!LevelEditorUI.UpdatingGameSettings && appearance)
		{
			appearance.TogglesChanged();
		}
	}
}
