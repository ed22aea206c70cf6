/*
 * Keeps one player's learning analysis in a single protobuf record: item and distractor knowledge,
 * per-module and total play times, and a history of dimension adaptation states. Every mutator
 * edits the record and then calls Changed at the same importance level. Serialize turns the record
 * into bytes, SaveToDisk writes given bytes to the player's encrypted file, and LoadFromFile reads
 * that file back through Deserialize. Deserialize also replaces any missing collections with empty
 * ones. File reads and writes from all instances are serialized through one static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuateVia.files;
using QuateVia.GraphoTools;
using QuateVia.GraphoTools.serialization;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using UnityEngine;

namespace QuateVia.Analysis
{
    public class AnalysisData : ChangeablePlayerData, IGraphoSerializable
    {
        /// <summary>
        /// Backing field for ChangeEvent. Adding goes through DelegateHelper.RegisterEvent, while
        /// removing is a plain delegate removal.
        /// </summary>
        private DefaultDelegate changeEvent;

        public event DefaultDelegate ChangeEvent
        {
            add
            {
                changeEvent = DelegateHelper.RegisterEvent(changeEvent, value);
            }
            remove
            {
                changeEvent -= value;
            }
        }

        /// <summary>
        /// Static, so a save and a load on any instance in this process never touch the files at
        /// the same time.
        /// </summary>
        private static object fileLockObject = new object();

        public const string FILE_NAME = "analysisdata";

        /// <summary>
        /// The whole persisted state. Deserialize replaces it outright, including playerID.
        /// </summary>
        private ProtoAnalysisData protoData;
        

        public override long PlayerID
        {
            get
            {
                return protoData.playerID;
            }
            set
            {
                // Writes, and takes the lock, only when the value differs. It does not call
                // Changed.
                if (value != protoData.playerID)
                {
                    lock (protoData)
                    {
                        protoData.playerID = value;
                    }
                }
            }
        }

        public Dictionary<string, ProtoModuleTime> ModuleTimes
        {
            get
            {
                // Returns the live dictionary. Edits made through it go straight into saved data
                // without calling Changed.
                return protoData.moduleTimes;
            }
        }

        public long TotalGameTimeMS
        {
            get
            {
                // Sum of every amount accepted by IncreaseModuleTime, after clamping.
                return protoData.totalGameTime;
            }
        }

        public float TotalGameTimeSeconds
        {
            get
            {
                return TimeUnits.MSToSec(TotalGameTimeMS);
            }
        }

        public long TotalLevelTimeMS
        {
            get
            {
                return protoData.totalLevelTime;
            }
        }

        public List<ProtoDimensionAdaptationState> DimensionAdaptationStates
        {
            get
            {
                return protoData.dimensionAdaptationStates;
            }
            set
            {
                // Replaces the list reference without calling Changed.
                protoData.dimensionAdaptationStates = value;
            }
        }
        
        /// <summary>
        /// Private constructor to prevent instantiation without id
        /// </summary>
        private AnalysisData()
        {
            // Used only by LoadFromFile(FileInfo), where Deserialize immediately replaces
            // protoData.
            protoData = new ProtoAnalysisData();
            protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
            protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
            protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
        }
        
        /// <summary>
        /// Neither constructor sets dimensionAdaptationStates. AddDimensionAdaptationState and
        /// Deserialize create the list when it is null.
        /// </summary>
        private AnalysisData(long id)
        {
            protoData = new ProtoAnalysisData();
            protoData.playerID = id;
            protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
            protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
            protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
        }
      
        internal void SetItemKnowledge(string content, ProtoItemKnowledge k)
        {
            protoData.itemKnowledge[content] = k;
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        /// <summary>
        /// An unknown item returns a new object that is not stored. The caller must pass it to
        /// SetItemKnowledge for it to persist.
        /// </summary>
        internal ProtoItemKnowledge GetItemKnowledge(string content)
        {
            ProtoItemKnowledge knowledge;
            protoData.itemKnowledge.TryGetValue(content, out knowledge);
            if (knowledge == null)
            {
                knowledge = new ProtoItemKnowledge(content);
            }
            return knowledge;
        }

        internal void IncreaseTrialTime(int trialTimeMS)
        {
            // Negative times are dropped without a log. Zero is accepted and still calls Changed.
            if (trialTimeMS >= 0)
            {
                protoData.totalTrialTime += trialTimeMS;
                Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }

        internal void IncreaseTrialSelectableTime(int trialSelectableTimeMS)
        {
            if (trialSelectableTimeMS >= 0)
            {
                protoData.totalTrialSelectableTime += trialSelectableTimeMS;
                Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }

        public void IncreaseModuleTime(string moduleName, long timeInMS)
        {
            // Zero returns before Changed, unlike IncreaseTrialTime.
            if (timeInMS == 0)
            {
                return;
            }
            if (timeInMS < 0)
            {
                Debug.LogError("Negative module time for module " + moduleName);
                return;
            }
            // Values above 3,600,000 ms, one hour, are clamped. For example, 5,000,000 ms logs a
            // warning and adds 3,600,000 ms to both the module total and the game total.
            if(timeInMS > 3600000)
            {
                Debug.LogWarning(string.Format("Module time for {0} is {1}", moduleName, timeInMS));
                timeInMS = 3600000;
            }
            long moduleTime = 0;
            if (protoData.moduleTimes.ContainsKey(moduleName))
            {
                // A missing module counts as 0. ProtoModuleTime is read and written through
                // explicit casts to and from long.
                moduleTime = (long)protoData.moduleTimes[moduleName];
            }
            moduleTime += timeInMS;
            // The game total grows by the same clamped amount, so it stays equal to the sum of all
            // module additions.
            protoData.totalGameTime += timeInMS;
            protoData.moduleTimes[moduleName] = (ProtoModuleTime)moduleTime;
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        internal void IncreaseLevelTime(int levelTImeMS)
        {
            if (levelTImeMS >= 0)
            {
                protoData.totalLevelTime += levelTImeMS;
                Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }

        /// <summary>
        /// Like GetItemKnowledge, unknown names get a new object that is not stored until
        /// SetItemDistractorKnowledge is called.
        /// </summary>
        internal ProtoItemDistractorKnowledge GetItemDistractorKnowledge(string itemName)
        {
            ProtoItemDistractorKnowledge k;
            protoData.itemDistractorKnowledge.TryGetValue(itemName, out k);
            if (k == null)
            {
                k = new ProtoItemDistractorKnowledge(itemName);
            }
            return k;
        }

        internal void SetItemDistractorKnowledge(ProtoItemDistractorKnowledge itemData)
        {
            // Keyed by the object's own itemName, so a second object with the same name replaces
            // the first.
            protoData.itemDistractorKnowledge[itemData.itemName] = itemData;
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        /// <summary>
        /// Save analysis to disk.
        /// </summary>
        public override void SaveToDisk(byte[] bytes)
        {
            try
            {
                // The path is looked up outside the lock. Only the file operations are serialized.
                FileInfo saveFile = GetFile(protoData.playerID);
                lock (fileLockObject)
                {
                    if (bytes == null || bytes.Length == 0)
                    {
                        //Do not allow save files with 0 bytes, delete if exists
                        if (saveFile.Exists)
                        {
                            saveFile.Delete();
                            // Refresh reloads the cached state of the FileInfo, so Exists reads
                            // false afterwards.
                            saveFile.Refresh();
                        }
                    }
                    else
                    {
                        FileOperations.WriteBinaryFileAuto(bytes, saveFile, FileFlags.Encrypted);
                    }
                }
            }
            catch (DiskFullException e)
            {
                // An exception already marked as handled only logs a warning. Otherwise it is
                // logged and the disk-space warning is shown.
                if (e.handled)
                {
                    Debug.LogWarning("Disk full - failed to save analysis data");
                }
                else
                {
                    Debug.LogException(e);
                    Ekapeli.EkapeliInstance.DiskSpaceWarning();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override byte[] Serialize()
        {
            return ProtoSerializer.SerializeProtoObject<ProtoAnalysisData>(protoData);
        }

        /// <summary>
        /// Load or create saved data
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public static AnalysisData LoadFromFile(long playerID)
        {
            // Returns fresh data without reading the disk.
            if (playerID == 0)
            {
                //0 is reserved to guest playerHandler, do not load.
                return new AnalysisData(playerID);
            }

            AnalysisData data = LoadFromFile(GetFile(playerID), 0);

            // A missing, empty or unreadable file gives fresh data with the requested id, so
            // callers never receive null.
            if (data == null)
            {
                data = new AnalysisData(playerID);
            }

            return data;
        }

        /// <summary>
        /// Load saved save data
        /// </summary>
        /// <param name="file"></param>
        /// <param name="tryCount"></param>
        public static AnalysisData LoadFromFile(FileInfo file, int tryCount = 0)
        {
            try
            {
                // A missing or empty file returns null at once, without retrying.
                if (file.Exists && file.Length > 0)
                {
                    byte[] bytes = null;
                    lock (fileLockObject)
                    {
                        bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                    }
                    AnalysisData data = new AnalysisData();
                    data.Deserialize(bytes);
                    return data;
                }
            }
            catch (Exception e)
            {
                // Retries on any exception, including one thrown from Deserialize. tryCount 0, 1
                // and 2 retry, so there are four attempts in all. Each retry first blocks the
                // calling thread for 100 ms.
                if (tryCount < 3)
                {
                    Debug.Log("Error loading " + file.FullName + ". Retry " + tryCount);
                    Thread.Sleep(100);
                    return LoadFromFile(file, tryCount + 1);
                }
                else
                {
                    Debug.LogException(e);
                }
            }
            return null;
        }

        public void Deserialize(byte[] bytes)
        {
            // Null or empty bytes keep the current record. The checks below still fill in any
            // missing collections.
            if (bytes != null && bytes.Length > 0)
            {
                protoData = ProtoSerializer.DeserializeProtoObject<ProtoAnalysisData>(bytes);
            }
            if (protoData == null)
            {
                protoData = new ProtoAnalysisData();
            }
            // Filling missing collections lets the other members index them without null checks.
            if(protoData.moduleTimes == null)
            {
                protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
            }

            if (protoData.itemKnowledge == null)
            {
                protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
            }

            if (protoData.itemDistractorKnowledge == null)
            {
                protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
            }

            if (protoData.dimensionAdaptationStates == null)
            {
                protoData.dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
            }
        }

        public void AddDimensionAdaptationState(DateTime date, long totalPlayTime, short[] adaptationStages)
        {
            ProtoDimensionAdaptationState state = new ProtoDimensionAdaptationState();
            // The date is stored as DateTime ticks. The array is stored by reference, so later
            // changes the caller makes to it show up in the state.
            state.date = date.Ticks;
            state.dimensions = adaptationStages;
            state.totalPlayTime = totalPlayTime;

            if (protoData.dimensionAdaptationStates == null)
            {
                protoData.dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
            }
            protoData.dimensionAdaptationStates.Add(state);

            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        public GraphoSerializableID GetSerializableID()
        {
            // Fixed identifier that IGraphoSerializable returns for this type.
            return GraphoSerializableID.AnalysisData;
        }

        #region static
        public static FileInfo GetFile(long playerID)
        {
            // Every player's file has the same FILE_NAME. DataStorage resolves the location from
            // the player id.
            return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
        }
        #endregion
    }
}
