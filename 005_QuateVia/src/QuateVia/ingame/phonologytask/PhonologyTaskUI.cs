/*
 * Runs the phonology trial screen: it lays out the current trial's items, plays each word
 * preview's audio in turn, then takes the player's answer. GenerateTrial builds the items and
 * starts the instruction sound. When that sound ends, TrialInstructionPlayed starts
 * PlayItemSequence, which lights and plays each sound preview. After the sequence, ItemClicked
 * either replays a preview (SameOrDifferent) or selects one for the done button (SelectOddOneOut).
 * Answers reach itemBehaviour through HandleItemClick. Loaded clips and sprites are cached by name
 * in dictionaries that last across trials.
 */
namespace QuateVia.ingame.phonologytask
{
    using QuateVia.adaptation;
    using QuateVia.game;
    using QuateVia.ingame;
    using QuateVia.levels;
    using QuateVia.sound;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.UI.Extensions;

    public class PhonologyTaskUI : BaseTrialGame
    {
        public enum TaskType
        {
            SameOrDifferent,
            SelectOddOneOut
        }

        /// <summary>
        /// Level-configurable options; Start reads both through GetModuleParam, so the current
        /// field values act as defaults: SameOrDifferent for taskType and true for
        /// clickablePreviews.
        /// </summary>
        public enum ModuleParams
        {
            [QuateVia.Template(typeof(TaskType))]
            taskType,
            [QuateVia.Template(typeof(bool))]
            clickablePreviews
        }

        [SerializeField, Header("Phonology Task UI")]
        private RectTransform itemPanel;
        [SerializeField]
        private RectTransform answerPanel;
        [SerializeField]
        private GameObject doneButton;
        [SerializeField]
        private RectTransform selectionRect;

        [SerializeField, Header("Preview button colors")]
        private ColorBlock previewButtonColors;

        private bool clickablePreviews = true;
        /// <summary>
        /// Colors taken from the item prefab's button in Start; answer buttons get them back
        /// because pooled objects may still carry previewButtonColors from an earlier trial.
        /// </summary>
        private ColorBlock defaultButtonColors;

        [SerializeField, Header("Default icons")]
        private Sprite correctSprite;
        [SerializeField]
        private Sprite wrongSprite;
        /// <summary>
        /// Sprite cache keyed by image name; it is created lazily on the first image that is
        /// neither CORRECT nor WRONG.
        /// </summary>
        private Dictionary<string, Sprite> spriteMap;

        private TaskType taskType;
        private UIItemFactory itemFactory;
        private UITrialObject selectedItem;
        /// <summary>
        /// Clips keyed by item name, so two items with the same name share one loaded clip list; in
        /// the inline test level the second "kissa" reuses the clips of the first.
        /// </summary>
        private Dictionary<string, List<AudioClip>> audioClipMap = new Dictionary<string, List<AudioClip>>();

        /// <summary>
        /// Previews that get sound setup, in trial order; PlayItemSequence walks this list.
        /// </summary>
        private List<UITrialObject> soundItems = new List<UITrialObject>();
        /// <summary>
        /// Every object created for the current trial; OnTrialFinished returns these to the pool
        /// holder.
        /// </summary>
        private List<UITrialObject> itemObjects = new List<UITrialObject>();
        /// <summary>
        /// True from GenerateTrial until PlayItemSequence has gone through every preview; while it
        /// is set, odd-one-out selection is ignored.
        /// </summary>
        private bool trialSequencePlaying;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            if (LaunchConfig.Instance.gameID == GameID.Testing)
            {
                level = GameLevels.Instance.GetLevel("Testing:SelectOddOneOut", true);
            }
            // Fallback level built in code: "group:" starts a trial group, and each later line is
            // an item name followed by key="value" attributes. PREVIEW items are the spoken words,
            // CORRECT/WRONG images map to the built-in sprites, and target="true" marks the
            // expected answer.
            if (level == null)
            {
                level = new GameLevel("SameOrDifferent");
                level.contentRawData.Add("group:");
                level.contentRawData.Add("kiulu sound=\"kiulu\" image=\"graphics/colours/col_circle_blue\" itemType=\"PREVIEW\"");
                level.contentRawData.Add("kirsikka sound=\"kirsikka\"  image=\"graphics/colours/col_circle_red\" itemType=\"PREVIEW\"");
                level.contentRawData.Add("astronautti  image=\"graphics/colours/col_circle_yellow\" itemType=\"PREVIEW\"");
                level.contentRawData.Add("correct image=\"CORRECT\" text=\"Kyllä, sanat ovat samanlaiset.\"");
                level.contentRawData.Add("wrong image=\"WRONG\" text=\"Ei, sanat ovat erilaiset.\" target=\"true\"\n");
                level.contentRawData.Add("group:");
                level.contentRawData.Add("kissa sound=\"kissa\" text=\"\" image=\"graphics/colours/col_circle_blue\" itemType=\"PREVIEW\"");
                level.contentRawData.Add("kissa sound=\"kissa\" text=\"\" image=\"graphics/colours/col_circle_red\" itemType=\"PREVIEW\"");
                level.contentRawData.Add("correct image=\"CORRECT\" text=\"Juu\" target=\"true\"");
                level.contentRawData.Add("wrong image=\"WRONG\" text=\"Ehei\"");
                level.settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
            }
            ApplyFeedbackTestSettings(level);
            return level;
        }


