/*
 * A panel button whose SetButtonState ignores the given state.
 */
using UnityEngine;

public class MicroficheButtonClickButton : MicroficheButton
{
	public override void SetButtonState(int buttonState)
	{

	}
}
