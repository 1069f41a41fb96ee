using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResolutionDropdown : MonoBehaviour
{
	private void OnEnable()
	{
		ResolutionDropdown.Instance = this;
		this.supportedResolutions = Screen.resolutions;
		int num = this.supportedResolutions.Length;
		List<Resolution> list = new List<Resolution>();
		// Screen.resolutions is walked in order, and the highest refresh rate is kept for each run
		// of equal sizes. This relies on equal sizes being next to each other, and it throws if
		// the list is empty.
		Resolution resolution = this.supportedResolutions[0];
		if (num == 1)
		{
			list.Add(resolution);
		}
		for (int i = 1; i < num; i++)
		{
			Resolution resolution2 = this.supportedResolutions[i];
			if (resolution2.width == resolution.width && resolution2.height == resolution.height)
			{
				if (resolution2.refreshRate > resolution.refreshRate)
				{
					resolution = resolution2;
					// The last entry is added here only when it also raises the refresh rate.
					// Otherwise the run ending at the last index is never added.
					if (i == num - 1)
					{
						list.Add(resolution);
					}
				}
			}
			else
			{
				list.Add(resolution);
				if (i == num - 1)
				{
					list.Add(resolution2);
				}
				resolution = resolution2;
			}
		}
		this.supportedResolutions = list.ToArray();
		num = this.supportedResolutions.Length;
		this.supportedResolutionsStrings = ResolutionDropdown.ConvertResolutionsToStringList(this.supportedResolutions);
		int num2 = 0;
		List<Dropdown.OptionData> list2 = new List<Dropdown.OptionData>(num);
		for (int j = 0; j < num; j++)
		{
			// The dropdown defaults to index 0 when the current screen size is not in the list.
			if (Screen.width == this.supportedResolutions[j].width && Screen.height == this.supportedResolutions[j].height)
			{
				num2 = j;
			}
			list2.Add(new Dropdown.OptionData(this.supportedResolutionsStrings[j]));
		}
		this.resolutionDropdown.options = list2;
		this.resolutionDropdown.value = num2;
	}

	private void OnDestroy()
	{
		ResolutionDropdown.Instance = null;
	}

	private void Update()
	{
		if (this.fullscreenToggle.isOn != Screen.fullScreen)
		{
			this.fullscreenToggle.isOn = Screen.fullScreen;
		}
	}

	public void SetResolution()
	{
		int num = this.resolutionDropdown.value;
		// This destroys child canvases under the dropdown, such as its open list, before the
		// resolution changes.
		foreach (Canvas canvas in this.resolutionDropdown.GetComponentsInChildren<Canvas>())
		{
			if (canvas != null)
			{
				UnityEngine.Object.Destroy(canvas.gameObject);
			}
		}
		Resolution resolution = this.supportedResolutions[num];
		if (resolution.width != Screen.width || resolution.height != Screen.height)
		{
			GraphicsManager.SetResolution(resolution.width, resolution.height, Screen.fullScreen, -1, false);
		}
	}

	private IEnumerator SetWindowed()
	{
		yield return null;
		Screen.fullScreen = false;
		yield break;
	}

	public void SetFullscreen()
	{
		if (Screen.fullScreen != this.fullscreenToggle.isOn)
		{
			GraphicsManager.SetFullScreen(this.fullscreenToggle.isOn);
		}
	}

	public static string[] ConvertResolutionsToStringList(Resolution[] resolutions)
	{
		int num = resolutions.Length;
		string[] array = new string[num];
		for (int i = 0; i < num; i++)
		{
			string text;
			// The ratio label is matched within ±0.03; anything else, such as 21:9, gets an empty
			// label and the text ends with a trailing space.
			float num2 = (float)resolutions[i].width * 1f / ((float)resolutions[i].height * 1f);
			if (Mathf.Abs(num2 - 1.3333334f) < 0.03f)
			{
				text = "4:3";
			}
			else if (Mathf.Abs(num2 - 1.25f) < 0.03f)
			{
				text = "5:4";
			}
			else if (Mathf.Abs(num2 - 1.6f) < 0.03f)
			{
				text = "16:10";
			}
			else if (Mathf.Abs(num2 - 1.7777778f) < 0.03f)
			{
				text = "16:9";
			}
			else
			{
				text = "";
			}
			array[i] = string.Format("{0}x{1} {2}", resolutions[i].width, resolutions[i].height, text);
		}
		return array;
	}

	private const float MinAllowedRatio = 1.25f;

	private const string ResolutionFormat = "{0}x{1} {2}";

	private const string Ratio4by3 = "4:3";

	private const string Ratio5by4 = "5:4";

	private const string Ratio16by10 = "16:10";

	private const string Ratio16by9 = "16:9";

	private const string Ratio21by9 = "21:9";

	private const float RatioFloat4by3 = 1.3333334f;

	private const float RatioFloat5by4 = 1.25f;

	private const float RatioFloat16by10 = 1.6f;

	private const float RatioFloat16by9 = 1.7777778f;

	private Resolution[] supportedResolutions;

	private string[] supportedResolutionsStrings;

	public Dropdown resolutionDropdown;

	public Toggle fullscreenToggle;

	public static ResolutionDropdown Instance;
}
