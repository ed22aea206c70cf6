/*
 * Runs a karaoke reading trial. A sentence is shown and each word is highlighted in time with its
 * recorded audio, then the text is hidden and a dialog or image question is shown. InitItemFactory
 * picks the dialog or image factory from the TrialType level parameter. GenerateTrial reads the
 * sentence, word timings and sound from the PREVIEW item and queues the sound. SoundStarted hands
 * the playing sound to Update, which moves the highlight whenever playback passes the next timing.
 * The instruction's end callback calls HideText, which swaps in the question view.
 */
namespace QuateVia.ingame.karaoke
{
    using QuateVia.adaptation;
    using QuateVia.ingame;
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using QuateVia.levels;
    using TMPro;
    using System.Globalization;
    using QuateVia.game;
    using QuateVia.ingame.flashlight;
    using QuateVia.sound;
    using QuateVia.game.Logging;

    public class Karaoke : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(TrialType))]
            TrialType,
            [Template(typeof(float))]
            ReadingSpeedValue
        }

        [SerializeField, Header("Karaoke")]
        private TMP_Text trialText;
        [SerializeField]
        private GameObject trialPanel;
        [SerializeField]
        private GameObject dialogContainer;
        [SerializeField]
        private TMP_Text dialogueText;
        [SerializeField]
        private GameObject imageSelection;
        [SerializeField]
        private TMP_Text imageText;

        [SerializeField, Header("Trial type")]
        private ItemFactory dialogTrials;
        [SerializeField]
        private ItemFactory imageTrials;

        public Color highlightColor = Color.cyan;
        private TrialType trialType;

        /// <summary>
        /// Playback times in seconds, from the PREVIEW item text; at index i is the time at which
        /// the highlight leaves word i for word i + 1.
        /// </summary>
        private float[] pauses;
        
        /// <summary>
        /// Index into the TextMeshPro word list of the word highlighted now.
        /// </summary>
        private int currentWord;
        private float nextPause;
        /// <summary>
        /// Set by SoundStarted and cleared by HideText; Update tracks words only while it is set.
        /// </summary>
        private QueuedSound trialSound;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            if (LaunchConfig.Instance.gameID == GameID.Testing)
            {
                level = GameLevels.Instance.GetLevel("Testing:KaraokeDialog", false);
            }

            if (level == null)
            {
                Debug.LogError("No test level for Karaoke!");
                return null;
            }

            ApplyFeedbackTestSettings(level);

            return level;
        }

        /// <summary>
        /// Activates only the chosen factory and takes the trial and item behaviours from that same
        /// object, so items, trial logic and click handling all belong to one trial type. Dialog is
        /// the default.
        /// </summary>
        protected override void InitItemFactory()
        {
            trialType = GetModuleParam(ModuleParams.TrialType, TrialType.Dialog);
            if (trialType == TrialType.Dialog)
            {
                dialogTrials.gameObject.SetActive(true);
                trialItemFactory = dialogTrials;
                _trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
            } else
            {
                imageTrials.gameObject.SetActive(true);
                trialItemFactory = imageTrials;
                _trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
            }
        }

        protected override void Update()
        {
            base.Update();
            // Runs at most one word step per frame, once playback passes nextPause. For "the cat
            // sat" with pauses 0.4,0.9, word 0 is lit first, then word 1 after 0.4 s and word 2
            // after 0.9 s.
            if (!Game.Exited && !Game.Paused && !levelEnded && trialSound != null && trialSound.playingSound.isPlaying &&
                trialSound.playingSound.position > nextPause)
            {
                // Set previous word color back to the text color
                SetWordColor(currentWord, trialText.color);
                currentWord++;
                // Set current color to highlight color
                SetWordColor(currentWord, highlightColor);
                trialText.UpdateVertexData();
                if (currentWord < pauses.Length)
                {
                    nextPause = pauses[currentWord];
                }
                else
                {
                    // After the last timing, the clip length becomes the threshold, so no further
                    // step happens while the clip plays.
                    nextPause = trialSound.clip.length;
                }
            }
        }

        /// <summary>
        /// Colors one word by writing the four vertex colors of each visible character, from the
        /// word's first character up to the next whitespace or the end of the text. Invisible
        /// characters such as spaces have no quad and are skipped. The change shows only after
        /// UpdateVertexData is called.
        /// </summary>
        private void SetWordColor(int currentWord, Color color)
        {
            TMP_TextInfo textInfo = trialText.textInfo;
            for (int c = textInfo.wordInfo[currentWord].firstCharacterIndex; c < textInfo.characterCount; c++)
            {
                if (Char.IsWhiteSpace(textInfo.characterInfo[c].character))
                {
                    break;  // Word has ended
                }
                TMP_CharacterInfo charInfo = textInfo.characterInfo[c];
                if (charInfo.isVisible)
                {
                    Color32[] colors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;
                    colors[charInfo.vertexIndex + 0] = color;
                    colors[charInfo.vertexIndex + 1] = color;
                    colors[charInfo.vertexIndex + 2] = color;
                    colors[charInfo.vertexIndex + 3] = color;
                }
            }
        }

        private void ResetTrial()
        {
            currentWord = 0;
            // Needs pauses to have at least one value, so it must run after GenerateTrial has
            // parsed them.
            nextPause = pauses[0];
        }

        /// <summary>
        /// Called by the sound engine when playback starts, so the first word is lit together with
        /// the audio instead of at queue time.
        /// </summary>
        private void SoundStarted(QueuedSound queuedSound)
        {
            trialSound = queuedSound;
            SetWordColor(currentWord, highlightColor);
            trialText.UpdateVertexData();
        }

        public override void PlayTrialInstruction(float delay = 0, SoundListener soundListener = null, bool automaticRepeat = false)
        {
            if (activeTrial != null && activeTrial.HasInstructions())
            {
                SoundListener wrappedListener = null;
                // The listener is wrapped to call HideText after the caller's listener; with full
                // logging the wrapper also logs start and end.
                if (GameSettings.logging.fullLogs)
                {
                    if (automaticRepeat)
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart, new LogEventParameter("automaticRepeat", true));
                    } else
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
                    }
                    wrappedListener = (queuedSound) =>
                    {
                        if (soundListener != null)
                        {
                            soundListener(queuedSound);
                        }
                        HideText();
                        // must call instance explicitly since this can be called when GameLogger has already been destroyed
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
                    };
                }
                else
                {
                    wrappedListener = (queuedSound) => { soundListener?.Invoke(queuedSound); HideText(); };
                }
                
                // Only the first instruction is loaded; a different count is logged but playback
                // still goes ahead.
                if (activeTrial.GetInstructionCount() != 1)
                {
                    Debug.LogError("Karaoke only supports one sound per trial");
                }
                AudioClip clip = BaseSoundEngine.LoadClip(activeTrial.GetInstructions()[0]);
                trialSoundEngine.QueueSound(clip, wrappedListener, SoundStarted, delay);
            } else if (soundListener != null)
            {
                soundListener(null);
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Hide already on the editor side (for ease of use) and then hide on runtime as well
            dialogContainer.SetActive(false);

            List<TrialItem> items = activeTrial.Items;
            for (int ct = 0; ct < items.Count; ct++)
            {
                TrialItem item = items[ct];

                if (item.itemType == ItemType.PREVIEW)
                {
                    // The PREVIEW text has the form "sentence|t1,t2,...": the part before the bar
                    // is shown, and the comma-separated part gives the word timings.
                    string[] textArr = item.RichText.Split('|');
                    trialText.text = textArr[0];

                    string[] pausesArr = textArr[1].Split(',');
                    pauses = new float[pausesArr.Length];

                    for (int i = 0; i < pausesArr.Length; i++)
                    {
                        // Fix the numbers so that they parse using context-independant \u002E unicode symbol as separator
                        pauses[i] = Single.Parse(pausesArr[i], CultureInfo.InvariantCulture.NumberFormat);
                    }

                    // Remove already linked level sound and replace with the real sound
                    activeTrial.RemoveSoundInstructions();
                    // The preset sound named by the PREVIEW item becomes the only instruction, so
                    // PlayTrialInstruction plays the sentence audio.
                    RandomSound sound = new RandomSound(item.presetSoundName);
                    activeTrial.AddSoundInstruction(sound);
                }
                else if (item.itemType == ItemType.MODEL)
                {
                    // The MODEL item holds the question text, shown in the dialog or the image
                    // view depending on the trial type.
                    if (trialType == TrialType.Dialog)
                    {
                        dialogueText.text = item.RichText;
                    } else
                    {
                        imageText.text = item.RichText;
                    }
                }
                else
                {
                    // Default items for dialog image selection
                    trialItemFactory.CreateItem(item);
                }
            }

            // Stays true while the sentence is shown; HideText clears it.
            trialBehaviour.trialAnimPlaying = true;
            trialPanel.SetActive(true);
            trialText.gameObject.SetActive(true);

            ResetTrial();
            // Passes no listener, so the wrapper set up in PlayTrialInstruction is what calls
            // HideText.
            PlayTrialInstruction(0.5f, null);
            return items;
        }

        /// <summary>
        /// Ends the reading phase. Clearing trialSound stops Update from moving the highlight, and
        /// the sentence panel gives way to the dialog or image selection for the answer.
        /// </summary>
        private void HideText()
        {
            trialSound = null;
            if (GameSettings.logging.fullLogs)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
            }
            
            // Hide text and setup image selection
            trialPanel.SetActive(false);
            trialText.gameObject.SetActive(false);
            trialBehaviour.trialAnimPlaying = false;

            if (trialType == TrialType.Dialog)
            {
                dialogContainer.SetActive(true);
            } else
            {
                imageSelection.SetActive(true);
            }
        }
    }
}
