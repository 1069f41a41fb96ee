/*
 * Fills a dropdown with one entry per screen size and applies the chosen size or fullscreen state
 * through GraphicsManager. OnEnable merges runs of identical sizes, keeping the highest refresh
 * rate, labels them with ConvertResolutionsToStringList and preselects the current size. Update
 * keeps the fullscreen toggle in step with the actual screen mode.
 */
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
		int resolutionCount = this.supportedResolutions.Length;
		List<Resolution> uniqueResolutions = new List<Resolution>();
		Resolution resolution = this.supportedResolutions[0];
		// Merging assumes equal sizes are adjacent: 1920x1080 at 60 and 144 followed by 2560x1440
		// at 60 becomes 1920x1080 at 144 and 2560x1440 at 60. A single entry skips the loop and is
		// added here.
		if (resolutionCount == 1)
		{
			uniqueResolutions.Add(resolution);
		}
		for (int i = 1; i < resolutionCount; i++)
		{
			Resolution nextResolution = this.supportedResolutions[i];
			if (nextResolution.width == resolution.width && nextResolution.height == resolution.height)
			{
				if (nextResolution.refreshRate > resolution.refreshRate)
				{
					resolution = nextResolution;
				}
				// The run ending at the last index is added with its highest refresh rate.
				if (i == resolutionCount - 1)
				{
					uniqueResolutions.Add(resolution);
				}
			}
			else
			{
				uniqueResolutions.Add(resolution);
				if (i == resolutionCount - 1)
				{
					uniqueResolutions.Add(nextResolution);
				}
				resolution = nextResolution;
			}
		}
		this.supportedResolutions = uniqueResolutions.ToArray();
		resolutionCount = this.supportedResolutions.Length;
		this.supportedResolutionsStrings = ResolutionDropdown.ConvertResolutionsToStringList(this.supportedResolutions);
		int currentIndex = 0;
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(resolutionCount);
		for (int j = 0; j < resolutionCount; j++)
		{
			// Matching is by width and height only; if nothing matches, the first entry stays
			// selected.
			if (Screen.width == this.supportedResolutions[j].width && Screen.height == this.supportedResolutions[j].height)
			{
				currentIndex = j;
			}
			options.Add(new Dropdown.OptionData(this.supportedResolutionsStrings[j]));
		}
		this.resolutionDropdown.options = options;
		this.resolutionDropdown.value = currentIndex;
	}

	private void OnDestroy()
	{
		ResolutionDropdown.Instance = null;
	}

	private void Update()
	{
		// SetFullscreen compares the same two values, so a toggle that merely follows the screen
		// requests no switch.
		if (this.fullscreenToggle.isOn != Screen.fullScreen)
		{
			this.fullscreenToggle.isOn = Screen.fullScreen;
		}
	}

	public void SetResolution()
	{
		int selectedIndex = this.resolutionDropdown.value;
		// Canvas objects under the dropdown, such as an open option list, are destroyed before the
		// new size is applied.
		foreach (Canvas canvas in this.resolutionDropdown.GetComponentsInChildren<Canvas>())
		{
			if (canvas != null)
			{
				UnityEngine.Object.Destroy(canvas.gameObject);
			}
		}
		Resolution resolution = this.supportedResolutions[selectedIndex];
		// Nothing is requested if the size already matches, and the current fullscreen state is
		// kept.
		if (resolution.width != Screen.width || resolution.height != Screen.height)
		{
			GraphicsManager.SetResolution(resolution.width, resolution.height, Screen.fullScreen, -1, false);
		}
	}

	/// <summary>
	/// Waits one frame, then leaves fullscreen.
	/// </summary>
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
		int resolutionCount = resolutions.Length;
		string[] labels = new string[resolutionCount];
		for (int i = 0; i < resolutionCount; i++)
		{
			string aspectLabel;
			// A ratio within 0.03 of a known one gets its label: 1920x1080 gives 1.778 and
			// "1920x1080 16:9", while 2560x1080 gives 2.37 and no label, leaving a trailing space.
			float aspectRatio = resolutions[i].width * 1f / (resolutions[i].height * 1f);
			if (Mathf.Abs(aspectRatio - RatioFloat4by3) < 0.03f)
			{
				aspectLabel = "4:3";
			}
			else if (Mathf.Abs(aspectRatio - RatioFloat5by4) < 0.03f)
			{
				aspectLabel = "5:4";
			}
			else if (Mathf.Abs(aspectRatio - RatioFloat16by10) < 0.03f)
			{
				aspectLabel = "16:10";
			}
			else if (Mathf.Abs(aspectRatio - RatioFloat16by9) < 0.03f)
			{
				aspectLabel = "16:9";
			}
			else
			{
				aspectLabel = "";
			}
			labels[i] = string.Format("{0}x{1} {2}", resolutions[i].width, resolutions[i].height, aspectLabel);
		}
		return labels;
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
