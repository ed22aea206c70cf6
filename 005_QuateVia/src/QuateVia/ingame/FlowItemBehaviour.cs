/*
 * Handles clicks in the flowing-ride minigame: the clicked object is exposed during the base click
 * handling, the avatar reacts, and a correct pick advances level progress and speeds up the
 * camera.
 */
using UnityEngine;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.ingame.flowgame;

namespace QuateVia.ingame
{
	public class FlowItemBehaviour : BaseItemBehaviour
	{
		private FlowGame flowGameModule;

		public BaseTrialObject CurrentlyClickedObject { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			flowGameModule = baseModule as FlowGame;
		}

		internal override void ItemClicked(BaseEvent e)
		{
			var targetObject = e.sender.GetComponent<BaseTrialObject>();
			// Set before base.ItemClicked and cleared after, so it is non-null only during that
			// call.
			CurrentlyClickedObject = targetObject;

			base.ItemClicked(e);

			// AVATAR STUFF
			bool correctItemChosen = targetObject.Item.isTarget || !baseModule.trialBehaviour.feedback.HasWrongTrialFeedback;
			flowGameModule.PlayAvatarReaction(correctItemChosen);

			if(targetObject.Item.isTarget)
			{
				flowGameModule.levelProgress += 1;
				flowGameModule.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED*3;
			}

			CurrentlyClickedObject = null;
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			base.MarkSelectedItem(trialObject);
			DisableTrialItem(trialObject, 0.6f, 0);
		}
	}
}
