using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggle that is highlighted when hovered or when it is the selected object, matching
/// JALVIRIOButton.
/// </summary>
public class JALVIRIOToggle : Toggle
{
    public bool IsHighlighted()
    {
        return currentSelectionState == SelectionState.Highlighted || InputSystem.SelectedUIObject() == gameObject;
    }

    public bool IsBeingPressed()
    {
        return currentSelectionState == SelectionState.Pressed;
    }
}
