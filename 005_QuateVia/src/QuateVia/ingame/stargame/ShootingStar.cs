/*
 * A star that flies from a random screen edge to a target point, then bursts and twinkles, and can
 * later be exploded. Shoot places the star, clears its trail and runs a 0.5 second linear
 * GoKitLite tween whose completion calls Burst. Burst raises the flying-finished event and plays
 * the burst and twinkle effects; Explode hides the star and plays the explosion. The three effects
 * are child ParticleAnimationMonitors found by name in Awake, and their shared finish handler
 * recomputes IsAnimating and raises the burst or explosion event.
 */
using UnityEngine;
using QuateVia.game;
using Prime31.GoKitLite;

namespace QuateVia.ingame.stargame
{
    public class ShootingStar : MonoBehaviour
    {
        /// <summary>
        /// Fired when the star has finished an animation.
        /// </summary>
        /// <param name="star">The star.</param>
        public delegate void StarAnimationFinishedHandler(ShootingStar star);

        /// <summary>
        /// Fired when the star has finished its burst animation.
        /// </summary>
        public event StarAnimationFinishedHandler BurstAnimationFinishedObservers;

        /// <summary>
        /// Fired when the star has finished its explosion animation.
        /// </summary>
        public event StarAnimationFinishedHandler ExplosionAnimationFinishedObservers;

        /// <summary>
        /// Fired when the star is no longer flying
        /// </summary>
        public event StarAnimationFinishedHandler FlyingAnimationFinishedObservers;

        public Vector3 targetPosition;

        private ParticleAnimationMonitor burstEffect;
        private ParticleAnimationMonitor twinkleEffect;
        private ParticleAnimationMonitor explosionEffect;
        /// <summary>
        /// Unit vector from the start point to the target, kept from Shoot so that Burst can aim
        /// the burst along the flight line.
        /// </summary>
        private Vector3 direction;

        /// <summary>
        /// Is this star's animation playing
        /// </summary>
        public bool IsAnimating { get { return playing; } }
        private bool playing;

        private void Awake()
        {
            // Each child must exist with this exact name; otherwise Find returns null and calling
            // GetComponent on it throws.
            burstEffect = transform.Find("Star Burst").GetComponent<ParticleAnimationMonitor>();
            burstEffect.AnimationFinishedObservers += HandleAnimationFinishing;

            twinkleEffect = transform.Find("Star Twinkle").GetComponent<ParticleAnimationMonitor>();
            twinkleEffect.AnimationFinishedObservers += HandleAnimationFinishing;

            explosionEffect = transform.Find("Star Explosion").GetComponent<ParticleAnimationMonitor>();
            explosionEffect.AnimationFinishedObservers += HandleAnimationFinishing;
        }

        /// <summary>
        /// Shoot star to target position
        /// </summary>
        /// <param name="targetPosition">The target position.</param>
        public void Shoot(Vector3 targetPosition)
        {
            this.targetPosition = targetPosition;
            Shoot();
        }

        /// <summary>
        /// Shoot star to target position
        /// </summary>
        public void Shoot()
        {
            var cam = Camera.main;
            var viewportPosition = Vector3.zero;
            // The switch handles 0 (left), 1 (top) and 2 (right); any other value leaves
            // viewportPosition at zero.
            var pos = RandRange.RandInt(0, 3);
            // For the top edge, randm spans the full width; for the sides it starts at 0.5, so
            // stars entering from a side come from the upper half.
            var randm = RandRange.RandFloat((pos == 1) ? 0.0f : 0.5f, 1.0f - 0);
            const float pad = 0.1f;

            // star can start coming from either side of the screen and top. Here convert this to viewport normalized 
            // coordinates
            switch (pos)
            { 
                case 0:
                    // left side
                    viewportPosition = new Vector3(0.0f, Mathf.Clamp(randm, cam.WorldToViewportPoint(targetPosition).y + pad, 1), cam.nearClipPlane);
                    break;
                case 1: 
                    // top
                    viewportPosition = new Vector3(randm, 1, cam.nearClipPlane); 
                    break;
                case 2:
                    // right side
                    viewportPosition = new Vector3(1, Mathf.Clamp(randm, cam.WorldToViewportPoint(targetPosition).y + pad, 1), cam.nearClipPlane); 
                    break;
            }
            // convert the viewport position to world position
            var world = cam.ViewportToWorldPoint(viewportPosition);

            // make sure the star is in the right plane
            world.z = targetPosition.z;
            // Taking the target's z keeps the whole flight in one plane.
            transform.position = world;
         
            // direction we are shooting: needed when bursting as bursts goes along the shooting line
            direction = (targetPosition - world).normalized;
            // Clearing the trail stops it from drawing a streak from the star's previous position
            // to the new start.
            GetComponent<TrailRenderer>().Clear();

            // The tween ends exactly at targetPosition, and its completion starts Burst.
            GoKitLite.instance
                .positionTo(transform, 0.5f, targetPosition, false)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
                .setCompletionHandler(tr => Burst());

            playing = true;
        }

        private void Burst()
        {
            // Flying observers hear of the arrival before any effect starts, even when there is no
            // burst effect.
            if (FlyingAnimationFinishedObservers != null) FlyingAnimationFinishedObservers(this);

            if (burstEffect == null)
            {
                return;
            }
            burstEffect.transform.forward = direction;
            burstEffect.MonitoredPlay();
            twinkleEffect.MonitoredPlay();
            playing = true;
        }

        /// <summary>
        /// Explode this instance.
        /// </summary>
        public void Explode()
        {
            // Disable the halo component
            var halo = gameObject.GetComponent("Halo");
            if (halo != null && halo is Behaviour) (halo as Behaviour).enabled = false;

            // Hide the model
            var mesh = gameObject.GetComponent<MeshRenderer>();
            if (mesh != null) mesh.enabled = false;

            if (explosionEffect != null) explosionEffect.MonitoredPlay();
            playing = true;

        }

        private void HandleAnimationFinishing(ParticleAnimationMonitor effect)
        {
            // Twinkle is not counted, so IsAnimating can turn false while the twinkle is still
            // playing.
            playing = explosionEffect.IsPlaying || burstEffect.IsPlaying;

            // A finished twinkle raises no event.
            if (effect == explosionEffect)
            {
                if (ExplosionAnimationFinishedObservers != null) ExplosionAnimationFinishedObservers(this);
            }
            else if (effect == burstEffect && BurstAnimationFinishedObservers != null)
            {
                BurstAnimationFinishedObservers(this);
            }
        }
    }
}
