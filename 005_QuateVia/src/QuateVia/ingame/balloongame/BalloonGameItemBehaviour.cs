/*
 * Adapts the generic item handling to balloons. Clicks on right and wrong balloons first play the
 * balloon's click cutscene, then the base handling. Selected targets are tinted green and other
 * selections reset. Disabled balloons are detached and faded. Start replaces the wrong-answer
 * callback so that feedback modes which disable answers or force the correct one continue with
 * AfterWrongAnswersFaded.
 */
using UnityEngine;

namespace QuateVia.ingame.balloongame {
public class BalloonGameItemBehaviour : BaseItemBehaviour {

	// Use this for initialization
	void Start ()
	{
		scheduleEvents = false;
		(baseModule as BalloonGame).afterWrongAnwerAnimations = () =>
		{
			// Clears the level animation flag before any follow-up, so later input is not blocked.
			baseModule.levelAnimPlaying = false;

			if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer ||
			    baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect)
				AfterWrongAnswersFaded();
		};
	}

	protected internal override void CorrectItemClicked (GameObject gameItem)
	{
		(baseModule as BalloonGame).ClickCinematic (gameItem);
		base.CorrectItemClicked (gameItem);
	}
	
	protected internal override void WrongItemClicked (GameObject gameItem)
	{
		//Only play item animation if no trial feedback
		(baseModule as BalloonGame).ClickCinematic (gameItem, !baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);
		base.WrongItemClicked (gameItem);
	}

	private void HandleDisablingTargetsAfterShowCorrect() {
		var items = new System.Collections.Generic.List<BaseTrialObject>( baseModule.trialItemFactory.activeTrialObjects );
		foreach (BaseTrialObject balloonObj in items)
		{
			baseModule.trialItemFactory.SetTrialItemParent(balloonObj.transform, false, true);
		}
		baseModule.levelAnimPlaying = false;
	}

	protected override void MarkSelectedItem(BaseTrialObject itemObject) {
		if(itemObject != null && itemObject.Item != null) {
			if(itemObject.Item.isTarget) {
				(itemObject as BalloonTrialObject).Balloon.hilighter.SetSpriteColors(Color.green);
			} else {	// Empty selections are good
				// A non-target selection is reset to a blank balloon instead of being coloured.
				baseModule.trialItemFactory.ResetItemObject(itemObject);
			}
		}
	}

	protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
	{
		// Detaches the balloon from its parent before the base disable and the fade run on it.
		baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);

		base.DisableTrialItem (itemObject, fadeTime, delay);
		baseModule.FadeItem(itemObject.gameObject, false, fadeTime, delay);
	}

}
}
