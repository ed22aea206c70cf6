/// <summary>
/// Default level chooser.
/// </summary>
using System;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.levels;
using QuateVia.stringutils;
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.levelchooser
{
	public class DefaultLevelChooser : LevelChooser
	{
		public bool CanRead(ContentType content)
		{
			throw new NotImplementedException();
		}

		public virtual void OnLevelSetChanged()
		{
		}

		public virtual bool CanSkipLevelsAfterTries()
		{
			return true;
		}

		public virtual bool NeedToAlwaysHaveLevels()
		{
			return true;
		}

		/// <summary>
		/// Tries three sources in turn: shuffled levels from the configured level stream, then the
		/// first unpassed, allowed level, then any training level. Only the stream path can return
		/// several different levels, and the method returns null when all three come up empty. Any
		/// non-null restrictToLevels throws, so callers must pass null.
		/// </summary>
		public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, QuateVia.levelselector.IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
		{
            if (restrictToLevels != null)
            {
                throw new System.NotImplementedException("restrictToLevels not implemented");
            }

			List<GameLevel> availableLevels = new List<GameLevel>();

			if (!string.IsNullOrEmpty(game.GameSettings.levelSelection.levelStreamName))
			{
				availableLevels = GetRandomLevelsFromStream(GameLevels.Instance, game.GameSettings.levelSelection.levelStreamName, preferredCount);

				// GetRandomLevelsFromStream can return fewer than preferredCount levels; any
				// non-empty result is used as is and the fallbacks below are skipped.
				if (availableLevels != null && availableLevels.Count > 0)
				{
					genericModuleChooser.ChooseGenericModules(availableLevels, null);
					return availableLevels;
				}
			}

			// find a level randomly
			GameLevel level = GetNextPlayLevel(GameLevels.Instance);

			// if no change, find a random training mode level.
			if (level == null)
			{
				level = GetRandomTrainingLevel();
			}

			// if still no level was found, give up
			if (level == null)
			{
				return null;
			}

			if (level.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
			{
				// An Instance-module level is repeated as preferredCount separate deep copies,
				// which ChooseGenericModules sets up together; for example, preferredCount 3 gives
				// three copies. A count of 1 keeps the single level and sets it up alone.
				if (preferredCount > 1)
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

			// A non-Instance level is returned alone without calling the module chooser, whatever
			// preferredCount asks for.
			availableLevels.Add(level);

			return availableLevels;
		}
		/// <summary>
		/// Last resort: shuffles the full level list and returns the first level whose intention is
		/// Training. It skips the inactive, allowed and passed checks that GetNextPlayLevel
		/// applies, so an already passed level can come back.
		/// </summary>
		private GameLevel GetRandomTrainingLevel()
		{
			List<GameLevel> levels = new List<GameLevel>();
			GameLevels.Instance.GetLevelList(levels);
			levels.Shuffle();

			// get the first training level
			foreach(GameLevel level in levels)
			{
				if (level.analysisSettings.levelIntention == LevelIntention.LEVEL)
				{
					return level;
				}
			}

			// no training levels left  
			return null;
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
						// A level qualifies only if it is active, passes IsLevelAllowed and has
						// not been passed by the current player; the first match in GameLevels
						// order wins and its DeepCopy is returned.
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

			// Each call fetches the stream through CopyStream, shuffles it and reads from the
			// front, so every call gets a fresh random order.
			GameLevelStream stream = gameLevels.CopyStream(levelStreamName, true);

			stream.streamLevels.Shuffle();
			for (int i = 0; i < preferredCount && i<stream.streamLevels.Count; ++i)
			{
				GameLevel lvl = stream.streamLevels[i];
				availableLevels.Add(lvl);
			}

			// Padding happens only when exactly one level was found. With preferredCount 3 and a
			// one-level Instance stream, the result holds that level plus two deep copies; a
			// single non-Instance level stays alone.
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
				// Entries are prefixes matched without regard to case, so one entry blocks every
				// level name that begins with it.
				foreach(string disallowedLevel in disallowedLevels)
				{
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
				// DimensionLimit is a comma-separated list of ContentType|limit pairs, such as
				// "Letters|60,Words|20", and every pair must hold for the level to be allowed.
				string dimensionLimits = level.moduleSettings.GetModuleParam<string>(ingame.BaseTrialGame.BaseModuleParams.DimensionLimit, null);
				if(dimensionLimits != null)
				{
					string [] checks = dimensionLimits.Split(',');

					foreach(string check in checks)
					{
						string [] kvp = check.Split('|');

						ContentType contentType = (ContentType)Enum.Parse(typeof(ContentType), kvp[0]);
						int limit = StringParser.GetInt(kvp[1], 0);

						var states = PlayerHandler.CurrentPlayer.analysisData.DimensionAdaptationStates;
						// Without any recorded dimension adaptation state, a level that declares a
						// dimension limit is never allowed.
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
				// A malformed limit string, such as an unknown enum name or a missing "|" part,
				// throws and is logged here, and the method then falls through to allowing the
				// level.
				Debug.Log(e);
			}

			return true;
		}
		#endregion
	}
}
