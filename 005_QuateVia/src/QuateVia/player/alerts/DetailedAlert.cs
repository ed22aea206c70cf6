/*
 * Alert with one extra string, AdditionalInfo, which is stored after the base fields and
 * substituted into the localized text.
 */
using System.IO;

namespace QuateVia.player.alerts
{
    public class DetailedAlert : Alert
    {
        /// <summary>
        /// Starts empty so a new alert always has a string to write, because BinaryWriter.Write
        /// rejects a null string.
        /// </summary>
        private string additionalInfo = string.Empty;
        public string AdditionalInfo { get { return additionalInfo; } set { additionalInfo = value; } }

        public override PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.DetailedAlert;
        }

        public override string GetAlertText(string localizedAlert)
        {
            // The localized text uses {0} for the detail, so "{0} days" with "11" gives "11 days".
            return string.Format(localizedAlert, AdditionalInfo);
        }

        #region GraphoSerializable
        internal override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(AdditionalInfo);
        }

        internal override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            AdditionalInfo = reader.ReadString();
        }
        #endregion
    }
}
