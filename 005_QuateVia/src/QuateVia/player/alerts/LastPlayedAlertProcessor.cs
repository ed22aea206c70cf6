/*
 * Raises an absence alert once a player's progress has been processed. When the last recorded play
 * is more than a week old, it stores a DetailedAlert holding the rounded day count, and raises it
 * to medium after two weeks. All work happens in the end callback; the trial and log callbacks
 * read nothing and return false.
 */
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using System;

namespace QuateVia.player.alerts
{
    public class LastPlayedAlertProcessor : IProcessPlayerData
    {
        public const string alertName = "lastPlayed";

        public void OnPlayerDataProcessBegin(Player player)
        {
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            // A stored timestamp in year 2000 or earlier raises no alert. This includes the
            // default DateTime, which is year 1.
            if (player.progressOverview.lastPlayedTimeStamp.Year <= 2000)
            {
                return;
            }

            // Converting to UTC puts both sides of the subtraction in the same frame.
            // ToUniversalTime treats a timestamp of Unspecified kind as local.
            TimeSpan timeSinceLastPlayed = DateTime.UtcNow - player.progressOverview.lastPlayedTimeStamp.ToUniversalTime();
            if (timeSinceLastPlayed.TotalDays > 7)
            {
                DetailedAlert alert = new DetailedAlert();
                // Math.Round uses banker's rounding by default, so 10.5 days gives "10" and 10.6
                // days gives "11".
                alert.AdditionalInfo = ((int)Math.Round(timeSinceLastPlayed.TotalDays)).ToString();
                alert.AlertLevel = PlayerAlertLevel.LowAlert;

                if (timeSinceLastPlayed.TotalDays > 14)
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
