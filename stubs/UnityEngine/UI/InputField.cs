// Stand-in for Unity's UnityEngine.UI.InputField: the text (cut to characterLimit) raises onValueChanged
// and shows in the text component; ActivateInputField focuses it. There is no keyboard: onEndEdit is raised
// by whoever ends the edit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public Text textComponent { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                if (!Assign(ref m_Text, value, characterLimit)) return;
                if (textComponent != null) textComponent.text = m_Text;
                onValueChanged.Invoke(m_Text);
            }
        }

        // shared with TMP_InputField: null as empty, cut to the limit; true when the text changed
        internal static bool Assign(ref string field, string value, int characterLimit)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (field == value) return false;
            field = value;
            return true;
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
        }

        // no caret is drawn; the text is kept whole
        public void MoveTextEnd(bool shift) { }
    }
}
