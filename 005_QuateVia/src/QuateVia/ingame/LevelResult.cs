/*
 * How a level ended; a level that has not been passed counts as Failed.
 */
namespace QuateVia.ingame
{
	public enum LevelResult
	{
		Failed = 0,
		Passed = 1,
		Completed = Passed,
		Quit = 2,
		Cheated = 3,
	}
}
