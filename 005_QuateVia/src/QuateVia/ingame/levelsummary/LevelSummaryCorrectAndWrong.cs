/*
 * Runs the animated end-of-level screen: the panel slides in, counts wrong answers and then
 * correct answers up on two sliders with ticking sounds, drops coin objects in step with the
 * correct count, and finally shows a close button. ShowSummaryRoutine builds candidate
 * LevelFeedback entries from the result stats and the player's alerts and logs, picks one using
 * the saved history of shown feedback IDs, then waits until the screen is closed. Update drives
 * the phase machine, which the routine starts by setting the phase to start, and PlaySound queues
 * the chosen feedback's sounds once the panel has arrived. Closing sets okPressed, which lets the
 * routine slide the panel away and destroy it.
 */
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.sound;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.levelsummary
{
    public class LevelSummaryCorrectAndWrong : LevelSummaryBase
    {
        /// <summary>
        /// Phases advance in the order start, wrongAnswers (skipped when there are none),
        /// correctAnswers, feedback, end. While the phase is notstarted, Update does nothing.
        /// </summary>
        enum LevelSummaryPhase { notstarted, start, correctAnswers, wrongAnswers, feedback, end }

        [SerializeField] private TMP_Text coinsText;
        [SerializeField] private TMP_Text passedText;
        [SerializeField] private GameObject coinsHolder;
        [SerializeField] private TMP_Text correctCountText;
        [SerializeField] private TMP_Text wrongCountText;
        [SerializeField] private GameObject dropCoinModel;
        [SerializeField] private SoundSet landingSounds;
        [SerializeField] private AudioClip wrongSound;
        [SerializeField] private AudioClip correctSound;
        [SerializeField] private AudioClip fanfareSoundEnd;
        [SerializeField] private GameObject endButton;
        [SerializeField] private GameObject ReplayButton;
        int maxCoins;
        float timer;
        /// <summary>
        /// Set only by ClosePressed or Ctrl+T and never cleared. The summary routine polls it, so
        /// each instance closes once.
        /// </summary>
        bool okPressed = false;

        public Slider correctSlider;
        public Slider wrongSlider;
        private LevelSummaryPhase phase = LevelSummaryPhase.notstarted;
        private int correctCount;
        private int wrongCount;
        /// <summary>
        /// Number of coin objects already spawned. Update spawns more until this matches the
        /// displayed coin count.
        /// </summary>
        private int dropCoinCount;

        /// <summary>
        /// Last whole slider value that played a tick, plus the current pitch. The pitch changes by
        /// 5% per tick: down for wrong answers, up for correct ones.
        /// </summary>
        private int wrongSoundCount = 0;
        private float wrongSoundPitch;
        /// <summary>
        /// SmoothDamp velocity shared by the slide-in in Update and the slide-out in Hide. Both
        /// reset it before moving.
        /// </summary>
        private Vector3 moveInVelocity;

        private int correctSoundCount = 0;
        private float correctSoundPitch;

        private LevelFeedback selectedFeedback;

        /// <summary>
        /// Escape goes to the same handler as the close button, so it only takes effect once the
        /// end button is visible.
        /// </summary>
        private bool OnEscPressed() {
            ClosePressed();
            return true;
        }

        private void OnEnable() {
            GInput.OnEscapePressedEvent += OnEscPressed;
        }
        private void OnDisable() {
            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        public override IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats) {
            // Starts one parent height above its resting position, so the start phase can slide it
            // down to the origin.
            transform.localPosition = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
            moveInVelocity = Vector3.zero;
            endButton.SetActive(false);
            correctSlider.value = 0f;
            wrongSlider.value = 0f;
            correctCountText.text = "0";
            wrongCountText.text = "0";
            dropCoinCount = 0;

            correctCount = resultStats.answersCorrect;
            wrongCount = resultStats.answersWrong;
            // Both sliders use the total answer count as their maximum, so their fill lengths are
            // comparable.
            correctSlider.maxValue = correctCount + wrongCount;
            wrongSlider.maxValue = correctCount + wrongCount;

            timer = 0;
            wrongSoundCount = 0;
            wrongSoundPitch = 1;
            correctSoundCount = 0;
            correctSoundPitch = 1;
            phase = LevelSummaryPhase.start;

            dropCoinModel.SetActive(false);
            ReplayButton.SetActive(false);

            // AddFeedbacks appends to this list, so the list must exist first. LevelDone is always
            // added, so the list is never empty after the call.
            if (resultStats.feedback == null) {
                resultStats.feedback = new List<LevelFeedback>();
            }
            AddFeedbacks(resultStats);
            selectedFeedback = null;

            // Select the first that has not been shown for enough time
            resultStats.feedback.Sort((a, b) => (int)b.importance - (int)a.importance);
            // The list was just sorted with Critical entries first. feedbacks holds every feedback
            // ID shown so far, oldest first, read from the player's saved progress.
            List<int> feedbacks = new List<int>();
            if (PlayerHandler.CurrentPlayer != null) {
                feedbacks = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.shownLevelFeedback, feedbacks);
            }
            foreach (LevelFeedback feedback in resultStats.feedback) {
                // Only the last showInterval history entries are searched, and show becomes true
                // when the ID is among them, which rules the entry out. Example: with history [1,
                // 3, 2] and showInterval 2, the IDs 3 and 2 are checked, so LevelDone (1) is
                // eligible. With showInterval 0 the loop runs zero times and the entry is always
                // eligible.
                int feedbackIndex = Mathf.Max(0, feedbacks.Count - feedback.showInterval);
                bool show = false;
                for (int i = feedbacks.Count-1; i >= feedbackIndex; i--) {
                    if (feedbacks[i] == (int)feedback.id) {
                        show = true;
                    }
                }
                if (!show) {
                    selectedFeedback = feedback;
                    break;
                }
            }
            // If every candidate was shown recently, the most important one is used anyway.
            if (selectedFeedback == null) {
                selectedFeedback = resultStats.feedback[0];
            }
            // The chosen ID is appended to the history and saved, so later summaries count it
            // against its interval.
            if (selectedFeedback != null) {
                if (PlayerHandler.CurrentPlayer != null) {
                    feedbacks.Add((int)selectedFeedback.id);
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.shownLevelFeedback, feedbacks, DataChangeImportance.Normal);
                }
                // A feedback's texts are joined with single spaces, for example a praise word
                // followed by the level-done sentence.
                string text = "";
                for (int i = 0; i < selectedFeedback.texts.Count; i++) {
                    if (i > 0) {
                        text += " ";
                    }
                    text += selectedFeedback.texts[i];
                }
                passedText.text = text;
            } else {
                passedText.text = Language.Get("level_passed");
                Debug.LogError("No feedback, shouldn't happen");
            }

            // In upper-case letter mode the whole message is converted to upper case using
            // invariant culture rules.
            if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.Upper) {
                passedText.text = passedText.text.ToUpperInvariant();
            }

            coinsText.text = "0";
            // maxCoins is the value the coin counter in Update reaches when the correct slider is
            // full.
            maxCoins = resultStats.rewardCoins;
            coinsHolder.SetActive(true);
            // Polls until the screen is closed while Update runs the animation.
            while (!okPressed) {
                yield return new WaitForSeconds(0.25f);
            }

            // Hide runs on its own and destroys this object. This routine ends after half a
            // second, while the slide-out may still be running.
            StartCoroutine(Hide());
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Slides the panel back above the parent with SmoothDamp until it is within 0.1 units
        /// (squared distance 0.01), then destroys the GameObject.
        /// </summary>
        private IEnumerator Hide() {
            var target = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
            moveInVelocity = Vector3.zero;
            while ((transform.localPosition - target).sqrMagnitude > 0.01f) {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
                yield return null;
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Builds every candidate feedback for this level. Later selection depends on importance
        /// and showInterval, not on the order in which entries are added.
        /// </summary>
        private static void AddFeedbacks(LevelResultStats resultStats) {
            LevelFeedback levelDoneFeedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.LevelDone, 1);
            levelDoneFeedback.importance = LevelFeedback.LevelFeedbackImportance.Trivial;
            levelDoneFeedback.AddGenericGood();
            levelDoneFeedback.AddText(Language.Get("feedback_levelDone"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "leveldone"));
            resultStats.feedback.Add(levelDoneFeedback);

            // Share of correct answers from 0 to 1. For example, 13 correct and 7 wrong gives
            // 0.65, which is not below the threshold. With no answers the result is NaN, and every
            // comparison with it below is false.
            float correctPercentage = ((float)resultStats.answersCorrect / (resultStats.answersCorrect + resultStats.answersWrong));
            float speedThres = 2.5f;
            float correctPercentageThres = 0.65f;
            // NoRush is added for more than one speed click, or for low accuracy with a median
            // answer time under 2.5.
            if (resultStats.speedClickedCount > 1 || (correctPercentage < correctPercentageThres && resultStats.medianAnswerTime < speedThres)) {
                LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.NoRush, 2);
                feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                feedback.AddText(Language.Get("feedback_noRush"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "norush"));
                resultStats.feedback.Add(feedback);
            }

            // Low accuracy with a median above 2.5 is compared against the previous mini log. A
            // median of exactly 2.5 matches neither speed test.
            if (correctPercentage < correctPercentageThres && resultStats.medianAnswerTime > speedThres) {
                // Defaults to 1, so without a player or with fewer than two logs the level can
                // never count as better, and PracticeMakesPerfect is chosen.
                float previous = 1;
                if (PlayerHandler.CurrentPlayer != null) {
                    List<ProtoMiniLog> miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
                    if (miniLogs.Count > 1) {
                        // Takes the second-to-last entry in the player's mini logs, the one before
                        // the most recent.
                        ProtoMiniLog previousLog = miniLogs[miniLogs.Count - 2];
                        previous = (float)previousLog.GetCorrectTrialCount() / previousLog.trials.Count;
                    }
                }
                if (correctPercentage > previous) {
                    // An interval of 0 means the shown history never holds this message back.
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.BetterThanLastTime, 0);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    feedback.AddGenericGood();
                    feedback.AddText(Language.Get("feedback_betterThanLastTime"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "better_than_last"));
                    resultStats.feedback.Add(feedback);
                } else {
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.PracticeMakesPerfect, 1);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Trivial;
                    feedback.AddGenericGood();
                    feedback.AddText(Language.Get("feedback_practiceMakesPerfect"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "practice_makes_perfect"));
                    resultStats.feedback.Add(feedback);
                }
            }

            // The alert-based checks need a current player. The letter-mistake check runs for both
            // alert types.
            if (PlayerHandler.CurrentPlayer != null) {
                HandleLetterMistakeAlert("letterMistakes", resultStats);
                HandleLetterMistakeAlert("letterMistakesLower", resultStats);
                if (MadeReverseMistakeInLastLevel(resultStats)) {
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.ReverseReading, 1);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("reverseReading");
                    // An alert level above 10 raises this feedback to Critical, which puts it
                    // first after sorting.
                    if (alert != null && (int)alert.AlertLevel > 10) {
                        feedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
                    }
                    feedback.AddText(Language.Get("feedback_reverseReading"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "reversereading"));
                    resultStats.feedback.Add(feedback);
                }
                if (MadeDurationMistakeInLastLevel(resultStats)) {
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.Duration, 1);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("doubleLetter");
                    if (alert != null && (int)alert.AlertLevel > 10) {
                        feedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
                    }
                    feedback.AddText(Language.Get("feedback_duration"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "duration"));
                    resultStats.feedback.Add(feedback);
                }
            }
        }

        /// <summary>
        /// True when any wrong, answered trial in this level's log is a double-letter distractor of
        /// its target, as judged by FinnishWordDistractorGenerator.
        /// </summary>
        private static bool MadeDurationMistakeInLastLevel(LevelResultStats resultStats) {
            foreach (ProtoMiniLogTrial trial in resultStats.log.trials) {
                if (!trial.answerWasCorrect && trial.answer != null && FinnishWordDistractorGenerator.isDoubleLetterDistractor(trial.target, trial.answer)) {
                    return true;
                }
            }
            return false;
        }

        private static void HandleLetterMistakeAlert(string type, LevelResultStats resultStats) {
            // Skipped if a LetterMistake entry already exists, so the second alert type only
            // contributes when the first added nothing.
            if (!resultStats.HasFeedback(LevelFeedback.LevelFeedbackID.LetterMistake)) {
                Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert(type);
                if (alert != null) {
                    LetterMistakesAlert letterMistakes = alert as LetterMistakesAlert;
                    // Each recorded letter pair that appears in this level's wrong trials adds its
                    // own LetterMistake entry.
                    for (int i = 0; i < letterMistakes.Mistakes.Count; i++) {
                        string letter = letterMistakes.Mistakes[i].letter;
                        string mistake = letterMistakes.Mistakes[i].mistake;
                        if (MadeMistakeInLastLevel(letter, resultStats) || MadeMistakeInLastLevel(mistake, resultStats)) {
                            LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.LetterMistake, 2);
                            feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                            if ((int)alert.AlertLevel > 10) {
                                feedback.importance = LevelFeedback.LevelFeedbackImportance.Critical;
                            }
                            // The localized format string receives the letter as argument 0 and
                            // the mistaken letter as argument 1.
                            feedback.AddText(String.Format(Language.Get("feedback_letterMistake"), letter, mistake), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake0"));
                            // The sounds list ends with five entries for this single text: opening
                            // phrase, letter, middle phrase, mistaken letter and closing phrase.
                            // As a result, sounds and texts no longer pair by index here.
                            feedback.sounds.Add(TrialItem.FindItemSound(letter));
                            feedback.sounds.Add(ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake1"));
                            feedback.sounds.Add(TrialItem.FindItemSound(mistake));
                            feedback.sounds.Add(ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "lettermistake2"));
                            resultStats.feedback.Add(feedback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any wrong, answered trial has an answer that
        /// ReverseReadingAlertProcessor.IsReversedAnswer treats as its target reversed.
        /// </summary>
        private static bool MadeReverseMistakeInLastLevel(LevelResultStats resultStats) {
            foreach (ProtoMiniLogTrial trial in resultStats.log.trials) {
                if (!trial.answerWasCorrect && trial.answer != null && ReverseReadingAlertProcessor.IsReversedAnswer(trial.target, trial.answer)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares whole strings: a wrong trial counts if its target or its answer equals the
        /// letter exactly. Trials with no answer are ignored.
        /// </summary>
        private static bool MadeMistakeInLastLevel(string letter, LevelResultStats resultStats) {
            foreach (ProtoMiniLogTrial trial in resultStats.log.trials) {
                if (!trial.answerWasCorrect && trial.answer != null) {
                    if (trial.target == letter || trial.answer == letter) {
                        return true;
                    }
                }
            }
            return false;
        }

        void Update() {
            // Ctrl+T sets okPressed directly, closing the screen without waiting for the end
            // button.
            if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl)) {
                if (GInput.GetKeyDown(KeyCode.T)) {
                    okPressed = true;
                }
            }
            // Slider fill speed, in units per second, grows with the answer count so that long
            // levels do not take proportionally longer. For example, 8 answers give 2 per second
            // and 24 give 4.
            float delta = 1 + (correctCount + wrongCount) * 0.125f;
            switch (phase) {
                // Until ShowSummaryRoutine sets the phase, Update returns here and also skips the
                // coin code below.
                case (LevelSummaryPhase.notstarted):
                    return;
                case (LevelSummaryPhase.start):
                    timer += Time.deltaTime;
                    var target = new Vector3(0, 0, 0);
                    transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
                    // Once the panel is within about 0.03 units of the origin (squared 0.001),
                    // counting starts and the feedback sounds are queued.
                    if ((transform.localPosition - target).sqrMagnitude < 0.001f) {
                        timer = 0;
                        if (wrongCount > 0) {
                            phase = LevelSummaryPhase.wrongAnswers;
                        } else {
                            phase = LevelSummaryPhase.correctAnswers;
                        }
                        PlaySound();
                    }
                    break;
                case (LevelSummaryPhase.wrongAnswers):
                    // Each frame the slider grows and is clamped to the count. After a one-second
                    // pause at the count, the phase moves on.
                    if (wrongSlider.value < wrongCount) {
                        wrongSlider.value += Time.deltaTime * delta;
                    }
                    if (wrongSlider.value > wrongCount){
                        wrongSlider.value = wrongCount;
                    }
                    if (wrongSlider.value >= wrongCount) {
                        timer += Time.deltaTime;
                        if (timer > 1f) {
                            timer = 0;
                            phase = LevelSummaryPhase.correctAnswers;
                        }
                    }
                    // A tick plays whenever the slider's whole value rises. A single large frame
                    // step that crosses several values plays only one tick.
                    if (wrongSoundCount < (int)wrongSlider.value) {
                        wrongSoundCount = (int)wrongSlider.value;
                        wrongSoundPitch *= 0.95f;
                        SoundEngine.Instance.Play(wrongSound, 0.15f, wrongSoundPitch);
                    }
                    wrongCountText.SetText("{0}", (int)wrongSlider.value);
                    break;
                case (LevelSummaryPhase.correctAnswers):
                    // Same fill, clamp and pause as for wrong answers. With zero correct answers
                    // the slider is already full, so only the one-second pause remains.
                    if (correctSlider.value < correctCount) {
                        correctSlider.value += Time.deltaTime * delta;
                    }
                    if (correctSlider.value > correctCount) {
                        correctSlider.value = correctCount;
                    }
                    if (correctSlider.value >= correctCount) {
                        timer += Time.deltaTime;
                        if (timer > 1f) {
                            timer = 0;
                            phase = LevelSummaryPhase.feedback;
                        }
                    }
                    if (correctSoundCount < (int)correctSlider.value) {
                        correctSoundCount = (int)correctSlider.value;
                        correctSoundPitch *= 1.05f;
                        SoundEngine.Instance.Play(correctSound, 0.15f, correctSoundPitch);
                    }
                    correctCountText.SetText("{0}", (int)correctSlider.value);
                    break;
                // Lasts one frame: plays the optional fanfare and shows the end button, which
                // makes closing possible.
                case (LevelSummaryPhase.feedback):
                    if (fanfareSoundEnd != null) {
                        SoundEngine.Instance.Play(fanfareSoundEnd, 1f, 1);
                    }
                    phase = LevelSummaryPhase.end;
                    endButton.SetActive(true);
                    break;
            }

            // The coins shown follow the correct slider's fill. For example, 10 correct answers, 5
            // coins and a slider at 4 give (int)(0.4 * 5) = 2. With no correct answers the count
            // stays 0.
            int showCoins = correctCount > 0 ? Mathf.Min((int)(correctSlider.value / correctCount * maxCoins), maxCoins) : 0;
            coinsText.SetText("{0}", showCoins);

            // Spawns one falling copy of the template coin for each newly shown coin, with random
            // spin and offset, and plays a landing sound half a second later.
            while (dropCoinCount < showCoins) {
                GameObject coin = Instantiate(dropCoinModel);
                // World position is kept when reparenting. The copy is then placed next to the
                // template coin, which stays hidden.
                coin.transform.SetParent(dropCoinModel.transform.parent, true);
                coin.transform.position = dropCoinModel.transform.position + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), 0, 0);
                coin.transform.localScale = dropCoinModel.transform.localScale;
                coin.transform.rotation = UnityEngine.Random.rotation;
                coin.GetComponent<Rigidbody>().angularVelocity = new Vector3(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f));

                coin.SetActive(true);
                StartCoroutine(PlayCoinSound(0.5f));

                dropCoinCount++;
            }
        }

        IEnumerator PlayCoinSound(float delay) {
            yield return new WaitForSeconds(delay);
            SoundEngine.Instance.Play(landingSounds, 0.15f, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        public void ReplaySound() {
            // Replays only when the sound queue is empty, so repeated taps do not stack the
            // message.
            if (SoundEngine.Instance.IsQueueEmpty()) {
                PlaySound();
            }
        }

        private void PlaySound() {
            // The callback shows the replay button once the sounds have played, and the null check
            // covers a panel that has been destroyed by then. Load errors are logged so the
            // animation continues.
            if (selectedFeedback.sounds.Count > 0) {
                try {
                    SoundEngine.Instance.LoadAndQueueSounds(selectedFeedback.sounds, (s) => { if (ReplayButton != null) { ReplayButton.SetActive(true); } }, null, 0, 0.1f);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        public void ClosePressed() {
            // Ignored until the end phase has shown the end button. Hiding the button makes any
            // later press do nothing.
            if (endButton.activeInHierarchy) {
                okPressed = true;
                endButton.SetActive(false);
            }
        }
    }
}
