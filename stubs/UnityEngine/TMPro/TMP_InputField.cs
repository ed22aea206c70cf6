// Stand-in for TextMesh Pro's TMP_InputField: the text (cut to characterLimit) raises onValueChanged and
// shows in the text component, masked for passwords and PINs. There is no keyboard in the stand-in:
// onSubmit is raised by whoever submits, and an edit is never cancelled.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        string m_Text = "";
        ContentType m_ContentType;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public TMP_Text textComponent { get; set; }
        public int characterLimit { get; set; }
        public bool onFocusSelectAll { get; set; } = true;
        public bool wasCanceled => false;
        public bool isFocused { get; private set; }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; UpdateLabel(); } }

        public string text
        {
            get => m_Text;
            set
            {
                if (!InputField.Assign(ref m_Text, value, characterLimit)) return;
                UpdateLabel();
                onValueChanged.Invoke(m_Text);
            }
        }

        void UpdateLabel()
        {
            if (textComponent == null) return;
            bool hidden = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
            textComponent.text = hidden ? new string('*', m_Text.Length) : m_Text;
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
        }
    }
}
