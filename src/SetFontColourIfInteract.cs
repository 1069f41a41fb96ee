/*
 * Greys a Text while its Selectable is not interactable, checking every LateUpdate. References
 * left empty are filled from this object or its children, so references already assigned are kept.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetFontColourIfInteract : MonoBehaviour
{
    public Selectable selectable;
    public Text text;

    public Color interactable = Color.white;
    public Color notInteractable = new Color(0.6f, 0.6f, 0.6f, 1f);

    void OnEnable()
    {
        if (!text)
        {
            text = GetComponentInChildren<Text>();
        }

        if (!selectable)
        {
            selectable = GetComponent<Selectable>();
        }
    }

    /// <summary>
    /// Runs in the editor whenever values change, so the fields show the found components before
    /// play starts.
    /// </summary>
    void OnValidate()
    {
        if (!text)
        {
            text = GetComponentInChildren<Text>();
        }

        if (!selectable)
        {
            selectable = GetComponent<Selectable>();
        }
    }

    void LateUpdate()
    {
        if (selectable.interactable)
        {
            SetIfDifferent(interactable);
        }
        else
        {
            SetIfDifferent(notInteractable);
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
