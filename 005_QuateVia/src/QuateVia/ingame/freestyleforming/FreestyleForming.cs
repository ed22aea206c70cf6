/*
 * Runs a word-building trial in which the child assembles target words from sound pieces. Each
 * target word appears as a hint word, masked except for its bracketed letters until found.
 * GenerateTrial splits the trial's items into MODEL targets and clickable pieces. It then keeps
 * returning the same items across rounds while reuseTrial is set, so one trial spans many
 * attempts. ApplySentence matches the built word against freestyleMatches; a new find is revealed,
 * counted and saved through the item-known checker. Once every target is known, ReallyFinishTrial
 * flags the adaptation and trial behaviour for a fresh trial and returns the hint words to the
 * pool. FreeStyleItemKnownChecker keeps found words per trial name in the current player's
 * progress, reading it again on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using System.Text;
using TMPro;

using QuateVia.adaptation;
using QuateVia.sound;
using QuateVia.ingame.sentenceforming;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.levels;
using QuateVia.user;
using QuateVia.utils;
using QuateVia.player;

namespace QuateVia.ingame.freestyleforming
{
    /// <summary>
    /// Found words are stored as trial name mapped to a set of words under
    /// FreestyleFormingProgress.
    /// </summary>
    public class FreeStyleItemKnownChecker : IFreestyleItemKnownCheck
    {
        public bool IsKnown(string trialName, string itemName)
        {
            Dictionary<string, HashSet<string>> dbKnown = null;
            dbKnown = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.FreestyleFormingProgress, dbKnown);
            // With no stored progress, nothing counts as known.
            if (dbKnown == null || dbKnown.Count <= 0) return false;

            if (!dbKnown.ContainsKey(trialName)) return false;

            return dbKnown[trialName].Contains(itemName);
        }

        public void SetKnown(string trialName, string itemName, bool known)
        {
            Dictionary<string, HashSet<string>> dbKnown = null;
            dbKnown = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.FreestyleFormingProgress, dbKnown);
            // The first write for a player starts an empty dictionary.
            if (dbKnown == null) dbKnown = new Dictionary<string, HashSet<string>>();

            // TryGetValue leaves knownItems null for a new trial name, and the empty set created
            // here is stored in the dictionary.
            dbKnown.TryGetValue(trialName, out HashSet<string> knownItems);
            if (knownItems == null)
            {
                knownItems = new HashSet<string>();
                dbKnown[trialName] = knownItems;
            }

            // Progress is written back only when the set actually changes, so repeating a call is
            // a no-op.
            if (known)
            {
                if (!knownItems.Contains(itemName))
                {
                    knownItems.Add(itemName);
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.FreestyleFormingProgress, dbKnown);
                }
            }
            else
            {
                if (knownItems.Contains(itemName))
                {
                    knownItems.Remove(itemName);
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.FreestyleFormingProgress, dbKnown);
                }
            }
        }

        /// <summary>
        /// Returns true only if the trial had stored words, which are then removed and saved.
        /// </summary>
        public bool ClearKnowledge(string trialName)
        {
            Dictionary<string, HashSet<string>> dbKnown = null;
            dbKnown = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.FreestyleFormingProgress, dbKnown);
            if (dbKnown == null || dbKnown.Count <= 0) return false;

            if (dbKnown.Remove(trialName))
            {
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.FreestyleFormingProgress, dbKnown);
                Debug.Log("Cleared FreestyleForming knowledge for: "+trialName);
                return true;
            }
            return false;
        }
    }

    public class FreestyleForming : BaseTrialGame, ISentenceFormingModule
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))] RightToLeft,
        }

        [Header("FreestyleForming")]
        public SentencePanel sentencePanel;

        [SerializeField] private Color unknownColor = Color.gray;
        [SerializeField] private Color knownColor = Color.white;

        [SerializeField] private Transform hintWordsPanel;
        [SerializeField] private HintWord hintWordPrefab;

        [SerializeField] private GameObject itemsCanvas;

        /// <summary>
        /// Keys are target words with brackets removed; each value is the hint word that shows that
        /// target. Rebuilt on every fresh generation.
        /// </summary>
        private Dictionary<string, HintWord> freestyleMatches;
        /// <summary>
        /// Count of targets already found in the current trial; ApplySentence compares it with
        /// freestyleMatches.Count to detect completion.
        /// </summary>
        private int knownAnswers;
        /// <summary>
        /// True from a fresh generation until ReallyFinishTrial, so later rounds reuse the same
        /// items and hint words.
        /// </summary>
        private bool reuseTrial;
        /// <summary>
        /// GenerateTrial and ApplySentence call this without a null check, so the adaptation
        /// settings must supply one.
        /// </summary>
        private IFreestyleItemKnownCheck itemKnownChecker;

        #region Level initialization 

        protected override void Awake()
        {
            base.Awake();

            sentencePanel.rightToLeft = GetModuleParam(SentenceForming.ModuleParams.RightToLeft, false);
            sentencePanel.freestyle = true;
            freestyleMatches = new Dictionary<string, HintWord>();
            itemKnownChecker = (IFreestyleItemKnownCheck)adaptation.levelSettings.adaptationSettings.GetAdaptationParam<System.Object>(FreestyleFormingAdaptation.AdaptationParams.itemKnownChecker, null);
            
            LevelTimeOutEvent += LevelTimedOut;
        }


        public override GameLevel GetLevelForTesting()
        {
            GameLevel testDataLevel = null;

            if (testDataLevel == null)
            {
                testDataLevel = new GameLevel("FreestyleForming");
                testDataLevel.contentRawData.Add("a i e | [a]ie [e]i");
                testDataLevel.contentRawData.Add("s e n t | [s]e [t]e [n]e");
            }

            return testDataLevel;
        }

        #endregion

        #region Trial Generation and Cleanup

        protected internal override List<TrialItem> GenerateTrial()
        {
            if (reuseTrial)
            {
                Debug.Log("<color=orange>Reusing earlier trial</color>");
                return activeTrial.Items;
            }

            ((FreestyleTrialBehaviour)trialBehaviour).reallyFinished = false;
            // Blocks the forward button until the thought-bubble callback below clears this flag.
            trialBehaviour.trialAnimPlaying = true;
            reuseTrial = true;

            ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(false);
            // A copy, so splitting the items does not touch activeTrial.Items.
            List<TrialItem> itemsList = new List<TrialItem>(activeTrial.Items);

            freestyleMatches.Clear();
            knownAnswers = 0;

            List<TrialItem> targetItems = new List<TrialItem>();
            List<TrialItem> filling = new List<TrialItem>();

            foreach (var it in itemsList)
            {
                // MODEL items are the words to find; every other item becomes a clickable piece.
                if (it.itemType == ItemType.MODEL)
                {
                    targetItems.Add(it);
                }
                else
                {
                    filling.Add(it);
                }
            }

            for (int i = 0; i < filling.Count; i++)
            {
                TrialItem item = filling[i];
                trialItemFactory.CreateItem(item);
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < targetItems.Count; i++)
            {
                TrialItem item = targetItems[i];
                HintWord hw = GetHintWord();
                // The cleaned text is the key for matching answers and for stored progress, e.g.
                // "[a]ie" becomes "aie".
                string cleanedText = item.PlainText.Replace("[", "").Replace("]", "");
                if(itemKnownChecker.IsKnown(activeTrial.trialName, cleanedText))
                {
                    SetWordKnown(hw, cleanedText);
                }

                hw.transform.SetParent(hintWordsPanel, false);

                // Unknown words are masked: bracketed letters stay visible and the rest become
                // bullets, so a RichText of "[s]e" shows "s•".
                if(!hw.isKnown)
                {
                    sb.Length = 0;
                    bool showPlainText = false;
                    for (int ica = 0; ica < item.PlainText.Length; ica++)
                    {
                        char ch = item.RichText[ica];
                        if (ch == '[')
                        {
                            showPlainText = true;
                        }
                        else if (ch == ']')
                        {
                            showPlainText = false;
                        }
                        else if(showPlainText)
                        {
                            sb.Append(ch);
                        }
                        else
                        {
                            sb.Append('•');
                        }
                    }
                    hw.text.SetText(sb);
                }

                // Dictionary.Add throws on a duplicate key, so a trial needs distinct target
                // words.
                freestyleMatches.Add(cleanedText, hw);
            }

            // Piece holders and hint words stay hidden until the bubbles finish, then input is
            // enabled and the instruction plays.
            sentencePanel.ShowThoughtBubbles(() =>
            {
                PlayTrialInstruction();
                ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(true);
                hintWordsPanel.gameObject.SetActive(true);
                trialBehaviour.trialAnimPlaying = false;
            });

            Debug.Log("<color=orange>Generated new trial - " + knownAnswers + "/" + freestyleMatches.Count + "</color>");

            return itemsList;
        }

        /// <summary>
        /// Reveals the full word on the hint and counts it toward completion.
        /// </summary>
        private void SetWordKnown(HintWord hintWord, string cleanedText)
        {
            hintWord.isKnown = true;
            hintWord.image.color = knownColor;
            hintWord.text.text = cleanedText;
            knownAnswers++;
        }

        /// <summary>
        /// Pooling: reuses the first inactive hint word, reset to unknown, and instantiates a new
        /// one only when none is free. The caller parents it to the panel.
        /// </summary>
        private HintWord GetHintWord()
        {
            HintWord hw = null;
            for (int i = 0; i < hintWordsPanel.childCount; i++)
            {
                Transform child = hintWordsPanel.GetChild(i);
                if (!child.gameObject.activeSelf)
                {
                    hw = child.GetComponent<HintWord>();
                    hw.text.text = string.Empty;
                    hw.image.color = unknownColor;
                    hw.isKnown = false;
                    hw.gameObject.SetActive(true);
                    break;
                }
            }
            if (hw == null)
            {
                hw = Instantiate(hintWordPrefab);
            }
            return hw;
        }

        #endregion

        protected override void Update()
        {
            base.Update();

            // The forward button appears only when no animation is running and the panel reports a
            // ready sentence.
            forwardButton.SetActive(!trialBehaviour.trialAnimPlaying && sentencePanel.SentenceReady());
        }

        #region User Input

        public void ApplySentence()
        {
            bool correct;
            string answerText = sentencePanel.GetCurrentSentence(out correct);
            string loggingString = sentencePanel.GetCurrentLoggingSentence();
            // Separator bars are dropped before matching, e.g. "s|e|" becomes "se"; the logging
            // text only loses trailing bars.
            answerText = answerText.Replace("|", "");
            while (loggingString.EndsWith("|")) loggingString = loggingString.Remove(loggingString.Length - 1);

            if (freestyleMatches.ContainsKey(answerText))
            {
                HintWord hw = freestyleMatches[answerText];
                // Finding an already-known word only blinks its hint, with no score and no end of
                // the round.
                if (hw.isKnown)
                {
                    hw.AnimateBlink(new Color(0.5f, 1, 0.5f));
                    SoundEngine.Instance.PlayClickEffect();
                }
                else
                {
                    // New find: input is locked, the word is revealed, and a correct result is
                    // recorded before the panel is cleared.
                    trialBehaviour.SetTrialItemsClickable(false);
                    
                    SetWordKnown(hw, answerText);
                    
                    hw.AnimateBlink(new Color(0.5f, 1, 0.5f));
                    UpdateTrialResult(true);
                    ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(loggingString, true);
                    CorrectClicked(forwardButton, 1, true, Vector3.zero, true);

                    trialBehaviour.trialAnimPlaying = true;

                    StartCoroutine(sentencePanel.RemoveAll(new Color(0.5f, 1, 0.5f), () =>
                    {
                        trialBehaviour.trialAnimPlaying = false;

                        // The find is saved only after the clear animation completes.
                        itemKnownChecker.SetKnown(activeTrial.trialName, answerText, true);

                        Debug.Log("<color=orange>" + knownAnswers + "/" + freestyleMatches.Count + "!</color>");
                        // ReallyFinishTrial runs before EndTrial, so reallyFinished is already set
                        // when the trial behaviour's end routine reads it; otherwise reuseTrial
                        // stays true and the next generation reuses the items.
                        if (knownAnswers >= freestyleMatches.Count)
                        {
                            ReallyFinishTrial();
                        }
                        trialBehaviour.EndTrial();
                    }));
                }
            }
            else
            {
                // Wrong word: a wrong result is recorded, the panel flashes red and clears, and
                // input returns afterwards.
                trialBehaviour.SetTrialItemsClickable(false);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(loggingString, false);
                WrongClicked(forwardButton, true, Vector3.zero, true);

                trialBehaviour.trialAnimPlaying = true;

                StartCoroutine(sentencePanel.RemoveAll(new Color(1, 0.5f, 0.5f), () =>
                {
                    trialBehaviour.trialAnimPlaying = false;
                    // If the level has timed out, the pieces stay unclickable.
                    if(!CheckLevelTimeOut())
                    {
                        trialBehaviour.SetTrialItemsClickable(true);
                        if (trialBehaviour.feedback.repeatSoundAfterWrong)
                        {
                            PlayTrialInstruction();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Resets state so the next GenerateTrial builds fresh items, and deactivates every hint
        /// word so GetHintWord can reuse them.
        /// </summary>
        private void ReallyFinishTrial()
        {
            Debug.Log("<color=orange>REALLY moving to a new trial now, " + knownAnswers + "/" + freestyleMatches.Count + "!</color>");
            ((FreestyleFormingAdaptation)adaptation).readyForNewTrial = true;
            ((FreestyleTrialBehaviour)trialBehaviour).reallyFinished = true;
            trialBehaviour.trialAnimPlaying = true;
            sentencePanel.HideSpeechBubbles();
            freestyleMatches.Clear();
            reuseTrial = false;
            for (int i = 0; i < hintWordsPanel.childCount; i++)
            {
                hintWordsPanel.GetChild(i).gameObject.SetActive(false);
            }
            hintWordsPanel.gameObject.SetActive(false);
        }
        #endregion

        public void SetupWordHolders()
        {
            sentencePanel.SetupWordHolders();
        }

        /// <summary>
        /// Left empty, so this module records nothing per item mistake.
        /// </summary>
        protected override void RecordItemMistake()
        {
        }

        /// <summary>
        /// When a level summary follows, the items canvas fades out over 0.25 s delay plus 1 s fade
        /// before the base ending runs.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (GameSettings.rewardSettings.levelSummary != LevelSummaryType.NO)
            {
                var canvGroup = itemsCanvas.GetComponent<CanvasGroup>();
                var anim = itemsCanvas.AddOrGetComponent<CanvasGroupFade>();
                canvGroup.alpha = 1;
                anim.enabled = false;
                anim.delay = 0.25f;
                anim.targetAlpha = 0;
                anim.fadeTime = 1f;
                anim.enabled = true;
                yield return new WaitForSeconds(anim.delay + anim.fadeTime);
                itemsCanvas.SetActive(false);
            }
            yield return base.PlayEndingAnimationRoutine();
        }

        /// <summary>
        /// Only logs; the wrong-answer path handles a timeout itself through CheckLevelTimeOut.
        /// </summary>
        void LevelTimedOut()
        {
            Debug.Log("TIMEOUT!");
        }


    }
}
