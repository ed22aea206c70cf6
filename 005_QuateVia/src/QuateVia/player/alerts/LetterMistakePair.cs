/*
 * Holds the UI parts of one confusion row: the severity ball, the letter pair text and the
 * percentage text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player.alerts
{
    public class LetterMistakePair : MonoBehaviour
    {
        public Image ballImage;
        public TMP_Text letterText;
        public TMP_Text percentageText;
    }
}
