/*
 * What a level is for. A plain level (the default) is also called NONE, DEFAULT_INTENTION and
 * PROGRESS by its readers.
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
		PRACTICE_LEVEL = 3,
		Red = 4,
	}
}
