/*
 * The level selector an edition starts (BaseLevelSelector.ResolveLevelSelector gives its scene).
 */
namespace QuateVia.game
{
	public enum LevelSelectorType
	{
		LIST = 0,
		MAP = 1,
		STARS = 2,
		DESK = 3,
		ADVENTURE_MAP = 4,
		PlayersAndLevels = 5,
	}
}
