/*
 * Raises a play-time alert at the end of processing when the player's total level time is above
 * zero but under one hour. It stores a readable time string as the detail and raises the alert to
 * medium under five minutes. The trial and log callbacks read nothing and return false.
 */
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using System;

namespace QuateVia.player.alerts
{
    public class LevelTimeAlertProcessor : IProcessPlayerData
    {
        public const string alertName = "levelTime";

        public void OnPlayerDataProcessBegin(Player player)
        {
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            // totalLevelTime is in milliseconds. A total of zero gives no alert, so a player with
            // no recorded level time is not flagged.
            TimeSpan totalTimeSpent = TimeSpan.FromMilliseconds(player.progressOverview.totalLevelTime);
            if (totalTimeSpent.TotalMinutes > 0 && totalTimeSpent.TotalHours < 1)
            {
                DetailedAlert alert = new DetailedAlert();
                alert.AdditionalInfo = PlayerManagerElement.GetPlayTimeString(player.progressOverview.totalLevelTime);
                alert.AlertLevel = PlayerAlertLevel.LowAlert;

                // Example: 180000 ms is 3 minutes and gives medium; 1800000 ms is 30 minutes and
                // stays low.
                if (totalTimeSpent.TotalMinutes < 5)
                {
                    alert.AlertLevel = PlayerAlertLevel.MediumAlert;
                }

                player.Alerts.SetAlert(alertName, alert);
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
