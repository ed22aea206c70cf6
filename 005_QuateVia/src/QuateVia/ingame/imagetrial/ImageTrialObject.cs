/*
 * Reports a click on this answer object to the running trial game's item behaviour.
 */
using QuateVia.game;

namespace QuateVia.ingame.imagetrial
{
	public class ImageTrialObject : UITrialObject
	{
		public void Answered()
		{
			var e = new BaseEvent();
			e.sender = gameObject;
			GameModule.FindModule<BaseTrialGame>().itemBehaviour.ItemClicked(e);
		}
	}
}
