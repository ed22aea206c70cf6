/*
 * Single-line text prompt that reports (canceled, text) to resultEvent when it closes. Each show
 * clears the field and disables OK. ValueChangeListener enables OK only for non-empty text, and
 * ApplyText, or a submit of non-empty text that was not canceled, records the text and closes the
 * dialog.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class TextFieldDialog : BaseMenu
    {
        public TMP_Text title;
        public TMP_InputField inputField;
        public TMP_Text placeholder;
        public Button okButton;

        private string resultText;
        private bool canceled = false;

        public bool IsPassword
        {
            get { return inputField.contentType == TMP_InputField.ContentType.Password; }
            set { inputField.contentType = value ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard; }
        }

        private void Awake()
        {
            inputField.onSubmit.AddListener(delegate (string text)
            {
                // Empty text and canceled edits are ignored, so submitting an empty field does not
                // close the dialog.
                if (text.Length > 0 && !inputField.wasCanceled)
                {
                    ApplyText();
                }
            });
        }

        internal override void OnShowMenu()
        {
            okButton.interactable = false;
            // Defaults to canceled, so closing by any path other than ApplyText reports canceled
            // with null text.
            canceled = true;
            resultText = null;
            inputField.text = "";
            if (!Game.IsMobile)
            {
                // The field gets focus automatically only on non-mobile platforms.
                inputField.ActivateInputField();
            }
        }

        public delegate void TextFieldDialogResult(bool canceled, string text);

        public TextFieldDialogResult resultEvent;

        /// <summary>
        /// Receives the final state; resultText is null whenever canceled is true.
        /// </summary>
        internal override void CallListeners()
        {
            if (resultEvent != null)
                resultEvent(canceled, resultText);
        }

        public void CancelDialog()
        {
            resultText = null;
            canceled = true;
            CloseMenu();
        }

        public void ApplyText()
        {
            resultText = inputField.text;
            canceled = false;
            CloseMenu();
        }

        public void ValueChangeListener()
        {
            okButton.interactable = inputField.text.Length > 0;
        }
    }
}
