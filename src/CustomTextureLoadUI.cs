/*
 * Rebuilds a scrolling list of buttons, one per name, by cloning a template. Each button is wired
 * to load head or body textures for its index through the CustomTextureMenu found in the scene.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class CustomTextureLoadUI : MonoBehaviour
{
	public void SetupLevelButtons(List<string> levelNames, bool head)
	{
		for (int i = 0; i < this.buttons.Length; i++)
		{
			// Removes the previous clones so the list holds only the current names; Destroy takes
			// effect at the end of the frame.
			UnityEngine.Object.Destroy(this.buttons[i]);
		}
		this.buttons = new GameObject[levelNames.Count];
		for (int j = 0; j < levelNames.Count; j++)
		{
			RectTransform templateRect = this.templateButton.GetComponent<RectTransform>();
			this.buttons[j] = UnityEngine.Object.Instantiate<GameObject>(this.templateButton);
			RectTransform buttonRect = this.buttons[j].GetComponent<RectTransform>();
			this.buttons[j].SetActive(true);
			this.buttons[j].GetComponent<FinalMenuStandardButton>().SetLabel(levelNames[j]);
			buttonRect.SetParent(templateRect.parent);
			Vector2 anchoredPosition = templateRect.anchoredPosition;
			// With offsetY at -50, button j sits 50*j units below the template, so index 3 is 150
			// below.
			anchoredPosition.y += this.offsetY * j;
			buttonRect.anchoredPosition = anchoredPosition;
			buttonRect.sizeDelta = templateRect.sizeDelta;
			buttonRect.right = templateRect.right;
			buttonRect.localScale = templateRect.localScale;
			JALVIRIOButton button = this.buttons[j].GetComponent<JALVIRIOButton>();
			Button.ButtonClickedEvent buttonClickedEvent = new Button.ButtonClickedEvent();
			// Copies the index so each listener captures its own value instead of the shared loop
			// variable.
			int thisI = j;
			if (head)
			{
				buttonClickedEvent.AddListener(delegate()
				{
					this.LoadHeadTextures(thisI);
				});
			}
			else
			{
				buttonClickedEvent.AddListener(delegate()
				{
					this.LoadBodyTexture(thisI);
				});
			}
			// Assigning a new event drops any click listeners cloned from the template.
			button.onClick = buttonClickedEvent;
		}
		Vector2 sizeDelta = this.scrollContent.GetComponent<RectTransform>().sizeDelta;
		// The height gives 50 units per button plus 20, so 4 names give 220, which matches the
		// 50-unit spacing.
		sizeDelta.y = levelNames.Count * 50f + 20f;
		this.scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
	}

	[SkipRename]
	public void LoadHeadTextures(int index)
	{
		UnityEngine.Object.FindObjectOfType<CustomTextureMenu>().LoadHeadTextures(index);
	}

	[SkipRename]
	public void LoadBodyTexture(int index)
	{
		UnityEngine.Object.FindObjectOfType<CustomTextureMenu>().LoadBodyTexture(index);
	}

	public RectTransform scrollContent;

	public GameObject templateButton;

	public GameObject[] buttons;

	private float offsetY = -50f;
}
