/*
 * Closes open dropdown lists by destroying every GameObject under the cached Dropdown that carries
 * a Canvas. HideAllDropdowns applies this to each DropdownFixer found under a given parent. By
 * default, GetComponentsInChildren skips inactive objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownFixer : MonoBehaviour
{
	private Dropdown dropdown;

	private void OnEnable()
	{
		dropdown = GetComponent<Dropdown>();
	}

	public void Hide()
	{
		// Does nothing until OnEnable has cached a Dropdown from this GameObject.
		if (!dropdown)
		{
			return;
		}
		Canvas[] componentsInChildren = dropdown.GetComponentsInChildren<Canvas>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i])
			{
				Object.Destroy(componentsInChildren[i].gameObject);
			}
		}
	}

	public static void HideAllDropdowns(Transform parentTransform)
	{
		DropdownFixer[] componentsInChildren = parentTransform.GetComponentsInChildren<DropdownFixer>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i])
			{
				componentsInChildren[i].Hide();
			}
		}
	}
}
