/*
 * Mouse event data: a 2D position plus pressed and press-start flags.
 */
using UnityEngine;

namespace QuateVia.game
{
	public class MouseEvent : BaseEvent
	{
		public Vector2 position;

		public bool isPressed;

		public bool isStartingPress;
	}
}
