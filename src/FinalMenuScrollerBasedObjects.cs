/*
 * Shows the objects listed for the scroller's current index and hides the objects listed for every
 * other index. It checks each LateUpdate and reapplies only when the index has changed.
 */
using UnityEngine;

public class FinalMenuScrollerBasedObjects : MonoBehaviour
{
	[System.Serializable]
	public struct ScrollerIndexObjects {
		public int index;
		public GameObject[] objects;
	}

	public FinalMenuScrollerButton scroller;
	public ScrollerIndexObjects[] scrollerObjects;

	private int previousIndex = -1;

	void OnEnable() {
		Set();
	}
	
	void LateUpdate () {
		if (previousIndex != scroller.index) {
			Set();
		}
	}

	/// <summary>
	/// Entries are processed in order, so an object listed under several indices ends in the state
	/// set by its last entry.
	/// </summary>
	void Set() {
		for (int i = 0; i < scrollerObjects.Length; i++) {
			if (scrollerObjects[i].index != scroller.index) {
				ObjectUtils.DeactivateGameobjects(scrollerObjects[i].objects);
			} else {
				ObjectUtils.ActivateGameobjects(scrollerObjects[i].objects);
			}
		}

		previousIndex = scroller.index;
	}
}
