/*
 * Demonstrates blending. GenerateTrial separates the trial's MODEL item, the whole word shown in
 * modelText, from its parts, plays the trial instruction and then starts DemoRoutine. The routine
 * voices the whole word, then brings in each part as wordPart2 with a bounce, highlights the
 * part's place in the model text and plays it. BlendWordParts then slides the part into wordPart1,
 * which accumulates the built word, while builtItem accumulates its name and sound. demoRoutine
 * holds the running coroutine so that EndLevel and RestartButtonClicked can stop it, and the
 * buttons appear when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace QuateVia.ingame.demo
{
    public class BlendingDemo : BaseTrialGame
    {
        [Header("BlendingDemo")]

        [SerializeField] private Color newPartColor = Color.white;
        [SerializeField] private Color textHilightColor = Color.white;

        [SerializeField] private HorizontalLayoutGroup itemLayout;
        [SerializeField] private GameObject wordPart1;
        [SerializeField] private GameObject wordPart2;
        [SerializeField] private GameObject model;
        [SerializeField] private TMP_Text modelText;
        [SerializeField] private TMP_Text wordText1;
        [SerializeField] private TMP_Text wordText2;
        [SerializeField] private GameObject buttons;

        /// <summary>
        /// Holds the non-model items in trial order, and each iteration of DemoRoutine adds one of
        /// them.
        /// </summary>
        private readonly List<TrialItem> wordParts = new List<TrialItem>();
        private TrialItem modelItem;
        /// <summary>
        /// The word assembled so far: its name grows by one part per iteration, and it is recreated
        /// on every run.
        /// </summary>
        private TrialItem builtItem;

        /// <summary>
        /// Null when no demo is running.
        /// </summary>
        private Coroutine demoRoutine;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("BlendingDemo");
            level.AddContentRawData("s,u,s,i = susi[susi] | tuo[tuo],l[l],i[i] = tuoli[tuoli]");
            level.AddContentRawData("jo,ki = joki[joki]");
            level.AddContentRawData("su,si = susi");
            return level;
        }

        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial(0f);
            buttons.SetActive(false);
            model.SetActive(false);
            wordPart1.SetActive(false);
            wordPart2.SetActive(false);
        }

        /// <summary>
        /// Stops the demo so it no longer changes the UI or plays sounds once the level ends.
        /// </summary>
        protected internal override void EndLevel(float waitTime = 0.5f)
        {
            if (demoRoutine != null)
            {
                StopCoroutine(demoRoutine);
                demoRoutine = null;
            }

            base.EndLevel(waitTime);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var trialItems = activeTrial.Items;

            wordParts.Clear();
            foreach (TrialItem item in trialItems)
            {
                // If several items are MODEL, the last one wins.
                if (item.itemType == ItemType.MODEL)
                {
                    modelItem = item;
                    modelText.text = item.RichText;
                }
                else
                {
                    wordParts.Add(item);
                }
            }

            // The demo starts only from this callback, after the trial instruction has played.
            PlayTrialInstruction(0f,
                sound =>
                {
                    demoRoutine = StartCoroutine(DemoRoutine());
                }, false);
            return trialItems;
        }

        private IEnumerator DemoRoutine()
        {
            model.SetActive(true);
            buttons.SetActive(false);
            wordPart1.SetActive(false);
            wordPart2.SetActive(false);
            // Resetting the text and builtItem here lets a restart begin from an empty blend.
            wordText1.text = string.Empty;
            builtItem = new TrialItem(string.Empty, null, null);
            builtItem.canClick = false;
            var origModel = modelText.text;
            // The search start in the model text moves past each found part, so a repeated part
            // finds its later place. For a model abab with parts a, b, a, b, the third part is
            // found at 2 rather than 0.
            int modelStartIndex = 0;
            WaitForSeconds secondWait = new WaitForSeconds(1f);
            WaitForSeconds tinyWait = new WaitForSeconds(0.25f);
            bool playedSounds = false;
            
            AnimateItem(model, 0.2f);
            trialSoundEngine.LoadAndQueueSounds(modelItem.ItemSounds, delegate
            {
                // sounds all played
                playedSounds = true;
            }, null, 0f, 0f);

            // Waits for the whole word's sounds to finish before any part appears.
            while (!playedSounds)
                yield return null;
            
            for (int i = 0; i < wordParts.Count; i++)
            {
                yield return secondWait;
                
                TrialItem wordPart = wordParts[i];

                wordPart2.SetActive(true);
                wordPart2.GetComponent<Image>().color = newPartColor;
                wordText2.text = wordPart.RichText;

                // modelText.text equals origModel here because it is restored after each part, so
                // indexes found here fit origModel. If the part is not found, hilightI is -1 and
                // the next search starts again at 0.
                int hilightI = modelText.text.IndexOf(wordText2.text, modelStartIndex);
                modelStartIndex = hilightI >= 0 ? hilightI + wordText2.text.Length : 0;
                if (hilightI >= 0)
                {
                    // Rebuilds the text as the prefix, then the marked and coloured part, then the
                    // rest. For example, model joki with part ki found at 2 gives jo followed by
                    // the marked ki and an empty rest.
                    var markedModel = "";
                    if (hilightI > 0)
                        markedModel = origModel.Substring(0, hilightI);
                    markedModel += "<mark=#ffff0020>";
                    markedModel += textHilightColor.ToColorTag(wordText2.text);
                    markedModel += "</mark>";
                    markedModel += origModel.Substring(hilightI + wordText2.text.Length);
                    modelText.text = markedModel;
                }

                // Forcing the layout first gives wordPart2 its final position for positionFrom to
                // use. Disabling the group then keeps it from moving the part during the tween,
                // and it is re-enabled after the one-second wait.
                LayoutRebuilder.ForceRebuildLayoutImmediate(itemLayout.transform as RectTransform);
                itemLayout.enabled = false;

                // Drops the part into place from a start point built by WithY(1.1f), with a
                // bouncing ease.
                GoKitLite.instance
                    .positionFrom(wordPart2.transform, 1f, wordPart2.transform.position.WithY(1.1f))
                    .setEaseFunction(GoKitLiteEasing.Bounce.EaseOut);

                yield return secondWait;
                
                itemLayout.enabled = true;

                playedSounds = false;
                AnimateItem(wordPart2, 0.1f);
                trialSoundEngine.LoadAndQueueSounds(wordPart.ItemSounds, delegate
                {
                    // sounds all played
                    playedSounds = true;
                }, null, 0f, 0f);

                while (!playedSounds)
                    yield return null;
                
                // Removes the highlight once the part has been voiced.
                modelText.text = origModel;

                // From the second part on, the blend so far and the new part are voiced one after
                // the other, each with a pulse, before they are joined.
                if (i > 0)
                {
                    yield return tinyWait;
                    yield return tinyWait;

                    playedSounds = false;
                    AnimateItem(wordPart1, 0.1f);
                    trialSoundEngine.LoadAndQueueSounds(builtItem.ItemSounds, delegate
                    {
                        // sounds all played
                        playedSounds = true;
                    }, null, 0f, 0f);

                    while (!playedSounds)
                        yield return null;

                    yield return tinyWait;

                    playedSounds = false;
                    AnimateItem(wordPart2, 0.1f);
                    trialSoundEngine.LoadAndQueueSounds(wordPart.ItemSounds, delegate
                    {
                        // sounds all played
                        playedSounds = true;
                    }, null, 0f, 0f);

                    while (!playedSounds)
                        yield return null;

                    yield return tinyWait;
                }

                // Appends the part's name and tries to set up a sound for the new name from the
                // model's sound folder; when that fails, the item's sound is cleared.
                builtItem.name += wordPart.name;
                builtItem.SoundFolder = modelItem.SoundFolder;
                if (!builtItem.InitItemSound(true))
                {
                    builtItem.SetItemSound(null);
                }
                else if (i > 0)
                {
                    playedSounds = false;
                    // Intermediate blends play builtItem's own sound and the last one plays the
                    // model word, both passing 2f where other calls pass 0f. On the first part, or
                    // when no sound was found, playedSounds stays true, so the wait below ends at
                    // once.
                    if (i < wordParts.Count - 1)
                    {
                        trialSoundEngine.LoadAndQueueSounds(builtItem.ItemSounds, delegate
                        {
                            // sounds all played
                            playedSounds = true;
                        }, null, 2f, 0f);
                    }
                    else
                    {
                        trialSoundEngine.LoadAndQueueSounds(modelItem.ItemSounds, delegate
                        {
                            // sounds all played
                            playedSounds = true;
                        }, null, 2f, 0f);
                    }
                }
                
                // The first part only appears, taking 0.5 s with no pulse; later parts take 2 s
                // and pulse the joined word.
                var wait = i == 0 ? 0.5f : 2f;
                BlendWordParts(i>0, wait);
                yield return new WaitForSeconds(wait);

                while (!playedSounds)
                    yield return null;

                // The last part gets an extra second before the buttons appear.
                if (i >= wordParts.Count-1)
                    yield return secondWait;
            }

            buttons.SetActive(true);
            demoRoutine = null;
        }

        // cbs
        public void NextButtonClicked()
        {
            // Ends the trial and hides the whole demo UI.
            trialBehaviour.EndTrial();
            buttons.SetActive(false);
            model.SetActive(false);
            wordPart1.SetActive(false);
            wordPart2.SetActive(false);
        }

        public void RestartButtonClicked()
        {
            // Stops a running demo so two routines never drive the same objects; the model stays
            // visible, and DemoRoutine resets the rest.
            if (demoRoutine != null)
                StopCoroutine(demoRoutine);
            
            buttons.SetActive(false);
            wordPart1.SetActive(false);
            wordPart2.SetActive(false);
            demoRoutine = StartCoroutine(DemoRoutine());
        }

        private void AnimateItem(GameObject item, float delay = 0.1f)
        {
            // Scales up to 1.1 over 0.3 s after the delay, then back to normal size over 0.5 s.
            GoKitLite.instance
                .scaleTo(item.transform, 0.3f, new Vector3(1.1f, 1.1f, 1.1f))
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
                .setDelay(delay)
                .next(0.5f, Vector3.one)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
        }

        private void BlendWordParts(bool animate, float duration = 2f)
        {
            // Tweens the layout spacing to -90 so that wordPart2 overlaps wordPart1, and fades
            // wordPart2 to white in three quarters of the time.
            var originalSpacing = itemLayout.spacing;
            var spacingProp = new FloatTweenProperty(itemLayout, "spacing", -90);
            var spacingTween = GoKitLite.instance
                .propertyTween(wordPart1.transform, spacingProp, duration)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

            var colorTween = GoKitLite.instance.GraphicColorTo(wordPart2.GetComponent<Image>(), duration*0.75f, Color.white);
            wordPart2.SetActive(true);

            // When the spacing tween ends, wordPart1 takes over with the appended text, wordPart2
            // hides, and the spacing is restored for the next part. On the first part wordPart1
            // was inactive, so it first appears here holding just that part.
            spacingTween.setCompletionHandler(delegate(Transform transform)
            {
                wordPart1.SetActive(true);
                wordPart2.SetActive(false);
                itemLayout.spacing = originalSpacing;
                wordText1.text += wordText2.text;
                if (animate)
                    AnimateItem(wordPart1, 0.1f);
            });
        }
    }
}
