/*
 * What an edition shows of a player's progress in the player manager: alerts, a main progress
 * value and the rows of basic statistics and alerts.
 */
using System.Collections.Generic;
using QuateVia.player.alerts;

namespace QuateVia.player.stats
{
	public interface IPlayerStatsProvider : IProcessPlayerData
	{
		bool showCorrectPercentageSorting { get; set; }
		bool SupportsAlerts();
		PlayerAlertLevel GetPlayerAlertLevel(Player player, out int detailedAlertLevel);
		int GetPlayerAlertsCount(Player player);
		bool SupportsPlayerMainProgress();
		float GetPlayerMainProgress(Player player);
		string GetPlayerMainProgressText(Player player);
		List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player);
		List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player);
		void UpdatePlayerStatsIfRequired(Player player, BoolDelegate finishedCallback, bool forceUpdate);
	}
}
