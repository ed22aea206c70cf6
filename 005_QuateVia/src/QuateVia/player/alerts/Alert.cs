/*
 * Base alert carrying a level and a creation time. Subclasses override its virtual hooks to report
 * their type for serialization, a tie-breaking detail level and the displayed text. Serialize and
 * Deserialize write and read the fields shared by every alert, and subclasses call them before
 * handling their own data.
 */
using System;
using System.IO;
using UnityEngine;

namespace QuateVia.player.alerts
{
    /// <summary>
    /// Contains info about a player alert
    /// </summary>
    public class Alert
    {
        public PlayerAlertLevel AlertLevel { get; set; }

        public DateTime Timestamp { get; set; }

        public virtual bool IsCustomAlert { get { return false; } }

        public Alert()
        {
            AlertLevel = PlayerAlertLevel.MediumAlert;
            // Taken as local time. ToBinary keeps the DateTime kind, so reading restores it as
            // local.
            Timestamp = DateTime.Now;
        }

        public virtual PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.SimpleAlert;
        }

        public virtual int GetDetailedAlertLevel()
        {
            return 0;
        }

        /// <summary>
        /// Returns the localized text unchanged; subclasses may insert their details.
        /// </summary>
        public virtual string GetAlertText(string localizedAlert)
        {
            return localizedAlert;
        }

        #region GraphoSerializable
        internal virtual void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)AlertLevel);
            writer.Write(Timestamp.ToBinary());
        }

        internal virtual void Deserialize(BinaryReader reader, int version)
        {
            // Blobs before version 2 used a different level numbering. Values 1 and 2 are
            // translated, and anything else becomes NoAlert.
            if (version < 2)
            {
                byte alertLevel = reader.ReadByte();
                switch (alertLevel)
                {
                    case 1:
                        AlertLevel = PlayerAlertLevel.MediumAlert;
                        break;
                    case 2:
                        AlertLevel = PlayerAlertLevel.HighAlert;
                        break;
                    case 0:
                    default:
                        AlertLevel = PlayerAlertLevel.NoAlert;
                        break;
                }
                Debug.Log(" - Alert level migrated from " + alertLevel + " to " + AlertLevel);
            }
            else
            {
                AlertLevel = (PlayerAlertLevel)reader.ReadByte();
            }

            Timestamp = DateTime.FromBinary(reader.ReadInt64());
        }
        #endregion
    }


}
