/*
 * What a game shows after a correct answer.
 */
namespace QuateVia.ingame
{
	public enum TrialCorrectFeedback
	{
		ShowCorrect = 0,
		NoFeedback = 1,
		None = NoFeedback,
		NONE = NoFeedback,
	}
}
