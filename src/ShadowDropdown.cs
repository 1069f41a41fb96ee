using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Collections.Generic;

public class ShadowDropdown : MonoBehaviour
{
	public Dropdown shadowDropdown;

	private void OnEnable()
	{
		#if !PTTR_PAID_ONLY
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(3);

		options.Add(new Dropdown.OptionData("SOFT SHADOWS"));
		options.Add(new Dropdown.OptionData("HARD SHADOWS"));
		options.Add(new Dropdown.OptionData("NO SHADOWS"));

		shadowDropdown.options = options;
		shadowDropdown.value = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.GraphicsOption.Shadows);
		#endif
	}

	#if !PTTR_PAID_ONLY
	public void SetShadowQuality()
	{
		int quality = shadowDropdown.value;
		GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.GraphicsOption.Shadows, quality);

		// hide dropdown (controller only)
		DropdownFixer dropdownFixer = GetComponent<DropdownFixer>();
		if(dropdownFixer)
		{
			dropdownFixer.Hide();
		}
	}
	#endif
}
