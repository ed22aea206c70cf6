/*
 * Groups a named, ordered list of game levels with stream-wide default settings, and makes
 * independent deep copies of the whole group. Renaming the stream pushes the new name into every
 * level already in the list. Lookups match a level either by its full name or by its bare level
 * name. Copies build fresh level and settings objects through each member's own DeepCopy, so
 * editing a copy leaves the source untouched.
 */
using System;
using System.Collections.Generic;

namespace QuateVia.levels
{
    public class GameLevelStream : IDeepCopyable<GameLevelStream>
    {
        private string _streamName;

        //only primitives and strings. no objects because it messes up the
        //deepcopying done to create practice levels and practice sets
        public string streamName
        {
            get
            {
                return _streamName;
            }
            set
            {
                // Equal names return early, so reassigning the same name skips the walk over the
                // levels. Only levels already in the list when the name is assigned receive it.
                if (_streamName == value) return;
                _streamName = value;
                for (int i = 0; i < streamLevels.Count; i++)
                {
                    streamLevels[i].StreamName = _streamName;
                }
            }
        }
        public string description;
        public LevelSettings streamDefaultSettings;
        public List<int> streamRewards;
        public List<GameLevel> streamLevels = new List<GameLevel>();

        public GameLevelStream(string name)
        {
            streamName = name;
        }

        /// <summary>
        /// Copies only the name, description, rewards and default settings. The public DeepCopy then adds
        /// the levels, after the name is set, so the setter does not touch them.
        /// </summary>
        private GameLevelStream(GameLevelStream originalStream)
        {
            streamName = originalStream.streamName;
            description = originalStream.description;
            if (originalStream.streamRewards != null)
            {
                streamRewards = new List<int>(originalStream.streamRewards);
            }

            if (originalStream.streamDefaultSettings != null)
            {
                streamDefaultSettings = originalStream.streamDefaultSettings.DeepCopy();
            }
        }

        public GameLevelStream DeepCopy()
        {
            var newStream = new GameLevelStream(this);
            for (int i = 0; i < streamLevels.Count; i++)
            {
                var newLevel = streamLevels[i].DeepCopy();
                newStream.streamLevels.Add(newLevel);
            }
            return newStream;
        }

        /// <summary>
        /// Fills an existing stream instead of making a new one. Its old levels are cleared first
        /// so the result never mixes old and new entries. When this stream has no default settings
        /// or rewards, the target keeps its own.
        /// </summary>
        public void DeepCopy(GameLevelStream copiedStream)
        {
            copiedStream.description = description;
            if (streamRewards != null)
            {
                copiedStream.streamRewards = new List<int>(streamRewards);
            }
            if (streamDefaultSettings != null)
            {
                copiedStream.streamDefaultSettings = streamDefaultSettings.DeepCopy();
            }

            copiedStream.streamLevels.Clear();
            for (int i = 0; i < streamLevels.Count; i++)
            {
                var newLevel = streamLevels[i].DeepCopy();
                newLevel.StreamName = copiedStream.streamName;
                copiedStream.streamLevels.Add(newLevel);
            }
        }

        public GameLevel FindLevel(string levelName)
        {
            // A colon in the query switches matching to FullName; otherwise LevelName is compared.
            // Both comparisons ignore case, and the first hit in list order wins. levelName must
            // not be null.
            bool hasNameSpace = levelName.Contains(":");
            for (int i = 0; i < streamLevels.Count; i++)
            {
                var lvl = streamLevels[i];
                lvl.FullName.Equals(levelName, System.StringComparison.InvariantCultureIgnoreCase);

                if ((hasNameSpace && lvl.FullName.Equals(levelName, System.StringComparison.InvariantCultureIgnoreCase)) || (!hasNameSpace && lvl.LevelName.Equals(levelName, System.StringComparison.InvariantCultureIgnoreCase)))
                    return lvl;
            }
            return null;
        }

    }
}
