/*
 * Creates a MiniLog for the current level and connects the trial game module's events to it, so
 * the summary fills and saves with no other calls. Initialize needs the current level and module
 * to exist. Item selections pass the module's current and earlier trial results to the log; the
 * event's own correct flag is not used.
 */
using QuateVia.ingame;

namespace QuateVia.game.Logging
{
    public class MiniLogger
    {
        public MiniLog miniLog { get; private set; }
        private BaseTrialGame gameModule;

        public void Initialize(long startTimeStampUnix)
        {
            miniLog = new MiniLog();
            miniLog.StartLog(GameHandler.Instance.CurrentLevel, startTimeStampUnix);

            gameModule = GameModule.FindModule<BaseTrialGame>();

            gameModule.LevelEndedEvent += miniLog.EndLevel;

            BaseTrialBehaviour trialBehaviour = gameModule.trialBehaviour;
            trialBehaviour.trialEvents.TrialActiveEvent     += () => miniLog.StartTrial(gameModule.activeTrial, trialBehaviour.activeTrialItems);
            trialBehaviour.trialEvents.TrialFinishedEvent   += () => miniLog.TrialFinished(gameModule.trialResult, gameModule.trialTimeCounter.trialTime, gameModule.trialTimeCounter.trialSelectableTime, gameModule.trialTimeCounter.pauseTime);

            gameModule.itemBehaviour.itemEvents.TrialSelectedEvent += ItemSelectedListener;
        }

        private void ItemSelectedListener(string itemLoggingName, bool correct)
        {
            miniLog.PlayerSelectedAnswer(itemLoggingName, gameModule.trialResult, gameModule.trialResultBefore);
        }
    }
}
