/*
 * The base type for panel buttons that display an integer state.
 */
using UnityEngine;

public abstract class MicroficheButton : MonoBehaviour
{
	public abstract void SetButtonState(int buttonState);
}
