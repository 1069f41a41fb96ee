/*
 * Builds a vertical list of buttons, one per name, by cloning a hidden template under its parent,
 * and sends each click to CustomMusicMenu.LoadMusicFile with that button's position in the list.
 * Calling SetupLevelButtons again destroys the previous buttons first.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class CustomMusicLoadUI : MonoBehaviour
{
	private const float offsetY = -50.0f;

	public RectTransform scrollContent;
	public GameObject templateButton;

	/// <summary>
	/// Must hold an array before the first call, since the clearing loop reads its Length.
	/// </summary>
	public GameObject[] buttons;

	public void SetupLevelButtons(List<string> levelNames)
	{
		// Clear any buttons already there
		for (int i = 0; i < buttons.Length; i++)
		{
			Destroy(buttons[i]);
		}

		buttons = new GameObject[levelNames.Count];

		Vector2 contentSizeDelta;

		for (int i = 0; i < levelNames.Count; i++)
		{
			RectTransform templateButtonTransform = templateButton.GetComponent<RectTransform>();

			buttons[i] = Instantiate(templateButton);

			RectTransform buttonRect = buttons[i].GetComponent<RectTransform>();

			buttons[i].SetActive(true);

			buttons[i].GetComponent<FinalMenuStandardButton>().SetLabel(levelNames[i]);

			buttonRect.SetParent(templateButtonTransform.parent);

			Vector2 pos = templateButtonTransform.anchoredPosition;
			
			// Each clone sits 50 units below the previous one: the third button (i = 2) is at the
			// template's y minus 100.
			pos.y = pos.y + (offsetY * i);

			buttonRect.anchoredPosition = pos;
			buttonRect.sizeDelta = templateButtonTransform.sizeDelta;
			buttonRect.right = templateButtonTransform.right;
			buttonRect.localScale = templateButtonTransform.localScale;

			JALVIRIOButton button = buttons[i].GetComponent<JALVIRIOButton>();
			button.onClick  = new UnityEngine.UI.Button.ButtonClickedEvent();
			// Copies the loop variable so each listener keeps its own index instead of the loop's
			// final value.
			int thisI = i;
			button.onClick.AddListener(() => { LoadMusicDirectory (thisI); });
		}

		// Increase size of contents
		contentSizeDelta = scrollContent.GetComponent<RectTransform>().sizeDelta;
		// Four names give a content height of 4 * 50 + 20 = 220; an empty list gives 20.
		contentSizeDelta.y = levelNames.Count * Mathf.Abs(offsetY) + 20f;
		scrollContent.GetComponent<RectTransform>().sizeDelta = contentSizeDelta;
	}
	
	[SkipRename]
	public void LoadMusicDirectory(int index)
	{
		var cmm = FindObjectOfType<CustomMusicMenu>();
		cmm.LoadMusicFile(index);
	}
}
