/*
 * Lazily created popup for managing the current Beneath save slot. Reading Instance instantiates
 * the prefab held by EntityManager when no live popup exists. Awake records whichever object woke,
 * and OnDestroy clears both that reference and IsShowing. Show marks the popup visible and focuses
 * the back button. ButtonClose only sets a flag, and the next Update turns it into Hide, which
 * destroys the popup.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;

public class BeneathSaveManagementPopup : MonoBehaviour
{
	public static BeneathSaveManagementPopup Instance
	{
		get
		{
			// Unity's overloaded null check also treats a destroyed popup as null, so a fresh one
			// is instantiated in that case.
			if (BeneathSaveManagementPopup._Instance == null)
			{
				BeneathSaveManagementPopup._Instance = UnityEngine.Object.Instantiate<GameObject>(EntityManager.Instance.pcBeneathSaveManagement).GetComponent<BeneathSaveManagementPopup>();
			}
			return BeneathSaveManagementPopup._Instance;
		}
	}

	private void Awake()
	{
		BeneathSaveManagementPopup._Instance = this;
	}

	private void OnEnable()
	{
	}

	private void OnDestroy()
	{
		BeneathSaveManagementPopup._Instance = null;
		BeneathSaveManagementPopup.IsShowing = false;
	}

	private void Start()
	{
		// CurrentBeneathSlot is zero-based, so slot 0 is shown as "SAVE STATE 1".
		this.saveStateText.text = LocalisationManager.Translate("SAVE STATE") + " " + (SaveManager.CurrentBeneathSlot + 1).ToString();
	}

	private void Update()
	{
		// A close request from ButtonClose takes effect here, on the following Update, rather than
		// inside the button callback.
		if (this.hideNext)
		{
			this.hideNext = false;
			BeneathSaveManagementPopup.Hide();
		}
	}

	public void Show()
	{
		BeneathSaveManagementPopup.IsShowing = true;
		InputSystem.SelectUIObject(this.backButton);
	}

	public static void Hide()
	{
		// Does nothing when no popup exists. IsShowing is cleared later by OnDestroy, once Unity's
		// deferred Destroy actually runs.
		if (BeneathSaveManagementPopup._Instance)
		{
			UnityEngine.Object.Destroy(BeneathSaveManagementPopup._Instance.gameObject);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonClearProgress()
	{
		Beneath.ClearProgression(SaveManager.CurrentBeneathSlot);
		// After wiping the slot, any FinalMenuBeneath in the scene refreshes its slot text.
		FinalMenuBeneath finalMenuBeneath = UnityEngine.Object.FindObjectOfType<FinalMenuBeneath>();
		if (finalMenuBeneath)
		{
			finalMenuBeneath.SetTextForSlot();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonEndRun()
	{
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonClose()
	{
		this.hideNext = true;
	}

	public static bool IsShowing;
	public TextMeshProUGUI saveStateText;
	public GameObject backButton;
	private bool hideNext;
	private static BeneathSaveManagementPopup _Instance;
}
