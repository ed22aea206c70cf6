/*
 * What the trial loop tells a score meter (the bar of BaseScoreBar or the radial meter): the
 * level's size, each click and trial end, and the level's end with its victory sequence. A meter
 * may also act as the button that replays the trial sound.
 */
using QuateVia.adaptation;

namespace QuateVia.ingame.scorebar
{
	public interface ScoreBarSystem
	{
		bool scoreBarActsAsReplayButton { get; }
		void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType);
		void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft);
		void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);
		void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);
		void UndeterminedTrial();
		void LevelFinished();
		void PlayVictorySequence();
	}
}
