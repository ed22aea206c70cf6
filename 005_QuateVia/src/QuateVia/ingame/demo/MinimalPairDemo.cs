/*
 * Runs a listening demo for two items. GenerateTrial builds one UI object per item in
 * trialObjects, keeps them hidden and starts TrialRoutine. The routine shows and voices the first
 * item, then the second, then replays both with the silent one dimmed. PlayAndWait is the shared
 * step that plays one item's sound and yields until it finishes. The routine ends by showing
 * forwardButton, and ForwardClick ends the trial through trialBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace QuateVia.ingame.demo
{
    public class MinimalPairDemo : BaseTrialGame
    {
        [Header("MinimalPairDemo")]

        [SerializeField] private Color normalColor = Color.white;
        /// <summary>
        /// Half alpha dims the item that is not being voiced during the replay pass.
        /// </summary>
        [SerializeField] private Color disabledColor = new Color(1f,1f,1f,0.5f);
        /// <summary>
        /// Zero alpha hides a word's text while its object and layout stay in place.
        /// </summary>
        [SerializeField] private Color hiddenColor = new Color(1f,1f,1f,0f);
        
        /// <summary>
        /// GenerateTrial fills this in item order, and TrialRoutine reads indexes 0 and 1, so a
        /// trial needs at least two items.
        /// </summary>
        private readonly List<UITrialObject> trialObjects = new List<UITrialObject>(2);
        
        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("MinimalPairDemo");
            level.settings.trialSettings.imageFolder = "graphics/kestokuvat";
            level.AddContentRawData("kä{r}y(käry) kä{rr}y(kärry)");
            level.AddContentRawData("ra{pp}u(rappu_modified_by_kim) ra{p}u(rapu)");
            level.AddContentRawData("u{l} u{ll}");
            level.AddContentRawData("fi{n} fi{nn}");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        /// <summary>
        /// Generates two items with a distinctive item difference in focus between the items.
        /// </summary>
        /// <returns>The list of trial items associated with the game object trial items.</returns>
        protected internal override List<TrialItem> GenerateTrial()
        {
            // Copies the items so the returned list is separate from activeTrial.Items.
            var trialItems = new List<TrialItem>(activeTrial.Items);
            trialObjects.Clear();
            
            foreach (TrialItem item in trialItems)
            {
                UITrialObject tiso = trialItemFactory.CreateItem(item) as UITrialObject;
                trialObjects.Add(tiso);
                // Text starts invisible and pictures start off, and TrialRoutine reveals them step
                // by step.
                tiso.text.color = hiddenColor;
                tiso.itemImage.enabled = false;
                if (!string.IsNullOrEmpty(item.Image))
                {
                    tiso.itemImage.sprite = ResourceList.Instance.GetSprite(item.Image);
                    // A missing sprite deactivates the image object itself, so later changes to
                    // itemImage.enabled show nothing instead of an empty picture.
                    if (tiso.itemImage.sprite == null)
                        tiso.itemImage.gameObject.SetActive(false);
                }
            }

            StartCoroutine(TrialRoutine());
            return trialItems;
        }
        
        private IEnumerator TrialRoutine()
        {
            var smallWait = new WaitForSeconds(.1f);
            var longWait = new WaitForSeconds(.8f);
            yield return smallWait;
            UITrialObject t1 = trialObjects[0];
            UITrialObject t2 = trialObjects[1];
            t1.text.color = normalColor;
            t2.text.color = hiddenColor;
            t1.itemImage.enabled = true;
            t2.itemImage.enabled = false;
            // The first item is shown alone while its sound plays, then the second alone, with the
            // other item's text and picture hidden each time.
            yield return StartCoroutine(PlayAndWait(t1.Item.FirstItemSound, smallWait, longWait));
            yield return longWait;
                   
            t1.text.color = hiddenColor;
            t2.text.color = normalColor;
            t1.itemImage.enabled = false;
            t2.itemImage.enabled = true;
            yield return StartCoroutine(PlayAndWait(t2.Item.FirstItemSound, smallWait, longWait));
            yield return longWait;
            
            // The single pass shows both items and dims whichever is silent: the first is lit and
            // voiced, then dimmed, then the second is lit and voiced, then dimmed.
            for (var i = 0; i < 1; i++)
            {
                t1.text.color = normalColor;
                t2.text.color = disabledColor;
                t1.itemImage.enabled = true;
                t1.itemImage.color = Color.white;
                t2.itemImage.enabled = true;
                t2.itemImage.color = disabledColor;
                
                yield return StartCoroutine(PlayAndWait(t1.Item.FirstItemSound, smallWait, longWait));
                yield return smallWait;
                t1.text.color = disabledColor;
                t1.itemImage.color = disabledColor;
                yield return longWait;

                t1.text.color = disabledColor;
                t1.itemImage.color = disabledColor;
                t2.text.color = normalColor;
                t2.itemImage.color = Color.white;
                yield return StartCoroutine(PlayAndWait(t2.Item.FirstItemSound, smallWait, longWait));
                yield return smallWait;
                t2.text.color = disabledColor;
                t2.itemImage.color = disabledColor;
                yield return longWait;
            }

            // Both items end at full colour, and the forward button then waits for the player.
            t1.text.color = normalColor;
            t2.text.color = normalColor;
            t1.itemImage.color = Color.white;
            t2.itemImage.color = Color.white;
            forwardButton.SetActive(true);
        }

        private IEnumerator PlayAndWait(RandomSound itemSound, WaitForSeconds smallWait, WaitForSeconds longWait)
        {
            // Without a sound the step still takes the long wait, so the sequence keeps its
            // rhythm.
            if (itemSound == null)
            {
                yield return longWait;
                yield break;
            }

            trialSoundEngine.LoadAndPlay(itemSound.GetRandomSound(), 1f);

            // Polls every 0.1 s until the engine stops, so the caller resumes only after playback
            // ends.
            while (trialSoundEngine.IsPlaying())
                yield return smallWait;
        }

        public void ForwardClick()
        {
            // Deactivating the button first means it can't be clicked again while the trial ends.
            forwardButton.SetActive(false);
            trialBehaviour.EndTrial();
        }
    }
}
