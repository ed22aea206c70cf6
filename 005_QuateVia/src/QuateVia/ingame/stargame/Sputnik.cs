/*
 * A clickable satellite that crosses the top of the view once per flight. Fly tweens a wrapper
 * object from left to right over flyOverTime. Meanwhile the satellite's own local position rises
 * and then falls in two half-length tweens, and 0.1 seconds after the fall it invokes OnDisable to
 * end the pass. Enabled is the single switch for the renderer, clickability and strobe, and
 * switching it off also stops the three stored tweens. A click explodes the satellite: it is
 * switched off, the explosion particles and sound play, and ExplosionObservers fire once the
 * longer of the two has run.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.ingame.stargame;
using QuateVia.sound;
using Prime31.GoKitLite;

namespace QuateVia.ingame.stargame
{
    /// <summary>
    /// A class for animating a sputnik satelite moving in the sky.
    /// 
    /// Includes the flying, rotation and explosion animation and
    /// responds to user clicks by exploding
    /// </summary>
    public class Sputnik : MonoBehaviour
    {
        /// <summary>
        /// Fired after the satelite has finished its explosion animation
        /// </summary>
        public event AnimationFinishedHandler ExplosionObservers;

        /// <summary>
        /// Time for the satelite to fly over the sky
        /// </summary>
        private const float flyOverTime = 6f;

        /// <summary>
        /// How long to wait between consecutive fly-overs
        /// </summary>
        private const float flyOverWaitTime = 2f;

        /// <summary>
        /// The tween running the horizontal flight
        /// </summary>
        private int horizontalFlyingTweenId = -1;

        /// <summary>
        /// The tween running the vertical upwards flight
        /// </summary>
        private int verticalUpFlyingTweenId = -1;

        /// <summary>
        /// The tween running the vertical downwards flight
        /// </summary>
        private int verticalDownFlyingTweenId = -1;

        /// <summary>
        /// Empty game object used to tween the position of the satelite. The position of this object is used to start the tween.
        /// The position of the satelite is inherited like it was a child object. 
        /// </summary>
        private GameObject wrapper;

        /// <summary>
        /// A sound played when the SputnikExplosionSound animation is triggered
        /// </summary>
        public AudioClip explosionSound;

        /// <summary>
        /// Particles that are played when this instance is exploded
        /// </summary>
        private ParticleSystem explosionAnimation;

        /// <summary>
        /// Particles that are played while the satelite is flying
        /// </summary>
        private ParticleSystem strobeAnimation;
        
        /// <summary>
        /// The renderer component that is used to turn the satelite on and off
        /// </summary>
        private Renderer _renderer;

        /// <summary>
        /// Is this instance currently playing the explosion animation.
        /// </summary>
        public bool IsExploding
        {
            get
            {
                // This stays true for a running explosion after Enabled turns false, since the
                // explosion system is not switched off along with the satellite.
                return explosionAnimation != null && explosionAnimation.isPlaying;
            }
        }

        /// <summary>
        /// Is this satelite active and  fly-overs enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Reads the renderer, so the value is valid only after Awake has set _renderer.
                return _renderer.enabled;
            }
            set
            {
                gameObject.SetClickable(value);
                _renderer.enabled = value;
                strobeAnimation.gameObject.SetActive(value);  // enable / disable strobe animation as well

                // Tweens are stopped only when switching off, and only while a GoKitLite instance
                // exists. The ids stay at -1 until a first flight stores them.
                if (!value && GoKitLite.HasInstance)
                {
                    GoKitLite.instance.stopTween(verticalUpFlyingTweenId, false);
                    GoKitLite.instance.stopTween(verticalDownFlyingTweenId, false);
                    GoKitLite.instance.stopTween(horizontalFlyingTweenId, false);
                }
            }
        }

        /// <summary>
        /// When we are disabled we disable all the tweens for sure
        /// </summary>
        private void OnDisable()
        {
            // This is also the target of the Invoke at the end of each flight, which is how a pass
            // ends.
            Enabled = false;
        }

        private void Awake()
        {
            _renderer = GetComponent<Renderer>();

            // Prepare wrapper object
            wrapper = gameObject.Wrap("Sputnik Animation Wrapper");

            // find particle children from hierarchy to animation playback:
            strobeAnimation = transform.Find("Strobe Light").GetComponent<ParticleSystem>();
            // Both children must exist with these names, or GetComponent on the null result
            // throws.
            explosionAnimation = transform.Find("Explosion Particle").GetComponent<ParticleSystem>();

            // Attach mouse click listener to this GameObject            
            gameObject.AddEventListener<MouseClickedEvent>(HandleClickEvent);

            // Disable sputnik at start
            Enabled = false;
        }

        /// <summary>
        /// Start the explosion particle animation and trigger the explosion sound effect.
        /// </summary>
        private void Explode()
        {
            // Disable sputnik
            Enabled = false;

            // play explosion
            explosionAnimation.gameObject.SetActive(false);
            // Toggling the object off and on, then calling Stop and Clear, restarts the explosion
            // from no particles even if an earlier one is still showing.
            explosionAnimation.gameObject.SetActive(true);
            explosionAnimation.Stop();
            explosionAnimation.Clear();
            explosionAnimation.Play();
            SoundEngine.Instance.Play(explosionSound, 1, 1);

            // Set timer to wait explosio finish (particle animation or sound clip)
            CancelInvoke("HandleExplosionFinishing");
            // Cancelling first leaves a single pending notification. The wait is the longer of the
            // sound and the particle lifetime: a 1.2 second clip with a lifetime of 2 waits 2
            // seconds.
            Invoke("HandleExplosionFinishing", Mathf.Max(explosionSound.length, explosionAnimation.main.startLifetime.constant));
        }

        /// <summary>
        /// Fires the explosion finished event.
        /// </summary>
        private void HandleExplosionFinishing()
        {
            // notify observers that the animation has finished
            if (ExplosionObservers != null) ExplosionObservers();
        }

        /// <summary>
        /// Start the satelite flying animation once
        /// </summary>
        public void StartFlyingOnce()
        {
            StartFlying(false);
        }

        /// <summary>
        /// Start the satelite flying animation
        /// </summary>
        /// <param name="loop">If set to <c>true</c> loop is performed until exploded.</param>
        public void StartFlying(bool loop)
        {
            // Calls made while the satellite is already enabled are ignored, so a second flight
            // cannot start on top of a running one.
            if (Enabled == false)
            {
                Enabled = true;
                Fly();
            }
        }

        /// <summary>
        /// Start the satelite flying animation. Will loop until exploded.
        /// </summary>
        public void StartFlying()
        {
            StartFlying(true);
        }

        /// <summary>
        /// Starts the explosion animation when play receives a click event
        /// </summary>
        /// 
        /// <param name="e">The event being triggered</param>
        private void HandleClickEvent(MouseEvent e)
        {
            // The event's contents are ignored; any click explodes the satellite.
            Explode();
        }

        /// <summary>
        /// Performs the satelite fly over. Disables the satelite when the fly over completes.
        /// </summary>
        private void Fly()
        {
            /*  Flying can be disabled at any time if the user wins the game. 
                To prevent the animation queue from filling up, just return if disabled */
            if (Enabled == false)
            {
                return;
            }

            var cam = Camera.main;

            // Calculates points from the sides of the camera view
            var leftSide = cam.ViewportToWorldPoint(new Vector3(0f, 0f, cam.nearClipPlane));
            // These are the bottom-left and top-right corners of the view at the near plane, so
            // together they give the view's x and y extents.
            var rightSide = cam.ViewportToWorldPoint(new Vector3(1f, 1f, cam.nearClipPlane));

            // Calculate the flight path
            var start  = new Vector3(leftSide.x - _renderer.bounds.size.x, leftSide.y + (rightSide.y - leftSide.y) * RandRange.RandFloat(0.75f, 0.9f), wrapper.transform.position.z);
            // Start and finish sit one renderer width outside the left and right edges, so the
            // satellite enters and leaves fully out of view. The height is 75 to 90 percent of the
            // way up the view: with the view spanning y -5 to 5 and a factor of 0.8, y is 3.
            var finish = new Vector3(rightSide.x + _renderer.bounds.size.x, start.y, wrapper.transform.position.z);

            // Move wrapper to start location. The position of the wrapper is then used to calculate the end point for the local tween.
            wrapper.transform.position = start;
               
            // Tween the position of the wrapper to end-point
            horizontalFlyingTweenId = GoKitLite.instance
                .positionTo(wrapper.transform, flyOverTime, finish, false)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
                .getId();
            
            // Create tween up and down to end-point. Starts playing at the same time with the horizontal tween
            var verticalMovement = 1f;

            // The vertical motion is a local tween on the satellite itself, laid over the
            // wrapper's horizontal tween. This half lasts flyOverTime / 2, which is 3 seconds, and
            // eases out so it slows near local y 1.
            var upwards = GoKitLite.instance
                .localPositionTo(transform, flyOverTime / 2f, new Vector3(0, verticalMovement, 0), false)
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseOut);
     
            // The fall is created only when the rise completes, so the two halves together span
            // the same 6 seconds as the horizontal tween.
            upwards.setCompletionHandler((target) => {
                
                // The fall ends at local y -1, 2 units below the top of the rise.
                var downwards = GoKitLite.instance
                    .localPositionTo(target, flyOverTime / 2f, new Vector3(0, -verticalMovement, 0), false)
                    .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
                
                verticalDownFlyingTweenId = downwards.getId();
                
                // disable the satelite 0.1 sec after the downwards move completes
                downwards.setCompletionHandler((tr) => {
                    // OnDisable is invoked by name. It does not disable the component; it sets
                    // Enabled to false, which hides the satellite and stops its tweens.
                    Invoke("OnDisable", 0.1f); });
            });
            verticalUpFlyingTweenId = upwards.getId();
        }
    }
}