        protected override void Start()
        {
            base.Start();
            taskType = GetModuleParam(ModuleParams.taskType, taskType);
            clickablePreviews = GetModuleParam(ModuleParams.clickablePreviews, clickablePreviews);
            itemFactory = trialItemFactory as UIItemFactory;
            defaultButtonColors = itemFactory.ItemPrefab.GetComponent<Button>().colors;
            // Removes placeholder children left in the panels. The loop counts down because
            // DestroyImmediate removes a child at once, which would shift the indices of the
            // children after it.
            for (int i = itemPanel.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(itemPanel.GetChild(i).gameObject);
            }
            for (int i = answerPanel.childCount - 1; i >= 0; i--)
            {
                // The done button lives in the answer panel and must survive the cleanup.
                if (answerPanel.GetChild(i).gameObject != doneButton)
                {
                    DestroyImmediate(answerPanel.GetChild(i).gameObject);
                }
            }
            doneButton.SetActive(false);
            // Subscribing here, after base.Start, relies on trialBehaviour being available by this
            // point.
            trialBehaviour.trialEvents.TrialFinishedEvent += OnTrialFinished;

            if (taskType == TaskType.SelectOddOneOut)
            {
                // Odd-one-out shows only the word previews in the item panel, so they get wider
                // spacing.
                itemPanel.GetComponent<FlowLayoutGroup>().Spacing = 50;
            }
            selectionRect.gameObject.SetActive(false);
        }

