/*
 * Runs the hurdle race. Start lays out three rows of hurdles and turns off automatic physics, and
 * the race waits for the instructions and a countdown before StartRace sets all runners running.
 * Each Update eases toward a slowed time scale while a trial is open, steps physics by hand with
 * that scaled time, moves hurdles and runners, reuses rows that fell behind the camera and checks
 * the finish. After the last trial, PrepareFinishLine puts the finish at the next free row slot.
 * Once every runner stops, winner and losers are animated and the ending coroutine moves the
 * camera.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.hurdling
{
    public class HurdlingGame : BaseTrialGame
    {
        // Bullet time should be ten times slower
        private const float BULLET_TIME_SCALE = 0.1f;

        [Header("HurdlingGame")]
        [SerializeField]
        private RunningTimer raceTimer;
        [SerializeField]
        private Transform trackLines;
        [SerializeField]
        private Countdown countdown;
        [SerializeField]
        private Transform finishLine;
        [SerializeField]
        private GameObject petSpawner;
        [SerializeField]
        private float cameraTrackingSmooth = 0.3f;
        [SerializeField]
        private float hurdleSpacing = 5f;
        [SerializeField]
        private float trackWidth = 1f;

        [Header("Camera")]
        [SerializeField]
        private Camera trackCamera;
        [SerializeField]
        private float cameraOffset = 0f;
        private float cameraVelocity = 0f;

        [Header("Hurdles")]
        [SerializeField]
        private GameObject hurdlePrefab;
        [SerializeField]
        private float hurdleStartZ;
        [SerializeField]
        private Transform hurdlesHolder;

        [Header("Opponents")]
        [SerializeField]
        private Transform runnersHolder;
        [SerializeField]
        private GameObject opponentPrefab;

        [SerializeField]
        private List<Color> opponentSkinColors;
        [SerializeField]
        private List<Color> opponentHairColors;
        [SerializeField]
        private List<Color> opponentClothesColors;
        [SerializeField]
        private List<Color> opponentPantsColors;
        [SerializeField]
        private List<WearableItem> opponentItems;
        [SerializeField]
        private List<WearableItem> opponentShoes;
        [SerializeField]
        private List<WearableItem> boyHairItems;
        [SerializeField]
        private List<WearableItem> girlHairItems;

        [Header("Sounds")]
        [SerializeField]
        private AudioClip startPistolSound;
        [SerializeField]
        private AudioClip endingCheers;

        /// <summary>
        /// BulletTime is true only in InTrial. The trial behaviour sends the race from InTrial back
        /// to Running or on to Finishing, and Update moves it to Finished.
        /// </summary>
        internal RaceState raceState = RaceState.Waiting;
        /// <summary>
        /// The x position where the next row of hurdles goes; each placed or reused row moves it on
        /// by hurdleSpacing, and the finish line is put here.
        /// </summary>
        private float currentHurdlePos;
        private readonly List<Runner> runners = new List<Runner>();
        private readonly List<Hurdle> hurdles = new List<Hurdle>();
        private Runner winner;
        /// <summary>
        /// The current time scale, eased between 1 and BULLET_TIME_SCALE by Update rather than
        /// switched at once.
        /// </summary>
        private float currentBulletTime = 1f;
        /// <summary>
        /// Scaled time not yet used by a manual physics step; it carries over to the next frame.
        /// </summary>
        private float physicsTime;
        private bool endingAnimPlaying;
        private bool abortLevelEndAnimation;
        private ParticleSystemManager particleManager;

        public bool NeedToGenerateTrial { get; set; }
        public Vector3 PlayerPos => playerAvatar.transform.position;
        public Vector3 FinishLinePos => finishLine.position;
        public bool BulletTime => raceState == RaceState.InTrial;

        public Runner Winner
        {
            get
            {
                return winner;
            }

            // Each assignment multiplies every other runner's FinishOffset by 0.4, so setting it
            // twice shrinks them twice, e.g. 1.0 → 0.4 → 0.16.
            set
            {
                winner = value;
                foreach (var runner in runners)
                {
                    if (runner != winner)
                        runner.FinishOffset *= 0.4f;
                }
            }
        }

        /// <summary>
        /// Set only in PrepareFinishLine, when the level ends with no mistakes.
        /// </summary>
        public bool PlayerMustWin { get; private set; }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel lvl = null;
            lvl = new GameLevel("HurdlingGame-Timed");
            lvl.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            ApplyFeedbackTestSettings(lvl);
            return lvl;
        }

        protected override void Awake()
        {
            base.Awake();
            particleManager = ParticleSystemManager.Instance;
            CreateOpponents();

            // A Cheated result makes the ending routine exit without the victory scene.
            LevelResultEvent += OnLevelEndedWithResult;
        }

        private void OnLevelEndedWithResult(LevelResult result, List<LogEventParameter> levelResultParams)
        {
            if (result == LevelResult.Cheated)
                abortLevelEndAnimation = true;
        }

        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial(0.2f);

            // Disable timer because it will be started later
            raceTimer.gameObject.SetActive(false);

            // The first row goes one spacing ahead of the player. With the player at x 0 and a
            // spacing of 5, the three rows land at 5, 10 and 15, and currentHurdlePos ends at 20.
            currentHurdlePos = playerAvatar.transform.position.x + hurdleSpacing;
            AddHurdles();
            AddHurdles();
            AddHurdles();

            // Disable physics simulation for now
            Physics.autoSimulation = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Restores Unity's automatic physics, which Start turned off for the whole scene.
            Physics.autoSimulation = true;
        }

        protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f)
        {
            // The timeout timer stays paused during the instructions and is unpaused only in the
            // callback once they finish.
            pauseTimeOutTimer = true;
            EventScheduler.Instance.ScheduleEvent(delegate {
                DefaultDelegate callback = delegate
                {
                    if (playingLevelInstructions && GameSettings.logging.fullLogs)
                        GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);

                    playingLevelInstructions = false;
                    pauseTimeOutTimer = false;
                    ScheduleStartRace();
                };

                PlayLevelInstructions(callback);
            }, delay);
        }

        private void ScheduleStartRace()
        {
            // The countdown appears 1 s after the instructions end, and the race starts
            // countdownTime seconds after that.
            EventScheduler.Instance.ScheduleEvent(delegate {
                countdown.Activate(true);
            }, 1f);

            // Note: pistol sound from countdown is also scheduled for this time
            EventScheduler.Instance.ScheduleEvent(StartRace, countdown.countdownTime + 1f);
        }

        private void StartRace()
        {
            // GenerateTrial sets this back to false.
            NeedToGenerateTrial = true;
            countdown.gameObject.SetActive(false);
            raceTimer.gameObject.SetActive(true);
            raceTimer.StartTimer();
            raceState = RaceState.Running;

            foreach (Runner runner in runners)
            {
                runner.State = Runner.RunnerState.Running;
            }

            if (startPistolSound != null)
                SoundEngine.Instance.Play(startPistolSound);
        }

        private void CreateOpponents()
        {
            Runner playerRunner = playerAvatar.GetComponent<Runner>();
            playerRunner.Index = 0;
            // The player is always index 0, and Update and PrepareFinishLine read runners[0] as
            // the player.
            playerRunner.SpeedMul = 1.8f;
            playerRunner.GameModule = this;
            runners.Add(playerRunner);

            // Copies are created inactive, so all their avatar settings are filled in before
            // SetActive(true) wakes them; the prefab is reactivated after the loop.
            opponentPrefab.SetActive(false);

            var eyeColors = ColorsMap.Instance.GetColors(ColorType.Eyes, true);
            // Opponent lanes start one trackWidth past hurdleStartZ and step by trackWidth, e.g.
            // with a start of 0 and a width of 1 they sit at z 1, 2 and 3.
            float x = hurdleStartZ + trackWidth;

            for (int i = 0; i < 3; i ++)
            {
                var pos = new Vector3(playerRunner.transform.position.x, 0f, x);
                var newObj = Instantiate(opponentPrefab, pos, opponentPrefab.transform.rotation, runnersHolder);
                var settings = newObj.GetComponent<NPCAvatarSettings>();
                var runner = newObj.GetComponent<Runner>();
                runner.Index = runners.Count;
                // Opponents get a speed multiplier between 1.7 and 1.9, around the player's fixed
                // 1.8.
                runner.SpeedMul = Random.Range(1.7f, 1.9f);
                runner.GameModule = this;
                runners.Add(runner);

                settings.Gender = Random.value < 0.5f ? Gender.boy : Gender.girl;
                settings.SkinColor = PickColor(opponentSkinColors);
                settings.HairColor = PickColor(opponentHairColors);
                settings.ClothesColor = PickColor(opponentClothesColors);
                settings.PantsColor = PickColor(opponentPantsColors);
                // Hat and shoe colors are drawn from the clothes colors without removing them, so
                // they may repeat.
                settings.HatColor = opponentClothesColors != null && opponentClothesColors.Count > 0 ? opponentClothesColors[Random.Range(0, opponentClothesColors.Count)] : Color.white;
                settings.ShoeColor = opponentClothesColors != null && opponentClothesColors.Count > 0 ? opponentClothesColors[Random.Range(0, opponentClothesColors.Count)] : Color.white;
                settings.EyeColor = eyeColors[Random.Range(0, eyeColors.Count)].colorARGB.ARGBUIntToColor();
                // Integer Random.Range excludes its upper bound, so head and eyebrow models are
                // 0–5 and ear models are 0–4.
                settings.HeadModel = (HeadModel)Random.Range(0, 6);
                settings.EarsModel = (EarModel)Random.Range(0, 5);
                settings.EyeBrowsModel = (EyeBrowModel)Random.Range(0, 6);
                // About three in four opponents get hair, taken from the list for their gender.
                if (Random.value > 0.25f)
                    WearRandomItem(settings, settings.Gender == Gender.boy ? boyHairItems : girlHairItems);

                // Three or four extra items; each one leaves the list once worn, so no two
                // opponents share one.
                int itemCount = Random.Range(3, 5);
                for (int j = 0; j < itemCount; j++)
                {
                    WearRandomItem(settings, opponentItems);
                }

                // Shoes stay in the list, so opponents can wear the same pair.
                WearRandomItem(settings, opponentShoes, false);
                 
                newObj.SetActive(true);
                x += trackWidth;
            }

            opponentPrefab.SetActive(true);
        }

        /// <summary>
        /// Places one row of four hurdles across the lanes at currentHurdlePos. All four share one
        /// list, so a row can be moved or hidden as a whole.
        /// </summary>
        private void AddHurdles()
        {
            float z = hurdleStartZ;
            var hurdleSet = new List<Hurdle>(4);
            for (int i = 0; i < 4; i++)
            {
                var pos = new Vector3(currentHurdlePos, 0f, z);
                var newObj = Instantiate(hurdlePrefab, pos, hurdlePrefab.transform.rotation, hurdlesHolder);
                var hurdle = newObj.GetComponent<Hurdle>();
                hurdles.Add(hurdle);
                hurdleSet.Add(hurdle);
                hurdle.HurdleSet = hurdleSet;
                hurdle.Index = i;
                // ResetHurdle uses the z stored here to put the hurdle back in its lane.
                hurdle.OrigPosition = hurdle.transform.position;
                z += trackWidth;
            }

            currentHurdlePos += hurdleSpacing;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            NeedToGenerateTrial = false;
            // Expects trialItemFactory to be a PositioningItemFactory, which lays the trial out as
            // a line of items wired to the item behaviour's click handler.
            var factory = trialItemFactory as PositioningItemFactory;
            SetTrialInstruction();
            factory.GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked, false);
            PlayTrialInstruction(0f, null, false);
            return activeTrial.Items;
        }

        internal void PrepareFinishLine()
        {
            raceState = RaceState.Finishing;
            finishLine.gameObject.SetActive(true);
            var pos = finishLine.position;
            // The finish line goes at the next free row slot, one spacing past the furthest placed
            // row, and the pet spawner goes 2 units beyond it.
            pos.x = currentHurdlePos;
            finishLine.position = pos;
            // Stays true until Update reaches Finished, and PlayEndingAnimationRoutine waits on
            // it.
            levelAnimPlaying = true;

            Vector3 petSpawnerPos = petSpawner.transform.position;
            petSpawnerPos.x = pos.x + 2f;
            petSpawner.transform.position = petSpawnerPos;

            // Gameplay won't be 'immersive' if there are more hurdles visible to the player close by
            cameraOffset *= 0.25f;

            var finishLineXPos = finishLine.position;
            // Disable any hurdles that are near the finish line, since it wouldn't
            // look good if we saw the hurdle while the player is celebrating
            foreach (var h in hurdles)
            {
                if (!h.gameObject.activeSelf)
                    continue;

                var hPos = h.transform.position;
                float dist = Mathf.Abs(hPos.x - finishLineXPos.x);
                // Hurdles within 0.1 of the finish line, or past it, are hidden and marked Ignore.
                if (dist < 0.1f || hPos.x > finishLineXPos.x)
                {
                    h.gameObject.SetActive(false);
                    h.Ignore = true;
                }
            }

            int wrongInLvl = wrongTrialsInLevel;
            // The trial that just ended counts as a mistake unless it was right on the first try,
            // so only a level with no wrong trials and a correct last trial gives 0.
            if (trialResult != TrialResult.CorrectOnFirst)
                wrongInLvl++;

            // Special case when the player made no mistakes, just ensure that the player will win
            if (wrongInLvl <= 0)
            {
                PlayerMustWin = true;
                // idleOpponent stays true only if no opponent is ahead of the player in x.
                bool idleOpponent = true;

                float playerX = runners[0].transform.position.x;
                foreach (var runner in runners)
                {
                    if (!runner.IsPlayer && (runner.transform.position.x - playerX > 0f))
                    {
                        idleOpponent = false;
                        break;
                    }
                }

                foreach (var runner in runners)
                {
                    if (runner.IsPlayer)
                        runner.Speed = idleOpponent ? 1.01f : 1.04f;
                    else
                    {
                        runner.SpeedMul = Mathf.Min(idleOpponent ? 1.7f : 1.5f, runner.SpeedMul);
                        if (runner.Speed > 1f)
                            runner.Speed = 1f;
                    }                       
                }
            }
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // Automatic physics is back on from here, which also stops the manual stepping in
            // Update.
            Physics.autoSimulation = true;
            // Wait until we are near finish line, but first check if we can skip that part
            // because otherwise we might get soft-locked. This could happen if user can 
            // gather enough lifes to prevent timeout/game over and yet can't win the race in 
            // a decent amount of time.
            if (levelWasSkipped || abortLevelEndAnimation)
                yield break;

            // Waits until Update reaches Finished and clears levelAnimPlaying.
            while (levelAnimPlaying)
            {
                yield return null;
            }

            // Ensure we have proper winner and we should continue with the end anim
            if (abortLevelEndAnimation || Winner == null)
                yield break;

            // Stops UpdateCamera, so the tweens below control the camera.
            endingAnimPlaying = true;
            // Move and rotation camera to new position to watch the winner in action
            var endPos = trackCamera.transform.position;
            // The camera ends 0.5 ahead of the player, 2 lower and 2.5 further along z, with 4.5
            // degrees less pitch. Both tweens take 5 s, and the rotation starts 0.5 s later.
            endPos.x = playerAvatar.transform.position.x + 0.5f;
            endPos.y -= 2f;
            endPos.z += 2.5f;

            var endRot = trackCamera.transform.localEulerAngles;
            endRot.x -= 4.5f;

            // GoTween stuff
            var posTween = GoKitLite.instance.positionTo(trackCamera.transform, 5f, endPos);
            var rotTween = GoKitLite.instance.localRotationTo(trackCamera.transform, 5f, endRot);
            posTween.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            rotTween.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).setDelay(0.5f);

            // Victory music plays only when the player won, 4 s into the camera move; 2 more
            // seconds then pass before the routine ends.
            yield return new WaitForSeconds(4f);

            if (levelSounds.victoryMusic != null && Winner.IsPlayer)
                SoundEngine.Instance.Play(levelSounds.victoryMusic, 0.3f);

            // Do nothing for some time to let the player rejoice
            yield return new WaitForSeconds(2f);
        }

        protected override void Update()
        {
            base.Update();
            // The raw frame time is capped at 0.1 s before scaling.
            float dt = Mathf.Min(BULLET_TIME_SCALE, Time.deltaTime);
            float scale = BulletTime ? BULLET_TIME_SCALE : 1f;
            float scaleDiff = scale - currentBulletTime;

            // Each frame the scale moves 3 × dt of the way toward its target. On entering a trial
            // at 60 fps: 1 + (0.1 − 1) × 0.0167 × 3 ≈ 0.955. The clamp keeps the scale between 0.1
            // and 1.
            currentBulletTime = Mathf.Clamp(currentBulletTime + scaleDiff * dt * 3f, BULLET_TIME_SCALE, 1f);
            scale = currentBulletTime;
            // Physics, the timer, hurdles, runners and the camera all run on this scaled step.
            dt *= scale;

            if (!Physics.autoSimulation)
            {
                // Step physics manually in small fixed steps to get better results
                physicsTime += dt;
                // Each step is 15% of fixedDeltaTime, e.g. 0.003 s when fixedDeltaTime is 0.02.
                float stepTime = Time.fixedDeltaTime * 0.15f;
                while (physicsTime >= stepTime)
                {
                    physicsTime -= stepTime;
                    Physics.Simulate(stepTime);
                }
            }

            // Particles slow down by the same scale as the rest of the race.
            particleManager.SetSimulationSpeed(scale);
            raceTimer.CustomDeltaTime = dt;

            foreach (Hurdle hurdle in hurdles)
            {
                hurdle.UpdateHurdle(dt);
            }

            foreach (Runner runner in runners)
            {
                runner.UpdateRunner(dt, hurdles, scale);
            }

            // Recycle hurdles
            int trialsLeft = trialCountBehaviour.GetTrialsLeft(true);
            var camPos = trackCamera.transform.position;
            for (int i = 0; i < hurdles.Count; i++)
            {
                var hurdle = hurdles[i];
                // Has hurdle run off the screen?
                if (hurdle.transform.position.x < (camPos.x - 12f))
                {
                    // A row more than 12 units behind the camera is moved as a whole to
                    // currentHurdlePos and reset while a trial is open or trials remain; otherwise
                    // its four hurdles are hidden and marked Ignore.
                    bool anyValid = false;
                    foreach (var h in hurdle.HurdleSet)
                    {
                        if (raceState == RaceState.InTrial || trialsLeft > 0)
                        {
                            var pos = h.transform.position;
                            pos.x = currentHurdlePos;
                            h.transform.position = pos;

                            h.ResetHurdle();
                            anyValid = true;
                        }
                        else
                        {
                            h.gameObject.SetActive(false);
                            h.Ignore = true;
                        }
                    }

                    // currentHurdlePos advances only when the row was reused, so the finish line
                    // lands right after the last live row.
                    if (anyValid)
                        currentHurdlePos += hurdleSpacing;

                    // Hurdles are added in sets of four
                    i += 4;
                }
            }

            // Check if the race has finished
            if (raceState == RaceState.Finishing)
            {
                var finLinePos = finishLine.position;
                // The race timer stops when the player, runners[0], crosses the finish line.
                if (raceTimer.enabled && runners[0].transform.position.x > finLinePos.x)
                    raceTimer.StopTimer();

                int runnersFinished = 0;
                foreach (var runner in runners)
                {
                    if (runner.State == Runner.RunnerState.Stopped)
                        runnersFinished++;
                }

                // Once every runner is Stopped, the winner gets the Winner animation and faces the
                // camera. Every other runner gets Loser and looks at the winner, and the state
                // moves to Finished.
                if (runnersFinished >= runners.Count)
                {
                    if (Winner == null)
                        Debug.LogError("Race winner should be decided by now!");
                    else
                    {
                        Winner.Animator.SetBool("Winner", true);
                        Winner.SetWinningExpression(trackCamera.transform);
                        foreach (var runner in runners)
                        {
                            if (runner != Winner)
                            {
                                runner.Animator.SetBool("Loser", true);
                                runner.LookAtWinner(Winner.transform);
                            }
                        }
                    }

                    raceState = RaceState.Finished;
                    if (endingCheers != null)
                        SoundEngine.Instance.Play(endingCheers, 0.5f);
                }
            }
            else if (raceState == RaceState.Finished)
            {
                // The winner spins at 90 degrees per second of scaled time. Clearing
                // levelAnimPlaying lets the ending routine go on.
                if (Winner != null)
                    Winner.transform.Rotate(0f, 90f * dt, 0f);

                levelAnimPlaying = false;
            }

            // Draw a line on current hurdle position for debugging
            Debug.DrawLine(new Vector3(currentHurdlePos, 0f, -5f), new Vector3(currentHurdlePos, 0f, 5f), Color.cyan);

            UpdateCamera(dt);

            // Keep the pet spawner facing the main character
            if (petSpawner.activeSelf)
            {
                // Only the yaw is kept, so the spawner turns toward the player without tilting.
                petSpawner.transform.LookAt(playerAvatar.transform, Vector3.up);
                Vector3 euler = petSpawner.transform.eulerAngles;
                euler.x = euler.z = 0f;
                petSpawner.transform.eulerAngles = euler;
            }
        }

        private void LateUpdate()
        {
            // Track lines should always be visible to the player, so move the visible lines along with the camera
            var pos = trackLines.position;
            // This runs after Update has moved the camera, so the lines match this frame's camera
            // x.
            pos.x = trackCamera.transform.position.x;
            trackLines.position = pos;
        }

        /// <summary>
        /// Follows the player along x only, using SmoothDamp on the scaled step, so the camera also
        /// slows in bullet time. The 10000 maximum speed leaves the smoothing time as the only
        /// limit.
        /// </summary>
        private void UpdateCamera(float dt)
        {
            if (endingAnimPlaying)
                return;

            var camTr = trackCamera.transform;
            var camPos = camTr.position;
            var playerPos = playerAvatar.transform.position;
            // Less extra space before the race has started
            float offset = (raceState == RaceState.Waiting) ? (cameraOffset * 0.5f) : cameraOffset;
            camPos.x = Mathf.SmoothDamp(camPos.x, playerPos.x + offset, ref cameraVelocity, cameraTrackingSmooth, 10000f, dt);
            camTr.position = camPos;
        }

        #region Static Methods
        /// <summary>
        /// Returns white for a null or empty list. Otherwise it removes the picked color, so each
        /// call gets a different entry and the list shrinks for the rest of the scene.
        /// </summary>
        private static Color PickColor(List<Color> colors)
        {
            if (colors == null || colors.Count <= 0)
                return Color.white;

            int i = Random.Range(0, colors.Count);
            var color = colors[i];
            colors.RemoveAt(i);
            return color;
        }

        /// <summary>
        /// Adds a random item's prefabID to the avatar's equipped list. With dontReuse the item
        /// leaves the list so it isn't picked again, and a null or empty list adds nothing.
        /// </summary>
        private static void WearRandomItem(NPCAvatarSettings settings, List<WearableItem> items, bool dontReuse = true)
        {
            if (items == null || items.Count <= 0)
                return;

            int i = Random.Range(0, items.Count);
            var item = items[i];
            if (dontReuse)
                items.RemoveAt(i);

            var equipped = settings.GetEquippedItems();
            equipped.Add(item.prefabID);
        }
        #endregion

        public enum RaceState
        {
            Waiting,
            Running,
            InTrial,
            Finishing,
            Finished
        }
    }
}
