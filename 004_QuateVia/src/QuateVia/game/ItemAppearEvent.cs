namespace QuateVia.game
{
	/// <summary>
	/// ItemEvent subtype with no added fields; only its type sets it apart.
	/// </summary>
	public class ItemAppearEvent : ItemEvent
	{
	}
}
