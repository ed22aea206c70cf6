/*
 * Runs a memory exercise in which the learner taps coloured items in the remembered order and then
 * confirms with a flower button. MemoryTaskItemBehaviour logs every tap in SelectionOrder and
 * removes the clicked items. MemoryTaskTrialBehaviour keeps the items and the flower inactive
 * while the trial instruction plays. HandleFlowerClicked fades whatever is left, settles the trial
 * result, logs the tap sequence and ends the trial.
 */
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using System.Collections.Generic;
using QuateVia.adaptation;
using JetBrains.Annotations;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskColours : BaseTrialGame
    {
        private List<string> SelectionOrder
        {
            get
            {
                // Uses Unity's object truth test, which also treats a destroyed component as
                // missing. The cast is cached on first use and repeated until it succeeds.
                if (!_itemBehaviour)
                {
                    _itemBehaviour = (MemoryTaskItemBehaviour) this.itemBehaviour;
                }
                if (!_itemBehaviour)
                {
                    // Returns null when the item behaviour is not a MemoryTaskItemBehaviour.
                    return null;
                }
                return _itemBehaviour.SelectionOrder;
            }
        }

        private MemoryTaskItemBehaviour _itemBehaviour;

        public GameObject flowerButton;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("MemoryTaskColours");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.settings.adaptationSettings.trialCount = 3;
            return level;
        }

        protected override void Start()
        {
            base.Start();

            this.flowerButton.AddEventListener<MouseClickedEvent>(HandleFlowerClicked);
            UseTemplateBackground();
            // Plays the level instructions and starts the first trial after a delay of 1 second.
            PlayLevelInstructionsAndStartTrial(1f);
        }

        private void HandleFlowerClicked(MouseClickedEvent e)
        {
            MemoryTaskTrialBehaviour tb = this.trialBehaviour as MemoryTaskTrialBehaviour;
            // Confirms are ignored between trials, after the level ends and while the trial
            // instruction is playing.
            if (this.activeTrial != null && !this.levelEnded && !tb.IsPlayingInstruction)
            {
                if (this.levelSounds.itemClickedSound != null)
                {
                    SoundEngine.Instance.Play(this.levelSounds.itemClickedSound);
                }

                // Every item still on screen is faded, whether it was tapped or not.
                for (int i = 0; i < this.trialItemFactory.activeTrialObjects.Count; i++)
                {
                    FadeAndResetTrialItem(this.trialItemFactory.activeTrialObjects[i].gameObject);
                }
                // A result of CorrectOnFirst before confirming means no wrong tap so far. It
                // becomes Wrong if a target item is still left.
                if (this.trialResult == TrialResult.CorrectOnFirst)
                {
                    // A target is still left unclicked -> evaluate trial as wrong
                    BaseTrialObject target = this.trialBehaviour.GetTargetAnswerObject(true);
                    if (target != null && target.Item.isTarget)
                    {
                        this.trialResult = TrialResult.Wrong;
                    }
                }
                else if (this.trialResult == TrialResult.Empty)
                {
                    // Player clicked a wrong item -> record as mistake and evaluate trial as wrong
                    this.trialResult = TrialResult.Wrong;
                    this.RecordItemMistake();
                }
                // Logs the tapped items' logging names joined by '|', with success only when the
                // result stayed CorrectOnFirst.
                this.itemBehaviour.itemEvents.InvokeTrialSelectedEvent(string.Join("|", this.SelectionOrder.ToArray()), this.trialResult == TrialResult.CorrectOnFirst);

                // Items are made unclickable before the trial ends, so no tap can land between the
                // confirm and the end.
                this.trialBehaviour.SetTrialItemsClickable(false);
                this.trialBehaviour.EndTrial();
            }
        }

        protected override void RecordItemMistake()
        {
            // Mistakes are recorded only for trials that have a first target.
            if (this.activeTrial.firstTarget != null)
            {
                base.RecordItemMistake();
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // The selection order is emptied, so the log holds only this trial's taps.
            this.SelectionOrder.Clear();

            ((SpriteItemFactory)this.trialItemFactory).GenerateLineTrial(
                this.activeTrial,
                this.activeTrial.Items.Count,
                this.itemBehaviour.ItemClicked,
                false);

            // All trial items are laid out in a single line, with clicks routed to the item
            // behaviour.
            return this.activeTrial.Items;
        }
    }
}
