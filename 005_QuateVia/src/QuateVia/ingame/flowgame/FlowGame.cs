/*
 * Runs the worm level: the answer item the player clicks is handed to a worm that eats it, while
 * the camera follows the worm and the seabed texture scrolls. FadeAndResetTrialItem routes the
 * clicked object into eatingQueue. EatRoutine then feeds the queue to the worm one target at a
 * time, waiting for the worm to return to NORMAL before starting the next. The queue,
 * eatingRoutine and levelAnimPlaying are shared state: GenerateTrial refuses to start a trial
 * while any of them is busy, and the ending routine waits for them. Worm progress is loaded from
 * the player's progress in Awake, and levelProgress is written back in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.sound;
using Prime31.GoKitLite;

namespace QuateVia.ingame.flowgame
{
    public class FlowGame : BaseTrialGame
    {
        /// <summary>
        /// Reset value for cameraSpeed. FlowTrialBehaviour writes it back whenever the worm goes
        /// from EATING to EATEN.
        /// </summary>
        internal static readonly float DEFAULT_CAMERA_SPEED = 0.175f;

        [Header("FlowGame")]
        public GameObject submarine;
        public Worm worm;
        public AudioClip subEngineSound;
        public AudioClip subEngineStartSound;
        public GameObject engineBubbles;

        [SerializeField]
        private float terrainScrollSpeed = 1f;
        /// <summary>
        /// Passed to ChangeCounter for flowGameProgress in OnDestroy, unless the game was exited.
        /// This is the same id Awake reads the worm's progress from.
        /// </summary>
        public int levelProgress;

        [Header("Terrain")]
        [SerializeField]
        private MeshRenderer terrainRenderer;
        [SerializeField]
        private Material terrainMat;
        /// <summary>
        /// Per-level copy of terrainMat. LateUpdate changes its texture offset every frame, and the
        /// copy keeps those changes off the shared material asset. It is destroyed in OnDestroy.
        /// </summary>
        private Material terrainMatInstance;
        /// <summary>
        /// Only y ever changes. It grows without bound by terrainScrollSpeed per second.
        /// </summary>
        private Vector2 scrollingTerrainOffset = Vector2.zero;
        /// <summary>
        /// Scales how hard LateUpdate pulls the camera toward the worm.
        /// </summary>
        internal float cameraSpeed = DEFAULT_CAMERA_SPEED;
        public Camera mainCamera;
        public Camera backgroundCamera;

        private Animator avatarAnimator;
        private string[] correctAnimationTriggers = new string[] {"Correct1", "Correct2", "Correct3"};
        private string[] wrongAnimationTriggers = new string[] {"Wrong1", "Wrong2", "Wrong3"};
        private Coroutine eatingRoutine;
        /// <summary>
        /// Bites waiting for the worm. EatRoutine drains it in order while eatingRoutine is
        /// non-null.
        /// </summary>
        private Queue<EatableTarget> eatingQueue = new Queue<EatableTarget>();

        /// <summary>
        /// Identity of one queued bite, compared field by field so Eat can reject an exact
        /// duplicate that is already waiting.
        /// </summary>
        struct EatableTarget: IEquatable<EatableTarget> {
            public BaseTrialObject target;
            public bool isCorrect;
            public int wormProgressIncrement;

            public bool Equals(EatableTarget other) {
                return target == other.target && isCorrect == other.isCorrect && wormProgressIncrement == other.wormProgressIncrement;
            }
            
            public override int GetHashCode() {
                int hash = 13;
                hash = (hash * 7) + target.GetHashCode();
                hash = (hash * 7) + isCorrect.GetHashCode();
                hash = (hash * 7) + wormProgressIncrement.GetHashCode();
                return hash;
            }
        }

        protected override void Awake() {
            base.Awake();

            GenerateBackgroundDecors();

            // The worm starts at a random logical position within ±0.3 on each axis.
            worm.gameObject.SetLogicalPosition(RandRange.RandFloat(-0.3f, 0.3f), RandRange.RandFloat(-0.3f, 0.3f));
            worm.gameObject.SetObjectLayer(ObjectLayer.DRAGGABLE);
            // Applied after SetObjectLayer, as an extra 0.01 offset along negative z on top of
            // whatever that call placed.
            worm.transform.position -= new Vector3(0, 0, 0.01f);
            // Saved flowGameProgress, or 0 for a player without the setting. Test players get 0 to
            // 499 instead, because the int Random.Range excludes 500.
            worm.Progress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.flowGameProgress, 0);
            if (PlayerHandler.CurrentPlayer.IsTestPlayer) {
                worm.Progress = UnityEngine.Random.Range(0, 500);
            }

            submarine.SetLogicalPosition(-0.65f, 0.65f);

            terrainMatInstance = Instantiate(terrainMat);
            terrainRenderer.material = terrainMatInstance;
        }

        protected override void Start() {
            base.Start();

            GameObject avatarObj = PlayerAvatar.FindActivePlayerAvatar();
            if (avatarObj != null) {
                // The Animator sits on the avatar's model instance, not on the avatar object.
                // Without an avatar, avatarAnimator stays null and PlayAvatarReaction does
                // nothing.
                avatarAnimator = avatarObj.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            } else {
                Debug.LogWarning("Avatar not found. Animations will not work.");
            }

            // Applies the progress set in Awake before the instructions play and the first trial
            // starts after 0.5.
            worm.UpdateProgress();
            PlayLevelInstructionsAndStartTrial(0.5f);
        }

        protected override void OnDestroy() {
            // Progress is stored only when the level ends normally, not when the game was exited.
            if (!Game.Exited) {
                PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.flowGameProgress, levelProgress);

                if (worm.State == Worm.WormState.EATEN) {
                    SoundEngine.Instance.StopAllSounds(true);
                }
            }

            // Frees the material copy made in Awake. Materials created with Instantiate are not
            // released along with scene objects.
            Destroy(terrainMatInstance);
            terrainMatInstance = null;

            base.OnDestroy();
        }

        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
            // Only growth is capped. The caps apply when at least one axis exceeds 1, and
            // Mathf.Min leaves smaller axes unchanged, so an Avatar scale of (1.5, 0.8, 1.5) becomes
            // (1.25, 0.8, 1.25). The head may reach 1.4, other parts are not limited, and the
            // method always returns true.
            if (scaleMul.x > 1 || scaleMul.y > 1 || scaleMul.z > 1) {
                if (bodyPart == AvatarBodyPart.Avatar) {
                    scaleMul.x = Mathf.Min(scaleMul.x, 1.25f);
                    scaleMul.y = Mathf.Min(scaleMul.y, 1.25f);
                    scaleMul.z = Mathf.Min(scaleMul.z, 1.25f);
                } else if (bodyPart == AvatarBodyPart.Head) {
                    scaleMul.x = Mathf.Min(scaleMul.x, 1.4f);
                    scaleMul.y = Mathf.Min(scaleMul.y, 1.4f);
                    scaleMul.z = Mathf.Min(scaleMul.z, 1.4f);
                }
            }
            return true;
        }

        private void GenerateBackgroundDecors() {
            // Each named scene object gets two extra copies under the same parent, giving three of
            // each. A name not found in the scene is skipped.
            var fishPrefab = new { prefab = GameObject.Find("FishSchool"), count = 2 };
            var dustPrefab = new { prefab = GameObject.Find("DustCloud"), count = 2 };

            foreach (var pref in new[] { fishPrefab, dustPrefab }) {
                if (pref.prefab != null) {
                    for (int i = 0; i < pref.count; ++i) {
                        var copy = Instantiate(pref.prefab);
                        copy.transform.parent = pref.prefab.transform.parent;
                    }
                }
            }
        }

        /// <summary>
        /// Fixed test level: 4 trials of 2 to 8 items with pseudo-random adaptation.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("FlowGame");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
            level.settings.adaptationSettings.trialCount = 4;
            level.settings.adaptationSettings.minItems = 2;
            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.itemCountMultiplier = 2;
            level.settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

            ApplyFeedbackTestSettings(level);

            return level;
        }

        private void LateUpdate() {
            if (Game.Paused) return;
            // adjust camera position
            float cameraX = mainCamera.gameObject.GetLogicalPositionX(), cameraY = mainCamera.gameObject.GetLogicalPositionY();
            var distX = (worm.gameObject.GetLogicalPositionX() - cameraX) * mainCamera.aspect;
            var distY = worm.gameObject.GetLogicalPositionY() - cameraY;
            var distSqr = Mathf.Sqrt(distX * distX + distY * distY);
            distX *= distSqr * cameraSpeed;
            distY *= distSqr * cameraSpeed;

            cameraX += distX / mainCamera.aspect * Time.deltaTime;
            cameraY += distY * Time.deltaTime;

            // With a score bar the lower y limit rises from -0.1 to 0, so the camera cannot sink
            // as far. X stays within ±0.2.
            var bonusBottom = scoreBar != null ? .1f : 0f;
            cameraX = Mathf.Clamp(cameraX, -.2f, .2f);
            cameraY = Mathf.Clamp(cameraY, -.1f + bonusBottom, .2f);
            mainCamera.gameObject.SetLogicalPosition(cameraX, cameraY);
            // The background camera moves three times as far as the main camera, which gives a
            // parallax offset.
            backgroundCamera.gameObject.SetLogicalPosition(cameraX * 3, cameraY * 3);

            // update terrain material
            scrollingTerrainOffset.y += terrainScrollSpeed * Time.deltaTime;
            terrainMatInstance.SetTextureOffset("_Splat1", scrollingTerrainOffset);
        }

        protected internal override void FadeAndResetTrialItem(GameObject go, bool destroy, float fadeTime, float waitTime)
        {
            // itemBehaviour must be a FlowItemBehaviour here.
            BaseTrialObject trialObject = (itemBehaviour as FlowItemBehaviour).CurrentlyClickedObject;

            // select correct or wrong object
            if (trialObject != null && trialObject.gameObject == go) {
                // always disable if there are no more correct answers or no active trial objects left
                bool disable = !(itemBehaviour.HasMoreCorrectAnswers() && trialItemFactory.activeTrialObjects.Count > 0)
                    // not last correct object, but clicking after a wrong answer is not allowed and clicked target is not correct answer
                    || (!trialBehaviour.feedback.AllowClickingAfterWrong && !trialObject.Item.isTarget);
                // The worm grows only when this bite ends the trial and the trial was solved on
                // the first try. A final correct CorrectOnFirst answer gives increment 1; any
                // other case gives 0.
                bool isCorrectOnFirst = trialResult == TrialResult.CorrectOnFirst;
                // Without wrong-trial feedback, every eaten item counts as correct, which is the
                // same rule FlowTrialBehaviour uses for wasCorrect.
                bool isTarget = trialObject.Item.isTarget || !trialBehaviour.feedback.HasWrongTrialFeedback;
                Eat(trialObject, isTarget, (disable && isCorrectOnFirst) ? 1 : 0);

                if (disable) {
                    // levelAnimPlaying flag prevents room transitions while eating animations are active
                    levelAnimPlaying = true;
                }
            } else {
                base.FadeAndResetTrialItem(go, destroy, fadeTime, waitTime);
            }
        }

        /// <summary>
        /// Queues the bite and starts EatRoutine only if it is not already running. Calls made
        /// while it runs just extend the queue it is draining.
        /// </summary>
        private void Eat(BaseTrialObject trialObject, bool isCorrect, int wormProgressIncrement = 0) {
            var target = new EatableTarget {
                target = trialObject,
                isCorrect = isCorrect,
                wormProgressIncrement = wormProgressIncrement
            };

            // Contains uses EatableTarget.Equals, so only a bite equal in all three fields is
            // rejected.
            if (!eatingQueue.Contains(target)) {
                eatingQueue.Enqueue(target);
            } else {
                Debug.LogWarning("Trying add duplicate target to the eating queue: " + trialObject);
            }

            if (eatingRoutine == null) {
               eatingRoutine = StartCoroutine(EatRoutine());
            }
        }

        /// <summary>
        /// Handles one bite at a time: it waits a frame, hands the next target to the worm, then
        /// waits until the worm is back in NORMAL. Clearing eatingRoutine and levelAnimPlaying at
        /// the end lets GenerateTrial and the ending routine proceed.
        /// </summary>
        private IEnumerator EatRoutine() {
            while (eatingQueue.Count > 0) {
                yield return null;
                var target = eatingQueue.Dequeue();
                worm.EatItem(target.target, target.isCorrect, target.wormProgressIncrement);

                while (worm.State != Worm.WormState.IDLE) {
                    yield return null;
                }
            }
            eatingRoutine = null;
            levelAnimPlaying = false;
        }

        protected internal override List<TrialItem> GenerateTrial() {
            // A new trial while a bite is pending or playing throws instead of generating items.
            if (eatingQueue.Count > 0 || eatingRoutine != null) {
                throw new InvalidOperationException("Starting a new trial but the previous eating animations have not finished yet!");
            }
            
            SetTrialInstruction();
            trialItemFactory.GenerateTrial(activeTrial, itemBehaviour.ItemClicked);
            PlayTrialInstruction(0f, null, false);

            return activeTrial.Items;
        }

        public void PlayAvatarReaction(bool answerCorrect) {
            if (avatarAnimator == null) {
                return;
            }

            // Random.Range with int bounds excludes the upper one, so each of the three triggers
            // has an equal chance.
            string[] triggers = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;
            string trigger = triggers[UnityEngine.Random.Range(0, triggers.Length)];
            avatarAnimator.ResetTrigger(trigger);
            avatarAnimator.SetTrigger(trigger);
        }

        /// <summary>
        /// A skipped level ends at once with no animation. Otherwise it waits until every bite has
        /// played and levelAnimPlaying is cleared before the submarine and worm leave.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (!levelWasSkipped) {
                while (eatingQueue.Count > 0 || levelAnimPlaying) {
                    yield return null;
                }
            } else {
                yield break;
            }

            // turn off the ItemOverSubmarineFix component
            submarine.GetComponent<ItemOverSubmarineFix>().enabled = false;

            // Constant true, so the victory sequence always plays and the worm's off-screen target
            // is placed at y = 5.
            bool downDirection = true; // move down
            
            if (downDirection) {
                PlayVictorySequence(true, avatarAnimator, "Dance", true);
            }

            // move the submarine away
            GoKitLite.instance.positionTo(submarine.transform, 10, new Vector3(-0.75f, 1.85f, submarine.transform.position.z), false)
                .setDelay(0.2f).setEaseFunction(GoKitLiteEasing.Elastic.EaseInOut);

            GameObject dummyObject = new GameObject("Offscreen Target");
            dummyObject.transform.position = new Vector3(0, downDirection ? 5 : -5, worm.transform.position.z);
            // The worm switches to tracking this empty object above the screen, at double speed.
            worm.Target = dummyObject;
            worm.trackingSpeed *= 2;

            yield return new WaitForSeconds(1.25f);
            // Not awaited: this routine returns while SubMove keeps running.
            StartCoroutine(SubMove());
        }

        /// <summary>
        /// After 2 s the bubbles turn on and the engine loop fades to 0.5 over 1.25 s with the
        /// start sound. After 1 more second a 3 s fade to 0 stops the loop, and the bubbles turn
        /// off 2 s later.
        /// </summary>
        private IEnumerator SubMove() {
            yield return new WaitForSeconds(2f);
            engineBubbles.SetActive(true);
            var engineSound = SoundEngine.Instance.PlayLoop(subEngineSound, 0, 1);
            StartCoroutine(FadeSound(engineSound, .5f, 1.25f));
            SoundEngine.Instance.Play(subEngineStartSound, .5f, 1);
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(FadeSound(engineSound, 0, 3, true));
            yield return new WaitForSeconds(2f);
            engineBubbles.SetActive(false);
        }

        /// <summary>
        /// SmoothStep eases from the volume at call time to the target; with duration 3 and timer
        /// 1.5, t is 0.5 and the volume is at the midpoint. The loop ends with t below 1, so the
        /// final assignment sets the exact target. A zero duration sets it at once.
        /// </summary>
        private IEnumerator FadeSound(PlayingSound sound, float targetVolume, float duration, bool stopWhenDone = false) {
            float timer = 0;
            float startVolume = sound.volume;
            while (timer < duration) {
                sound.volume = Mathf.SmoothStep(startVolume, targetVolume, timer / duration);
                timer += Time.deltaTime;
                yield return null;
            }
            sound.volume = targetVolume;
            if (stopWhenDone) {
                sound.Stop();
            }
        }
    }
}