        private void OnTrialFinished()
        {
            foreach (UITrialObject child in itemObjects)
            {
                // Moves the trial's objects back under the factory pool holder so the next trial
                // can reuse them.
                child.transform.SetParent(itemFactory.ItemsPoolHolder, false);
            }
            doneButton.SetActive(false);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Only non-selection items are shuffled, and selection items are appended at the end.
            // For example, [A PREVIEW, S SELECTION, B PREVIEW] becomes A and B in random order,
            // then S.
            List<TrialItem> items = activeTrial.Items;
            List<TrialItem> selectionItems = items.FindAll((i) => i.itemType == ItemType.SELECTION);
            items.RemoveAll((i) => i.itemType == ItemType.SELECTION);
            items.Shuffle();
            items.AddRange(selectionItems);

            // The done button appears only in odd-one-out. It stays disabled until ItemClicked
            // records a selection.
            doneButton.SetActive(taskType == TaskType.SelectOddOneOut);
            doneButton.GetComponent<Button>().interactable = false;
            selectionRect.gameObject.SetActive(false);
            selectedItem = null;
            // Re-enables the item canvas in case OnSetTrialItemsVisible(false) hid it during the
            // last trial.
            Canvas canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (canvas != null) {
                canvas.enabled = true;
            }

            List<TMP_Text> itemTexts = new List<TMP_Text>(items.Count);
            List<TMP_Text> previewTexts = new List<TMP_Text>(items.Count);
            soundItems.Clear();
            itemObjects.Clear();
            foreach (TrialItem item in items)
            {
                item.FindImage(this.adaptation.levelSettings.trialSettings.imageFolder);
                if (item.itemType == ItemType.DEFAULT || item.itemType == ItemType.PREVIEW)
                {
                    // The image name is cleared before CreateItem and restored afterwards, so the
                    // factory gets no image and the sprite is set below instead.
                    string imageName = item.Image;
                    item.Image = null;
                    UITrialObject itemObj = itemFactory.CreateItem(item) as UITrialObject;
                    // Pooled objects may come back faded, pulsing or with layout disabled from an
                    // earlier trial, so each is reset to a visible, static state.
                    itemObj.GetComponent<CanvasGroup>().alpha = 1f;
                    itemObj.GetComponent<LayoutGroup>().enabled = true;
                    itemObj.gameObject.StopPulseAnimation();
                    itemObjects.Add(itemObj);
                    Button button = itemObj.GetComponentInChildren<Button>();
                    // Pooled buttons keep their old listeners, so they are cleared before this
                    // trial's handler is added.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => ItemClicked(itemObj));
                    if (item.itemType == ItemType.DEFAULT)
                    {
                        itemObj.transform.SetParent(answerPanel, false);
                        button.colors = defaultButtonColors;
                    } else
                    {
                        // Only previews get sound setup and join soundItems; answer items stay
                        // silent.
                        PhonologyTest.InitializeTrialSounds(item);
                        soundItems.Add(itemObj);
                        button.colors = previewButtonColors;
                    }
                    // This branch only handles DEFAULT and PREVIEW items, so every button here
                    // starts non-interactable; PlayItemSequence turns preview buttons on later.
                    button.interactable = item.itemType == ItemType.SELECTION;
                    item.Image = imageName;
                    if (!String.IsNullOrEmpty(imageName))
                    {
                        // CORRECT and WRONG are matched without regard to case and use the
                        // serialized icons; any other name goes through the sprite cache.
                        if (imageName.EqualsIgnoreCase("CORRECT"))
                        {
                            itemObj.itemImage.sprite = correctSprite;
                        }
                        else if (imageName.EqualsIgnoreCase("WRONG"))
                        {
                            itemObj.itemImage.sprite = wrongSprite;
                        }
                        else
                        {
                            Sprite sprite = null;
                            if (spriteMap == null)
                                spriteMap = new Dictionary<string, Sprite>();
                            else
                                spriteMap.TryGetValue(imageName, out sprite);
                            // A cached null also counts as a miss, so a name that failed to
                            // resolve is looked up again each time.
                            if (sprite == null)
                            {
                                sprite = ResourceList.Instance.GetSprite(imageName);
                                spriteMap[imageName] = sprite;
                            }
                            itemObj.itemImage.sprite = sprite;
                        }
                        itemObj.itemImage.gameObject.SetActive(true);
                    }
                    // Preview and answer texts are collected apart so that each group is sized on
                    // its own below.
                    if (!String.IsNullOrEmpty(item.RichText))
                    {
                        if (item.itemType == ItemType.PREVIEW)
                        {
                            previewTexts.Add(itemObj.text);
                        }
                        else
                        {
                            itemTexts.Add(itemObj.text);
                        }
                    }
                } else if (item.itemType == ItemType.MODEL)
                {
                    // A MODEL item is not shown; its sound becomes the trial instruction that
                    // plays before the previews.
                    activeTrial.AddSoundInstruction(PhonologyTest.InitializeTrialSounds(item));
                }
            }
            // Layouts are rebuilt first so the text resizer works with the final rect sizes of
            // this trial's items.
            LayoutRebuilder.ForceRebuildLayoutImmediate(itemPanel);
            LayoutRebuilder.ForceRebuildLayoutImmediate(answerPanel);
            ItemTextResizer.NormalizeTextSizeTMP(itemTexts, true);
            ItemTextResizer.NormalizeTextSizeTMP(previewTexts, true);
            trialSequencePlaying = true;
            // The preview sequence starts only from the instruction's end callback, so the words
            // play after the instruction.
            PlayTrialInstruction(0, TrialInstructionPlayed);
            return items;
        }

        private void TrialInstructionPlayed(QueuedSound sound)
        {
            StartCoroutine(PlayItemSequence());
        }

        /// <summary>
        /// Plays each sound preview in order. The current one is made white and interactable, and
        /// it ignores parent CanvasGroups so that a dimmed or non-interactable parent group does
        /// not affect it. A preview without a sound just waits one second. Afterwards it is set
        /// back to the preview colors and made non-interactable.
        /// </summary>
        private IEnumerator PlayItemSequence()
        {
            // levelAnimPlaying stays true for the whole sequence, which blocks replaying previews
            // in SameOrDifferent.
            levelAnimPlaying = true;
            WaitForSeconds defaultWait = new WaitForSeconds(1f);
            yield return new WaitForSeconds(0.25f);
            foreach (UITrialObject itemObj in soundItems)
            {
                Button button = itemObj.GetComponent<Button>();
                CanvasGroup canvasGroup = itemObj.GetComponent<CanvasGroup>();
                canvasGroup.ignoreParentGroups = true;

                ColorBlock colorBlock = button.colors;
                colorBlock.pressedColor = colorBlock.highlightedColor = colorBlock.normalColor = Color.white;
                button.colors = colorBlock;
                button.interactable = true;

                if (itemObj.Item.HasItemSound)
                {
                    yield return StartCoroutine(PlaySounds(itemObj.Item.name, itemObj.Item.ItemSounds));
                }
                else
                {
                    yield return defaultWait;
                }
                button.colors = previewButtonColors;
                button.interactable = false;
                canvasGroup.ignoreParentGroups = false;
            }
            // Previews become clickable only after the sequence, and only when the level allows
            // it.
            if (clickablePreviews)
            {
                foreach (UITrialObject itemObj in soundItems)
                {
                    itemObj.GetComponent<Button>().interactable = true;
                }
            }
            trialSequencePlaying = false;
            levelAnimPlaying = false;
        }

