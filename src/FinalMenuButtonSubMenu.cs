/*
 * Shows a submenu under a parent FinalMenuButton. It is fully visible and interactable while the
 * parent is selected, faint when the parent is only highlighted or pressed, and hidden otherwise.
 * On opening, it moves UI selection to firstButtonInMenu; a cancel press closes it and returns
 * selection to the parent.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class FinalMenuButtonSubMenu : MonoBehaviour
{
	public FinalMenuButton parentMenuButton;
	private JALVIRIOButton parentJALVIRIOButton;
	public CanvasGroup canvasGroup;
    public GameObject firstButtonInMenu;

	private float alpha;
    private float semiShowAlpha = 0.04f;
	private float fadeSpeed = 5.5f;
    private float fadeSpeedSemi = 3;

    private bool wasShowing;

    void OnEnable()
	{
		parentJALVIRIOButton = parentMenuButton.GetComponent<JALVIRIOButton>();
		
		if(!canvasGroup)
		{
			canvasGroup = GetComponentInChildren<CanvasGroup>();
		}
		canvasGroup.alpha = 0;
	}

    void Update()
    {
        bool show = parentMenuButton.Selected;
        if (show && !wasShowing)
        {
            InputSystem.SelectUIObject(firstButtonInMenu);
        }
        wasShowing = show;
        // The semi-show target is alpha 0.04, which displays as about 0.12 after easing.
        bool semiShow = (!show && parentJALVIRIOButton.IsHighlighted()) || parentJALVIRIOButton.IsBeingPressed();

        if (show && InputSystem.GetButtonDown(InputSystem.ActionUICancel) && !InputSystem.IsPopupPreventingInput())
        {
            parentMenuButton.Selected = false;
            InputSystem.SelectUIObject(parentMenuButton.gameObject);
        }
        canvasGroup.interactable = show;
        canvasGroup.blocksRaycasts = show;
        float desired = 0;
        if (show)
        {
            desired = 1.0f;
        }
        else if (semiShow)
        {
            desired = semiShowAlpha;
        }
        // Fading toward 1, or toward the semi value, runs at 3 per second and is clamped at the
        // target. Fading out to zero runs faster, at 5.5 per second.
        if (desired > 0 && alpha < desired)     //currently hidden, desire to show it - use selected for final state instead
        {
            alpha = Mathf.Clamp(alpha + Time.deltaTime * fadeSpeedSemi, 0, desired);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
        }
        else if (desired > 0 && alpha > desired)
        {
            alpha = Mathf.Clamp(alpha - Time.deltaTime * fadeSpeedSemi, desired, 1);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
        }
        else if (desired == 0 && alpha > 0)
        {
            alpha = Mathf.Clamp01(alpha - Time.deltaTime * fadeSpeed);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
        }
    }
}
