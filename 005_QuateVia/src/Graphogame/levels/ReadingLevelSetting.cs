/*
 * The reading level a player's levels are chosen for; Automatic lets the game choose.
 */
namespace Graphogame.levels
{
	public enum ReadingLevelSetting
	{
		Undefined = 0,
		Automatic = 1,
		Letters = 2,
		Words = 3,
		AuditoryDuration = 4,
		Fluency = 5,
	}
}
