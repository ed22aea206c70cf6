/*
 * Runs the throwing game on top of BaseTrialGame. Each new trial's objects rotate into view, and
 * the trial instruction plays only after the last rotation ends. When the child clicks an item,
 * the avatar throws at it, and the item then rotates hidden and is reset through the factory.
 * runningAnimations holds a list of named animations for each object and is the shared state:
 * levelAnimPlaying stays true while it has entries, and GenerateTrial refuses to start while it is
 * not empty. The file also limits avatar growth and lowers the avatar as it grows taller.
 */
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.levels;

namespace QuateVia.ingame.shootingrangegame
{
    public class ShootingRangeGame : BaseTrialGame
    {
        /// <summary>
        /// Performs the throw at a clicked item and the victory dance at the end of the level.
        /// </summary>
        [Header("ShootingRangeGame")]
        public ShootingAvatar shootingAvatar;

        /// <summary>
        /// Filled from levelSounds in Start and played by HandleOnItemHit when a thrown object
        /// reaches a target item.
        /// </summary>
        public AudioClip correct;

        /// <summary>
        /// Each curtain slides to local x = 0 at start; if this is null or empty, the cinematics go
        /// straight to the instructions.
        /// </summary>
        public Transform[] curtains;

        /// <summary>
        /// Disabled only when curtains are present.
        /// </summary>
        public Camera inactiveCamera;

        /// <summary>
        /// Within this class these strings serve only as keys in the runningAnimations lists, so
        /// they just need to be distinct from each other.
        /// </summary>
        private const string FADING_ANIMATION_NAME = "Fading";

        private const string ROTATING_ANIMATION_NAME = "Rotating";

        private const string THROWING_ANIMATION_NAME = "Trowing";

        /// <summary>
        /// Vector3.zero means "not yet captured"; the first OnAvatarScale call stores the
        /// positioner's starting position here.
        /// </summary>
        private Vector3 initialAvatarPositionerValue = Vector3.zero;

        /// <remarks>
        /// If HandleTrialRotationFinishingAfterFading is called for some animation multiple times, then there will be missing 
        /// entries in the runningAnimations dictionary and the level will not progress properly after the trial.
        /// 
        /// It seems like OnRotationDone can be called on multiple frames if the animation is done before
        /// the on Animation listener exists. Because there's no hint that an animation 
        /// would be running on the next frame, we don't know when the next frame exists so we wouldn't be able to check
        /// for an SetActive(true) command in the animation start event. As a side note, it would be possible in theory, and
        /// still correct, to have OnRotationDone called on multiple frames if the rotation triggers very fast e.g. for 1 millisecond.
        /// 
        /// Could be fixed by removing the events after a trial rotation is done so it's called only once. If this is a problem then a
        /// protection here would be better.
        /// </remarks>
        private Dictionary<GameObject, List<string>> runningAnimations = new Dictionary<GameObject, List<string>>();


        /// <summary>
        /// Builds a test level that uses pseudo-random adaptation with 16 trials and between 3 and
        /// 9 items, and has no reward or score meter.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel gameLevel = new GameLevel("ShootingRangeGame");
            gameLevel.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.defaultSoundFolder;
            gameLevel.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;

            gameLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
            gameLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.increaseItemsNeededCount, 1);

            gameLevel.settings.adaptationSettings.itemCountMultiplier = 2;
            gameLevel.settings.adaptationSettings.trialCount = 16;
            gameLevel.settings.adaptationSettings.minItems = 3;
            gameLevel.settings.adaptationSettings.maxItems = 9;

