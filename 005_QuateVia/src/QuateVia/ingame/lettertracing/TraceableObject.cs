/*
 * Turns pointer clicks and drags on a letter into hits on its trace points and reports when the
 * letter counts as traced. The path since the last pointer position is sampled in world space, and
 * untraced points near a sample are marked. Once the traced points' radii reach 92 percent of the
 * total, the face color is animated to filledColor and OnTraceCompleted fires. The owning game
 * supplies Points, Game, the callback and the colors, and calls ResetTrace between trials.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace QuateVia.ingame.lettertracing {
    public class TraceableObject : BaseTrialObject, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler {

        // font material color property
        private const string FACE_COLOR = "_FaceColor";

        private const float FILL_ANIM_LENGTH = 0.5f;

        public delegate void TraceDelegate(TraceableObject tracedObj);

        public Color filledColor = Color.white;

        private bool _fullyTraced;

        public List<TracePoint> Points { get; set; }

        public TraceDelegate OnTraceCompleted;

        private Vector3 prevPoint;

        private Camera mainCam;
        private Material textMat;
        private Color origFaceColor;

        private Coroutine fillRoutine;

        private bool isTracing;

        /// <summary>
        /// Setting false restores the original face color, and any assignment stops a running fill
        /// animation.
        /// </summary>
        public bool FullyTraced {
            get { return _fullyTraced; }
            set { 
                _fullyTraced = value;

                // reset color & stop mat fill coroutine
                if (_fullyTraced == false && textMat != null) {
                    textMat.SetColor(FACE_COLOR, origFaceColor);
                }

                if (fillRoutine != null) {
                    Game.StopCoroutine(fillRoutine);
                    fillRoutine = null;
                }
            }
        }

        /// <summary>
        /// Letter visibility is tied to the whole object's active state.
        /// </summary>
        public override bool TextEnabled {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public bool IsClickable { get; set; }

        public LetterTracingGame Game { get; set; }
        
        /// <summary>
        /// fontMaterial gives this text its own material instance, so changing its face color
        /// affects only this letter; OnDestroy destroys that instance.
        /// </summary>
        void Start() {
            mainCam = Camera.main;

            textMat = GetComponentInChildren<TMP_Text>().fontMaterial;
            origFaceColor = textMat.GetColor(FACE_COLOR);
        }

        private void OnDestroy() {
            if (fillRoutine != null) {
                StopCoroutine(fillRoutine);
                fillRoutine = null;
            }
            
            Destroy(textMat);
            textMat = null;
        }

        /// <summary>
        /// Destroys every trace point object immediately and empties the shared list in place, so
        /// the game can refill it in the same frame.
        /// </summary>
        public void ResetTrace() {
            FullyTraced = false;
            isTracing = false;

            if (fillRoutine != null) {
                Game.StopCoroutine(fillRoutine);
                fillRoutine = null;
            }

            for (int i = Points.Count - 1; i >= 0; i--) {
                DestroyImmediate(Points[i].gameObject);
            }

            Points.Clear();
        }

        public void OnBeginDrag(PointerEventData eventData) {
            if(IsClickable == false) return;
            prevPoint = GetWorldPos(eventData.position);
            isTracing = true;
        }

        public void OnDrag(PointerEventData eventData) {
            if(IsClickable == false) return;

            if (isTracing) {
                HandleTracing(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData) {
            if (IsClickable == false) return;

            if (isTracing) {
                HandleTracing(eventData);
            }
            isTracing = false;
        }

        /// <summary>
        /// A click sets prevPoint to its own position, so HandleTracing tests only that spot.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (IsClickable == false) return;

            prevPoint = GetWorldPos(eventData.position);

            HandleTracing(eventData);
        }

        private void HandleTracing(PointerEventData eventData) {
            if (FullyTraced || IsClickable == false) {
                return;
            }

            // A letter with no points completes on the first touch, without the fill animation;
            // because the game leaves the non-target's list empty, touching it reports a wrong
            // answer right away.
            if (Points.Count <= 0) {
                FullyTraced = true;
                isTracing = false;
                fillRoutine = null;

                OnTraceCompleted?.Invoke(this);
                return;
            }

            var newPoint = GetWorldPos(eventData.position);

            var d = newPoint - prevPoint;

            bool longMovement = false;

            // Moves longer than one world unit are sampled every half unit: a 3-unit move gives a
            // step of 1/6 and samples at t = 0, 1/6 ... 5/6. Shorter moves test only the previous
            // position, and the new position is tested on the next call.
            if (d.sqrMagnitude > 1) {
                longMovement = true;
                Debug.DrawLine(prevPoint, newPoint, Color.blue, 2);
            }

            float t = 0;
            float step = longMovement ? 0.5f / d.magnitude : 1f;

            do {
                var linPoint = Vector3.Lerp(prevPoint, newPoint, t);

                foreach (var p in Points) {
                    if (p.Traced == false) {
                        var dist = (p.transform.position - linPoint).sqrMagnitude;

                        // The hit distance is a fixed one world unit (squared distance below 1)
                        // whatever the point's Radius.
                        if (dist < 1f) {
                            p.Traced = true;
                            // Enabling the point lets the game's Update grow it to its full size.
                            p.enabled = true;
                        }
                    }
                }

                t += step;
            } while (t < 1);

            prevPoint = newPoint;

            // Check if fully traced

            float accumTraced = 0;
            float accumAll = 0;

            foreach (var p in Points) {
                if (p.Traced) {
                    // count the area, radius squared not needed here
                    accumTraced += p.Radius;
                }

                accumAll += p.Radius;
            }

            // Radii are summed instead of points counted: with 25 equal points, 23 traced points
            // (92 percent) are enough.
            if (accumTraced >= accumAll * 0.92f) {
                // Full army!
                FullyTraced = true;
                isTracing = false;

                // The fill runs on the game's behaviour, so deactivating this object does not end
                // it.
                fillRoutine = Game.StartCoroutine(FillAnim());
            }
        }

        /// <summary>
        /// Lerps the face color from the original to filledColor over half a second, then hides
        /// every point and reports completion.
        /// </summary>
        private IEnumerator FillAnim() {
            var fadeTime = 0f;

            while (fadeTime < FILL_ANIM_LENGTH) {
                fadeTime += Time.deltaTime;

                textMat.SetColor(FACE_COLOR,
                    Color.Lerp(origFaceColor, filledColor, Mathf.Clamp01(fadeTime / FILL_ANIM_LENGTH)));

                yield return null;
            }

            fillRoutine = null;

            foreach (var p in Points) {
                p.Hide();
            }

            OnTraceCompleted?.Invoke(this);
        }

        /// <summary>
        /// The z value is forced to 0 so that trace distances are measured in the XY plane only;
        /// without a main camera every position is the origin.
        /// </summary>
        private Vector3 GetWorldPos(Vector2 screenPos) {
            if (mainCam != null) {
                var p = mainCam.ScreenToWorldPoint(screenPos);
                p.z = 0;
                return p;
            }

            return Vector3.zero;
        }

        protected override void Activate() {
            IsClickable = true;
        }

        protected override void Disable() {
            IsClickable = false;
        }

        /// <summary>
        /// Hides the letter and clears its points, but leaves it clickable for its next activation.
        /// </summary>
        public override void ResetTrialObject() {
            gameObject.SetActive(false);

            IsClickable = true;

            ResetTrace();
        }
    }
}
