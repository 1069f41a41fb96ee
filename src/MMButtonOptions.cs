/*
 * A main-menu button that, while selected or highlighted, tilts a linked transform and asks the
 * shared MicroficheHighlighting to light the panel for its ButtonType. The static
 * highlightedButton records which button owns the current highlight. When this button loses
 * selection while still the owner, it restores the rotation, picks a new random tilt and clears
 * every highlight. It needs an MMButtonOptionsHelper on the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class MMButtonOptions : Button
{
	public enum ButtonType
	{
		Options,
		Exit,
		Prev,
		Next,
		Play
	}
	
	private MMButtonOptionsHelper buttonHelper;
    private MicroficheHighlighting highlighting;
    /// <summary>
    /// On enable this is replaced by the helper's first angle, and after each de-highlight by a
    /// random one.
    /// </summary>
    private float rotationOption = -40;
    
	public bool pointerInside;


	protected override void OnEnable()
	{
		base.OnEnable();

		buttonHelper = GetComponent<MMButtonOptionsHelper>();

		highlighting = FindObjectOfType<MicroficheHighlighting>();

		if (buttonHelper.rotationOptions.Length > 0)
			rotationOption = buttonHelper.rotationOptions[0];

		// The rest rotation is captured here so every tilt starts from it.
		buttonHelper.normalRotation = buttonHelper.optionsButton.localRotation;
	}

	private void Update()
	{
		if (Application.isPlaying)
		{
			if (InputSystem.SelectedUIObject() != gameObject)
			{
				if (!pointerInside && currentSelectionState == SelectionState.Highlighted)
				{
					InstantClearState();
					DoStateTransition(SelectionState.Normal, true);
				}

				// Only the owning button resets things; otherwise any unselected button would
				// clear another button's highlight.
				if (currentSelectionState != SelectionState.Highlighted && InputSystem.SelectedUIObject() != gameObject && MicroficheHighlighting.highlightedButton == this)
				{
					if (buttonHelper.optionsButton)
						buttonHelper.optionsButton.localRotation = buttonHelper.normalRotation;

                    if (buttonHelper.rotationOptions.Length > 0)
                        rotationOption = buttonHelper.rotationOptions[Random.Range(0, buttonHelper.rotationOptions.Length)];

                    highlighting.DeHighlightAll();
				}
			}
		}
	}

	private void LateUpdate()
	{
		if (Application.isPlaying)
		{
			if (InputSystem.SelectedUIObject() == gameObject || currentSelectionState == SelectionState.Highlighted)
			{
				// Every Highlight call nulls highlightedButton before it is set to this button
				// again, so the tilt only appears from the second frame of selection onward.
				// Restoring normalRotation before Rotate keeps the angle fixed rather than adding
				// to it each frame.
				if (MicroficheHighlighting.highlightedButton != null)
				{
					if (buttonHelper.optionsButton)
						buttonHelper.optionsButton.localRotation = buttonHelper.normalRotation;

					if (buttonHelper.rotationOptions.Length > 0)
						buttonHelper.optionsButton.Rotate(buttonHelper.rotationAxis, rotationOption, Space.Self);
				}

				if (buttonHelper.buttonType == ButtonType.Options)
					highlighting.HighlightOptions();
				else if (buttonHelper.buttonType == ButtonType.Exit)
					highlighting.HighlightExit();
				else if (buttonHelper.buttonType == ButtonType.Prev)
					highlighting.HighlightPrev();
				else if (buttonHelper.buttonType == ButtonType.Next)
					highlighting.HighlightNext();
				else if (buttonHelper.buttonType == ButtonType.Play)
					highlighting.HighlightPlay();

        		// This must follow the Highlight call, because that call clears highlightedButton
        		// through DeHighlightAll.
        		MicroficheHighlighting.highlightedButton = this;
			}
		}
	}


	public override void OnPointerEnter(PointerEventData eventData)
	{
		pointerInside = true;
		base.OnPointerEnter(eventData);

		// Hovering moves the shared selection, so mouse and keyboard always agree on a single
		// selected button.
		InputSystem.SelectUIObject(gameObject);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		pointerInside = false;
		base.OnPointerExit(eventData);

		InstantClearState();
		DoStateTransition(SelectionState.Normal, true);
	}
}
