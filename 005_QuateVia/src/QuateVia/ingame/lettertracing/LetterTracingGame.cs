/*
 * Runs one trial of the letter-tracing activity by placing two items on the left and right texts,
 * with the target on a random side. Only the target letter is drawn into a texture by an offscreen
 * camera, and that texture is scanned into a grid of weighted points that become trace point
 * objects over the visible letter. Both TraceableObject children report back through one
 * completion callback. A target completion slides the letter to the center and ends the trial,
 * while a non-target completion shakes the letter and ends the trial when the shake finishes. The
 * point lists are shared by reference with the traceable objects, so they are cleared and refilled
 * in place and never replaced.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.levels;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.lettertracing {

    public class LetterTracingGame : BaseTrialGame {
        #region Inspector fields
        // Font asset, material & other shizzle

        [Header("LetterTracingGame")]
        [SerializeField]
        private LetterTracingFont defaultFont;

        // RT render of target text

        [SerializeField]
        private TMP_Text rtText;

        /// <summary>
        /// Disabled in Awake, so this camera draws only when RenderTextMask calls Render on it.
        /// </summary>
        [SerializeField]
        private Camera rtCamera;

        [SerializeField]
        private Color correctLetterColor = Color.green;

        [SerializeField]
        private Color wrongLetterColor = Color.white;
        
        /// <summary>
        /// Side length in pixels of both square mask textures; it also sets the trace point grid,
        /// because the scan step is a twentieth of it (256 gives a step of 12 pixels).
        /// </summary>
        [SerializeField]
        private int maskTextureSize = 256;

        /// <summary>
        /// Each trial only the target side's mask gets a sprite; the other side's sprite is set to
        /// null.
        /// </summary>
        [SerializeField]
        private SpriteMask leftMask;

        [SerializeField]
        private SpriteMask rightMask;

        [SerializeField]
        private TMP_Text leftText;

        [SerializeField]
        private TMP_Text rightText;

        // Trace point holders

        [Header("Trace points")]
        [SerializeField]
        private Transform tracePointsHolderLeft;

        [SerializeField]
        private Transform tracePointsHolderRight;

        [SerializeField]
        private GameObject tracePointPrefab;

        [Header("Debug")]
        [SerializeField]
        private RawImage debugViewLeft;

        [SerializeField]
        private RawImage debugViewRight;

        #endregion
        #region Private fields

        /// <summary>
        /// Reused across trials: RenderTextMask overwrites their pixels in place, only the Sprite
        /// wrappers are destroyed and recreated, and the textures themselves are destroyed in
        /// OnDestroy.
        /// </summary>
        private Texture2D leftTex;
        private Texture2D rightTex;

        private Sprite leftRTSprite;
        private Sprite rightRTSprite;

        /// <summary>
        /// Packs two values captured in Awake: x and y hold the left mask's original local scale
        /// and z holds its original local y position; GenerateTraceObjects scales both by the font
        /// size ratio.
        /// </summary>
        private Vector3 origMaskScalePos;

        internal TraceableObject LeftTraceObj { get; private set; }
        internal TraceableObject RightTraceObj { get; private set; }

        /// <summary>
        /// These list instances are handed to the traceable objects in Awake, so they must be
        /// cleared and refilled in place; assigning a new list here would leave
        /// TraceableObject.Points holding the old one.
        /// </summary>
        private List<TracePoint> leftPoints = new List<TracePoint>();
        private List<TracePoint> rightPoints = new List<TracePoint>();

        private List<Vector3> debugPoints;

        /// <summary>
        /// Shared buffer for GetWorldCorners, filled bottom-left, top-left, top-right,
        /// bottom-right.
        /// </summary>
        private static readonly Vector3[] corners = new Vector3[4];

        /// <summary>
        /// Offsets in world units that are scaled by the font ratio and added to the corner-based
        /// origin of every trace point.
        /// </summary>
        private const float pointOffsetX = 0.25f;
        private const float pointOffsetY = 0.5f;

        #endregion

        /// <summary>
        /// Creates the mask textures, wires both traceable objects to this game and to the shared
        /// point lists, records the mask's original transform and applies the font, all before
        /// base.Awake runs.
        /// </summary>
        protected override void Awake() {
            leftTex = new Texture2D(maskTextureSize, maskTextureSize, TextureFormat.ARGB32, false);
            rightTex = new Texture2D(maskTextureSize, maskTextureSize, TextureFormat.ARGB32, false);

            if (leftTex == null || rightTex == null) {
                Debug.LogError("Unable to create textures for letter masks!");
            }
            else {
                leftTex.name = "LeftLetterTexture";
                rightTex.name = "RightLetterTexture";

                if (debugViewLeft != null) {
                    debugViewLeft.texture = leftTex;
                }

                if (debugViewRight != null) {
                    debugViewRight.texture = rightTex;
                }
            }

            // Disable RT cam
            rtCamera.enabled = false;

            LeftTraceObj = leftText.GetComponentInChildren<TraceableObject>();
            RightTraceObj = rightText.GetComponentInChildren<TraceableObject>();

            // Both letters share one completion callback, which tells them apart by the isTarget
            // flag of their item.
            LeftTraceObj.OnTraceCompleted = RightTraceObj.OnTraceCompleted = OnTraceCompleted;
            LeftTraceObj.Game = RightTraceObj.Game = this;

            LeftTraceObj.Points = leftPoints;
            RightTraceObj.Points = rightPoints;

            // They stay hidden until GenerateTrial activates them.
            LeftTraceObj.gameObject.SetActive(false);
            RightTraceObj.gameObject.SetActive(false);

            origMaskScalePos = leftMask.transform.localScale;
            origMaskScalePos.z = leftMask.transform.localPosition.y;

            // Check if there's an override

            var useFont = defaultFont;

            // A LetterTracingFont asset named LetterTracingFontOverride in a Resources folder
            // replaces the inspector font for both the mask render and the visible letters.
            var fontOverrideAsset = Resources.Load<LetterTracingFont>("LetterTracingFontOverride");
            if (fontOverrideAsset != null) {
                useFont = fontOverrideAsset;
                print("Found font override!");
            }
            
            // The mask text uses the plain material and the visible letters use the overlay
            // material; the alpha scan reads the plain render.
            rtText.font = useFont.fontAsset;
            rtText.fontSharedMaterial = useFont.fontMaterialPlain;

            leftText.font = rightText.font = useFont.fontAsset;
            leftText.fontSharedMaterial = rightText.fontSharedMaterial = useFont.fontMaterialOverlay;

            base.Awake();
        }

        protected override void Start() {
            base.Start();

            // With no background scene, the instructions and the first trial start here after a
            // 0.2 second delay.
            if (backgroundScenes == BackgroundSceneMode.None) {
                PlayLevelInstructionsAndStartTrial(0.2f);
            }

            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }

        /// <summary>
        /// After a wrong or canceled trial both letters lose their points and fill color; after a
        /// correct one nothing is reset here, so the filled target keeps its color while
        /// CorrectAnswerRoutine fades it out.
        /// </summary>
        private void OnTrialEnding() {
            if (trialResult == TrialResult.Canceled || trialResult == TrialResult.Wrong) {
                LeftTraceObj.ResetTrace();
                RightTraceObj.ResetTrace();
            }
        }

        /// <summary>
        /// Textures made with new are not freed with the scene, so they are destroyed explicitly.
        /// </summary>
        protected override void OnDestroy() {
            Destroy(leftTex);
            Destroy(rightTex);

            leftTex = rightTex = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Builds a test level of three letter pairs written as raw content strings, with the two
        /// letters of each pair separated by a bar.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            GameLevel level = new GameLevel("LetterTracing");
            level.AddContentRawData("b | d");
            level.AddContentRawData("i | l");
            level.AddContentRawData("m | n");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        /// <summary>
        /// Builds one trial: it activates both letters, puts the target on a random side, renders
        /// only the target's mask and trace points, sets the fill colors and plays the instruction,
        /// then returns the trial's items unchanged.
        /// </summary>
        protected internal override List<adaptation.TrialItem> GenerateTrial() {
            // Only the Sprite wrappers are destroyed here; the textures under them are reused by
            // RenderTextMask below.
            if (leftRTSprite != null) {
                Destroy(leftRTSprite);
            }

            if (rightRTSprite != null) {
                Destroy(rightRTSprite);
            }

            trialItemFactory.activeTrialObjects.Add(LeftTraceObj);
            trialItemFactory.activeTrialObjects.Add(RightTraceObj);

            LeftTraceObj.gameObject.SetActive(true);
            RightTraceObj.gameObject.SetActive(true);

            LeftTraceObj.ItemState = RightTraceObj.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            LeftTraceObj.IsClickable = RightTraceObj.IsClickable = true;

            // get text

            var items = activeTrial.Items;

            // Exactly two items are expected; with more than two only the first non-target is
            // shown, and the warning does not stop the trial.
            if (items.Count != 2) {
                Debug.LogWarning($"{nameof(LetterTracingGame)} needs exactly two items, got {items.Count}!");
            }

            var targetItem = activeTrial.firstTarget;
            adaptation.TrialItem nonTargetItem = null;

            // The first item that is not the target by reference becomes the non-target.
            foreach (var item in items) {
                if (item != targetItem) {
                    nonTargetItem = item;
                    break;
                }
            }

            // randomize left/right

            bool targetToTheLeft = Random.value > 0.5f;

            // These locals shadow the text fields, which is why the fields are reached through
            // this below.
            string leftText, rightText;

            // Random.value > 0.5 puts the target on the left about half the time; only the target
            // side is rendered into a mask texture and sprite.
            if (targetToTheLeft) {
                leftText = targetItem.RichText;
                rightText = nonTargetItem.RichText;

                leftRTSprite = RenderTextMask(leftText, leftTex);
                rightRTSprite = null;
            }
            else {
                leftText = nonTargetItem.RichText;
                rightText = targetItem.RichText;

                leftRTSprite = null;
                rightRTSprite = RenderTextMask(rightText, rightTex);
            }

            this.leftText.text = leftText;
            this.rightText.text = rightText;
            this.leftText.alpha = this.rightText.alpha = 1;

            leftMask.sprite = leftRTSprite;
            rightMask.sprite = rightRTSprite;

            var visibleTexts = new List<TMP_Text>() { this.leftText, this.rightText };

            // Sizes are normalized before the trace points are placed, because
            // GenerateTraceObjects reads the resulting leftText.fontSize to scale them.
            ItemTextResizer.NormalizeTextSizeTMP(visibleTexts);

            // reset trace points

            LeftTraceObj.ResetTrace();
            // Destroys the previous trial's point objects and empties both lists, so the
            // non-target's list stays empty; an empty list makes any touch on that letter complete
            // at once in HandleTracing.
            RightTraceObj.ResetTrace();

            // generate trace points
            
            var letterPoints = ComputeLetterTracePoints(targetToTheLeft ? leftTex : rightTex);
            // This is the same list instance the target's TraceableObject holds; passing it by ref
            // does not replace it.
            var tracePointList = targetToTheLeft ? leftPoints : rightPoints;

            GenerateTraceObjects(letterPoints, targetToTheLeft ? this.leftText.rectTransform : this.rightText.rectTransform,
                targetToTheLeft ? tracePointsHolderLeft : tracePointsHolderRight, ref tracePointList);

            // save references

            LeftTraceObj.Item = targetToTheLeft ? targetItem : nonTargetItem;
            // Each object's Item decides in OnTraceCompleted whether its completion counts as
            // correct.
            RightTraceObj.Item = targetToTheLeft ? nonTargetItem : targetItem;

            LeftTraceObj.filledColor = targetToTheLeft ? correctLetterColor : wrongLetterColor;
            // The target always fills with correctLetterColor and the other letter with
            // wrongLetterColor.
            RightTraceObj.filledColor = targetToTheLeft ? wrongLetterColor : correctLetterColor;

            // Clears any rotation left on either letter by WrongAnswerRoutine.
            LeftTraceObj.transform.localRotation = RightTraceObj.transform.localRotation = Quaternion.identity;

            // show & play

            SetTrialInstruction();

            PlayTrialInstruction(); //use the default duration

            return items;
        }

        /// <summary>
        /// Called by either letter when it is fully traced, after its fill animation, or on the
        /// first touch of a letter that has no points.
        /// </summary>
        private void OnTraceCompleted(TraceableObject tracedObj) {
            if (activeTrial == null) {
                return;
            }

            // Further input on this letter stops before the result is handled.
            tracedObj.IsClickable = false;

            if (tracedObj.Item.isTarget) {
                // Correct!
                // Get next one
                if (trialResult == TrialResult.NotAnswered) {
                    // Only a trial that has no answer yet is scored as correct on first try and
                    // reported through CorrectClicked.
                    trialResult = TrialResult.CorrectOnFirst;
                    CorrectClicked(tracedObj.gameObject, 1, true, default(Vector3), true);
                }

                // StartCoroutine runs the routine up to its first yield right away, so the other
                // letter's fade has started and trialAnimPlaying is true before EndTrial is
                // called.
                StartCoroutine(CorrectAnswerRoutine(tracedObj));
                trialBehaviour.EndTrial();
            }
            else {
                // Nope!

                trialResult = TrialResult.Wrong;

                // Both letters' fill colors become the wrong color, so neither letter fills with
                // the correct color for the rest of this trial.
                LeftTraceObj.filledColor = RightTraceObj.filledColor = wrongLetterColor;

                WrongClicked(tracedObj.gameObject, true, default, true);
                // The trial ends in the shake's final completion handler, not here.
                WrongAnswerRoutine(tracedObj.transform);
            }
        }

        /// <summary>
        /// Fades the other letter, slides the traced one to the horizontal center over about one
        /// second and replays the stimulus, then fades the traced letter and restores its
        /// positioner once that fade is done.
        /// </summary>
        private IEnumerator CorrectAnswerRoutine(TraceableObject tracedObj) {
            // Fade out the other trial item
            var otherObj = tracedObj == LeftTraceObj ? RightTraceObj : LeftTraceObj;

            FadeAndResetTrialItem(otherObj.gameObject, false, 0.5f);

            var positioner = tracedObj.GetComponentInChildren<ScreenPercentagePositioner>();
            // The positioner is disabled while horizontalPos is animated and re-enabled with the
            // original value at the end.
            positioner.enabled = false;

            var origPos = positioner.horizontalPos;

            trialBehaviour.trialAnimPlaying = true;

            // Make the letter move to the center

            var time = 0f;

            // time / 1f is the fraction of a one-second move; SmoothStep eases from origPos to
            // 0.5, so with origPos 0.25 at time 0.5 the position is 0.375.
            while (time < 1) {
                time += Time.deltaTime;

                positioner.horizontalPos = Mathf.SmoothStep(origPos, 0.5f, Mathf.Clamp01(time / 1f));
                positioner.UpdatePosition();

                yield return null;
            }

            ReplayStimuli();

            yield return new WaitForSeconds(1f);

            // The flag is cleared only after the move, the replay and a further one-second wait.
            trialBehaviour.trialAnimPlaying = false;
            FadeAndResetTrialItem(tracedObj.gameObject, false, 0.5f);

            yield return new WaitForSeconds(0.5f);

            positioner.enabled = true;
            positioner.horizontalPos = origPos;
            positioner.UpdatePosition();
        }

        /// <summary>
        /// Shakes the letter around its starting rotation with three chained GoKitLite tweens: to
        /// +10 degrees in 0.05 s, to -10 degrees in 0.1 s and back in 0.05 s, about 0.2 s in all,
        /// then ends the trial.
        /// </summary>
        private void WrongAnswerRoutine(Transform trans) {
            var currentRot = trans.localEulerAngles;
            var rot = new Vector3(0, 0, 10);

            var tween = GoKitLite.instance.localRotationTo(trans, 0.05f, rot + currentRot)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

            // The handlers capture rot, so flipping and then zeroing its z changes the target of
            // each following tween, while currentRot keeps the starting angle.
            tween.setCompletionHandler(t => {
                rot.z = -rot.z;

                tween = GoKitLite.instance.localRotationTo(t, 0.1f, rot + currentRot)
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

                tween.setCompletionHandler(tr => {
                    rot.z = 0;

                    tween = GoKitLite.instance.localRotationTo(tr, 0.05f, rot + currentRot)
                        .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

                    tween.setCompletionHandler(tr2 => {
                        // done, end trial

                        trialBehaviour.EndTrial();
                    });
                });
            });
        }

        /// <summary>
        /// TracePoint has no Update of its own. Its enabled flag marks the points to animate: it is
        /// set when a point is traced and cleared by Hide, and points are driven here only while a
        /// trial is active.
        /// </summary>
        protected override void Update() {
            base.Update();

            if (activeTrial == null) {
                return;
            }

            foreach (var point in leftPoints) {
                if (point.enabled) {
                    point.AnimatePoint();
                }
            }
            
            foreach (var point in rightPoints) {
                if (point.enabled) {
                    point.AnimatePoint();
                }
            }
        }

        /// <summary>
        /// Shows or hides both letter texts and both masks together.
        /// </summary>
        public void OnSetTrialItemsVisible(List<BaseTrialObject> trialObjects, bool visible) {
            leftMask.enabled = visible;
            rightMask.enabled = visible;
            leftText.enabled = visible;
            rightText.enabled = visible;
        }

        /// <summary>
        /// Returns false; the letter font is chosen in Awake instead, from the inspector asset or
        /// the override asset.
        /// </summary>
        public override bool SupportsCustomFonts() {
            return false;
        }

        #region Masking

        /// <summary>
        /// Editor context-menu check: renders two random letters, Nordic letters included, into
        /// both masks and generates trace points for the left one, keeping the raw points in
        /// debugPoints.
        /// </summary>
        [ContextMenu("Test masks")]
        public void TestMasks() {
            if (leftRTSprite != null) {
                Destroy(leftRTSprite);
            }

            if (rightRTSprite != null) {
                Destroy(rightRTSprite);
            }
            
            // Test mask gen

            const string letters = "abcdefghijklmnopqrstuvwxyzåäöABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ";

            string leftLetter = letters[Random.Range(0, letters.Length)].ToString();
            string rightLetter = letters[Random.Range(0, letters.Length)].ToString();

            leftRTSprite = RenderTextMask(leftLetter, leftTex);
            rightRTSprite = RenderTextMask(rightLetter, rightTex);

            // Set to masts
            leftText.text = leftLetter;
            rightText.text = rightLetter;
            leftMask.sprite = leftRTSprite;
            rightMask.sprite = rightRTSprite;

            debugPoints = ComputeLetterTracePoints(leftTex);

            GenerateTraceObjects(debugPoints, leftText.rectTransform, tracePointsHolderLeft, ref leftPoints);

            LeftTraceObj.ResetTrace();
            RightTraceObj.ResetTrace();
        }

        /// <summary>
        /// Draws text through the disabled rtCamera into a temporary render texture, copies the
        /// result into tex and wraps tex in a new Sprite that the caller owns and must destroy.
        /// </summary>
        private Sprite RenderTextMask(string text, Texture2D tex) {
            var rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);

            rtText.text = text;

            // render to temporary RT

            rtCamera.targetTexture = rt;
            // Render draws one frame on demand even though the camera is disabled.
            rtCamera.Render();

            // ReadPixels copies from RenderTexture.active, so it is set only for the copy and
            // cleared after; Apply uploads the copied pixels so the sprite shows them.
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
            tex.Apply();
            RenderTexture.active = null;

            RenderTexture.ReleaseTemporary(rt);
            rtCamera.targetTexture = null;

            // A pixels-per-unit value of 100 * width / 512 keeps the sprite 5.12 world units wide
            // for any mask size: 256 pixels at 50 per unit gives 5.12, and so does 512 at 100. The
            // pivot is centered.
            var sprite = Sprite.Create(tex, new Rect(0, 0, rt.width, rt.height), new Vector2(0.5f, 0.5f),
                100 * tex.width / 512f, 0, SpriteMeshType.FullRect);
            
            sprite.name = "Mask_" + text;

            return sprite;
        }

        /// <summary>
        /// Places one trace point per normalized letter point over the visible text. Positions,
        /// point sizes and the mask are scaled by the visible font size over the render font size.
        /// tracePoints is cleared and refilled in place.
        /// </summary>
        private void GenerateTraceObjects(List<Vector3> points, RectTransform trans, Transform parent, ref List<TracePoint> tracePoints) {
            trans.GetWorldCorners(corners);

            // w is the world height of the rect, from the bottom-left to the top-left corner, and
            // it scales both axes.
            var w = corners[1].y - corners[0].y;

            var fontSize = leftText.fontSize;
            var texFontSize = rtText.fontSize;

            // Visible font size over render font size: 150 over 300 gives 0.5, which halves the
            // mask, its offset and every point.
            var fontSizeRatioInv = fontSize / texFontSize;

            var mask = trans.GetComponentInChildren<SpriteMask>();
            // All three axes use the original x scale times the ratio; the original y position
            // kept in origMaskScalePos.z is scaled the same way.
            mask.transform.localScale = new Vector3(
                origMaskScalePos.x * fontSizeRatioInv,
                origMaskScalePos.x * fontSizeRatioInv,
                origMaskScalePos.x * fontSizeRatioInv);

            mask.transform.localPosition = new Vector3(0, origMaskScalePos.z * fontSizeRatioInv, 0);

            tracePoints.Clear();

            foreach (var p in points) {
                // Worked example with ratio 1 and w 4: the corner offset is (-4 + 0.25, -4 + 0.5)
                // * 0.5 = (-1.875, -1.75), and a point at (0.5, 0.5) adds (2, 2), so it lands at
                // (0.125, 0.25) from the text's position.
                var pos = trans.position +
                          new Vector3(-w + pointOffsetX * fontSizeRatioInv, -w + pointOffsetY * fontSizeRatioInv, 0) *
                          0.5f * fontSizeRatioInv +
                          new Vector3(p.x, p.y, 0) * w * fontSizeRatioInv;

                var go = Instantiate(tracePointPrefab, pos, Quaternion.identity, parent);

                // Radius is stored as .z
                go.transform.localScale = tracePointPrefab.transform.localScale * p.z * fontSizeRatioInv;

                // get component

                var tracePoint = go.GetComponent<TracePoint>();

                // OrigScale is set before Traced because the Traced setter copies OrigScale into
                // TargetScale; Hide then zeroes the scale and disables the point until it is
                // traced.
                if (tracePoint != null) {
                    tracePoint.OrigScale = go.transform.localScale.x;
                    tracePoint.Traced = false;
                    tracePoint.Radius = p.z * fontSizeRatioInv;
                    tracePoint.Hide();

                    tracePoints.Add(tracePoint);
                }
            }
        }

        /// <summary>
        /// Scans the mask texture on a grid spaced a twentieth of its width and keeps each grid
        /// pixel with alpha above 31 as (x / width, y / height, average alpha around it). The
        /// average becomes the point's radius, so points in thick stroke centers are larger than
        /// points at stroke edges.
        /// </summary>
        private List<Vector3> ComputeLetterTracePoints(Texture2D tex) {
            Color32[] pixels = tex.GetPixels32();

            // At 256 pixels the step is 12, which gives at most 22 by 22 grid positions, from 0 to
            // 252.
            var step = Mathf.Max(1, tex.width / 20);

            var letterPoints = new List<Vector3>();

            int y = 0;

            while (y < tex.height) {
                int x = 0;

                while (x < tex.width) {
                    int currentPixelIndex = y * tex.width + x;

                    // Alpha runs from 0 to 255, so pixels at about an eighth opacity or less are
                    // skipped.
                    if (pixels[currentPixelIndex].a > 31) {
                        // With step 12 the window half-width is 4, so each average covers up to 9
                        // by 9 pixels.
                        float averageAlpha = GetAverageAlpha(pixels, x, y, tex, step / 3);

                        var p = new Vector3((float)x / tex.width, (float)y / tex.height, averageAlpha);
                        letterPoints.Add(p);
                    }

                    x += step;
                }


                y += step;
            }

            return letterPoints;
        }

        /// <summary>
        /// Mean alpha, from 0 to 1, over a square window of half-width samples around (cx, cy),
        /// clipped at the texture edges so that pixels near the edges average fewer samples;
        /// samples below 1 is raised to 1.
        /// </summary>
        private float GetAverageAlpha(Color32[] pixels, int cx, int cy, Texture2D tex, int samples) {
            int count = 0;
            samples = Mathf.Max(1, samples);

            int sampleX1 = Mathf.Max(0, cx - samples);
            int sampleX2 = Mathf.Min(tex.width - 1, cx + samples);
            int sampleY1 = Mathf.Max(0, cy - samples);
            int sampleY2 = Mathf.Min(tex.height - 1, cy + samples);

            float accumAlpha = 0;

            for (int j = sampleY1; j <= sampleY2; j++) {
                for (int i = sampleX1; i <= sampleX2; i++) {
                    var pixelCol = pixels[j * tex.width + i];
                    accumAlpha += pixelCol.a / 255f;
                    count++;
                }
            }

            if (count > 0) {
                return accumAlpha / count;
            }

            return 0;
        }
        #endregion

    }
}
