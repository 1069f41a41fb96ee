/*
 * Dropdown that exposes its highlighted and pressed selection states for polling; unlike the
 * button, being the selected UI object does not count as highlighted.
 */
using UnityEngine;
using UnityEngine.UI;

public class JALVIRIODropdown : Dropdown
{
    public bool IsHighlighted()
    {
        return currentSelectionState == SelectionState.Highlighted;
    }

    public bool IsBeingPressed()
    {
        return currentSelectionState == SelectionState.Pressed;
    }

    public void Close()
    {
    }
}
