// Stand-in for Unity's UnityEngine.Gradient with its colour and alpha keys: evaluated for real (blend mode).
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Unity copies key arrays in and out, but here the getter hands back the stored array, and
        /// the setter sorts the caller's array in place and keeps it, so later edits to either
        /// array change this gradient.
        /// </summary>
        public GradientColorKey[] colorKeys { get => m_ColorKeys; set { m_ColorKeys = value ?? new GradientColorKey[0]; Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time)); } }
        public GradientAlphaKey[] alphaKeys { get => m_AlphaKeys; set { m_AlphaKeys = value ?? new GradientAlphaKey[0]; Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time)); } }
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                int i = 0;
                while (i < m_ColorKeys.Length - 1 && m_ColorKeys[i + 1].time <= time) i++;
                var a = m_ColorKeys[i];
                if (time <= a.time || i == m_ColorKeys.Length - 1 || mode == GradientMode.Fixed) c = time < m_ColorKeys[0].time ? m_ColorKeys[0].color : a.color;
                else { var b = m_ColorKeys[i + 1]; c = Color.Lerp(a.color, b.color, (time - a.time) / (b.time - a.time)); }
                if (mode == GradientMode.Fixed && time > a.time && i < m_ColorKeys.Length - 1) c = m_ColorKeys[i + 1].color;
            }
            float alpha = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                int i = 0;
                while (i < m_AlphaKeys.Length - 1 && m_AlphaKeys[i + 1].time <= time) i++;
                var a = m_AlphaKeys[i];
                if (time <= a.time || i == m_AlphaKeys.Length - 1) alpha = time < m_AlphaKeys[0].time ? m_AlphaKeys[0].alpha : a.alpha;
                else { var b = m_AlphaKeys[i + 1]; alpha = Mathf.Lerp(a.alpha, b.alpha, (time - a.time) / (b.time - a.time)); }
            }
            c.a = alpha;
            return c;
        }
    }
}
