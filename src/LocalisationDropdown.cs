/*
 * Fills a Dropdown with translated language names and keeps its selected index matched to the
 * current language, re-reading it whenever the localisation event fires. When the user picks an
 * entry, that index is applied as the language and saved to settings. Dropdown positions line up
 * with LocalisationManager.LanguageNames, so a dropdown value is used directly as a language
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LocalisationDropdown : MonoBehaviour
{
	private const string TranslationSite = "https://steamcommunity.com/app/337320/discussions/0/2576571891733416050/";
	public Dropdown dropdown;

	private void OnEnable()
	{
		// Removing the handler before adding it stops repeated enables from subscribing it twice.
		LocalizationManager.OnLocalizeEvent -= OnLocalize;
		LocalizationManager.OnLocalizeEvent += OnLocalize;
	}

	private void OnDisable()
	{
		LocalizationManager.OnLocalizeEvent -= OnLocalize;
	}

	public void OnLocalize()
	{
		int currentLanguageIndex = 0;
		string currLanguage = LocalisationManager.CurrentLanguage;
		int numLangs = LocalisationManager.NumLanguages;
        // If no name matches, the index stays 0; if several names match, the last one wins.
        for (int i = 0; i < numLangs; ++i)
        {
            if (currLanguage == LocalisationManager.LanguageNames[i])
				currentLanguageIndex = i;
        }
		dropdown.value = currentLanguageIndex;
	}

    void Start()
    {
        int currentLanguageIndex = 0;
		string currLanguage = LocalisationManager.CurrentLanguage;
		int numLangs = LocalisationManager.NumLanguages;
		// Options follow the same order as LanguageNames, so option i is language i.
		var options = new List<Dropdown.OptionData>(numLangs);
        for (int i = 0; i < numLangs; ++i)
        {
            if (currLanguage == LocalisationManager.LanguageNames[i])
				currentLanguageIndex = i;

			options.Add(new Dropdown.OptionData(LocalisationManager.TranslatedLanguageNames[i]));
        }

		dropdown.options = options;
		dropdown.value = currentLanguageIndex;
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void DropdownChanged()
	{
		int newLanguage = dropdown.value;

		LocalisationManager.SetLanguage(newLanguage);

		// Settings are written only when the chosen index differs from the stored one, which
		// avoids saving a repeated choice.
		if (newLanguage != SettingsManager.GetInt(SettingsManager.SettingKeys.SetLanguage))
		{
			SettingsManager.SaveSetting(SettingsManager.SettingKeys.HasSetLanguage, true, false);
			SettingsManager.SaveSetting(SettingsManager.SettingKeys.SetLanguage, newLanguage, false);
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void OpenTranslationSite()
	{
		GameManager.OpenURL(TranslationSite);
	}
}
