/*
 * What a level is for. A plain level (the default) is also called NONE, DEFAULT_INTENTION,
 * PROGRESS and PRACTICE_LEVEL by its readers (the in-game card panel is made for a PRACTICE_LEVEL
 * and shown for a PROGRESS level whose cards AllowCards lets, all one plain level).
 */
namespace QuateVia.levels
{
	public enum LevelIntention
	{
		LEVEL = 0,
		NONE = LEVEL,
		DEFAULT_INTENTION = LEVEL,
		PROGRESS = LEVEL,
		ASSESSMENT_LEVEL = 1,
		DEMO = 2,
		PRACTICE_LEVEL = LEVEL,
		Red = 4,
	}
}
