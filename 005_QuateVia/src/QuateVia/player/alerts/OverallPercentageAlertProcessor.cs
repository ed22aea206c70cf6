/*
 * At the end of processing, turns the player's overall correct share into an accuracy alert when
 * it is above zero and below 75%. The alert's detail is the percentage with one decimal. The trial
 * and log callbacks read nothing and return false.
 */
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts
{
    public class OverallPercentageAlertProcessor : IProcessPlayerData
    {
        public const string correctPercentageAlert = "correctPercentage";

        public void OnPlayerDataProcessBegin(Player player)
        {
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            float totalPercentage = player.progressOverview.totalCorrectPercentage;
            // A share of exactly zero raises no alert.
            if (totalPercentage > 0f && totalPercentage < 0.75f)
            {
                DetailedAlert alert = new DetailedAlert();
                // string.Format uses the current culture's decimal separator here.
                alert.AdditionalInfo = string.Format("{0:0.0}", totalPercentage * 100.0f);

                // Bands: under 0.5 is high, 0.5 up to 0.66 is medium, and 0.66 up to 0.75 is low.
                // So 0.62 is stored as "62.0" at medium.
                if (totalPercentage < 0.5f)
                {
                    alert.AlertLevel = PlayerAlertLevel.HighAlert;
                }
                else if (totalPercentage < 0.66f)
                {
                    alert.AlertLevel = PlayerAlertLevel.MediumAlert;
                }
                else
                {
                    alert.AlertLevel = PlayerAlertLevel.LowAlert;
                }

                player.Alerts.SetAlert(correctPercentageAlert, alert);
            }
        }

        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            return false;
        }

        public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }
    }
}
