/*
 * Marks a UI element as having a tooltip: pointer enter makes it FinalMenuTooltip.HoveredObject,
 * and exit clears that only if it is still this object, so a newer hover is not wiped.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;

public class FinalMenuNeedsTip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private void OnEnable()
	{
		this.rectTransform = base.GetComponent<RectTransform>();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		FinalMenuTooltip.HoveredObject = this;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (FinalMenuTooltip.HoveredObject == this)
		{
			FinalMenuTooltip.HoveredObject = null;
		}
	}

	public string tip;

	public float forceHeight = -1f;

	public float forceMaxWidth = -1f;

	public TextAnchor alignment = TextAnchor.MiddleLeft;

	private RectTransform rectTransform;
}
