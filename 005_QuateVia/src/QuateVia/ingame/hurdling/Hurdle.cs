/*
 * Keeps one track hurdle kinematic until a runner hits it; FallDown then turns on physics, pushes
 * it along x and plays sound and particles. The game calls UpdateHurdle every frame with its
 * scaled time step, and when the fall time runs out the hitting runner's collider ignores this
 * hurdle. ResetHurdle is called after the game has moved the hurdle's x further down the track,
 * and it restores the upright pose, the lane and the kinematic state.
 */
using UnityEngine;

namespace QuateVia.ingame.hurdling
{
    public class Hurdle : MonoBehaviour
    {
        [SerializeField]
        private SoundSet hitSound;
        [SerializeField]
        private ParticleSystem hitParticles;
        private float fallTime;
        private float fallDuration;
        private Rigidbody body;
        private Runner hitRunner;
        private Collider ownCollider;
        private AudioSource audioSrc;

        public int Index { get; set; }

        public System.Collections.Generic.List<Hurdle> HurdleSet { get; set; }

        public bool Ignore { get; set; }

        public Vector3 OrigPosition { get; set; }

        public bool FallenDown { get; private set; }

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
            ownCollider = GetComponent<Collider>();
            audioSrc = GetComponent<AudioSource>();
            // Audio stays off until a hit with a sound set turns it on, and ResetHurdle turns it
            // off again.
            audioSrc.enabled = false;
        }

        public void FallDown(Runner runner)
        {
            hitRunner = runner;
            FallenDown = true;
            fallTime = 0f;
            fallDuration = 0.75f;

            float forceMul = Random.Range(0.6f, 0.8f);
            // On a slow frame (over 0.05 s) both the push and the fall time drop to a tenth, e.g.
            // 0.7 becomes 0.07 and 0.75 s becomes 0.075 s.
            if (Time.deltaTime > 0.05f)
            {
                forceMul *= 0.1f;
                fallDuration *= 0.1f;
            }

            // Keep collision between the runner and hurdle while the hurdle falls
            Physics.IgnoreCollision(hitRunner.GetComponent<Collider>(), ownCollider, false);

            body.isKinematic = false;
            // The impulse is along x only and scales with the runner's speed: 0.7 × Speed 1 ×
            // SpeedMul 1.8 gives 1.26. It acts 3 units above the base with a random sideways
            // offset, so it also tips the hurdle.
            body.AddForceAtPosition(new Vector3(forceMul * runner.Speed * runner.SpeedMul, 0f, 0f), transform.position + new Vector3(0f, 3f, Random.Range(-0.5f, 0.5f)), ForceMode.Impulse);

            if (hitSound != null)
            {
                audioSrc.enabled = true;
                audioSrc.clip = hitSound.GetRandomClip();
                audioSrc.pitch = Random.Range(0.9f, 1.1f);
                audioSrc.Play();
            }

            hitParticles.Play();
        }

        public void ResetHurdle()
        {
            Ignore = false;
            FallenDown = false;
            transform.rotation = Quaternion.identity;
            Vector3 newPos = transform.position;
            newPos.y = 0f;
            newPos.z = OrigPosition.z;
            transform.position = newPos;

            body.velocity = Vector3.zero;
            body.isKinematic = true;
            body.Sleep();

            audioSrc.enabled = false;
            hitParticles.Stop();
        }

        public void UpdateHurdle(float dt)
        {
            // Returns once the fall has ended, so the ignore call below runs only once per fall.
            if (!FallenDown || (fallTime >= fallDuration))
                return;

            fallTime += dt;
            // When the fall ends, stop collisions between the runner and hurdle
            if (fallTime >= fallDuration)
                Physics.IgnoreCollision(hitRunner.GetComponent<Collider>(), ownCollider, true);
        }
    }
}
