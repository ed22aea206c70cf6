/*
 * Picks the next levels for this game variant from the base chooser's next level. A level in an
 * introduction stream is played on its own. Any other level brings the first unpassed levels of
 * its stream. When the base chooser gives nothing, random levels from non-introduction streams are
 * returned. Both the intro check and the random fallback depend on introductionStreams matching
 * stream names exactly.
 */
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.levelchooser
{
    public class GarravoLevelChooser : DefaultLevelChooser
    {
        /// <summary>
        /// These level streams are introduction streams, and only the first level of the stream is shown after the introduction.
        /// </summary>
        private string[] introductionStreams = {
                "Stream 1",
                "Stream 2",
                "Stream 4",
                "Stream 6",
                "Stream 8",
                "Stream 10",
                "Stream 12",
                "Stream 15",
                "Stream 16",
                "Stream 18",
                "Stream 20",
                "Stream 22",
                "Stream 24",
                "Stream 26",
                "Stream 28",
                "Stream 30",
                "Stream 33"
            };

        /// <summary>
        /// Returns at most preferredCount levels, and an intro-stream level always yields a
        /// one-item list whatever preferredCount is. genericModuleChooser and restrictToLevels are
        /// not used here.
        /// </summary>
        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            GameLevel nextPlayLevel = GetNextPlayLevel(GameLevels.Instance);
            var levels = new List<GameLevel>();

            // With no next level from the base chooser, review levels drawn at random take its
            // place.
            if (nextPlayLevel == null)
                return GetRandomNonIntroLevels(preferredCount);

            foreach (var introName in introductionStreams)
            {
                if (nextPlayLevel.StreamName == introName)
                {
                    List<GameLevel> nextLevels = new List<GameLevel>();
                    nextLevels.Add(nextPlayLevel);
                    return nextLevels;
                }
            }
            return GetNextLevelsFromStream(GameLevels.Instance, nextPlayLevel.StreamName, preferredCount);
        }

        /// <summary>
        /// Gathers every level of every stream not on the intro list, then draws without
        /// replacement. Each pick is removed, so no level repeats; with 3 such levels and
        /// preferredCount 5 only 3 come back.
        /// </summary>
        private List<GameLevel> GetRandomNonIntroLevels(int preferredCount)
        {
            var nonIntroLevels = new List<GameLevel>();
            GameLevels gameLevels = GameLevels.Instance;

            foreach (string streamName in gameLevels.GetStreamNamesList())
            {
                var stream = gameLevels.CopyStream(streamName);

                // Check if current stream is on the intro list
                bool isIntroStream = System.Array.Exists(introductionStreams, introStreamName => introStreamName == streamName);

                if (!isIntroStream)
                {
                    foreach(var level in stream.streamLevels)
                    {
                        nonIntroLevels.Add(level);
                    }
                }
            }

            if (nonIntroLevels.Count == 0)
                return nonIntroLevels;

            var randomLevels = new List<GameLevel>();
            for (int i = 0; i < preferredCount && nonIntroLevels.Count > 0; i++)
            {
                int randomI = Random.Range(0, nonIntroLevels.Count);
                var randomLevel = nonIntroLevels[randomI];
                randomLevels.Add(randomLevel);
                nonIntroLevels.RemoveAt(randomI);
            }
            return randomLevels;
        }

        /// <summary>
        /// Scans the stream from its start, not from the next level, and keeps levels the current
        /// player has not passed until preferredCount is reached. With preferredCount 3 and levels
        /// passed, unpassed, passed, unpassed, it returns the second and fourth.
        /// </summary>
        private List<GameLevel> GetNextLevelsFromStream(GameLevels gameLevels, string levelStreamName, int preferredCount)
        {
            GameLevelStream stream = gameLevels.CopyStream(levelStreamName, true);

            List<GameLevel> levels = new List<GameLevel>(preferredCount);

            for (int i = 0; levels.Count < preferredCount && i < stream.streamLevels.Count; i++)
            {
                GameLevel candidate = stream.streamLevels[i];
                var playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;
                if (!playedLevels.IsPassed(candidate))
                {
                    levels.Add(candidate);
                }
            }

            return levels;
        }
    }
}
