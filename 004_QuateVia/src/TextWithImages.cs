/*
 * Builds rows of text and inline pictures from a plain string. Each newline starts a row cloned
 * from rowModel under rowLayout. Each space- or tab-separated word becomes a text piece cloned
 * from textModel, or an image cloned from spriteModel when it holds a sprite key in braces.
 * LayoutText clears earlier rows and turns rowModel on while cloning so the rows start active,
 * then off again. A line wrapped in parentheses becomes a centred, padded row with its background
 * shown, bigger text and larger images.
 */
using UnityEngine;
using System;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

public class TextWithImages : MonoBehaviour
{

    /// <summary>
    /// Only spaces and tabs split words; other whitespace stays inside a word.
    /// </summary>
    private static readonly char[] SEPARATORS = new char[]{' ', '\t'};
    private static readonly char[] LINE_SEPARATORS = new char[]{'\n'};

    [Multiline]
    public string text = string.Empty;
    
    public float wordSpacingMul = 1f;
    
    [Space]
    [SerializeField] private Transform rowLayout;

    [Header("Models used to instantiate")]
    [SerializeField] private GameObject rowModel;
    [SerializeField] private GameObject textModel;
    [SerializeField] private GameObject spriteModel;
    
    [Header("Sprites")] 
    public SpriteCollection spriteCollection;

    private void Start() {
        LayoutText();
    }

    public void ClearLayout() {
        // Goes backwards because each removal shifts later indices; rowModel is kept because it
        // may itself sit under rowLayout, and DestroyImmediate also works when called from the
        // editor context menu.
        for (int i = rowLayout.childCount - 1; i >= 0; i--) {
            if (rowLayout.GetChild(i).gameObject != rowModel) {
                DestroyImmediate(rowLayout.GetChild(i).gameObject);
            }
        }
        rowModel.SetActive(false);
    }

    public Transform GetRowLayout() {
        return rowLayout;
    }
    public GameObject GetTextModel() {
        return textModel;
    }

    [ContextMenu("Layout text")]
    public void LayoutText() {

        ClearLayout();

        // Trimming drops leading and trailing blank lines, so they make no spacer rows, and text
        // that is all whitespace leaves the layout empty.
        var txt = text.Trim();

        if (string.IsNullOrEmpty(txt)) return;

        // This check runs after clearing, so a model without FlowLayoutGroup leaves an empty
        // layout.
        if (rowModel.GetComponentInChildren<FlowLayoutGroup>() == null) {
            Debug.LogError("Row model needs to contain FlowLayoutGroup!");
            return;
        }
        
        rowModel.SetActive(true);

        var lines = txt.Split(LINE_SEPARATORS);
        foreach (var line in lines)
        {
            // A line that throws is logged and skipped; any row cloned before the throw stays, and
            // later lines are still laid out.
            try
            {
                LayoutRow(line);
            }
            catch (Exception e)
            {
                Debug.LogError("Error parsing line: " + line + "\n" + e);
            }
        }
        
        // Turned off again so the template row itself never shows.
        rowModel.SetActive(false);
    }

    public void LayoutText(string text) {
        this.text = text;
        LayoutText();
    }

