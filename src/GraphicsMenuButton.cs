/*
 * A left/right selector for one graphics setting that keeps a pending index and an applied index
 * into the option's quality levels. It shows the selected level's name, tints the text while the
 * two indices differ, and dims the arrows at either end. Init reads the current quality from
 * GraphicsManager and aligns both indices to it. The stepping methods change only the pending
 * index and report to the owning GraphicsOptionsMenu through SetGraphicsOption. ChangesApplied
 * writes the pending level through GraphicsManager, and ChangesCancelled restores the applied
 * index.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class GraphicsMenuButton : MonoBehaviour
{
    protected static Color NormalTextColour = Color.white;
    protected static Color ChangedTextColour = Color.cyan;

    [System.NonSerialized]
    public GraphicsOptionsMenu graphicsOptionsMenu;

    public Text buttonText;
    public Button buttonLeft;
    public Button buttonRight;
    public bool doTranslation = true;

    /// <summary>
    /// Pending selection, as a position in graphicsMenuOption.qualityLevels rather than a quality
    /// value.
    /// </summary>
    public int graphicsOptionsIndex = 0;
    /// <summary>
    /// Index last applied or found by Init; IsChanged compares it with the pending index.
    /// </summary>
    protected int appliedGraphicsOptionsIndex = 0;

    [System.NonSerialized]
    public GraphicsOptionsMenu.GraphicsMenuOption graphicsMenuOption;
    /// <summary>
    /// Records whether the menu has been told of a difference, so OptionChanged and OptionUnchanged
    /// each fire once per transition rather than on every step.
    /// </summary>
    protected bool optionChanged = false;

    public virtual void Init()
    {
        // A negative graphicsOption skips the lookup, so both indices keep their current values.
        if (graphicsMenuOption != null && graphicsMenuOption.graphicsOption>=0)
        {
            int currentQuality = GraphicsManager.GetGraphicsOptionQuality(graphicsMenuOption.graphicsOption);
            int length = graphicsMenuOption.qualityLevels.Length;
            bool found = false;
            // Maps the stored quality value back to its position, and the first match wins.
            // Example: levels {0,2,4} with current quality 2 give index 1.
            for (int c=0;c<length;c++)
            {
                if (graphicsMenuOption.qualityLevels[c] == currentQuality)
                {
                    appliedGraphicsOptionsIndex = c;
                    graphicsOptionsIndex = appliedGraphicsOptionsIndex;
                    buttonText.text = LocalisationManager.Translate(graphicsMenuOption.qualityLevelName[graphicsOptionsIndex]);
                    found = true;
                    break;
                }
            }
            // When there is no match, the indices and the text stay as they were.
            if (!found)
            {
                Debug.LogError("GraphicsMenuButton.Init did not find quality");
            }
        }

        SetLeftRightButtonStates();
    }
    public virtual bool IsChanged()
    {
        return (appliedGraphicsOptionsIndex != graphicsOptionsIndex); 
    }

    [SkipRename]
    public virtual void IncrementOption()
    {
        graphicsOptionsIndex++;
        // Stops at the last level instead of wrapping around, unlike NextOption.
        if (graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length)
        {
            graphicsOptionsIndex = graphicsMenuOption.qualityLevels.Length-1;
        }
        SetGraphicsOption();
    }
    [SkipRename]
    public virtual void DecrementOption()
    {
        graphicsOptionsIndex--;
        if (graphicsOptionsIndex < 0)
        {
            graphicsOptionsIndex = 0;
        }
        SetGraphicsOption();
    }
    [SkipRename]
    public virtual void NextOption()
    {
        graphicsOptionsIndex++;
        // Wraps to the first level, so repeated presses cycle through all levels.
        if (graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length)
        {
            graphicsOptionsIndex = 0;
        }
        SetGraphicsOption();
    }

    [SkipRename]
    public virtual void SetOption(int index)
    {
        // The caller must pass an index within qualityLevels, because it reads qualityLevelName
        // directly. Passing true suppresses the menu's ChangeMade call.
        graphicsOptionsIndex = index;
        SetGraphicsOption(true);
    }

    public virtual void SetGraphicsOption(bool ignoreChange = false)
    {
        // OptionChanged fires only on the first step away from the applied index. OptionUnchanged
        // fires only when a later step returns to it.
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            if (!optionChanged)
            {
                graphicsOptionsMenu.OptionChanged();
            }
            optionChanged = true;
            buttonText.color = ChangedTextColour;
        }
        else
        {
            if (optionChanged)
            {
                graphicsOptionsMenu.OptionUnchanged();
                optionChanged = false;
                buttonText.color = NormalTextColour;
            }
        }

        if (!ignoreChange)
        {
            graphicsOptionsMenu.ChangeMade();
        }

        if (doTranslation)
        {
            buttonText.text = LocalisationManager.Translate(graphicsMenuOption.qualityLevelName[graphicsOptionsIndex]);
        }
        else
        {
            buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];
        }

        SetLeftRightButtonStates();
    }

    protected virtual void SetLeftRightButtonStates()
    {
        // Dimming uses a CanvasGroup that each arrow button must carry.
        if (graphicsOptionsIndex <= 0)
        {
            buttonLeft.interactable = false;
            buttonLeft.GetComponent<CanvasGroup>().alpha = 0.25f;
        }
        else
        {
            buttonLeft.interactable = true;
            buttonLeft.GetComponent<CanvasGroup>().alpha = 1f;
        }
        // Without a graphicsMenuOption the right arrow stays enabled.
        if (graphicsMenuOption != null && graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length-1)
        {
            buttonRight.interactable = false;
            buttonRight.GetComponent<CanvasGroup>().alpha = 0.25f;
        }
        else
        {
            buttonRight.interactable = true;
            buttonRight.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    public virtual void ChangesApplied()
    {
        optionChanged = false;
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            if (graphicsMenuOption != null)
            {
                // Choosing a level by hand turns dynamic optimisation off before the quality is
                // written.
                GraphicsManager.SetDynamicOptimisation(false);
                GraphicsManager.SetGraphicsOptionQuality(graphicsMenuOption.graphicsOption, graphicsMenuOption.qualityLevels[graphicsOptionsIndex]);
            }
        }
        appliedGraphicsOptionsIndex = graphicsOptionsIndex;
        buttonText.color = NormalTextColour;

        SetLeftRightButtonStates();
    }
    public virtual void ChangesCancelled()
    {
        graphicsOptionsIndex = appliedGraphicsOptionsIndex;
        optionChanged = false;
        buttonText.color = NormalTextColour;
        if (graphicsMenuOption != null)
        {
            // Shows the untranslated level name, whatever doTranslation holds.
            buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];
        }

        SetLeftRightButtonStates();
    }
}
