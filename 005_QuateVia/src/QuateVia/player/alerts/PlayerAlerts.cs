/*
 * Keeps a player's active alerts by name and stores them as a versioned binary blob inside the
 * progress overview. Processors replace or remove entries through SetAlert and RemoveAlert, and
 * display code reads them through the query methods and GetAlertTooltip. SerializeTo hands the
 * object to ZalnenorSerializer and saves the bytes under one key. DeserializeFrom reverses that and
 * falls back to an empty set when data is missing or unreadable. Serialize and Deserialize define
 * the byte layout, with each alert writing its own body after a type byte.
 */
using System.Collections.Generic;
using QuateVia.GraphoTools.serialization;
using QuateVia.ZalnenorTools.serialization;
using UnityEngine;

namespace QuateVia.player.alerts
{
    public class PlayerAlerts : IGraphoSerializable
    {
        /// <summary>
        /// Written as the first byte of every blob. Deserialize passes the stored value on to each
        /// alert so that older layouts can still be read.
        /// </summary>
        private const int ALERTS_BINARY_VERSION = 2;

        private const string KEY_ALERTS = "alerts";

        public const string ALERT_LOCALIZATION_PREFIX = "playerManager_alert_";

        private Dictionary<string, Alert> alerts;

        public bool HasAlerts { get { return alerts.Count > 0; } }

        public int AlertCount { get { return alerts.Count; } }

        public PlayerAlerts()
        {
            alerts = new Dictionary<string, Alert>();
        }

        /// <summary>
        /// Looks up localized tooltip text through Language. HighAlert and above first try the key
        /// ending in _tip_severe; every level then falls back to the key ending in _tip. Returns
        /// null when neither key exists. Example: key lastPlayed at HighAlert first tries
        /// playerManager_alert_lastPlayed_tip_severe.
        /// </summary>
        public static string GetAlertTooltip(string alertKey, Alert alert)
        {
            string tooltipKey = ALERT_LOCALIZATION_PREFIX + alertKey + "_tip_severe";
            if (alert.AlertLevel >= PlayerAlertLevel.HighAlert && Language.Has(tooltipKey))
            {
                return Language.Get(tooltipKey);
            }

            tooltipKey = ALERT_LOCALIZATION_PREFIX + alertKey + "_tip";
            if (Language.Has(tooltipKey))
            {
                return Language.Get(tooltipKey);
            }

            return null;
        }

