/*
 * How the flashlight, flashing-text and karaoke games present a trial: as a dialog (the question
 * follows the text) or classically, with the items shown at once.
 */
namespace QuateVia.ingame.flashlight
{
	public enum TrialType
	{
		Dialog,
		Classic,
	}
}
