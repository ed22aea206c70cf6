/*
 * Drives one race runner frame by frame: the hurdling game calls UpdateRunner with the frame time,
 * the hurdle list and a time scale, and the runner's RunnerState decides what happens next. While
 * Running, HandleApproachingHurdles looks for the nearest standing hurdle in the runner's own
 * lane. It then decides whether to jump or knock the hurdle over, and for the player it decides
 * when to start a reading trial. Jumping and HittingHurdle are timed by animTime against
 * animDuration and always return to Running, with rival speeds retuned relative to the player. The
 * runner reads and writes shared race state on GameModule: raceState, trialResult, PlayerPos,
 * PlayerMustWin and Winner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

using QuateVia.sound;
using QuateVia.ingame;
using QuateVia.ingame.sentenceforming;

using QuateVia.avatar;

namespace QuateVia.ingame.hurdling
{
    public class Runner : MonoBehaviour
    {
        /// <summary>
        /// Waiting and Stopped leave the runner in place; the other four states move it along x
        /// every frame.
        /// </summary>
        public enum RunnerState
        {
            Waiting,
            Running,
            Jumping,
            HittingHurdle,
            Finishing,
            Stopped,
        }

        /// <summary>
        /// Animator parameter hashes are computed once, so the per-frame SetFloat and SetTrigger
        /// calls skip string lookups.
        /// </summary>
        private static readonly int SPEED_HASH = Animator.StringToHash("Speed");
        private static readonly int JUMP_HASH = Animator.StringToHash("JumpTrigger");
        private static readonly int SUPER_JUMP_HASH = Animator.StringToHash("SuperJumpTrigger");
        /// <summary>
        /// Variant index 3 runs longer (1.25 s) and keeps moving forward while stumbling; the other
        /// three run 1.1 s and stand still.
        /// </summary>
        private static readonly int[] HIT_HURDLE = new[] { Animator.StringToHash("HitHurdle"), Animator.StringToHash("HitHurdle2"), Animator.StringToHash("HitHurdle3"), Animator.StringToHash("HitHurdle4") };
        /// <summary>
        /// Evaluated on normalised jump time 0..1 and multiplied by jumpHeight to give the runner's
        /// y.
        /// </summary>
        [SerializeField] private ScriptableCurve jumpCurve;
        [SerializeField] private SoundSet jumpSound;
        [SerializeField] private GameObject landingParticlesPrefab;
        [SerializeField] private SoundSet landingSound;

        public Animator Animator { get; private set; }
        public int Index { get; set; }
        public float Speed { get; set; }
        /// <summary>
        /// Multiplies Speed both in movement and in the look-ahead distances; within this class it
        /// changes only when a rival recovers from a hurdle.
        /// </summary>
        public float SpeedMul { get; set; }
        /// <summary>
        /// Index also picks the lane: a runner only reacts to hurdles with the same Index.
        /// </summary>
        public bool IsPlayer => Index == 0;
        public HurdlingGame GameModule { get; set; }
        public RunnerState State { get; set; }
        /// <summary>
        /// A random 1 to 2 units past the finish line where this runner starts braking, so runners
        /// stop at staggered points.
        /// </summary>
        public float FinishOffset { get; set; }

        private ParticleSystem landingParticles;
        /// <summary>
        /// animTime may start below zero, which holds the jump on the ground until it reaches zero.
        /// </summary>
        private float animTime;
        private float animDuration;
        private float jumpHeight;

        private Transform shadowTransform;
        private Vector3 origShadowPos;

        /// <summary>
        /// Set when the player sees a hurdle more than 5 units ahead during Running, and cleared
        /// when a trial starts, so each approach starts at most one trial.
        /// </summary>
        private bool canStartTrial;

        /// <summary>
        /// Speed at the start of the recovery blend after a stumble; stumbleAdvance is the forward
        /// speed during the first 70% of the stumble.
        /// </summary>
        private float stumbleSpeed;
        private float stumbleAdvance;

        /// <summary>
        /// A rival rolls its jump decision only once per hurdle; a failed roll sets this flag, and
        /// knocking the hurdle over clears it.
        /// </summary>
        private bool jumpCheckDone;
        private BaseAvatarExpressions facialExpressions;
        private AudioSource audioSrc;
        private bool soundPlayed;
        private EyeFollower eyeFollower;
        private AnimatorLookAtTarget LookAt { get; set; }

        private void Start()
        {
            Animator = GetComponentInChildren<Animator>(true);
            // Animation events are turned off, so the clips trigger no script callbacks.
            Animator.fireEvents = false;

            // The landing particles are parented to the runner and keep the prefab's local offset,
            // so they play at the runner's feet.
            var particleGO = Instantiate(landingParticlesPrefab, transform);
            particleGO.transform.localPosition = landingParticlesPrefab.transform.localPosition;
            landingParticles = particleGO.GetComponent<ParticleSystem>();

            Speed = 1;
            State = RunnerState.Waiting;

            shadowTransform = transform.Find("Shadow");
            origShadowPos = shadowTransform.localPosition;

            facialExpressions = GetComponent<BaseAvatarExpressions>();
            LookAt = Animator.gameObject.AddOrGetComponent<AnimatorLookAtTarget>();

            FinishOffset = UnityEngine.Random.Range(1, 2f);

            audioSrc = GetComponent<AudioSource>();
            // Turned on the first time PlayJumpSound plays a clip.
            audioSrc.enabled = false;

            eyeFollower = GetComponentInChildren<EyeFollower>();
            if (eyeFollower != null)
            {
                eyeFollower.lookAtOffset = new Vector3(0f, 0.7f, 0f);
            }



        }

        /// <summary>
        /// Total time from trigger to landing is animDuration minus the negative start: normal 0.9
        /// + 0.15 = 1.05 s, super 0.8 + 0.35 = 1.15 s. The extra lead on the super jump lets its
        /// animation wind up before the curve lifts.
        /// </summary>
        private void Jump(bool superJump)
        {
            Animator.SetTrigger(superJump ? SUPER_JUMP_HASH : JUMP_HASH);
            State = RunnerState.Jumping;
            animTime = superJump ? -0.35f : -0.15f;
            animDuration = superJump ? 0.8f : 0.9f;
            jumpHeight = superJump ? 1.5f : 1f;

            facialExpressions.SetCurrentExpression(superJump ? ExpressionName.Surprised : ExpressionName.Happy, 4);

            soundPlayed = false;
        }

        /// <summary>
        /// Picks a random hit animation and facial expression and sets up the stumble timing that
        /// the HittingHurdle case plays out.
        /// </summary>
        private void HitHurdle()
        {
            int hit = UnityEngine.Random.Range(0, HIT_HURDLE.Length);
            Animator.SetTrigger(HIT_HURDLE[hit]);
            State = RunnerState.HittingHurdle;
            animTime = 0;
            animDuration = (hit == 3 ? 1.25f : 1.1f);

            // Example: at Speed 1 and a roll of 0.25, recovery starts from 0.75.
            stumbleSpeed = Speed - UnityEngine.Random.Range(0.2f, 0.3f);
            stumbleAdvance = (hit == 3) ? 0.4f : 0; // HitHurdle4 has to stop so it doesn't go off the track

            ExpressionName expression;
            // Range(0, 4) yields 0..3, so 0 falls into the default branch (Disappointed).
            switch (UnityEngine.Random.Range(0, 4))
            {
                default: expression = ExpressionName.Disappointed; break;
                case 1: expression = ExpressionName.Sad; break;
                case 2: expression = ExpressionName.Angry; break;
                case 3: expression = ExpressionName.Surprised; break;
            }
            facialExpressions.SetCurrentExpression(expression, 4);
        }

        /// <summary>
        /// Each frame runs the state logic, then moves along x for moving states, then places the
        /// shadow from the current height.
        /// </summary>
        public void UpdateRunner(float dt, List<Hurdle> hurdles, float timeScale)
        {
            if (eyeFollower != null) 
            {
                eyeFollower.lookAtPosition = transform.position + new Vector3(5, 0, 0);
            }
            

            // Animator playback follows the given time scale, so animations slow and speed
            // together with the race.
            Animator.speed = timeScale;

            // A working copy: the Jumping case writes y and the movement step writes x, and it is
            // written back only for moving states.
            var transformPos = transform.position;

            switch (State)
            {
                case RunnerState.Waiting:
                    Animator.SetFloat(SPEED_HASH, 0f);
                    break;

                case RunnerState.Running:
                    Animator.SetFloat(SPEED_HASH, Speed);
                    HandleApproachingHurdles(hurdles, dt);

                    // Switches to Finishing only once the race itself is finishing and this runner
                    // has passed the finish line.
                    if (GameModule.raceState == HurdlingGame.RaceState.Finishing && transformPos.x > GameModule.FinishLinePos.x)
                    {
                        State = RunnerState.Finishing;
                    }
                    break;

                case RunnerState.Jumping:
                    animTime += dt;
                    // While animTime is still negative, the clamp holds the curve at its start
                    // value.
                    transformPos.y = jumpCurve.Evaluate(Mathf.Clamp01(animTime / animDuration)) * jumpHeight;
                    if (animTime >= 0 && !soundPlayed)
                    {
                        PlayJumpSound(false);
                    }

                    // On landing, a rival behind the player speeds up to catch up. For example, 4
                    // units behind gives 1 + (-4 × -0.05) = 1.2, while a rival level or ahead runs
                    // at 1. PlayerMustWin always forces 1.
                    if (animTime >= animDuration)
                    {
                        landingParticles.Play();
                        PlayJumpSound(true);
                        State = RunnerState.Running;
                        if (!IsPlayer)
                        {
                            float dist = transformPos.x - GameModule.PlayerPos.x;
                            if (dist < 0) Speed = 1 + dist * -0.05f; else Speed = 1f;
                            if (GameModule.PlayerMustWin) Speed = 1f;
                        }
                        if (eyeFollower != null)
                        {
                            eyeFollower.lookAt = null;
                        }
                    }
                    break;

                case RunnerState.HittingHurdle:
                    animTime += dt;
                    // For the first 70% of the stumble, speed is fixed at stumbleAdvance (0, or
                    // 0.4 for variant 3).
                    if (animTime < animDuration * 0.7f)
                    {
                        Speed = stumbleAdvance; // Stumble
                        Animator.SetFloat(SPEED_HASH, Speed);
                    }
                    else
                    {
                        // Blends back toward 1. With animDuration 1.1 the blend starts at 0.77 s
                        // and reaches (1.1 − 0.77) / 0.77 ≈ 0.43 at the end, just before Speed is
                        // set to 1 below.
                        float stumblePct = (animTime - 0.7f * animDuration) / (animDuration * 0.7f);
                        Speed = Mathf.Lerp(stumbleSpeed, 1, stumblePct);
                        Animator.SetFloat(SPEED_HASH, Speed);
                    }

                    if (animTime >= animDuration)
                    {
                        State = RunnerState.Running;
                        Speed = 1f;
                        if (!IsPlayer)
                        {
                            float dist = transformPos.x - GameModule.PlayerPos.x;
                            SpeedMul = UnityEngine.Random.Range(1.7f, 1.9f);
                            if (GameModule.PlayerMustWin || dist > 1) SpeedMul = 1.7f;
                            if (GameModule.PlayerMustWin && dist > 0) SpeedMul = 1.3f;
                        }
                    }
                    break;

                case RunnerState.Finishing:
                    // Braking begins only past FinishLinePos plus FinishOffset. The first runner
                    // to get there claims Winner and slows at 1.5 per second, so from Speed 1 it
                    // stops in about 0.66 s; the others slow at 1.7.
                    if (transformPos.x > GameModule.FinishLinePos.x + FinishOffset)
                    {
                        if (GameModule.Winner == null) { GameModule.Winner = this; }
                        Speed -= ((GameModule.Winner == this ? 1.5f : 1.7f) * dt);
                        if (Speed <= 0.01f) State = RunnerState.Stopped;
                    }
                    Animator.SetFloat(SPEED_HASH, Speed);
                    break;
            }

            // Waiting and Stopped never move, so their position is not written back.
            if (State == RunnerState.Running || State == RunnerState.Jumping || State == RunnerState.HittingHurdle || State == RunnerState.Finishing)
            {
                transformPos.x += Speed * SpeedMul * dt;
                transform.position = transformPos;
            }

            // Shadow
            var shadowPos = origShadowPos;
            // The shadow slides further away as the runner rises: at y = 1 it shifts −3 in local x
            // and +2 in local z.
            shadowPos.x -= transformPos.y * 3;
            shadowPos.z += transformPos.y * 2;
            shadowTransform.localPosition = shadowPos;

            shadowPos = shadowTransform.position;
            // The world height is pinned to 0.01 so the shadow stays on the ground plane during
            // jumps.
            shadowPos.y = 0.01f;
            shadowTransform.position = shadowPos;

        }

        /// <summary>
        /// Called only from the Running case. All thresholds are x distances ahead of the runner,
        /// widened by AdjustDistance so a fast frame cannot skip past them.
        /// </summary>
        private void HandleApproachingHurdles(List<Hurdle> hurdles, float dt)
        {
            Vector3 pos = transform.position;
            bool isPlayer = IsPlayer;
            Hurdle hurdle = FindNearestHurdle(pos, hurdles);
            if (hurdle == null) return;
            // Ignore marks a hurdle already handled by a jump or a knock-down, so it gets no
            // further checks.
            if (hurdle.Ignore) return;

            if (eyeFollower != null) 
            {
                eyeFollower.lookAt = hurdle.transform;
            }
            

            float hurdlePos = hurdle.transform.position.x - pos.x;
            float dist;

            if (isPlayer)
            {
                dist = AdjustDistance(5f, dt);
                if (hurdlePos > dist && GameModule.raceState == HurdlingGame.RaceState.Running) { canStartTrial = true; }
            }
            else if (!isPlayer && !jumpCheckDone)
            {
                // A rival decides at 1.25 units. r starts uniform in [0, 1] and a jump needs r ≥
                // 0.5.
                dist = AdjustDistance(1.25f, dt);
                if (hurdlePos < dist)
                {
                    float r = UnityEngine.Random.value;
                    // Traced: 2 units behind the player gives r + 0.5, so the rival always jumps;
                    // 4 units ahead gives r − 0.2, so a raw roll of at least 0.7 is needed.
                    float distToPlayer = pos.x - GameModule.PlayerPos.x;
                    if (distToPlayer < 0)
                        r -= distToPlayer * 0.25f; // behind the player, less likely
                    else
                        r -= distToPlayer * 0.05f; // before the player, more likely

                    // When the player must win, a rival ahead of the player never jumps, and one
                    // behind has its chance halved.
                    if (GameModule.PlayerMustWin)
                    {
                        if (distToPlayer > 0)
                            r = 0;
                        else
                            r *= 0.5f;
                    }

                    if (r >= 0.5f)
                    {
                        // One rival jump in four is a super jump.
                        Jump(UnityEngine.Random.value < 0.25f);
                        hurdle.Ignore = true;
                    }
                    else
                    {
                        // A failed roll is remembered, so the rival runs into the hurdle at the
                        // 0.4 check below.
                        jumpCheckDone = true;
                    }
                }
            }

            // This applies to player and rivals alike: any hurdle still unhandled at 0.4 units is
            // knocked over and counts as a stumble.
            if (!hurdle.Ignore)
            {
                dist = AdjustDistance(0.4f, dt);
                if (hurdlePos < dist)
                {
                    hurdle.FallDown(this);
                    hurdle.Ignore = true;
                    jumpCheckDone = false;
                    HitHurdle();
                }
            }

            if (isPlayer)
            {
                // Player starts trial
                dist = AdjustDistance(3f, dt);
                // The player's trial opens at 3 units, only if armed earlier and the game wants a
                // trial with none active; raceState then becomes InTrial.
                if (hurdlePos < dist && !hurdle.Ignore && canStartTrial && GameModule.NeedToGenerateTrial && GameModule.raceState == HurdlingGame.RaceState.Running && GameModule.activeTrial == null)
                {
                    GameModule.trialBehaviour.StartTrial(0);
                    GameModule.raceState = HurdlingGame.RaceState.InTrial;
                    canStartTrial = false;
                }

                // Player blindly jumps without clicking
                float blindJumpBack = 1.25f, blindJumpFront = 0.6f, superJump = 0.8f;
                dist = AdjustDistance(blindJumpBack, dt);
                float frontDist = AdjustDistance(blindJumpFront, dt);
                float superJumpDist = AdjustDistance(superJump, dt);
                // After a first-try correct answer, the player jumps automatically once the hurdle
                // is between 0.6 and 1.25 units ahead. A super jump is only possible while it is
                // still farther than 0.8, and then at 25%.
                if (hurdlePos < dist && hurdlePos > frontDist && !hurdle.Ignore && GameModule.trialResult == TrialResult.CorrectOnFirst)
                {
                    Jump(hurdlePos > superJumpDist && UnityEngine.Random.value < 0.25f);
                    hurdle.Ignore = true;
                }
            }
        }

        /// <summary>
        /// Turns the head and body partly toward the winner after a random delay and holds a happy
        /// or neutral face.
        /// </summary>
        internal void LookAtWinner(Transform winner)
        {
            LookAt.lookAtBodyWeight = 0.2f;
            LookAt.lookAtHeadWeight = 0.5f;
            LookAt.StartLookingAt(winner, UnityEngine.Random.Range(0.33f, 0.7f));
            LookAt.SetCurrentLookAtTargetPos(transform.position + new Vector3(2f, 0.7f, 0f));
            facialExpressions.SetCurrentExpression(UnityEngine.Random.value < 0.5f ? ExpressionName.Happy : ExpressionName.NoExpression);
            facialExpressions.holdExpression = true;

            if (eyeFollower != null) 
            {
                eyeFollower.lookAt = winner.transform;
            }
        }

        internal void SetWinningExpression(Transform target)
        {
            facialExpressions.SetCurrentExpression(ExpressionName.Laugh);
            facialExpressions.holdExpression = true;

            if (eyeFollower != null)
            {
                eyeFollower.lookAt = target;
                eyeFollower.lookAtOffset = new Vector3(0f, -1.25f, 0f);
            }
        }

        /// <summary>
        /// soundPlayed is set even when no clip plays, so the takeoff check in Jumping fires only
        /// once per jump.
        /// </summary>
        private void PlayJumpSound(bool landing)
        {
            if (jumpSound != null)
            {
                audioSrc.enabled = true;
                audioSrc.clip = landing ? landingSound.GetRandomClip() : jumpSound.GetRandomClip();
                audioSrc.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                audioSrc.Play();
            }
            soundPlayed = true;
        }

        /// <summary>
        /// Returns the closest standing hurdle in this runner's lane at or ahead of pos, or null if
        /// there is none.
        /// </summary>
        internal Hurdle FindNearestHurdle(Vector3 pos, List<Hurdle> hurdles)
        {
            float minDist = float.MaxValue, dist;
            Hurdle hurdle = null;
            foreach (var h in hurdles)
            {
                if (Index == h.Index && !h.FallenDown)
                {
                    dist = h.transform.position.x - pos.x;
                    if (dist >= 0 && dist < minDist)
                    {
                        minDist = dist;
                        hurdle = h;
                    }
                }
            }
            return hurdle;
        }

        /// <summary>
        /// Example: 0.4 + 1 × 1.7 × 0.02 = 0.434 at Speed 1, SpeedMul 1.7 and dt 0.02.
        /// </summary>
        private float AdjustDistance(float dist, float dt)
        {
            return dist + Speed * SpeedMul * dt;
        }

        /// <summary>
        /// Calls to this method are removed outside the editor by the Conditional attribute.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private static void DebugDistance(Hurdle hurdle, float dist, Color col, bool check)
        {
            if (check) Debug.DrawLine(hurdle.transform.position - new Vector3(dist, 0, 1), hurdle.transform.position - new Vector3(dist, 0, -1), col);
        }
    }
}
