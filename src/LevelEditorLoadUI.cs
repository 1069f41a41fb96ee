using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorLoadUI : MonoBehaviour
{
	/// <summary>
	/// Rebuilds the level list, optionally filtered by a case-insensitive search; backupFiles and
	/// lastSuccessfulFiles must be at least as long as levelNames.
	/// </summary>
	public void SetupLevelButtons(string[] levelNames, string[] backupFiles, string[] lastSuccessfulFiles, string searchString = null)
	{
		for (int i = 0; i < this.buttons.Length; i++)
		{
			// Destroy takes effect at frame end, so the old buttons linger this frame.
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
		List<GameObject> list = new List<GameObject>();
		List<GameObject> list2 = new List<GameObject>();
		List<GameObject> list3 = new List<GameObject>();
		int num = 0;
		for (int l = 0; l < levelNames.Length; l++)
		{
			string text = levelNames[l];
			if (string.IsNullOrEmpty(searchString) || text.ToLower().Contains(searchString.ToLower()))
			{
				RectTransform component = this.templateButton.GetComponent<RectTransform>();
				GameObject gameObject = global::UnityEngine.Object.Instantiate<GameObject>(this.templateButton);
				RectTransform component2 = gameObject.GetComponent<RectTransform>();
				gameObject.SetActive(true);
				gameObject.GetComponent<FinalMenuStandardButton>().SetLabel(text);
				component2.SetParent(component.parent);
				Vector2 anchoredPosition = component.anchoredPosition;
				// Rows use the filtered count num, so matching levels stack without gaps while
				// buttons still load the original index.
				anchoredPosition.y += this.offsetY * (float)num;
				component2.anchoredPosition = anchoredPosition;
				component2.sizeDelta = component.sizeDelta;
				component2.right = component.right;
				component2.localScale = component.localScale;
				// Copies the index so each listener keeps its own level rather than the loop's
				// final value.
				int thisI = l;
				// Replacing the event drops any listeners cloned from the template.
				gameObject.GetComponent<JALVIRIOButton>().onClick = new Button.ButtonClickedEvent();
				gameObject.GetComponent<JALVIRIOButton>().onClick.AddListener(delegate()
				{
					this.LoadLevel(thisI);
				});
				list.Add(gameObject);
				// A backup button shares its level's row and appears only when that level has a
				// backup file.
				if (!string.IsNullOrEmpty(backupFiles[l]))
				{
					component = this.templateBackupButton.GetComponent<RectTransform>();
					gameObject = global::UnityEngine.Object.Instantiate<GameObject>(this.templateBackupButton);
					component2 = gameObject.GetComponent<RectTransform>();
					gameObject.SetActive(true);
					gameObject.GetComponent<FinalMenuStandardButton>().SetLabel("OLD: " + text);
					component2.SetParent(component.parent);
					anchoredPosition = component.anchoredPosition;
					anchoredPosition.y += this.offsetY * (float)num;
					component2.anchoredPosition = anchoredPosition;
					component2.sizeDelta = component.sizeDelta;
					component2.right = component.right;
					component2.localScale = component.localScale;
					thisI = l;
					gameObject.GetComponent<JALVIRIOButton>().onClick = new Button.ButtonClickedEvent();
					gameObject.GetComponent<JALVIRIOButton>().onClick.AddListener(delegate()
					{
						this.LoadLevelBackup(thisI);
					});
					list2.Add(gameObject);
				}
				if (!string.IsNullOrEmpty(lastSuccessfulFiles[l]))
				{
					component = this.templateBackupLastSuccessButton.GetComponent<RectTransform>();
					gameObject = global::UnityEngine.Object.Instantiate<GameObject>(this.templateBackupLastSuccessButton);
					component2 = gameObject.GetComponent<RectTransform>();
					gameObject.SetActive(true);
					gameObject.GetComponent<FinalMenuStandardButton>().SetLabel("OLD: " + text);
					component2.SetParent(component.parent);
					anchoredPosition = component.anchoredPosition;
					anchoredPosition.y += this.offsetY * (float)num;
					component2.anchoredPosition = anchoredPosition;
					component2.sizeDelta = component.sizeDelta;
					component2.right = component.right;
					component2.localScale = component.localScale;
					thisI = l;
					gameObject.GetComponent<JALVIRIOButton>().onClick = new Button.ButtonClickedEvent();
					gameObject.GetComponent<JALVIRIOButton>().onClick.AddListener(delegate()
					{
						this.LoadLevelBackupLastSuccess(thisI);
					});
					list3.Add(gameObject);
				}
				num++;
			}
		}
		this.buttons = list.ToArray();
		this.buttonBackups = list2.ToArray();
		this.buttonLastSuccessBackups = list3.ToArray();
		Vector2 sizeDelta = this.scrollContent.GetComponent<RectTransform>().sizeDelta;
		// Content height is 50 per row plus 20 padding, e.g. 4 levels give 220.
		sizeDelta.y = (float)num * 50f + 20f;
		this.scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
	}

	[SkipRename]
	public void LoadLevel(int index)
	{
		string text;
		// Only a successful load is recorded as the last-success backup and triggers a rescan; the
		// menu closes either way.
		if (LevelEditor.Instance.LoadLevel(index, out text))
		{
			LevelEditor.BackupUGCLevelFileAsLastSuccess(text);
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

	private float offsetY = -50f;
}
