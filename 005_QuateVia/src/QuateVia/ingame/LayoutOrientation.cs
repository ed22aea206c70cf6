/*
 * How a trial's items are laid out: in rows (horizontal, as on a landscape screen), in columns
 * (vertical), or whichever gives the items more room (AUTO).
 */
namespace QuateVia.ingame
{
	public enum LayoutOrientation
	{
		AUTO = 0,
		HORIZONTAL = 1,
		landscape = HORIZONTAL,
		VERTICAL = 2,
	}
}
