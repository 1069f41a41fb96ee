/*
 * Button that exposes its selection state through virtual queries, so tint components can poll it
 * each frame and subclasses can redefine it.
 */
using UnityEngine;
using UnityEngine.UI;

public class JALVIRIOButton : Button
{
    public virtual bool IsHighlighted()
    {
        return currentSelectionState == SelectionState.Highlighted || InputSystem.SelectedUIObject() == gameObject;
    }

    public virtual bool IsBeingPressed()
    {
        return currentSelectionState == SelectionState.Pressed;
    }

    public virtual void SetSpriteState(SpriteState spriteState)
    {
        this.spriteState = spriteState;
    }
}
