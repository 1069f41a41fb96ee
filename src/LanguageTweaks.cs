/*
 * Repositions, resizes and sets the font size of one UI element by the current language, choosing
 * one of four layout profiles set in the inspector. OnLocalize reads the language name and applies
 * the first enabled profile whose prefixes match, checking Arabic, then the Cyrillic group, then
 * the special-character group, else the default; Start applies it once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LanguageTweaks : MonoBehaviour
{
	public TextMeshProUGUI	textProUI;
	public Text				text;
	
	public Vector2	sizeDeltaDefault;
	public Vector2	anchoredPositionDefault;
	public Vector3	localPositionDefault;
	public int	fontSizeDefault = 15;
	

	public bool	specialCharacterLanguages = false;
	public Vector2	sizeDeltaSpecialCharacters;
	public Vector2	anchoredPositionSpecialCharacters;
	public Vector3	localPositionSpecialCharacters;
	public int	fontSizeSpecialCharacters = 15;


	public bool	cyrillicCharacterLanguages = false;
	public Vector2	sizeDeltaCyrillic;
	public Vector2	anchoredPositionCyrillic;
	public Vector3	localPositionCyrillic;
	public int	fontSizeCyrillic = 15;

	public bool	arabic = false;
	public Vector2	sizeDeltaArabic;
	public Vector2	anchoredPositionArabic;
	public Vector3	localPositionArabic;
	public int	fontSizeArabic = 15;


	
	void Start()
	{
		// LocalisationManager doesn't seem to be setup when the objects get turned on.
		OnLocalize();
	}


	public void OnLocalize()
	{
		string currentLanguage = LocalisationManager.CurrentLanguage;

		RectTransform	rt = GetComponent<RectTransform>();

		// Matching uses StartsWith, so any language name beginning with a listed word picks the
		// profile; a profile whose flag is off is skipped even when the language matches.
		if (arabic == true && currentLanguage.StartsWith("Arabic"))
		{
			rt.localPosition	= localPositionArabic;
			// anchoredPosition is assigned after localPosition, so its x and y replace those just
			// set and only the z of localPosition remains.
			rt.anchoredPosition	= anchoredPositionArabic;
			rt.sizeDelta		= sizeDeltaArabic;

			// Either text component may be left unassigned; the size goes to whichever is set.
			if(textProUI)
				textProUI.fontSize = fontSizeArabic;

			if (text)
				text.fontSize = fontSizeArabic;
		}
		else if (cyrillicCharacterLanguages == true && (currentLanguage.StartsWith("Russian") || 
										  currentLanguage.StartsWith("Ukrainian") || 
										  currentLanguage.StartsWith("Bulgarian")))
		{
			rt.localPosition	= localPositionCyrillic;
			rt.anchoredPosition	= anchoredPositionCyrillic;
			rt.sizeDelta		= sizeDeltaCyrillic;

			if (textProUI)
				textProUI.fontSize = fontSizeCyrillic;

			if (text)
				text.fontSize = fontSizeCyrillic;
		}
		else if (specialCharacterLanguages == true && (currentLanguage.StartsWith("Chinese") ||
						currentLanguage.StartsWith("Japanese") ||
						currentLanguage.StartsWith("Korean") ||
						currentLanguage.StartsWith("Greek")))
		{
			rt.localPosition	= localPositionSpecialCharacters;
			rt.anchoredPosition = anchoredPositionSpecialCharacters;
			rt.sizeDelta		= sizeDeltaSpecialCharacters;

			if (textProUI)
				textProUI.fontSize = fontSizeSpecialCharacters;

			if (text)
				text.fontSize = fontSizeSpecialCharacters;
		}
		else
		{
			rt.localPosition	= localPositionDefault;
			rt.anchoredPosition = anchoredPositionDefault;
			rt.sizeDelta		= sizeDeltaDefault;

			if (textProUI)
				textProUI.fontSize = fontSizeDefault;

			if (text)
				text.fontSize = fontSizeDefault;
		}
	}
}
