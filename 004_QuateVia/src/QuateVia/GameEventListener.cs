/*
 * Listener of one kind of game event: EventDispatcher's events and the item factories' click
 * handlers take the event object that was raised.
 */
namespace QuateVia
{
	public delegate void GameEventListener<T>(T e);
}
