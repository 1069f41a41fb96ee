/*
 * Builds the resolution selector from the display's supported modes. Entries that share a width
 * and height are merged, keeping the highest refresh rate, and the current screen size is inserted
 * if it is missing. Each entry's quality level is its own position, and its label combines the
 * size with a recognised aspect-ratio tag. The resolution and fullscreen buttons both apply
 * through ApplyResolutionAndFullscreen, which a static frame stamp limits to one run per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class GraphicsMenuButtonResolution : FinalMenuScrollerGraphicsOption
{
    const float MinAllowedRatio = 1.25f;

    const string ResolutionFormat = "{0}x{1} {2}";
    const string Ratio4by3 = "4:3";
    const string Ratio5by4 = "5:4";
    const string Ratio16by10 = "16:10";
    const string Ratio16by9 = "16:9";
    const string Ratio21by9 = "21:9";

    const float RatioFloat4by3 = 1.3333334f;
    const float RatioFloat5by4 = 1.25f;
    const float RatioFloat16by10 = 1.6f;
    const float RatioFloat16by9 = 1.7777778f;
    const float RatioFloat21by9 = 2.3333333f;

    /// <summary>
    /// Shared by every instance; it holds the frame of the last apply so a second call in the same
    /// frame does nothing.
    /// </summary>
    static int ChangedOnFrame = -1;

    Resolution[] supportedResolutions;
    string[] supportedResolutionsStrings;

    public GraphicsMenuButtonFullscreen fullscreenButton;

    public override void Init()
    {
        int currentResWidth = Screen.width;
        int currentResHeight = Screen.height;
        supportedResolutions = Screen.resolutions;

        bool currentResFound = false;
        int currentResInsertPoint = -1;
        int numRes = supportedResolutions.Length;
        List<Resolution> distillResolutionList = new List<Resolution>();
        if (numRes>0)
        {
            // Holds one pending resolution and merges following entries of the same size into it,
            // adding it to the list when the size changes. Same-size modes merge only when they
            // are adjacent. With a single mode the loop never runs and the list stays empty.
            Resolution currentResolution = supportedResolutions[0];
            for (int c = 1; c < numRes; c++)
            {
                var newResolution = supportedResolutions[c];
                if (newResolution.width != currentResolution.width || newResolution.height != currentResolution.height)
                {
                    distillResolutionList.Add(currentResolution);
                    // On the last element the loop also adds the new size, since no later pass
                    // would. Example: modes 800x600 then 1024x768 give both entries.
                    if (c == numRes - 1)
                    {
                        distillResolutionList.Add(newResolution);
                    }
                    currentResolution = newResolution;
                }
                else
                {
                    if (newResolution.refreshRate > currentResolution.refreshRate)
                    {
                        currentResolution = newResolution;
                    }
                    if (c == numRes - 1)
                    {
                        distillResolutionList.Add(currentResolution);
                    }
                }
                // The insert point is the list count minus one, clamped to zero, taken at the
                // first mode at least as wide as the screen.
                if (currentResInsertPoint < 0 && newResolution.width >= currentResWidth)
                {
                    currentResInsertPoint = Mathf.Max(0, distillResolutionList.Count - 1);
                }
                if (!currentResFound && newResolution.width == currentResWidth && newResolution.height == currentResHeight)
                {
                    currentResFound = true;
                }
            }
        }
        if (!currentResFound)
        {
            Resolution newRes = new Resolution();
            newRes.width = currentResWidth;
            newRes.height = currentResHeight;
            newRes.refreshRate = 60;
            // When the insert point is unset or at or past the last entry, the current size goes
            // to the front instead.
            if (currentResInsertPoint < 0 || currentResInsertPoint >= distillResolutionList.Count -1)
            {
                currentResInsertPoint = 0;
            }
            distillResolutionList.Insert(currentResInsertPoint, newRes);
        }
        supportedResolutions = distillResolutionList.ToArray();
        numRes = supportedResolutions.Length;
        supportedResolutionsStrings = ConvertResolutionsToStringList(supportedResolutions);

        // The loop below moves both indices to the entry that matches the current size. The
        // insertion above ensures such an entry exists, and the last match wins.
        graphicsOptionsIndex = 0;
        graphicsMenuOption = new GraphicsOptionsMenu.GraphicsMenuOption();
        graphicsMenuOption.qualityLevels = new int[numRes];
        graphicsMenuOption.qualityLevelName = new string[numRes];

        Labels = supportedResolutionsStrings;
        for (int c = 0; c < numRes; c++)
        {
            graphicsMenuOption.qualityLevels[c] = c;
            graphicsMenuOption.qualityLevelName[c] = supportedResolutionsStrings[c];
            if (currentResWidth == supportedResolutions[c].width && currentResHeight == supportedResolutions[c].height)
            {
                graphicsOptionsIndex = c;
                appliedGraphicsOptionsIndex = c;
            }
        }
        SetToIndex(graphicsOptionsIndex, true);
    }

    public override void ChangesApplied()
    {
        optionChanged = false;
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            ApplyResolutionAndFullscreen();
        }
        appliedGraphicsOptionsIndex = graphicsOptionsIndex;
    }

    public void ApplyResolutionAndFullscreen()
    {
        if (ChangedOnFrame<Time.frameCount)
        {
            ChangedOnFrame = Time.frameCount;
            Resolution res = supportedResolutions[graphicsOptionsIndex];
            // Calls SetResolution only when the size or the fullscreen state differs from the
            // screen's current state.
            if (res.width != Screen.width || res.height != Screen.height || Screen.fullScreen != (fullscreenButton.graphicsOptionsIndex == 1))
            {
                GraphicsManager.SetResolution(res.width, res.height, fullscreenButton.graphicsOptionsIndex == 1);
            }
        }
    }

    public static string[] ConvertResolutionsToStringList(Resolution[] resolutions)
    {
        int resolutionCount = resolutions.Length;
        string[] ret = new string[resolutionCount];
        for (int c = 0; c < resolutionCount; c++)
        {
            string ratioString;
            // Example: 1920x1080 gives about 1.7778, within 0.03 of the 16:9 value, so the label
            // is "1920x1080 16:9". The checks run in order and the first one within tolerance
            // wins. An unmatched ratio gets an empty tag, leaving a trailing space.
            float ratio = resolutions[c].width * 1f / (resolutions[c].height * 1f);
            if (Mathf.Abs(ratio - RatioFloat4by3) < 0.03f)
            {
                ratioString = Ratio4by3;
            }
            else if (Mathf.Abs(ratio - RatioFloat5by4) < 0.03f)
            {
                ratioString = Ratio5by4;
            }
            else if (Mathf.Abs(ratio - RatioFloat16by10) < 0.03f)
            {
                ratioString = Ratio16by10;
            }
            else if (Mathf.Abs(ratio - RatioFloat16by9) < 0.03f)
            {
                ratioString = Ratio16by9;
            }
            else if (Mathf.Abs(ratio - RatioFloat21by9) < 0.03f)
            {
                ratioString = Ratio21by9;
            }
            else
            {
                ratioString = "";
            }

            ret[c] = string.Format(ResolutionFormat, resolutions[c].width, resolutions[c].height, ratioString);
        }
        return ret;
    }
}
