/*
 * Editor context-menu action that runs ItemTextResizer's size normalisation over every TMP_Text in
 * the loaded scenes, then logs the object count and how long it took.
 */
using System;
using QuateVia.ingame;
using TMPro;
using UnityEngine;

public class TMPResize : MonoBehaviour {
    [ContextMenu("Resize items")]
    public void Resize() {
        TMP_Text[] tMP_Texts = FindObjectsOfType<TMP_Text>();
        Debug.Log(tMP_Texts.Length +" objects");
        DateTime n = DateTime.Now;
        ItemTextResizer.NormalizeTextSizeTMP(tMP_Texts, true);
        TimeSpan ts = DateTime.Now - n;
        Debug.Log(string.Format("Resize took {0:0.00} ms",ts.TotalMilliseconds));
    }
}
