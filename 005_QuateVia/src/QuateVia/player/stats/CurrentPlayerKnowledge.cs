/*
 * Reuses the letter-mistake processing to gather per-letter performance. At the end of a data pass
 * it merges the lower- and upper-case tables into one PlayerKnowledge snapshot stored on the
 * player. Lookups in that snapshot never return null.
 */
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.player.alerts;
using static LearnedLettersScreen;
using UnityEngine;

namespace QuateVia.player.stats
{
    /**
     * This LetterMistakeAlertProcessor is used to gather LetterPerformance for CurrentPlayerKnowledge
     **/
    public class CurrentPlayerKnowledge : LetterMistakeAlertProcessor
    {
        public CurrentPlayerKnowledge(string[] letters)
            : base(letters)
        {
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            PlayerKnowledge playerKnowledge = new PlayerKnowledge();
            // Keys are case-sensitive strings, so "a" and "A" stay separate entries in the merged
            // table.
            playerKnowledge.FeedPerformance(letterPerfLowerCase, letterPerfUpperCase);
            player.SetCurrentPlayerKnowledge(playerKnowledge);
        }

        // Helper class for calculating which letters the current player knows
        public class PlayerKnowledge
        {
            Dictionary<string, LetterPerformance> letterPerf;

            internal void FeedPerformance(Dictionary<string, LetterPerformance> letterPerfLowerCase, Dictionary<string, LetterPerformance> letterPerfUpperCase)
            {
                letterPerf = new Dictionary<string, LetterPerformance>();
                letterPerf.AddRange(letterPerfLowerCase);
                letterPerf.AddRange(letterPerfUpperCase);
            }

            internal LetterPerformance GetPerformance(string letter)
            {
                LetterPerformance result;
                // FeedPerformance must run first; until then letterPerf is null.
                if (letterPerf.TryGetValue(letter, out result))
                {
                    return result;
                }

                // A letter with no gathered data gets a fresh default LetterPerformance instead of
                // null.
                return new LetterPerformance();
            }
        }
    }
}
