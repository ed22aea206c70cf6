/*
 * How the summary at a level's end is shown.
 */
namespace QuateVia.game.Reward
{
	public enum LevelSummaryType
	{
		None = 0,
		NO = None,
		Stars = 1,
		StarsWithAvatar = 2,
		CorrectAndWrong = 3,
	}
}
