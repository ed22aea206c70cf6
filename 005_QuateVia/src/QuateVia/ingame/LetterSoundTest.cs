/*
 * Letter-sound module: the learner hears a sound and picks the matching letters from a grid. Start
 * reads template parameters that can override the item factory's row count, column count and item
 * size, and it sets the number of allowed wrong selections. GenerateTrial lays out the items and,
 * when the trial has no instruction, builds one from the target items' sounds. It then plays the
 * instruction with trialAnimPlaying set. InstructionsPlayed clears that flag when playback
 * finishes.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using System.Linq;
using System.Collections;

namespace QuateVia.ingame
{
    public class LetterSoundTest : BaseTrialGame
    {
        public enum ModuleParams
        {
            [TemplateAttribute(typeof(int))]
            AllowedWrongItemSelections,

            [TemplateAttribute(typeof(int))]
            ColumnCount,

            [TemplateAttribute(typeof(int))]
            RowCount,

            [TemplateAttribute(typeof(float))]
            ItemSize,
        };

        int allowedWrongItemSelections;
        /// <summary>
        /// Read-only outside this class. If the template does not set it, it keeps the field's
        /// current value, which is 0 unless set elsewhere.
        /// </summary>
        public int AllowedWrongItemSelections { get { return allowedWrongItemSelections; } }

        /// <summary>
        /// Called when activating the module from the debug menu
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel testLevel = null;
            // A preset level is looked up only for one game ID. Otherwise, or if that lookup finds
            // nothing, a level is built in code.
            if (LaunchConfig.Instance.gameID == GameID.Sports3)
            {
                testLevel = GameLevels.Instance.GetLevel("ReadAll:Sanojen tunnistustehtävä");
            }
            if (testLevel == null)
            {
                testLevel = new GameLevel("LetterSoundTest-Feedback");
                testLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            }
            return testLevel;
        }

        protected override void Start()
        {
            base.Start();
            allowedWrongItemSelections = GetModuleParam(ModuleParams.AllowedWrongItemSelections, allowedWrongItemSelections);
            var positioningFactory = trialItemFactory as PositioningItemFactory;
            if (positioningFactory != null)
            {
                // The default of -1 means "not set", and only positive values override the
                // factory. The same variable is reused for the column count.
                var rowCount = GetModuleParam(ModuleParams.RowCount, -1);
                if (rowCount > 0) positioningFactory.overridingRowCount = rowCount;
                rowCount = GetModuleParam(ModuleParams.ColumnCount, -1);
                if (rowCount > 0) positioningFactory.overridingColumnCount = rowCount;
                // The same rule applies here: only an item size above 0 replaces the factory's
                // own.
                var itemSize = GetModuleParam(ModuleParams.ItemSize, 0f);
                if (itemSize > 0) positioningFactory.overridingItemSize = itemSize;
            }
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            List<TrialItem> givenItems = activeTrial.Items;
            ((trialItemFactory as PositioningItemFactory)).GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked, false);
            // The flag stays set while the instruction plays and is cleared in InstructionsPlayed.
            trialBehaviour.trialAnimPlaying = true;
            if (!activeTrial.HasInstructions())
            {
                // Only targets that have a sound contribute, and each one adds its first sound.
                // For example, with three items where two are targets and only one of them has a
                // sound, the instruction is that single sound.
                List<RandomSound> targetSounds = new List<RandomSound>();
                foreach (var item in givenItems)
                {
                    if (item.isTarget)
                    {
                        if (item.HasItemSound)
                        {
                            targetSounds.Add(item.FirstItemSound);
                        }
                    }
                }

                activeTrial.AddSoundInstruction(targetSounds);
            }
            PlayTrialInstruction(0, InstructionsPlayed, false);
            return givenItems;
        }

        void InstructionsPlayed(QueuedSound sound)
        {
            // Runs when the trial instruction has finished playing, and clears the flag that was
            // set in GenerateTrial.
            trialBehaviour.trialAnimPlaying = false;
        }
    }
}
