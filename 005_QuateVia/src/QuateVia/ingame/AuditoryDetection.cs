/*
 * Runs a two-choice listening trial. Two fixed scene objects each get one of the trial's items,
 * and clicks on either one go to the item behaviour. Start wires up the clicks, then plays the
 * level instructions and starts the first trial. GenerateTrial needs exactly two items.
 * AuditoryDetectionTrialBehaviour plays the two sounds, both when a trial starts and when the
 * speaker button is pressed. Speaker-button replays are limited by the adaptation's
 * allowedSoundReplays setting.
 */
using UnityEngine;
using System.Collections;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using System.Collections.Generic;
using System;

namespace QuateVia.ingame
{
    public class AuditoryDetection : BaseTrialGame
    {
        [Header("AuditoryDetection")]
        public AuditoryDetectionTrialObject item1;
        public AuditoryDetectionTrialObject item2;

        /// <summary>
        /// Called when activating the module from the debug menu
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            // The debug level uses the default sound folder and the feedback test settings.
            GameLevel testLevel = new GameLevel("AuditoryDetectionTest");
            testLevel.settings.trialSettings.soundFolder = GameSettings.generalSettings.defaultSoundFolder;
            ApplyFeedbackTestSettings(testLevel);
            return testLevel;
        }

        protected override void Start()
        {
            base.Start();
            UseTemplateBackground();
            item1.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            item2.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);

            PlayLevelInstructionsAndStartTrial(1);
        }

        internal override System.Collections.IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            // The hide delay doubles unless the answer was correct on the first try. For example,
            // a delay of 1 second becomes 2.
            float hideDelay = delay;
            if (trialResult != TrialResult.CorrectOnFirst)
            {
                hideDelay *= 2f;
            }
            BaseTrialObject[] trialObjects = new BaseTrialObject[] { item1, item2 };
            for (int i = trialObjects.Length - 1; i >= 0; --i)
            {
                GameObject itemObject = trialObjects[i].gameObject;
                // Inactive objects and postview items are left alone. Every other object becomes
                // unclickable.
                if (!itemObject.activeSelf) continue;
                if (trialObjects[i].Item == null || trialObjects[i].Item.itemType != ItemType.POSTVIEW)
                {
                    itemObject.SetClickable(false);
                    // When the correct answer is shown, the target stays for hideDelay before it
                    // is reset, while the other items are faded at once.
                    if (showCorrect && trialObjects[i].Item.isTarget)
                    {
                        ResetTrialItemAfterDelay(itemObject, hideDelay);
                    }
                    else
                    {
                        FadeAndResetTrialItem(itemObject, false, 0.6f, 0f);
                    }
                }
            }
            // The coroutine finishes only after hideDelay, so anything that waits on it sees the
            // full display time.
            yield return new WaitForSeconds(hideDelay);
        }

        protected internal override void ReplayStimuliInternal()
        {
            if (activeTrial != null)
            {
                var behaviour = trialBehaviour as AuditoryDetectionTrialBehaviour;
                StartCoroutine(behaviour.PlayTrial());
            }
        }

        protected internal override void ReplayStimuli()
        {
            // A replay request is ignored while trial sounds are still queued.
            if (activeTrial != null && !trialSoundEngine.HasQueuedSounds())
            {
                // The count is checked before it is increased. With 2 allowed replays, the first
                // two presses play again and the third does nothing.
                if (replayedStimuliWithSpeakerButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays)
                {
                    return;
                }

                ReplayStimuliInternal();
                replayedStimuliWithSpeakerButtonCount++;
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var items = new[] { item1, item2 };
            // The two scene objects fix the layout, so any other item count stops trial generation
            // with an exception.
            if (activeTrial.Items.Count != items.Length)
            {
                throw new Exception("AuditoryDetection.GenerateTrial function expects only " + items.Length + " items per trial.");
            }
            for (int i = 0; i < items.Length; ++i)
            {
                var item = items[i];
                item.ResetTrialObject();
                // Items are assigned in order: item i goes to scene object i.
                item.Item = activeTrial.Items[i];
                item.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                trialItemFactory.SetTrialItemParent(item.transform);
            }
            return activeTrial.Items;
        }
    }
}
