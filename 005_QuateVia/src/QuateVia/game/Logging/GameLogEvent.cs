/*
 * Defines the logged event record and its trial form. Every event takes a UTC millisecond
 * timestamp when it is constructed and keeps its parameters in a list created on first use. The
 * trial form starts with an empty parameter list, adds the trial's content settings and items when
 * its values are logged, and collects the nested trial events that GameLog appends to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;

namespace QuateVia.game.Logging {
    public class GameLogEvent {

        public GameLogEventType eventType;
        /// <summary>
        /// Set once when the event is built, so it reflects construction time rather than the time
        /// the event is added to a log.
        /// </summary>
        public long timeStamp;
        /// <summary>
        /// Stays null for events made without parameters; serialization checks for null before
        /// reading it.
        /// </summary>
        public List<LogEventParameter> parameters;

        public GameLogEvent(GameLogEventType eventType, IList<LogEventParameter> logEventParams) {
            this.eventType = eventType;
            this.timeStamp = DateTimeExtensions.UnixTimeStampMilliSeconds(DateTime.UtcNow);
            AddParameters(logEventParams);
        }

        public GameLogEvent(GameLogEventType eventType, LogEventParameter logEventParam) {
            this.eventType = eventType;
            this.timeStamp = DateTimeExtensions.UnixTimeStampMilliSeconds(DateTime.UtcNow);
            AddParameter(logEventParam);
        }

        public GameLogEvent(GameLogEventType eventType) {
            this.eventType = eventType;
            this.timeStamp = DateTimeExtensions.UnixTimeStampMilliSeconds(DateTime.UtcNow);
        }

        public void AddParameter(LogEventParameter logEventParam) {
            if (parameters == null) {
                parameters = new List<LogEventParameter>();
            }
            parameters.Add(logEventParam);
        }

        /// <summary>
        /// Null or empty input leaves parameters untouched, possibly still null.
        /// </summary>
        public void AddParameters(IList<LogEventParameter> logEventParams) {
            // Add params
            if (logEventParams != null && logEventParams.Count > 0) {
                if (parameters == null) {
                    parameters = new List<LogEventParameter>();
                }
                parameters.AddRange(logEventParams);
            }
        }
    }

    public class GameLogTrial : GameLogEvent {
        public List<GameLogEvent> trialEvents;

        public List<TrialLogItem> trialLogItems;

        private GameLevel level;

        /// <summary>
        /// Passing null skips the base parameter list, so the list is created here to let
        /// LogTrialValues add to it directly.
        /// </summary>
        public GameLogTrial(GameLevel level) : base(GameLogEventType.Trial, null) {
            // Create empty list without default trial logging params
            this.parameters = new List<LogEventParameter>();
            this.level = level;
            this.trialEvents = new List<GameLogEvent>();
        }

        /// <summary>
        /// Each call appends the content parameters again and rebuilds trialLogItems from
        /// trialItems.
        /// </summary>
        public void LogTrialValues(Trial trial, List<TrialItem> trialItems) {
            if (trial.contentType != ContentType.UNKNOWN) {
                parameters.Add(new LogEventParameter("contentType", trial.contentType.ToString()));
            }
            if (trial.ItemCase != ItemCase.UNKNOWN) {
                parameters.Add(new LogEventParameter("itemCase", trial.ItemCase.ToString()));
            }
            if (trial.practiceTrial) {
                parameters.Add(new LogEventParameter("practiceTrial", bool.TrueString));
            }

            trialLogItems = new List<TrialLogItem>();
            bool hasTarget = false;
            for (int i = 0; i < trialItems.Count; i++) {
                TrialLogItem item = GetLogItem(trialItems[i]);
                trialLogItems.Add(item);
                if (item.target) {
                    hasTarget = true;
                }
            }
            // A missing target is only reported, never rejected, and levels exempted by
            // LevelNeedsToHaveTarget skip the report.
            if (!hasTarget && LevelNeedsToHaveTarget(level)) {
                UnityEngine.Debug.LogError("No target found when logging trial");
            }
        }

        /// <summary>
        /// Demo levels, the two named adaptation types and memory games are exempt; every other
        /// level needs a target.
        /// </summary>
        private static bool LevelNeedsToHaveTarget(GameLevel level) {
            if (level.analysisSettings.levelIntention == LevelIntention.DEMO) {
                return false;
            }
            if (level.adaptationSettings.adaptation == AdaptationType.SentenceAdaptation) {
                return false;
            }

            if (level.adaptationSettings.adaptation == AdaptationType.EkapeliAlkuSynonymAdaptation) {
                return false;
            }

            if (level.moduleSettings.gameModule == IngameModule.MemoryGame) {
                return false;
            }

            return true;
        }

        public struct TrialLogItem {
            public bool target;
            public string name;
            public string text;
            public string image;
            public string type;
        }

        private TrialLogItem GetLogItem(TrialItem item) {

            TrialLogItem trialLogItem = default(TrialLogItem);
            trialLogItem.name = item.name;
            // Text is kept only when it differs from the name, so plain items serialize without a
            // text field.
            if (item.RichText != item.name) {
                trialLogItem.text = item.RichText;
            }
            trialLogItem.image = item.Image;
            trialLogItem.target = item.isTarget;
            if (item.itemType != QuateVia.adaptation.ItemType.UNKNOWN) {
                trialLogItem.type = item.itemType.ToString();
            }
            return trialLogItem;
        }
    }

}
