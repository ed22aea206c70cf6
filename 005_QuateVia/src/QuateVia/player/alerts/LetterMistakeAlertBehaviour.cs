/*
 * Fills an alert panel with one row per letter confusion in a LetterMistakesAlert. The first child
 * of mistakesArea is a row template: it is cloned for each confusion, tinted by severity and
 * destroyed once all rows exist.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player.alerts
{
    public class LetterMistakeAlertBehaviour : CustomAlertBehaviour
    {
        [SerializeField] private Color severityColorHigh = Color.red;
        [SerializeField] private Color severityColorLow = Color.white;
        [SerializeField] private Image icon;
        [Space]
        [SerializeField] private RectTransform mistakesArea;
        [SerializeField]
        private AnimationCurve severityColorCurve;

        public override void PopulateWithAlert(Alert alert)
        {
            // Any alert other than a LetterMistakesAlert throws InvalidCastException here.
            LetterMistakesAlert letterAlert = (LetterMistakesAlert)alert;

            GameObject pairPrefab = mistakesArea.GetChild(0).gameObject;

            for (int i = 0; i < letterAlert.Mistakes.Count; i++)
            {
                var mistake = letterAlert.Mistakes[i];

                // Maps the error share onto 0..1, clamped, between the processor's alert threshold
                // and 100%. For example, 0.25 gives (0.25 − 0.06) / 0.94 ≈ 0.20, which the curve
                // then reshapes.
                float severity = Mathf.InverseLerp(LetterMistakeAlertProcessor.MISTAKE_PERFORMANCE_THRESHOLD, 1f, mistake.wrongPercentage);
                severity = severityColorCurve.Evaluate(severity);

                GameObject go = Instantiate(pairPrefab);
                LetterMistakePair pair = go.GetComponent<LetterMistakePair>();

                pair.ballImage.color = Color.Lerp(severityColorLow, severityColorHigh, severity);
                pair.letterText.text = string.Format("{0},{1}", mistake.letter, mistake.mistake);
                pair.percentageText.SetText("{0:0} %", mistake.wrongPercentage * 100);
                // Passing worldPositionStays false keeps the template's local layout values under
                // the new parent.
                go.transform.SetParent(mistakesArea, false);
            }

            // Removes the template so it does not show as an empty row. Unity destroys it at the
            // end of the frame, after the clones have been made from it.
            Destroy(pairPrefab);
        }

        public override void SetIcon(Sprite iconSprite, Color iconColor)
        {
            icon.sprite = iconSprite;
            icon.color = iconColor;
        }
    }
}
