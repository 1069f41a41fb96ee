/*
 * Colours a toggle's label by priority: on, then highlighted, then pressed, otherwise off, polled
 * from the sibling JALVIRIOToggle each LateUpdate. An on toggle keeps the on colour even while
 * highlighted, and a press uses the highlight colour. The Text is always looked up on enable,
 * replacing any value set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetFontColourIfToggle : MonoBehaviour
{
    public Text text;

    public Color onColour = Color.white;
    public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1f);
    public Color highlightedColour = Color.white;
    public Color pressedColour = Color.white;

    private JALVIRIOToggle toggle;

    void OnEnable()
    {
        text = GetComponentInChildren<Text>();
        toggle = GetComponent<JALVIRIOToggle>();
    }

    void LateUpdate()
    {
        if (toggle.isOn)
        {
            SetIfDifferent(onColour);
        }
        else if (toggle.IsHighlighted())
        {
            SetIfDifferent(highlightedColour);
        }
        else if (toggle.IsBeingPressed())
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
