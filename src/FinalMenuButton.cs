/*
 * Gives a menu button a fading highlight and a selected state. Clicks from the required
 * JALVIRIOButton go to ButtonClicked, which asks FinalMenu.Instance to select this button. The
 * Selected setter shows or hides an optional MenuAreaHideShow panel only when the state changes.
 * Each late update fades the child CanvasGroup in while the button is selected, highlighted or
 * pressed, and out otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;

[RequireComponent(typeof(JALVIRIOButton))]
public class FinalMenuButton : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	private Text selectedText;

	private bool selected;
	private float alpha;
	private JALVIRIOButton jalvirioButton;

    public MenuAreaHideShow showPanelIfSelected;

    public bool Selected 
	{ 
		get	{ return selected; }
		set 
		{
			bool prev = selected;
			selected = value;
            if (showPanelIfSelected)
            {
                if (selected && !prev)
                {
                    showPanelIfSelected.Show();
                }
                else if (!selected && prev)
                {
                    showPanelIfSelected.Hide();
                }
            }
		}
	}

	private void OnEnable()
	{
		if(!canvasGroup)
		{
			canvasGroup = GetComponentInChildren<CanvasGroup>();
		}
		canvasGroup.alpha = 0;
		selectedText = canvasGroup.GetComponentInChildren<Text>();
		jalvirioButton = GetComponent<JALVIRIOButton>();
		// This runs only in play mode. The listener is removed before it is added, so repeated
		// enables leave a single click listener.
		if(Application.isPlaying) jalvirioButton.onClick.RemoveListener(ButtonClicked);
		if(Application.isPlaying) jalvirioButton.onClick.AddListener(ButtonClicked);
	}

    private bool wasHighlighted = false;

	private float fadeSpeed = 8;
	
	void Start()
	{
		FinalMenu.Instance.AddFinalMenuButton(this);
	}

    public bool playRolloverSound = true;

    public bool doSelectOnClick = true;

	void LateUpdate()
	{
		// The rollover sound plays only in the frame highlighting begins.
		bool shouldShow = selected || jalvirioButton.IsHighlighted() || jalvirioButton.IsBeingPressed();
        if (playRolloverSound && !wasHighlighted && jalvirioButton.IsHighlighted())
        {
            FinalMenu.RolloverSound(true);
        }
        wasHighlighted = jalvirioButton.IsHighlighted();
		float desired = 1.0f;
		// alpha moves linearly at 8 per second, so a full fade takes about 0.125 seconds. It is
		// shown eased as 1-(1-alpha)^3, so alpha 0.5 displays as 0.875.
		if(shouldShow && alpha < desired)		//currently hidden, desire to show it - use selected for final state instead
		{
			alpha = Mathf.Clamp(alpha + Time.deltaTime * fadeSpeed, 0, desired);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		else if( shouldShow && alpha > desired)	//currently coming off being pressed down, head back to desired
		{
			alpha = Mathf.Clamp(alpha - Time.deltaTime * fadeSpeed, 0, desired);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		else if(!shouldShow && alpha > 0)		//currently showing, but shouldn't
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime * fadeSpeed);
            canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		if(selectedText.enabled != shouldShow)
		{
			selectedText.enabled = shouldShow;
		}
        // If the linked panel was hidden elsewhere while this button stays selected, the selection
        // is dropped, through FinalMenu when it exists.
        if (showPanelIfSelected && Selected && !showPanelIfSelected.showing)
        {
            if (FinalMenu.Instance)
            {
                FinalMenu.Instance.SelectFinalMenuButton(null);
            }
            else
            {
                Selected = false;
            }
        }
    }
	
	[SkipRename]
	public void ButtonClicked()
	{
        FinalMenu.SelectSound();
        if (doSelectOnClick)
        {
            FinalMenu.Instance.SelectFinalMenuButton(this);
        }
    }
}
