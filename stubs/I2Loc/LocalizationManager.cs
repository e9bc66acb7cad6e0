// Stand-in for the I2 Localization plug-in: CurrentLanguage and CurrentLanguageCode kept in step
// over a small table of languages; a term with no translation comes back as itself.
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly string[,] languages =
        {
            { "English", "en" }, { "Chinese (Simplified)", "zh-CN" }, { "Chinese (Traditional)", "zh-TW" },
            { "Japanese", "ja" }, { "Korean", "ko" }, { "French", "fr" }, { "German", "de" }, { "Spanish", "es" },
        };
        static int current;
        static LocalizationManager() { UnityEngine.EngineHost.Resetting += () => current = 0; }
        /// Translations by language code, then term; the host fills what it needs.
        public static readonly Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>();

        public static string CurrentLanguage
        {
            get => languages[current, 0];
            set { int i = Find(value, 0); if (i >= 0) current = i; }
        }
        public static string CurrentLanguageCode
        {
            get => languages[current, 1];
            set { int i = Find(value, 1); if (i >= 0) current = i; }
        }
        static int Find(string value, int column)
        {
            for (int i = 0; i < languages.GetLength(0); i++) if (languages[i, column] == value) return i;
            return -1;
        }
        public static string GetTranslation(string term)
            => Translations.TryGetValue(CurrentLanguageCode, out var terms) && terms.TryGetValue(term, out string t) ? t : term;
    }

    [System.Serializable]
    public struct LocalizedString
    {
        public string mTerm;
        public static implicit operator string(LocalizedString s) => string.IsNullOrEmpty(s.mTerm) ? s.mTerm : LocalizationManager.GetTranslation(s.mTerm);
        public static implicit operator LocalizedString(string term) => new LocalizedString { mTerm = term };
        public override string ToString() => this;
    }
}
