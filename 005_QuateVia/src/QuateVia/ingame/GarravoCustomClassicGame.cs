/*
 * A custom sound-matching module that lays a trial out in two lines of items. GenerateTrial builds
 * the first line, removes any item whose text is "model" and turns it into the model sounds, then
 * builds a second line and binds the replay button to those sounds. Template parameters set when
 * the trial instruction sound plays and whether the model sound plays first. Start reads both, and
 * only with the TwoRainbows background does it play the level instructions and start the trial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame
{
    public class GarravoCustomClassicGame : BaseTrialGame
    {
        public enum TrialInstructionSoundPosition
        {
            Before,
            After,
            BeforeAndAfter,
            Never
        }

        /// <summary>
        /// These keys are read with GetModuleParam. The attribute gives each key's value type:
        /// TrialInstructionSoundPosition for the first, bool for the second.
        /// </summary>
        public enum ModuleParams
        {
            [TemplateAttribute(typeof(TrialInstructionSoundPosition))]
            TrialInstruction,

            [TemplateAttribute(typeof(bool))]
            playModelSoundFirst
        }

        public TrialInstructionSoundPosition soundPosition;
        public RandomSound[] modelSounds;
        public bool playModelSoundFirst;

        [SerializeField]
        string testLevel = "Stream 1: Level 0";

        GameObject skipButton;

        public IEnumerator PlayModelSound()
        {
            yield return StartCoroutine(PlaySounds(modelSounds));
        }

        internal IEnumerator PlaySounds(params RandomSound[] sounds)
        {
            // Nothing to play finishes at once, including the null that InitializeModelSounds
            // returns.
            if (sounds == null || sounds.Length == 0) yield break;
            // The counter starts at 1 and the listener lowers it, so the loop ends once the
            // listener has been called for the first time.
            int soundsLeft = 1;
            var listener = new SoundListener(sound =>
            {
                --soundsLeft;
            });
            trialSoundEngine.LoadAndQueueSounds(sounds, listener);
            while (soundsLeft > 0)
                yield return null;
        }

        internal static RandomSound[] InitializeModelSounds(TrialItem modelItem)
        {
            // Only an item with a preset sound name produces sounds. The item's sound is set up
            // first, and then its sound list is returned.
            if (!string.IsNullOrEmpty(modelItem.presetSoundName))
            {
                modelItem.InitItemSound(true);
                return modelItem.ItemSounds;
            }
            return null;
        }

        /// <summary>
        /// Called when activating the module from the debug menu
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel testLevel = null;
            testLevel = GameLevels.Instance.GetLevel(this.testLevel);
            ApplyFeedbackTestSettings(testLevel);
            return testLevel;
        }

        protected override void Start()
        {
            base.Start();

            // TrialInstruction defaults to Before. playModelSoundFirst falls back to its inspector
            // value.
            soundPosition = GetModuleParam(ModuleParams.TrialInstruction, TrialInstructionSoundPosition.Before);
            playModelSoundFirst = GetModuleParam(ModuleParams.playModelSoundFirst, playModelSoundFirst);

            if (backgroundScenes == Background.Scenes.TwoRainbows)
            {
                UseTemplateBackground();
                PlayLevelInstructionsAndStartTrial(0.2f);
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            PositioningItemFactory itemFactory = trialItemFactory as PositioningItemFactory;
            SetTrialInstruction();
            itemFactory.GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked, false);

            List<TrialItem> givenItems = activeTrial.Items;

            // Initialize the model sound and remove the item from the lineup
            for (int i = givenItems.Count - 1; i >= 0; --i)
            {
                if (givenItems[i].RichText.Equals("model", StringComparison.OrdinalIgnoreCase))
                {
                    modelSounds = InitializeModelSounds(givenItems[i]);
                    givenItems.RemoveAt(i);
                }
            }

            // The second line needs to randomized separately
            itemFactory.GenerateLineTrial(activeTrial, 5, itemBehaviour.ItemClicked, false);
            var replayButtonComponent = replayButton.GetComponent<UnityEngine.UI.Button>();
            // Old listeners are removed first, so handlers do not pile up over repeated trials,
            // and the button always plays the newest modelSounds.
            replayButtonComponent.onClick.RemoveAllListeners();
            replayButtonComponent.onClick.AddListener(() =>
            {
                trialSoundEngine.LoadAndQueueSounds(modelSounds);
            });

            return givenItems;
        }
    }
}
