/*
 * Checks the text of the input field beside it with the validator its dialog sets, each time the
 * text changes; a field that fails shows its invalid tint. With no validator every text is valid.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    [RequireComponent(typeof(TMP_InputField))]
    public class TMPInputFieldValidator : MonoBehaviour
    {
        public delegate bool TextValidator(string text);

        public TextValidator textValidator;

        [SerializeField] private Graphic invalidMarker;

        private TMP_InputField inputField;

        public bool isValid
        {
            get
            {
                if (inputField == null)
                    inputField = GetComponent<TMP_InputField>();
                return textValidator == null || textValidator(inputField.text ?? string.Empty);
            }
        }

        private void Awake()
        {
            inputField = GetComponent<TMP_InputField>();
            inputField.onValueChanged.AddListener(OnTextChanged);
        }

        private void OnTextChanged(string text)
        {
            if (invalidMarker != null)
                invalidMarker.enabled = !isValid;
        }
    }
}
