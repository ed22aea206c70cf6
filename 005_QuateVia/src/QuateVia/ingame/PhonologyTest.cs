/*
 * Runs a listening task in which a trial may start with a model sound, followed by a row of spoken
 * or pictured choices the player picks from, with feedback and tutorial sounds played afterwards.
 * GenerateTrial strips out the items labelled feedbackCorrect, feedbackWrong, tutorial and model.
 * Their sounds are kept in fields that the item and trial behaviours later play through the public
 * coroutines. The remaining items get their sounds or images and are laid out in one line of up to
 * five columns. Module parameters read in Start switch extras such as image fitting, and
 * PlayTrialInstruction lets only one instruction routine run at a time.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Hears a whole word, then points to the sound that starts/ends with a particular phoneme.
    /// </summary>
    public class PhonologyTest : BaseTrialGame
    {
        /// <summary>
        /// Start reads each flag with GetModuleParam, using the matching field's current value as
        /// the default when the level doesn't set it; the spellings are the keys as they stand.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(bool))] highlightReplayedStimuli,
            [Template(typeof(bool))] stopHourglassDuringInstructions,
            [Template(typeof(bool))] highlighItemDuringInstruction,
            [Template(typeof(bool))] playModelSoundFirst,
            [Template(typeof(bool))] fitImages
        }

        /// <summary>
        /// Maximum number of items per row passed to the line layout.
        /// </summary>
        const int MAX_COLUMN_COUNT = 5;

        /// <summary>
        /// These four arrays hold the sounds of a trial's special items; GenerateTrial clears them
        /// all on each trial, and each stays null if the trial lacks that item or the item has no
        /// preset sound.
        /// </summary>
        private RandomSound[] feedbackCorrectSounds;
        private RandomSound[] feedbackWrongSounds;
        private RandomSound[] tutorialSounds;
        private RandomSound[] modelSounds;

        protected bool highlightReplayedStimuli = false;
        /// <summary>
        /// True whenever the trial had a model item, even one without a preset sound.
        /// </summary>
        protected bool hasModel = false;
        protected bool stopHourglassDuringInstruction = false;
        protected bool highlightItemDuringInstruction = true;
        protected bool playModelSoundFirst = false;
        protected bool fitImages = false;

        /// <summary>
        /// Non-null while an instruction routine runs; PlayTrialInstruction checks it to refuse
        /// overlapping playback.
        /// </summary>
        Coroutine playTrialInstructionCoroutine = null;

        public bool HighlightReplayedStimuli { get { return highlightReplayedStimuli; } }
        public bool HighlightItemDuringInstruction { get { return highlightItemDuringInstruction; } }
        public bool HasModel { get { return hasModel; } }
        public bool StopHourglassDuringInstruction { get { return stopHourglassDuringInstruction; } }
        public bool PlayModelSoundFirst { get { return playModelSoundFirst; } }

        public IEnumerator PlayTutorialSounds()
        {
            yield return StartCoroutine(PlaySoundsWithIndicator(tutorialSounds));
        }

        public IEnumerator PlayFeedbackCorrectSounds()
        {
            yield return StartCoroutine(PlaySoundsWithIndicator(feedbackCorrectSounds));
        }

        public IEnumerator PlayFeedbackWrongSounds()
        {
            yield return StartCoroutine(PlaySoundsWithIndicator(feedbackWrongSounds));
        }

        public IEnumerator PlayModelSound()
        {
            yield return StartCoroutine(PlaySounds(modelSounds));
        }

        /// <summary>
        /// Does nothing for null or empty input; otherwise it sets levelAnimPlaying and shows the
        /// audio indicator, if one is set, for the length of playback.
        /// </summary>
        private IEnumerator PlaySoundsWithIndicator(RandomSound[] sounds)
        {
            if (sounds == null || sounds.Length == 0)
                yield break;

            levelAnimPlaying = true;
            if (audioIndicatorObject != null)
            {
                audioIndicatorObject.SetActive(true);
            }

            yield return StartCoroutine(PlaySounds(sounds));

            if (audioIndicatorObject != null)
            {
                audioIndicatorObject.SetActive(false);
            }
            levelAnimPlaying = false;
        }

        internal IEnumerator PlaySounds(params RandomSound[] sounds)
        {
            if(sounds != null && sounds.Length != 0) 
            {
                var soundsLeft = 1; // The list may contain 1+ sounds
                SoundListener listener = new SoundListener((QueuedSound sound) =>
                {
                    --soundsLeft;
                });

                // The sounds are loaded and queued on the trial sound engine, and the loop below
                // polls once per frame until the listener's callback has brought the counter to
                // zero.
                trialSoundEngine.LoadAndQueueSounds(sounds, listener);
                while (soundsLeft > 0) yield return null;
            }
        }

        /// <summary>
        /// The test level depends on gameID: pretest and ITA builds load an existing level by name,
        /// and any other game gets two generated groups, each with a model sound and three choices,
        /// one of them marked as target.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level;

            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.PRETEST:
                    {
                        level = GameLevels.Instance.GetLevel("Pretest:PhonologyTest", true);
                        break;
                    }
                case GameID.GRAPHO_GAME_ITA:
                    {
                        level = GameLevels.Instance.GetLevel("Stream 1:Level 1", true);
                        break;
                    }
                default:
                    {
                        level = new GameLevel("PhonologyTest");
                        level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                        level.contentRawData.Add("group:");
                        level.contentRawData.Add("model sound=\"t\"");
                        level.contentRawData.Add("n sound=\"n\"");
                        level.contentRawData.Add("n sound=\"n\"");
                        level.contentRawData.Add("k sound=\"k\" target=\"true\"\n");

                        level.contentRawData.Add("group:");
                        level.contentRawData.Add("model sound=\"n\"");
                        level.contentRawData.Add("a sound=\"a\"");
                        level.contentRawData.Add("t sound=\"t\" target=\"true\"\n");
                        level.contentRawData.Add("a sound=\"a\"");
                        break;
                    }
            }

            // Feedback test settings are applied whichever branch built the level.
            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected override void Start()
        {
            base.Start();

            UseTemplateBackground();
            // The field values set in the declarations serve as defaults for each parameter.
            highlightReplayedStimuli = GetModuleParam(ModuleParams.highlightReplayedStimuli, highlightReplayedStimuli);
            highlightItemDuringInstruction = GetModuleParam(ModuleParams.highlighItemDuringInstruction, highlightItemDuringInstruction);
            stopHourglassDuringInstruction = GetModuleParam(ModuleParams.stopHourglassDuringInstructions, stopHourglassDuringInstruction);
            playModelSoundFirst = GetModuleParam(ModuleParams.playModelSoundFirst, playModelSoundFirst);
            fitImages = GetModuleParam(ModuleParams.fitImages, fitImages);

            // Level instructions and the first trial start after a one-second delay.
            PlayLevelInstructionsAndStartTrial(1f);
        }

        /// <summary>
        /// automaticRepeat is ignored; while an earlier routine is still running, the call only
        /// logs a warning.
        /// </summary>
        public override void PlayTrialInstruction(float delay = 0, SoundListener soundListener = null, bool automaticRepeat = false)
        {
            if (playTrialInstructionCoroutine == null)
            {
                playTrialInstructionCoroutine = StartCoroutine(PlayTrialInstructionRoutine(delay, soundListener));
            }
            else
            {
                Debug.LogWarning("Trying to replay trial instructions while the old one is still playing.");
            }
        }

        private IEnumerator PlayTrialInstructionRoutine(float delay, SoundListener soundListener)
        {
            // Without an active trial that has instructions, the routine goes straight to the
            // listener callback with no delay.
            if (activeTrial != null && activeTrial.HasInstructions())
            {
                yield return new WaitForSeconds(delay);
                // The trial behaviour must be a PhonologyTestTrialBehaviour; this routine waits
                // until its PlayTrial coroutine finishes.
                yield return StartCoroutine((trialBehaviour as PhonologyTestTrialBehaviour).PlayTrial());
            }

            if (soundListener != null)
            {
                // The listener is told of completion in every case, with null passed as the sound.
                soundListener(null);
            }

            // Clearing the reference lets the next PlayTrialInstruction call start a new routine.
            playTrialInstructionCoroutine = null;
        }

        /// <summary>
        /// Overridable; the base version lays the items into rows of at most MAX_COLUMN_COUNT and
        /// sends clicks to itemBehaviour.ItemClicked.
        /// </summary>
        protected virtual List<BaseTrialObject> CreateTrialObjects(SpriteItemFactory itemFactory)
        {
            return itemFactory.GenerateLineTrial(activeTrial, MAX_COLUMN_COUNT,
                new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked), false);
        }

        /// <summary>
        /// Items without a preset sound name return null and are left untouched; otherwise the
        /// item's sounds are initialised and returned.
        /// </summary>
        internal static RandomSound[] InitializeTrialSounds(TrialItem trialItem)
        {
            if (!string.IsNullOrEmpty(trialItem.presetSoundName))
            {
                trialItem.InitItemSound(true);
                return trialItem.ItemSounds;
            }

            return null;
        }

        protected internal override System.Collections.Generic.List<TrialItem> GenerateTrial()
        {
            var items = activeTrial.Items;

            // Check if there's items that shouldn't be visualized
            feedbackCorrectSounds = null;
            feedbackWrongSounds = null;
            tutorialSounds = null;
            modelSounds = null;
            hasModel = false;
            // Walking from the end keeps RemoveAt from shifting items not yet visited; if a label
            // appears twice, the earliest one in the list is handled last, so its sounds win.
            for (int i = items.Count - 1; i >= 0; --i)
            {
                if (items[i].RichText.Equals("feedbackCorrect", StringComparison.InvariantCultureIgnoreCase))
                {
                    feedbackCorrectSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                }
                else if (items[i].RichText.Equals("feedbackWrong", StringComparison.InvariantCultureIgnoreCase))
                {
                    feedbackWrongSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                }
                else if (items[i].RichText.Equals("tutorial", StringComparison.InvariantCultureIgnoreCase))
                {
                    tutorialSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                }
                else if (items[i].RichText.Equals("model", StringComparison.InvariantCultureIgnoreCase))
                {
                    hasModel = true;
                    modelSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                }
            }
            
            // Set up images and sounds for the items
            foreach (var item in items)
            {
                // Don't sound initialize targets as they will be initialized on click
                if(!item.isTarget)
                {
                    InitializeTrialSounds(item);
                }

                // An item with an image has its text cleared, so only the picture, looked up in
                // the level's image folder, stands for it.
                if (!string.IsNullOrEmpty(item.Image))
                {
                    item.RichText = "";
                    item.FindImage(this.adaptation.levelSettings.trialSettings.imageFolder);
                }
            }

            // Every item except the special ones removed above is laid out.
            var storedItems = CreateTrialObjects(trialItemFactory as SpriteItemFactory);

            if (fitImages)
            {
                foreach (var item in storedItems)
                {
                    var spriteItem = item as SpriteTrialObject;
                    if (spriteItem != null && spriteItem.FrontSprite != null)
                    {
                        // Scale is the front sprite's pixels per unit over the back sprite's plus
                        // 200; with 100 for both, 100 / 300 gives about 0.33, so the front is
                        // drawn at a third of its size.
                        var scale = spriteItem.FrontSprite.pixelsPerUnit / (spriteItem.BackSprite.pixelsPerUnit + 200f);
                        spriteItem.FrontSpriteRenderer.transform.localScale = new Vector3(scale, scale, scale);
                    }
                }
            }

            // The returned list no longer holds the special items.
            SetTrialInstruction();

            return items;
        }
    }
}
