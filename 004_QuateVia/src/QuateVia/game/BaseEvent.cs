/*
 * Base class for event data that records which GameObject sent the event.
 */
using UnityEngine;

namespace QuateVia.game
{
	public class BaseEvent
	{
		public GameObject sender;
	}
}
