/*
 * Slides a modifier menu panel and its button between closed and open anchored positions, easing
 * through an animation curve. Open and Close only set a flag. Update then steps openAmount toward
 * 1 or 0 at speed per second, repositioning both objects each frame until it arrives.
 */
using UnityEngine;

public class ModifierMenu : MonoBehaviour
{
	public AnimationCurve curve;

	public RectTransform modifierMenu;

	public Vector3 modifierMenuClosed;

	public Vector3 modifierMenuOpen;

	public RectTransform modifierButton;

	public Vector3 modifierButtonClosed;

	public Vector3 modifierButtonOpen;

	public float speed = 1f;

	private bool opening;

	/// <summary>
	/// Starting just above 0 makes the first Update while closed snap both objects to their curve-0
	/// positions.
	/// </summary>
	private float openAmount = 0.0001f;

	[ContextMenu("Open")]
	public void OpenModifierMenu()
	{
		opening = true;
	}

	[ContextMenu("Close")]
	public void CloseModifierMenu()
	{
		opening = false;
	}

	private void Update()
	{
		if (opening && openAmount < 1f)
		{
			openAmount += Time.deltaTime * speed;
			if (openAmount > 1f)
			{
				openAmount = 1f;
			}
			float time = curve.Evaluate(openAmount);
			modifierMenu.anchoredPosition = Vector2.LerpUnclamped(modifierMenuClosed, modifierMenuOpen, time);
			// Uses LerpUnclamped so curve overshoot carries through. The button's endpoints are
			// reversed, so at curve 0 it sits at modifierButtonOpen.
			modifierButton.anchoredPosition = Vector2.LerpUnclamped(modifierButtonOpen, modifierButtonClosed, time);
		}
		else if (!opening && openAmount > 0f)
		{
			openAmount -= Time.deltaTime * speed;
			if (openAmount < 0f)
			{
				openAmount = 0f;
			}
			float time2 = curve.Evaluate(openAmount);
			modifierMenu.anchoredPosition = Vector2.LerpUnclamped(modifierMenuClosed, modifierMenuOpen, time2);
			modifierButton.anchoredPosition = Vector2.LerpUnclamped(modifierButtonOpen, modifierButtonClosed, time2);
		}
	}
}
