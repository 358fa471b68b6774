// Stand-in for Smart Localization (localization plugin): LocalizedText shows the text of its key in the
// Text of its GameObject and follows the language changes of LanguageManager. As the game's copy of the plugin
// does (the only caller of FontsLocalization.GetFont), the Text also takes the font of the loaded language.
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor
{
    public class LocalizedText : MonoBehaviour
    {
        public string localizedKey = "INSERT_KEY_HERE";

        // the Text keeps what it shows when the key has no text in the loaded language
        bool keepTextIfMissing;
        bool registered;

        void Start()
        {
            LanguageManager languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += OnChangeLanguage;
            registered = true;
            OnChangeLanguage(languageManager);
        }

        void OnDestroy()
        {
            if (registered && LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        public void ChangeKey(string key)
        {
            ChangeKey(key, false);
        }

        public void ChangeKey(string key, bool keepTextIfMissing)
        {
            localizedKey = key;
            this.keepTextIfMissing = keepTextIfMissing;
            OnChangeLanguage(LanguageManager.Instance);
        }

        public void OnChangeLanguage(LanguageManager languageManager)
        {
            if (this == null)
            {
                return;
            }
            Text textObject = GetComponent<Text>();
            if (textObject == null)
            {
                return;
            }
            if (keepTextIfMissing && !languageManager.HasKey(localizedKey))
            {
                return;
            }
            textObject.text = languageManager.GetTextValue(localizedKey);
            if (FontsLocalization.Instance != null)
            {
                textObject.font = FontsLocalization.GetFont();
            }
        }
    }
}
