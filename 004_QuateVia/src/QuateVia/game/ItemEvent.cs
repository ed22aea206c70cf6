/*
 * Base for item-related events; adds nothing beyond the sender.
 */
namespace QuateVia.game
{
	public class ItemEvent : BaseEvent
	{
	}
}
