/*
 * The extra quiz-show camera ExtraCameras shows: none, the player, the host or the audience.
 */
namespace QuateVia.ingame.quizgame
{
	public enum ExtraCamName
	{
		none,
		player,
		host,
		audience,
	}
}
