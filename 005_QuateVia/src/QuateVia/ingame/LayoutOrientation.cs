/*
 * How a trial's items are laid out: in rows (horizontal, as on a landscape screen), or in the
 * arrangement that gives the items more room (AUTO).
 */
namespace QuateVia.ingame
{
	public enum LayoutOrientation
	{
		AUTO = 0,
		HORIZONTAL = 1,
		landscape = HORIZONTAL,
	}
}
