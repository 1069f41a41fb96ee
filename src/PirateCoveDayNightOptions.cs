/*
 * Shows the day/night option panel only on the main menu's level index 3 while the microfiche
 * scroller is at rest, by switching the CanvasGroup's alpha, interactivity and raycast blocking.
 * OnEnable finds both objects and seeds isShowing opposite to the index check. As a result, Update
 * applies Show or Hide on its first frame, unless index 3 is selected while the scroller is
 * moving.
 */
using UnityEngine;
using UnityEngine.UI;

public class PirateCoveDayNightOptions : MonoBehaviour
{
	public CanvasGroup uiObject;

	public Toggle dayToggle;

	private bool isShowing;

	private MainMenu mainMenu;

	private MicroficheScroller scroller;

	private void OnEnable()
	{
		mainMenu = Object.FindObjectOfType<MainMenu>();
		scroller = Object.FindObjectOfType<MicroficheScroller>();
		isShowing = mainMenu.levelIndex != 3;
		// The day toggle is on when PirateCove.Night is false.
		dayToggle.isOn = !PirateCove.Night;
	}

	private void Update()
	{
		bool shouldShow = !scroller.isScrolling && mainMenu.levelIndex == 3;
		if (shouldShow != isShowing)
		{
			isShowing = shouldShow;
			if (isShowing)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}
	}

	public void Show()
	{
		uiObject.alpha = 1f;
		uiObject.interactable = true;
		uiObject.blocksRaycasts = true;
	}

	public void Hide()
	{
		uiObject.alpha = 0f;
		uiObject.interactable = false;
		uiObject.blocksRaycasts = false;
	}

	public void DayCheckboxPressed()
	{
	}
}
