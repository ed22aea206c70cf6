/*
 * A listener that PlayerDataProcessor walks through a player's mini logs: told at the beginning
 * and the end, and of each log and each trial of it. A false from a log or trial call means it
 * needs no more data.
 */
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
	public interface IProcessPlayerData
	{
		void OnPlayerDataProcessBegin(QuateVia.player.Player player);
		bool OnPlayerDataProcessLog(QuateVia.player.Player player, ProtoMiniLog log);
		bool OnPlayerDataProcessTrial(QuateVia.player.Player player, ProtoMiniLogTrial trial, ProtoMiniLog log);
		bool OnPlayerDataEndProcessLog(QuateVia.player.Player player, ProtoMiniLog log);
		void OnPlayerDataProcessEnd(QuateVia.player.Player player);
	}
}
