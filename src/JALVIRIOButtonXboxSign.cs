/*
 * Button variant that counts as highlighted only while the input system has it selected, and never
 * reports a press. On wake it stops an attached FinalMenuButton from selecting on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class JALVIRIOButtonXboxSign : JALVIRIOButton
{
    protected override void Awake()
    {
        base.Awake();

        FinalMenuButton finalButton = GetComponent<FinalMenuButton>();
        if (finalButton)
        {
            finalButton.doSelectOnClick = false;
        }
    }

    public override bool IsHighlighted()
    {
        return InputSystem.SelectedUIObject() == gameObject;
    }

    public override bool IsBeingPressed()
    {
        return false;
    }

    public override void SetSpriteState(SpriteState spriteState)
    {
        this.spriteState = spriteState;
    }


    public string TestText()
    {
        // Debug text: the highlight state, the press state, then the FinalMenuButton's Selected
        // value, or "bad" when no FinalMenuButton is attached.
        return IsHighlighted().ToString() + " : " + IsBeingPressed().ToString() + (GetComponent<FinalMenuButton>() ? GetComponent<FinalMenuButton>().Selected.ToString() : "bad");
    }
}
