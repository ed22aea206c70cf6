/*
 * Base for stats providers, giving no-op data-processing hooks and alert level and count read from
 * the player's alerts. UpdatePlayerStatsIfRequired reprocesses a player only when the stored stats
 * version is older than CurrentStatsVersion or an update is forced. It loads the game state from
 * the server, then on the main thread runs the player data processor, refreshes overview times,
 * signals the change and calls back. SortAlertRows gives derived classes one shared ordering for
 * alert rows.
 */
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.player.alerts;
using UnityEngine;
using Prime31.GoKitLite;

namespace QuateVia.player.stats
{
	/*
	Helper class to reduce amount of boilerplate code in implementing IPlayerStatsProvider.
	Derived classes most likely want to set showCorrectPercentageSorting, and implement GetBasicStatRows and GetAlertRows.
	*/
	public abstract class DefaultPlayerStatsProvider : IPlayerStatsProvider, IProcessPlayerData
	{
		public bool showCorrectPercentageSorting { get; set; }
		/// <summary>
		/// With the default 0, any stored version of 0 or more means no update unless forced.
		/// </summary>
		protected virtual int CurrentStatsVersion { get { return 0; } }
		
		public virtual PlayerAlertLevel GetPlayerAlertLevel(Player player, out int detailedAlertLevel)
		{
			string higestLevelAlertID;
			Alert alert = player.Alerts.GetHighestLevelAlert(out higestLevelAlertID);
			if (alert != null)
			{
				// Level and detailed level come from the single highest-level alert.
				detailedAlertLevel = alert.GetDetailedAlertLevel();
				return alert.AlertLevel;
			}
			else
			{
				detailedAlertLevel = 0;
				return PlayerAlertLevel.NoAlert;
			}
		}

        public virtual int GetPlayerAlertsCount(Player player)
        {
            return player.Alerts.AlertCount;
        }

        public virtual bool SupportsAlerts()
        {
            return true;
        }

        public virtual bool SupportsPlayerMainProgress() { return false; }

        public virtual float GetPlayerMainProgress(Player player) { return 0; }

        public virtual string GetPlayerMainProgressText(Player player) { return null; }
		
		public virtual void OnPlayerDataProcessBegin(Player player)
		{
		}

		public virtual bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
		{
			return true;
		}
		
		public virtual void OnPlayerDataProcessEnd(Player player)
		{
		}
		public virtual bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
		{
			return false;
		}

		public virtual bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
		{
			return false;
		}

		public virtual void UpdatePlayerStatsIfRequired(Player player, BoolDelegate finishedCallback, bool forceUpdate)
		{
			// Stored 4 against current 5 triggers reprocessing; stored 5 calls back true at once
			// without loading anything.
			if (!forceUpdate && player.progressOverview.PlayerStatsVersion >= CurrentStatsVersion)
			{
				finishedCallback(true);
				return;
			}
			
			// Load player's game state from server for data processing
			PlayerHandler.LoadGameStateFromServer(player, null, delegate(bool success)
			{
				if (success)
				{
                    // Note: this is bit cumbersome way to solve the problem,
                    // but previously there was a problem: since when setting alert, we need to update timestamps,
                    // which is not completed resolved in non-main thread.
                    Loom.QueueOnMainThread(() => 
                    {
                        StartDataProcessing(player, finishedCallback);
                    });
				}
				else
				{
                    Loom.QueueOnMainThread(() =>
                    {
					finishedCallback(false);
                });
            }
			});
		}

		private void StartDataProcessing(Player player, BoolDelegate finishedCallback)
		{
			// Processing finishes before overview times are updated and the change is announced;
			// the callback fires only after all three.
			GameSettings.PlayerDataProcessor.ProcessPlayerData(player);

            player.UpdateProgressOverviewTimes();

			player.ProgressChanged(DataChangeImportance.Normal);

			finishedCallback(true);
		}
        
		public abstract List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player);

		protected static void SortAlertRows(List<PlayerManagerExpandedElement.AlertRow> alertRows)
		{
			alertRows.Sort(delegate(PlayerManagerExpandedElement.AlertRow a, PlayerManagerExpandedElement.AlertRow b)
			{
			    // Descending by alert level, then by detailed level, then newest timestamp first.
			    if (a.alertLevel != b.alertLevel)  // very first order with alert level!
			        return -a.alertLevel.CompareTo(b.alertLevel);
			    if (a.alertLevelDetailed != b.alertLevelDetailed)
			        return -a.alertLevelDetailed.CompareTo(b.alertLevelDetailed);
			    return -a.timestamp.CompareTo(b.timestamp); // this should be well-defined
			});
		}

		public abstract List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player);
	}
}
