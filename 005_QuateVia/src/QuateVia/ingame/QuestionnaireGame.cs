/*
 * Runs a true-or-false questionnaire in which each trial shows one sentence, taken from the
 * trial's MODEL item, and puts the next two items on the true and false buttons. Start applies the
 * optional character spacing, starts the level, subscribes to pause events and to menu entry, and
 * wires both buttons to the item behaviour. While the game is paused, the question and the level
 * instruction text are hidden, then brought back to the visibility they had before.
 * trialAnimPlaying stays set from trial generation until the trial instruction sound ends.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame
{
    public class QuestionnaireGame : BaseTrialGame
    {
        /// <summary>
        /// Optional level parameters: a character spacing for the question texts and a flag for
        /// pausing the time-out timer outside an active trial.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(float))]
            textCharacterSpacing,
            [Template(typeof(bool))]
            pauseTimeOutTimerWhenTrialIsNotActive
        }

        [HeaderAttribute("QuestionnaireGame")]
        [SerializeField] private TextMeshProUGUI questionText;

        public GameObject question;
        public GameObject trueButton;
        public GameObject falseButton;

        /// <summary>
        /// Visibility saved when a pause begins, so resuming restores it instead of always showing
        /// the objects.
        /// </summary>
        private bool questionActivityBeforePause;
        private bool instructionTextActivityBeforePause;

        #region Accessors

        public bool PauseTimeOutTimerWhenTrialIsNotActive { get; private set; }

        /// <summary>
        /// Null or empty input is stored as a single space, so the text field is never left empty.
        /// </summary>
        public string QuestionText
        {
            get { return questionText.text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    questionText.text = " ";
                else
                    questionText.text = value;
            }
        }

        #endregion //Accessors

        /// <summary>
        /// Test level of four groups, each a MODEL sentence followed by answer items with one
        /// marked as target. One group has a single answer, which leaves the false button hidden.
        /// The level starts with one practice trial.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel retLevel = new GameLevel("FluencyTest");
            retLevel.settings.instructionSettings.instructionsText = "Lue lause ja vastaa, onko lause totta vai ei. Yritä saada mahdollisimman monta oikeaa vastausta ennen kuin aika loppuu!";
            retLevel.settings.adaptationSettings.practiceTrialsInBeginning = 1;

            retLevel.contentRawData.Add("group:");
            retLevel.contentRawData.Add("\"Maitoa voi juoda.\" itemType=\"MODEL\"");
            retLevel.contentRawData.Add("Oikein. target=\"true\" sound=\"\"");
            retLevel.contentRawData.Add("Väärin.");

            retLevel.contentRawData.Add("group:");
            retLevel.contentRawData.Add("\"Pallo on pyöreä.\" itemType=\"MODEL\"");
            retLevel.contentRawData.Add("Oikein. target=\"true\" sound=\"\"");
            retLevel.contentRawData.Add("Väärin.");

            retLevel.contentRawData.Add("group:");
            retLevel.contentRawData.Add("\"Väliaika.\" itemType=\"MODEL\"");
            retLevel.contentRawData.Add("Jatketaan... image=\"-\" target=\"true\" sound=\"\"");

            retLevel.contentRawData.Add("group:");
            retLevel.contentRawData.Add("\"Neliö on pyöreä.\" itemType=\"MODEL\"");
            retLevel.contentRawData.Add("Oikein.");
            retLevel.contentRawData.Add("Väärin. target=\"true\" sound=\"\"");

            ApplyFeedbackTestSettings(retLevel);
            return retLevel;
        }

        protected override void Start()
        {
            base.Start();

            // Removed again in OnDestroy.
            Game.Instance.PauseEvent += HandlePauseEvent;

            var textSpacing = this.GetModuleParam(ModuleParams.textCharacterSpacing, 0f);
            // Spacing is applied only when positive, and to inactive child texts as well; the
            // default of 0 leaves the existing spacing.
            if (textSpacing > 0f)
            {
                // apply the text spacing to the children of the 'question' gameobject
                foreach (var text in question.GetComponentsInChildren<TextMeshProUGUI>(true))
                {
                    text.characterSpacing = textSpacing;
                }
            }

            this.PauseTimeOutTimerWhenTrialIsNotActive = this.GetModuleParam(ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);

            UseTemplateBackground();
            PlayLevelInstructionsAndStartTrial(0.2f);

            // Adds key input to the level instructions menu each time a menu is entered.
            MenuManager.Instance.OnEnteringMenusListener += AddKeyInputToLevelInstructions;

            trueButton.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            falseButton.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);

            trueButton.AddComponent<ItemHolder>();
            falseButton.AddComponent<ItemHolder>();
        }

        /// <summary>
        /// Called for every menu entered, but only menus with a LevelInstructions component get
        /// Return and Space as keys on their child named PlayButton. If no PlayButton child exists,
        /// Find returns null and the next line throws.
        /// </summary>
        public void AddKeyInputToLevelInstructions(GameObject menu)
        {
            var levelInstructions = menu.GetComponent<LevelInstructions>();
            
            if (levelInstructions != null)
            {
                // 'play' is the 'ok' button
                var okButton = menu.transform.Find("PlayButton");
                var keyInput = okButton.gameObject.AddComponent<QuestionnaireButtonKeyInput>();
                keyInput.keys = new KeyCode[] { KeyCode.Return, KeyCode.Space };
            }
        }

        protected override void OnDestroy()
        {
            // Game.Instance can already be gone during teardown, hence the check.
            if (Game.Instance != null)
            {
                Game.Instance.PauseEvent -= HandlePauseEvent;
            }

            if (MenuManager.Instance != null)
            {
                MenuManager.Instance.OnEnteringMenusListener -= AddKeyInputToLevelInstructions;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// For example, a question that was hidden when the pause began stays hidden on resume. The
        /// pause cause is not used.
        /// </summary>
        private void HandlePauseEvent(bool pauseStatus, PauseCause cause)
        {
            if (question != null)
            {
                if (pauseStatus)
                {
                    questionActivityBeforePause = question.activeSelf;
                    question.SetActive(!pauseStatus);
                }
                else
                {
                    question.SetActive(questionActivityBeforePause);
                }
            }

            if (levelInstructionsText != null)
            {
                if (pauseStatus)
                {
                    instructionTextActivityBeforePause = levelInstructionsText.activeSelf;
                    levelInstructionsText.SetActive(!pauseStatus);
                }
                else
                {
                    levelInstructionsText.SetActive(instructionTextActivityBeforePause);
                }
            }
        }

        /// <summary>
        /// Left empty, so the call in GenerateTrial and any other call to it do nothing in this
        /// game.
        /// </summary>
        internal protected override void SetTrialInstruction()
        {
        }

        internal protected override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            question.SetActive(true);

            // Reset first, so a trial without a MODEL item shows a single space rather than the
            // previous question.
            QuestionText = null;
            foreach (var item in activeTrial.Items)
            {
                if (item.itemType == ItemType.MODEL)
                {
                    QuestionText = item.RichText;
                    break;
                }
            }
            questionText.enabled = true;

            // reset buttons
            var buttons = new GameObject[] { trueButton, falseButton };
            int itemIndex = 0;
            // Non-MODEL items are dealt out in order, first to the true button and then to the
            // false button. With items MODEL, A, B the true button gets A and the false button
            // gets B; with only MODEL, A the false button gets null and is hidden.
            for (int i = 0; i < buttons.Length; i++)
            {
                // skip any MODEL items
                while (itemIndex < activeTrial.Items.Count && activeTrial.Items[itemIndex].itemType == ItemType.MODEL)
                {
                    itemIndex++;
                }

                var item = itemIndex < activeTrial.Items.Count ? activeTrial.Items[itemIndex++] : null;

                buttons[i].SetActive(item != null);
                SetItem(buttons[i], item);

                if (item != null)
                {
                    trialItemFactory.SetTrialItemParent(buttons[i].transform, true, true);
                }
                buttons[i].gameObject.SetClickable(true);
            }

            // Stays set until the trial instruction sound ends; the item behaviour also clears it
            // after showing the answers.
            trialBehaviour.trialAnimPlaying = true;

            SoundListener endListener = (QueuedSound sound) =>
            {
                trialBehaviour.trialAnimPlaying = false;
            };
            PlayTrialInstruction(0, endListener);

            return activeTrial.Items;
        }

        /// <summary>
        /// Resets the button's questionnaire object and gives it the item; a null item leaves it
        /// deactivated.
        /// </summary>
        private void SetItem(GameObject button, TrialItem item)
        {
            TrialQuestionnaireObject trialobject = button.GetComponent<TrialQuestionnaireObject>();

            trialobject.ResetTrialObject();
            trialobject.Item = item;
            trialobject.ItemState = (item != null ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DEACTIVATED);
        }
    }
}
