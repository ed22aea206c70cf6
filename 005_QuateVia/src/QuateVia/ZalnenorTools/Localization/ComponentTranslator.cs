using System;
using UnityEngine;

namespace QuateVia.ZalnenorTools.Localization
{
    /**
     * Component that holds the translation keys for a game object.
     * Can be added to the dynamically generated UI elements for their translations.
     */
    [DisallowMultipleComponent]
    public class ComponentTranslator : MonoBehaviour
    {
        #region Private fields

        /** Component's text setter method **/
        private Action<string> setText;

        /** The language translation key for the text. **/
        [SerializeField]
        private string translationKey;

        /** The language translation sheet key. **/
        [SerializeField]
        private string translationSheet;

        /** Translated already? **/
        private bool translated;

        #endregion

        #region Monobehaviour methods

        private void Awake()
        {
            setText = TextComponentExtension.GetTextSetter(gameObject);

            if (setText == null)
                Debug.LogWarning("Unabled to find translatable component in " + gameObject);
        }

        void OnEnable()
        {
            if (!translated)
            {
                DoTranslation();
                translated = true;
            }
        }

        #endregion

        #region Public methods

        public string GetTranslationKey()
        {
            return translationKey;
        }

        public void SetTranslationKey(string value)
        {
            translationKey = value;
        }

        public string GetTranslationSheet()
        {
            return translationSheet;
        }

        public void SetTranslationSheet(string value)
        {
            translationSheet = value;
        }

        /**
         * Gets the translated text for the translation key.
         * 
         * @return the translated text or an empty string if no translation key is set
         */
        public string GetTranslatedText()
        {
            if (!string.IsNullOrEmpty(translationKey))
            {
                if (string.IsNullOrEmpty(translationSheet))
                    translationSheet = "ZalnenorUnity";

                return Language.Get(translationKey, translationSheet);
            }

            return string.Empty;
        }

        /**
         * Converts the first character of a string to uppercase.
         * 
         * @param text
         *      string to parse
         * @return text with the first character in uppercase 
         */
        public static string FirstCharToUpper(string text)
        {
            return text[0].ToString().ToUpper() + text.Substring(1);
        }

        public void DoTranslation()
        {
            var translation = string.IsNullOrEmpty(GetTranslationKey()) ? string.Empty : GetTranslatedText();

            if (translation.Length > 0)
                translation = FirstCharToUpper(translation);

            if (setText != null)
                setText(translation);
        }

        #endregion
    }
}
