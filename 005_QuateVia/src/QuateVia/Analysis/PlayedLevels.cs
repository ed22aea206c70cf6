/*
 * Keeps a player's per-level play record: how often each level was tried, how often it was passed
 * or skipped, and the correct and wrong counts of each play. PlayedLevel wraps one
 * ProtoPlayedLevel and reads and writes straight through to it. PlayedLevels holds these wrappers
 * in a dictionary keyed by level name and creates entries on first use. Pass checks combine the
 * counts with each GameLevel's pass type, and star ratings come from the best stored result.
 * Serialize and Deserialize move the whole set to and from ProtoPlayedLevels, and changedListener
 * fires only from AddTimes.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using QuateVia.levels;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using QuateVia.adaptation;
using QuateVia.player;
using UnityEngine;
using QuateVia.game;

namespace QuateVia.Analysis
{
    public class PlayedLevel
    {
        private ProtoPlayedLevel protoData;
        public ProtoPlayedLevel ProtoData
        {
            get
            {
                return protoData;
            }
        }

        public string levelName
        {
            get { return protoData.levelName; }
        }

        /// <summary>
        /// A short counter; PlayedLevels.AddTimes casts its int arguments to short before adding.
        /// </summary>
        public short timesTried
        {
            get { return protoData.timesTried; }
            set { protoData.timesTried = value; }
        }

        public short timesPassedOrSkipped
        {
            get { return protoData.timesPassedOrSkipped; }
            set { protoData.timesPassedOrSkipped = value; }
        }

        public List<ProtoPlayedLevelResult> LevelResults
        {
            get { return protoData.levelResults; }
        }

        public PlayedLevel(string name)
        {
            protoData = new ProtoPlayedLevel();
            protoData.levelName = name;
        }

        public PlayedLevel(ProtoPlayedLevel level)
        {
            protoData = level;
        }

        public void LevelPlayed(short correct, short wrong, long levelTimeStamp)
        {
            // A level made by the name constructor, or loaded without results, may lack a results
            // list, so the list is created on the first recorded play.
            if (protoData.levelResults == null)
            {
                protoData.levelResults = new List<ProtoPlayedLevelResult>();
            }

            protoData.levelResults.Add(new ProtoPlayedLevelResult(correct, wrong, levelTimeStamp));
        }

        public ProtoPlayedLevelResult GetBestResult(bool includeZeroPercentage = false)
        {
            ProtoPlayedLevelResult bestEntry = null;
            // With the default start of 0 and a strict greater-than test, a 0 result is never
            // picked, and null comes back if every result is 0. A start of -1 lets even a 0 result
            // win. On ties the earliest stored result is kept.
            float bestPercentage = includeZeroPercentage ? -1 : 0;

            if (protoData.levelResults != null && protoData.levelResults.Count > 0)
            {
                for (int i = 0; i < protoData.levelResults.Count; i++)
                {
                    ProtoPlayedLevelResult entry = protoData.levelResults[i];
                    float percentage = entry.Percentage;
                    if (percentage > bestPercentage)
                    {
                        bestPercentage = percentage;
                        bestEntry = entry;
                    }
                }
            }

            return bestEntry;
        }
    }

    public struct LevelStars
    {
        public int stars;
        public int maxStars;

        public bool HasAllStars
        {
            get
            {
                // A maxStars of 0 never counts as all stars, even when stars is also 0.
                return maxStars > 0 && stars >= maxStars;
            }
        }
    }

    public class PlayedLevels
    {
        public event DefaultDelegate changedListener;
        /// <summary>
        /// Keyed by full level name. GetPlayedLevel adds a blank entry for an unknown name, so
        /// recording a play or adding counts creates the entry.
        /// </summary>
        Dictionary<string, PlayedLevel> levels = new Dictionary<string, PlayedLevel>();
        long playerID;

        public long PlayerID
        {
            get { return playerID; }
            set { playerID = value; }
        }

        public PlayedLevels()
        {
        }

        public PlayedLevels(long id)
        {
            playerID = id;
        }

        private PlayedLevel GetPlayedLevel(string name)
        {
            if (!levels.ContainsKey(name))
            {
                levels[name] = new PlayedLevel(name);
            }

            return levels[name];
        }

        public void AddTimes(string name, int timesfinished, int timespassed)
        {
            // The listener fires after every call, even when AddTimesInternal rejected the input
            // and changed nothing.
            AddTimesInternal(name, timesfinished, timespassed);

            if (changedListener != null)
            {
                changedListener();
            }
        }

        private void AddTimesInternal(string name, int timesfinished, int timespassed)
        {
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogWarning("Empty name");
                return;
            }

            // Input is rejected only when both counts are zero or less; if one is positive, the
            // other is added too, even when it is negative.
            if (timesfinished <= 0 && timespassed <= 0)
            {
                Debug.LogWarning("Nothing to add");
                return;
            }

            PlayedLevel entry = GetPlayedLevel(name);

            // Casts to short, so in the default unchecked context a total past 32767 wraps to a
            // negative number.
            entry.timesTried += (short)timesfinished;
            entry.timesPassedOrSkipped += (short)timespassed;
            Debug.Log("Level " + name + " finished, passed " + entry.timesPassedOrSkipped + " / " + entry.timesTried + " times");
        }

        public virtual int GetTimesTriedAllLevels(string nameFilter = null)
        {
            int count = 0;

            if (nameFilter != null)
            {
                nameFilter = nameFilter.ToLowerInvariant();
            }

            foreach (PlayedLevel pl in levels.Values)
            {
                // The filter excludes levels. A level counts when there is no filter, its name is
                // empty, or its name does not contain the filter ignoring case. With filter
                // "Test", "test_intro" is skipped and "main_1" is counted.
                if (nameFilter == null || string.IsNullOrEmpty(pl.levelName) || !pl.levelName.ToLowerInvariant().Contains(nameFilter))
                {
                    count += pl.timesTried;
                }
            }

            return count;
        }

        public virtual int GetTimesTried(string name)
        {
            if (levels.ContainsKey(name))
            {
                return levels[name].timesTried;
            }
            else
            {
                return 0;
            }
        }

        public virtual int GetTimesPassed()
        {
            int count = 0;

            foreach (PlayedLevel pl in levels.Values)
            {
                count += pl.timesPassedOrSkipped;
            }

            return count;
        }

        public virtual int GetTimesPassed(string name)
        {
            if (levels.ContainsKey(name))
            {
                return levels[name].timesPassedOrSkipped;
            }
            else
            {
                return 0;
            }
        }

        public int GetTimesPassed(GameLevel level)
        {
            if (level == null || string.IsNullOrEmpty(level.FullName))
            {
                return 0;
            }

            // NeverPass levels report 0 passes whatever the stored counter says.
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
            {
                return 0;
            }

            return GetTimesPassed(level.FullName);
        }

        public void LevelPlayed(string levelName, short correctAnswersInLevel, short wrongAnswersInLevel, long levelTimeStamp)
        {
            // Logs the play to the error log without console output, then appends a result.
            // timesTried is not changed here and changedListener is not raised; counting the try
            // is left to AddTimes.
            ErrorLog.LogWithoutConsole(string.Format("Level {0}, result {1} / {2}, timestamp {3}", levelName, correctAnswersInLevel, correctAnswersInLevel + wrongAnswersInLevel, levelTimeStamp));
            PlayedLevel entry = GetPlayedLevel(levelName);
            entry.LevelPlayed(correctAnswersInLevel, wrongAnswersInLevel, levelTimeStamp);
        }

        public bool IsEmpty()
        {
            return levels == null || levels.Count <= 0;
        }

        public bool IsPassed(string levelName)
        {
            if (string.IsNullOrEmpty(levelName))
            {
                return false;
            }
            else
            {
                // Looks only at the pass counter for that name; unlike the GameLevel overload, it
                // ignores the level's pass type.
                return GetTimesPassed(levelName) > 0;
            }
        }

        public bool IsStreamPassed(GameLevelStream stream)
        {
            // An empty stream has no unpassed level, so it counts as passed.
            for (int i = 0; i < stream.streamLevels.Count; i++)
            {
                GameLevel level = stream.streamLevels[i];
                if (!IsPassed(level))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsPassed(GameLevel level)
        {
            if (level == null || level.settings == null || string.IsNullOrEmpty(level.FullName))
            {
                return false;
            }

            // NeverPass always fails, Always passes once the level was tried at all, and every
            // other type needs a recorded pass or skip.
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
            {
                return false;
            }

            if (level.settings.passSettings.levelPassType == LevelPassType.Always
                && GetTimesTried(level.FullName) > 0)
            {
                return true;
            }

            return GetTimesPassed(level.FullName) > 0;
        }

        public Player GetPlayer()
        {
            // Resolves the owning player through the current user on each call, so playerID must
            // belong to that user.
            return UserHandler.Instance.CurrentUser.GetPlayer(playerID);
        }

        public List<ProtoPlayedLevelResult> GetLevelResults(string levelName)
        {
            if (levels.ContainsKey(levelName))
            {
                return levels[levelName].LevelResults;
            }

            return null;
        }

        public ProtoPlayedLevelResult GetBestResult(string levelName, bool includeZeroPercentage = false)
        {
            if (levels.ContainsKey(levelName))
            {
                return levels[levelName].GetBestResult(includeZeroPercentage);
            }

            return null;
        }

        public ProtoPlayedLevels Serialize()
        {
            ProtoPlayedLevels levels = new ProtoPlayedLevels();
            levels.levels = new Dictionary<string, ProtoPlayedLevel>();
                
            foreach (PlayedLevel level in this.levels.Values)
            {
                // Each entry is keyed by the level's own name.
                levels.levels[level.levelName] = level.ProtoData;
            }

            return levels;
        }

        public void Deserialize(ProtoPlayedLevels protoData)
        {
            // Merges into the current entries: levels in protoData replace same-named ones and
            // others are kept. Keys come from each level's levelName field, not from the
            // dictionary keys in protoData.
            if (this.levels == null)
            {
                this.levels = new Dictionary<string, PlayedLevel>();
            }

            if (protoData != null && protoData.levels != null)
            {
                foreach (ProtoPlayedLevel level in protoData.levels.Values)
                {
                    this.levels[level.levelName] = new PlayedLevel(level);
                }
            }
        }

        public int NextLevelIndex(GameLevelStream stream)
        {
            // Returns the index of the first unpassed level, or streamLevels.Count when all are
            // passed, so a result equal to Count means the stream is finished. Levels after the
            // first gap are not checked.
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                GameLevel level = stream.streamLevels[i];
                if (!IsPassed(level))
                {
                    //Not passed level
                    return i;
                }
            }

            return stream.streamLevels.Count;
        }

        public LevelStars GetLevelStars(GameLevel level, ProtoPlayedLevelResult bestResult = null)
        {
            return GetLevelStars(level, IsPassed(level), bestResult);
        }

        public LevelStars GetLevelStars(GameLevel level, bool passed, ProtoPlayedLevelResult bestResult = null)
        {
            LevelStars stars = new LevelStars();
            stars.maxStars = GameSettings.rewardSettings.maxStarsForLevel;

            // One star is given when the level is passed, and always for AfterTries and NeverPass
            // levels even without a pass. Only a three-star setting refines this; any other
            // maxStars keeps 1 or 0.
            if (passed || (level.settings != null && (level.settings.passSettings.levelPassType == LevelPassType.AfterTries || level.settings.passSettings.levelPassType == LevelPassType.NeverPass)))
            {
                stars.stars = 1;

                if (stars.maxStars == 3)
                {
                    //3 star system
                    if (bestResult == null)
                    {
                        // Without a given result, the best one is looked up with 0 results
                        // excluded, so a level whose results all score 0 stays at one star.
                        bestResult = GetBestResult(level.FullName);
                    }

                    if (bestResult != null)
                    {
                        if (bestResult.correct > 0)
                        {
                            // Any correct answer with no wrong ones gives three stars.
                            if (bestResult.wrong <= 0)
                            {
                                stars.stars = 3;
                            }
                            else
                            {
                                int total = bestResult.correct + bestResult.wrong;
                                // RoundToInt of 85 percent of all answers is the bar for two
                                // stars. For example, 17 correct and 3 wrong gives total 20 and
                                // threshold 17, so two stars; 16 correct and 4 wrong stays at one.
                                int threshold3Stars = Mathf.RoundToInt(total * 0.85f);
                                // For small totals the rounded threshold reaches the total itself.
                                // For 2 correct and 1 wrong, 3 * 0.85 = 2.55 rounds to 3, so
                                // instead exactly one wrong answer still gives two stars.
                                if (threshold3Stars >= total)
                                {
                                    if (bestResult.wrong <= 1)
                                    {
                                        stars.stars = 2;
                                    }
                                }
                                else if (bestResult.correct >= threshold3Stars)
                                {
                                    stars.stars = 2;
                                }

                            }
                        }
                    }
                }
            }

            return stars;
        }

        public float GetPassedPercentage(GameLevels levels)
        {
            List<GameLevel> levelList = new List<GameLevel>();

            levels.GetLevelList(levelList);

            int totalInList = 0;
            int passedInList = 0;

            for(int i = 0; i < levelList.Count; i++)
            {
                GameLevel level = levelList[i];
                // Only levels that have settings and are not marked inactive count toward the
                // total.
                if (level.settings != null && !level.settings.inactive) { 
                    totalInList++;
                    if(IsPassed(level))
                {
                    passedInList++;
                }
            }
            }

            if (totalInList == 0)
            {
                return 0;
            }

            // The share of active levels passed, from 0 to 1: 8 passed of 10 active gives 0.8.
            // With no active levels the result is 0.
            return passedInList / (float)totalInList;
        }
    }
}
