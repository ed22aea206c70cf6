/*
 * Drives progress through ordered level streams. Optional pretests set a starting stream, and each
 * call then takes the first unfinished level from that stream onward, requeueing or dropping
 * levels failed too often and opening support levels after them. FindNextPlayLevels refreshes the
 * player's played levels and tries the pretest chain, then the stream scan, then random levels,
 * and may append a story level. startStreamIndex keeps its value between calls once pretests set
 * it. currentStreamIndex is reset on every call and set only by the stream scan.
 */
using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.levelselector;
using UnityEngine;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.Logging;

namespace QuateVia.levelchooser
{
    public class ReadAllLevelChooser : DefaultLevelChooser
    {
        private const string STREAM = "Stream ";
        private const string PRETEST = "Pretest:";
        /// <summary>
        /// Tries before a failed level is set aside. Levels with support levels use half of this,
        /// rounded up: (5 + 1) / 2 = 3.
        /// </summary>
        private const int DEFAULT_SKIP_AFTER_TRIES = 5;

        public string StoryStreamName { get; set; }

        private List<string> streamNames;
        private PlayedLevels playedLevels;
        private GameLevelStream currentStream;
        /// <summary>
        /// Stream where the scan starts. It stays zero until the pretests choose a stream, and then
        /// stays set for the life of this chooser.
        /// </summary>
        private int startStreamIndex = 0;
        /// <summary>
        /// Index of the stream where the last scan found a level. It is reset to zero before each
        /// call, so a pretest level or a random level leaves it at zero.
        /// </summary>
        private int currentStreamIndex = 0;
        public bool UseCustomPretests { get; set; }
        public bool GiveRandomLevelsAtEnd { get; set; }
        public bool RepeatFailedLevelsAtEndOfStream { get; set; }

        public ReadAllLevelChooser()
        {
            RepeatFailedLevelsAtEndOfStream = true;
        }
        /// <summary>
        /// Reports true only when failed levels are not requeued at the end of a stream.
        /// </summary>
        public override bool CanSkipLevelsAfterTries()
        {
            return !RepeatFailedLevelsAtEndOfStream;
        }

        public override bool NeedToAlwaysHaveLevels()
        {
            return GiveRandomLevelsAtEnd;
        }

        /// <summary>
        /// Builds the next round from a pending pretest level, otherwise the stream scan, otherwise
        /// a random level when that is enabled, and returns null when nothing is found. A
        /// FULL_LEVEL level fills every free slot with copies so the module chooser can give each
        /// copy a module, and a story level may be added last.
        /// </summary>
        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            var levelsToPlay = new List<GameLevel>();
            GameLevels gameLevels = GameLevels.Instance;
            currentStreamIndex = 0;
            if (streamNames == null)
            {
                streamNames = (List<string>)gameLevels.GetStreamNamesList();
            }
            // Refreshed on every call because the pretest helpers read this field, not the current
            // player.
            playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;

            GameLevel firstLevel = HandleCustomPretests();

            if (firstLevel == null)
            {
                firstLevel = GetNextPlayLevel(gameLevels);
            }

            // If no stream is named "Stream 5", IndexOf gives -1. That lets stories through, and
            // random levels then start from stream 0 after clamping.
            int a1StreamIndex = streamNames.IndexOf("Stream 5");

            // Stories are given when pretests are off or have moved the start past index 0, and
            // the scan did not stop before the "Stream 5" index. After a pretest level
            // currentStreamIndex is still 0, so no story comes with it when "Stream 5" is at a
            // later index.
            bool shouldGiveStory = (!UseCustomPretests || startStreamIndex > 0) && !(currentStreamIndex < a1StreamIndex);

            if (firstLevel == null && GiveRandomLevelsAtEnd)
            {
                // Give random levels
                firstLevel = GetRandomLevel(gameLevels, a1StreamIndex);
            }

            if (firstLevel == null)
            {
                if(GiveRandomLevelsAtEnd)
                    Debug.LogError("Unable to get level to play!");
                return null;
            }

            GameLevel story = null;
            // The story is added when the tries counted for "demo" are a multiple of 4, zero
            // included: 0, 4 and 8 give a story, 5 does not.
            if (shouldGiveStory && !string.IsNullOrEmpty(StoryStreamName) && playedLevels.GetTimesTriedAllLevels("demo") % 4 == 0)
            {
                story = gameLevels.CopyStream(StoryStreamName).streamLevels[0];
                if (story != null)
                {
                    // With preferredCount 4, the story leaves three slots, so a Generic level
                    // becomes three copies plus the story.
                    preferredCount--; // we just made room for the story
                }
            }