    private void LayoutRow(string line) {

        var newLine = false;
        var bg = false;
        string[] words = null;
        // A blank line becomes a spacer row with 10 padding above and below and no children.
        if (string.IsNullOrEmpty(line.Trim()))
        {
            newLine = true;
        }
        else
        {
            // A line such as "(  )" leaves no words after stripping, so it gives a spacer row with
            // its background image shown.
            if (line.StartsWith("(") && line.EndsWith(")"))
            {
                bg = true;
                line = line.Substring(1, line.Length - 2);
            }
            words = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
        }

        if (words == null || words.Length == 0)
        {
            newLine = true;
        }

        var newRow = Instantiate(rowModel, rowLayout, false);
        // The number counts rowModel as well when it sits under rowLayout.
        newRow.name = "Row" + (rowLayout.childCount-1);
        var flow = newRow.GetComponent<FlowLayoutGroup>();
        // Each clone starts from the model's spacing, so running the layout again does not
        // compound the multiplier.
        flow.Spacing *= wordSpacingMul;
        if (bg)
        {
            flow.padding.top = 25;
            flow.padding.bottom = 25;
            flow.childAlignment = TextAnchor.MiddleCenter;
            newRow.GetComponent<Image>().enabled = true;
        }


        var rowTr = newRow.transform;
        // Empties whatever children the model brought along, so each row holds only the pieces
        // added below.
        for (int i = rowTr.childCount - 1; i >= 0; i--) DestroyImmediate(rowTr.GetChild(i).gameObject);

        // Spacer padding overrides the padding set for a background row.
        if (newLine) {
            flow.padding.top = 10;
            flow.padding.bottom = 10;
            return;
        }

        for (int i = 0; i < words.Length; i++) {
            var word = words[i].Trim();
            if (string.IsNullOrEmpty(word)) continue;

            // can be {prefix}{sprite key}{suffix}
            // gets sprite asset either from collection given to this component or from resources

            string prefix = null;
            string suffix = null;
            string spriteKey = null;
            // Example: "a{cat}!" gives start 1, end 5, key "cat", prefix "a" and suffix "!".
            var start = word.IndexOf('{');
            // Max keeps the search start valid when there is no '{'; only the first brace pair
            // counts, and anything after it, braces included, becomes suffix text.
            var end = word.IndexOf('}', Mathf.Max(0, start));
            // A word with no '{', no closing brace after it, or '}' only before '{' is plain text.
            if (start >= 0 && end > start)
            {
                var keywithbrackets = word.Substring(start, end - start + 1); 
                spriteKey = keywithbrackets.Substring(1, keywithbrackets.Length-2);
                if (start > 0)
                {
                    prefix = word.Substring(0, start);
                }
                if (end < word.Length-1)
                {
                    suffix = word.Substring(end + 1);
                }
            }

            // Prefix, word and suffix pieces all share this name.
            var goName = "Word" + i;

            if (!string.IsNullOrEmpty(prefix))
            {
                AddTextPiece(rowTr, prefix, goName, bg);
            }
            if (spriteKey != null)
            {
                Sprite spr = null;
                if (spriteCollection != null)
                {
                    // The component's collection is tried first and Resources only when it finds
                    // nothing.
                    spr = spriteCollection.FindSprite(spriteKey);
                }
                if (spr == null)
                {
                    spr = Resources.Load<Sprite>(spriteKey);
                }
                if (spr != null)
                {
                    
                    var go = Instantiate(spriteModel, rowTr, false);
                    go.GetComponent<Image>().sprite = spr;
                    go.name = "Img"+i;
                    if (bg)
                    {
                        var layout = go.GetComponent<LayoutElement>();
                        // Images in background rows are forced to 150 by 150.
                        layout.preferredWidth = 150f;
                        layout.preferredHeight = 150f;
                    }
                }
                else
                {
                    Debug.LogWarning("Didn't find text sprite '" + spriteKey + "'!");
                    // An unknown key is shown in red, braces included, so the gap is visible in
                    // the layout.
                    AddTextPiece(rowTr, "<color=#ff0000>{" + spriteKey + "}", goName, bg);
                }
            }
            else
            {
                AddTextPiece(rowTr, word, goName, bg);
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                AddTextPiece(rowTr, suffix, goName, bg);
            }
        }
    }

    private GameObject AddTextPiece(Transform rowTr, string word, string goName, bool wantBiggerFont) {
        var go = Instantiate(textModel, rowTr, false); 
        var tmp = go.GetComponent<TMPro.TMP_Text>();
        tmp.text = word;
        go.name = goName;
        if (wantBiggerFont)
        {
            // Background rows get text 10% larger, so size 36 becomes 39.6.
            tmp.fontSize *= 1.1f;
        }
        return go;
    }
}
