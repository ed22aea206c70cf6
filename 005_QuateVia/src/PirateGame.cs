/*
 * Runs the cannon-versus-balloons level. Start hands the on-screen item limit to the balloon
 * factory, subscribes to balloon clicks and starts the intro. The intro holds its camera tween
 * until the background scene reports that it has loaded. Each click goes to a selection cinematic
 * that either shoots the chosen balloon down or misses and takes return fire, with
 * levelAnimPlaying used as a lock so cinematics do not overlap. GenerateTrial asks the factory to
 * lay out balloons and lets the trial behaviour reveal them. At level end the score picks the
 * winning or losing cinematic, and ParticleTintColor and lastSelectedTrialTarget are shared with
 * the other classes.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.adaptation;
using QuateVia.sound;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Prime31.GoKitLite;

public class PirateGame : BaseTrialGame
{
    /// <summary>
    /// Hashes are computed once so the Animator calls below avoid string lookups each time. The two
    /// state hashes are full paths, matched against fullPathHash in WaitForAnimatorStateChange.
    /// </summary>
    private static readonly int AVATAR_LOSE_TRIGGER_ID = Animator.StringToHash("Lose");
    private static readonly int AVATAR_FACE_TARGETS_FLAG_ID = Animator.StringToHash("Face Targets");
    private static readonly int AVATAR_WINNING_STATE_ID = Animator.StringToHash("Base Layer.Winning");
    private static readonly int AVATAR_LOSING_STATE_ID = Animator.StringToHash("Base Layer.Losing");

    [Header("PirateGame")]
    public Cannon cannon;
    public CannonFiringRope rope;
    public Transform avatar;
    public HotAirBalloon pirateCaptain;

    /// <summary>
    /// Tint applied to balloon and captain particles when they are shown. It starts white and
    /// follows LightmapManager's global tint after any lighting change.
    /// </summary>
    public Color ParticleTintColor { get; private set; }
    
    /// <summary>
    /// Balloon from the most recent click. The losing cinematic reads it as the preferred shooter,
    /// and the trial behaviour clears it once that balloon has been hit.
    /// </summary>
    internal HotAirBalloon lastSelectedTrialTarget;

    [Header("Sounds")]
    public AudioClip[] tauntSounds;
    public AudioClip[] disappointmentSounds;
    public AudioClip gaspSound;
    public AudioClip laughSound;
    public AudioClip accordionSound;
    public AudioClip explosionSound;
    public AudioClip fuseBurningSound;
    public AudioClip balloonExplosionSound;

    /// <summary>
    /// Set by BackgroundSceneLoaded. PlayIntro polls it every frame before unpausing the camera
    /// tween.
    /// </summary>
    private bool proceedWithIntro;

    /// <summary>
    /// Builds a standalone level of six trials with pseudo-random adaptation, each item occurring
    /// once and at least two items per trial.
    /// </summary>
    public override GameLevel GetLevelForTesting()
    {
        GameLevel level = new GameLevel("PirateGame");

        level.settings.trialSettings.soundFolder =  GameSettings.defaultSoundFolder;
        

        level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
        level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
        level.settings.adaptationSettings.minItems = 2;
        

        level.adaptationSettings.itemCountMultiplier = 1;
        level.adaptationSettings.trialCount = 6;

        ApplyFeedbackTestSettings(level);

        Debug.Log("Using adaptation: " + level.settings.adaptationSettings.adaptation);

        return level;
    }

    protected override void Awake()
    {
        base.Awake();

        ParticleTintColor = Color.white;

        LightmapManager.OnLightingChanged += HandleLightingChanged;
    }

    private void HandleLightingChanged(LightmapManager lm)
    {
        ParticleTintColor = lm.globalTint;
    }

    protected override void OnDestroy()
    {
        LightmapManager.OnLightingChanged -= HandleLightingChanged;
        base.OnDestroy();
    }
    protected override void Start()
    {
        // After base setup, the factory's balloon cap is replaced by the level's maxItemsOnScreen
        // and balloon clicks are subscribed. Both casts require the scene to use the pirate
        // factory and item behaviour.
        base.Start();

        (trialItemFactory as PirateGameItemFactory).maxBalloonLimit = currentLevel.settings.moduleSettings.maxItemsOnScreen;

        (this.itemBehaviour as PirateGameItemBehaviour).BalloonClickedListeners += HandleBalloonClicked;

        StartCoroutine(PlayIntro());
    }

    private void HandleBalloonClicked(HotAirBalloon balloon, bool wasCorrect)
    {
        // Stored before the cinematic starts so PlayLosingCinematics can choose this balloon to
        // shoot back.
        lastSelectedTrialTarget = balloon;
        StartCoroutine(HandleTrialSelectionCinematics(balloon, wasCorrect));
    }

    protected override void BackgroundSceneLoaded()
    {
        proceedWithIntro = true;
    }

    public IEnumerator PlayIntro()
    {
        
        Transform camTransform = Camera.main.transform;
        // positionFrom moves the camera from this point, 5 up and 5 forward of its placed
        // position, back to where it stands over 3 seconds. The tween is paused at once, so the
        // camera waits at the offset until the background has loaded.
        Vector3 introCamAnimTargetLocation = camTransform.position + new Vector3(0, +5, +5);
        var tween = GoKitLite.instance.positionFrom(camTransform, 3f, introCamAnimTargetLocation)
                                      .setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);


        GoKitLite.instance.setTweenPauseState(tween.getId(), true);
        while (!proceedWithIntro) {
            yield return null;
        }
        GoKitLite.instance.setTweenPauseState(tween.getId(), false);

 
        // The accordion clip is waited out in full before the level instructions play and the
        // first trial starts.
        SoundEngine.Instance.Play(accordionSound);
        yield return new WaitForSeconds(accordionSound.length);

        PlayLevelInstructionsAndStartTrial();
    }

    internal IEnumerator HandleTrialSelectionCinematics(HotAirBalloon balloon, bool trialWasCorrect)
    {
        // levelAnimPlaying works as a lock: a click that arrives while another selection or ending
        // cinematic runs is dropped, not queued.
        if (levelAnimPlaying) {
            Debug.LogWarning("Unable to play trial selection cinematics since the preceding animation is still playing!");
            yield break;
        }

        levelAnimPlaying = true;

        // Only a correct pick in a multiple-choice trial locks clicks. The same flag decides
        // whether clicking is re-enabled at the end.
        bool disableClickingDuringMultipleChoiceAnimations = activeTrial.IsMultipleChoice && trialWasCorrect;

        if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && disableClickingDuringMultipleChoiceAnimations) {
            trialBehaviour.SetTrialItemsClickable(false);
        }

        // A correct pick, or a wrong one when the feedback has no wrong-answer handling, shoots
        // the balloon down. Otherwise the cannon misses and the balloon fires back.
        if (trialWasCorrect || !trialBehaviour.feedback.HasWrongTrialFeedback) {
            balloon.enableDrifting = false;

            // Once the trial is no longer Active, the other balloons fade out over 0.6 s. They are
            // first collected into a separate list so that disabling does not happen while
            // activeTrialObjects is being enumerated.
            if (trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active) {
                // Deactive other balloons.
                List<BaseTrialObject> itemsToDeactivate = new List<BaseTrialObject>();
                foreach (var item in trialItemFactory.activeTrialObjects) {
                    if (balloon.gameObject == item.gameObject) {
                        continue;
                    }
                    if (trialBehaviour.feedback.HasWrongTrialFeedback && item.Item != null && item.Item.isTarget) {
                        continue; // Hack to make faded balloons targets visible.
                    }

                    itemsToDeactivate.Add(item);
                }
                foreach (var item in itemsToDeactivate) {
                    itemBehaviour.DisableTrialItem(item, 0.6f);
                }
            }

            // Collisions are turned on just before firing so the cannonball can register a hit on
            // this balloon.
            balloon.enableCollisions = true;
            cannon.FireAt(balloon.CenterArea(), balloon);

            // If physics has not reported a hit within 2.5 s, HandleCannonBallHit is called
            // directly, so this branch always ends with the balloon hit.
            float timeout = Time.timeSinceLevelLoad + 2.5f; // Come on physics, I believe in you!
            while (!balloon.isHit) {
                if (Time.timeSinceLevelLoad >= timeout) {
                    Debug.Log("Cannonball physics didn't hit, invoked safety system.");
                    balloon.HandleCannonBallHit();
                    break;
                }
                yield return null;
            }

            // The shot balloon itself is disabled with no fade.
            itemBehaviour.DisableTrialItem(balloon.GetComponent<TrialObject>(), 0f);
        }
        else {
            // The off-target shot misfires. The loop below then waits until the cannon
            // stops firing, giving up after 5 s.
            cannon.FireAt(balloon.CenterArea(), balloon, fail: true);
            yield return new WaitForSeconds(1); // Wait for a little while, preferably while the cannon ball is midair.

            float timeout = Time.timeSinceLevelLoad + 5f;
            while (cannon.IsStillFiring) {
                if (Time.timeSinceLevelLoad >= timeout) {
                    Debug.LogWarning("Waiting for the cannon ball to miss the enemy timed out.");
                    break;
                }
                yield return null;
            }

            // The lock is released here, before the taunt and the return fire, so a new selection
            // cinematic can start while this one still runs. It is set false again at the end.
            levelAnimPlaying = false;

            if (tauntSounds != null && tauntSounds.Length > 0) {
                AudioClip clip = tauntSounds[RandRange.RandInt(0, tauntSounds.Length - 1)];
                SoundEngine.Instance.Play(clip);
                yield return new WaitForSeconds(clip.length);
            }
            else {
                yield return new WaitForSeconds(1f);
            }

            // The balloon shoots back at the cannon. With ForceCorrect feedback, the
            // projectile's flight and the disappointment sound are not waited for.
            Arrow projectile = balloon.Shoot(missTarget: false);
            if (projectile != null) {
                if (trialBehaviour.feedback.wrong != TrialWrongFeedback.ForceCorrect) {
                    timeout = Time.timeSinceLevelLoad + 5f; // Come on physics, I believe in you!
                    while (projectile.IsFlying) {
                        if (Time.timeSinceLevelLoad >= timeout) {
                            Debug.LogWarning("Waiting for the projectile to hit the ground timed out.");
                            break;
                        }
                        yield return null;
                    }

                    yield return new WaitForSeconds(1);

                    if (disappointmentSounds != null && disappointmentSounds.Length > 0) {
                        AudioClip clip = disappointmentSounds[RandRange.RandInt(0, disappointmentSounds.Length - 1)];
                        SoundEngine.Instance.Play(clip);
                        yield return new WaitForSeconds(clip.length);
                    }
                }
            }
            else {
                Debug.LogError("Projectile was not instantiated for some reason!");
            }
        }

        yield return new WaitForSeconds(0.2f); // Some padding to avoid animation interrupts.
        levelAnimPlaying = false;

        // Clicking is restored only if this run disabled it.
        if (disableClickingDuringMultipleChoiceAnimations) {
            trialBehaviour.SetTrialItemsClickable(true);
        }
    }

    /// <summary>
    /// Chooses a shooter in this order: the given balloon if it is still unhit, then the first
    /// unhit visible balloon, then a freshly raised balloon that is waited on until it stops
    /// rising. The taunt plays only when a substitute shooter was chosen.
    /// </summary>
    private IEnumerator PlayLosingCinematics(HotAirBalloon shootingBalloon)
    {
        if (shootingBalloon == null || shootingBalloon.isHit) {
            List<HotAirBalloon> balloons = (trialItemFactory as PirateGameItemFactory).VisibleBalloons;
            for (int i = 0; i < balloons.Count; i++) {
                HotAirBalloon balloon = balloons[i];
                if (!balloon.isHit) {
                    shootingBalloon = balloon;
                    break;
                }
            }
            if (shootingBalloon == null || shootingBalloon.isHit) {
                // InitializeBalloons(1) passes a single null TrialItem, so the new balloon gets
                // empty text.
                List<BaseTrialObject> miscBalloons = (trialItemFactory as PirateGameItemFactory).InitializeBalloons(1);
                shootingBalloon = miscBalloons[0].GetComponent<HotAirBalloon>();

                while (shootingBalloon.IsRising) {
                    yield return null;
                }
            }

            if (tauntSounds != null && tauntSounds.Length > 0) {
                AudioClip clip = tauntSounds[RandRange.RandInt(0, tauntSounds.Length)];
                SoundEngine.Instance.Play(clip);
                yield return new WaitForSeconds(clip.length);
            }

        }

        Arrow projectile = shootingBalloon.Shoot(false);
        if (projectile) {
            while (projectile.IsFlying) {
                yield return null;
            }
        }

        Barrel[] barrels = FindObjectsOfType(typeof(Barrel)) as Barrel[];
        
        // The barrel closest to where the projectile ended lights its fuse, and without a
        // projectile the world origin is the reference point. For barrels 3 and 7 units from that
        // point, Aggregate keeps the 3-unit one.
        Vector3 projPos = projectile == null ? Vector3.zero : projectile.transform.position;
        Barrel nearestBarrel = barrels.Aggregate((c, d) => Vector3.Distance(c.transform.position, projPos) < Vector3.Distance(d.transform.position, projPos) ? c : d);

        nearestBarrel.sparkEffect.Play();
        PlayingSound fuseBurning = SoundEngine.Instance.Play(fuseBurningSound);
        nearestBarrel.GetComponent<Animation>().Play();

        // The fuse sound and sparks last exactly one play of the barrel's animation clip.
        yield return new WaitForSeconds(nearestBarrel.GetComponent<Animation>().clip.length);
        
        fuseBurning.Stop();
        nearestBarrel.sparkEffect.Stop();

        // The cannon breaks only if it carries a CannonBreaking component.
        CannonBreaking breaking = cannon.GetComponent<CannonBreaking>();
        if (breaking != null) {
            breaking.FallApart();
        }

        rope.DetachFromAvatar();



        yield return new WaitForSeconds(0.5f);

        pirateCaptain.PlayYarrSound();
        


        // After the Lose trigger, the avatar turns to face the targets only once the animator has
        // left the Losing state or 5 s have passed.
        Animator avatarAnimator = avatar.GetComponentInChildren<Animator>();
        avatarAnimator.SetTrigger(AVATAR_LOSE_TRIGGER_ID);
        yield return StartCoroutine(WaitForAnimatorStateChange(avatarAnimator, AVATAR_LOSING_STATE_ID));
        avatarAnimator.SetBool(AVATAR_FACE_TARGETS_FLAG_ID, true);
        
        yield return new WaitForSeconds(2);
    }

    private IEnumerator PlayWinningCinematics()
    {

        // Every unhit visible balloon flees toward the side it is on: x below 0 goes left,
        // otherwise right.
        List<HotAirBalloon> balloons = (trialItemFactory as PirateGameItemFactory).VisibleBalloons;
        for (int i = 0; i < balloons.Count; i++) {
            HotAirBalloon balloon = balloons[i];
            if (!balloon.isHit) {
                balloon.StartFleeingAnimation(balloon.transform.position.x < 0f ? HotAirBalloon.Direction.LEFT : HotAirBalloon.Direction.RIGHT);
            }
        }

        // Turning off manual aiming lets the cannon aim by itself at a random point in the
        // captain's centre area. The loop stops waiting after 5 s even if aiming is unfinished.
        cannon.manualAiming = false;

        Vector3 targetPosition = pirateCaptain.CenterArea().RandomPosition();
        cannon.AimAt(targetPosition);
        float startTime = Time.timeSinceLevelLoad + 5;
        while (cannon.IsStillAiming) {
            // Come on cannon... I belive in you!
            if (Time.timeSinceLevelLoad >= startTime) {
                Debug.LogWarning("Aiming at the enemy timed out.");
                break;
            }
            yield return null;
        }

        pirateCaptain.enableDrifting = false;
        // The captain takes the current tint before being hit so its particles match the lighting.
        pirateCaptain.ParticleTintColor = ParticleTintColor;

        pirateCaptain.enableCollisions = true;


        cannon.FireAt(targetPosition, pirateCaptain);

        {
            // Same 2.5 s fallback as for trial balloons: a missed physics hit is forced.
            float timeout = Time.timeSinceLevelLoad + 2.5f; // Come on physics, I believe in you!
            while (!pirateCaptain.isHit) {
                if (Time.timeSinceLevelLoad >= timeout) {
                    Debug.Log("Cannonball physics didn't hit, invoked safety system.");
                    pirateCaptain.HandleCannonBallHit();
                    break;
                }
                yield return null;
            }
        }
        
        // The parachute and the second yarr happen only if the captain has a Parachute child.
        Parachute capatainsParachute = pirateCaptain.GetComponentInChildren<Parachute>();
        if (capatainsParachute != null) {
            yield return new WaitForSeconds(0.25f);
            capatainsParachute.Deploy();
            yield return new WaitForSeconds(0.5f);
            pirateCaptain.PlayYarrSound();
        }

        rope.DetachFromAvatar();

        Animator avatarAnimator = avatar.GetComponentInChildren<Animator>();
        // The victory trigger fires here. As on the losing path, the avatar faces the targets
        // after it leaves the Winning state.
        PlayVictorySequence(true, avatarAnimator);

        yield return StartCoroutine(WaitForAnimatorStateChange(avatarAnimator, AVATAR_WINNING_STATE_ID));
        avatarAnimator.SetBool(AVATAR_FACE_TARGETS_FLAG_ID, true);

        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Skips one frame so a trigger set just before can take effect. It then waits while the base
    /// layer is in transition or still in stateId, so it ends once the animator has moved on from
    /// that state, capped at 5 s.
    /// </summary>
    private IEnumerator WaitForAnimatorStateChange(Animator animator, int stateId)
    {
        yield return null;

        float timeout = Time.timeSinceLevelLoad + 5f;
        while (animator.IsInTransition(0) || animator.GetCurrentAnimatorStateInfo(0).fullPathHash == stateId) {
            if (Time.timeSinceLevelLoad >= timeout) {
                Debug.LogWarning("WaitForAnimatorStateChange(" + animator + ", " + stateId + ") timed out.");
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Winning needs strictly more correct than wrong trials: 4 correct and 2 wrong wins, while 3
    /// and 3 loses. levelAnimPlaying blocks selection cinematics for the whole ending.
    /// </summary>
    protected override IEnumerator PlayEndingAnimationRoutine()
    {
        levelAnimPlaying = true;
        if (correctTrialsInLevel > wrongTrialsInLevel) {
            yield return StartCoroutine(PlayWinningCinematics());
        }
        else {
            yield return StartCoroutine(PlayLosingCinematics(lastSelectedTrialTarget));
        }

        levelAnimPlaying = false;
    }

    /// <summary>
    /// The factory lays out balloons for activeTrial with ItemClicked as their click listener.
    /// ShowBalloons then runs on the trial behaviour and reveals the text once the balloons stop
    /// moving. The returned list holds the trial's items, not the balloons.
    /// </summary>
    protected internal override List<TrialItem> GenerateTrial()
    {
        trialItemFactory.GenerateTrial(activeTrial, itemBehaviour.ItemClicked);
        SetTrialInstruction();
        PirateGameTrialBehaviour trialModule = trialBehaviour as PirateGameTrialBehaviour;
        trialModule.StartCoroutine(trialModule.ShowBalloons());

        return activeTrial.Items;
    }
}