            if (firstLevel.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
            {
                if (preferredCount > 1)
                {
                    for (int i = 0; i < preferredCount; i++)
                    {
                        levelsToPlay.Add(firstLevel.DeepCopy());
                    }
                    genericModuleChooser.ChooseGenericModules(levelsToPlay, null);

                    if (story != null)
                        levelsToPlay.Add(story);
                    return levelsToPlay;
                }

                genericModuleChooser.ChooseGenericModule(firstLevel, null);
            }
            levelsToPlay.Add(firstLevel);
            if (story != null)
                levelsToPlay.Add(story);
            return levelsToPlay;
        }

        /// <summary>
        /// Walks the pretests in a fixed order and returns the first one on the taken path that has
        /// not been tried. It returns null once all of them have been tried, setting
        /// startStreamIndex from the scores along the way.
        /// </summary>
        private GameLevel HandleCustomPretests()
        {
            if (!UseCustomPretests)
            {
                return null;
            }

            GameLevel nextLevel = null;
            bool startFromPreTestWordStream = false;
            ProtoPlayedLevelResult result = null;
            bool passed = false;
            // If LetterSound 1 was never passed or scored under 6 correct, the player goes to the
            // phonology test instead of the remaining tests.
            if (PlayLevelAndGetResult(PRETEST + "LetterSound 1", ref nextLevel, ref result, ref passed))
            {
                if (!passed || result.correct < 6)
                {
                    startFromPreTestWordStream = true;
                }
                else if (PlayLevelAndGetResult(PRETEST + "LetterSound 2", ref nextLevel, ref result, ref passed))
                {
                    // LetterSound 2 only has to be tried; its score is never checked. wordResult and
                    // writingResult keep the word and writing scores apart for the final log line.
                    ProtoPlayedLevelResult wordResult = null;
                    ProtoPlayedLevelResult writingResult = null;
                    if (PlayLevelAndGetResult(PRETEST + "WordRecognition", ref nextLevel, ref wordResult, ref passed))
                    {
                        // Word recognition sends the player to phonology when under 8 correct or
                        // not passed. 8 to 11 correct starts at Stream 1, and 12 or more goes on
                        // to the writing test.
                        if (!passed || wordResult.correct < 8)
                        {
                            startFromPreTestWordStream = true;
                        }
                        else if (passed && wordResult.correct >= 8 && wordResult.correct <= 11)
                        {
                            startStreamIndex = streamNames.IndexOf("Stream 1");
                        }
                        else if (PlayLevelAndGetResult(PRETEST + "WritingTest", ref nextLevel, ref writingResult, ref passed))
                        {
                            // Writing starts at Stream 1 when 8 or fewer are correct or it was not
                            // passed. 9 to 15 correct starts at Stream 5, and 16 or more goes on
                            // to the reading test.
                            if (!passed || writingResult.correct <= 8)
                            {
                                startStreamIndex = streamNames.IndexOf("Stream 1");
                            }
                            else if (passed && writingResult.correct >= 9 && writingResult.correct <= 15)
                            {
                                startStreamIndex = streamNames.IndexOf("Stream 5");
                            }
                            else if (PlayLevelAndGetResult(PRETEST + "ReadingTest", ref nextLevel, ref result, ref passed))
                            {
                                if (result != null)
                                {
                                    UnityEngine.Debug.Log("<color=orange>FINAL SCORES, reading: " + result.correct + ", word tests: " + wordResult.correct
                                    + ", writing: " + writingResult.correct + "</color>");
                                }
                                // A passed reading result with at least 49 correct starts at
                                // Stream 10. Anything else, including an unpassed try, starts at
                                // Stream 5.
                                if (passed && result.correct >= 49)
                                {
                                    startStreamIndex = streamNames.IndexOf("Stream 10");
                                }
                                else
                                {
                                    startStreamIndex = streamNames.IndexOf("Stream 5");
                                }
                            }
                        }
                    }
                }
            }

            // Reached only after a weak letter-sound or word result. Phonology picks Stream 0 when
            // under 8 correct or not passed, and Stream 1 otherwise.
            if (startFromPreTestWordStream && PlayLevelAndGetResult(PRETEST + "PhonologyTest", ref nextLevel, ref result, ref passed))
            {
                if (!passed || result.correct < 8)
                {
                    startStreamIndex = streamNames.IndexOf("Stream 0");
                }
                else
                {
                    startStreamIndex = streamNames.IndexOf("Stream 1");
                }
            }

            if (nextLevel != null)
            {
                UnityEngine.Debug.Log("<color=orange>PLAYING TEST " + nextLevel.FullName + "</color>");
            }
            else
            {
                // A null nextLevel means every pretest on the path has been tried, so
                // startStreamIndex is final here.
                UnityEngine.Debug.Log("<color=lime>TESTS DONE!\n" + "START STREAM IS " + streamNames[startStreamIndex] + "</color>");
            }
            return nextLevel;
        }

