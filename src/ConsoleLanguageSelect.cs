/*
 * Runs a console language picker panel that is hidden or shown by switching its CanvasGroup's
 * alpha, interactivity and raycast blocking together. Start hides the panel and labels each button
 * with the translated name of the language at the same index. Show makes the panel visible and
 * gives focus to the button for the current language, or to the first button if none matches.
 * Pressing a button sets that language and hides the panel again. Other code reads the showing
 * flag to tell whether the panel is open.
 */
using Beebyte.Obfuscator;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleLanguageSelect : MonoBehaviour
{
	public FinalMenuStandardButton[] buttons;

	[System.NonSerialized]
	public bool showing;

	/// <summary>
	/// Index i names the language for buttons[i], so buttons must have no more than 27 entries.
	/// Each name is looked up with GetLanguageIndex, passed to SetLanguage and compared with
	/// CurrentLanguage.
	/// </summary>
	private static string[] languages = new string[27]
	{
		"English",
		"French",
		"Italian",
		"German",
		"Spanish",
		"Japanese",
		"Chinese (Traditional)",
		"Chinese (Simplified)",
		"Russian",
		"Portuguese (Brazil)",
		"Portuguese",
		"Korean",
		"Turkish",
		"Arabic",
		"Swedish",
		"Norwegian",
		"Danish",
		"Polish",
		"Finnish",
		"Dutch (Netherlands)",
		"Greek",
		"Hungarian",
		"Romanian",
		"Bulgarian",
		"Thai",
		"Czech",
		"Ukrainian"
	};

	private void Start()
	{
		showing = false;
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].dontTranslate = true;
			buttons[i].SetLabel(LocalisationManager.TranslatedLanguageNames[LocalisationManager.GetLanguageIndex(languages[i])]);
		}
	}

	[SkipRename]
	public void LanguageButtonPressed(int index)
	{
		LocalisationManager.SetLanguage(languages[index]);
		showing = false;
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
	}

	public void Show()
	{
		if (showing)
		{
			return;
		}
		showing = true;
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 1f;
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
		bool foundButton = false;
		for (int i = 0; i < buttons.Length; i++)
		{
			if (LocalisationManager.CurrentLanguage == languages[i])
			{
				InputSystem.SelectUIObject(buttons[i].gameObject);
				foundButton = true;
				break;
			}
		}
		if (!foundButton)
		{
			InputSystem.SelectUIObject(buttons[0].gameObject);
		}
	}
}
