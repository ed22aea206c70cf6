/*
 * Listener of one kind of game event: EventDispatcher's events and the item factories' click
 * handlers take the event object that was raised. T is contravariant, so a listener of a base
 * event (MouseEvent) also converts to a listener of each derived one, as EventDispatcher's
 * MouseEvent routing expects.
 */
namespace QuateVia
{
	public delegate void GameEventListener<in T>(T e);
}
