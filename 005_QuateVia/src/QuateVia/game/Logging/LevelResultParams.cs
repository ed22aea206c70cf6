/*
 * Keys and values of the parameters logged when a level ends: how it ended, how passing was
 * judged and the level's result.
 */
namespace QuateVia.game.Logging
{
	public static class LevelResultParams
	{
		public enum ParamKey
		{
			LevelResult,
			LevelEndType,
			LevelPassType,
			PassParameter,
			PassValue,
			PerItemLimit,
			PerItemValue,
			SkipLimit,
		}

		public enum LevelEndType
		{
			Finished,
			Aborted,
			Cheated,
			AppQuit,
		}
	}
}
