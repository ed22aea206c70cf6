/*
 * MouseEvent subtype with no added fields; only its type sets it apart.
 */
namespace QuateVia.game
{
	public class MouseClickedEvent : MouseEvent
	{
	}
}
