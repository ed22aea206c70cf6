/*
 * Drives the digger avatar's animations, tools, particles and gaze. Start collects the equipped
 * pick and shovel, the eye follower and the digging particle values. Update keeps the shovel
 * pointed at the right hand and picks a new gaze target whenever a timer runs out. Walk, DigDirt,
 * DigRock and HitObstacle are coroutines that set an animator state, face the avatar, wait a fixed
 * time and then turn it back to the camera. Blocks supplies the dirt colour through SetDirtColor,
 * and TrialItemFactory must be set before Update can look at trial objects.
 */
#pragma warning disable 0649

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.digging {

    public class DiggingGameAvatar : MonoBehaviour {
        /// <summary>
        /// Animator parameter names are hashed once, so the animator calls avoid string lookups.
        /// </summary>
        private static readonly int DIG = Animator.StringToHash("Dig");
        private static readonly int ROCK = Animator.StringToHash("Rock");
        private static readonly int WRONG = Animator.StringToHash("Wrong");
        private static readonly int WALKING = Animator.StringToHash("Walking");

        /// <summary>
        /// Read in Update to pick trial objects as gaze targets.
        /// </summary>
        internal BaseItemFactory TrialItemFactory { get; set; }

        public Animator avatarAnimator;
        private QuateVia.avatar.EyeFollower avatarEyes;
        /// <summary>
        /// shovel, pick and rightHand are found in Start from the equipped items; rightHand is the
        /// pick's parent.
        /// </summary>
        private Transform shovel;
        private Transform pick;
        private Transform rightHand;

        private ParticleSystem diggingParticles;
        /// <summary>
        /// Base values are read once in Start, so DigDirt scales from them each time instead of
        /// compounding earlier scaling.
        /// </summary>
        private float diggingParticleStartSize;
        private float diggingParticleStartSpeed;
        private float diggingParticleStartGravity;

        [SerializeField]
        private ParticleSystem rockHitParticles;
        [SerializeField]
        private ParticleSystem rockDestroyParticles;

        /// <summary>
        /// Counts down each frame; when it goes negative, a new gaze target is chosen.
        /// </summary>
        private float lookAtTime;
        private Color dirtColor;
        private Camera mainCam;

        private void Awake() {
            // Cached in Awake for turning the avatar back to the camera.
            mainCam = Camera.main;
        }

        private void Start() {
            var playerAvatar = GetComponent<QuateVia.avatar.PlayerAvatar>();
            avatarAnimator = playerAvatar.GetAnimator();

            pick = playerAvatar.GetEquippedVisibleItem(QuateVia.avatar.AvatarSlot.rightHandItem).transform;
            // The pick stays hidden until DigRock shows it.
            pick.gameObject.SetActive(false);

            shovel = playerAvatar.GetEquippedVisibleItem(QuateVia.avatar.AvatarSlot.leftHandItem).transform;
            rightHand = pick.parent;

            diggingParticles = shovel.GetComponentInChildren<ParticleSystem>();
            // Only the constant values of these curves are kept and later rescaled.
            diggingParticleStartSize = diggingParticles.main.startSize.constant;
            diggingParticleStartSpeed = diggingParticles.main.startSpeed.constant;
            diggingParticleStartGravity = diggingParticles.main.gravityModifier.constant;

            avatarEyes = GetComponent<QuateVia.avatar.EyeFollower>();
        }

        private void Update() {
            // Update shovel look at direction if shovel is active
            if (shovel != null && shovel.gameObject.activeSelf) {
                // Runs every frame while the shovel is visible, pointing its forward axis at the
                // right hand.
                shovel.LookAt(rightHand);
                shovel.localRotation.SetLookRotation(rightHand.transform.position, Vector3.up);
            }

            lookAtTime -= Time.deltaTime;
            if (lookAtTime < 0) {
                // With even odds, the eyes look at a random point up to 5 units from the avatar
                // for 2, 3 or 4 seconds (integer Random.Range excludes its max), or else at a
                // random active trial object for 0.7 to 2 seconds.
                if (Random.Range(0, 2) == 0) {
                    avatarEyes.lookAtPosition = transform.position + new Vector3(Random.Range(-5f, 5f), Random.Range(-5f, 5f), 0);
                    lookAtTime = Random.Range(2, 5);
                } else {
                    var activeTrialObjects = TrialItemFactory.activeTrialObjects;
                    if (activeTrialObjects != null && activeTrialObjects.Count > 0) {
                        avatarEyes.lookAtPosition = activeTrialObjects[Random.Range(0, activeTrialObjects.Count)].transform.position;
                        lookAtTime = Random.Range(0.7f, 2f);
                    } else {
                        // With no trial objects, the choice is retried after 0.2 seconds.
                        lookAtTime = 0.2f;
                    }
                }
            }
        }

        public void LookAt(Transform lookTarget) {
            avatarEyes.lookAt = lookTarget;
        }

        /// <summary>
        /// Plays the Wrong trigger and a hit burst at the obstacle, sized by obstacleSize and
        /// tinted with obstacleColor, then stops the particles and clears the trigger after 2
        /// seconds.
        /// </summary>
        public IEnumerator HitObstacle(Transform obstacle, float obstacleSize, Color obstacleColor) {
            avatarAnimator.SetTrigger(WRONG);

            rockHitParticles.transform.localScale = Vector3.one * obstacleSize;
            rockHitParticles.transform.position = obstacle.position;

            // MainModule is a struct that writes through to the particle system, so setting fields
            // on this copy changes the system.
            var mainModule = rockHitParticles.main;
            mainModule.startColor = obstacleColor;

            rockHitParticles.gameObject.SetActive(true);
            rockHitParticles.Play();

            yield return new WaitForSeconds(2);

            rockHitParticles.Stop();

            avatarAnimator.ResetTrigger(WRONG);
        }

        /// <summary>
        /// Only animates and faces the avatar; the transform's position is not changed here.
        /// </summary>
        public IEnumerator Walk(DigStep direction, float movementTime) {
            avatarAnimator.SetBool(WALKING, true);

            // The facing point is offset along x by the integer value of direction, so the sign of
            // that value picks the side.
            Vector3 forward = transform.position + (int)direction * Vector3.right;
            transform.LookAt(forward);

            yield return new WaitForSeconds(movementTime);

            transform.LookAt(mainCam.transform);

            avatarAnimator.SetBool(WALKING, false);
        }

        public IEnumerator DigDirt(DigStep direction, float movementTime, float blockSize) {
            // Particle size, speed and gravity scale with the block size relative to 0.2857143: a
            // block of exactly that size keeps the base values, and one twice as big doubles them.
            float relativeScale = blockSize / 0.2857143f;

            var mainModule = diggingParticles.main;
            mainModule.startSize = diggingParticleStartSize * relativeScale;
            mainModule.startSpeed = diggingParticleStartSpeed * relativeScale;
            mainModule.gravityModifier = diggingParticleStartGravity * relativeScale;
            // Uses the colour last passed to SetDirtColor, which Blocks sets when applying a
            // theme.
            mainModule.startColor = dirtColor;

            shovel.gameObject.SetActive(true);
            pick.gameObject.SetActive(false);

            int animationId = DIG;
            yield return StartCoroutine(Dig(animationId, direction, movementTime, blockSize, diggingParticles));
        }

        public IEnumerator DigRock(Transform rock, DigStep direction, float movementTime, float blockSize, Color rockColor) {
            // Rock debris is placed at the rock and scaled by block size before the shared Dig
            // routine plays it.
            rockDestroyParticles.transform.localScale = Vector3.one * blockSize;
            rockDestroyParticles.transform.position = rock.position;
            shovel.gameObject.SetActive(false);
            pick.gameObject.SetActive(true);

            int animationId = ROCK;
            yield return StartCoroutine(Dig(animationId, direction, movementTime, blockSize, rockDestroyParticles));
        }

        private IEnumerator Dig(int animationId, DigStep direction, float movementTime, float blockSize, ParticleSystem particles) {
            // Zeroing the gaze timer before and after digging makes Update choose a new target on
            // the next frame.
            lookAtTime = 0f;
            if (particles != null) {
                particles.Play();
            }

            avatarAnimator.SetBool(animationId, true);

            // Unlike in Walk, the facing offset here is scaled by blockSize.
            Vector3 forward = transform.position + (int)direction * Vector3.right * blockSize;
            transform.LookAt(forward);

            yield return new WaitForSeconds(movementTime);

            transform.LookAt(mainCam.transform);

            if (particles != null) {
                particles.Stop();
            }
            avatarAnimator.SetBool(animationId, false);
            lookAtTime = 0f;
        }

        public void SetDirtColor(Color color) {
            dirtColor = color;
        }

        internal void Smile() {
            // Nothing happens when the avatar has no expression component.
            var expressionControls = this.gameObject.GetComponent<QuateVia.avatar.BaseAvatarExpressions>();
            if (expressionControls != null) {
                expressionControls.SetCurrentExpression(QuateVia.avatar.ExpressionName.Smile, 5f);
            }
        }
    }
}
