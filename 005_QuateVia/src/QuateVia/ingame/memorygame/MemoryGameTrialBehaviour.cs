/*
 * Scores every memory game trial as correct on the first try and counts one more correct click.
 */
namespace QuateVia.ingame.memorygame
{
	public class MemoryGameTrialBehaviour : BaseTrialBehaviour
	{
		protected internal override void EndTrial()
		{
			baseModule.trialResult = TrialResult.CorrectOnFirst;

			baseModule.correctAnswerClickedTimesOnTrial++;

			base.EndTrial();
		}
	}
}
