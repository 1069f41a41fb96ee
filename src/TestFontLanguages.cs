/*
 * After waiting three frames, switches through every language except index 0, appends the
 * translated "GRAPHICS OPTIONS" line for each to one Text, and then restores language 0 as the
 * current language.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Rewired;

public class TestFontLanguages : MonoBehaviour {

    public Text text;

	IEnumerator Start () {
        yield return null;
        yield return null;
        yield return null;

        text.text = "GRAPHICS OPTIONS" + "\n";

        for(int i = 1; i < LocalizationManager.GetAllLanguages().Count; i++)
        {
            LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[i];
            text.text += LocalisationManager.Translate("GRAPHICS OPTIONS") + "\n";
        }

        LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[0];
	}
}
