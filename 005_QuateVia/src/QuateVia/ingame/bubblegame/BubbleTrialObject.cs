/*
 * Drives one letter bubble through its life: appearing, being vacuumed into the funnel, or
 * bursting. AppearAt grows it from almost nothing. VacuumToFunnel makes it kinematic, glides it to
 * the funnel and shrinks it, then calls GameModule.BubbleVacuumed. Explode switches off physics,
 * swaps the sprite, swells the bubble and calls GameModule.HandleBubbleExplosion, so GameModule
 * must be assigned before either path runs. Tween IDs are kept so StopTweens can cancel running
 * tweens before new ones start, and ResetTrialObject restores the physics state so the bubble can
 * be reused.
 */
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.Rendering;

namespace QuateVia.ingame.bubblegame {
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(SortingGroup))]
    public class BubbleTrialObject : SpriteTrialObject {

        [Header("BubbleTrialObject")]
        [SerializeField]
        private float appearAnimDuration = 0.5f;

        public float Scale { get; private set; }
        public Rigidbody2D Body { get; private set; }
        public BubbleGame GameModule { get; set; }
        public bool Hilighted { get; set; }

        /// <summary>
        /// A value of zero means no scale tween is tracked; StopTweens sets it back to zero after
        /// cancelling.
        /// </summary>
        int scaleTweenID;
        SortingGroup sortingGroup;
        /// <summary>
        /// Captured once in Awake so Mark can lower it to a fraction and ResetTrialObject can
        /// restore it after Explode zeroes it.
        /// </summary>
        float defaultGravity;
        int moveTweenID;
        
        protected override void Awake() {
            base.Awake();
            sortingGroup = GetComponent<SortingGroup>();
            Body = GetComponent<Rigidbody2D>();
            defaultGravity = Body.gravityScale;
        }

        void OnDestroy() {
            StopTweens();
        }

        void StopTweens() {
        	// Cancels only when a GoKitLite instance exists, and clears each ID after stopping so
        	// a repeated call does nothing for it.
        	if (GoKitLite.HasInstance) {
	            if (scaleTweenID != 0) {
	                GoKitLite.instance.stopTween(scaleTweenID);
	                scaleTweenID = 0;
	            }
	            if (moveTweenID != 0) {
	                GoKitLite.instance.stopTween(moveTweenID);
	                moveTweenID = 0;
	            }
            }
        }

        /// <summary>Moves the bubble at a specified position</summary>
        /// <param name="position">Position where it should appear</param>
        /// <param name="scale">Bubble scale</param>
        public void AppearAt(Vector3 position, float scale) {
            transform.position = position;
            transform.localScale = new Vector3(scale, scale, scale);
            Scale = scale;
            // Mass grows with size; for example, scale 0.5 gives mass 1 and scale 1.5 gives mass
            // 3.
            Body.mass = 2 * scale;
            // Bigger bubbles take longer to pop in; with the default 0.5 s and scale 1.2 the
            // Back-eased growth from 0.001 lasts 0.6 s.
            var tween = GoKitLite.instance.scaleFrom(transform, appearAnimDuration * scale, new Vector3(0.001f, 0.001f, 0.001f))
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut);
            scaleTweenID = tween.getId();
            sortingGroup.enabled = true;
            // The sorting group stays on only while the appear tween plays and is turned off when
            // it completes.
            tween.setCompletionHandler((tr) => sortingGroup.enabled = false);
        }

        /// <summary>
        /// Pushes the bubble to the funnel and vacuums it into the funnel.
        /// </summary>
        /// <param name="funnelPos">Funnel position.</param>
        public void VacuumToFunnel(Vector3 funnelPos) {
            StopTweens();

            sortingGroup.enabled = true;

            // Kinematic so the rigidbody does not fight the position tween.
            Body.isKinematic = true;
            // The squared distance is clamped to 0..4 and scaled to 0..1; a bubble 1 unit away
            // gives 0.25, so the move lasts 1.25 s and the shrink runs from 0.75 s to 1.25 s,
            // ending as the bubble arrives.
            float distance = Mathf.Clamp((transform.position - funnelPos).sqrMagnitude, 0.0f, 4.0f) / 4.0f;
            var tween = GoKitLite.instance.positionTo(transform, 1.0f + distance, funnelPos)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            tween.setCompletionHandler((tr) => GameModule.BubbleVacuumed(this));
            moveTweenID = tween.getId();

            // The shrink tween takes the scale slot while the move keeps its own ID, so StopTweens
            // can cancel both.
            tween = GoKitLite.instance.scaleTo(transform, 0.5f, new Vector3(0.001f, 0.001f, 0.001f))
                .setDelay(0.5f + distance)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            scaleTweenID = tween.getId();
        }

        /// <summary>
        /// Explodes bubble
        /// </summary>
        /// <param name="correct">If set to <c>true</c> correct.</param>
        /// <param name="delay">Delay before starting to pop.</param>
        public void Explode(bool correct, float delay) {
            sortingGroup.enabled = true;
            // Gravity is zeroed at once, even when the burst itself is scheduled for later.
            Body.gravityScale = 0.0f;

            // The delay applies only when it is positive and an EventScheduler exists; otherwise
            // the burst happens immediately.
            if (delay > 0 && EventScheduler.HasInstance)
                EventScheduler.Instance.ScheduleEvent(() => ExplodeInternal(correct), delay);
            else
                ExplodeInternal(correct);
        }

        void ExplodeInternal(bool correct) {
            // Show explosion animation.
            BackSprite = GameModule.burstingBubbleSprite;

            // ensure that bubble won't fall before message has been heard
            Body.simulated = false;

            // A wrong answer hides the letter and tints the burst sprite with the wrong colour.
            if (!correct) {
                text.gameObject.SetActive(false);
                BackSpriteColor = GameModule.wrongBubbleColor;
            }

            StopTweens();

            // Grows from the current scale by a quarter over 0.25 s, so scale 1 ends at 1.25.
            scaleTweenID = GoKitLite.instance.scaleTo(transform, 0.25f, transform.localScale * 1.25f)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
                .getId();

            // The game module is told only after the visual change has started.
            GameModule.HandleBubbleExplosion(this);
        }

        /// <summary>Hilights bubble</summary>
        /// <param name="highlightedBubbleSprite">Sprite/animation used for hilighted bubble</param>
        /// <param name="hilight">If set to <c>true</c> hilight</param>
        internal void Mark(Sprite highlightedBubbleSprite, bool hilight) {
            // A bubble is marked only once until ResetTrialObject clears Hilighted; with hilight
            // false it is still marked and its gravity still lowered.
            if (Hilighted)
                return;
            if (hilight) {
                BackSprite = highlightedBubbleSprite;
                text.color = Color.white;
                text.enableVertexGradient = false;
                var pulseAnim = GetComponent<PulseAnimation>();
                if (pulseAnim != null)
                    pulseAnim.enabled = true;
            }
            // Falls more slowly when marked; a default gravity of 1 becomes 0.75.
            Body.gravityScale = defaultGravity * 0.75f;
            Hilighted = true;
        }

        public override void ResetTrialObject() {
            base.ResetTrialObject();
            StopTweens();

            // Undoes what ExplodeInternal and VacuumToFunnel changed, so a reused bubble falls
            // normally again.
            Body.simulated = true;
            Body.gravityScale = defaultGravity;
            Body.isKinematic = false;
            Hilighted = false;

            var pulseAnim = GetComponent<PulseAnimation>();
            if (pulseAnim != null) {
                pulseAnim.enabled = false;
            }
        }
    }
}
