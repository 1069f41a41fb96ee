/*
 * While a controller has focus, scrolls a vertical ScrollRect to follow the EventSystem selection
 * whenever it changes to an object under the content. ScrollToItem climbs to the ancestor to
 * position by, then turns its local y into a normalized scroll position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// put this on an element with a scrollrect and it'll snap to the highlighted element (for controllers)
public class AutoScrollRectToHighlight : MonoBehaviour
{
	private ScrollRect scrollRect;
	private GameObject currentSelectedItem;
	private RectTransform rectTransform;
	public int numParentsSkip;
	public float extraYOffset;

	private void OnEnable ()
	{
		rectTransform = transform as RectTransform;
		scrollRect = GetComponent<ScrollRect> ();

		// Without a ScrollRect the component disables itself, so LateUpdate never uses a null
		// scrollRect.
		if (scrollRect == null)
			enabled = false;
	}

	private void LateUpdate ()
	{
		if (InputSystem.ControllerFocused)
			{
			var selectedItem = EventSystem.current.currentSelectedGameObject;

			if (selectedItem != null && currentSelectedItem != selectedItem)
			{
				if (selectedItem.transform.IsChildOf (scrollRect.content))
				{
					ScrollToItem (selectedItem);
				}
			}

			// Stored even when no scroll happens, so each new selection triggers at most one
			// scroll.
			currentSelectedItem = selectedItem;
		}
	}

	private void ScrollToItem (GameObject item)
	{
		var rt = item.GetComponent<RectTransform> ();

		// Climbs toward content's direct child, stopping early when content lies within
		// numParentsSkip levels above the parent.
		while (rt.parent != scrollRect.content && rt.parent != null)
		{
			rt = rt.parent as RectTransform;

			bool breakOut = false;

			if (numParentsSkip > 0 && rt != null)
			{
				RectTransform parent = rt.parent as RectTransform;

				for (int i = numParentsSkip; i > 0; i--)
				{
					if (parent == null || parent.parent == scrollRect.content)
					{
						breakOut = true;
						break;
					}

					parent = parent.parent as RectTransform;
				}
			}

			if (breakOut)
			{
				break;
			}
		}

		var itemPos = -rt.localPosition.y + extraYOffset;
		var itemCount = scrollRect.content.rect.height;
		// Example: y = -300, extraYOffset 0, content height 1000 gives 1 - 300/1000 = 0.7.
		var finalPos = 1 - (itemPos / itemCount);

		// In the lower half, subtracts the item's height fraction; height 100 turns 0.4 into 0.3.
		if (finalPos < 0.5f)
		{
			finalPos -= rt.rect.height / itemCount;
		}

		scrollRect.normalizedPosition = new Vector2 (0, finalPos);
	}
}
