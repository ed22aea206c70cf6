/*
 * Adds quiz-show feedback to item clicks. Answer holders are tinted green or red, the audience
 * reacts after each click, and an item is removed from the active list when it is disabled.
 */
using System.Collections;
using QuateVia.game;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia.ingame.quizgame
{
	public class QuizGameItemBehaviour : BaseItemBehaviour
	{
		public AudienceReactions audience;
		public Color correctColor = Color.green;
		public Color wrongColor = Color.red;

		protected internal override void CorrectItemClicked(GameObject gameItem)
		{
			base.CorrectItemClicked(gameItem);
			audience.React(baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback);
		}

		protected override IEnumerator EnableItemsAfterDelay(float delay)
		{
			// trialAnimPlaying stays true for the whole base wait and turns false only once the
			// items are enabled again.
			baseModule.trialBehaviour.trialAnimPlaying = true;
			yield return StartCoroutine(base.EnableItemsAfterDelay(delay));
			baseModule.trialBehaviour.trialAnimPlaying = false;
		}

		protected internal override void WrongItemClicked(GameObject gameItem)
		{
			if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
			{
				// The red tint goes on before the base handling runs, and only when wrong feedback
				// is on.
				gameItem.GetComponent<Image>().color = wrongColor;
			}
			base.WrongItemClicked(gameItem);
			audience.React(baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			if (trialObject != null && trialObject.Item != null)
			{
				// Holders of target items turn correctColor and all others wrongColor; objects
				// without an item keep their colour.
				trialObject.GetComponent<Image>().color = trialObject.Item.isTarget ? correctColor : wrongColor;
			}
		}

		protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
		{
			//Make sure we can't get the index for the same trial object twice
			baseModule.trialItemFactory.activeTrialObjects.Remove(itemObject);

			base.DisableTrialItem(itemObject, fadeTime, delay);

		}
	}
}
