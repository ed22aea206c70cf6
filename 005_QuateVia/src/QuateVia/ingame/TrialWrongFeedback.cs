/*
 * What a game does after a wrong answer: force the correct one to be picked, end the trial
 * showing it or without feedback, disable the wrong answer, ... None is ending without feedback.
 */
namespace QuateVia.ingame
{
	public enum TrialWrongFeedback
	{
		ForceCorrect = 0,
		EndShowCorrect = 1,
		DisableAnswer = 2,
		EndNoFeedback = 3,
		None = EndNoFeedback,
		NONE = EndNoFeedback,
		RepeatWrongForceCorrect = 4,
		FadeCorrectAnswer = 5,
		EndNoInstruction = 6,
	}
}
