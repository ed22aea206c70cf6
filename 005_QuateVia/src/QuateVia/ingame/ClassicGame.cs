/*
 * The classic game: the trial's sound is played and the learner picks the matching item from a
 * line of items (both the ClassicGame and the PlainClassicGame module; they differ only by
 * scene). GenerateTrial lays out the items, takes the instruction from the first target's sound
 * when the trial has none, and plays it; clicks go to the item behaviour.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;

namespace QuateVia.ingame
{
    public class ClassicGame : BaseTrialGame
    {
        /// <summary>
        /// Called when activating the module from the debug menu
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel testLevel = new GameLevel("ClassicGameTest");
            testLevel.settings.trialSettings.soundFolder = GameSettings.generalSettings.defaultSoundFolder;
            ApplyFeedbackTestSettings(testLevel);
            return testLevel;
        }

        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            (trialItemFactory as PositioningItemFactory).GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked, false);
            // The items become clickable once the instruction has been played.
            trialBehaviour.trialAnimPlaying = true;
            PlayTrialInstruction(0, InstructionPlayed, false);
            return activeTrial.Items;
        }

        protected virtual void InstructionPlayed(QueuedSound sound)
        {
            trialBehaviour.trialAnimPlaying = false;
        }
    }
}
