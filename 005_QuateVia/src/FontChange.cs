/*
 * Each ChangeFont call applies the next font entry to every listed TextMeshPro and advances a
 * wrapping index, so repeated calls cycle through the fonts.
 */
using TMPro;
using UnityEngine;

/**
 * This script changes fonts of TMPro texts in scene.
 */
public class FontChange : MonoBehaviour {
    public TextMeshPro[] texts;
    public TMProHolder[] fonts;

    [System.Serializable]
    public class TMProHolder {
        public TMP_FontAsset font;
        public Material material;
    }

    private int index;
    public void ChangeFont() {
        foreach (TextMeshPro text in texts) {
            TMProHolder current = fonts[index];
            text.font = current.font;
            // The holder's material takes precedence. Without one the font asset's own material is
            // used, and if neither exists the text keeps its current material.
            if (current.material != null) {
                text.fontMaterial = current.material;
            }
            else
            if (current.font.material != null) {
                text.fontMaterial = current.font.material;
            }
        }
        index++;
        if (index >= fonts.Length) {
            index = 0;
        }
    }
}
