/*
 * Runs a balloon level in which clicking the balloon that matches the prompt pops it and lowers
 * the hanging avatar toward a ground target. At start it derives a balloon count from the trial
 * settings and module params, then picks the largest balloon radius whose concentric arcs above
 * the anchor fit the screen width. It caches that row layout and places the balloons in it. Each
 * trial puts its items onto the balloons farthest from the anchor. A click goes through
 * ClickCinematic, which either handles a multiple-choice answer at once or sends the bird on a
 * dash whose callbacks (CorrectItemAnim, WrongItemAnim) pop the balloon or play the wrong-answer
 * feedback. Every pop adds movementPerBalloon to a shared offset that Update eases the hanger
 * toward. Without regeneration, the level ends when the balloon list is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.avatar;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using QuateVia.statistics;
using Prime31.GoKitLite;

namespace QuateVia.ingame.balloongame
{
    /// <summary> Introduction game, where balloons fly away on each correctly clicked item </summary>
    public class BalloonGame : BaseTrialGame
    {
        /// <summary>
        /// Module params which can be set in the LevelTemplate.
        /// NOTE! Always use EXPLICIT values with enums which are saved in Unity data - NEVER use the implicit running indexing!
        /// </summary>
        public enum ModuleParams
        {
            // Whether to begin the level with a minimum amount of items ALWAYS on screen
            // (i.e. if minItem count is 1, then min 1 balloons are always on screen at the start)
            // Unless device's performance gets really bad, in which case lower-scoring players
            // can actually run out of balloons earlier.
            [Template(typeof(bool))]
            RequireMinimumItemCount = 0,
            // Whether balloons regenerate after you click a correct one
            // Default is FALSE (meaning level ends after trialcount is reached or
            // all balloons have been clicked)
            [Template(typeof(bool))]
            RegenerateBalloons = 1,
            // Minimum delay after which the bird flies after balloons, only applies for MC
            // - Default is 0.75s
            [Template(typeof(float))]
            MinimumTrialEndingDelay = 2
        }
        /// <summary>
        /// Bounds of the radius search in CalculateBalloonRowStructure, which steps down by 0.01
        /// from the upper bound; the lower bound is also the first argument passed to
        /// Balloon.Inflate for regenerated balloons.
        /// </summary>
        private float minBalloonRadiusLimit = 0.1f;
        private float maxBalloonRadiusLimit = 0.22f;

        /// <summary>
        /// Default that StartLevel overrides from the module params; BirdDash waits this long minus
        /// the bird's dash time before dashing.
        /// </summary>
        float minimumTrialEndingDelay = 0.75f;
        /// <summary> Delay before bird starts dashing after trial has ended </summary>
        public float MinimumTrialEndingDelay { get { return minimumTrialEndingDelay; } }
        
        /// <summary> Whether to give balloons back (=generate new, the more you click correct, similar mechanism as snowtrail)</summary>
        private bool regenerateBalloons = false;
        /// <summary>
        /// Read in StartLevel; InitializeTrialCount consults it only when balloons do not
        /// regenerate.
        /// </summary>
        private bool requireMinimumItemCount = false;
        /// <summary>
        /// Outer limit of the layout: GetMaxBalloonCount stops adding rows once a row's wire
        /// distance exceeds this value minus the balloon radius.
        /// </summary>
        public float maxBalloonDistance = 1.5f;
        /// <summary>
        /// Floor for the innermost row's wire distance; see GetBalloonDistanceForRow.
        /// </summary>
        public float minBalloonDistance = 0.5f;
        /// <summary>
        /// Start begins the first trial through the cinematic's callback only when this is set and
        /// a cinematic exists.
        /// </summary>
        public bool showStartCinematic = true;
        public float characterReactionTime = 2f;

        [Header("BalloonGame")]
        public GradientMesh backgroundGradient;
        /// <summary>
        /// Overwritten in Start by the object tagged "Player", so an inspector value is replaced.
        /// </summary>
        public GameObject character;
        /// <summary>
        /// Fetched at the end of Start from the avatar model; receives the "Correct" and "Wrong"
        /// triggers.
        /// </summary>
        private Animator avatarAnimator;
        public GameObject characterAnchor;
        public GameObject explosionPrefab;
        /// <summary>
        /// Its y position is where the hanger ends up when every balloon is gone.
        /// </summary>
        public GameObject groundLevelTarget;
        private int characterDirectionMultiplier = 1;
        [SerializeField]
        BalloonGameCinematic cinematic;
        /// <summary>
        /// Set once by InitializeTrialCount; it sizes the initial layout and divides the drop
        /// distance into movementPerBalloon.
        /// </summary>
        private int balloonsAtStart = 0;
        /// <summary> Target balloon of current trial </summary>
        internal GameObject targetBalloon { get; set; }
        /// <summary>
        /// Moved every frame by Update toward its original position plus
        /// characterHangerOffsetPosition.
        /// </summary>
        public GameObject characterHanger;
        /// <summary> List of balloon gameobjects on the screen </summary>
        internal List<GameObject> balloons;
        /// <summary>
        /// Dashes at clicked balloons in non-multiple-choice trials; its sprites get the squared
        /// tint in StartLevel.
        /// </summary>
        public BirdScript aidingBird;
        /// <summary>
        /// Method-group delegates stored in Start and passed to BirdScript.Dash or EventScheduler,
        /// so the same instance is reused each time.
        /// </summary>
        private BirdScript.DashListener correctDashListener;
        private BirdScript.DashListener wrongDashListener;
        private ScheduledEventMethod setClickableAfterWrongListener;
        /// <summary> Called after wrong answer animation, can be used to disable/enable balloon clicking if adaptation requires it </summary>
        public DefaultDelegate afterWrongAnwerAnimations { get; set; }
        internal int CharacterDir { get { return this.characterDirectionMultiplier; } }
        public AudioClip balloonPop;
        public AudioClip boingSound;
        /// <summary>
        /// Added to the z of every balloon placed by SetupBalloons or GenerateNewBalloon.
        /// </summary>
        public float balloonZOffset = 0;
        internal GameObject ground { get; private set; }
        /// <summary> Color tint, useful for e.g. halloween lighting tones, taken from selected background area </summary>
        private Color balloonColorTint = new Color(1, 1, 1);

        // from level XML
        private const int LOWEST_BALLOON_ROW_1ST_LIMIT = 7;
        private const int LOWEST_BALLOON_ROW_2ND_LIMIT = 13;
        /// <summary>
        /// Angular spread of a row in degrees; GetMaxBalloonCount converts it to radians to decide
        /// how many balloons fit side by side.
        /// </summary>
        private float balloonGroupAngle = 130;
        
        /// <summary>
        /// Radius and scale are kept in step: the getter lazily derives the radius from the prefab
        /// collider times BalloonScale whenever it is still zero or below.
        /// </summary>
        private float BalloonRadius
        {
            get
            {
                if (_radius <= 0)
                {
                    _radius = trialItemFactory.ItemPrefab.GetComponent<CircleCollider2D>().radius * this.BalloonScale;
                }
                return _radius;
            }
            set
            {
                // The getter is read first, so a zero _radius is initialised before comparing;
                // equal values leave the scale alone.
                if (Mathf.Abs(this.BalloonRadius - value) > Mathf.Epsilon)
                {
                    float itemPrefabBalloonRadius = trialItemFactory.ItemPrefab.GetComponent<CircleCollider2D>().radius;
                    // Keeps prefab radius times scale equal to the new radius; for example, a
                    // prefab radius of 0.5 and a new radius of 0.15 give a scale of 0.3.
                    this.BalloonScale = value / itemPrefabBalloonRadius;
                    _radius = value;
                }
            }
        }
        private float _balloonScale = 1;
        /// <summary>
        /// Applied to each balloon in CreateBalloon, so balloons created before a radius change
        /// keep their old size.
        /// </summary>
        private float BalloonScale
        {
            get
            {
                return _balloonScale;
            }
            set
            {
                _balloonScale = value;
            }
        }
        /// <summary>
        /// Zero means "not derived yet" for the BalloonRadius getter.
        /// </summary>
        private float _radius = 0;
        /// <summary>
        /// Velocity state for Vector3.SmoothDamp in Update; it must persist between frames for
        /// smooth easing.
        /// </summary>
        private Vector3 characterHangerSpeed;
        private Vector3 characterHangerOriginalPosition;
        /// <summary>
        /// Signed y step per popped balloon, negative when the ground lies below the hanger; zero
        /// while regenerating until BalloonHitHandler computes it during the ending.
        /// </summary>
        private float movementPerBalloon;
        /// <summary>
        /// Accumulated y offset from the hanger's original position; CorrectItemAnim,
        /// BalloonHitHandler and the multiple-choice path add to it, and LastItemAnim sets it
        /// outright.
        /// </summary>
        private float characterHangerOffsetPosition;
        /// <summary>
        /// Per-row balloon counts indexed from the innermost row outward, computed once and then
        /// reused whatever count later callers pass.
        /// </summary>
        private List<int> _balloonRowStructure;

        /// <summary>
        /// Builds a standalone level whose name depends on the launched game ID, with pseudo-random
        /// adaptation, one to three items, three trials and the minimum item count required.
        /// </summary>
        override public GameLevel GetLevelForTesting()
        {
            GameLevel testingLevel = null;

            if (LaunchConfig.Instance.gameID == GameID.BalloonGame)
            {
                testingLevel = new GameLevel("BalloonGame");
            }
            else
            {
                testingLevel = new GameLevel("BalloonGameContinuous");
            }

            testingLevel.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            testingLevel.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.defaultSoundFolder;
            testingLevel.settings.adaptationSettings.minItems = 1;
            testingLevel.settings.adaptationSettings.maxItems = 3;
            testingLevel.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
            testingLevel.settings.adaptationSettings.trialCount = 3; //set a limit so that game doesn't go on forever if there is a problem with grapheme set
            testingLevel.settings.moduleSettings.AddModuleParam<bool>(ModuleParams.RequireMinimumItemCount, true);
            testingLevel.adaptationSettings.itemCountMultiplier = 1;
            testingLevel.settings.rewardSettings.scoreMeterProgressType = QuateVia.adaptation.ScoreMeterProgressType.CORRECT_AND_INCORRECT;

            ApplyFeedbackTestSettings(testingLevel);

            return testingLevel;
        }

        protected override void Awake()
        {
            base.Awake();

            // The tint starts neutral; the static lighting event below replaces it and the
            // background gradient whenever lighting changes, and only balloons created afterwards
            // pick up the new tint.
            balloonColorTint = new Color(1, 1, 1);
            LightmapManager.OnLightingChanged += HandleLightingChanged;
        }

        private void HandleLightingChanged(LightmapManager lm)
        {
            balloonColorTint = lm.globalTint;
            backgroundGradient.gradient = lm.backgroundGradient.gradient;
            backgroundGradient.enabled = true;
        }

        protected override void StartLevel()
        {
            base.StartLevel();

            // Each param falls back to the field's current value when the level does not set it.
            requireMinimumItemCount = this.adaptation.levelSettings.moduleSettings.GetModuleParam<bool>(ModuleParams.RequireMinimumItemCount, requireMinimumItemCount);
            regenerateBalloons = this.adaptation.levelSettings.moduleSettings.GetModuleParam<bool>(ModuleParams.RegenerateBalloons, regenerateBalloons);
            minimumTrialEndingDelay = this.adaptation.levelSettings.moduleSettings.GetModuleParam<float>(ModuleParams.MinimumTrialEndingDelay, minimumTrialEndingDelay);

            // Falls back to a cinematic component on the same object when none is assigned.
            if (cinematic == null)
            {
                cinematic = GetComponent<BalloonGameCinematic>();
            }

            // Color tint for the bird and balloons
            Color tint = balloonColorTint * balloonColorTint;
            // The tint is multiplied into itself component-wise, so (0.8, 0.8, 1) becomes (0.64,
            // 0.64, 1) before darkening every bird sprite.
            SpriteRenderer[] sprites = aidingBird.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer sr in sprites)
            {
                sr.color *= tint;
            }
        }

        /// <summary> Initializes trial count based on adaptation settings </summary>
        private void InitializeTrialCount()
        {
            // Picks the initial balloon count from trials left, then from the level's trial count,
            // then 10. Regeneration replaces the count with maxItems times itemCountMultiplier,
            // capped at maxItemsOnScreen. Otherwise, when a minimum is required, it adds minItems
            // minus one and caps the result by maximumTrialCount; for example, 8 trials with
            // minItems 3 give 10, and a maximumTrialCount of 9 cuts that to 9.
            int balloonCount = trialCountBehaviour.GetTrialsLeft(true);
            if (balloonCount <= 0)
            {
                balloonCount = currentLevel.settings.adaptationSettings.trialCount;
            }
            if (balloonCount <= 0)
            {
                balloonCount = 10;
            }

            BalloonGameTrialBehaviour ballonBehaviour = trialBehaviour as BalloonGameTrialBehaviour;
            if (regenerateBalloons)
            {
                // take max items in the level
                ballonBehaviour.minimumItemsPerTrial = 0;
                // While regenerating, the trial count is not used; the screen holds the level's
                // maximum item count at once, and minimumItemsPerTrial is set to zero.
                balloonCount = currentLevel.settings.adaptationSettings.maxItems * currentLevel.settings.adaptationSettings.itemCountMultiplier;

                // should be bounded to a limited area
                if (balloonCount > currentLevel.settings.moduleSettings.maxItemsOnScreen)
                {
                    Debug.LogWarning(string.Format("BalloonGame can only show {0} balloons, limiting from {1}", currentLevel.settings.moduleSettings.maxItemsOnScreen, balloonCount));
                    balloonCount = currentLevel.settings.moduleSettings.maxItemsOnScreen;
                }
            }
            else
            {
                if (requireMinimumItemCount)
                {
                    ballonBehaviour.minimumItemsPerTrial = currentLevel.settings.adaptationSettings.minItems;
                    // The extra balloons make sure the last trials can still offer minItems
                    // choices.
                    balloonCount += ballonBehaviour.minimumItemsPerTrial - 1;    //create a extra balloon for checking level ending
                }

                if (currentLevel.settings.adaptationSettings.maximumTrialCount > 0)
                {
                    balloonCount = Mathf.Min(balloonCount, currentLevel.settings.adaptationSettings.maximumTrialCount);
                }
            }

            // Start reads this before computing movementPerBalloon and laying out balloons, so
            // InitializeTrialCount must run first.
            balloonsAtStart = balloonCount;
        }


        override protected void Start()
        {
            base.Start();

            // Must precede the division below and SetupBalloons, which both depend on
            // balloonsAtStart.
            InitializeTrialCount();
            if (regenerateBalloons)
            {
                movementPerBalloon = 0;
            }
            else
            {
                // Splits the drop evenly across balloons; a hanger at y 2, a ground target at y -3
                // and 10 balloons give -0.5 per pop.
                movementPerBalloon = (groundLevelTarget.transform.position.y - characterHanger.transform.position.y) / (balloonsAtStart);
            }
            // Captured before any offset is applied; Update and LastItemAnim measure from this
            // point.
            this.characterHangerOriginalPosition = characterHanger.transform.position;
            correctDashListener = CorrectItemAnim;
            wrongDashListener = WrongItemAnim;
            setClickableAfterWrongListener = SetClickableAfterWrong;
            
            // Computes the row layout and radius on first use, so the first count passed there
            // defines the layout for the whole level.
            SetupBalloons();     //also called at OnBalloonClicked when balloons regenerate

            if (showStartCinematic && cinematic != null)
            {
                cinematic.ShowStartCinematic(delegate
                {
                    PlayLevelInstructionsAndStartTrial();
                });
            }
            else
            {
                // This is the effect of when the bird exits the world
                aidingBird.CinematicStateChange();
                // Without the start cinematic, the bird is put straight into its post-cinematic
                // state.
                aidingBird.StopAllCoroutines();
            }
            // Get animator from the avatar character
            character = GameObject.FindGameObjectWithTag("Player");
            // The hinge is enabled here after SetupBalloons has already attached the balloons to
            // it.
            characterAnchor.GetComponent<CharacterHangerHinge>().enabled = true;
	        // Assumes the tagged object carries a PlayerAvatar with an instantiated model that has
	        // an Animator.
	        avatarAnimator = character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
        }

        public override void CheckToEndLevel()
        {
            // The base check runs first; with regeneration on, only that check can end the level.
            base.CheckToEndLevel();
            if (!levelEnded)
            {
                // Note: depending on module settings regenerateBalloons enabled/disabled, due to bubble explosion
                //       force, a wrong answer may also trigger the balloon destruction
                if(!regenerateBalloons && (balloons == null || balloons.Count == 0))
                {
                    // Without regeneration an empty balloon list ends the level; wrong answers can
                    // also empty it when explosion forces pop neighbours.
                    EndLevel();
                }
            }
        }

        /// <summary>
        /// Caps each head axis at 1.25 and leaves smaller values and other body parts unchanged; it
        /// returns true for every part.
        /// </summary>
        override public bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            // Local method for resizing part of the avatar (in this case the head)
            if (bodyPart == AvatarBodyPart.Head)
            {
                scaleMul.x = Mathf.Min(scaleMul.x, 1.25f);
                scaleMul.y = Mathf.Min(scaleMul.y, 1.25f);
                scaleMul.z = Mathf.Min(scaleMul.z, 1.25f);
            }
            return true;
        }

        protected override void InitCardHolderPanel(CardHolderPanel.PanelOrientation panelOrientation = CardHolderPanel.PanelOrientation.VERTICAL)
        {
            base.InitCardHolderPanel(panelOrientation);
        }

        /// <summary> Note: if row = 0, wire distance = balloonRadius</summary>
        private float GetBalloonDistanceForRow(int row, float balloonRadius)
        {
            // The innermost row sits at the larger of minBalloonDistance and one diameter, and
            // each further row adds a diameter; with radius 0.2 and minimum 0.5, rows 0, 1 and 2
            // sit at 0.5, 0.9 and 1.3.
            return Mathf.Max(minBalloonDistance, balloonRadius * 2) + (balloonRadius * 2 * row);
        }

        /// <summary>
        /// Calculates how many rows of balloons will we have.
        /// Height limitations are kept in mind by adjusting the balloon radius.
        /// </summary>
        /// <param name="balloonCount">Calculate row count for given balloon count</param>
        /// <returns></returns>
        private int GetBalloonRowCount(int balloonCount)
        {
            // Goes through the cached structure, so the count only matters on the very first call.
            return GetBalloonRowStructure(balloonCount).Count;
        }

        /// <summary>
        /// Searches radii from largest to smallest and stops at the first radius whose capacity
        /// holds balloonCount. It then shrinks each row's capacity by the same ratio to share the
        /// balloons out from the innermost row upward.
        /// </summary>
        private void CalculateBalloonRowStructure(int balloonCount, out float maxFoundRadius, out List<int> rows)
        {
            // for optimization purposes we reuse the list of int and clear it when storing a possibly better row count
            List<int> tempRows = new List<int>(1);
            rows = null;
            maxFoundRadius = 0;

            // Play area height  (NOTE: z as well, because fovy is different for each)
            float depth = Mathf.Abs(sceneCam.transform.position.z - characterAnchor.transform.position.z);
            // Both points lie on the viewport's vertical middle at the anchor's depth, one at each
            // edge, so the difference is the full visible width there.
            Vector3 worldCetner = sceneCam.ViewportToWorldPoint(new Vector3(0.0f, 0.5f, depth));
            Vector3 rightMiddleCorner = sceneCam.ViewportToWorldPoint(new Vector3(1.0f, 0.5f, depth));
            float maxWorldWidth = rightMiddleCorner.x - worldCetner.x;

            // iterate from larger size to smaller radius
            for (float r = maxBalloonRadiusLimit; r >= minBalloonRadiusLimit; r -= 0.01f)
            {
                // attempt at balloon radius r (start with the highest value possible)
                int maxBalloonCountOnScreen = GetMaxBalloonCount(ref tempRows, r, maxWorldWidth, balloonCount);

                // try smaller radius (more balloons per row) if
                // 1. maxBalloonCountOnScreen < balloonCount  OR
                // 2. rows 'overspill' into topmost row (ie. a balloon location breaks the shape)                      ---NOTE: This check no longer happens since we discard the last row if there are no balloons!

                if (maxBalloonCountOnScreen >= balloonCount)
                {
                        // report back
                        maxFoundRadius = r;
                        // The loop accepted this radius; the capacity per row in tempRows is now
                        // scaled down to the real count.
                        rows = new List<int>(tempRows.Count);
                        int ballonsAdded = 0;

                        // balloons per row for our candidate r value
                        float rowMultiplier = (float)balloonCount / maxBalloonCountOnScreen;
                        // Example: capacities [3, 4, 5] and 6 balloons give a ratio of 0.5, so row
                        // 0 takes ceil(1.5)=2 and row 1 takes 2; row 2 would take 3, which
                        // overshoots, so it gets the remaining 2, giving [2, 2, 2].
                        for (int row = 0; row < tempRows.Count; row++)
                        {
                            // Rows past the point where every balloon is placed are left out of
                            // the list.
                            if (ballonsAdded == balloonCount)
                            {
                                break;
                            }
                            int extendedRowItemCount = Mathf.CeilToInt(tempRows[row] * rowMultiplier);
                            // Rounding up can overshoot the total, so the last used row is clipped
                            // to the remainder.
                            if (ballonsAdded + extendedRowItemCount > balloonCount)
                            {
                                rows.Add(balloonCount - ballonsAdded);
                                ballonsAdded = balloonCount;
                            }

                            // Check to make sure that balloons aren't overlapping with topmost row:
                            // 1) if the balloons won't fit on the last row in their designated positions, surely a smaller radius must be found
                            // 2) if we can still fit one extra balloon in the row, although based on radius calculations a smaller value should
                            //    be found, player probably knows best about their own device's visual performance.
                            else if (row == tempRows.Count - 1 && ballonsAdded + extendedRowItemCount < balloonCount)
                            {
                                // When rounding leaves balloons over on the outermost row, that
                                // row takes all of them, provided its capacity allows.
                                extendedRowItemCount = balloonCount - ballonsAdded;
                                //If topmost row has too many balloons in it, we fail to even show 1 balloon per row, which is unwanted since
                                //we need to place them all on the screen vertically. If that happens it means something went majorly wrong
                                //with the picture size or whatever so just need to space the balloon rows properly!
                                if (extendedRowItemCount > tempRows[row])
                                {
                                    throw new System.Exception("Trying to place too many balloons on the topmost row!");
                                }
                                ballonsAdded += extendedRowItemCount;
                                rows.Add(extendedRowItemCount);
                            }
                            else
                            {
                                ballonsAdded += extendedRowItemCount;
                                rows.Add(extendedRowItemCount);
                            }
                        }
                        // Only the largest fitting radius is used; smaller radii are never tried.
                        break;
                }
            }

            // Should never happen as in the worst case we successfully place 1 balloon on each row
            if (rows == null)
            {
                // Reached when even the smallest radius cannot hold the requested count.
                throw new System.InvalidOperationException("Unable to find proper balloon radius for balloon count: " + balloonCount);
            }
        }

        /// <summary> Calculates how many balloons can be shown at once on screen using given radius </summary>
        /// <param name="rows">Returns the rows, where the first values tell how many items on row 0 etc. until reaching top row with max balloons </param>
        /// <param name="balloonRadius">Balloon radius for calculation</param>
        /// <param name="maxTopRowWidth"> Rather than canvas' width (which does not apply in the game size, since there might be extra space).
        /// Ensure that balloons of the top row do not spill outset the screen. </param>
        private int GetMaxBalloonCount(ref List<int> rows, float balloonRadius, float maxTopRowWidth, int maxBalloonCount)
        {
            // clear the list
            if (rows == null)
            {
                // Fills rows with capacity counts for the given radius, innermost first, and
                // returns their sum; the list is reused between radius attempts.
                rows = new List<int>(1);
            }
            else
            {
                rows.Clear();
            }

            // Rows 0 to 10 are tried, so at most eleven rows are ever returned.
            int balloonCount = 0;
            // calculate max balloon count with given parameters (rows 0 to 10)
            for (int i = 0; i <= 10; i++)
            {
                float wireDistance = GetBalloonDistanceForRow(i, balloonRadius);
                // A row is only kept while a balloon at that wire distance stays within
                // maxBalloonDistance.
                if (wireDistance > (maxBalloonDistance - balloonRadius))
                {
                    break;
                }
                
                // Angle that one balloon of this radius subtends from the anchor, so neighbours
                // placed one arcAngle apart just touch.
                float arcAngle = Mathf.Asin(balloonRadius / wireDistance) * 2;

                //test how many balloons fit on the row
                int itemOnRow = (int)((balloonGroupAngle * Mathf.Deg2Rad + arcAngle) / arcAngle);

                //wire distance default + how many balloons on the row -> how large radius from wire ends to the leftmost and rightmost balloons
                float rowWidth = Mathf.Sin(arcAngle * itemOnRow * 0.5f) * wireDistance * 2 + 2 * balloonRadius;

                // Example: radius 0.2 at distance 0.5 gives arcAngle about 0.823 rad; 130 degrees
                // is about 2.269 rad, so (2.269+0.823)/0.823 truncates to 3, and the width is
                // sin(1.234)*1.0+0.4, about 1.34. While the width exceeds the screen, the loop
                // drops one balloon at a time.
                while (rowWidth > maxTopRowWidth && itemOnRow > 0)
                {
                    //recalculate width with less items
                    rowWidth = Mathf.Sin(arcAngle * (--itemOnRow) * 0.5f) * wireDistance * 2 + 2 * balloonRadius;
                }

                // no balloon can be (or rather) should fit here
                if (itemOnRow <= 0)
                {
                    // A row that fits nothing ends the scan, so later rows never follow an empty
                    // one.
                    break;
                }

                balloonCount += itemOnRow;
                rows.Add(itemOnRow);
            }

            return balloonCount;
        }

        private List<int> GetBalloonRowStructure(int balloonCount)
        {
            // This is one that we need to initialize at a later point, and thus
            // do not necessarily see in the debugger right away
            // Whether we get here at start or at refreshing balloon count, depends
            // on whether or not balloons are regenerated.
            if (_balloonRowStructure == null)
            {
                float balloonRadiusFound;
                // Computing the structure also fixes BalloonRadius, which in turn sets
                // BalloonScale for every balloon created afterwards.
                CalculateBalloonRowStructure(balloonCount, out balloonRadiusFound, out _balloonRowStructure);
                BalloonRadius = balloonRadiusFound;
            }

            return _balloonRowStructure;
        }

        private int GetBalloonCountForRow(int row, int balloonCount)
        {
            List<int> rowStructure = GetBalloonRowStructure(balloonCount);
            // Rows outside the cached structure report no slots.
            if(row < 0 || row >= rowStructure.Count)
            {
                return 0;
            }
            return rowStructure[row];
        }

        private void SetupBalloons()
        {
            // The list is recreated here, so earlier balloon objects are no longer tracked.
            balloons = new List<GameObject>();

            LayoutParameter tempLayout = new LayoutParameter();    //prevents SpriteItemFactory from resetting the scale
            tempLayout.customLayout = true;
            ((SpriteItemFactory)trialItemFactory).lastLayout = tempLayout;

            // Places balloons from the outermost row inward. Since the structure's counts sum to
            // balloonsAtStart, each row receives exactly its planned count.
            int balloonsLeftToSetup = balloonsAtStart;
            // highest row with balloons, bottom row is 0
            int currentRow = GetBalloonRowCount(balloonsAtStart) - 1;

            while (balloonsLeftToSetup > 0)
            {
                if (currentRow < 0)
                {
                    throw new System.InvalidOperationException("Invalid row index: " + currentRow);
                }

                int currentRowItemCount = GetBalloonCountForRow(currentRow, balloonsAtStart);

                // A zero-slot row stops placement and leaves the rest unplaced, with only an error
                // log.
                if (currentRowItemCount <= 0 && balloonsLeftToSetup > 0)
                {
                    Debug.LogError("Row " + currentRow + " doesn't have \"slots\" for balloons. Left: " + balloonsLeftToSetup);
                    break;
                }

                // Each row is centred on straight up: with 3 balloons and pieceAngle 0.8 the
                // angles are -0.8, 0 and 0.8 rad.
                int balloonsToSetup = Mathf.Min(currentRowItemCount, balloonsLeftToSetup);
                // Balloon's wire distance
                float wireDistance = GetBalloonDistanceForRow(currentRow, BalloonRadius);
                // Additional segments of the balloon
                float pieceAngle = Mathf.Asin(this.BalloonRadius / wireDistance) * 2;
                // Row edge angles
                float currentRowAngle = ((balloonsToSetup - 1) * -0.5f) * pieceAngle;

                // Create balloons in their proper places
                for (int i = 0; i < balloonsToSetup; i++)
                {
                    // Get coordinates
                    float x_offset = currentRowAngle + i * pieceAngle;
                    float xPosChild = Mathf.Sin(x_offset) * wireDistance;
                    // Sine for x and cosine for y make angle zero point straight up from the
                    // anchor, at the row's wire distance.
                    float yPosChild = wireDistance * Mathf.Cos(x_offset);

                    // Create ball and apply position
                    GameObject balloon = CreateBalloon().gameObject;
                    balloon.transform.position = characterAnchor.transform.position + new Vector3(xPosChild, yPosChild, balloonZOffset);
                    balloonsLeftToSetup--;
                }

                // Moves inward toward the anchor.
                currentRow--;
            }

            // Attach balloons to PlayerAnchor
            characterAnchor.GetComponent<CharacterHangerHinge>().AttachToBalloons(this.BalloonRadius);
        }
        
        /// <summary> Creates a balloon (trialobject) and adds it to maintained balloons list </summary>
        private BaseTrialObject CreateBalloon()
        {
            // The balloon is tracked and made clickable through itemBehaviour.ItemClicked, but it
            // stays disabled with hidden text until GenerateTrial assigns an item.
            BaseTrialObject ballonTrialObject = trialItemFactory.CreateItem(null);
            balloons.Add(ballonTrialObject.gameObject);
            ballonTrialObject.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            ballonTrialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            ballonTrialObject.TextEnabled = false;
            trialItemFactory.SetTrialItemParent(ballonTrialObject.transform, false, true);

            // After trial object is instantiated, properly set the balloon size
            Balloon balloonSprite = ballonTrialObject.GetComponent<Balloon>();
            // Tints the base color, then stores the tinted value as OriginalColor so later color
            // resets keep the tint.
            balloonSprite.hilighter.baseColor = balloonSprite.OriginalColor * balloonColorTint;
            balloonSprite.OriginalColor = balloonSprite.hilighter.baseColor;
            balloonSprite.Color = balloonSprite.hilighter.baseColor;
            // Uses the scale that matches the radius chosen by the layout.
            balloonSprite.Scale = this.BalloonScale;
            return ballonTrialObject;
        }

        /// <summary> Call for starting the first item trial </summary>
        protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f)
        {
            // The bird starts flying before the base class plays the instructions and starts the
            // trial.
            aidingBird.Flying = true;
            base.PlayLevelInstructionsAndStartTrial(delay);
        }

        /// <summary>
        /// Generate a new balloon, which should take into account the differences in the balloon radius!
        /// </summary>
        private BaseTrialObject GenerateNewBalloon()
        {
            // Adds one balloon to the existing cluster at the first open slot found from the
            // outermost row inward, extending a partial row from a random end.
            if (balloons.Count == 0)
            {
                throw new System.Exception("Invalid amount of balloons!");
            }

            // Balloon rows AFTER adding a new balloon, thus has +1 after current balloon count
            int balloonRowCount = GetBalloonRowCount(balloons.Count + 1);
            List<float> balloonSquareDistances = new List<float>(balloonRowCount);
            for (int row = 0; row < balloonRowCount; row++)
            {
                // Squared wire distances let balloons be bucketed without square roots.
                float balloonWireLength = GetBalloonDistanceForRow(row, BalloonRadius);
                float balloonSquareDistance = balloonWireLength * balloonWireLength;
                balloonSquareDistances.Add(balloonSquareDistance);
            }

            // Sort balloons to rows based on their distances from the balloon cluster center point, 
            // which is the root of our character hanger
            Dictionary<int, List<GameObject>> sortedBalloons = new Dictionary<int, List<GameObject>>();

            foreach (GameObject b in balloons)
            {
                // Balloons drift under physics, so their row is inferred from their current
                // distance instead of being stored.
                float sqrDist = Vector3.SqrMagnitude(b.transform.position - characterAnchor.transform.position);

                int currentIndex = -1;
                for (int i = 0; i < balloonSquareDistances.Count; i++)
                {
                    // use distance between that and row below
                    float maxSqrDist = (i == balloonSquareDistances.Count - 1 ? float.PositiveInfinity : (balloonSquareDistances[i] + (balloonSquareDistances[i + 1] - balloonSquareDistances[i]) * 0.5f));
                    // Each row owns the band halfway to its neighbours in squared distance,
                    // open-ended at the innermost and outermost rows; with rows at 0.5 and 0.9
                    // (squares 0.25 and 0.81) the boundary is 0.53, so a balloon at distance 0.7
                    // (0.49) counts as row 0.
                    float minSqrDist = (i == 0 ? float.NegativeInfinity : (balloonSquareDistances[i] - (balloonSquareDistances[i] - balloonSquareDistances[i - 1]) * 0.5f));

                    if (sqrDist >= minSqrDist && sqrDist < maxSqrDist)
                    {
                        currentIndex = i;
                        break;
                    }
                }

                List<GameObject> currentRow = null;
                if (!sortedBalloons.TryGetValue(currentIndex, out currentRow))
                {
                    currentRow = new List<GameObject>();
                    sortedBalloons[currentIndex] = currentRow;
                }

                // Ordering from left to right
                bool insertedB = false;
                // Insertion keeps each row sorted by x, so index 0 is the leftmost balloon and the
                // last index is the rightmost.
                for (int i = 0; i < currentRow.Count; i++)
                {
                    if (b.transform.position.x < currentRow[i].transform.position.x)
                    {
                        currentRow.Insert(i, b);
                        insertedB = true;
                        break;
                    }
                }
                if (!insertedB)
                {
                    currentRow.Add(b);
                }
            }

            // Figure the next suitable slot for current row count
            // Start search from the top
            List<GameObject> preferredRow =
                sortedBalloons.ContainsKey(balloonRowCount - 1) ? sortedBalloons[balloonRowCount - 1] : new List<GameObject>();
            // These will be the seeds for generating new balloons, unless we find another "hole"
            // - sortedBalloons hold rows which already have balloons etc.
            GameObject singleLeftBalloon = null;
            // Default seed: with no better slot, the new balloon extends the outermost row to the
            // left of its leftmost balloon, or goes straight up when that row is empty.
            GameObject singleRightBalloon = preferredRow.Count > 0 ? preferredRow[0] : null;
            int targetRowIndex = balloonRowCount - 1;
            // Scans rows from the outermost inward. Rows are skipped when both they and the row
            // outside them are empty, except the outermost row. Full rows are skipped too.
            for (int rowIndex = balloonRowCount - 1; rowIndex >= 0; rowIndex--)
            {
                // Do not skip the TOP ROW with only one neighbor on the row below, or do not skip anything if
                // one is missing
                if (rowIndex < balloonRowCount - 1 && !sortedBalloons.ContainsKey(rowIndex) && !sortedBalloons.ContainsKey(rowIndex + 1))
                {
                    continue;
                }

                // Capacity comes from the cached structure, so a row counts as full once it holds
                // its planned number.
                int rowBalloonCount = GetBalloonCountForRow(rowIndex, balloons.Count + 1);
                List<GameObject> rowBalloons = null;
                if (sortedBalloons.TryGetValue(rowIndex, out rowBalloons))
                {
                    // e.g. if we have max 10 balloons on the row and 10 found -> skip this row
                    if (rowBalloons.Count >= rowBalloonCount)
                    {
                        continue;
                    }
                    else if (RandRange.RandBool())
                    {
                        // Extend the row from its leftmost balloon
                        singleLeftBalloon = null;
                        // Seeding from the leftmost balloon places the new one on that balloon's
                        // left side.
                        singleRightBalloon = rowBalloons[0];
                    }
                    else
                    {
                        // Extend the row from its rightmost balloon
                        singleLeftBalloon = rowBalloons[rowBalloons.Count - 1];
                        // Seeding from the rightmost balloon places the new one on its right side.
                        singleRightBalloon = null;
                    }
                }

                // A row that has no balloons but is not skipped stops the scan, keeping the
                // previous seeds.
                targetRowIndex = rowIndex;
                break;
            }

            BaseTrialObject newBalloon = CreateBalloon();
            // The new balloon goes on the target row's arc, at that row's wire distance.
            float targetWireDistance = GetBalloonDistanceForRow(targetRowIndex, BalloonRadius);

            Vector3 dir = Vector3.up;
            if (singleLeftBalloon != null || singleRightBalloon != null)
            {
                // There are spaces in the current balloon structure, make new balloon 
                // shapes into the same direction that old balloons are missing balloon components
                GameObject situationalBalloon = singleLeftBalloon != null ? singleLeftBalloon : singleRightBalloon;
                // Steps from the seed's centre along its Stub child's right axis, flipped when
                // extending leftward, by one radius to reach the seed's edge on the open side.
                Vector3 toBorderDir = situationalBalloon.transform.Find("Stub").right * (singleLeftBalloon != null ? 1 : -1);
                Vector3 pointInBorder = (situationalBalloon.transform.position + toBorderDir.normalized * BalloonRadius);

                // The direction from the anchor through that edge point fixes the new balloon's
                // angle on the arc.
                dir = (pointInBorder - characterAnchor.transform.position);
                // Change z to 0, because for probably computational reasons, the starting position must have 0 as z
                // and must not move from that, i.e. z can be set or animated elsewhere!
                dir.z = 0;
                dir.Normalize();
                // Rotates the new balloon to point away from the anchor like the others.
                newBalloon.transform.up = dir;
            }

            // We use regular intervals when regenerating (BalloonRadius will be very close to what the maxBalloonRadiusLimit is separating, even
            // if from the integer numbers we never hit it exactly
            Vector3 targetLocation = characterAnchor.transform.position + dir * targetWireDistance
                + new Vector3(0, 0, balloonZOffset);
            newBalloon.transform.position = targetLocation;
            Balloon bt = newBalloon.GetComponent<Balloon>();
            // Grows the balloon visibly up to its layout scale over 0.75 seconds.
            StartCoroutine(bt.Inflate(minBalloonRadiusLimit, bt.Scale, 0.75f));

            // Attach balloons to PlayerAnchor
            characterAnchor.GetComponent<CharacterHangerHinge>().AttachBalloon(newBalloon.gameObject, BalloonRadius);
            return newBalloon;
        }

        /// <summary> Destroy GOKit when game is done </summary>
        protected override void OnDestroy()
        {
            LightmapManager.OnLightingChanged -= HandleLightingChanged;
            // Stops every GoKitLite tween, not only this level's, before the base teardown.
            if (GoKitLite.HasInstance)
                GoKitLite.instance.stopAllTweens(false);
            base.OnDestroy();
        }

        /// <summary> Generates new item trial </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            // Sets the prompt before items are mapped to balloons; the instruction plays at the
            // end.
            SetTrialInstruction();
            List<TrialItem> items = activeTrial.Items;
            int prevGraphemeCount = items.Count;

            // Without regeneration the first target is moved to index 0 so that it lands on the
            // outermost balloon.
            if (!regenerateBalloons)
            {
                // The target item goes first
                TrialItem firstTarget = activeTrial.firstTarget;
                if (items.IndexOf(firstTarget) != 0)
                {
                    items.Remove(firstTarget);
                    items.Insert(0, firstTarget);
                }
            }

            // Balloons farthest from the character anchor come first
            balloons.Sort(delegate (GameObject first, GameObject second)
            {
                // Compares the second to the first, so the sort is descending by distance from the
                // anchor.
                float secondSqrDist = (second.transform.position - characterAnchor.transform.position).sqrMagnitude;
                return secondSqrDist.CompareTo((first.transform.position - characterAnchor.transform.position).sqrMagnitude);
            });

            List<TMP_Text> balloonTexts = new List<TMP_Text>();
            // Only the first min(balloons, items) balloons get an item; the rest keep their
            // previous state.
            for (int i = 0; i < balloons.Count && i < items.Count; i++)
            {
                if (i < prevGraphemeCount)
                {
                    GameObject balloon = balloons[i];
                    TrialObject curBalloonView = balloon.GetComponent<TrialObject>();
                    curBalloonView.Item = items[i];
                    balloonTexts.Add(curBalloonView.text);
                    // Shows the item's rich text in the trial's override font, enables the balloon
                    // and renames it after the item.
                    ItemFactory.SetText(balloon, curBalloonView.Item.RichText, activeTrial.OverrideFont);
                    ((ItemFactory)trialItemFactory).SetTrialItemEnabled(curBalloonView, true);
                    balloon.name = curBalloonView.Item.name;
                }
            }

            if (balloonTexts.Count == 0)
            {
                Debug.LogError("Balloongame has 0 balloons left, and we're still trying to start a new trial. The level should already have ended.");
            }
            // Normalises the text size across all filled balloons together, so they match.
            ItemTextResizer.NormalizeTextSizeTMP(balloonTexts, true);
            PlayTrialInstruction(0.0f);
            return items;
        }

        // Basically we duplicate this method in ReproBalloon
        internal void ClickCinematic(GameObject clickedBalloon, bool answerWasCorrect = true)
        {
            StartCoroutine(ClickCinematicRoutine(clickedBalloon, answerWasCorrect));
        }
        /// <summary>
        /// Reparents the clicked balloon. A correct balloon is removed from the list at once, so
        /// level-end checks see the reduced count before the pop animation finishes.
        /// </summary>
        private IEnumerator ClickCinematicRoutine(GameObject clickedBalloon, bool answerWasCorrect)
        {
            trialItemFactory.SetTrialItemParent(clickedBalloon.transform, false, true);

            // In BalloonGame, balloon game ends when there are no balloons left -> ie.
            // we must remove a correctly clicked balloon from existence before level update happens
            if (answerWasCorrect)
            {
                // In the paths shown here, the later DestroyBalloon call's own Remove then finds
                // nothing to remove.
                balloons.Remove(clickedBalloon);
            }

            // To allow the Tween to swoosh first
            yield return null;

            // Set after the one-frame wait; CorrectItemAnim and WrongItemAnim check the dash
            // target against it.
            targetBalloon = clickedBalloon;

            // When dealing with multiple choice game we deal with things here, since we don't interact with the bird at all
            // -> All animations play as intended but general aision guidance does not take place
            if (activeTrial.IsMultipleChoice)
            {
                // Multiple-choice trials skip the bird and resolve the answer here.
                if (answerWasCorrect)
                {
                    // Play BallonGameCharacter animations
                    avatarAnimator.ResetTrigger("Correct");
                    // Resetting first clears any unconsumed trigger before setting it again.
                    avatarAnimator.SetTrigger("Correct");
                    DestroyBalloon(targetBalloon, true);
                    // Must follow the pop so that the regeneration limit counts the remaining
                    // balloons.
                    GenerateBalloonAfterCorrectAnswer();
                    characterHangerOffsetPosition += movementPerBalloon;

                }
                else
                {
                    // Play BallonGameCharacter animations
                    avatarAnimator.ResetTrigger("Wrong");
                    avatarAnimator.SetTrigger("Wrong"); // To get stunned 
                    StartCoroutine(targetBalloon.GetComponent<Balloon>().ChangeColors(Color.red, 0.75f));
                    // Clickability is restored after one second, through the delegate held in the
                    // field.
                    EventScheduler.Instance.ScheduleWeakEvent(setClickableAfterWrongListener, 1.0f);
                }
            }
            // Otherwise, when Grapho birds are in use, handle the answer animation and feedback through there
            else
            {
                // Keeps the ending routine waiting until CorrectItemAnim clears the flag.
                levelAnimPlaying = true;
                StartCoroutine(BirdDash(answerWasCorrect));
            }
        }

        private IEnumerator BirdDash(bool answerWasCorrect)
        {
            // Delay after which the bird starts to shoo balloons
            float delay = MinimumTrialEndingDelay - aidingBird.dashTime;
            // Delays the dash so that the balloon is reached no sooner than
            // MinimumTrialEndingDelay; for example, 0.75 minus a 0.5 dash time waits 0.25 seconds,
            // and a negative result waits none.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            if (answerWasCorrect)
            {
                // The replacement balloon starts inflating while the bird is still dashing toward
                // the clicked one.
                GenerateBalloonAfterCorrectAnswer();
                aidingBird.Dash(targetBalloon, true, correctDashListener);
            }
            else
            {
                // The balloon reddens over the same time the bird takes to reach it.
                StartCoroutine(targetBalloon.GetComponent<Balloon>().ChangeColors(Color.red, aidingBird.dashTime));
                aidingBird.Dash(targetBalloon, false, wrongDashListener);
            }
        }

        /// <summary> Handles the situation when a correct answer is received in BalloonGame: should we respawn an ex-balloon?  </summary>
        private void GenerateBalloonAfterCorrectAnswer()
        {
            //correct when balloons wont generate here if current + 1 balloon > max balloons on screen
            if (regenerateBalloons && !levelEnded && balloons.Count <= currentLevel.settings.adaptationSettings.maxItems * currentLevel.settings.adaptationSettings.itemCountMultiplier)
            {
                // The clicked balloon has already been removed from the list, so with 3 maximum
                // items and 3 balloons the count is 2, which passes, and the cluster returns to 3.
                GenerateNewBalloon();
            }
        }

        /// <summary> Destroys the given balloon </summary>
        private void DestroyBalloon(GameObject targetBalloon, bool applyExplosionForce = true)
        {
            // Position is captured before destruction to place the explosion and to centre the
            // push on the remaining balloons.
            Vector3 explosionPos = targetBalloon.transform.position;
            balloons.Remove(targetBalloon);

            //test connection between object and player
            CharacterHangerHinge connectionStick = characterAnchor.GetComponent<CharacterHangerHinge>();
            // Removes the balloon from the hinge as well as the list; an empty list hides the
            // hinge object.
            connectionStick.RemoveBalloon(targetBalloon);

            if (balloons.Count == 0)
            {
                connectionStick.gameObject.SetActive(false);
            }

            GameObject newExplosion = Instantiate(explosionPrefab, explosionPos, targetBalloon.transform.rotation);
            SoundEngine.Instance.Play(balloonPop);

            // The explosion effect is removed after one second.
            Destroy(newExplosion, 1.0f);
            ((ItemFactory)trialItemFactory).RemoveItemObject(targetBalloon.GetComponent<BaseTrialObject>());
            Destroy(targetBalloon);

            // The explosion pushes nearby balloons harder the closer they are, and balloons beyond
            // the cutoff are left alone.
            if (applyExplosionForce)
            {
                //added explosion to the other balloons, balloons close to the target get more force
                float explosionModifier = 0.36f;
                for (int i = 0; i < balloons.Count; i++)
                {
                    GameObject b = balloons[i];

                    Vector2 dirVec = b.transform.position - explosionPos;
                    float sqDist = dirVec.sqrMagnitude;
                    // The 0.36 cutoff is compared with the squared distance, so only balloons
                    // within 0.6 units are pushed.
                    if (sqDist > explosionModifier)
                    {
                        continue;
                    }

                    // Falls off linearly in squared distance: a balloon 0.3 away has 0.09/0.36
                    // removed, which gives 0.75 and a force of 7.5.
                    float moveModifier = 1.0f - (sqDist / explosionModifier); //the closer to the disappeared balloon, the power to the modifier
                    dirVec.Normalize(); //new unit is the modifier              
                    b.GetComponent<Rigidbody2D>().AddForce(dirVec * 10f * moveModifier);
                }
            }
        }

        /// <summary> Makes character happy and timer up for correct item </summary>
        public void CorrectItemAnim(GameObject target, Vector2 direction)
        {
            // Dash callback for a correct answer; it throws when the bird reports a balloon other
            // than the current target.
            if (targetBalloon != target)
            {
                throw new System.ArgumentException("Mismatching balloon targets: " + target + " & " + targetBalloon);
            }

            DestroyBalloon(targetBalloon, true);

            // Play BallonGameCharacter animations
            avatarAnimator.ResetTrigger("Correct");
            avatarAnimator.SetTrigger("Correct");
            // Lowers the avatar by one step; Update eases it there.
            characterHangerOffsetPosition += movementPerBalloon;
            // Lets PlayEndingAnimationRoutine proceed once the correct-answer animation is done.
            levelAnimPlaying = false;
        }

        override protected void Update()
        {
            base.Update();

            // Eases toward the target over roughly 0.2 seconds, so every offset change shows as
            // smooth movement.
            characterHanger.transform.position = Vector3.SmoothDamp(
                    characterHanger.transform.position,
                    characterHangerOriginalPosition + new Vector3(0, characterHangerOffsetPosition, 0),
                    ref characterHangerSpeed,
                    0.2f);
        }

        /// <summary> Add forces to balloons when wrong ballon hit </summary>
        public void WrongItemAnim(GameObject target, Vector2 direction)
        {
            // Dash callback for a wrong answer; it uses the same target check as CorrectItemAnim.
            if (targetBalloon != target)
            {
                throw new System.ArgumentException("Mismatching balloon targets: " + target + " & " + targetBalloon);
            }

            StartCoroutine(aidingBird.GetComponent<BirdScript>().WrongAnswerAnimation());

            SoundEngine.Instance.Play(boingSound);

            StartCoroutine(targetBalloon.GetComponent<Balloon>().BalloonDownScaling());

            // Play BallonGameCharacter animations
            avatarAnimator.ResetTrigger("Wrong");
            avatarAnimator.SetTrigger("Wrong"); // To get stunned 

            // another force to the balloon
            targetBalloon.GetComponent<Rigidbody2D>().AddForceAtPosition(direction * 10f, aidingBird.gameObject.transform.position);

            // Force correct (ie. currently being the last balloon) means that the answer given isnt actually checked
            // and thus there's no need to do anything else. When Force correct does not take place, we miss our
            // autogenerated correct answer (last balloon case) unless we set ActiveTrial back in active.
            // Purpose: ItemClicked, balloong.cs
            if (trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect)
            {
                // With ForceCorrect the re-enable waits out the bird's dazed time; otherwise it
                // happens at once.
                EventScheduler.Instance.ScheduleWeakEvent(setClickableAfterWrongListener, aidingBird.dazedAfterWrong);
            }
            else
            {
                SetClickableAfterWrong();
            }
        }

        private void SetClickableAfterWrong()
        {
            // The delegate is optional; when none is assigned, nothing happens after a wrong
            // answer.
            if (afterWrongAnwerAnimations != null)
            {
                afterWrongAnwerAnimations();
            }
        }

        /// <summary>
        /// Waits for any feedback animation to finish, then marks the ending as playing and picks a
        /// cinematic from the remaining balloons.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // Wait for any animations from player feedback to end
            while (levelAnimPlaying)
            {
                yield return null;
            }

            levelAnimPlaying = true;
            // A skipped level or a missing cinematic ends after one frame without any animation.
            if (!levelWasSkipped && cinematic != null)
            {
                if (balloons.Count == 0)
                {
                    yield return StartCoroutine(cinematic.LevelEndCinematic());
                }
                else
                {
                    // The flock pops the remaining balloons through BalloonHitHandler.
                    yield return StartCoroutine(cinematic.LevelEndCinematicWithBirdFlock(BalloonHitHandler));
                }
            }
            else
            {
                yield return null;
            }
        }

        /// <summary>
        /// Called once per balloon hit by the flock; every balloon but the last pops without
        /// explosion and lowers the avatar one step.
        /// </summary>
        public void BalloonHitHandler(GameObject balloon, Vector2 direction)
        {
            if (balloons.Count > 1)
            {
                // Destroy the balloon on first achieved goal point, destroy others elsewhere
                if (regenerateBalloons && movementPerBalloon <= 0)
                {
                    // While regenerating the step is still zero, so the remaining drop is split
                    // over the remaining balloons; a hanger at y 2, a ground target at y -3 and 4
                    // balloons give -1.25.
                    movementPerBalloon = (groundLevelTarget.transform.position.y - characterHanger.transform.position.y) / balloons.Count;
                }
                // Without an explosion, neighbouring balloons are not pushed, so each one is
                // popped only by its own hit.
                DestroyBalloon(balloon, false);        //no explosion: all balloons would be gone quickly
                characterHangerOffsetPosition += movementPerBalloon;
            }
            else
            {
                LastItemAnim(balloon, direction);
            }
        }

        public void LastItemAnim(GameObject target, Vector2 direction)
        {
            DestroyBalloon(target, false);   //destroy last one     
            // Sets the offset so that the hanger lands exactly on the ground target, whatever the
            // earlier steps added up to.
            characterHangerOffsetPosition = groundLevelTarget.transform.position.y - characterHangerOriginalPosition.y;
        }
    }
}
