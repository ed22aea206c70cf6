/*
 * Manages the sentence line where word tiles are placed. It collects the WordPosition slots under
 * the flow layout, finds free slots or the slot under a screen point, moves tapped tiles in and
 * out of slots, and reads the placed words back as a '|'-separated string. SetupWordHolders must
 * run before the slot queries, because wordHolders is filled only there. Checking goes through
 * RemoveIncorrect, which compares each slot's PlainText with the matching part of a '|'-separated
 * model, tints mismatches, then clears them a second later. A tile change made through
 * ToggleObject raises sentenceUpdatedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace QuateVia.ingame.sentenceforming
{

    //Script for Sentence forming mode's sentence panel
    public class SentencePanel : MonoBehaviour
    {

        //Panel's camera, used for hit tests for word positions
        [SerializeField]
        private Camera guiCam = null;

        /// <summary>
        /// Faded in one after another by ShowThoughtBubbles and hidden all at once by
        /// HideSpeechBubbles.
        /// </summary>
        [SerializeField]
        private GameObject[] thoughtBubbles = null;

        //Panel's layout
        public FlowLayoutGroup sentenceLayout = null;

        //Rect transform that hold tappable words
        public RectTransform itemsHolder = null;

        // Current Sentence Positions
        public List<WordPosition> wordHolders { get; private set; }

        /// <summary>
        /// Read only in Start, so it must be set before then to right-align the line and lay it out
        /// right to left.
        /// </summary>
        internal bool rightToLeft = false;

        /// <summary>
        /// In freestyle mode SentenceReady accepts a partly filled line, and a slot emptied by
        /// ToggleObject moves to the end of the line.
        /// </summary>
        internal bool freestyle = false;

        /// <summary>
        /// Raised at the end of ToggleObject, except when a tile found no free slot.
        /// </summary>
        public UnityEvent sentenceUpdatedEvent;


        /// <summary>
        /// Disabled colour given to mismatched tiles during RemoveIncorrect's first pass.
        /// </summary>
        [SerializeField]
        private Color wrongColor = Color.red;

        /// <summary>
        /// Image on the layout object, flashed by RemoveAll.
        /// </summary>
        private Image layoutImage;

        private void Awake()
        {
            // Cached once so RemoveAll can recolour the line without looking the image up each
            // time.
            layoutImage = sentenceLayout.GetComponent<Image>();
        }

        // Use this for initialization

        private void Start()
        {
            // Applied only here, so changing rightToLeft after Start does not change the layout.
            if (rightToLeft)
            {
                sentenceLayout.childAlignment = TextAnchor.MiddleRight;
                sentenceLayout.rightToLeft = true;
            }
        }

        public void SetupWordHolders()
        {
            // A fresh list on each call; it holds every WordPosition found under the layout in
            // hierarchy order, and that order is what slot indices refer to.
            wordHolders = new List<WordPosition>();
            sentenceLayout.GetComponentsInChildren(wordHolders);
        }

        //Test does current word position contain point pos, return if true, null if false
        public WordPosition PosOnHolder(Vector2 pos)
        {
            // Predetermined slots are skipped, so a drop can land only on a free or used slot; the
            // first slot in list order whose rectangle contains the screen point wins.
            foreach (var wordPos in wordHolders)
            {
                if ((wordPos.status != WordPosition.WordPositionStatus.Predetermined)
                    && RectTransformUtility.RectangleContainsScreenPoint(
                    wordPos.transform as RectTransform, pos, guiCam))
                {
                    return wordPos;
                }
            }
            // Didn't find anything, return null
            return null;
        }

        //First free position index, -1 if no free positions
        public int GetFirstFreePosIndex()
        {
            // Unlike GetFirstFreePos, this tolerates wordHolders not being set up yet and then
            // returns -1.
            if (wordHolders != null)
            {
                for (int i = 0; i < wordHolders.Count; i++)
                {
                    if (wordHolders[i].status == WordPosition.WordPositionStatus.Free)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        //First free holder
        public WordPosition GetFirstFreePos()
        {
            // Needs SetupWordHolders to have run, since wordHolders is null before that.
            for (int i = 0; i < wordHolders.Count; i++)
            {
                var wordPos = wordHolders[i];
                if (wordPos.status == WordPosition.WordPositionStatus.Free)
                {
                    return wordPos;
                }
            }
            return null;
        }

        //All word slots are full
        public bool SentenceReady()
        {
            // An empty or missing slot list never counts as ready.
            if (wordHolders == null || wordHolders.Count <= 0)
            {
                return false;
            }
            for (int i = 0; i < wordHolders.Count; i++)
            {
                if (wordHolders[i].status == WordPosition.WordPositionStatus.Free)
                {
                    // Only the first free slot decides. In freestyle, at least the two slots
                    // before it must be filled: with slots 0 and 1 used and slot 2 free this
                    // returns true, but with slot 1 free it returns false.
                    if (freestyle && i >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // No slot is free, so every slot is used or predetermined.
            return true;
        }

        /// <summary>
        /// Joins each layout child's loggingName in order with '|', using an empty part for a child
        /// with no tile. The separator is added only once the builder is non-empty, so empty
        /// leading slots disappear: empty, b, c gives "b|c", while a, empty, c gives "a||c".
        /// </summary>
        internal string GetCurrentLoggingSentence()
        {
            Transform t = sentenceLayout.transform;
            var sentence = new StringBuilder();
            for (int i = 0; i < t.childCount; i++)
            {
                SentenceTrialObject tile = t.GetChild(i).GetComponentInChildren<SentenceTrialObject>();
                string wordStr;
                if (tile != null)
                {
                    wordStr = tile.Item.loggingName;
                }
                else
                {
                    wordStr = String.Empty;
                }
                if (sentence.Length > 0) sentence.Append('|');
                sentence.Append(wordStr);
            }

            return sentence.ToString();
        }

        /// <summary>
        /// Walks the children like GetCurrentLoggingSentence but uses PlainText. allTargets turns
        /// false as soon as any child holds no tile, so it tells whether every slot is filled, not
        /// whether the words are right.
        /// </summary>
        internal string GetCurrentSentence(out bool allTargets)
        {
            Transform t = sentenceLayout.transform;
            var sentence = new StringBuilder();
            allTargets = true;
            for (int i = 0; i < t.childCount; i++)
            {
                SentenceTrialObject tile = t.GetChild(i).GetComponentInChildren<SentenceTrialObject>();
                string wordStr;
                if (tile != null)
                {
                    wordStr = tile.Item.PlainText;
                }
                else
                {
                    allTargets = false;
                    wordStr = String.Empty;
                }
                if (sentence.Length > 0) sentence.Append("|");
                sentence.Append(wordStr);
            }

            return sentence.ToString();
        }

        /// <summary>
        /// Coroutine that flashes the line in highlightColor and tweens it back to white over 0.5
        /// s. It waits for that tween, then empties every slot from last to first and calls
        /// completeListener.
        /// </summary>
        internal IEnumerator RemoveAll(Color highlightColor, DefaultDelegate completeListener = null)
        {
            Transform trans = sentenceLayout.transform;
            var line = layoutImage;
            line.color = highlightColor;
            GoKitLite.instance.GraphicColorTo(line,
            0.5f, Color.white);
            yield return new UnityEngine.WaitForSeconds(0.5f);
            for (int i = trans.childCount - 1; i >= 0; i--)
            {
                // Every layout child must carry a WordPosition. Setting CurrentText to null resets
                // the tile's position, marks the slot Free and restores its placeholder.
                trans.GetChild(i).GetComponent<WordPosition>().CurrentText = null;
            }

            if (completeListener != null) completeListener();
        }


        internal IEnumerator RemoveIncorrect(string modelSentence, DefaultDelegate completeListener)
        {
            Transform trans = sentenceLayout.transform;
            // The model needs exactly one part per layout child, in the same '|' format
            // GetCurrentSentence builds, because part i is compared with child i.
            string[] modelParts = modelSentence.Split('|');
            if (modelParts.Length != trans.childCount)
            {
                throw new InvalidOperationException("Model word count does not match transform child count");
            }
            // First pass only colours tiles: red for a mismatch, white for a match.
            for (int i = trans.childCount - 1; i >= 0; i--)
            {
                SentenceTrialObject tile = trans.GetChild(i).GetComponentInChildren<SentenceTrialObject>();
                if (tile != null)
                {
                    if (!tile.Item.PlainText.Equals(modelParts[i]))
                    {
                        SetDisabledColor(tile.draggableText, wrongColor);
                    }
                    else
                    {
                        SetDisabledColor(tile.draggableText, Color.white);
                    }
                }
            }
            // The one-second pause lets the player see the red tiles before they are taken out.
            yield return new UnityEngine.WaitForSeconds(1f);
            // Second pass: wrong tiles leave their slots and get their colour reset to white for
            // reuse. Slots with no tile are set to null again, which keeps them Free and refreshes
            // their placeholder.
            for (int i = trans.childCount - 1; i >= 0; i--)
            {
                Transform positionTr = trans.GetChild(i);
                WordPosition wordPos = positionTr.GetComponent<WordPosition>();
                SentenceTrialObject tile = positionTr.GetComponentInChildren<SentenceTrialObject>();
                if (tile != null)
                {
                    if (!tile.Item.PlainText.Equals(modelParts[i]))
                    {
                        wordPos.CurrentText = null;
                        SetDisabledColor(tile.draggableText, Color.white);
                    }
                }
                else
                {
                    wordPos.CurrentText = null;
                }

            }

            completeListener();
        }

        /// <summary>
        /// ColorBlock is a struct, so it is copied, edited and assigned back; assigning
        /// disabledColor on the property directly would not compile.
        /// </summary>
        private void SetDisabledColor(DraggableText draggableText, Color color)
        {
            var colors = draggableText.colors;
            colors.disabledColor = color;
            draggableText.colors = colors;
        }

        /// <summary>
        /// Tap handler: a tile outside the line goes to the first free slot, and a placed tile is
        /// taken out of its slot.
        /// </summary>
        internal void ToggleObject(SentenceTrialObject trialObject)
        {
            // Toggle not in place
            if (!trialObject.draggableText.InPlace)
            {
                WordPosition pos = GetFirstFreePos();
                if (pos == null)
                {
                    // With no free slot the tile stays where it is, and the method returns before
                    // raising the update event.
                    Debug.LogWarning("No free positions!");
                    return;
                }
                pos.CurrentText = trialObject;
            }
            else
            {
                var wordPos = trialObject.draggableText.Holder;
                if (wordPos != null)
                {
                    // In freestyle, the emptied slot moves to the end both in the hierarchy and in
                    // wordHolders. Remaining words close up at the front, and the next tile lands
                    // after them; for example, removing the word in slot 0 of "a b c" leaves "b c"
                    // followed by a free slot.
                    if (freestyle)
                    {
                        wordPos.transform.SetAsLastSibling();
                        wordHolders.Remove(wordPos);
                        wordHolders.Add(wordPos);
                    }
                    wordPos.CurrentText = null;
                }
            }
            SentenceUpdated();
        }

        private void SentenceUpdated()
        {
            if (sentenceUpdatedEvent != null)
            {
                sentenceUpdatedEvent.Invoke();
            }
        }

        /// <summary>
        /// Each bubble starts as transparent white and fades in over 0.5 s, starting 0.25 s after
        /// the previous one. The line's UIFade then gets the summed delay, which is 0.75 s with
        /// three bubbles, and the callback is passed through with it.
        /// </summary>
        public void ShowThoughtBubbles(UnityAction onCompleteCall)
        {
            float delay = 0.25f;
            float time = 0.5f;
            float timer = 0f;
            for (int i = 0; i < thoughtBubbles.Length; i++)
            {
                GameObject bubble = thoughtBubbles[i];
                bubble.SetActive(true);
                Image img = bubble.GetComponent<Image>();
                img.color = new Color(1f, 1f, 1f, 0f);
                GoKitLite.instance.GraphicColorTo(img, time, Color.white)
                .setDelay(timer).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                timer += delay;
            }
            sentenceLayout.gameObject.SetActive(true);
            RectTransform rect = sentenceLayout.transform as RectTransform;
            rect.UIFade(time, 0f, 1f, timer, onCompleteCall);
        }

        /// <summary>
        /// Hides the bubbles and the line instantly, with no fade.
        /// </summary>
        public void HideSpeechBubbles()
        {
            for (int i = 0; i < thoughtBubbles.Length; i++)
            {
                GameObject bubble = thoughtBubbles[i];
                bubble.SetActive(false);
            }
            sentenceLayout.gameObject.SetActive(false);
        }
    }

}
