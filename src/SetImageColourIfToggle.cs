/*
 * Applies the same priority as the label version (on, highlighted, pressed, off) to an Image. The
 * Image is looked up on enable only when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetImageColourIfToggle : MonoBehaviour
{
    public Image image;

    public Color onColour = Color.white;
    public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1f);
    public Color highlightedColour = Color.white;
    public Color pressedColour = Color.white;

    private JALVIRIOToggle toggle;

    void OnEnable()
    {
        if (image == null)
        {
            // This search includes this object's own Image before its children.
            image = GetComponentInChildren<Image>();
        }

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
        // Unlike the colour write, the enable cycle below runs on every call, which means every
        // LateUpdate.
        if (image.color != colour)
        {
            image.color = colour;
        }

        // Disable then enable to force the image to reselect the material
        image.enabled = false;
        image.enabled = true;
    }
}
