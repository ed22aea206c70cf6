/*
 * Gives read-only access to the text of a serialized TextMeshPro label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    public class PreviewText : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI tmp;
        public string text { get { return tmp.text; } }
    }
}
