/*
 * A Button that mirrors its selection state onto a 3D renderer's material. It keeps mouse hover
 * and InputSystem selection in step: hovering selects the object, and leaving forces it back to
 * Normal. An auto button shows the pressed material while the backlight is in auto mode at level
 * 6.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class MMButtonMisc : Button
{
	public Renderer buttonRenderer;
	public Material normalMaterial, highlightMaterial, pressedMaterial;
	public bool isAutoButton;

	/// <summary>
	/// The &amp;&amp; in LateUpdate only reads this for buttons with isAutoButton set.
	/// </summary>
	private MicroficheBacklight backlight;

	public bool pointerInside;


	protected override void OnEnable()
	{
		base.OnEnable();

		backlight = FindObjectOfType<MicroficheBacklight>();
	}

	private void Update()
	{
		if (Application.isPlaying)
		{
			// Clears a stale highlight once selection has moved elsewhere and the pointer is not
			// over this button.
			if (InputSystem.SelectedUIObject() != gameObject && !pointerInside && currentSelectionState == SelectionState.Highlighted)
			{
				InstantClearState();
				DoStateTransition(SelectionState.Normal, true);
			}
		}
	}

	private void LateUpdate()
	{
		if (Application.isPlaying)
		{
			if (currentSelectionState == SelectionState.Normal)
				buttonRenderer.sharedMaterial = isAutoButton && backlight.auto && backlight.autoLevel == 6 ? pressedMaterial : normalMaterial;

			if (currentSelectionState == SelectionState.Highlighted)
				buttonRenderer.sharedMaterial = highlightMaterial;

			if (currentSelectionState == SelectionState.Pressed)
				buttonRenderer.sharedMaterial = pressedMaterial;
		}
	}


	public override void OnPointerEnter(PointerEventData eventData)
	{
		pointerInside = true;

		base.OnPointerEnter(eventData);

		InputSystem.SelectUIObject(gameObject);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		pointerInside = false;

		base.OnPointerExit(eventData);

		// Clears the state immediately so the highlight does not linger after the pointer leaves.
		InstantClearState();
		DoStateTransition(SelectionState.Normal, true);
	}
}
