// Stand-in for TextMesh Pro's text info (TMPro.TMP_TextInfo and its character, line, word, link and mesh
// records), filled by TMP_Text from the parsed text and the stand-in's simple fixed-width layout.
namespace TMPro
{
    using UnityEngine;

    public struct TMP_Vertex
    {
        public Vector3 position;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int lineNumber;
        public int pageNumber; // no pages: the stand-in lays out all lines on the first
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Vector3 topLeft, topRight, bottomLeft, bottomRight;
        /// <summary>
        /// Position only, and no vertex_TR, unlike TextMesh Pro's record, which has all four
        /// corners with colour and UV data.
        /// </summary>
        public TMP_Vertex vertex_BL, vertex_TL, vertex_BR;
    }

    public struct Extents
    {
        public Vector2 min, max;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int spaceCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float descender;
        public float length;
        public Extents lineExtents;
    }

    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;

        public string GetWord()
        {
            var chars = new char[characterCount];
            for (int i = 0; i < characterCount; i++) chars[i] = textComponent.textInfo.characterInfo[firstCharacterIndex + i].character;
            return new string(chars);
        }
    }

    public struct TMP_LinkInfo
    {
        internal string linkID;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => linkID;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, lineCount, wordCount, linkCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_WordInfo[] wordInfo = new TMP_WordInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }
}
