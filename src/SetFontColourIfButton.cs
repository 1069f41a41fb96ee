/*
 * Each LateUpdate picks a colour from the sibling JALVIRIOButton's state and writes it to the Text
 * found on enable, replacing any Text set in the inspector. A press uses highlightedColour, so a
 * pressed button looks the same as a highlighted one.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints the child text while its JALVIRIOButton is highlighted or pressed.
/// </summary>
public class SetFontColourIfButton : MonoBehaviour
{
    private JALVIRIOButton button;
    public Text text;

    public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1f);
    public Color highlightedColour = Color.white;
    public Color pressedColour = Color.white;

    void OnEnable()
    {
        // GetComponentInChildren also searches this object itself, so a Text here is found before
        // any on its children.
        text = GetComponentInChildren<Text>();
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
        if (text.color != colour)
        {
            text.color = colour;
        }
    }
}
