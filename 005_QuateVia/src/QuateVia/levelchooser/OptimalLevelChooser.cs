/*
 * Chooses the next level through the base chooser after measuring recent accuracy from the
 * player's mini logs. Both branches ask the base chooser, and only the fallback branch returns a
 * deep copy.
 */
using System;
using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.levelselector;
using UnityEngine;
using QuateVia.Protobuf.Logging;

namespace QuateVia.levelchooser
{
    public class OptimalLevelChooser : DefaultLevelChooser
    {
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            GameLevel level = null;
            List<ProtoMiniLog> miniLogs = player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

            float performance = CalculatePerformance(miniLogs, 10, 15);
            if (performance >= 80)
            {
                level = base.GetNextPlayLevel(levels);
                if (level != null)
                {
                    return level;
                }

            }
            
            level = base.GetNextPlayLevel(levels);

            if (level != null)
            {
                return level.DeepCopy();
            }
            return null;
        }

        /// <summary>
        /// Averages the percentage of correct trials over at most maxLevels newest logs, walking
        /// backwards and stopping at the first gap longer than maxBreakMinutes. Each gap is
        /// measured from the later log's start, because now moves to each log's startDate. Logs
        /// started 5 and 12 minutes ago give gaps of 5 and 7, and both count; a third started 30
        /// minutes ago (gap 18) stops the walk. With no counted logs the result is 100.
        /// </summary>
        private float CalculatePerformance(List<ProtoMiniLog> miniLogs, int maxLevels, float maxBreakMinutes)
        {
            float totalPerformance = 0;
            int numberOfLogs = 0;
            long now = DateTime.UtcNow.UnixTimeStampMilliSeconds();
            for (int i = miniLogs.Count - 1; i >= miniLogs.Count - maxLevels && i >= 0; i--)
            {
                ProtoMiniLog log = miniLogs[i];
                TimeSpan timeSincePlayed = new TimeSpan((now - log.startDate) * TimeSpan.TicksPerMillisecond);
                if (timeSincePlayed.TotalMinutes > maxBreakMinutes)
                {
                    break;
                }
                now = log.startDate;
                float correctTrial = (100.0f * log.GetCorrectTrialCount()) / log.trials.Count;
                totalPerformance += correctTrial;
                numberOfLogs++;
            }
            if (numberOfLogs > 0)
            {
                totalPerformance /= numberOfLogs;
            } else
            {
                totalPerformance = 100;
            }
            return totalPerformance;
        }
    }
}
