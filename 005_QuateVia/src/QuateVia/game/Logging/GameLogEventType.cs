/*
 * The kind of an event in a game log; the log writes it by name.
 */
namespace QuateVia.game.Logging
{
	public enum GameLogEventType
	{
		None,
		SceneStart,
		SceneEnd,
		LevelStart,
		LevelEnd,
		LevelInstructionStart,
		LevelInstructionEnd,
		LevelTimeOut,
		Trial,
		TrialStart,
		TrialEnd,
		TrialFinished,
		TrialSoundStart,
		TrialSoundEnd,
		TrialAnimationStart,
		TrialAnimationEnd,
		TrialItemsSelectable,
		TrialItemsUnselectable,
		TrialSelection,
		TrialTimeOut,
		InputAllowed,
		InputDenied,
		PauseStart,
		PauseEnd,
		ClickThrough,
		AutoAbort,
		AdaptationParams,
		Quit,
	}
}
