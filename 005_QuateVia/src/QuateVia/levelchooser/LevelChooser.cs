/*
 * Chooses the levels a player plays next; an edition's level selection settings name one.
 */
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;

namespace QuateVia.levelchooser
{
	public interface LevelChooser
	{
		List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels = null);
		bool CanSkipLevelsAfterTries();
		bool NeedToAlwaysHaveLevels();
		void OnLevelSetChanged();
	}
}
