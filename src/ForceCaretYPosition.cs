using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the input field's caret at this object's anchored Y, because the caret object is created
/// late.
/// </summary>
public class ForceCaretYPosition : MonoBehaviour
{
	public InputField	inputField;
	
	RectTransform		caret;
	Vector2				anchoredPosition;
	RectTransform		rectTransform;

	void OnEnable()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	// Unity doesn't create the caret when it is displaying the placeholder text. It creates it
	// afterwards.
	IEnumerator Start()
	{
		string	expectedName = inputField.name + " Input Caret";

		// Polls every frame until the caret exists, matched by the name the input field gives it.
		while (caret == null)
		{
			Transform	t = inputField.transform.Find(expectedName);			
			if (t)
			{
				caret			= t as RectTransform;
				anchoredPosition = caret.anchoredPosition;
			}
			yield return null;
		}

		// Reapplies each frame because the input field moves the caret again itself.
		while (enabled)
		{
			anchoredPosition.y	= rectTransform.anchoredPosition.y;
			caret.anchoredPosition = anchoredPosition;
			yield return null;
		}
	}
}
