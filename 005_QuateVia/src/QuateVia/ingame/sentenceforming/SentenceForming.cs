/*
 * Runs the sentence-building game on top of BaseTrialGame. GenerateTrial takes the MODEL item out
 * as the sentence to match and uses its sounds as the instruction. It then builds tiles, word
 * holders and pre-placed preview words, and keeps the tiles hidden until the thought bubbles
 * finish. Update shows the forward button only when the panel reports a ready sentence and no
 * animation is playing. ApplySentence compares the formed sentence with the model: a match ends
 * the trial, while a mismatch lets the panel remove the wrong tiles before clicks are enabled
 * again. trialAnimPlaying locks the game during every one of these transitions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceForming : BaseTrialGame, ISentenceFormingModule
    {
        [Header("SentenceForming")]
        [SerializeField] private SentencePanel sentencePanel;

        /// <summary>
        /// Copied to the panel in Awake.
        /// </summary>
        [SerializeField] private bool freestyle;

        /// <summary>
        /// Set in every GenerateTrial; ApplySentence compares against it and RecordItemMistake uses
        /// it as the mistake key.
        /// </summary>
        private string modelSentence;

        public enum ModuleParams
        {
            [Template(typeof(bool))]
            RightToLeft,
        }

        protected override void Awake()
        {
            base.Awake();

            // Reading-direction option from the level's module parameters; it is false when not
            // set.
            sentencePanel.rightToLeft = GetModuleParam<bool>(ModuleParams.RightToLeft, false);
            sentencePanel.freestyle = freestyle;
        }

        /// <summary>
        /// The launch ID chooses between two sets of test content; each raw line is given to the
        /// level as it is.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel gameLevel = null;
            GameID id = LaunchConfig.Instance.gameID;
            if (id == GameID.SentenceForming)
            {
                gameLevel = new GameLevel("SentenceForming");
                gameLevel.settings.trialSettings.soundFolder = "sound/SoundGL";
                gameLevel.contentRawData.Add("Es war kalt im Wald! |");
                gameLevel.contentRawData.Add("Es war Winter\\, und kalt im Wald. |");
            }

            if (gameLevel == null)
            {
                gameLevel = new GameLevel("SentenceForming");
                gameLevel.settings.trialSettings.soundFolder = "sound/stream1";
                gameLevel.contentRawData.Add("le lou{p} jou{e} |");
                gameLevel.contentRawData.Add("elle est au li{t} |");
                gameLevel.contentRawData.Add("h e v o n e n |");
                gameLevel.contentRawData.Add("ha* jo si ko |");
                gameLevel.contentRawData.Add("j'ai dit non !* |");
                gameLevel.contentRawData.Add("dans ma valise\\, il y a une trousse et une brosse à cheveux |");
                gameLevel.contentRawData.Add("le prince, charmant*, part, sur, son cheval, brun | par, tsur");
            }
            ApplyFeedbackTestSettings(gameLevel);
            return gameLevel;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            trialBehaviour.trialAnimPlaying = true;
            ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(false);

            // Copied, so removing the model item does not change activeTrial.Items.
            List<TrialItem> items = new List<TrialItem>(activeTrial.Items);
            // Searches from the end and stops at the first MODEL found, so only the last MODEL
            // item in the list is used.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                TrialItem it = items[i];
                if (it.itemType == ItemType.MODEL)
                {
                    modelSentence = it.PlainText;
                    items.RemoveAt(i);
                    activeTrial.AddSoundInstruction(it.ItemSounds);
                    break;
                }
            }

            // Each DEFAULT tile adds a word holder inside CreateItem, and each PREVIEW item adds
            // one here; distractors add none. Example: 3 defaults, 1 distractor and 1 preview give
            // 4 tiles and 4 holders.
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem it = items[i];
                if (it.itemType == ItemType.DEFAULT || it.itemType == ItemType.DISTRACTOR)
                {
                    trialItemFactory.CreateItem(it);
                }
                else if (it.itemType == ItemType.PREVIEW)
                {
                    ((SentenceItemFactory)trialItemFactory).AddWordHolder();
                }
            }

            // Preview words are placed in a second pass, after every holder exists, so the holder
            // at originalIndex can be found.
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem it = items[i];
                if (it.itemType == ItemType.PREVIEW)
                {
                    ((SentenceItemFactory)trialItemFactory).AddPreviewItem(it, it.originalIndex);
                }
            }

            // The tiles become visible, and input is unlocked, only once the bubbles have
            // finished.
            sentencePanel.ShowThoughtBubbles(
                delegate ()
                {
                    PlayTrialInstruction(0);

                    ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(true);
                    trialBehaviour.trialAnimPlaying = false;
                }
             );

            // The returned list no longer contains the model item.
            return items;
        }

        protected override void Update()
        {
            base.Update();

            // Checked every frame, so the button hides as soon as an animation starts or the
            // sentence stops being ready.
            forwardButton.SetActive(!trialBehaviour.trialAnimPlaying && sentencePanel.SentenceReady());
        }

        public void ApplySentence()
        {
            bool hasPunctuation;
            string formedSentence = sentencePanel.GetCurrentSentence(out hasPunctuation);
            // The logged form of the sentence comes from its own panel call; only the compared
            // form is used for matching.
            string logFormedSentence = sentencePanel.GetCurrentLoggingSentence();

            // The comparison ignores letter case.
            if (modelSentence.EqualsIgnoreCase(formedSentence))
            {
                UpdateTrialResult(true);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(logFormedSentence, true);
                CorrectClicked(forwardButton, 1, true, Vector3.zero, true);
                // Input stays locked after a correct sentence, because the trial ends here.
                trialBehaviour.trialAnimPlaying = true;

                sentencePanel.HideSpeechBubbles();
                trialBehaviour.EndTrial();
            }
            else
            {
                UpdateTrialResult(false);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(logFormedSentence, false);
                WrongClicked(forwardButton, true, Vector3.zero, true);
                trialBehaviour.trialAnimPlaying = true;
                // Tiles cannot be clicked while the panel removes the incorrect words; the
                // callback unlocks them again.
                trialBehaviour.SetTrialItemsClickable(false);
                StartCoroutine(sentencePanel.RemoveIncorrect(modelSentence, () =>
                {
                    trialBehaviour.trialAnimPlaying = false;
                    trialBehaviour.SetTrialItemsClickable(true);

                    //  similar behavior to handling MouseClickedEvent
                    if (trialBehaviour.feedback.repeatSoundAfterWrong)
                    {
                        PlayTrialInstruction(0);
                    }
                }));
            }
        }

        public void SetupWordHolders()
        {
            sentencePanel.SetupWordHolders();
        }

        protected override void RecordItemMistake()
        {
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1)
            {
                // There's nothing else to do after a first mistake trial
                return;
            }

            // Don't repeat mistakes already given
            if (trialResultBefore == TrialResult.Wrong)
                return;

            // A sentence not yet in the dictionary leaves mistakeCount at 0, so its first recorded mistake
            // stores 1.
            int mistakeCount = 0;
            itemMistakes.TryGetValue(modelSentence, out mistakeCount);
            ++mistakeCount;

            itemMistakes[modelSentence] = mistakeCount;
        }
    }
}