            gameLevel.settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.None;
            gameLevel.settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
            ApplyFeedbackTestSettings(gameLevel);
            return gameLevel;
        }

        protected override void Start()
        {
            base.Start();
            // Moves the correct-item sound into this class and clears the shared slot, so the
            // sound is played from HandleOnItemHit when the throw lands.
            correct = levelSounds.correctItemSound;
            levelSounds.correctItemSound = null;
            StartCoroutine(PlayStartingCinematics());
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <remarks>
        /// If an animation sets an object not active and then**
        /// active again in the same frame (this causes the animation
        /// to be triggered at least twice most likely) then there is
        /// a bug in the Unity engine where ** the animation cannot 
        /// be stopped.
        /// 
        /// To protect from this the animations keep counts so that 
        /// after all animations of a certain object have been removed for
        /// one object, the whole dictionary entry for the object is removed.
        /// </remarks>
        private void MarkAnimationPlaying(GameObject go, string animationName)
        {
            // Creates the object's list on first use; a name already present is logged and not
            // added again, so one stop call always clears it.
            List<string> animList = null;
            if (!runningAnimations.TryGetValue(go, out animList))
            {
                animList = new List<string>();
                runningAnimations.Add(go, animList);
            }

            if (animList.Contains(animationName))
            {
                Debug.LogError($"Duplicate animation found: {go} (ID: {go.GetInstanceID()}) - {animationName}");
            } else
            {
                animList.Add( animationName );
            }
        }

        /// <summary>
        /// The key is removed once its list is empty, so runningAnimations.Count is the number of
        /// objects that still have something running. For example, an object marked Rotating and
        /// Throwing stays a key after Rotating stops and is removed when Throwing stops. Stopping a
        /// name that was never marked is only logged.
        /// </summary>
        private void MarkAnimationStopping(GameObject go, string animationName)
        {
            List<string> animList = null;
            if (runningAnimations.TryGetValue(go, out animList))
            {
                if (animList.Remove(animationName))
                {
                    if (animList.Count == 0)
                    {
                        runningAnimations.Remove(go);
                    }
                    return;
                }
            }
            Debug.LogError($"Unable to find running animation: {go} (ID: {go.GetInstanceID()}) - {animationName}");
        }

        /// <summary>
        /// Waits 1 s, plays the audio on the object named "Curtains" and starts a 1 s slide for
        /// every curtain without waiting for it to finish. It then passes 0.8f to
        /// PlayLevelInstructionsAndStartTrial.
        /// </summary>
        private System.Collections.IEnumerator PlayStartingCinematics()
        {
            if(curtains != null && curtains.Length != 0)
            {
                inactiveCamera.enabled = false;
                yield return new WaitForSeconds(1f);
                GameObject.Find("Curtains").GetComponent<AudioSource>().Play();
                foreach(Transform curtain in curtains )
                {
                    Vector3 targetPosition = curtain.localPosition;
                    targetPosition.x = 0;
                    GoKitLite.instance.localPositionTo(curtain, 1f, targetPosition);
                }
            }
            
            PlayLevelInstructionsAndStartTrial(0.8f);
        }
        
        protected internal override List<TrialItem> GenerateTrial()
        {
            // Makes sure no rotation, throw or fade from the previous trial is still counted
            // before new objects are marked.
            if(runningAnimations.Count != 0)
            {
                throw new InvalidOperationException("There were " + runningAnimations.Count + " animations running when tried to start a new trial!");
            }
            SetTrialInstruction();
            // The factory wires every created object's clicks to itemBehaviour.ItemClicked.
            IList<BaseTrialObject> trialObjects = trialItemFactory.GenerateTrial(activeTrial, new GameEventListener<QuateVia.game.MouseClickedEvent>(itemBehaviour.ItemClicked));
            List<TrialItem> result = new List<TrialItem>();
            for(int i = 0; i < trialObjects.Count; i++)
            {
                TrialItem item = trialObjects[i].Item;
                result.Add(item);
            }

            // Every active object is marked Rotating before its rotation starts, so the count
            // cannot reach zero until each of them has reported reaching VISIBLE.
            foreach (var trialObject in trialItemFactory.activeTrialObjects)
            {
                ShootingTrialObject ourTrialObject = (ShootingTrialObject) trialObject;
                levelAnimPlaying = true;
                MarkAnimationPlaying(ourTrialObject.gameObject, ROTATING_ANIMATION_NAME);
                // This handler also receives later rotation-done events from the same object,
                // which is why the routine ignores any rotation that did not end at VISIBLE.
                ourTrialObject.rotatingItem.rotationDoneEvent += HandleInitialTrialRotationFinishing;
                ourTrialObject.rotatingItem.Rotate(RotatingItem.RotationPosition.VISIBLE);
            }
            return result;
        }


        private void HandleInitialTrialRotationFinishing(ShootingTrialObject trialObject)
        {
            StartCoroutine(HandleInitialTrialRotationFinishingRoutine(trialObject));
        }

        private IEnumerator HandleInitialTrialRotationFinishingRoutine(ShootingTrialObject trialObject)
        {
            if (trialObject.rotatingItem.CurrentRotation == RotatingItem.RotationPosition.VISIBLE)
            {
                MarkAnimationStopping(trialObject.gameObject, ROTATING_ANIMATION_NAME);
                // Only the object whose rotation empties the dictionary plays the instruction and
                // clears levelAnimPlaying, so both happen once per trial.
                if (runningAnimations.Count == 0)
                {
                    yield return null;
                    PlayTrialInstruction(0);
                    levelAnimPlaying = false;
                }
            }
        }


        /// <summary>
        /// Returns at once; animListener runs after the avatar's throw routine has finished.
        /// </summary>
        public void Throw(GameObject target, bool wasCorrect, DefaultDelegate animListener)
        {
            StartCoroutine(ThrowRoutine(target, wasCorrect, animListener));
        }

        private System.Collections.IEnumerator ThrowRoutine(GameObject target, bool wasCorrect, DefaultDelegate animListener)
        {
            // The Throwing mark stays until after animListener runs. FadeItem, called from that
            // listener, adds Fading before Throwing is removed, so the object's key never drops
            // out and the count never reaches zero between the two steps.
            MarkAnimationPlaying(target, THROWING_ANIMATION_NAME);
            // The avatar aims at the transform of the WispTarget inside the item, not at the
            // item's root.
            Transform targetHolder = target.GetComponentInChildren<WispTarget>().transform;
            yield return StartCoroutine(shootingAvatar.ThrowRoutine(targetHolder, wasCorrect));
            if (animListener != null) animListener();
            MarkAnimationStopping(target, THROWING_ANIMATION_NAME);
        }


        /// <summary>
        /// The static event is subscribed only while this component is enabled, so a disabled or
        /// destroyed game receives no hits.
        /// </summary>
        void OnEnable()
        {
            ThrownObject.OnItemHit += HandleOnItemHit;
        }

        void OnDisable()
        {
            ThrownObject.OnItemHit -= HandleOnItemHit;
        }

        private void HandleOnItemHit(GameObject itemObject, GameObject collidedObject)
        {
            // The collider belongs to a child of the trial object, so the lookup is made on the
            // parent's GameObject.
            ShootingTrialObject trialObject = collidedObject.transform.parent.gameObject.GetComponent<ShootingTrialObject>(); 
            if(trialObject != null && trialObject.Item != null && trialObject.Item.isTarget)
            {
                // Make it clear the kid selected the correct one, even if the sound feedback was turned off.
                if (trialBehaviour.feedback.HasCorrectTrialFeedback && correct != null)
                {
                    QuateVia.sound.SoundEngine.Instance.Play(correct);
                }
            }
            
        }


        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // A skipped level ends with no animation.
            if (levelWasSkipped)
            {
                yield break;
            }
            // Turns the avatar to 240 degrees on y over 1 s with a quartic ease, while the dance
            // starts at the same time; the 2 s wait sets how long the sequence lasts.
            Vector3 avatarRotation = new Vector3(0, 240, 0);
            GoKitLite.instance.localRotationTo(shootingAvatar.transform, 1, avatarRotation).setEaseFunction(
                Prime31.GoKitLite.GoKitLiteEasing.Quartic.EaseInOut
            );
            
            Animator avatarAnimator = shootingAvatar.GetComponentInChildren<Animator>();
            avatarAnimator.SetLayerWeight(1, 0);  // Reset aiming animation

            PlayVictorySequence(true, avatarAnimator, "Dance", true);

            yield return new WaitForSeconds(2f);
        }

        protected internal override void FadeAndResetTrialItem(GameObject gameItem, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0f)
        {
            // LastClickedTrialObject is set only while a click is being handled, so a throw
            // happens only for the item the child just clicked. Other items, such as distractors
            // cleared by DisableDistractors, fade without a throw.
            var lic = ((ShootingRangeItemBehaviour)itemBehaviour).LastClickedTrialObject;
            if(lic != null && lic.gameObject == gameItem)
            {
                bool animationAlreadyRunning = false;
                List<string> animList = null;
                if (runningAnimations.TryGetValue(gameItem, out animList))
                {
                    animationAlreadyRunning = animList.Contains(THROWING_ANIMATION_NAME);
                }
                if(!animationAlreadyRunning)
                {
                    // Example: when the level gives no wrong-trial feedback, a click on a
                    // distractor still gives a successful throw; with that feedback on, the throw
                    // succeeds only for a target.
                    bool successful = !trialBehaviour.feedback.HasWrongTrialFeedback || lic.Item.isTarget;
                    Throw(gameItem, successful, () => FadeItem(gameItem, false, fadeTime, waitTime));
                } else
                {
                    Debug.LogError("Didn't throw ball because running animations already contains the throwing animation. This probably shouldn't happen.");
                    FadeItem(gameItem, false, fadeTime, waitTime);
                }
            } else
            {
                FadeItem(gameItem, false, fadeTime, waitTime);
            }
        }

        private void HandleTrialRotationFinishingAfterFading(ShootingTrialObject trialObject)
        {
            // Runs when the hiding rotation ends: it removes the Fading mark, returns the object
            // to the factory and unlocks the level once nothing else is running.
            MarkAnimationStopping(trialObject.gameObject, FADING_ANIMATION_NAME);
            trialItemFactory.ResetItemObject(trialObject);
            if (runningAnimations.Count == 0)
            {
                levelAnimPlaying = false;
            }
        }

        public override void FadeItem(GameObject itemObject, bool destroy, float time, float wait)
        {
            // Made unclickable right away, even if a fade is already running, so the child cannot
            // click it again during the wait or the rotation.
            itemObject.SetClickable(false);
            ShootingTrialObject trialObject = itemObject.GetComponent<ShootingTrialObject>();

            List<string> animList = null;
            if (runningAnimations.TryGetValue(itemObject, out animList) && animList.Contains(FADING_ANIMATION_NAME))
            {
                Debug.LogWarning("Item "  + itemObject + " already fading. Current rotation: " + trialObject.rotatingItem.CurrentRotation);
            } else
            {
                trialObject.rotatingItem.rotationDoneEvent += HandleTrialRotationFinishingAfterFading;
                MarkAnimationPlaying(trialObject.gameObject, FADING_ANIMATION_NAME);
                // A zero or negative wait rotates at once; otherwise EventScheduler starts the
                // rotation after wait seconds, and the Fading mark is already counted during that
                // delay.
                if (wait <= 0)
                {
                    trialObject.rotatingItem.Rotate(RotatingItem.RotationPosition.HIDDEN);
                } else
                {
                    EventScheduler.Instance.ScheduleEvent(() => trialObject.rotatingItem.Rotate(RotatingItem.RotationPosition.HIDDEN), wait);
                }
            }
        }

        internal override System.Collections.IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            yield return StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, delay));
        }

        public void DisableDistractors( float delay = 0)
        {
            // Goes from the end of activeTrialObjects to its start, and handles only non-target
            // items.
            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
            {
                ShootingTrialObject trialObject = (ShootingTrialObject)trialItemFactory.activeTrialObjects[i];
                if (!trialObject.Item.isTarget)
                {
                    // Each distractor is disabled at once and then faded after delay seconds,
                    // using 0.6 s for both.
                    itemBehaviour.DisableTrialItem(trialObject, 0.6f, 0);
                    FadeAndResetTrialItem(trialObject.gameObject, false, 0.6f, delay);
                }
            }
        }

        public override void HighlightPoint(GameObject gameItem, bool particleSpray, bool red, Vector3 positionOffset)
        {
            // Moves the highlight from the item's origin to its text. For example, text sitting
            // 0.5 units above the item adds (0, 0.5, 0) to the caller's offset.
            Vector3 trialTextOffset = (gameItem.GetComponent<ShootingTrialObject>().text.gameObject.transform.position - gameItem.transform.position);
            base.HighlightPoint(gameItem, particleSpray, red, trialTextOffset + positionOffset);
        }

        public override void OnAvatarScaleFinished()
        {
            // Tweens the avatar back to the captured starting position over 0.5 s, but only if
            // OnAvatarScale has stored one.
            if (initialAvatarPositionerValue.sqrMagnitude > 0)
            {
                var avatarPos = shootingAvatar.GetComponentInParent<RelativePositioner>();
                GoKitLite.instance.propertyTween(new Vector2TweenProperty(avatarPos, "Position", (Vector2)initialAvatarPositionerValue, false), 0.5f);
            }
        }

        protected override void OnDestroy()
        {
            if (GoKitLite.HasInstance)
            {
                // Stops the curtain and avatar tweens together with every other GoKitLite tween,
                // before the base teardown runs.
                GoKitLite.instance.stopAllTweens();
            }
            base.OnDestroy();
        }

        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            RelativePositioner avatarPos = shootingAvatar.GetComponentInParent<RelativePositioner>();
            // Captures the starting position only once, so later calls always measure the shift
            // from the first position.
            if (initialAvatarPositionerValue.sqrMagnitude <= 0)
            {
                initialAvatarPositionerValue = avatarPos.Position;
            }
            // Limits only growth: the whole avatar to 1.25, the head to 1.4 and other body parts not at all.
            // Because the limit is applied to all three axes, a component below 1 is left
            // unchanged.
            if (scaleMul.x > 1 || scaleMul.y > 1 || scaleMul.z > 1)
            {                
                float maxMul = float.PositiveInfinity;
                switch (bodyPart)
                {
                    case AvatarBodyPart.Avatar:
                        maxMul = 1.25f;
                        break;
                    case AvatarBodyPart.Head:
                        maxMul = 1.4f;
                        break;
                }
                scaleMul.x = Mathf.Min(scaleMul.x, maxMul);
                scaleMul.y = Mathf.Min(scaleMul.y, maxMul);
                scaleMul.z = Mathf.Min(scaleMul.z, maxMul);
            }

            // The avatar is lowered by 0.2 units for each unit of y growth. Example: scaleMul.y =
            // 1.4 sets y to the starting y minus 0.08; x is kept as it is.
            avatarPos.Position = new Vector2(avatarPos.Position.x, initialAvatarPositionerValue.y - 0.2f * (scaleMul.y - 1));

            return true;
        }
    }
}
