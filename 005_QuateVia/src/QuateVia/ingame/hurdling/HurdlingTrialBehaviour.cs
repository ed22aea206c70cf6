/*
 * Ends each trial of the hurdle race. While the race is InTrial, it calls PrepareFinishLine after
 * the last trial; otherwise it returns the race to Running and asks for a new trial.
 */
namespace QuateVia.ingame.hurdling
{
    public class HurdlingTrialBehaviour : BaseTrialBehaviour
    {
        private HurdlingGame gameModule;

        protected override void Awake()
        {
            base.Awake();
            gameModule = baseModule as HurdlingGame;
        }

        protected override void TrialFinished(float timeBetweenTrials = 0)
        {
            if (gameModule.raceState == HurdlingGame.RaceState.InTrial)
            {
                // Was this final trial in level?
                if (gameModule.trialCountBehaviour.GetTrialsLeft(true) <= 0)
                {
                    gameModule.PrepareFinishLine();
                }
                else
                {
                    gameModule.raceState = HurdlingGame.RaceState.Running;
                    gameModule.NeedToGenerateTrial = true;
                }
            }

            // The trial is marked finished in every state, even outside InTrial.
            trialState = TrialState.Finished;
        }
    }
}
