// Stand-in for TextMesh Pro's TMP_Dropdown: options, the chosen value (raising onValueChanged) and the
// caption that shows it. The list never opens, as nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public bool IsExpanded => false;

        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0) return;
                value = Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value == value) return;
                m_Value = value;
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options) this.options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            // Only the caption text is updated, where TMP_Dropdown also sets its caption image
            // from the option's sprite.
            if (captionText != null) captionText.text = m_Value < options.Count ? options[m_Value].text : "";
        }

        public void Hide() { }
    }
}
