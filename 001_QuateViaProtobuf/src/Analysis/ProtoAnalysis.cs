/*
 * Protobuf-net contracts for a player's learning analysis: one ProtoAnalysisData per player with
 * play-time totals, per-module times, per-item knowledge and distractor counters, a history of
 * dimension adaptation states and the player's mini logs. Field numbers follow SaveDataSerializer,
 * which writes these records; ProtoKnowledgeData, ProtoDimensionAdaptationState and ProtoModuleTime
 * are numbered in the order of the members their callers use.
 */
using System.Collections.Generic;
using ProtoBuf;
using QuateVia.Protobuf.Logging;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public class ProtoAnalysisData
    {
        [ProtoMember(1, IsRequired = true)]
        public long playerID;
        [ProtoMember(2, IsRequired = false)]
        public long totalTrialTime;
        [ProtoMember(3, IsRequired = false)]
        public long totalLevelTime;
        [ProtoMember(4, IsRequired = false)]
        public long totalGameTime;
        [ProtoMember(5, IsRequired = false)]
        public Dictionary<string, ProtoModuleTime> moduleTimes;
        [ProtoMember(6, IsRequired = false)]
        public Dictionary<string, ProtoItemKnowledge> itemKnowledge;
        [ProtoMember(7, IsRequired = false)]
        public Dictionary<string, ProtoItemDistractorKnowledge> itemDistractorKnowledge;
        [ProtoMember(8, IsRequired = false)]
        public List<ProtoDimensionAdaptationState> dimensionAdaptationStates;
        [ProtoMember(9, IsRequired = false)]
        public List<ProtoMiniLog> miniLogs;
        [ProtoMember(10, IsRequired = false)]
        public long totalTrialSelectableTime;
    }

    [ProtoContract]
    public class ProtoItemKnowledge
    {
        [ProtoMember(1, IsRequired = false)]
        public string itemName;
        [ProtoMember(2, IsRequired = false)]
        public float itemKnowledge;
        [ProtoMember(3, IsRequired = false)]
        public int shownCount;
        [ProtoMember(4, IsRequired = false)]
        public int distractorsCount;
        [ProtoMember(5, IsRequired = false)]
        public long learnedTimeStamp;

        public ProtoItemKnowledge()
        {
        }

        public ProtoItemKnowledge(string itemName)
        {
            this.itemName = itemName;
        }
    }

    /// <summary>
    /// How one distractor fared next to one target item.
    /// </summary>
    [ProtoContract]
    public class ProtoDistractorData
    {
        [ProtoMember(1, IsRequired = false)]
        public int timesWronglySelected;
        [ProtoMember(2, IsRequired = false)]
        public int timesAppearedInAllTrials;
        [ProtoMember(3, IsRequired = false)]
        public int timesAppearedInCorrectTrial;
    }

    [ProtoContract]
    public class ProtoItemDistractorKnowledge
    {
        [ProtoMember(1, IsRequired = false)]
        public string itemName;
        [ProtoMember(2, IsRequired = false)]
        public int timesAppearedAsTarget;
        [ProtoMember(3, IsRequired = false)]
        public int timesCorrectAsTarget;
        [ProtoMember(4, IsRequired = false)]
        public int timesAppearedAsDistractorInAllTrials;
        [ProtoMember(5, IsRequired = false)]
        public int timesWronglySelectedAsDistractor;
        [ProtoMember(6, IsRequired = false)]
        public int timesAppearedAsDistractorInCorrectTrial;

        /// <summary>
        /// Keyed by distractor name. Starts empty, and the reader adds to it, so callers never see
        /// null.
        /// </summary>
        [ProtoMember(7, IsRequired = false)]
        public Dictionary<string, ProtoDistractorData> distractorData = new Dictionary<string, ProtoDistractorData>();

        public ProtoItemDistractorKnowledge()
        {
        }

        public ProtoItemDistractorKnowledge(string itemName)
        {
            this.itemName = itemName;
        }

        /// <summary>
        /// True once the item was shown at least once, as target or as distractor.
        /// </summary>
        public bool HasData()
        {
            return timesAppearedAsTarget > 0 || timesAppearedAsDistractorInAllTrials > 0;
        }
    }

    /// <summary>
    /// The adaptation stage of each dimension at a date (DateTime ticks), with the total play time
    /// up to then.
    /// </summary>
    [ProtoContract]
    public class ProtoDimensionAdaptationState
    {
        [ProtoMember(1, IsRequired = true)]
        public long date;
        [ProtoMember(2, IsRequired = true)]
        public long totalPlayTime;
        [ProtoMember(3, IsRequired = false)]
        public short[] dimensions;
    }

    /// <summary>
    /// Milliseconds played in one module. A value type that callers convert to and from long.
    /// </summary>
    [ProtoContract]
    public struct ProtoModuleTime
    {
        [ProtoMember(1, IsRequired = false)]
        public long time;

        public static explicit operator long(ProtoModuleTime moduleTime)
        {
            return moduleTime.time;
        }

        public static explicit operator ProtoModuleTime(long time)
        {
            return new ProtoModuleTime { time = time };
        }
    }

    /// <summary>
    /// An item with its knowledge score from 0 to 1, used to rank items and distractors.
    /// </summary>
    [ProtoContract]
    public class ProtoKnowledgeData
    {
        [ProtoMember(1, IsRequired = false)]
        public string itemName;
        [ProtoMember(2, IsRequired = false)]
        public float knowledgePercent;
    }
}
