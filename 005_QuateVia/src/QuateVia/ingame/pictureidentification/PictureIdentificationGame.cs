/*
 * Runs a picture-matching exercise: each trial shows one picture and a row of answer buttons, and
 * the learner taps the one that matches. GenerateTrial takes the picture from the trial's MODEL
 * item and creates a button for every other item through the UI item factory. Each button's click
 * goes to ItemClicked, which passes it to the shared item behaviour. The answer layout is switched
 * on while the buttons are built and off once an answer is tapped or the trial is cancelled, and
 * the picture panel is hidden whenever a trial finishes.
 */
using QuateVia.levels;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame.pictureidentification;
using QuateVia.sound;
using QuateVia.ui;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.ingame.pictureidentification
{
    public class PictureIdentificationGame : BaseTrialGame
    {
        [Header("Picture Identification Game")]
        [SerializeField]
        private GameObject picturePanel;

        [SerializeField]
        private Image picture;

        [SerializeField]
        private RectTransform answerPanel;

        /// <summary>
        /// Found in Start among the answer panel's children. GenerateTrial switches it on, while
        /// ItemClicked and CancelTrial switch it off.
        /// </summary>
        private LayoutGroup answerLayout;

        /// <summary>
        /// The base item factory cast once in Start, since its ItemsGroup and CreateItem are needed
        /// on every trial.
        /// </summary>
        private UIItemFactory itemFactory;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            GameID gameId = LaunchConfig.Instance.gameID;
            // Only a launch aimed at this game tries the named test level. Any other launch, or a
            // missing level, falls through to the built-in content.
            if (gameId == GameID.PICTURE_IDENTIFICATION)
            {
                level = GameLevels.Instance.GetLevel("Testing:PictureIdentification", false);
            }
            if (level == null)
            {
                level = new GameLevel("PictureIdentification");
                level.settings.trialSettings.soundFolder = null;
                level.adaptationSettings.AddAdaptationParam(SoundAssemblyAdaptation.AdaptationParams.itemOccurs, 3);

                // Each "group:" starts a trial. Its MODEL line names the picture, the line with
                // target="true" is the right answer, and the other lines are distractors.
                level.AddContentRawData("group:");
                level.AddContentRawData("model image=\"worm\" itemType=\"MODEL\"");
                level.AddContentRawData("worm sound=\"mato\" target=\"true\"");
                level.AddContentRawData("bee text=\"bee\"");
                level.AddContentRawData("bird");
                level.AddContentRawData("group:");
                level.AddContentRawData("model image=\"tree\" itemType=\"MODEL\"");
                level.AddContentRawData("tree sound=\"puu\" target=\"true\"");
                level.AddContentRawData("true");
                level.AddContentRawData("trumpet");
            }
            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected override void Awake()
        {
            base.Awake();
            // Starts hidden and is shown by GenerateTrial only after the answer buttons are built.
            picturePanel.SetActive(false);
            trialBehaviour.trialEvents.TrialFinishedEvent += OnTrialFinished;
        }

        private void OnTrialFinished()
        {
            picturePanel.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            itemFactory = (UIItemFactory) trialItemFactory;
            answerLayout = answerPanel.GetComponentInChildren<LayoutGroup>();
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            List<TrialItem> items = activeTrial.Items;
            answerLayout.enabled = true;

            // Re-enables an items canvas that OnSetTrialItemsVisible may have switched off.
            Canvas itemsCanvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (itemsCanvas != null)
            {
                itemsCanvas.enabled = true;
            }

            bool playInstructions = false;
            List<TMP_Text> trialItems = new List<TMP_Text>(items.Count);
            foreach (TrialItem item in items)
            {
                item.FindImage(this.adaptation.levelSettings.trialSettings.imageFolder);
                // The MODEL item only supplies the picture and never becomes a button. Without an
                // image the picture is cleared and a warning is logged.
                if (item.itemType == ItemType.MODEL)
                {
                    if (string.IsNullOrEmpty(item.Image))
                    {
                        Debug.LogWarning("MODEL item should have image set!");
                        picture.sprite = null;
                    }
                    else
                    {
                        picture.sprite = ResourceList.Instance.GetSprite(item.Image);
                    }
                    continue;
                }

                // Set by the first target that has its own sound. The instruction then plays once,
                // after all buttons exist.
                if (!playInstructions && item.isTarget && item.HasItemSound)
                {
                    playInstructions = true;
                }

                UITrialObject itemObj = itemFactory.CreateItem(item) as UITrialObject;
                itemObj.GetComponent<CanvasGroup>().alpha = 1f;
                Button b = itemObj.GetComponentInChildren<Button>();
                // Removing old listeners first means a pooled button gets exactly one click
                // handler for this trial.
                b.onClick.RemoveAllListeners();
                // The lambda captures this iteration's itemObj, so each button reports its own
                // trial object.
                b.onClick.AddListener(() => ItemClicked(itemObj));
                itemObj.gameObject.StopPulseAnimation();

                // Only items with text take part in the text-size normalisation.
                if (!string.IsNullOrEmpty(item.RichText))
                { 
                    trialItems.Add(itemObj.text);
                }
            }

            // Rebuilds the layout first, so the text size normalisation works on the final button
            // sizes.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.answerPanel);
            ItemTextResizer.NormalizeTextSizeTMP(trialItems);
            answerPanel.gameObject.SetActive(true);
            picturePanel.SetActive(true);

            if (playInstructions)
            {
                SetTrialInstruction();
                PlayTrialInstruction(0f, null, false);
            }
            return items;
        }

        public void OnSetTrialItemsVisible(List<BaseTrialObject> items, bool visible)
        {
            Canvas itemsCanvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (itemsCanvas != null)
            {
                itemsCanvas.enabled = visible;
            }
        }

        // answer button script for the trial
        private void ItemClicked(UITrialObject trialObject)
        {
            BaseEvent e = new BaseEvent {sender = trialObject.gameObject};
            itemBehaviour.ItemClicked(e);
            // Plays the plain click sound only when no trial feedback is set up, because feedback
            // would otherwise play its own sound.
            if (!this.trialBehaviour.feedback.HasCorrectTrialFeedback && !this.trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                SoundEngine.Instance.PlayClickEffect();
            }
            // Stops the layout from moving the buttons once an answer is given.
            answerLayout.enabled = false;
        }

        protected override void CancelTrial()
        {
            base.CancelTrial();
            answerLayout.enabled = false;
        }
    }
}
