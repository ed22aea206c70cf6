// Stand-in for Unity's UnityEngine.UI Slider and Scrollbar: values are clamped as Unity does, and a
// change raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_MinValue, m_MaxValue = 1f, m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        /// <summary>
        /// Unlike Unity's Slider, nothing is redrawn here and there is no whole-number setting, so
        /// the value is only clamped, never rounded.
        /// </summary>
        void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue) return;
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float m_Value, m_Size = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }

        public float value
        {
            get => m_Value;
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (m_Value == newValue) return;
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
