/*
 * Chooses the next levels from a fixed order of sources: a periodic re-run of assessment levels,
 * then the first unpassed pre-assessment level, then shuffled levels from the configured level
 * stream, and finally a single level from all of GameLevels. The first three sources run only when
 * a level stream name is configured. Assessment re-runs go through the player's stored level
 * queue: QueueAssessmentLevels writes names into it and BaseLevelSelector pops one back out.
 * IsLevelAllowed checks both a per-player list of blocked name prefixes and the minimum dimension
 * percentages that a level declares.
 */
using System;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.levels;
using QuateVia.stringutils;
using UnityEngine;
using QuateVia.game;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.Protobuf.Analysis;

namespace QuateVia.levelchooser
{
	public class GeneralDimensionLevelChooser : LevelChooser
	{
		/// <summary>
		/// Optional. When set, its levels are offered one per call in stream order until every one
		/// is passed, before any random stream levels.
		/// </summary>
		public string preAssessmentStreamName { get; set; }

		public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, QuateVia.levelselector.IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
		{
            // Any restrict list throws, so callers of this chooser must pass null.
            if (restrictToLevels != null)
            {
                throw new System.NotImplementedException("restrictToLevels not implemented");
            }

			// first, find out if there's a standard assessment level
			List<GameLevel> availableLevels = new List<GameLevel>();

			if (!string.IsNullOrEmpty(game.GameSettings.levelSelection.levelStreamName))
			{
				// A re-run needs both an assessment stream and a positive interval. For example,
				// 40 total tries, a last assessment stored at 25 and an interval of 15 give 40 -
				// 25 >= 15, so assessment is due; an unset lastAssessment reads as 0.
				if (!string.IsNullOrEmpty(game.GameSettings.levelSelection.assessmentStreamName) &&
					game.GameSettings.levelSelection.repeatAssessmentAfterLevels > 0)
				{
					// find the last time when assessment was queued
					int lastAssessment = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.lastAssessment, 0);

					// check when the last time we did an assessment level was
					if(PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels() - lastAssessment >= game.GameSettings.levelSelection.repeatAssessmentAfterLevels)
					{
						UnityEngine.Debug.Log("Repeating assessment levels automatically");

						// A level is popped only after a fresh queueing; if every assessment name
						// is already queued, nothing is popped and selection falls through to
						// pre-assessment.
						if(QueueAssessmentLevels())
						{
							GameLevel poppedLevel = QuateVia.levelselector.BaseLevelSelector.GetQueuedLevel();
							if(poppedLevel!=null)						
							{
								availableLevels.Add(poppedLevel);
								genericModuleChooser.ChooseGenericModules(availableLevels);

								return availableLevels;
							}
						}

					}
				}

				// do we need to do a pre-assessment?
				if (! string.IsNullOrEmpty(preAssessmentStreamName) )
				{
					// get the played levels
					var playedLevels = PlayerHandler.CurrentPlayer.playedLevels;

					// Only the first unpassed level is taken, so pre-assessment advances one level
					// per call in stream order.
					var levelStream = GameLevels.Instance.GetStream(preAssessmentStreamName);
					foreach (GameLevel preAssessmentLevel in levelStream.streamLevels)
					{
						// we haven't passed this assessment level, we queue it up to be played
						if (!playedLevels.IsPassed(preAssessmentLevel))
						{
							availableLevels.Add(preAssessmentLevel);
							break;
						}
					}

				}

				// Random stream levels are used only when neither assessment source supplied a
				// level.
				if (availableLevels.Count <= 0)
				{
					availableLevels = GetRandomLevelsFromStream(GameLevels.Instance, game.GameSettings.levelSelection.levelStreamName, preferredCount);
				}




				// Any level found so far skips the single-level fallback below, which runs only
				// when no stream name is set or the stream yields nothing.
				if (availableLevels != null && availableLevels.Count > 0)
				{
					// choose the level mode (one after another/one at a time/..)
					genericModuleChooser.ChooseGenericModules(availableLevels, null);

					return availableLevels;
				}
			} // end if level stream is defined in settings


			
			// find a level randomly
			GameLevel level = GetNextPlayLevel(GameLevels.Instance);


			// if no level was found, give up
			if (level == null)
			{
				return null;
			}

			// Same duplication rule as the stream path: an Instance level with preferredCount
			// above 1 becomes that many deep copies.
			if (level.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
			{
				if(preferredCount > 1)
				{
					// let's create a story of these instances
					for (int i = 0; i < preferredCount; ++i)
					{
						availableLevels.Add(level.DeepCopy());
					}

					genericModuleChooser.ChooseGenericModules(availableLevels, null);
					return availableLevels;
				}
				else
				{
					genericModuleChooser.ChooseGenericModule(level, null);
				}
			}

			availableLevels.Add(level);

			return availableLevels;
		}

