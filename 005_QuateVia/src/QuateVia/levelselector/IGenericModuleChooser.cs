/*
 * Picks the mini-game of levels that leave it open (Generic), among the level's possible modules.
 */
using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelselector
{
	public interface IGenericModuleChooser
	{
		void ChooseGenericModule(GameLevel level, System.Random random = null);
		void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null);
	}
}
