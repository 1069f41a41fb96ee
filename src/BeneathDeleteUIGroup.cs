/*
 * Holds a CanvasGroup and a slot UI object set in the inspector.
 */
using UnityEngine; // MonoBehaviour, CanvasGroup

public class BeneathDeleteUIGroup : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	public GameObject slotUIObject;
}
