/*
 * A game log covers one session or one level.
 */
namespace QuateVia.game.Logging
{
	public enum GameLogType
	{
		Session = 0,
		Level = 1,
	}
}
