/*
 * How a trial ended. A trial starts Undetermined (no answer yet); the other names for that state
 * are the ones different games use for it.
 */
namespace QuateVia.ingame
{
	public enum TrialResult
	{
		Undetermined = 0,
		NoResult = Undetermined,
		Nothing = Undetermined,
		Empty = Undetermined,
		NotAnswered = Undetermined,
		No = Undetermined,
		CorrectOnFirst = 1,
		Wrong = 2,
		Canceled = 3,
		Skipped = 4,
	}
}
