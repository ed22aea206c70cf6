/*
 * Event data that carries only the sender and adds no fields.
 */
namespace QuateVia.game
{
	public class SetClickableEvent : BaseEvent
	{
	}
}
