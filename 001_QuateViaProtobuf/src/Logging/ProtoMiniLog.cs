/*
 * Protobuf-net contracts for mini logs: one ProtoMiniLog per played level, with its start date in
 * Unix milliseconds, the level's name and time in seconds, and one ProtoMiniLogTrial per trial
 * (targets, the answers picked, whether the first pick was right, and the trial's times in
 * seconds). ProtoMiniLogArchive bundles one player's logs into one file. No file gives the field
 * numbers: they follow the order of the members the game uses.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Logging
{
    [ProtoContract]
    public class ProtoMiniLog
    {
        [ProtoMember(1, IsRequired = true)]
        public long startDate;
        [ProtoMember(2, IsRequired = false)]
        public string levelName;
        [ProtoMember(3, IsRequired = false)]
        public float levelTime;

        /// <summary>
        /// Starts empty so that trials can be added to a new log; the reader adds to it.
        /// </summary>
        [ProtoMember(4, IsRequired = false)]
        public List<ProtoMiniLogTrial> trials = new List<ProtoMiniLogTrial>();

        public int GetCorrectTrialCount()
        {
            int count = 0;
            foreach (ProtoMiniLogTrial trial in trials)
            {
                if (trial.answerWasCorrect)
                    count++;
            }
            return count;
        }

        public float GetTotalTrialTime()
        {
            float time = 0f;
            foreach (ProtoMiniLogTrial trial in trials)
                time += trial.trialTime;
            return time;
        }

        public float GetTotalTrialSelectableTime()
        {
            float time = 0f;
            foreach (ProtoMiniLogTrial trial in trials)
                time += trial.trialSelectableTime;
            return time;
        }

        /// <summary>
        /// The level time in seconds; a log saved without one falls back to the sum of its trial
        /// times.
        /// </summary>
        public float GetLevelTime()
        {
            return levelTime > 0f ? levelTime : GetTotalTrialTime();
        }
    }

    [ProtoContract]
    public class ProtoMiniLogTrial
    {
        /// <summary>
        /// Target names joined with '|'.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public string target;
        /// <summary>
        /// The distinct answers picked, joined with '|'.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        public string answer;
        [ProtoMember(3, IsRequired = false)]
        public bool answerWasCorrect;
        [ProtoMember(4, IsRequired = false)]
        public float trialTime;
        [ProtoMember(5, IsRequired = false)]
        public float trialSelectableTime;
        [ProtoMember(6, IsRequired = false)]
        public float pauseTime;
    }

    [ProtoContract]
    public class ProtoMiniLogArchive
    {
        [ProtoMember(1, IsRequired = true)]
        public long playerID;
        [ProtoMember(2, IsRequired = false)]
        public List<ProtoMiniLog> miniLogs;
    }
}
