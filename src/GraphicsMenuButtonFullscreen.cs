/*
 * A two-entry selector where index 0 is windowed and 1 is fullscreen, initialised from
 * Screen.fullScreen. Both indices start equal, so the option does not begin as changed. Applying
 * does not set the mode here; it calls the resolution button, which reads this button's index and
 * applies size and mode together.
 */
using UnityEngine;

public class GraphicsMenuButtonFullscreen : FinalMenuScrollerGraphicsOption
{
    public GraphicsMenuButtonResolution resolutionButton;

    public override void Init()
    {
        graphicsOptionsIndex = Screen.fullScreen?1:0;
        appliedGraphicsOptionsIndex = graphicsOptionsIndex;
        graphicsMenuOption = new GraphicsOptionsMenu.GraphicsMenuOption();
        graphicsMenuOption.qualityLevels = new int[2];
        graphicsMenuOption.qualityLevels[0] = 0;
        graphicsMenuOption.qualityLevels[1] = 1;
        graphicsMenuOption.qualityLevelName = new string[2];
        graphicsMenuOption.qualityLevelName[0] = "WINDOW";
        graphicsMenuOption.qualityLevelName[1] = "FULLSCREEN";

        Labels = new string[2] { "WINDOW", "FULLSCREEN" };
        SetToIndex(graphicsOptionsIndex, true);
    }

    public override void ChangesApplied()
    {
        optionChanged = false;
        // Unlike the base class, this writes no quality value and leaves the text colour alone.
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            resolutionButton.ApplyResolutionAndFullscreen();
        }
        appliedGraphicsOptionsIndex = graphicsOptionsIndex;
    }
}