        /// <summary>
        /// If the pretest was never tried, sets nextLevel to a copy of it and returns false, which
        /// ends the chain so that pretest plays next. A missing level leaves nextLevel null.
        /// Otherwise it fills result with the best result and sets passed, then returns true so the
        /// caller can read the score.
        /// </summary>
        private bool PlayLevelAndGetResult(string levelName, ref GameLevel nextLevel, ref ProtoPlayedLevelResult result, ref bool passed)
        {
            if (playedLevels.GetTimesTried(levelName) <= 0)
            {
                UnityEngine.Debug.Log(" --> will play " + levelName + " next..");
                GameLevel level = GameLevels.Instance.GetLevel(levelName, true);
                if (level != null)
                {
                    level = level.DeepCopy();
                }
                else
                {
                    Debug.LogError("Did not find pretest level " + levelName);
                }
                nextLevel = level;
                return false;
            }
            result = playedLevels.GetBestResult(levelName, true);

            passed = result != null && playedLevels.GetTimesPassed(levelName) > 0;
            if (passed)
            {
                UnityEngine.Debug.Log("<color=cyan>Pretest " + levelName + " passed: TRUE\nResult: correct: " + result.correct + ", wrong: " + result.wrong
                + ", p: " + result.Percentage + "</color>");
            }
            else
            {
                UnityEngine.Debug.Log("<color=cyan>Pretest " + levelName + " passed: FALSE\nResult: -</color>");
            }
            return true;
        }

        /// <summary>
        /// Scans streams in order from startStreamIndex and returns a copy of the first level the
        /// predicate accepts, recording its stream in currentStreamIndex. If a stream has no
        /// accepted level but did set levels aside as failed, the earliest of those is returned
        /// instead of moving on to the next stream.
        /// </summary>
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            List<GameLevelStream> streams = levels.GetStreamsReference();

            int i = startStreamIndex;

