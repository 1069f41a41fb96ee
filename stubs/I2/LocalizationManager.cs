// Stand-in for I2 Localization (I2.Loc): a small working replacement written from the game's calls.
// Languages are read from the game's language list (I2Languages.txt, beside the game); terms are whatever is added
// through AddTerm (the game's translations are not here); a term with no translation is not found (TryGetTranslation
// answers false and null), and the game's LocalisationManager.Translate then falls back to the key.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    public static partial class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        // A field, not an event: the game also assigns it (Delegate.Combine / Remove).
        public static OnLocalizeCallback OnLocalizeEvent;

        static readonly List<string> languageNames = new List<string>();
        static readonly List<string> languageCodes = new List<string>();
        static readonly Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();
        static string currentLanguage = "";
        static string currentLanguageCode = "";

        // The game's language source, shipped beside the game as I2Languages.txt ("name<TAB>code" lines).
        static LocalizationManager()
        {
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "I2Languages.txt");
            if (!System.IO.File.Exists(file)) return;
            foreach (string line in System.IO.File.ReadAllLines(file))
            {
                string[] p = line.Split('\t');
                if (p.Length == 2 && !line.StartsWith("#")) AddLanguage(p[0], p[1]);
            }
        }

        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                string name = GetSupportedLanguage(value, false);
                if (!string.IsNullOrEmpty(name)) SetLanguageAndCode(name, GetLanguageCode(name));
            }
        }

        public static string CurrentLanguageCode => currentLanguageCode;

        public static bool IsRight2Left
        {
            get
            {
                string code = currentLanguageCode ?? "";
                int dash = code.IndexOf('-');
                if (dash > 0) code = code.Substring(0, dash);
                return code == "ar" || code == "he" || code == "fa" || code == "ur" || code == "yi" || code == "ps" || code == "ug" || code == "sd";
            }
        }

        public static void SetLanguageAndCode(string LanguageName, string LanguageCode)
        {
            if (currentLanguage == LanguageName && currentLanguageCode == LanguageCode) return;
            currentLanguage = LanguageName ?? "";
            currentLanguageCode = LanguageCode ?? "";
            OnLocalizeEvent?.Invoke();
        }

        public static List<string> GetAllLanguages() => new List<string>(languageNames);

        public static bool HasLanguage(string language) => language != null && languageNames.Contains(language);

        public static string GetLanguageCode(string language)
        {
            int i = language == null ? -1 : languageNames.IndexOf(language);
            return i < 0 ? "" : languageCodes[i];
        }

        // Exact name first; then, unless ignoreSpecialization, the same base name ("Portuguese" / "Portuguese (Brazil)").
        public static string GetSupportedLanguage(string language, bool ignoreSpecialization)
        {
            if (string.IsNullOrEmpty(language)) return string.Empty;
            foreach (string name in languageNames)
                if (string.Equals(name, language, StringComparison.OrdinalIgnoreCase)) return name;
            if (!ignoreSpecialization)
            {
                string baseName = BaseName(language);
                foreach (string name in languageNames)
                    if (string.Equals(BaseName(name), baseName, StringComparison.OrdinalIgnoreCase)) return name;
            }
            return string.Empty;
        }

        // Exact code first; then, unless exactMatch, the same two-letter prefix ("pt-PT" finds "pt" or "pt-BR").
        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            if (string.IsNullOrEmpty(Code)) return null;
            for (int i = 0; i < languageCodes.Count; i++)
                if (string.Equals(languageCodes[i], Code, StringComparison.OrdinalIgnoreCase)) return languageNames[i];
            if (!exactMatch)
            {
                string prefix = BaseCode(Code);
                for (int i = 0; i < languageCodes.Count; i++)
                    if (string.Equals(BaseCode(languageCodes[i]), prefix, StringComparison.OrdinalIgnoreCase)) return languageNames[i];
            }
            return null;
        }

        public static bool TryGetTranslation(string Term, out string Translation)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term) || !terms.TryGetValue(Term, out var byLanguage)) return false;
            return byLanguage.TryGetValue(currentLanguage, out Translation);
        }

        // Loading: what the language-source asset gives the library in the engine.
        public static void AddLanguage(string LanguageName, string LanguageCode)
        {
            if (string.IsNullOrEmpty(LanguageName) || languageNames.Contains(LanguageName)) return;
            languageNames.Add(LanguageName);
            languageCodes.Add(LanguageCode ?? "");
            if (currentLanguage.Length == 0) SetLanguageAndCode(LanguageName, LanguageCode);
        }

        public static void AddTerm(string Term, string LanguageName, string Translation)
        {
            if (!terms.TryGetValue(Term, out var byLanguage)) terms[Term] = byLanguage = new Dictionary<string, string>();
            byLanguage[LanguageName] = Translation;
        }

        static string BaseName(string name)
        {
            int p = name.IndexOf('(');
            return (p > 0 ? name.Substring(0, p) : name).Trim();
        }

        static string BaseCode(string code)
        {
            int p = code.IndexOf('-');
            return p > 0 ? code.Substring(0, p) : code;
        }
    }

    // The localize component; the game only holds references to it.
    public partial class Localize : UnityEngine.MonoBehaviour { }
}
