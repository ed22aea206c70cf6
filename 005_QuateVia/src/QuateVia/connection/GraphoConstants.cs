/*
 * Queue priorities for the network calls of player data, in the scale of
 * GraphoServerConnection.QueueNetworkCall (the lowest value runs first): quick calls with the
 * urgent work, saves with the player-state sends, and the rest after them.
 */
using QuateVia.connection;

namespace QuateVia
{
	public static class GraphoConstants
	{
		public const double QUICK_TIMEOUT_SECONDS = GraphoServerConnection.HIGH_PRIORITY;
		public const double SAVE_TIMEOUT_SECONDS = GraphoServerConnection.SEND_PLAYER_STATE_PRIORITY;
		public const double LOW_PRIORITY_TIMEOUT_SECONDS = GraphoServerConnection.SEND_PLAYER_STATE_PRIORITY + 10;
	}
}
