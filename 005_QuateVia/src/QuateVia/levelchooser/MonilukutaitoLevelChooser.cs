/*
 * Picks the first level the player has not passed, or has not passed recently. A passed level
 * becomes playable again unless it has a result recorded after the last Reset and within the past
 * six hours; the chosen level is returned as a deep copy.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.levelchooser {
    public class MonilukutaitoLevelChooser : DefaultLevelChooser
    {
        /// <summary>
        /// Unix milliseconds of the last Reset. It stays zero until Reset is called, so until then
        /// every result counts as after it.
        /// </summary>
        private long resetTime;

        public void Reset()
        {
            resetTime = DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            // 6 × 60 × 60 × 1000 = 21,600,000 ms. A passed level with a result from two hours ago,
            // recorded after the reset, is skipped; one last played seven hours ago is chosen
            // again.
            long replayThreshold = 6L * 60 * 60 * 1000;
            GameLevel level = levels.GetFirstApplicableLevel(unit => 
            {
                PlayedLevels playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;
                if (playedLevels.IsPassed(unit))
                {
                    List<ProtoPlayedLevelResult> results = playedLevels.GetLevelResults(unit.FullName);
                    long timestamp = DateTime.UtcNow.UnixTimeStampMilliSeconds();
                    
                    foreach (ProtoPlayedLevelResult result in results)
                    {
                        long timeSincePlayed = timestamp - result.timeStamp;
                        if (resetTime < result.timeStamp && timeSincePlayed < replayThreshold)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                return true;
            });
            if (level != null)
            {
                return level.DeepCopy();
            }
            return null;
        }
    }
}
