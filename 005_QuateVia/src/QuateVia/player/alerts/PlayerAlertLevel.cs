/*
 * How much a player's progress calls for an adult's attention, saved as a byte; higher is more.
 */
namespace QuateVia.player.alerts
{
	public enum PlayerAlertLevel : byte
	{
		NoAlert = 0,
		LowAlert = 1,
		MediumAlert = 2,
		HighAlert = 3,
	}
}
