/*
 * Cleans what is typed into the search box and passes it to the player selector. When the search
 * finds nothing, the field turns red and shows an exclamation mark. Leaving the field while that
 * error shows starts the shake.
 */
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class PlayerSearchField : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField inputField;
        [SerializeField]
        private PlayerSelector playerSelector;
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color errorColor = Color.red;
        [SerializeField]
        private GameObject exclamation;
        [SerializeField]
        private Shake shake;
        string previousRawText = string.Empty;

        public void Start()
        {
            if (!Game.IsMobile)
                inputField.ActivateInputField();
        }

        public void TextUpdated()
        {
            var rawText = inputField.text;

            // The stored text is the cleaned one. If writing the cleaned text back fires this
            // handler again, the texts match and nothing repeats.
            if (previousRawText != rawText)
            {
                var cleanText = Player.CleanPlayerName(rawText);
                inputField.text = cleanText;
                previousRawText = cleanText;
                // A result of zero or less counts as no match and turns the error on.
                ShowError(playerSelector.UpdateSearchTerm(cleanText, true) <= 0);
            }
        }

        void ShowError(bool value)
        {
            exclamation.SetActive(value);
            inputField.image.color = value ? errorColor : normalColor;
        }

        public void EndEdit()
        {
            if (exclamation.activeSelf)
            {
                shake.enabled = true;
            }
        }
    }
}
