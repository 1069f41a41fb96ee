/*
 * Tints a graphic from pointer events instead of polling: the off colour on enable and on exit,
 * the highlight on enter. Controller selection does not affect it, unlike the button-polling
 * variants.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SetColourIfHovered : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Graphic graphic;

    public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1f);
    public Color highlightedColour = Color.white;

    void OnEnable()
    {
        SetIfDifferent(offColour);
    }

    void SetIfDifferent(Color colour)
    {
        if (graphic.color != colour)
        {
            graphic.color = colour;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SetIfDifferent(highlightedColour);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SetIfDifferent(offColour);
    }
}
