/*
 * Picks levels from its own level set, which it loads on first use, and then draws from one cached
 * main stream, taking the first active, allowed and unpassed level. On every third play it appends
 * the first level of a story stream and lowers the main share by one. A restrict list bypasses all
 * of this and returns copies of the named levels.
 */
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelchooser
{
	/// <summary>
	/// Immigrant level chooser
	/// </summary>
	public class EkapeliMaahanmuuttajaLevelChooser : DefaultLevelChooser
	{
		string mainStreamName;
		string storyStreamName;

		/// <summary>
		/// Filled on first use by FindNextPlayLevels and refreshed only through ReloadLevels;
		/// passed levels are still filtered out on each call by GetNextPlayLevel.
		/// </summary>
		GameLevelStream levelStream = null;
		public EkapeliMaahanmuuttajaLevelChooser(string mainStreamName, string storyStreamName)
		{
			this.mainStreamName = mainStreamName;
			this.storyStreamName = storyStreamName;
		}

		/// <summary>
		/// Reloads the levels from the source
		/// </summary>
		public void ReloadLevels()
		{
			levelStream = GameLevels.Instance.CopyStream(mainStreamName, false);
		}

		public override System.Collections.Generic.List<GameLevel> FindNextPlayLevels(int preferredCount, QuateVia.levelselector.IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
		{
			// check that we have the levels loaded
			if (levelStream == null)
			{
				// Runs only while levelStream is null. It sets the global LevelsResourcePath and
				// recreates GameLevels.Instance before the main stream is read from it.
				GameLevels.LevelsResourcePath = "levels/levels-ru.txt";

				GameLevels.CreateInstance();
				ReloadLevels();
			}


			var availableLevels = new System.Collections.Generic.List<GameLevel>();

			//////////////////////////
			///HANDLE RESTRICT LEVELS
			/////////////////////////
			if (restrictToLevels != null)
			{
				// Names are used in list order, unknown names are skipped, and at most
				// preferredCount copies are returned; no generic module is chosen for them.
				foreach (string lvlName in restrictToLevels)
				{
					if (availableLevels.Count >= preferredCount)
						break;

					GameLevel lvl = GameLevels.Instance.GetLevel(lvlName);
					if (lvl != null)
						availableLevels.Add(lvl.DeepCopy());
				}

				return availableLevels;
			}

			// find a level randomly
			GameLevel level = GetNextPlayLevel(GameLevels.Instance);

			// if no level was found, stop
			if (level == null)
			{
				return null;
			}


			// give the player a story from Sentences (every third level)
			GameLevel story = null;
			// Total tries of 2, 5, 8 and so on leave a remainder of 2. With preferredCount 4 and a
			// story found, an Instance level gets three copies and the story comes last, four in
			// all.
			if (QuateVia.player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels() % 3 == 2)
			{
				GameLevelStream sentenceStream = GameLevels.Instance.CopyStream(storyStreamName);
				story = GameLevels.Instance.GetFirstApplicableLevelFromStream(sentenceStream, (GameLevel gameLevel) => { return true; });

				if (story != null)
				{
					preferredCount--;
				}
			}



			if (level.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
			{
				if (preferredCount > 1)
				{
					// let's create a story of these instances
					for (int i = 0; i < preferredCount; ++i)
					{
						availableLevels.Add(level.DeepCopy());
					}

					genericModuleChooser.ChooseGenericModules(availableLevels, null);

					// add the story level after the other levels
					if (story != null)
					{
						availableLevels.Add(story);
					}
					return availableLevels;
				}
				else
				{
					genericModuleChooser.ChooseGenericModule(level, null);
				}
			}

			availableLevels.Add(level);

			// add the story level after the other levels
			if (story != null)
			{
				availableLevels.Add(story);
			}

			return availableLevels;
		}

		/// <summary>
		/// Get the play levels
		/// </summary>
		/// <param name="levels"></param>
		/// <returns></returns>
		protected override GameLevel GetNextPlayLevel(GameLevels levels)
		{
			//find game levels

			GameLevel level = levels.GetFirstApplicableLevelFromStream(levelStream,
					(GameLevel unit) =>
					{
						return (!unit.settings.inactive &&
							IsLevelAllowed(unit.FullName) &&
							!PlayerHandler.CurrentPlayer.playedLevels.IsPassed(unit));
					});

			if (level != null)
			{
				if (Game.IsDebugBuild)
				{
					Debug.Log(" - Selected level " + level.FullName);
				}

				return level.DeepCopy();
			}

			return null;
		}
	}
}