        private IEnumerator PlayItem(TrialItem item)
        {
            levelAnimPlaying = true;
            yield return StartCoroutine(PlaySounds(item.name, item.ItemSounds));
            levelAnimPlaying = false;
        }

        /// <summary>
        /// Clips are loaded once per item name and then reused. The coroutine polls each frame
        /// until the sound engine's finish callback clears soundPlaying, so callers can yield on it
        /// to wait for the end of the sound.
        /// </summary>
        private IEnumerator PlaySounds(string item, RandomSound[] sounds)
        {
            List<AudioClip> clips = GetCachedSounds(item);
            if (clips == null)
            {
                clips = BaseSoundEngine.LoadClips(sounds);
                audioClipMap[item] = clips;
            }
            bool soundPlaying = true;
            SoundListener onFinished = delegate (QueuedSound s)
            {
                soundPlaying = false;
            };
            trialSoundEngine.QueueSounds(clips, onFinished);
            while (soundPlaying)
            {
                yield return null;
            }
        }

        private List<AudioClip> GetCachedSounds(string item)
        {
            List<AudioClip> clips = null;
            audioClipMap.TryGetValue(item, out clips);
            return clips;
        }

        /// <summary>
        /// Shows or hides the whole item canvas; if the items group has no Canvas, nothing happens.
        /// </summary>
        public void OnSetTrialItemsVisible(bool visible)
        {
            Canvas canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = visible;
            }
        }

        /// <summary>
        /// Submits the odd-one-out choice. It then clears the selection so the same item cannot be
        /// submitted twice.
        /// </summary>
        public void DoneButtonClicked()
        {
            if (selectedItem != null)
            {
                HandleItemClick(selectedItem);
                doneButton.GetComponent<Button>().interactable = false;
                selectionRect.gameObject.SetActive(false);
                selectedItem = null;
            }
        }

        private void ItemClicked(UITrialObject trialObject)
        {
            // Previews are not answers. In odd-one-out a click selects the preview, and in
            // SameOrDifferent it replays the word.
            if (trialObject.Item.itemType == ItemType.PREVIEW)
            {
                if (taskType == TaskType.SelectOddOneOut)
                {
                    if (trialSequencePlaying)
                    {
                        return;
                    }
                    RectTransform rectTransform = trialObject.transform as RectTransform;
                    selectedItem = trialObject;
                    // The selection frame is moved onto the item and sized to the item's preferred
                    // layout size, so it outlines the item whatever the word length.
                    selectionRect.position = trialObject.transform.position;
                    selectionRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, LayoutUtility.GetPreferredWidth(rectTransform));
                    selectionRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LayoutUtility.GetPreferredHeight(rectTransform));
                    selectionRect.gameObject.SetActive(true);
                    doneButton.GetComponent<Button>().interactable = true;
                    // Stops any sequence or replay coroutine and any queued audio, so only the
                    // selected word is heard.
                    StopAllCoroutines();
                    trialSoundEngine.StopAllSounds(true);
                    if (selectedItem.Item.HasItemSound)
                    {
                        // Selection is refused while the sequence runs, so every preview with a
                        // sound has its clips cached by PlaySounds by now.
                        trialSoundEngine.QueueSounds(GetCachedSounds(selectedItem.Item.name));
                    }
                } else if (!levelAnimPlaying && trialObject.Item.HasItemSound)
                {
                    StartCoroutine(PlayItem(trialObject.Item));
                }
            } else
            {
                HandleItemClick(trialObject);
            }
        }

        /// <summary>
        /// Passes a click to itemBehaviour as a BaseEvent whose sender is the item's GameObject. A
        /// generic click sound plays only when the trial has no correct or wrong feedback, so the
        /// press still gets an audible response.
        /// </summary>
        private void HandleItemClick(UITrialObject trialObject)
        {
            trialSoundEngine.StopAllSounds(true);
            BaseEvent baseEvent = new BaseEvent();
            baseEvent.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(baseEvent);
            if (!this.trialBehaviour.feedback.HasCorrectTrialFeedback && !this.trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                SoundEngine.Instance.PlayClickEffect();
            }
        }

        /// <summary>
        /// Clears the odd-one-out selection so a cancelled trial leaves no frame or pending choice
        /// behind.
        /// </summary>
        protected override void CancelTrial()
        {
            base.CancelTrial();
            selectionRect.gameObject.SetActive(false);
            selectedItem = null;
        }
    }
}
