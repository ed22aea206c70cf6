/*
 * Adds one rule on top of the inherited chooser. When the last two played units both have a level
 * time above 20 and neither is a writing level, the round is replaced with writing levels. These
 * are tied to the streams the inherited chooser would have scheduled.
 */
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.levelchooser
{

    class SanatreeniLevelChooser : EkapeliAlkuLevelChooser
    {
        public SanatreeniLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationStreamName)
             : base(letterStream, wordStream, fluencyStreamName, auditoryDurationStreamName)
        {
        }

        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            List<ProtoMiniLog> miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            int numberOfConsequitiveSlowUnits = 0;
            // Only the two newest logs are checked, so the counter reaches 2 only when both are
            // slow; with fewer than two logs writing is never forced.
            for (int i = miniLogs.Count - 1; i >= 0 && i >= miniLogs.Count - 2; i--)
            {
                ProtoMiniLog miniLog = miniLogs[i];
                if (miniLog.GetLevelTime() > 20 && !miniLog.levelName.Contains("Writing"))
                {
                    numberOfConsequitiveSlowUnits++;
                    if (numberOfConsequitiveSlowUnits >= 2)
                    {
                        return GiveWritingLevel(preferredCount, genericModuleChooser, restrictToLevels);
                    }
                }
            }
            return base.FindNextPlayLevels(preferredCount, genericModuleChooser, restrictToLevels);          
        }

        /// <summary>
        /// Asks the inherited chooser for its schedule only to learn its stream names. It then
        /// returns every level whose full name contains "Writing" in those streams, or every
        /// writing level in the game when none match. The result is not capped at preferredCount.
        /// </summary>
        private List<GameLevel> GiveWritingLevel(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            Debug.Log("Forcing a writing level");
            List<GameLevel> scheduledLevels = base.FindNextPlayLevels(preferredCount, genericModuleChooser, restrictToLevels);
            HashSet<string> streams = new HashSet<string>();
            foreach (GameLevel scheduledLevel in scheduledLevels)
            {
                streams.Add(scheduledLevel.StreamName);
            }
            IList<GameLevel> allLevels = new List<GameLevel>();
            GameLevels.Instance.GetLevelList(allLevels);
            List<GameLevel> writingLevels = new List<GameLevel>();
            foreach (GameLevel level in allLevels)
            {
                // Only writing levels qualify; when the inherited schedule is empty every writing
                // level in the game qualifies.
                if (level.FullName.Contains("Writing") && (streams.Contains(level.StreamName) || streams.Count == 0))
                {
                    writingLevels.Add(level.DeepCopy());
                }
            }
            if (writingLevels.Count == 0) // i.e. none of potential next stream names contained "Writing"
            {
                foreach (GameLevel level in allLevels)
                {
                    if (level.FullName.Contains("Writing"))
                    {
                        writingLevels.Add(level.DeepCopy());
                    }
                }
            }
            return writingLevels;
        }
    }
}
