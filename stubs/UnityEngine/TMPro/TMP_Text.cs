// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TextMeshPro with their option enums: the text
// and settings are kept; the text info comes from the parsed text (rich-text tags and links taken out,
// letter case applied) laid out as fixed-width boxes, one line per line break. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32 }
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, MidlineLeft = 4097 }
    public enum TextOverflowModes { Overflow = 0, Page = 5 }
    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        // the stand-in's layout, in units of the font size: fixed advance, ascender and descender
        const float k_Advance = 0.5f, k_Ascender = 0.8f, k_Descender = -0.2f;

        string m_Text = "";
        float m_FontSize = 36f, m_CharacterSpacing, m_WordSpacing;
        FontStyles m_FontStyle;
        bool m_RichText = true;
        Material m_FontMaterial;
        TMP_TextInfo m_TextInfo;

        public virtual string text { get => m_Text; set { m_Text = value ?? ""; m_TextInfo = null; } }
        public float fontSize { get => m_FontSize; set { m_FontSize = value; m_TextInfo = null; } }
        public FontStyles fontStyle { get => m_FontStyle; set { m_FontStyle = value; m_TextInfo = null; } }
        public float characterSpacing { get => m_CharacterSpacing; set { m_CharacterSpacing = value; m_TextInfo = null; } }
        public float wordSpacing { get => m_WordSpacing; set { m_WordSpacing = value; m_TextInfo = null; } }
        public bool richText { get => m_RichText; set { m_RichText = value; m_TextInfo = null; } }

        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get => m_FontMaterial != null || font == null ? m_FontMaterial : font.material; set => m_FontMaterial = value; }
        /// <summary>
        /// Unlike TextMesh Pro, whose fontMaterial makes a per-object copy of the material, this
        /// returns and sets the shared material, so an edit through it reaches every text using
        /// that material.
        /// </summary>
        public Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        /// <summary>
        /// Alignment, auto-sizing, the visible character and line limits, overflow and page, word
        /// wrapping, control-character parsing, render mode and the gradients are only stored:
        /// Build reads none of them, so every line starts at x 0 and breaks only at '\n', where
        /// TextMesh Pro applies them.
        /// </summary>
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool overrideColorTags { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white, Color.white, Color.white, Color.white);
        public TMP_ColorGradient colorGradientPreset { get; set; }
        public bool enableVertexGradient { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public TextOverflowModes overflowMode { get; set; }
        public int pageToDisplay { get; set; } = 1;
        public bool enableWordWrapping { get; set; } = true;
        public bool parseCtrlCharacters { get; set; } = true;
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;

        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        /// <summary>
        /// Rebuilt on the first read after a change to the text or a layout setting, whereas
        /// TextMesh Pro refreshes it only at its mesh update, so a read straight after setting text
        /// is current here but stale there.
        /// </summary>
        public TMP_TextInfo textInfo => m_TextInfo ??= Build(m_Text);

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);

        /// <summary>
        /// Both arguments are ignored and the info is rebuilt even on an inactive object, which
        /// TextMesh Pro skips unless ignoreActiveState is true.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => m_TextInfo = Build(m_Text);

        // The stand-in keeps the mesh data in textInfo.meshInfo; there is no renderer to upload it to.
        public void UpdateVertexData() { }

        public TMP_TextInfo GetTextInfo(string text) => m_TextInfo = Build(text);

        public Vector2 GetPreferredValues() => GetPreferredValues(m_Text);

        public Vector2 GetPreferredValues(string text)
        {
            var info = Build(text);
            float width = 0f;
            for (int i = 0; i < info.lineCount; i++)
                width = Mathf.Max(width, info.lineInfo[i].lineExtents.max.x - info.lineInfo[i].lineExtents.min.x);
            return new Vector2(width, info.lineCount * m_FontSize);
        }

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;

        public Bounds bounds
        {
            get
            {
                var info = textInfo;
                Vector3 min = Vector3.zero, max = Vector3.zero;
                bool any = false;
                for (int i = 0; i < info.characterCount; i++)
                {
                    var c = info.characterInfo[i];
                    if (!c.isVisible) continue;
                    min = any ? Vector3.Min(min, c.bottomLeft) : c.bottomLeft;
                    max = any ? Vector3.Max(max, c.topRight) : c.topRight;
                    any = true;
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // TMP's own format: {n} or {n:precision} or {n:00.0}, for float arguments.
        static string Format(string format, params float[] args)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                int end = format[i] == '{' ? format.IndexOf('}', i) : -1;
                if (end > i + 1 && char.IsDigit(format[i + 1]))
                {
                    string spec = format.Substring(i + 1, end - i - 1);
                    int colon = spec.IndexOf(':');
                    int index = int.Parse(colon < 0 ? spec : spec.Substring(0, colon), CultureInfo.InvariantCulture);
                    sb.Append(FormatFloat(index < args.Length ? args[index] : 0f, colon < 0 ? null : spec.Substring(colon + 1)));
                    i = end;
                }
                else sb.Append(format[i]);
            }
            return sb.ToString();
        }

        static string FormatFloat(float value, string spec)
        {
            if (spec == null) return ((decimal)value).ToString("0.#########", CultureInfo.InvariantCulture);
            int dot = spec.IndexOf('.');
            int precision = dot < 0 ? int.Parse(spec, CultureInfo.InvariantCulture) : spec.Length - dot - 1;
            string pattern = new string('0', Math.Max(1, dot)) + (precision > 0 ? "." + new string('0', precision) : "");
            return value.ToString(pattern, CultureInfo.InvariantCulture);
        }

        // Takes out rich-text tags (keeping links) and applies the letter-case styles.
        List<char> Parse(string source, List<TMP_LinkInfo> links)
        {
            var chars = new List<char>(source.Length);
            string linkId = null;
            int linkStart = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                int end = m_RichText && c == '<' ? source.IndexOf('>', i + 1) : -1;
                // Every tag of this shape is dropped, known or not, and only links take effect;
                // TextMesh Pro shows unrecognised tags as text and applies styles such as bold or
                // colour.
                if (end > i + 1 && source[i + 1] != ' ' && source.IndexOf('<', i + 1, end - i - 1) < 0)
                {
                    string tag = source.Substring(i + 1, end - i - 1);
                    if (tag.StartsWith("link=", StringComparison.Ordinal)) { linkId = tag.Substring(5).Trim('"', '\''); linkStart = chars.Count; }
                    else if (tag == "/link" && linkId != null)
                    {
                        links.Add(new TMP_LinkInfo { linkID = linkId, linkTextfirstCharacterIndex = linkStart, linkTextLength = chars.Count - linkStart });
                        linkId = null;
                    }
                    i = end;
                    continue;
                }
                // Small caps become plain upper case at full size, unlike TextMesh Pro, which
                // shrinks the letters that were lower case.
                if ((m_FontStyle & (FontStyles.UpperCase | FontStyles.SmallCaps)) != 0) c = char.ToUpperInvariant(c);
                else if ((m_FontStyle & FontStyles.LowerCase) != 0) c = char.ToLowerInvariant(c);
                chars.Add(c);
            }
            return chars;
        }

        static bool IsWordCharacter(char c) => char.IsLetterOrDigit(c) || c == '-' || c == '\'' || c == '\u2019';

        TMP_TextInfo Build(string source)
        {
            var info = new TMP_TextInfo(this);
            var links = new List<TMP_LinkInfo>();
            var chars = Parse(source ?? "", links);
            float size = m_FontSize, advance = size * (k_Advance + m_CharacterSpacing / 100f);
            var characters = new TMP_CharacterInfo[chars.Count];
            var lines = new List<TMP_LineInfo>();
            var words = new List<TMP_WordInfo>();
            var vertices = new List<Vector3>();
            int line = 0, lineStart = 0, wordStart = -1;
            float x = 0f;
            for (int i = 0; i <= chars.Count; i++)
            {
                bool inWord = i < chars.Count && IsWordCharacter(chars[i]);
                if (inWord && wordStart < 0) wordStart = i;
                if (!inWord && wordStart >= 0)
                {
                    words.Add(new TMP_WordInfo { textComponent = this, firstCharacterIndex = wordStart, lastCharacterIndex = i - 1, characterCount = i - wordStart });
                    wordStart = -1;
                }
                if (i == chars.Count) break;

                char c = chars[i];
                float baseline = -size * (k_Ascender + line), top = baseline + size * k_Ascender, bottom = baseline + size * k_Descender;
                float width = c == '\n' ? 0f : advance + (c == ' ' ? size * m_WordSpacing / 100f : 0f);
                ref var ch = ref characters[i];
                ch.character = c;
                ch.lineNumber = line;
                ch.isVisible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                ch.bottomLeft = new Vector3(x, bottom);
                ch.topLeft = new Vector3(x, top);
                ch.topRight = new Vector3(x + width, top);
                ch.bottomRight = new Vector3(x + width, bottom);
                ch.vertex_BL.position = ch.bottomLeft;
                ch.vertex_TL.position = ch.topLeft;
                ch.vertex_BR.position = ch.bottomRight;
                if (ch.isVisible)
                {
                    ch.vertexIndex = vertices.Count;
                    vertices.Add(ch.bottomLeft); vertices.Add(ch.topLeft); vertices.Add(ch.topRight); vertices.Add(ch.bottomRight);
                }
                x += width;
                if (c == '\n' || i == chars.Count - 1)
                {
                    lines.Add(MakeLine(characters, lineStart, i, top, bottom));
                    line++;
                    lineStart = i + 1;
                    x = 0f;
                }
            }

            info.characterCount = chars.Count;
            info.characterInfo = characters;
            info.lineCount = lines.Count;
            info.lineInfo = lines.ToArray();
            info.wordCount = words.Count;
            info.wordInfo = words.ToArray();
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            var colors = new Color32[vertices.Count];
            Array.Fill(colors, (Color32)color);
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices.ToArray(), colors32 = colors } };
            return info;
        }

        static TMP_LineInfo MakeLine(TMP_CharacterInfo[] characters, int first, int last, float top, float bottom)
        {
            float minX = characters[first].bottomLeft.x, maxX = minX;
            int spaces = 0;
            for (int i = first; i <= last; i++)
            {
                if (characters[i].character == ' ') spaces++;
                if (characters[i].isVisible) maxX = Mathf.Max(maxX, characters[i].topRight.x);
            }
            return new TMP_LineInfo
            {
                firstCharacterIndex = first,
                lastCharacterIndex = last,
                characterCount = last - first + 1,
                spaceCount = spaces,
                ascender = top,
                descender = bottom,
                length = maxX - minX,
                lineExtents = new Extents { min = new Vector2(minX, bottom), max = new Vector2(maxX, top) },
            };
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
