/*
 * The kind of a saved alert, written before it as a byte so that it is read back as its class.
 */
namespace QuateVia.player.alerts
{
	public enum PlayerAlertType : byte
	{
		SimpleAlert = 0,
		DetailedAlert = 1,
		CustomAlert_LetterMistakes = 2,
	}
}