		/// <summary>
		/// Returns true only when it adds at least one name to the saved queue. It returns false
		/// without saving if the stream is missing, if any assessment level has never been passed,
		/// or if all names are already queued.
		/// </summary>
		public bool QueueAssessmentLevels()
		{
			if(game.GameSettings.levelSelection.assessmentStreamName == null)
			{
				UnityEngine.Debug.Log("No assessment stream name defined");
				return false;
			}

			GameLevelStream stream = GameLevels.Instance.CopyStream(game.GameSettings.levelSelection.assessmentStreamName);
			
			if (stream != null)
			{
				List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue);
				if (levelQueue == null)
				{
					levelQueue = new List<string>();
				}

				bool hasQueued = false;
				// queue the assessment levels once all of them have been passed
				foreach (GameLevel assessmentLevel in stream.streamLevels)
				{
					// One never-passed level ends the whole call, even after names were collected
					// earlier in the loop, because the queue is saved only after the loop.
					if(PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(assessmentLevel.FullName) <= 0)
					{
						return false;
					}
					else
					{
						if(! levelQueue.Contains(assessmentLevel.FullName) )
						{
							hasQueued = true;
							levelQueue.Add(assessmentLevel.FullName);
						}
					}
				}

				if(hasQueued)
				{
					UnityEngine.Debug.Log("Assessment levels queued");
					PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, levelQueue, DataChangeImportance.Normal);
					return true;
				}
			}

			return false;
		}

		#region Restrictions
		/// <summary>
		/// Get the play levels
		/// </summary>
		/// <param name="levels"></param>
		/// <returns></returns>
		protected virtual GameLevel GetNextPlayLevel(GameLevels levels)
		{
			//find game levels
			GameLevel level = levels.GetFirstApplicableLevel(
					(GameLevel unit) => {
						// Takes the first active, allowed and unpassed level in GameLevels order;
						// the DeepCopy is what callers add or duplicate.
						return (!unit.settings.inactive &&
							IsLevelAllowed(unit.FullName) &&
							!PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit));
					});

			return level != null ? level.DeepCopy() : null;
		}


		/// <summary>
		/// Returns a set of shuffled levels from the level stream. Note some levels may not be applicable.
		/// The number of levels returned may vary and may be less than requested!
		/// </summary>
		/// <returns>The levels found</returns>
		protected List<GameLevel> GetRandomLevelsFromStream(GameLevels gameLevels, string levelStreamName, int preferredCount)
		{
            List < GameLevel > availableLevels = new List<GameLevel>(preferredCount);

			GameLevelStream stream = gameLevels.CopyStream(levelStreamName, true);

			stream.streamLevels.Shuffle();
			for (int i = 0; i < preferredCount && i<stream.streamLevels.Count; ++i)
			{
				GameLevel lvl = stream.streamLevels[i];
				availableLevels.Add(lvl);
			}

			// Only a lone Instance level is padded with deep copies up to preferredCount; two or
			// more levels, or a single level of another type, are returned as found.
			if (preferredCount > 1 && availableLevels.Count == 1)
			{
				// make the rest of the levels the same as the first one
				GameLevel lvl = availableLevels[0];

				if (lvl.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
				{
					// let's create a story of these instances
					for (int i = 1; i < preferredCount; ++i)
					{
						GameLevel levelCopy = lvl.DeepCopy();
						availableLevels.Add(levelCopy);

					}
				}
			}

            return availableLevels;
		}
			

			/// <summary>
			/// Checks whether a player is allowed to play a given level
			/// </summary>
		protected bool IsLevelAllowed(string levelName)
		{
			//check if the level is messed up
			List<string> disallowedLevels = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.disallowedLevels);

			/// This is used for disallowing levels that can not be passed due to
			/// missing symbols, etc.
			if(disallowedLevels != null && disallowedLevels.Count > 0)
			{
				foreach(string disallowedLevel in disallowedLevels)
				{
					// Prefix match that ignores case: a blocked entry matches every level name
					// that begins with it.
					if(levelName.StartsWith(disallowedLevel, StringComparison.OrdinalIgnoreCase))
					{
						Debug.Log(disallowedLevel + " not allowed. Skipping " + levelName + ".");
						return false;
					}
				}
			}

			//check if the level is dependencies are filled
			GameLevel level = GameLevels.Instance.GetLevel(levelName);
			if(!level.moduleSettings.HasModuleParams)
			{
				return true;
			}

			try
			{
				// Each comma-separated entry is ContentType|limit, and all entries must be met by
				// the newest dimension adaptation state.
				string dimensionLimits = level.moduleSettings.GetModuleParam<string>(ingame.BaseTrialGame.BaseModuleParams.DimensionLimit, null);
				if(dimensionLimits != null)
				{
					string [] checks = dimensionLimits.Split(',');

					foreach(string check in checks)
					{
						string [] kvp = check.Split('|');

						ContentType contentType = (ContentType)Enum.Parse(typeof(ContentType), kvp[0]);
						int limit = StringParser.GetInt(kvp[1], 0);

                        List<ProtoDimensionAdaptationState> states = PlayerHandler.CurrentPlayer.analysisData.DimensionAdaptationStates;
						// With no recorded states, a level that declares limits is refused.
						if(states == null || states.Count == 0)
						{
							return false;
						}

						// read the FINAL state
						int knownPercentage = states[states.Count-1].dimensions[(int)contentType];

						if(knownPercentage < limit)
						{
							Debug.Log(" - level " + levelName + " disallowed, dimension " + contentType + " known percentage " + knownPercentage + " < " + limit);
							return false;
						}
					}
				} // end check modules

			}
			catch(Exception e)
			{
				// Parse errors are only logged; execution then reaches the final return, and the
				// level counts as allowed.
				Debug.Log(e);
			}

			return true;
		}
		#endregion

		#region ICanRead
		public bool CanRead(ContentType content)
		{
			throw new NotImplementedException();
		}
		#endregion

		public bool CanSkipLevelsAfterTries()
		{
			return true;
		}

		public bool NeedToAlwaysHaveLevels()
		{
			return true;
		}


		public void OnLevelSetChanged()
		{
			throw new NotImplementedException();
		}
	}
}
