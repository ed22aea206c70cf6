/*
 * Caps how far into a content list adaptation may go until conditions are met. isActive reports
 * the cap as still in force until the player's progress confirms the named adaptation triggers and
 * every listed level has been passed at least once.
 */
using QuateVia.adaptation.generaldimension;
using QuateVia.Analysis;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Describes the latest possible dimension in a particular content
	/// </summary>
	public class DimensionLimit
	{
		/// <summary>
		/// Content that this limit is for
		/// </summary>
		public ContentType targetContent;

		/// <summary>
		/// The current dimension limit
		/// </summary>
		public int dimensionLimitIndex;

		/// <summary>
		/// Names of the triggers that cause dimension increase
		/// </summary>
		public string[] triggerNames;

		/// <summary>
		/// Names of light green levels that need green stars
		/// </summary>
		public string[] levelsPassed;

		/// <summary>
		/// Constructs
		/// </summary>
		public DimensionLimit(ContentType contentType, int dimensionLimit, string triggerName, params string[] levelsPassed)
		{
			targetContent = contentType;
			dimensionLimitIndex = dimensionLimit;
			triggerNames = new[] { triggerName };
			this.levelsPassed = levelsPassed;
		}

		/// <summary>
		/// Constructs
		/// </summary>
		public DimensionLimit(ContentType contentType, int dimensionLimit, string[] triggerNames, params string[] levelsPassed)
		{
			targetContent = contentType;
			dimensionLimitIndex = dimensionLimit;
			this.triggerNames = triggerNames;
			this.levelsPassed = levelsPassed;
		}

		/// <summary>
		/// Checks if this limit is in effect
		/// </summary>
		public bool isActive()
		{
			// A null trigger array skips the trigger condition and leaves only the level
			// condition.
			if (triggerNames != null)
			{
				bool activated = PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(triggerNames);
				if (!activated)
				{
					return true;
				}
			}
			// Any single unpassed level keeps the limit active, and with no levels listed only the
			// triggers decide. Example: triggers reached and levels A and B each passed once gives
			// false, which lifts the cap.
			if (levelsPassed != null && levelsPassed.Length > 0)
			{
				PlayedLevels levels = PlayerHandler.CurrentPlayer.playedLevels;
				foreach (string levelName in levelsPassed)
				{
					if (levels.GetTimesPassed(levelName) <= 0)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
