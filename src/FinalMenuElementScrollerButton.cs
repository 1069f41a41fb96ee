/*
 * Passes hover and clicks on one arrow of a scroller to the FinalMenuScrollerButton above it in
 * the hierarchy. arrowIndex picks which arrow slot it sets.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.EventSystems;

public class FinalMenuElementScrollerButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private void OnEnable()
	{
		this.scroller = base.GetComponentInParent<FinalMenuScrollerButton>();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.scroller.arrowHovered[this.arrowIndex] = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.scroller.arrowHovered[this.arrowIndex] = false;
	}

	[SkipRename]
	public void ButtonClicked()
	{
		this.scroller.ArrowButtonClicked(this.arrowIndex);
	}

	private FinalMenuScrollerButton scroller;

	/// <summary>
	/// 0 is the left arrow, which steps back, and 1 is the right arrow, which steps forward, as
	/// handled by ArrowButtonClicked.
	/// </summary>
	public int arrowIndex;
}
