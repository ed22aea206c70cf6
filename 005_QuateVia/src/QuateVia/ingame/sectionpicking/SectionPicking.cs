/*
 * Runs the "tap the wrong words" exercise. GenerateTrial reads the first trial item's text, where
 * an asterisk marks each word to remove, and shows that text with the asterisks stripped. OnClick
 * toggles a word's selection, recolours it and places a pooled cross image over it. ApplySentence
 * compares the selection with the starred words: a wrong answer resets the selection so the
 * learner can try again, and a right answer ends the trial. HideTrialItemsAfterDelay then puffs
 * the crosses away, shows the corrected sentence and waits for ContinueFinishingTrial.
 * GetRobotClickPosition and GetWispTarget pick the next useful tap for the test robot and the hint
 * wisp.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using QuateVia.ingame.sentenceforming;
using QuateVia.adaptation;
using UnityEngine.UI;
using QuateVia.levels;

namespace QuateVia.ingame.sectionpicking
{
    public class SectionPicking : BaseTrialGame, ITextClickingModule
    {
        [Header("SectionPicking")]
        public TextMeshProUGUI trialText;

        /// <summary>
        /// TextMeshPro word indices the learner has currently selected, in click order. There are
        /// no duplicates, because a second click on a word removes it.
        /// </summary>
        private List<int> selectedIndices;
        /// <summary>
        /// Cross image shown over each selected word, keyed by word index. After a correct answer
        /// the crosses stay here until HideTrialItemsAfterDelay removes them.
        /// </summary>
        private Dictionary<int, GameObject> crossImages;
        /// <summary>
        /// Indices of the asterisk-marked tokens, counted over the space-separated model text. They
        /// are compared with TextMeshPro word indices, so the two counts are expected to line up
        /// word for word.
        /// </summary>
        private List<int> correctIndices;
        /// <summary>
        /// Text colour captured in Awake before any recolouring, used to restore deselected words.
        /// </summary>
        private Color defaultColor;

        public Image wordCrossPrefab;
        public Canvas levelCanvas;
        public Button applyButton;
        public ParticleSystem highlightParticles;

        [SerializeField] private ParticleSystem smoke;
        [SerializeField] private Button continueFinishingButton;

        [SerializeField] private SectionPickHandler sectionPickHandler;

        public Color highlightColor = Color.blue;
        public Color selectedColor = Color.gray;

        /// <summary>
        /// Reused buffer for the corrected sentence, emptied at the start of each build.
        /// </summary>
        private StringBuilder correctSentence = new StringBuilder();
        /// <summary>
        /// Current model text with its asterisks kept. It is re-split when the corrected sentence
        /// is built and is the key for recorded mistakes.
        /// </summary>
        private string modelText;

        private Camera guiCam;

        protected override void Awake()
        {
            base.Awake();
            trialBehaviour.defaultTrialDelay = 0.5f;

            guiCam = Game.GetGUICamera();
            // Captured before any word is tinted, so it holds the untouched base colour.
            defaultColor = trialText.color;
            selectedIndices = new List<int>();
            correctIndices = new List<int>();
            crossImages = new Dictionary<int, GameObject>();
            // Subscribed once here, so the handler runs at the end of every trial.
            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }

        private void OnTrialEnding()
        {
            // Only a cancelled trial needs this, because ApplySentence already disables the
            // handler on a correct answer.
            if (trialResult == TrialResult.Canceled)
            {
                // Stops further word taps from reaching OnClick while the cancelled trial winds
                // down.
                this.sectionPickHandler.enabled = false;
            }
        }
        // Helper method to set the color of a word by index
        private void SetWordColor(int wordIndex, Color color)
        {
            // Writes straight into the cached mesh colours, so nothing shows until
            // UpdateVertexData is called, as OnClick and ApplySentence do.
            TMP_TextInfo textInfo = this.trialText.textInfo;
            TMP_WordInfo wordInfo = textInfo.wordInfo[wordIndex];

            for (int i = wordInfo.firstCharacterIndex; i <= wordInfo.lastCharacterIndex; i++)
            {
                TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
                // Invisible characters such as spaces have no quad, so writing their vertices
                // would tint another glyph.
                if (!charInfo.isVisible)
                    continue;

                Color32[] colors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;

                // Each visible glyph is a quad of four vertices starting at vertexIndex, so all
                // four are set to colour the whole letter.
                colors[charInfo.vertexIndex] = color;
                colors[charInfo.vertexIndex + 1] = color;
                colors[charInfo.vertexIndex + 2] = color;
                colors[charInfo.vertexIndex + 3] = color;
            }
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("SectionPicking");
            level.contentRawData.Add("Mistake* make the sentence correct.");
            level.contentRawData.Add("Mark the third* word!");
            level.contentRawData.Add("Mark all the words*, that are before punctuation marks*. Correct*: maybe*?");

            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Turns back on the canvas and button that ContinueFinishingTrial and
            // HideTrialItemsAfterDelay switched off in the previous trial.
            this.levelCanvas.gameObject.SetActive(true);
            this.applyButton.gameObject.SetActive(true);
            this.sectionPickHandler.enabled = true;
            foreach (GameObject cross in this.crossImages.Values)
            {
                ObjectPool.Recycle(cross);
            }
            this.crossImages.Clear();
            this.selectedIndices.Clear();
            correctIndices.Clear();
            List<TrialItem> items = activeTrial.Items;
            modelText = items[0].RichText;
            // Example: "Mistake* make the sentence correct." splits so that token 0 carries the
            // asterisk, which makes correctIndices {0}.
            string[] words = this.modelText.Split(' ');

            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Contains("*"))
                {
                    correctIndices.Add(i);
                }
            }
            trialText.text = this.modelText.Replace("*", "");
            // Builds the text geometry now, so wordInfo and characterInfo are ready for the first
            // tap in this frame.
            this.trialText.ForceMeshUpdate();
            return items;
        }

        public void OnClick(Vector2 screenPosition)
        {
            int index = TMP_TextUtilities.FindNearestWord(this.trialText, screenPosition, this.guiCam);
            
            // A second tap on a selected word deselects it: its colour is restored and its cross
            // goes back to the pool.
            if (this.selectedIndices.Contains(index))
            {
                this.selectedIndices.Remove(index);
                SetWordColor(index, defaultColor);
                ObjectPool.Recycle(this.crossImages[index]);
                crossImages.Remove(index);
            }
            else
            {
                this.selectedIndices.Add(index);
                SetWordColor(index, this.selectedColor);
                Image cross = ObjectPool.Spawn(this.wordCrossPrefab);
                cross.transform.SetParent(this.levelCanvas.transform, false);
                this.crossImages[index] = cross.gameObject;
                TMP_TextInfo textInfo = this.trialText.textInfo;
                TMP_WordInfo wordInfo = textInfo.wordInfo[index];
                // If no line fully contains the word, the loop leaves the last line it examined in
                // lineInfo.
                TMP_LineInfo lineInfo = new TMP_LineInfo();

                // Find the correct line containing the word
                for (int i = 0; i < textInfo.lineCount; i++)
                {
                    lineInfo = textInfo.lineInfo[i];
                    if (lineInfo.firstCharacterIndex <= wordInfo.firstCharacterIndex &&
                        lineInfo.lastCharacterIndex >= wordInfo.lastCharacterIndex)
                        break;
                }

                // Get line ascender and descender
                float ascender = lineInfo.ascender;
                // Line metrics rather than glyph bounds are used, so every cross on a line has the
                // same height whatever the letters are.
                float descender = lineInfo.descender;

                // Calculate bounding box corners using line metrics
                Vector3 bottomLeft = this.trialText.transform.TransformPoint(
                    new Vector3(textInfo.characterInfo[wordInfo.firstCharacterIndex].bottomLeft.x, descender, 0f));
                Vector3 topRight = this.trialText.transform.TransformPoint(
                    new Vector3(textInfo.characterInfo[wordInfo.lastCharacterIndex].topRight.x, ascender, 0f));
                RectTransform canvasRect = this.levelCanvas.transform as RectTransform;

                // Viewport coordinates run from 0 to 1. Scaling by the canvas size and subtracting
                // half of it gives coordinates centred on the canvas, so the max minus min below
                // is the word's size in canvas units.
                Vector2 viewportMinPoint = guiCam.WorldToViewportPoint(bottomLeft);
                // Example: on a canvas 1000 wide, viewport x values of 0.2 and 0.5 map to -300 and
                // 0, which makes the cross 300 units wide.
                Vector2 canvasPositionMin = new Vector2(
                    (viewportMinPoint.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f),
                    (viewportMinPoint.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)
                );
                Vector2 viewportMaxPoint = guiCam.WorldToViewportPoint(topRight);
                Vector2 canvasPositionMax = new Vector2(
                    (viewportMaxPoint.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f),
                    (viewportMaxPoint.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)
            );

                cross.rectTransform.sizeDelta = new Vector2(canvasPositionMax.x - canvasPositionMin.x, canvasPositionMax.y - canvasPositionMin.y);
                Vector3 wordCenter = (bottomLeft + topRight) * 0.5f;
                // The size is set in canvas units, but the position is the world-space centre of
                // the word box.
                cross.transform.position = wordCenter;
            }
            // Confirming is possible only while at least one word is selected.
            this.applyButton.interactable = selectedIndices.Count > 0;
            
            // Pushes the colour changes made by SetWordColor to the rendered mesh.
            this.trialText.UpdateVertexData();
            this.UpdateWisp();
        }

        public void ApplySentence()
        {
            // Blocks a second confirm until the next tap enables the button again.
            this.applyButton.interactable = false;
            StringBuilder result = new StringBuilder();

            var textInfo = this.trialText.textInfo;
            // The selection has no duplicates, so equal counts plus every selected index being
            // starred means it matches the starred set exactly.
            bool correct = this.selectedIndices.Count == this.correctIndices.Count;

            foreach (int index in selectedIndices)
            {
                if (result.Length > 0)
                {
                    result.Append('|');
                }
                // Builds the logged answer: selected words in click order, joined by '|'.
                result.Append(textInfo.wordInfo[index].GetWord());
                if (!this.correctIndices.Contains(index))
                {
                    correct = false;
                }
            }
            if (correct)
            {
                // On success the crosses are left in place, so HideTrialItemsAfterDelay can puff
                // them away.
                foreach (int index in selectedIndices)
                {
                    Vector3 position = GetWordWorldCenter(index);
                    this.Highlight(position, true);
                }
                this.GiveCoinsForCoinsReward(1);
                this.UpdateTrialResult(true);
                ((SentenceItemBehaviour) itemBehaviour).SentenceFormed(result.ToString(), true);
            }
            else
            {
                // On failure each pick gets a green or red burst, and then the whole selection is
                // undone so the learner can try again in the same trial.
                foreach (int index in selectedIndices)
                {
                    Vector3 position = GetWordWorldCenter(index);
                    if (this.correctIndices.Contains(index))
                    {
                        this.Highlight(position, true);
                    }
                    else
                    {
                        this.Highlight(position, false);
                    }
                    SetWordColor(index, defaultColor);
                    ObjectPool.Recycle(this.crossImages[index]);
                }
                this.UpdateTrialResult(false);
                ((SentenceItemBehaviour) itemBehaviour).SentenceFormed(result.ToString(), false);
                this.trialText.UpdateVertexData();
                this.crossImages.Clear();
            }
            
            // Both branches start the next attempt with nothing selected.
            this.selectedIndices.Clear();
            if (correct)
            {
                // Only a correct answer ends the trial. A wrong one leaves the handler enabled and
                // the trial running.
                correctIndices.Clear();
                this.sectionPickHandler.enabled = false;
                this.trialBehaviour.EndTrial();
            }
        }
        
        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            // Hides the confirm button as soon as the trial starts hiding its items, before the
            // first pause.
            this.applyButton.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.7f);
            // After a wrong last attempt this dictionary is already empty, so only crosses left by
            // a correct answer make smoke.
            foreach (GameObject cross in this.crossImages.Values)
            {
                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                Vector3 position = cross.transform.position;
                emitParams.position = position;
                this.smoke.Emit(emitParams, 1);
                // Four smaller puffs spread within ±0.175 horizontally and ±0.075 vertically
                // around the cross centre, on top of the full-size puff.
                for (int i = 0; i < 4; i++)
                {
                    emitParams.position = position + new Vector3(UnityEngine.Random.Range(-1f, 1f) * 0.175f, UnityEngine.Random.Range(-1f, 1f) * 0.075f, 0f);
                    emitParams.startSize = 0.2f;
                    this.smoke.Emit(emitParams, 1);
                }
                ObjectPool.Recycle(cross);
            }
            crossImages.Clear();
            yield return new WaitForSeconds(0.6f);
            correctSentence.Length = 0;
            // Builds the corrected sentence by dropping the starred words. A trailing punctuation
            // mark of a dropped word is glued to the text before it, with no space.
            foreach (string word in this.modelText.Split(' '))
            {
                if (word.Contains("*"))
                {
                    // Example: "Mark all the words*, that" becomes "Mark all the, that", because
                    // the comma of the dropped word is kept.
                    if (word.EndsWith(",") || word.EndsWith(".") || word.EndsWith("!") || word.EndsWith("?") || word.EndsWith(":")   || word.EndsWith(";"))
                    {
                        correctSentence.Append(word.Substring(word.Length - 1));
                    }
                    continue;
                }
                if (correctSentence.Length > 0)
                {
                    correctSentence.Append(" ");
                }
                bool wasEmpty = correctSentence.Length == 0;
                correctSentence.Append(word);
                // Example: "Mistake* make the sentence correct." becomes "Make the sentence
                // correct." when the level allows changing case, because the new first word is
                // capitalised.
                if (wasEmpty && adaptation.levelSettings.itemSettings.allowChangeItemCase)
                {
                    correctSentence[0] = char.ToUpperInvariant(correctSentence[0]);
                }
            }
            this.trialText.SetText(correctSentence);
            this.continueFinishingButton.gameObject.SetActive(true);
            this.continueFinishingButton.interactable = true;
            levelAnimPlaying = true;
            // Holds the trial in its finishing state until ContinueFinishingTrial clears
            // levelAnimPlaying.
            while(levelAnimPlaying)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Releases the wait loop in HideTrialItemsAfterDelay and hides the exercise canvas until
        /// the next GenerateTrial.
        /// </summary>
        public void ContinueFinishingTrial()
        {
            this.continueFinishingButton.gameObject.SetActive(false);
            levelAnimPlaying = false;
            this.levelCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the same geometry as the cross placement in OnClick: the centre of the box spanning
        /// the word's first and last characters, with the line's ascender and descender as its top
        /// and bottom.
        /// </summary>
        private Vector3 GetWordWorldCenter(int wordIndex)
        {
            TMP_TextInfo textInfo = this.trialText.textInfo;
            TMP_WordInfo wordInfo = textInfo.wordInfo[wordIndex];
            TMP_LineInfo lineInfo = new TMP_LineInfo();
            // Find the line that contains this word
            for (int i = 0; i < textInfo.lineCount; i++)
            {
                lineInfo = textInfo.lineInfo[i];
                if (lineInfo.firstCharacterIndex <= wordInfo.firstCharacterIndex &&
                    lineInfo.lastCharacterIndex >= wordInfo.lastCharacterIndex)
                    break;
            }

            float ascender = lineInfo.ascender;
            float descender = lineInfo.descender;
            Vector3 bottomLeft = this.trialText.transform.TransformPoint(
                new Vector3(textInfo.characterInfo[wordInfo.firstCharacterIndex].bottomLeft.x, descender, 0f));
            Vector3 topRight = this.trialText.transform.TransformPoint(
                new Vector3(textInfo.characterInfo[wordInfo.lastCharacterIndex].topRight.x, ascender, 0f));

            return (bottomLeft + topRight) * 0.5f;
        }

        private void Highlight(Vector3 position, bool correct)
        {
            // Makes two bursts at the same point: a green or red one at the system's default size,
            // then a white one at a third of that constant size on top of it.
            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
            emitParams.position = position;
            emitParams.startColor = correct ? Color.green : Color.red;
            this.highlightParticles.Emit(emitParams, 1);
            emitParams.startColor = Color.white;
            emitParams.startSize = this.highlightParticles.main.startSize.constant * 0.33f;
            this.highlightParticles.Emit(emitParams, 1);
        }

        protected override void RecordItemMistake()
        {
            // The first try of a practice trial is never counted as a mistake.
            if (this.activeTrial.practiceTrial && this.activeTrial.tryCount <= 1)
            {
                return;
            }
            // A trial whose earlier result was already Wrong is not counted again.
            if (this.trialResultBefore == TrialResult.Wrong)
            {
                return;
            }
            // The mistake count is keyed by the starred model text. A missing key starts at zero,
            // so the first mistake stores 1.
            this.itemMistakes.TryGetValue(modelText, out var count);
            count++;
            this.itemMistakes[modelText] = count;
        }

        protected override string GetTrialInfoString()
        {
            StringBuilder result = new StringBuilder();

            // Returns an empty string until there is laid-out text and a set of starred words.
            // Otherwise it lists the starred words, one per line.
            if (trialText.textInfo.wordCount > 0 && correctIndices.Count > 0 && trialText.textInfo.characterCount > 0)
            {
                for (int i = 0; i < this.correctIndices.Count; i++)
                {
                    var wordInfo = trialText.textInfo.wordInfo[correctIndices[i]];
                    if (result.Length > 0)
                    {
                        result.Append('\n');
                    }
                    result.Append("" + wordInfo.GetWord());
                }
            }
            
            return result.ToString();
        }

        public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos)
        {
            // Undoes wrong picks first, tapping the cross of any selected word that is not
            // starred. Then it taps each starred word not yet selected, and it returns false once
            // the selection matches.
            if (this.sectionPickHandler.enabled)
            {
                foreach (KeyValuePair<int, GameObject> entry in this.crossImages)
                {
                    if (!this.correctIndices.Contains(entry.Key))
                    {
                        clickable = this.trialText.gameObject;
                        clickPos = guiCam.WorldToScreenPoint(entry.Value.transform.position);
                        return true;
                    }
                }
                for (int i = 0; i < this.correctIndices.Count; i++)
                {
                    int index = this.correctIndices[i];
                    if (!this.crossImages.ContainsKey(index))
                    {
                        Vector3 position = this.GetWordWorldCenter(index);
                        Vector3 screenPosition = guiCam.WorldToScreenPoint(position);
                        clickable = this.trialText.gameObject;
                        clickPos = screenPosition;
                        return true;
                    }
                }
            }
            // Reached when the handler is off or the selection is complete, so callers fall back
            // to something else, such as the apply button or a random click.
            clickable = null;
            clickPos = Vector3.zero;
            return false;
        }

        private WispTarget wispTarget;

        public WispTarget GetWispTarget()
        {
            // The target object is created once and then moved on each call.
            if (this.wispTarget == null)
            {
                GameObject wispTargetObject = new GameObject("WispTarget");
                this.wispTarget = wispTargetObject.AddComponent<WispTarget>();
            }
            GameObject clickable;
            Vector3 clickPos;
            if (this.sectionPickHandler.enabled && GetRobotClickPosition(out clickable, out clickPos))
            {
                this.wispTarget.transform.position = guiCam.ScreenToWorldPoint(clickPos);
                return this.wispTarget;
            }
            // With no word left to tap, the wisp points at the confirm button.
            this.wispTarget.transform.position = this.applyButton.transform.position;
            return this.wispTarget;
        }
    }
}
