// Stand-in for Smart Localization (localization plugin): LanguageManager reads its languages from the plain
// key=value files shipped with the game under Resources/Localization/ (one per language code, e.g. en.txt),
// switches between them and tells the registered listeners (LocalizedText) about the change.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;

        public SmartCultureInfo(string languageCode)
        {
            this.languageCode = languageCode;
        }
    }

    /// <summary>
    /// A plain object made on the first read of Instance, whereas in Smart Localization the manager
    /// is a MonoBehaviour on a GameObject of its own.
    /// </summary>
    public class LanguageManager
    {
        public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

        public event ChangeLanguageEventHandler OnChangeLanguage;

        const string Folder = "Localization/";
        const string DefaultLanguage = "en";

        static LanguageManager instance;

        Dictionary<string, string> texts = new Dictionary<string, string>();
        List<string> keys = new List<string>();
        SmartCultureInfo loadedCulture;

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LanguageManager();
                }
                return instance;
            }
        }

        internal static bool HasInstance
        {
            get { return instance != null; }
        }

        LanguageManager()
        {
            if (!Load(DefaultLanguage))
            {
                Debug.LogError("LanguageManager: no language file for the default language " + DefaultLanguage);
                loadedCulture = new SmartCultureInfo(DefaultLanguage);
            }
        }

        public SmartCultureInfo CurrentlyLoadedCulture
        {
            get { return loadedCulture; }
        }

        public string GetTextValue(string key)
        {
            string value;
            if (key != null && texts.TryGetValue(key, out value))
            {
                return value;
            }
            Debug.LogError("LanguageManager: Invalid Key: " + key + " for language: " + loadedCulture.languageCode);
            return null;
        }

        internal bool HasKey(string key)
        {
            return key != null && texts.ContainsKey(key);
        }

        public List<string> GetAllKeys()
        {
            return new List<string>(keys);
        }

        public void ChangeLanguage(SmartCultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                Debug.LogError("LanguageManager: ChangeLanguage with no culture");
                return;
            }
            ChangeLanguage(cultureInfo.languageCode);
        }

        public void ChangeLanguage(string languageCode)
        {
            if (!Load(languageCode))
            {
                Debug.LogError("LanguageManager: Failed to change language to: " + languageCode + " (not supported)");
                return;
            }
            if (OnChangeLanguage != null)
            {
                OnChangeLanguage(this);
            }
        }

        // the machine's UI culture, when a language file is shipped for it (full name first, then the language)
        public SmartCultureInfo GetDeviceCultureIfSupported()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (culture.Name == string.Empty)
            {
                return null;
            }
            if (IsLanguageSupported(culture.Name))
            {
                return new SmartCultureInfo(culture.Name);
            }
            if (IsLanguageSupported(culture.TwoLetterISOLanguageName))
            {
                return new SmartCultureInfo(culture.TwoLetterISOLanguageName);
            }
            return null;
        }

        bool IsLanguageSupported(string languageCode)
        {
            return ReadFile(languageCode) != null;
        }

        static TextAsset ReadFile(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode) || languageCode.IndexOfAny(new char[] { '/', '\\', '.' }) >= 0)
            {
                return null;
            }
            return Resources.Load<TextAsset>(Folder + languageCode);
        }

        /// <summary>
        /// Blank lines and lines starting with # are skipped, and only the key is trimmed. A
        /// literal \n becomes a newline, and a repeated key keeps its first place in keys but takes
        /// its last value. For example, " title = Hi\nyou" gives the key "title" and the value "
        /// Hi", a newline, then "you". The loaded texts are replaced only after a file is found, so
        /// a missing file leaves them as they were.
        /// </summary>
        bool Load(string languageCode)
        {
            TextAsset file = ReadFile(languageCode);
            if (file == null)
            {
                return false;
            }
            var newTexts = new Dictionary<string, string>();
            var newKeys = new List<string>();
            string[] lines = file.text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    Debug.LogWarning("LanguageManager: " + languageCode + " line " + (i + 1) + " is not key=value");
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Replace("\\n", "\n");
                if (!newTexts.ContainsKey(key))
                {
                    newKeys.Add(key);
                }
                newTexts[key] = value;
            }
            texts = newTexts;
            keys = newKeys;
            loadedCulture = new SmartCultureInfo(languageCode);
            return true;
        }
    }
}
