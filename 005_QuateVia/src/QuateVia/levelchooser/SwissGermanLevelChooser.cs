/*
 * Chooses the next exercise by searching the level streams in order from startStreamIndex. Within
 * a stream it takes the first active, allowed and unpassed level, and it turns to support levels
 * once a regular level has reached its try limit. FindNextPlayLevels drives that search through
 * GetNextPlayLevel. It falls back to GetRandomLevel when GiveRandomLevelsAtEnd is set, then lets
 * the generic module chooser fill in generic-module levels. streamNames is loaded on the first
 * FindNextPlayLevels call, and GetRandomLevel relies on it already being set.
 */
using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.levelchooser
{
    public class SwissGermanLevelChooser : DefaultLevelChooser
    {
        /// <summary>
        /// Fallback try limit for levels whose skipLevelAfterTries is zero or negative: such a
        /// level counts as stuck after 5 unpassed tries.
        /// </summary>
        private const int DEFAULT_SKIP_AFTER_TRIES = 5;

        /// <summary>
        /// Cached from GameLevels on the first FindNextPlayLevels call; GetRandomLevel uses its
        /// count as the upper bound for random stream indices.
        /// </summary>
        private List<string> streamNames;

        /// <summary>
        /// When true, a random level is picked after the ordered search runs out, and
        /// NeedToAlwaysHaveLevels reports true.
        /// </summary>
        public bool GiveRandomLevelsAtEnd { get; set; }
        /// <summary>
        /// When true, passing a support level keeps the search in support mode instead of returning
        /// to regular levels.
        /// </summary>
        public bool ForceAllSupportLevels { get; set; }

        private GameLevelStream currentStream;
        /** Current stream index to SEARCH FROM. */
        private int startStreamIndex;

        /// <summary>
        /// Try limits are handled inside GetNextPlayLevel by switching to support levels; this
        /// chooser reports false here.
        /// </summary>
        public override bool CanSkipLevelsAfterTries()
        {
            return false;
        }

        public override bool NeedToAlwaysHaveLevels()
        {
            return GiveRandomLevelsAtEnd;
        }

        /// <summary>
        /// Returns null when no level is found. Otherwise it returns one level, or preferredCount
        /// copies when the found level uses the generic module and more than one is wanted.
        /// Example: preferredCount 3 with a generic-module level gives three copies handed together
        /// to ChooseGenericModules; preferredCount 1 gives the single level after
        /// ChooseGenericModule.
        /// </summary>
        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            List<GameLevel> levelsToPlay = new List<GameLevel>();

            GameLevels levels = GameLevels.Instance;

            if (streamNames == null)
            {
                streamNames = new List<string>(levels.GetStreamNamesList());
            }

            GameLevel levelForGenericModule = null;

            if (levelForGenericModule == null)
            {
                levelForGenericModule = GetNextPlayLevel(levels);
            }

            // The random fallback searches from stream 0, so any stream can supply it.
            if (levelForGenericModule == null && GiveRandomLevelsAtEnd)
            {
                // finally use random levels to avoid app from shutting down
                levelForGenericModule = GetRandomLevel(levels, 0);
            }
            
            if (levelForGenericModule == null)
            {
                // The error is logged only when a random fallback was expected; otherwise running
                // out of levels is an ordinary null result.
                if (GiveRandomLevelsAtEnd == true)
                {
                    Debug.LogError("Unable to get level to play!");
                }
                return null;
            }

            if (levelForGenericModule.settings.moduleSettings.gameModule == GameModuleEnum.GENERIC_MODULE)
            {
                if (preferredCount > 1)
                {
                    for (int i = 0; i < preferredCount; ++i)
                    {
                        // Each entry is its own deep copy, so the chooser can give each one its
                        // own module.
                        levelsToPlay.Add(levelForGenericModule.DeepCopy());
                    }
                    genericModuleChooser.ChooseGenericModules(levelsToPlay, null);
                    return levelsToPlay;
                }
                genericModuleChooser.ChooseGenericModule(levelForGenericModule, null);
            }
            
            levelsToPlay.Add(levelForGenericModule);
            return levelsToPlay;
        }

        /// <summary>
        /// Searches streams from startStreamIndex upward, and the predicate below decides level by
        /// level within each stream. The first stream that yields a level ends the search. Returns
        /// a deep copy of that level, or null when every remaining stream yields nothing.
        /// </summary>
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            var gameLevelStreams = levels.GetStreamsReference();
            int currentStreamIndex = startStreamIndex;

            var playedLevelsData = PlayerHandler.CurrentPlayer.playedLevels;

            GameLevel levelToPlay = null;
            
            do // loop until levelToPlay found
            {
                var levelStream = gameLevelStreams[currentStreamIndex];

                string levelStreamName = levelStream.streamName.ToLowerInvariant();

                // The check is case-insensitive because of the lowercasing, e.g. a stream named
                // "PreTest 1" counts as a test stream.
                bool isPretestOrAssessmentStream = levelStreamName.Contains("pretest") || levelStreamName.Contains("assessment");

                Debug.Log(" - looking in stream " + levelStream.streamName + " (is test stream: " + isPretestOrAssessmentStream + "), index: " + currentStreamIndex);

                // Reset for every stream. The predicate below changes it as it goes, so whether
                // support levels are considered depends on which levels the predicate has already
                // seen in this stream.
                bool lookingSupportLevels = false;

                levelToPlay = levels.GetFirstApplicableLevelFromStream(levelStream, unit => // find 1st applicable level from current stream
                {   // predicate to check if level to be returned
                    if (unit.settings == null || unit.settings.inactive)
                    {
                        return false;
                    }

                    // Support levels are passed over until a regular level has hit its try limit.
                    if (!lookingSupportLevels && unit.settings.isSupportLevel)
                    {
                        Debug.Log("<color=grey>  --- skipping over support level " + unit.FullName + "</color>");
                        return false;
                    }
                    
                    if (IsLevelAllowed(unit.FullName) == false)
                    {
                        return false; // skip levels that have been marked explicitly as "skip" using backend.
                    }

                    bool levelIsPassed = playedLevelsData.IsPassed(unit);

                    int timesTried = playedLevelsData.GetTimesTried(unit.FullName);

                    /* Quiz levels from TEST and Assessment streams -> played once, defines passed */
                    if (isPretestOrAssessmentStream || unit.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
                    {
                        // Test items count as passed after one try, whatever the recorded pass
                        // state: timesTried 1 gives passed.
                        levelIsPassed = timesTried > 0; 
                    }

                    if (!levelIsPassed)
                    {
                        /**  skip after x tries rule **/
                        int tryLimit = unit.settings.passSettings.skipLevelAfterTries;
                        if (tryLimit <= 0)
                        {
                            tryLimit = DEFAULT_SKIP_AFTER_TRIES;
                        }

                        // Example with limit 3 and 3 unpassed tries: the first such level turns on
                        // support mode and is skipped. Later support levels stuck at their own
                        // limit are skipped too, so the next support level gets tried.
                        if (timesTried >= tryLimit)
                        {
                            if (lookingSupportLevels == false)
                            {
                                lookingSupportLevels = true;
                                Debug.Log("<color=orange>  -- level " + unit.FullName + " not passed after " + timesTried + " tries, skipping and looking for support levels.</color>");
                            }
                            else if (unit.settings.isSupportLevel == true)
                            {
                                Debug.Log("<color=orange>  -- support level " + unit.FullName + " not passed after " + timesTried + " tries, looking for more support levels..</color>");
                            }
                            return false;
                        }
                    }
                    else
                    {
                        Debug.Log(" <color=lime>  -- level " + unit.FullName + " is passed!</color>");
                        // A passed level ends support mode; with ForceAllSupportLevels the mode
                        // stays on only while the passed level is itself a support level.
                        if (ForceAllSupportLevels == false)
                        {
                            lookingSupportLevels = false;
                        }
                        else
                        {
                            lookingSupportLevels = unit.settings.isSupportLevel;
                        }
                    }
                    // Only unpassed levels are selected; passed levels serve just to update the
                    // support-mode flag.
                    return !levelIsPassed; // select if not (yet) passed
                });

                if (levelToPlay != null)
                {
                    break;
                }

                //  process the remaining streams in order
                ++currentStreamIndex;
                // Streams before startStreamIndex are never revisited; the search ends after the
                // last stream.
                if (currentStreamIndex >= gameLevelStreams.Count)
                {
                    break;
                }
                
            } while (currentStreamIndex < gameLevelStreams.Count); // run while has streams

            if (levelToPlay != null)
            {
                Debug.Log("<color=yellow> -> Selected level " + levelToPlay.FullName + "</color>");
                levelToPlay = levelToPlay.DeepCopy(); // deep copy to "cache" all potentially changing external/file-based values
                return levelToPlay;
            }
            return null;
        }

        /// <summary>
        /// Picks a random stream from fromStreamIndex up to the cached stream name count and takes
        /// the first applicable level in shuffled order. It retries until a level is found or 101
        /// attempts have run. Exceptions are logged and leave the result null.
        /// </summary>
        private GameLevel GetRandomLevel(GameLevels gameLevels, int fromStreamIndex)
        {
            GameLevel randomLevel = null;
            try {
                // Computed once before the loop: if any regular levels exist, test and other
                // non-regular levels are excluded from random picks.
                bool hasRegularLevels = gameLevels.HasLevelsWithIntention(LevelIntention.LEVEL);

                var gameLevelStreams = gameLevels.GetStreamsReference();
                int failSafe = 0;
                do
                {
                    // Negative start indices are clamped to 0.
                    fromStreamIndex = Mathf.Max(0, fromStreamIndex);
                    int randIndex = Random.Range(fromStreamIndex, streamNames.Count);
                    var stream = gameLevels.CopyStream(gameLevelStreams[randIndex], false);
                    // The shuffle is applied to the copy from CopyStream, so the first applicable
                    // level found is a random one.
                    stream.streamLevels.Shuffle();

                    randomLevel = gameLevels.GetFirstApplicableLevelFromStream(stream, unit => // find 1st applicable level from current stream
                     { // predicate to check if level to be returned
                         if (unit.settings == null || unit.settings.inactive)
                         {
                             return false;
                         }

                         if (hasRegularLevels == true && unit.settings.analysisSettings.levelIntention != LevelIntention.LEVEL)
                         {
                             // if regular levels (non-test levels) exist in this database, do not include other levels in random levels below, i.e. use regular levels
                             return false;
                         }

                         if (IsLevelAllowed(unit.FullName) == false)
                         {
                             return false; // skip levels that have been marked explicitly as "skip" using backend.
                         }

                         return true;
                     });
                    ++failSafe;
                } while (failSafe <= 100 && randomLevel == null);
            } catch (Exception e) {
                Debug.LogWarning("Failed to get random level, starting from stream index " + fromStreamIndex);
                Debug.LogException(e);
            }
            return randomLevel;
        }
    }
}
