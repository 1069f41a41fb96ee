/*
 * Wraps the I2 Localization manager. It builds a fixed table of 27 languages with codes and native
 * display names, picks the startup language, and offers translation helpers. Awake fills the
 * static arrays, and Start then applies English, waits two frames and switches to the Steam client
 * language when Steam is initialised. SetLanguage and GetLanguageIndex match names or codes
 * against the table before falling back to I2's own lookups, and CurrentLanguageCached is
 * refreshed after each change.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalisationManager : MonoBehaviour
{
	public static string SystemLanguage = "";
	public static string[] SteamLanguages = new string[26]
	{
		"brazilian",
		"bulgarian",
		"czech",
		"danish",
		"dutch",
		"english",
		"finnish",
		"french",
		"german",
		"greek",
		"hungarian",
		"italian",
		"japanese",
		"koreana",
		"norwegian",
		"polish",
		"portuguese",
		"romanian",
		"russian",
		"schinese",
		"spanish",
		"swedish",
		"tchinese",
		"thai",
		"turkish",
		"ukrainian"
	};
	public static int NumLanguages;

	/// <summary>
	/// Copy of the I2 current language, refreshed after each set made in this class. Changes made
	/// directly on LocalizationManager elsewhere do not update it.
	/// </summary>
	public static string CurrentLanguageCached = "";

	private static Language[] Languages;

	public static string[] LanguageNames;

	public static string[] LanguageCodes;

	public static string[] TranslatedLanguageNames;

	private void Awake()
	{
		InitLanguages();
	}

	private IEnumerator Start()
	{
		SystemLanguage = "English";
		// Only the two Chinese names are remapped; any other value, such as this one, passes
		// through unchanged.
		string languageName = ConvertSteamLanguageString(SystemLanguage);
		if (!string.IsNullOrEmpty(languageName) && LocalizationManager.HasLanguage(languageName))
		{
			LocalizationManager.CurrentLanguage = languageName;
			CurrentLanguageCached = LocalizationManager.CurrentLanguage;
			Debug.Log("Force Set Localisation Language to: " + CurrentLanguageCached);
		}
		// Two frames pass before asking Steam. If the query throws, SystemLanguage keeps the
		// English value set above.
		yield return null;
		yield return null;
		if (SteamManager.Initialized)
		{
			try
			{
				SystemLanguage = Steamworks.SteamApps.GetCurrentGameLanguage();
			}
			catch (System.Exception ex)
			{
				Debug.Log("Steamworks failed to load and find language. " + ex.Message);
			}
			if (!string.IsNullOrEmpty(SystemLanguage))
			{
				Debug.Log("Steam System Language: " + SystemLanguage);
				languageName = ConvertSteamLanguageString(SystemLanguage);
				if (!string.IsNullOrEmpty(languageName) && LocalizationManager.HasLanguage(languageName))
				{
					LocalizationManager.CurrentLanguage = languageName;
					CurrentLanguageCached = LocalizationManager.CurrentLanguage;
					Debug.Log("Set Localisation Language to: " + CurrentLanguageCached);
				}
			}
		}
	}

	public static string CurrentLanguage => LocalizationManager.CurrentLanguage;

	public static string ConvertSteamLanguageString(string steamlanguage)
	{
		// Compares in lower case but returns the original casing for unmapped names: "schinese"
		// gives "Chinese (Simplified)", and "French" stays "French".
		string result = steamlanguage;
		steamlanguage = steamlanguage.ToLower();
		if (steamlanguage == "schinese")
		{
			result = "Chinese (Simplified)";
		}
		if (steamlanguage == "tchinese")
		{
			result = "Chinese (Traditional)";
		}
		return result;
	}

	public static bool IsCurrentLanguageRightToLeft()
	{
		return LocalizationManager.IsRight2Left;
	}

	/// <summary>
	/// Lower-cases everything, then capitalises the first character, so "hELLO wORLD" becomes
	/// "Hello world". Null or empty input gives an empty string.
	/// </summary>
	public static string UppercaseFirst(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return string.Empty;
		}
		char[] chars = s.ToLower().ToCharArray();
		chars[0] = char.ToUpper(chars[0]);
		return new string(chars);
	}

	public static string Translate(string term)
	{
		// Lookup order is the term as given, then its upper-case form. An empty translation falls
		// back to the term. When no lookup succeeds and that fallback is null, an empty string is
		// returned.
		string translation = term;
		if (LocalizationManager.TryGetTranslation(term, out translation))
		{
			if (string.IsNullOrEmpty(translation))
			{
				translation = term;
			}
			return translation;
		}
		if (!string.IsNullOrWhiteSpace(term) && LocalizationManager.TryGetTranslation(term.ToUpper(), out translation))
		{
			if (string.IsNullOrEmpty(translation))
			{
				translation = term;
			}
			return translation;
		}
		if (string.IsNullOrEmpty(translation))
		{
			translation = term;
		}
		if (translation == null)
		{
			Debug.Log("Null translation");
			translation = "";
		}
		return translation;
	}

	public static string TranslateAndReplace(string term, string key, string value)
	{
		// If the translation lacks the placeholder, the untranslated term is used so the value is
		// still inserted. For example, term "WAVE {N}" translated without "{N}" yields "WAVE 3"
		// for value "3".
		string result = Translate(term);
		if (!result.Contains(key))
		{
			result = term;
		}
		result = result.Replace(key, value);
		return result;
	}

	public static string TranslateAndReplace(string term, string key1, string value1, string key2, string value2)
	{
		string result = Translate(term);
		if (!result.Contains(key1))
		{
			result = term;
		}
		result = result.Replace(key1, value1);
		// A missing second placeholder restarts from the original term with the first already
		// replaced, so both values land in the same string.
		if (!result.Contains(key2))
		{
			result = term.Replace(key1, value1);
		}
		result = result.Replace(key2, value2);
		return result;
	}

	public static bool IsEnglish()
	{
		return CurrentLanguage == "English";
	}

	private static void InitLanguages()
	{
		_ = LocalizationManager.CurrentLanguage;
		List<string> allLanguages = LocalizationManager.GetAllLanguages();
		Languages = new Language[27]
		{
			new Language("English", "en", "English (English)"),
			new Language("Russian", "ru", "Русский (Russian)"),
			new Language("German", "de", "Deutsch (German)"),
			new Language("Chinese (Simplified)", "zh-CN", "简体中文 (Simplified Chinese)"),
			new Language("Chinese (Traditional)", "zh-TW", "繁體中文 (Traditional Chinese)"),
			new Language("French", "fr", "Français (French)"),
			new Language("Portuguese (Brazil)", "pt-BR", "Português-Brasil (Portuguese-Brazil)"),
			new Language("Korean", "ko", "한국어 (Korean)"),
			new Language("Japanese", "ja", "日本語 (Japanese)"),
			new Language("Italian", "it", "Italiano (Italian)"),
			new Language("Turkish", "tr", "Türkçe (Turkish)"),
			new Language("Arabic", "ar", "العَرَبِية\u200E (Arabic)"),
			new Language("Swedish", "sv", "Svenska (Swedish)"),
			new Language("Norwegian", "nb", "Norsk (Norwegian)"),
			new Language("Danish", "da", "Dansk (Danish)"),
			new Language("Polish", "pl", "Polski (Polish)"),
			new Language("Spanish", "es", "Español (Spanish)"),
			new Language("Finnish", "fi", "Suomi (Finnish)"),
			new Language("Dutch (Netherlands)", "nl-NL", "Nederlands (Dutch)"),
			new Language("Portuguese", "pt", "Português (Portuguese)"),
			new Language("Greek", "el", "Ελληνικά (Greek)"),
			new Language("Hungarian", "hu", "Magyar (Hungarian)"),
			new Language("Romanian", "ro", "Română (Romanian)"),
			new Language("Bulgarian", "bg", "Български (Bulgarian)"),
			new Language("Thai", "th", "ไทย (Thai)"),
			new Language("Czech", "cs", "čeština (Czech)"),
			new Language("Ukrainian", "uk", "Українська (Ukrainian)")
		};
		NumLanguages = Languages.Length;
		// A mismatch is only logged; the table below still uses its own 27 entries.
		if (allLanguages.Count != NumLanguages)
		{
			Debug.LogError("I2Languages.Count != NumLanguages : " + allLanguages.Count + " != " + NumLanguages);
		}
		LanguageNames = new string[NumLanguages];
		LanguageCodes = new string[NumLanguages];
		TranslatedLanguageNames = new string[NumLanguages];
		for (int i = 0; i < NumLanguages; i++)
		{
			Language language = Languages[i];
			// Names are taken from I2 by position, so the table order must match I2's language
			// order. Codes and native names always come from the table, and with fewer I2
			// languages the table names are kept.
			if (allLanguages.Count >= NumLanguages)
			{
				language.languageName = allLanguages[i];
			}
			LanguageNames[i] = language.languageName;
			LanguageCodes[i] = language.languageCode;
			TranslatedLanguageNames[i] = language.translatedName;
		}
	}

	public static int GetLanguageIndex(string languageName)
	{
		int index;
		// An exact name or code match comes first. Otherwise the part before the first hyphen is
		// matched against codes only, so "pt-PT" finds "pt" at index 19 and "en-GB" finds 0. No
		// match returns -1.
		for (index = 0; index < NumLanguages; index++)
		{
			if (LanguageNames[index] == languageName || LanguageCodes[index] == languageName)
			{
				return index;
			}
		}
		index = languageName.IndexOf('-');
		if (index > 0)
		{
			languageName = languageName.Substring(0, index);
			if (!string.IsNullOrEmpty(languageName))
			{
				for (int i = 0; i < NumLanguages; i++)
				{
					if (LanguageCodes[i] == languageName)
					{
						return i;
					}
				}
			}
		}
		return -1;
	}

	public static bool SetLanguage(string languageName)
	{
		Debug.Log("Set Language: " + languageName);
		for (int i = 0; i < NumLanguages; i++)
		{
			// A table hit returns true even when SetLanguage(int) changes nothing, such as when
			// that language is already current.
			if (LanguageNames[i] == languageName || LanguageCodes[i] == languageName)
			{
				SetLanguage(i);
				return true;
			}
		}
		// Outside the table, I2 is asked to resolve the value as a language name and then as a
		// language code.
		string supportedLanguage = LocalizationManager.GetSupportedLanguage(languageName, false);
		if (!string.IsNullOrEmpty(supportedLanguage))
		{
			Debug.Log("Setting language to found language: " + supportedLanguage);
			LocalizationManager.SetLanguageAndCode(supportedLanguage, LocalizationManager.GetLanguageCode(supportedLanguage));
			CurrentLanguageCached = LocalizationManager.CurrentLanguage;
			return true;
		}
		supportedLanguage = LocalizationManager.GetLanguageFromCode(languageName, false);
		if (!string.IsNullOrEmpty(supportedLanguage))
		{
			Debug.Log("Setting language to found code: " + supportedLanguage);
			LocalizationManager.SetLanguageAndCode(supportedLanguage, LocalizationManager.GetLanguageCode(supportedLanguage));
			CurrentLanguageCached = LocalizationManager.CurrentLanguage;
			return true;
		}
		Debug.LogWarning("Couldn't find language to change to: " + languageName);
		return false;
	}

	public static bool SetLanguage(int languageIndex)
	{
		Debug.Log("Set Language: " + languageIndex);
		bool result = false;
		// An out-of-range index, or a language that is already current or unsupported, returns
		// false, but the cache is still refreshed.
		if (languageIndex >= 0 && languageIndex < NumLanguages)
		{
			string supportedLanguage = LocalizationManager.GetSupportedLanguage(Languages[languageIndex].languageName, false);
			if (!string.IsNullOrEmpty(supportedLanguage) && LocalizationManager.CurrentLanguage != supportedLanguage)
			{
				LocalizationManager.SetLanguageAndCode(supportedLanguage, LocalizationManager.GetLanguageCode(supportedLanguage));
				result = true;
			}
		}
		CurrentLanguageCached = LocalizationManager.CurrentLanguage;
		return result;
	}

	/// <summary>
	/// Table row: languageName is matched against I2 and may be overwritten from it. translatedName
	/// is the name in its own script with the English name in brackets.
	/// </summary>
	[System.Serializable]
	public class Language
	{
		public string languageName;

		public string languageCode;

		public string translatedName;

		public Language(string languageName, string languageCode, string translatedName)
		{
			this.languageName = languageName;
			this.languageCode = languageCode;
			this.translatedName = translatedName;
		}
	}
}
