/*
 * Builds a short summary for each level: for each trial it keeps the targets, the chosen answer,
 * whether it was right on the first try, and its timings, then saves the summary to the current
 * player's mini logs at level end. StartLog must come first. Each trial then runs StartTrial, the
 * answer selections and TrialFinished, and EndLevel comes last. The stored trials also give the
 * level's median answer time.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.Protobuf.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.game.Logging
{
    public class MiniLog
    {
        private enum MiniLogEventType
        {
            TrialStarted, AnswerSelected, TrialEnded, PauseStarted, PauseEnded
        }
        
        /// <summary>
        /// Timestamped with Time.realtimeSinceStartup, which Time.timeScale does not affect.
        /// </summary>
        private class MiniLogEvent
        {
            public float timeStamp;
            public MiniLogEventType type;

            public MiniLogEvent(MiniLogEventType type)
            {
                this.timeStamp = Time.realtimeSinceStartup;
                this.type = type;
            }
        }

        /// <summary>
        /// Cleared at each trial start and only added to while a trial is open.
        /// </summary>
        private List<MiniLogEvent> trialEvents = new List<MiniLogEvent>();

        private ProtoMiniLog miniLog;
        private ProtoMiniLogTrial currentMiniLogTrial;
        
        public virtual void TrialFinished(TrialResult result, TimeSpan trialTime, TimeSpan trialSelectableTime, TimeSpan pauseTime)
        {
            RecordEvent(MiniLogEventType.TrialEnded);

            // A finish with no open trial adds nothing; in both cases the open trial is closed.
            if(currentMiniLogTrial != null)
            {
                currentMiniLogTrial.trialTime = (float)trialTime.TotalSeconds;
                currentMiniLogTrial.trialSelectableTime = (float)trialSelectableTime.TotalSeconds;
                currentMiniLogTrial.pauseTime = (float)pauseTime.TotalSeconds;

                miniLog.trials.Add(currentMiniLogTrial);
            }

            currentMiniLogTrial = null;
        }

        public virtual void PlayerSelectedAnswer(string item, TrialResult trialResult, TrialResult trialResultBefore)
        {
            // Once the trial was already wrong, later picks are not recorded.
            if (trialResultBefore == TrialResult.Wrong)
            {
                return;
            }

            if (currentMiniLogTrial == null)
            {
                throw new System.Exception("No trial being logged!");
            }

            // Set again on every counted pick, so it keeps the value from the last pick and is
            // true only for CorrectOnFirst.
            currentMiniLogTrial.answerWasCorrect = trialResult == TrialResult.CorrectOnFirst;

            // New picks are compared with the whole stored string: picks "cat","cat" stay "cat",
            // while "cat","dog" give "cat|dog".
            if(currentMiniLogTrial.answer == null)
            {
                currentMiniLogTrial.answer = item;
            }
            else if(currentMiniLogTrial.answer != item)
            {
                currentMiniLogTrial.answer += "|" + item;
            }

            RecordEvent(MiniLogEventType.AnswerSelected);
        }

        public virtual void LogTrialItems(IList<TrialItem> trialItems)
        {
            StringBuilder target = new StringBuilder();

            for(int i = 0; i < trialItems.Count; i++)
            {
                var item = trialItems[i];
                if(item.isTarget)
                {
                    if(target.Length > 0)
                    {
                        target.Append("|");
                    }

                    target.Append(item.loggingName);
                }
            }

            // Needs currentMiniLogTrial, which StartTrial creates just before this call. Targets
            // are joined in list order: targets cat and sun among cat, dog, sun give "cat|sun".
            currentMiniLogTrial.target = target.ToString();
        }

        public virtual void StartLog(GameLevel level, long startTimeStampUnix)
		{
			miniLog = new ProtoMiniLog();

            miniLog.startDate = startTimeStampUnix;
            miniLog.levelName = level.FullName;
        }
        
        public virtual void StartTrial(Trial trial, List<TrialItem> trialItems)
        {
            currentMiniLogTrial = new ProtoMiniLogTrial();
            trialEvents.Clear();
            
            RecordEvent(MiniLogEventType.TrialStarted);
            LogTrialItems(trialItems);
        }

        public virtual void EndLevel()
        {
            // The level time comes from the module clock, not from the sum of trial times.
            miniLog.levelTime = (float)ModuleTime.instance.elapsedModuleTime.TotalSeconds;
            player.PlayerHandler.CurrentPlayer.MiniLogs.SaveMiniLog(miniLog, true);
        }
        
        internal float GetLevelTrialTime()
        {
            return miniLog.GetTotalTrialTime();
        }

        internal float GetMedianAnswerTime()
        {
            List<ProtoMiniLogTrial> trials = miniLog.trials;

            if(trials.Count == 0)
            {
                return 0f;
            }

            // The sort works on a copy, so the saved trial order stays the same. Index Count/2
            // picks the middle value for odd counts and the upper middle for even counts: times
            // 1,2,3,4 give index 2, so 3 s.
            List<ProtoMiniLogTrial> copy = new List<ProtoMiniLogTrial>(trials);
            copy.Sort((a, b) => a.trialSelectableTime < b.trialSelectableTime? -1 : a.trialSelectableTime > b.trialSelectableTime? 1 : 0);

            return copy[copy.Count / 2].trialSelectableTime;
        }

        private void RecordEvent(MiniLogEventType type)
        {
            if(currentMiniLogTrial != null)
            {
                trialEvents.Add(new MiniLogEvent(type));
            }
        }

        public ProtoMiniLog GetMiniLog()
        {
            return miniLog;
        }
    }
}
