/*
 * Pairs a content type with a knowledge threshold and a reached-dimension threshold. When
 * GeneralDimensionAdaptation reports both as met, ApplyTrigger records the trigger name in the
 * player's progress, queues the configured levels and runs the registered listeners once.
 */
using System.Collections.Generic;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Checks if a specific trigger is on
	/// </summary>
	public class DimensionTrigger
	{
		/// <summary>
		/// Name of the trigger
		/// </summary>
		public string name;

		/// <summary>
		/// Type of the trigger content
		/// </summary>
		public ContentType contentType;

		/// <summary>
		/// Level names to queue when this trigger is enabled
		/// </summary>
		public string[] queueLevels;

		/// <summary>
		/// Listeners to call when this trigger is on
		/// </summary>
		private List<DefaultDelegate> triggerListeners;

		/// <summary>
		/// Reached knowledge trigger
		/// </summary>
		public float knowledgeReachedTrigger = -1;

		/// <summary>
		/// Reached dimension trigger
		/// </summary>
		public int dimensionReachedTrigger = -1;

		/// <summary>
		/// Constructor
		/// </summary>
		public DimensionTrigger(string name, ContentType contentType, float knowledgeTrigger, int dimensionTrigger, params string[] queueLevels)
		{
			this.name = name;
			this.contentType = contentType;
			this.knowledgeReachedTrigger = knowledgeTrigger;
			this.dimensionReachedTrigger = dimensionTrigger;
			this.queueLevels = queueLevels;
		}

		/// <summary>
		/// Checks if all triggers are true
		/// </summary>
		public bool TriggerReached(GeneralDimensionAdaptation gda)
		{
			// A threshold of zero or less, such as the default -1, skips that check; with both
			// skipped the trigger always counts as reached. Example: a knowledge trigger of 0.5
			// fails while only 40% of the content is known.
			if (dimensionReachedTrigger > 0)
			{
				if (gda.GetReachedDimension(contentType) < dimensionReachedTrigger)
				{
					return false;
				}
			}
			if (knowledgeReachedTrigger > 0)
			{
				if (gda.GetPercentageKnown(contentType) < knowledgeReachedTrigger)
				{
					return false;
				}
			}
			return true;
		}

		public void AddTriggerEnabledListener(DefaultDelegate triggerListener)
		{
			if (triggerListeners == null)
			{
				triggerListeners = new List<DefaultDelegate>();
			}
			triggerListeners.Add(triggerListener);
		}

		public void ApplyTrigger(PlayerProgress playerProgress)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log("<color=green>Dimension trigger " + name +  " reached</color>");
			}
			playerProgress.AddAdaptationTrigger(name);

			if (queueLevels != null && queueLevels.Length > 0)
			{
				if (Game.IsDebugBuild)
				{
					Debug.Log("Queuing levels: " + queueLevels.ArrToString(","));	
				}
				// The levels go onto the current player's level queue, not onto the playerProgress
				// argument.
				PlayerHandler.CurrentPlayer.progress.AddRangeToList(ProgressID.levelQueue, queueLevels);
			}

			if (triggerListeners != null)
			{
				foreach (DefaultDelegate triggerListener in triggerListeners)
				{
					triggerListener();
				}
				// Clearing the list makes each registered listener run at most once; later
				// applications find no listeners until new ones are added.
				triggerListeners = null;
			}
		}
	}
}
