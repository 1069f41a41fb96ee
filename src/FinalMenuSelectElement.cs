/*
 * Keeps a static registry of menu sections, each naming a UI element to select first. The registry
 * is sorted so that sections deeper in the transform hierarchy come first. SelectElement selects
 * the first element of the deepest valid section, and falls back to the first selectable UI object
 * when nothing ends up selected.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FinalMenuSelectElement : MonoBehaviour
{
	/// <summary>
	/// Orders by descending depth, with null entries first: depth 5 sorts before depth 3.
	/// </summary>
	public class FinalMenuSelectElementDepthComparer : IComparer<FinalMenuSelectElement>
    {
        public int Compare(FinalMenuSelectElement x, FinalMenuSelectElement y) {
            if (x == null && y == null) {
                return 0;
            }
            if (x == null) {
                return -1;
            }
            if (y == null) {
                return 1;
            }
            if (x.depth == y.depth) {
                return 0;
            }
            return x.depth < y.depth ? 1 : -1;
        }
    }

	public static List<FinalMenuSelectElement> FinalMenuSelectElements = new List<FinalMenuSelectElement>(10);

	public CanvasGroup requireCanvasGroupAlpha = null;
	public CanvasGroup requireCanvasGroupAlpha2 = null;

	public GameObject firstElement;

	private int depth = 0;

	void OnEnable() {
		Transform t = transform.parent;

		// Counts ancestors, so an object directly under a root object gets depth 1.
		depth = 0;
		while (t != null) {
			t = t.parent;
			depth++;
		}

		if (!FinalMenuSelectElements.Contains(this)) {
			FinalMenuSelectElements.Add(this);
			// Re-sorted on each add, so SelectElement can stop at the first valid entry.
			FinalMenuSelectElements.Sort(new FinalMenuSelectElementDepthComparer());
		}
	}

	void OnDisable() {
		if (FinalMenuSelectElements.Contains(this)) {
			FinalMenuSelectElements.Remove(this);
		}
	}

	public bool Valid() {
		return (firstElement != null && firstElement.activeInHierarchy && gameObject.activeInHierarchy && (requireCanvasGroupAlpha == null || requireCanvasGroupAlpha.alpha > 0f) && (requireCanvasGroupAlpha2 == null || requireCanvasGroupAlpha2.alpha > 0f));
	}

	public static bool RequireCheck = false;
	private static float StopRequiringCheckTime = 0f;

	public static void SelectElement() {
		// After a fallback selection, RequireCheck stays set for half a second of unscaled time.
		// It is cleared on the first call after that time has passed.
		if (RequireCheck && Time.unscaledTime > StopRequiringCheckTime) {
			RequireCheck = false;
		}

		int c = FinalMenuSelectElements.Count;

		for (int i = 0; i < c; i++) {
			if (FinalMenuSelectElements[i] != null && FinalMenuSelectElements[i].Valid()) {
				InputSystem.SelectUIObject(FinalMenuSelectElements[i].firstElement);
				break;
			}
		}

		// If no section was valid, or the selection still reads as null, the first UI object is
		// selected instead.
		if (InputSystem.SelectedUIObject() == null) {
			InputSystem.SelectFirstUIObject();
			RequireCheck = true;
			StopRequiringCheckTime = Time.unscaledTime + 0.5f;
		}
	}
}
