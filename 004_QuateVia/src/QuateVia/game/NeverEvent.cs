namespace QuateVia.game
{
	/// <summary>
	/// Event data that carries only the sender and adds no fields.
	/// </summary>
	public class NeverEvent : BaseEvent
	{
	}
}
