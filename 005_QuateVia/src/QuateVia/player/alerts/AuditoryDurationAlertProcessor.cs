/*
 * Raises a double-letter alert when a learner often picks answers that
 * FinnishWordDistractorGenerator.isDoubleLetterDistractor flags against the target word. Its data
 * gathering works over 50 samples, counts those answers as problems and remembers each target's
 * latest wrong answer. CreateAlert turns the mistake rate and up to five problem words into a text
 * and an alert level, then stores the alert on the player under ALERT_DOUBLE_LETTER.
 */
using System;
using QuateVia.adaptation.dimension;
using System.Collections.Generic;
using System.Text;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.player.alerts {
    public class AuditoryDurationAlertProcessor : BaseWordAlertProcessor {

        public const string ALERT_DOUBLE_LETTER = "doubleLetter";


        public AuditoryDurationAlertProcessor() : base() {
            data = new AuditoryDurationDataGathering();
            AlertName = ALERT_DOUBLE_LETTER;
        }

        protected override float MistakePercentageThreshold {
            get { return 0.08f; }
        }

        protected override void CreateAlert(Player player, float mistakePercentage) {
            var currentData = (AuditoryDurationDataGathering)data;

            // create the additional info:

            StringBuilder builder = new StringBuilder();

            // At most five entries from mistakes, in list order; the text reads like "(12%)
            // target-answer   ...", with the rate truncated, so 0.129 shows as 12.
            int shownCount = Mathf.Min(5, mistakes.Count);

            builder.Append("(" + (int)(100*mistakePercentage) + "%)" + "   ");

            for (int i = 0; i < shownCount; i++) {
                var key = mistakes[i].Key;
                builder.Append(key);

                if (currentData.latestMistake.ContainsKey(key)) {
                    builder.Append(DASH_ESCAPE);
                    builder.Append(currentData.latestMistake[key]);
                }

                if (i < shownCount - 1) builder.Append("   ");
            }

            // Hyphens and middle dots are stripped from the words, then the escape becomes a real
            // dash, so only the separators between target and answer remain.
            var additionalInfo = builder.ToString().Replace("-", string.Empty).Replace("·", string.Empty).Replace(DASH_ESCAPE, "-");

            // create alert:
            DetailedAlert alert = new DetailedAlert();
            alert.AdditionalInfo = additionalInfo;
            alert.AlertLevel = PlayerAlertLevel.LowAlert;
            // At least 0.4 is high, above 0.15 is medium, and anything else is low: 0.2 gives
            // medium and 0.15 gives low.
            if (mistakePercentage >= 0.4f) {
                alert.AlertLevel = PlayerAlertLevel.HighAlert;
            } else if(mistakePercentage > 0.15f) {
                alert.AlertLevel = PlayerAlertLevel.MediumAlert;
            }

            player.Alerts.SetAlert(ALERT_DOUBLE_LETTER, alert);
        }

        private static bool IsDoubleLetterMistake(string target, string answer) {
            return FinnishWordDistractorGenerator.isDoubleLetterDistractor(target, answer);
        }

        class AuditoryDurationDataGathering : DataGathering {

            protected override int NumSamples {
                get { return 50; }
            }

            public Dictionary<string, string> latestMistake = new Dictionary<string, string>();

            protected override bool IsProblematicAnswer(string target, string answer) {
                return IsDoubleLetterMistake(target, answer);
            }

            protected override void AddProblemWord(string target, string answer) {
                base.AddProblemWord(target, answer);

                // Only the last wrong answer for each target is kept, and CreateAlert shows it
                // after the dash.
                latestMistake[target] = answer;
            }

            internal override void Clear() {
                base.Clear();
                latestMistake.Clear();
            }
        }

    }

}
