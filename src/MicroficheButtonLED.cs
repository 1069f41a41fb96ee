/*
 * Shows a button state by using the material at that index in ledStateMaterials.
 */
using UnityEngine;

public class MicroficheButtonLED : MicroficheButton
{
	private Renderer thisRenderer;
	public Material[] ledStateMaterials;

	private void OnEnable()
	{
		thisRenderer = GetComponent<Renderer>();
	}

	public override void SetButtonState(int buttonState)
	{
		thisRenderer.sharedMaterial = ledStateMaterials[buttonState];
	}
}
