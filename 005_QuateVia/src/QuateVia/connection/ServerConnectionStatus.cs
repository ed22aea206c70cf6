/*
 * Whether a server connection is known to be offline or online.
 */
namespace QuateVia.connection
{
	public enum ServerConnectionStatus
	{
		UNKNOWN = 0,
		ONLINE = 1,
		OFFLINE = 2,
	}
}