        /// <summary>
        /// Picks the alert with the highest level and breaks ties with GetDetailedAlertLevel, which
        /// for letter mistakes is the number of pairs. Among full ties, the first one enumerated
        /// wins, and the dictionary gives no fixed order. Any detailed level beats int.MinValue, so
        /// a NoAlert-level entry is still returned when it is the only one. key and the result stay
        /// null only when the map holds no non-null alert.
        /// </summary>
        public Alert GetHighestLevelAlert(out string key)
        {
            key = null;
            Alert result = null;
            PlayerAlertLevel highestLevel = PlayerAlertLevel.NoAlert;
            int highestDetailedAlertLevel = int.MinValue;
            foreach (var pair in alerts)
            {
                if (pair.Value != null)
                {
                    if (pair.Value.AlertLevel > highestLevel || (pair.Value.AlertLevel == highestLevel && pair.Value.GetDetailedAlertLevel() > highestDetailedAlertLevel))
                    {
                        highestLevel = pair.Value.AlertLevel;
                        highestDetailedAlertLevel = pair.Value.GetDetailedAlertLevel();
                        result = pair.Value;
                        key = pair.Key;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a new list of the entries, so the caller can set or remove alerts while walking
        /// it.
        /// </summary>
        public List<KeyValuePair<string, Alert>> GetAlertsAsList()
        {
            List<KeyValuePair<string, Alert>> pairs = new List<KeyValuePair<string, Alert>>(alerts.Count);
            foreach (var pair in alerts)
            {
                pairs.Add(pair);
            }

            return pairs;
        }

        public Alert GetAlert(string name)
        {
            Alert alert = null;
            if (alerts.TryGetValue(name, out alert))
            {
                return alert;
            }

            return null;
        }

        public bool HasAlert(string name)
        {
            return alerts.ContainsKey(name);
        }

        /// <summary>
        /// Passing null removes the entry instead of storing null; an existing name is overwritten.
        /// </summary>
        public void SetAlert(string name, Alert alert)
        {
            if (alert == null)
            {
                alerts.Remove(name);
            }
            else
            {
                alerts[name] = alert;
            }
        }

        public void RemoveAlert(string name)
        {
            alerts.Remove(name);
        }

        public void SerializeTo(ProgressOverview progress)
        {
            byte[] data = ZalnenorSerializer.Serialize(this);
            progress.SetVaryingData(KEY_ALERTS, data);
        }

        /// <summary>
        /// Returns a new empty set when progress is null, when no data is stored under the key, or
        /// when reading throws. An exception is only logged as a warning.
        /// </summary>
        public static PlayerAlerts DeserializeFrom(ProgressOverview progress)
        {
            try
            {
                if (progress != null)
                {
                    byte[] data = progress.GetVaryingData(KEY_ALERTS);
                    if (data != null)
                    {
                        return ZalnenorSerializer.Deserialize<PlayerAlerts>(data);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning(ex);
            }

            return new PlayerAlerts();
        }

        #region IGraphSerializable

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerAlerts;
        }

        /// <summary>
        /// Layout: a version byte, then the entry count as a ushort, then for each alert its key as
        /// a length-prefixed UTF-8 string, its type byte and its own body.
        /// </summary>
        public byte[] Serialize()
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream, System.Text.Encoding.UTF8))
            {
                writer.Write((byte)ALERTS_BINARY_VERSION);

                // Null values are counted out first so that the count written matches the entries
                // that follow. The ushort count limits a blob to 65535 alerts.
                int savedCount = 0;
                foreach (var pair in alerts)
                {
                    if (pair.Value != null)
                    {
                        savedCount++;
                    }
                }

                writer.Write((ushort)savedCount);
                foreach (var pair in alerts)
                {
                    if (pair.Value != null)
                    {
                        writer.Write(pair.Key);
                        writer.Write((byte)pair.Value.GetAlertType());
                        pair.Value.Serialize(writer);
                    }
                }

                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Discards existing entries, so the map reflects only the blob.
            alerts.Clear();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream, System.Text.Encoding.UTF8))
            {
                int version = reader.ReadByte();
                // A newer version only produces a warning, and reading continues with the current
                // layout.
                if (ALERTS_BINARY_VERSION < version)
                {
                    Debug.LogWarning("PlayerAlert data version " + version + " is newer than code version " + ALERTS_BINARY_VERSION);
                }
                int count = reader.ReadUInt16();
                for (int i = 0; i < count; ++i)
                {
                    string key = reader.ReadString();
                    PlayerAlertType type = (PlayerAlertType)reader.ReadByte();

                    // An unknown type byte gives null here, so the next call throws and the read
                    // stops.
                    Alert newAlert = ConstructAlertForType(type);
                    newAlert.Deserialize(reader, version);

                    // If the data holds duplicate keys, the last one read is kept.
                    alerts[key] = newAlert;
                }
            }
        }

        /// <summary>
        /// Maps the stored type byte back to the matching alert class; the byte values come from
        /// each class's GetAlertType.
        /// </summary>
        private Alert ConstructAlertForType(PlayerAlertType type)
        {
            switch (type)
            {
                case PlayerAlertType.SimpleAlert:
                    return new Alert();
                case PlayerAlertType.DetailedAlert:
                    return new DetailedAlert();
                case PlayerAlertType.CustomAlert_LetterMistakes:
                    return new LetterMistakesAlert();
                default:
                    Debug.LogError("Unsupported player alert type: " + type);
                    return null;
            }
        }
        #endregion

        public void Clear()
        {
            if (alerts != null)
            {
                alerts.Clear();
            }
        }
    }


}
