/*
 * Rebuilds the load menu's button list. Each call destroys the previous buttons, then clones a
 * load button for each level name that matches an optional case-insensitive search. It also clones
 * a backup button and a last-successful button when that level's file path is non-empty. Each row
 * is placed one step lower with the template's layout, and its click handlers load by the level's
 * original index. Loading goes through LevelEditor and closes the menu overlay, and the scroll
 * content height is resized to fit the rows.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorLoadUI : MonoBehaviour
{
	public void SetupLevelButtons(string[] levelNames, string[] backupFiles, string[] lastSuccessfulFiles, string searchString = null)
	{
		// These arrays are read through .Length without a null check, so they must be non-null
		// before the first call.
		for (int i = 0; i < this.buttons.Length; i++)
		{
			global::UnityEngine.Object.Destroy(this.buttons[i]);
		}
		for (int j = 0; j < this.buttonBackups.Length; j++)
		{
			global::UnityEngine.Object.Destroy(this.buttonBackups[j]);
		}
		for (int k = 0; k < this.buttonLastSuccessBackups.Length; k++)
		{
			global::UnityEngine.Object.Destroy(this.buttonLastSuccessBackups[k]);
		}
		List<GameObject> levelButtons = new List<GameObject>();
		List<GameObject> backupButtons = new List<GameObject>();
		List<GameObject> lastSuccessButtons = new List<GameObject>();
		int rowCount = 0;
		for (int l = 0; l < levelNames.Length; l++)
		{
			string levelName = levelNames[l];
			// A null or empty search shows every level; otherwise both sides are lowercased, so
			// "Bar" matches "crowbar".
			if (string.IsNullOrEmpty(searchString) || levelName.ToLower().Contains(searchString.ToLower()))
			{
				RectTransform templateRect = this.templateButton.GetComponent<RectTransform>();
				GameObject button = global::UnityEngine.Object.Instantiate<GameObject>(this.templateButton);
				RectTransform buttonRect = button.GetComponent<RectTransform>();
				button.SetActive(true);
				button.GetComponent<FinalMenuStandardButton>().SetLabel(levelName);
				buttonRect.SetParent(templateRect.parent);
				Vector2 anchoredPosition = templateRect.anchoredPosition;
				// Rows use the filtered count rowCount, so matching levels stack without gaps while
				// buttons still load the original index.
				anchoredPosition.y += this.offsetY * rowCount;
				buttonRect.anchoredPosition = anchoredPosition;
				buttonRect.sizeDelta = templateRect.sizeDelta;
				buttonRect.right = templateRect.right;
				buttonRect.localScale = templateRect.localScale;
				// Copying l into a local gives the lambdas a fixed index, because a for-loop
				// variable is shared across iterations in C#.
				int thisI = l;
				// Replacing onClick with a new event drops listeners cloned from the template, so
				// only this level's handler remains.
				button.GetComponent<JALVIRIOButton>().onClick = new Button.ButtonClickedEvent();
				button.GetComponent<JALVIRIOButton>().onClick.AddListener(delegate()
				{
					this.LoadLevel(thisI);
				});
				levelButtons.Add(button);
				// backupFiles and lastSuccessfulFiles are indexed with l, so both must be at least
				// as long as levelNames.
				if (!string.IsNullOrEmpty(backupFiles[l]))
				{
					templateRect = this.templateBackupButton.GetComponent<RectTransform>();
					button = global::UnityEngine.Object.Instantiate<GameObject>(this.templateBackupButton);
					buttonRect = button.GetComponent<RectTransform>();
					button.SetActive(true);
					button.GetComponent<FinalMenuStandardButton>().SetLabel("OLD: " + levelName);
					buttonRect.SetParent(templateRect.parent);
					anchoredPosition = templateRect.anchoredPosition;
					anchoredPosition.y += this.offsetY * rowCount;
					buttonRect.anchoredPosition = anchoredPosition;
					buttonRect.sizeDelta = templateRect.sizeDelta;
					buttonRect.right = templateRect.right;
					buttonRect.localScale = templateRect.localScale;
					// thisI is already captured by the first lambda; assigning the same l again
					// leaves all three handlers on one index.
					thisI = l;
					button.GetComponent<JALVIRIOButton>().onClick = new Button.ButtonClickedEvent();
					button.GetComponent<JALVIRIOButton>().onClick.AddListener(delegate()
					{
						this.LoadLevelBackup(thisI);
					});
					backupButtons.Add(button);
				}
				if (!string.IsNullOrEmpty(lastSuccessfulFiles[l]))
				{
					templateRect = this.templateBackupLastSuccessButton.GetComponent<RectTransform>();
					button = global::UnityEngine.Object.Instantiate<GameObject>(this.templateBackupLastSuccessButton);
					buttonRect = button.GetComponent<RectTransform>();
					button.SetActive(true);
					button.GetComponent<FinalMenuStandardButton>().SetLabel("OLD: " + levelName);
					buttonRect.SetParent(templateRect.parent);
					anchoredPosition = templateRect.anchoredPosition;
					anchoredPosition.y += this.offsetY * rowCount;
					buttonRect.anchoredPosition = anchoredPosition;
					buttonRect.sizeDelta = templateRect.sizeDelta;
					buttonRect.right = templateRect.right;
					buttonRect.localScale = templateRect.localScale;
					thisI = l;
					button.GetComponent<JALVIRIOButton>().onClick = new Button.ButtonClickedEvent();
					button.GetComponent<JALVIRIOButton>().onClick.AddListener(delegate()
					{
						this.LoadLevelBackupLastSuccess(thisI);
					});
					lastSuccessButtons.Add(button);
				}
				rowCount++;
			}
		}
		this.buttons = levelButtons.ToArray();
		this.buttonBackups = backupButtons.ToArray();
		this.buttonLastSuccessBackups = lastSuccessButtons.ToArray();
		Vector2 sizeDelta = this.scrollContent.GetComponent<RectTransform>().sizeDelta;
		// 50 per row matches the size of offsetY, plus 20 of padding: 4 matching levels give a
		// height of 220.
		sizeDelta.y = rowCount * 50f + 20f;
		this.scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
	}

	[SkipRename]
	public void LoadLevel(int index)
	{
		string loadedFilePath;
		if (LevelEditor.Instance.LoadLevel(index, out loadedFilePath))
		{
			// Only a successful load is copied as the last-success backup and followed by a rescan
			// of level files; the overlay closes either way.
			LevelEditor.BackupUGCLevelFileAsLastSuccess(loadedFilePath);
			LevelEditor.FindAllLevelFiles();
		}
		LevelEditorUI.Instance.ButtonCloseMenuOverlay();
	}

	[SkipRename]
	public void LoadLevelBackup(int index)
	{
		LevelEditor.Instance.LoadLevelBackup(index);
		LevelEditorUI.Instance.ButtonCloseMenuOverlay();
	}

	[SkipRename]
	public void LoadLevelBackupLastSuccess(int index)
	{
		LevelEditor.Instance.LoadLevelLastSuccessBackup(index);
		LevelEditorUI.Instance.ButtonCloseMenuOverlay();
	}

	public RectTransform scrollContent;

	public GameObject templateButton;

	public GameObject templateBackupButton;

	public GameObject templateBackupLastSuccessButton;

	public GameObject[] buttons;

	public GameObject[] buttonBackups;

	public GameObject[] buttonLastSuccessBackups;

	/// <summary>
	/// Negative, so each row sits 50 units below the previous one in anchored y.
	/// </summary>
	private float offsetY = -50f;
}
