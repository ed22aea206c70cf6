/*
 * Shows and hides a reward banner with a slide, scale and fade, plus optional particles and a
 * fanfare. Open, at once or after a delay, activates the banner, blocks input behind it, stops the
 * avatar and starts three tweens; closing becomes allowed only when the slide ends. Close, called
 * directly or by escape, runs the reverse tweens, then deactivates the object and calls the
 * listener once. The shared tween IDs let either phase cancel the other's animations first.
 */
using QuateVia.sound;
using QuateVia.ui;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
    public abstract class AnimatedBannerPopup : MonoBehaviour
    {
        [SerializeField]
        private float tweenDuration = 1f;
        [SerializeField]
        private AudioClip fanfareSound;

        [SerializeField]
        private ParticleSystem particles;

        [SerializeField]
        private GameObject contents;

        /// <summary>
        /// Pivot y the content slides from and back to; with a stored pivot y of 0.5 it starts
        /// shifted down by a quarter of its height.
        /// </summary>
        private const float hiddenPivot = 0.75f;
        private Vector2 contentPivot;
        
        /// <summary>
        /// Zero means no running tween; StopTweens relies on this.
        /// </summary>
        private int animTweenID;
        private int fadeTweenID;
        private int scaleTweenID;

        /// <summary>
        /// Set only when the opening slide completes, so escape can't close a half-opened banner.
        /// </summary>
        protected bool canClose;
        private DefaultDelegate onBannerClosedListener;

        protected virtual void Awake()
        {
            contentPivot = contents.GetComponent<RectTransform>().pivot;
            
            // Listen for global escape key to close the banner
            GInput.OnEscapePressedEvent += OnEscapePressed;
        }
        
        /// <summary>
        /// Returns whether the key was used, which happens only when closing is allowed.
        /// </summary>
        private bool OnEscapePressed()
        {
            if (canClose) {
                Close();
                return true;
            }
            return false;
        }

        protected virtual void OnDestroy()
        {
            StopTweens();
            // Unsubscribing keeps the global input event from calling a destroyed banner.
            GInput.OnEscapePressedEvent -= OnEscapePressed;
            onBannerClosedListener = null;
        }

        private void StopTweens()
        {
            if (GoKitLite.HasInstance) {
                if (animTweenID > 0) {
                    GoKitLite.instance.stopTween(animTweenID, false);
                    animTweenID = 0;
                }
                if (fadeTweenID > 0) {
                    GoKitLite.instance.stopTween(fadeTweenID, false);
                    fadeTweenID = 0;
                }
                if (scaleTweenID > 0) {
                    GoKitLite.instance.stopTween(scaleTweenID, false);
                    scaleTweenID = 0;
                }
            }
        }

        public void Open(float bannerDelay, DefaultDelegate onBannerClosedListener = null)
        {
            // The listener is stored at once, even when opening is delayed.
            this.onBannerClosedListener = onBannerClosedListener;
            if (bannerDelay > 0f)
            {
                EventScheduler.Instance.ScheduleEvent(OpenBanner, bannerDelay);
            } else 
                OpenBanner();
        }

        protected virtual void OpenBanner()
        {
            canClose = false;
            gameObject.SetActive(true);
            // Requires an EmptyBlockingGraphic and a CanvasGroup on this object; the graphic's
            // raycast target blocks clicks behind the banner while it is open.
            var emptyGraphic = GetComponent<EmptyBlockingGraphic>();
            emptyGraphic.raycastTarget = true;
                
            if (particles != null) {
                var mainModule = particles.main;
                // Close doubles the simulation speed, so it is reset to normal here.
                mainModule.simulationSpeed = 1f;
                particles.Play();
            }
            
            GUIHandler.DisabledUIObjects = true;
            if (AvatarNavigator.HasInstance)
            {
                AvatarNavigator.Instance.StopNavigating();
            }

            // Running close tweens are stopped first so they don't fight the opening ones.
            StopTweens();
            var rt = contents.GetComponent<RectTransform>();
            rt.pivot = new Vector2(contentPivot.x, hiddenPivot);
            var move = new Vector2TweenProperty(rt, "pivot", contentPivot);
            var animTween = GoKitLite.instance.propertyTween(move, tweenDuration)
                .setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
            animTweenID = animTween.getId();
            animTween.setCompletionHandler((tr) =>
            {
                canClose = true;
            });
            // Scale is reset so scaleFrom grows from 0.1 to full size even after a close that
            // ended at 0.5.
            rt.localScale = Vector3.one;

            scaleTweenID = GoKitLite.instance.scaleFrom(rt, tweenDuration, new Vector3(0.1f, 0.1f, 0.1f))
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
            var cg = GetComponent<CanvasGroup>();
            cg.interactable = true;
            cg.alpha = 0f;
            var fade = new FloatTweenProperty(cg, "alpha", 1f);
            fadeTweenID = GoKitLite.instance.propertyTween(fade, tweenDuration)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

            if(fanfareSound != null) SoundEngine.Instance.Play(fanfareSound);
        }

        public virtual void Close() {
            canClose = false;
            var emptyGraphic = GetComponent<EmptyBlockingGraphic>();
            emptyGraphic.raycastTarget = false;
            StopTweens();
            
            
            // Fireworks
            if (particles != null) {
                // Emission stops and the remaining particles play out at double speed.
                particles.Stop();
                var mainModule = particles.main;
                mainModule.simulationSpeed = 2f;
            }
            
            // Animation
            var rt = contents.GetComponent<RectTransform>();
            var move = new Vector2TweenProperty(rt, "pivot", new Vector2(contentPivot.x, hiddenPivot));
            var animTween = GoKitLite.instance.propertyTween(move, tweenDuration);
            animTweenID = animTween.getId();
            // The object is deactivated only after the slide back finishes; the listener is
            // cleared before it runs, so one that reopens the banner keeps its new listener.
            animTween.setCompletionHandler((tr) =>
            {
                gameObject.SetActive(false);
                if (onBannerClosedListener != null)
                {
                    var listener = onBannerClosedListener;
                    onBannerClosedListener = null;
                    listener();
                }
            });
            // UI is re-enabled as closing starts, not when it ends.
            GUIHandler.DisabledUIObjects = false;
            scaleTweenID = GoKitLite.instance.scaleTo(rt, tweenDuration, new Vector3(0.5f, 0.5f, 0.5f))
                .setEaseFunction(GoKitLiteEasing.Back.EaseIn).getId();
            var cg = GetComponent<CanvasGroup>();
            cg.interactable = false;
            var fade = new FloatTweenProperty(cg, "alpha", 0f);
            fadeTweenID = GoKitLite.instance.propertyTween(fade, tweenDuration)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
        }
    }
}
