/*
 * Event for a pressed UGUI button; adds no fields beyond the sender.
 */
using UnityEngine;

namespace QuateVia.game
{
	public class UGUIButtonPressedEvent : BaseEvent
	{
	}
}
