/*
 * Drives a fade and slide for a menu area from one value, amount, where 0 is hidden before entry,
 * 0.5 fully shown and 1 exited; Show and Hide only set the target amount and the showing flag.
 */
using UnityEngine;

public class MenuAreaHideShow : MonoBehaviour
{
	Vector3	normalPosition;
	float	amount;
	float	desiredAmount;
	Vector3	enterOffset = new Vector3(-400.0f,0.0f,0.0f);
	Vector3	exitOffset = new Vector3(-400.0f, 0.0f, 0.0f);
	float speed = 3.0f;
	public bool	hideOnBackButton = true;

	CanvasGroup	canvasGroup;

	[System.NonSerialized]
	public bool	showing;

	void SetupElementsForAmount()
	{
		// Create a 0 -> 1 -> 0
		float	eAmount = amount * 2.0f;
		// Example: amount 0.25 gives eAmount 0.5, opacity 0.125 and distAmount 0.875, so the area
		// sits 50 units left of its normal position; 0.75 mirrors this on exit.
		bool	exit = false;
		if (eAmount > 1.0f)
		{
			eAmount = 2.0f - eAmount;
			exit = true;
		}

		// Create an easing out for the opacity.
		float	opacity = Mathf.Pow(eAmount, 3.0f);

		// Create an easing out for the positition.
		float	distAmount = 1.0f - Mathf.Pow(1.0f - eAmount, 3.0f);

		if (exit == true)
		{
			transform.localPosition = normalPosition + (exitOffset * (1.0f - distAmount));
		}
		else
		{
			transform.localPosition = normalPosition + (enterOffset * (1.0f - distAmount));
		}
		canvasGroup.alpha = opacity;

		if (amount >= 0.4f && amount <= 0.5f)
		{
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;
		}
		else
		{
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}
	}

	public void Show()
	{
		desiredAmount = 0.5f;

		showing = true;
	}

	public void Hide()
	{
		desiredAmount = 1.0f;

		showing = false;
	}
}
