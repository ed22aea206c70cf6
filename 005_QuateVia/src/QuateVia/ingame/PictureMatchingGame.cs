/*
 * Builds each trial of a word-to-picture matching game as a grid of UI buttons and passes clicks
 * on to the item behaviour. Start reads the item display mode and empties the grid. GenerateTrial
 * then asks the UI item factory for one object per trial item and forces a layout pass. It resets
 * each object's look, chooses image, text or both, wires its click handler and evens out text
 * sizes. In the fading mode every image is tweened to transparent after a delay, and the tween ids
 * are kept so the fades can be cancelled when the next trial starts or the game is destroyed.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class PictureMatchingGame : BaseTrialGame
    {
        public enum MatchingItemType
        {
            Image,
            TextAndImage,
            TextAndImageFading,
            Text
        }
        public enum ModuleParams
        {
            [TemplateAttribute(typeof(MatchingItemType))]
            ItemType
        }
        private const float IMAGE_FADE_DURATION = 1f;

        [HeaderAttribute("PictureMatchingGame")]
        public RectTransform contentGrid;
        [SerializeField]
        private GameObject levelCanvas;
        [SerializeField, Range(0, 10)]
        private float imageFadeDelay = 3;

        /// <summary>
        /// Read once in Start from the module settings, and TextAndImage when the level gives no
        /// value.
        /// </summary>
        private MatchingItemType itemType;
        /// <summary>
        /// Objects whose images fade in the current trial; emptied in each GenerateTrial and filled
        /// only in the fading mode.
        /// </summary>
        private List<UITrialObject> itemsToFade = new List<UITrialObject>();
        /// <summary>
        /// Ids of pending fade tweens, kept so StopImageFadeTweens can cancel them before the next
        /// trial builds new objects.
        /// </summary>
        private List<int> imageFadeTweens = new List<int>();

        public override GameLevel GetLevelForTesting()
        {
            // Test level that uses the default sound folder and has seven words as its raw
            // content.
            var retLevel = new GameLevel("PictureMatchingGame")
            {
                settings =
                {
                    trialSettings =
                    {
                        soundFolder = GameSettings.defaultSoundFolder
                    }
                }
            };

            retLevel.contentRawData.Add("takki");
            retLevel.contentRawData.Add("lusikka");
            retLevel.contentRawData.Add("kissa");
            retLevel.contentRawData.Add("kukka");
            retLevel.contentRawData.Add("makkara");
            retLevel.contentRawData.Add("päärynä");
            retLevel.contentRawData.Add("potta");

            return retLevel;
        }

        protected override void Start()
        {
            base.Start();

            itemType = adaptation.levelSettings.moduleSettings.GetModuleParam(ModuleParams.ItemType, MatchingItemType.TextAndImage);

            // clear all objects
            for (int i = contentGrid.childCount - 1; i >= 0; i--)
                Destroy(contentGrid.GetChild(i).gameObject);

            // The level and its first trial are started here only with the default background
            // setting; with any other setting nothing in Start begins play.
            if (backgroundScenes == BackgroundScenesType.Default)
            {
                UseTemplateBackground();
                PlayLevelInstructionsAndStartTrial(0.2f);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cancels any fade still waiting or running, so no fade outlives the game.
            StopImageFadeTweens();
        }

        internal protected override List<TrialItem> GenerateTrial()
        {
            List<TrialItem> items = activeTrial.Items;

            GridLayoutGroup grid = contentGrid.GetComponent<GridLayoutGroup>();
            grid.enabled = true;

            levelCanvas.SetActive(true);

            // The cast throws if the factory is not a UIItemFactory, so this game needs the UI
            // item factory.
            var uiTrialFactory = (UIItemFactory)trialItemFactory;

            // Old fades are stopped and the list is emptied before the new objects are generated,
            // so only this trial's objects get faded.
            StopImageFadeTweens();
            itemsToFade.Clear();

            var trialObjects = uiTrialFactory.GenerateGridTrial(items, grid);
            List<TMP_Text> textsToResize = new List<TMP_Text>(trialObjects.Count);

            if (grid.constraintCount > 2)
            {
                grid.spacing *= 0.25f;
            }

            // refresh the grid's layout immediately so we can scale it precisely
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentGrid);

            // Each object is reset from the previous trial: the background goes back to white,
            // which clears the correct or wrong colour; the image is shown and opaque again after
            // a fade; the pulse stops; and the group alpha returns to 1.
            for (int i = 0; i < trialObjects.Count; i++)
            {
                UITrialObject trialObject = trialObjects[i];

                trialObject.GetComponent<Image>().color = Color.white;
                trialObject.itemImage.enabled = true;
                trialObject.itemImage.color = Color.white;

                if (trialObject.itemImage != null)
                    trialObject.itemImage.gameObject.SetActive(itemType != MatchingItemType.Text);

                // resize text
                if (trialObject.itemImage == null || !trialObject.itemImage.gameObject.activeSelf)
                {
                    // No image
                    var rt = trialObject.text.rectTransform;
                    // With no visible image, the text is stretched over the whole cell and inset
                    // 25 units on each side, so a 200 by 200 cell gives it 150 by 150.
                    rt.anchorMax = new Vector2(1f, 1f);
                    rt.anchorMin = new Vector2(0f, 0f);
                    rt.offsetMin = new Vector2(25f, 25f);
                    rt.offsetMax = new Vector2(-25f, -25f);
                }

                if (trialObject.Item != null)
                {
                    if (itemType != MatchingItemType.Image)
                    {
                        textsToResize.Add(trialObject.text);
                    }
                    else
                    {
                        var textObject = trialObject.text;
                        textObject.enabled = false;
                        // image margins
                        var imgrt = trialObject.itemImage.rectTransform;
                        imgrt.offsetMin = new Vector2(25f, 25f);
                        imgrt.offsetMax = new Vector2(-25f, -25f);
                    }
                }

                trialObject.gameObject.StopPulseAnimation();
                trialObject.GetComponent<CanvasGroup>().alpha = 1f;

                // add event listeners for selection of a trial object

                var button = trialObject.GetComponent<Button>();
                // Listeners are cleared first, so a button never holds more than this one click
                // handler.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => { ItemClicked(trialObject); });

                if (itemType == MatchingItemType.TextAndImageFading)
                {
                    itemsToFade.Add(trialObject);
                }
            }

            SetTrialInstruction();
            PlayTrialInstruction(0);

            // Runs after the forced layout rebuild, so the collected texts are sized against their
            // final cell sizes.
            ItemTextResizer.NormalizeTextSizeTMP(textsToResize, true);

            if (itemType == MatchingItemType.TextAndImageFading)
            {
                FadeImagesDelayed(imageFadeDelay);
            }

            return items;
        }

        private void StopImageFadeTweens()
        {
            // Without a GoKitLite instance nothing is stopped and the id list is kept.
            if (!GoKitLite.HasInstance) return;

            foreach (var tweenid in imageFadeTweens)
            {
                GoKitLite.instance.stopTween(tweenid, false);
            }
            imageFadeTweens.Clear();
        }

        /// <summary>
        /// Each image fades linearly to transparent white over IMAGE_FADE_DURATION after the delay.
        /// With the default delay of 3 it is fully transparent 4 seconds after the trial is built,
        /// and then the completion handler disables the Image found on the tweened object.
        /// </summary>
        private void FadeImagesDelayed(float delay)
        {
            foreach (var trialObject in itemsToFade)
            {
                GoKitLite.Tween tween = GoKitLite.instance.GraphicColorTo(trialObject.itemImage, IMAGE_FADE_DURATION, new Color(1, 1, 1, 0));
                tween.setDelay(delay).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).setCompletionHandler((tr) =>
                {
                    var image = tr.GetComponent<Image>();
                    if (image != null)
                        image.enabled = false;
                });
                imageFadeTweens.Add(tween.getId());
            }
        }

        private void ItemClicked(UITrialObject trialObject)
        {
            // Wraps the click as a BaseEvent whose sender is the object's GameObject, the form the
            // item behaviour's ItemClicked takes.
            var test = new BaseEvent { sender = trialObject.gameObject };
            itemBehaviour.ItemClicked(test);
        }
    }
}
