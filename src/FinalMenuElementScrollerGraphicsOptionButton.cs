/*
 * Marks the arrowHovered slot for arrowIndex on the nearest parent FinalMenuScrollerGraphicsOption
 * while the pointer is over this arrow. It clears the slot on exit, and on click calls that
 * component's ArrowButtonClicked with the same index.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.EventSystems;

public class FinalMenuElementScrollerGraphicsOptionButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private void OnEnable()
	{
		this.scroller = base.GetComponentInParent<FinalMenuScrollerGraphicsOption>();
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

	private FinalMenuScrollerGraphicsOption scroller;

	public int arrowIndex;
}