            List<GameLevel> failedLevelsQueue = new List<GameLevel>();
            GameLevel bestLevel = null;
            PlayedLevels playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;
            do
            {
                GameLevelStream stream = streams[i];
                string streamNameInvariant = stream.streamName.ToLowerInvariant();
                bool isPretestOrAssessmentStream = streamNameInvariant.Contains("pretest") || streamNameInvariant.Contains("assessment");
                Debug.Log(" - looking in stream " + stream.streamName + " (is test stream: " + isPretestOrAssessmentStream + "), index: " + i);
                // Shared by all predicate calls for this stream. A main level failed enough times
                // switches it on, so the support levels after it become eligible, and the next
                // passed level switches it off again.
                bool lookingSupportLevels = false;
                bestLevel = levels.GetFirstApplicableLevelFromStream(stream, unit =>
                {

                    if (unit.settings == null || unit.settings.inactive)
                    {
                        return false;
                    }

                    if (!lookingSupportLevels && unit.settings.isSupportLevel)
                    {
                        Debug.Log("<color=grey>  --- skipping over support level " + unit.FullName + "</color>");
                        return false;
                    }

                    if (!IsLevelAllowed(unit.FullName))
                    {
                        return false;
                    }
                    bool isPassed = playedLevels.IsPassed(unit);
                    int timesPlayed = playedLevels.GetTimesTried(unit.FullName);
                    // Pretest and assessment levels count as done after one try, whatever the
                    // score.
                    if (isPretestOrAssessmentStream || unit.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
                    {
                        isPassed = timesPlayed > 0;
                    }

                    if (RepeatFailedLevelsAtEndOfStream)
                    {
                        if (!isPassed)
                        {
                            bool hasSupportLevels = false;
                            if (!unit.IsSupportLevel)
                            {
                                // A main level has support levels when the level right after it in
                                // the stream is a support level.
                                int levelIndex = stream.streamLevels.IndexOf(unit);
                                if (levelIndex + 1 < stream.streamLevels.Count &&
                                    stream.streamLevels[levelIndex + 1].IsSupportLevel)
                                {
                                    hasSupportLevels = true;
                                }
                            }
                            int skipAfterTries;
                            // A main level followed by support levels is set aside after 3 tries
                            // and dropped after 6. Without support levels and with
                            // skipLevelAfterTries 0, the default gives 5 and 10.
                            if (hasSupportLevels || unit.IsSupportLevel)
                            {
                                skipAfterTries = (DEFAULT_SKIP_AFTER_TRIES + 1) / 2;
                            }
                            else
                            {
                                skipAfterTries = unit.settings.passSettings.skipLevelAfterTries;
                                if (skipAfterTries <= 0)
                                {
                                    skipAfterTries = DEFAULT_SKIP_AFTER_TRIES;
                                }
                            }

                            if (timesPlayed >= skipAfterTries)
                            {
                                if(!lookingSupportLevels & hasSupportLevels)
                                {
                                    lookingSupportLevels = true;
                                    Debug.Log("<color=orange>  -- level " + unit.FullName + " not passed after " + timesPlayed + " tries, skipping and looking for support levels.</color>");
                                }

                                if (timesPlayed >= 2 * skipAfterTries)
                                {
                                    Debug.Log("<color=orange> - level " + unit.FullName + " not passed after " + timesPlayed + " tries, skipping fully.</color>");
                                    return false;
                                }

                                // Only main levels go into the queue; a support level past its
                                // limit is simply passed over.
                                if (!unit.IsSupportLevel)
                                {
                                    failedLevelsQueue.Add(unit);
                                    Debug.Log("<color=orange> - level " + unit.FullName + " not passed after " + timesPlayed + " tries, skipping for now..\nQueue is: "
                                              + failedLevelsQueue.ListToString() + "</color>");
                                }
                                else
                                {
                                    Debug.Log("<color=orange> - Support level " + unit.FullName + " not passed after " + timesPlayed + " tries, skipping fully.\nQueue is: "
                                              + failedLevelsQueue.ListToString() + "</color>");
                                }

                                return false;
                            }
                        }
                        else
                        {
                            lookingSupportLevels = false;
                        }
                        return !isPassed;
                    }
                    // With requeueing off, the first active, allowed, unpassed non-support level
                    // is chosen. Support levels are never opened and nothing is set aside.
                    return !isPassed;
                });
                if (bestLevel != null)
                {
                    break;
                }
                if (failedLevelsQueue.Count > 0)
                {
                    // forcibly show first failed level
                    bestLevel = failedLevelsQueue[0];
                    Debug.Log("<color=orange> - forcing to practice failed level <color=white>" + bestLevel.FullName + "</color>, queue is:\n" + failedLevelsQueue.ListToString() + "</color>");
                    break;
                }
                i++;
            } while (i < streams.Count);

            if (bestLevel != null)
            {
                bestLevel = bestLevel.DeepCopy();
                currentStreamIndex = i;
                return bestLevel;
            }
            return null;
        }

        /// <summary>
        /// Makes up to 101 attempts. Each picks a random stream from fromStreamIndex (clamped to
        /// 0), shuffles a copy of it and takes the first active, allowed level. If the game has any
        /// levels with regular intention, only those qualify. Returns null if every attempt fails;
        /// an exception is logged instead of thrown.
        /// </summary>
        private GameLevel GetRandomLevel(GameLevels gameLevels, int fromStreamIndex)
        {
            GameLevel level = null;
            try
            {
                bool hasRegularLevels = gameLevels.HasLevelsWithIntention(LevelIntention.LEVEL);
                var streams = gameLevels.GetStreamsReference();
                int failedAttempts = 0;
                do
                {
                    fromStreamIndex = Mathf.Max(0, fromStreamIndex);
                    // Int Random.Range excludes the upper bound, so starting at index 5 with 12
                    // stream names it picks 5 through 11.
                    int streamIndex = Random.Range(fromStreamIndex, streamNames.Count);
                    GameLevelStream stream = gameLevels.CopyStream(streams[streamIndex]);
                    stream.streamLevels.Shuffle();
                    level = gameLevels.GetFirstApplicableLevelFromStream(stream, unit => {

                        if (unit.settings == null || unit.settings.inactive)
                        {
                            return false;
                        }

                        if (hasRegularLevels && unit.settings.analysisSettings.levelIntention != LevelIntention.LEVEL)
                        {
                            return false;
                        }

                        if (!IsLevelAllowed(unit.FullName))
                        {
                            return false;
                        }

                        return true;
                    });
                } while (failedAttempts++ < 100 && level == null);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Failed to get random level, starting from stream index " + fromStreamIndex);
                Debug.LogException(e);
            }
            return level;
        }
    }

}
