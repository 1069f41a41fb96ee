/*
 * Polls the sibling JALVIRIOButton in LateUpdate, so the tint reflects the state that the frame's
 * updates have left. The two public setters force a colour, but the next LateUpdate replaces it
 * with the colour for the button's state.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints a graphic while its JALVIRIOButton is highlighted or pressed, otherwise uses the off
/// colour.
/// </summary>
public class SetColourIfButtonHovered : MonoBehaviour
{
    public Graphic graphic;

    /// <summary>
    /// The default off colour is 60% grey at full alpha.
    /// </summary>
    public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1f);
    public Color highlightedColour = Color.white;

    private JALVIRIOButton button;

    void OnEnable()
    {
        // Needs a JALVIRIOButton on the same object; LateUpdate uses it every frame.
        button = GetComponent<JALVIRIOButton>();
    }

    void LateUpdate()
    {
        if (button.IsHighlighted())
        {
            SetIfDifferent(highlightedColour);
        }
        else if (button.IsBeingPressed())
        {
            SetIfDifferent(highlightedColour);
        }
        else
        {
            SetIfDifferent(offColour);
        }
    }

    void SetIfDifferent(Color colour)
    {
        if (graphic.color != colour)
        {
            graphic.color = colour;
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetToOffColour()
    {
        SetIfDifferent(offColour);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetToHighlightColour()
    {
        SetIfDifferent(highlightedColour);
    }
}
