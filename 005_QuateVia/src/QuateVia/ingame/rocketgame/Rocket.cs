/*
 * Drives one rocket body through a launch. RocketLaunchRoutine gives an impulse scaled by
 * Game.BoostAmount and a thrust period that FixedUpdate spends pushing along the nose, then waits
 * for a trigger contact to set IsLanded and for the body to come to rest. FailedLaunchRoutine
 * instead drops the rocket under gravity after a wait. FixedUpdate shares inFlight, lastPos and
 * accelerationTime with the launch routine and keeps the body inside the z range.
 */
using QuateVia.sound;
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.rocketgame
{
    [RequireComponent(typeof(Rigidbody))]
    public class Rocket : MonoBehaviour
    {
        [Header("Rocket")]
        [SerializeField]
        private float rocketAcceleration = 25f;
        [SerializeField]
        private float accelerationTimeMul = 1f;
        [SerializeField]
        private float rocketLauchForce;
        [SerializeField]
        private Transform rocketForcePoint;
        [SerializeField]
        private Transform centerOfMass;
        [SerializeField]
        private AudioClip impactSound;

        [Space]
        [SerializeField]
        private float rocketMinZ;
        [SerializeField]
        private float rocketMaxZ;

        internal RocketGame Game { get; set; }
        internal bool IsLanded { get; set; }

        private AudioSource audioSrc;
        private Rigidbody rocketBody;

        private Vector3 rocketDirection;

        private TrailRenderer trail;

        private Vector3 rocketLaunchPos;
        private Vector3 rocketLandingPos;
        private bool inFlight;
        private Vector3 lastPos;

        private float accelerationTime;

        private BoxCollider[] finColliders;

        private ParticleSystem particles;

        /// <summary>
        /// The body stays kinematic, with trail and fin colliders off, until a launch; centerOfMass
        /// replaces the computed center when set.
        /// </summary>
        private void Awake()
        {
            audioSrc = GetComponent<AudioSource>();
            rocketBody = GetComponent<Rigidbody>();
            if (centerOfMass != null)
            {
                rocketBody.centerOfMass = centerOfMass.localPosition;
            }
            rocketBody.isKinematic = true;

            trail = GetComponentInChildren<TrailRenderer>();
            trail.enabled = false;

            finColliders = GetComponentsInChildren<BoxCollider>();
            foreach (var collider in finColliders)
            {
                collider.enabled = false;
            }

            particles = GetComponentInChildren<ParticleSystem>();
        }

        /// <summary>
        /// The first trigger contact after a launch plays the impact sound and turns on the fin
        /// colliders; later contacts only keep IsLanded set, which ends the flight loop.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (!IsLanded)
            {
                if (impactSound != null)
                {
                    SoundEngine.Instance.Play(impactSound, 1f, Random.Range(0.9f, 1.1f));
                }
                foreach (var collider in finColliders)
                {
                    collider.enabled = true;
                }
            }
            IsLanded = true;
        }

        void FixedUpdate()
        {
            const float MAX_ACCELERATION_TIME = 0.05f;

            var pos = rocketBody.position;
            if (inFlight)
            {
                // Velocity is the position change since the last physics step. The nose follows it
                // only before landing and once thrust has under 0.05 seconds left, so the rocket
                // points along its arc.
                var velocity = pos - lastPos;
                if (velocity.magnitude > 0f && !IsLanded && accelerationTime < MAX_ACCELERATION_TIME)
                {
                    transform.up = velocity.normalized;
                }
                lastPos = pos;

                if (accelerationTime > 0f)
                {
                    accelerationTime -= Time.fixedDeltaTime;

                    rocketBody.AddForceAtPosition(transform.up * rocketAcceleration, rocketForcePoint.position, ForceMode.Acceleration);
                }
            }

            //make sure rocket doesn't deviate from the path in z axes
            if(pos.z < rocketMinZ)
            {
                pos.z = rocketMinZ;
                rocketBody.MovePosition(pos);
            }
            else if(pos.z > rocketMaxZ)
            {
                pos.z = rocketMaxZ;
                rocketBody.MovePosition(pos);
            }
        }

        /// <summary>
        /// After 8.5 seconds the body falls under gravity; clearing impactSound keeps the landing
        /// silent. Then waits until the body sleeps, at most 10 seconds.
        /// </summary>
        internal IEnumerator FailedLaunchRoutine()
        {
            yield return new WaitForSeconds(8.5f);

            rocketBody.useGravity = true;
            rocketBody.isKinematic = false;

            impactSound = null;

            float safeTimer = 10f;
            while (safeTimer > 0f)
            {
                if (rocketBody.IsSleeping())
                {
                    break;
                }
                safeTimer -= Time.deltaTime;
                yield return null;
            }
        }

        internal IEnumerator RocketLaunchRoutine()
        {
            StartCoroutine(FadeInSound(audioSrc, 1f, 2f));
            particles.Play();

            yield return new WaitForSeconds(0.5f);

            //just so that trail is not visible on platform before launch
            trail.enabled = true;

            rocketBody.useGravity = false;
            rocketBody.isKinematic = false;

            // Boost gets 0.2 added, so even zero boost launches. E.g. BoostAmount 0.5 and
            // accelerationTimeMul 1 give an impulse of 0.7 times rocketLauchForce and 0.7 seconds
            // of thrust; thrust time is never below 0.1 seconds.
            var boostAmount = Game.BoostAmount + 0.2f;
            rocketLaunchPos = transform.position;
            rocketDirection = transform.up;
            lastPos = rocketLaunchPos;
            inFlight = true;
            IsLanded = false;
            accelerationTime = Mathf.Max(0.1f, boostAmount * accelerationTimeMul);

            rocketBody.AddForceAtPosition(rocketDirection * boostAmount * rocketLauchForce, rocketForcePoint.position, ForceMode.Impulse);

            while (!IsLanded)
            {
                // Gravity stays off during thrust and comes on when 0.1 seconds or less remain.
                if(accelerationTime <= 0.1f)
                {
                    rocketBody.useGravity = true;
                }
                yield return null;
            }

            inFlight = false;
            rocketBody.isKinematic = false;

            // Waits for the body to sleep, up to 25 seconds, before fading the engine sound over
            // 0.5 seconds and stopping the particles.
            float safeTimer = 25f;
            while (safeTimer > 0f)
            {
                if (rocketBody.IsSleeping())
                {
                    break;
                }
                safeTimer -= Time.deltaTime;
                yield return null;
            }
            StartCoroutine(FadeOutSound(audioSrc, 0.5f));
            particles.Stop();
        }

        /// <summary>
        /// Lowers the volume linearly from its current level to zero over about time seconds, e.g.
        /// 1 over 0.5 seconds drops 2 per second, then stops the source.
        /// </summary>
        private IEnumerator FadeOutSound(AudioSource sound, float time)
        {
            float step = sound.volume / time;

            while(sound.volume > 0f)
            {
                sound.volume -= step * Time.deltaTime;
                yield return null;
            }

            sound.Stop();
        }

        /// <summary>
        /// Starts at zero and raises the volume by targetVolume/time per second for time seconds,
        /// e.g. 1 over 2 seconds adds 0.5 per second.
        /// </summary>
        private IEnumerator FadeInSound(AudioSource sound, float targetVolume, float time)
        {
            float step = targetVolume / time;
            float t = time;

            sound.volume = 0f;
            sound.Play();

            while (t > 0f)
            {
                t -= Time.deltaTime;
                sound.volume += step * Time.deltaTime;
                yield return null;
            }
        }
    }
}
