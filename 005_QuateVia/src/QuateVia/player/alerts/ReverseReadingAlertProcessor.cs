/*
 * Flags a learner who answers word trials with the target word spelled backwards. The nested
 * data-gathering class marks an answer as a problem when it equals the reversed target. The
 * inherited processor supplies the collected mistakes and a mistake percentage, with this class
 * setting its threshold at 0.03. CreateAlert turns these into a detailed alert whose level depends
 * on the percentage.
 */
using System;
using System.Linq;
using System.Text;
using Prime31.GoKitLite;
using QuateVia.adaptation.dimension;
using UnityEngine;

namespace QuateVia.player.alerts
{
    /*
		Alert processor that takes the most common reverse reading errors, e.g. kassa, tavu
	*/
    public class ReverseReadingAlertProcessor : BaseWordAlertProcessor
    {
        public const string ALERT_REVERSE_READING = "reverseReading";

        public ReverseReadingAlertProcessor()
        {
            data = new ReverseReadingDataGathering();
            AlertName = ALERT_REVERSE_READING;
        }

        protected override float MistakePercentageThreshold
        {
            get { return 0.03f; }
        }

        protected override void CreateAlert(Player player, float mistakePercentage)
        {
            StringBuilder sb = new StringBuilder();
            // The percentage is cut down to a whole number, not rounded, so 0.137 becomes "(13%)".
            sb.Append("(" + ((int)(mistakePercentage * 100f)) + "%)   ");

            // At most five entries are listed; with two entries, count is 2 and the three-space
            // separator goes only after the first pair.
            int count = Mathf.Min(5, mistakes.Count);
            for (int i = 0; i < count; i++)
            {
                string s = mistakes[i].Key;
                sb.Append(s);
                sb.Append(',');
                // Each listed word is followed by a comma and its reversed form, so the adult sees
                // what was shown and what was read.
                sb.Append(FinnishWordDistractorGenerator.Reverse(s));
                if (i < count - 1)
                    sb.Append("   ");
            }

            // Hyphens and middle dots are stripped from the finished text, so they disappear from
            // both the word and its reversed form.
            string additionalInfo = sb.ToString().Replace("-", string.Empty).Replace("·", string.Empty);
            DetailedAlert alert = new DetailedAlert();
            alert.AdditionalInfo = additionalInfo;
            alert.AlertLevel = PlayerAlertLevel.LowAlert;
            // Bands: up to and including 0.1 stays low, above 0.1 and below 0.2 is medium, 0.2 and
            // up is high; 0.15 gives medium.
            if (mistakePercentage >= 0.2f)
            {
                alert.AlertLevel = PlayerAlertLevel.HighAlert;
            }
            else if (mistakePercentage > 0.1f)
            {
                alert.AlertLevel = PlayerAlertLevel.MediumAlert;
            }

            player.Alerts.SetAlert(ALERT_REVERSE_READING, alert);
        }

        public static bool IsReversedAnswer(string target, string answer)
        {
            string reversedTarget = FinnishWordDistractorGenerator.Reverse(target);
            // A word that reads the same both ways can never count as reversed, since a correct
            // answer would otherwise match too.
            if (reversedTarget.EqualsIgnoreCase(target))
                return false; // e.g. "aha", "laaja", "kajak"
            return answer.EqualsIgnoreCase(reversedTarget);
        }

        // The gathered data
        private class ReverseReadingDataGathering : DataGathering
        {
            protected override int NumSamples
            {
                get { return 50; }
            }

            protected override bool IsProblematicAnswer(string target, string answer)
            {
                return IsReversedAnswer(target, answer);
            }
        }
    }
}
