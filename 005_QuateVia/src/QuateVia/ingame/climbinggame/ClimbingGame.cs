/*
 * Runs the climbing level. Start lays out obstacles and a rock grid. GenerateTrial places each
 * trial item on a visible rock. ItemSelected makes the robot grab that rock, and climb on the
 * final correct pick. Update moves the camera and recycles rocks and obstacles that drop below
 * view. The rock and obstacle lists and screenTopLeft are shared state: Update and GenerateTrial
 * refresh screenTopLeft, and FindNearestRockInQuadrant reads it. Start must run first, since it
 * subscribes ItemSelected and starts the first trial after a 2-second intro pan;
 * PlayEndingAnimationRoutine then picks a flight off the cliff top or a plain ending from the
 * share of correct trials.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Prime31.GoKitLite;

using QuateVia;
using QuateVia.game;
using QuateVia.adaptation;
using QuateVia.avatar;

using QuateVia.levels;
using TMPro;

namespace QuateVia.ingame.climbinggame
{
    public class ClimbingGame : BaseTrialGame
    {
        [UnityEngine.HeaderAttribute("Climbing Game")]
        public Climber monkeyRobot;
        [SerializeField]
        private Transform floorObj;
        [SerializeField]
        private GameObject cliffTop;
        [SerializeField]
        private Transform petTopPos;
        [SerializeField]
        private Transform petSpawner;
        public Transform sunLight;
        public SoundSet rockBreakingSounds;
        [SerializeField]
        private SegmentedBackground backgroundSegments;
        
        [SerializeField] 
        private bool animateEndingClimbWithTween;

        [SerializeField]
        private GameObject cloudSystem;

        /// <summary>
        /// Vertical gap between consecutive obstacles, used for the initial layout and when Update
        /// moves a passed obstacle above the highest one.
        /// </summary>
        private const float OBSTACLE_SPACING = 15;
        
        [UnityEngine.HeaderAttribute ("Rocks")]
        [SerializeField] private int rockAmount = 20;
        [SerializeField] private int rockAreaWidth = 2;
        [SerializeField] private int rockAreaHeight = 2;
        [SerializeField] private GameObject[] rockPrefabs;
        [SerializeField] private Transform rocksHolder;
        [SerializeField]
        private float rockPosVariance;
        /// <summary>
        /// Seeds the MersenneTwister used for scattered rock cells and jitter, so the scattered
        /// layout repeats for one seed, while prefab offset and obstacle positions use
        /// UnityEngine.Random and vary per run.
        /// </summary>
        [SerializeField]
        private int rockPatternSeed;

        [UnityEngine.HeaderAttribute ("Obstacles")]
        [SerializeField]
        private GameObject[] obstaclePrefabs;
        [SerializeField]
        private Transform obstacleHolder;

        /// <summary>
        /// Pool of every spawned rock; Update repositions members instead of destroying them, and
        /// inactive ones stay in the list but are skipped by target placement and quadrant
        /// searches.
        /// </summary>
        private List<GameObject> rocks = new List<GameObject>();
        private List<GameObject> obstacles = new List<GameObject>();

        /// <summary>
        /// Cleared and refilled by each GenerateTrial call.
        /// </summary>
        private List<ClimbTrialObject> trialObjects = new List<ClimbTrialObject>();
        
        private Camera mainCam;
        /// <summary>
        /// Velocity state owned by Mathf.SmoothDamp in Update; ClimbRoutine reads it to wait until
        /// the camera settles.
        /// </summary>
        private float cameraVelocity;
        [Space]
        [SerializeField]
        private float cameraTrackingSmooth = 0.2f;
        /// <summary>
        /// Cleared only four seconds into the success flight, after which Update aims the camera
        /// five units above the cliff top.
        /// </summary>
        private bool cameraFollowsPlayer = true;

        
        /// <summary>
        /// World position of the top-left screen corner on the z=0 plane, refreshed every frame in
        /// Update and at trial generation.
        /// </summary>
        private Vector3 screenTopLeft;

        /// <summary>
        /// Incremented on each first-try correct pick so the two reaction triggers alternate.
        /// </summary>
        private int correctReactionIndex;

        private SkinnedMeshRenderer roboWingsMesh;

        /// <summary>
        /// Weight of the wings mesh's first blend shape: Start sets 100 while hiding the wings, and
        /// the success ending tweens it to 0 by property name, so renaming it breaks that tween.
        /// Needs roboWingsMesh to have been found in Start.
        /// </summary>
        public float RoboWingsShut
        {
            get
            {
                return roboWingsMesh.GetBlendShapeWeight(0);
            }
            set
            {
                roboWingsMesh.SetBlendShapeWeight(0, value);
            }
        }

        /// <summary>
        /// Sign pairs (x, y) of the four quadrants around the robot: index 0 up-left, 1 up-right, 2
        /// down-left, 3 down-right. FindQuadrantForPos returns these indices and they are passed to
        /// the climber as limb quadrants.
        /// </summary>
        internal readonly Vector2Int[] quadrantDirections = new Vector2Int[]
        {
            new Vector2Int(-1,1), 
            new Vector2Int(1,1), 
            new Vector2Int(-1,-1), 
            new Vector2Int(1,-1)
        };

        /// <summary>
        /// Builds a standalone level with four single-letter items, at least four items per trial
        /// and an itemOccurs adaptation value of 5.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            GameLevel level = new GameLevel("ClimbingGame");
            level.AddContentRawData("a");
            level.AddContentRawData("e");
            level.AddContentRawData("i");
            level.AddContentRawData("o");

            level.settings.adaptationSettings.minItems = 4;
            level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 5);

            this.ApplyFeedbackTestSettings(level);

            return level;
        }

        protected override void Start() {
            base.Start();
            this.mainCam = Camera.main;

            this.monkeyRobot.GameModule = this;

            // The wings mesh is optional; without it the success ending skips the wing tween.
            Transform tr = playerAvatar.transform.FindTransformInChildren("RoboWings");
            if(tr != null)
            {
                this.roboWingsMesh = tr.GetComponent<SkinnedMeshRenderer>();
                roboWingsMesh.SetBlendShapeWeight(0, 100);
                roboWingsMesh.enabled = false;
            }
            else
            {
                Debug.LogError("Didn't find RoboWings!");
            }

            this.cliffTop.SetActive(false);

            this.cloudSystem.SetActive(false);

            // One obstacle per prefab in random order, starting at y = 10 and each 15 higher, so
            // three prefabs give y = 10, 25, 40. x is an integer from -rockAreaWidth to
            // rockAreaWidth, since the int overload of Random.Range excludes its maximum.
            var obstacleList = new List<GameObject>(this.obstaclePrefabs);
            obstacleList.Shuffle();
            float currentObstacleY = 10;
            for (int i = 0; i < obstacleList.Count; i++) {
                var prefab = obstacleList[i % obstacleList.Count];
                var obst = Instantiate(prefab, this.obstacleHolder);
                Vector3 pos = new Vector3(Random.Range(-rockAreaWidth, rockAreaWidth + 1), currentObstacleY, prefab.transform.position.z);
                obst.transform.position = pos;
                this.obstacles.Add(obst);

                currentObstacleY += OBSTACLE_SPACING;
            }

            MersenneTwister rowRandom = new MersenneTwister(rockPatternSeed);
            // Rotates which prefab the first rock uses; SpawnRock then cycles prefabs from this
            // offset.
            int randomPrefabOffset = UnityEngine.Random.Range(0, rockPrefabs.Length);

            // Grid keys already taken, so scattered rocks avoid pattern cells and each other.
            var rockPositions = new HashSet<int>();
            // Spawn blocks in set pattern first
            for (int y = 0; y < this.rockAreaHeight; y += 2) {
                // The pattern fills every second cell on both axes: with width 2 and height 4 that
                // is x = -2, 0, 2 at y = 0 and 2, six rocks.
                for (int x = -this.rockAreaWidth; x <= this.rockAreaWidth; x +=2) {
                    // Row-major key of y times twice the width, plus x shifted to start at 0; with
                    // width 2, cell (x=0, y=2) gives 2*4 + 0 + 2 = 10.
                    int posKey = y * this.rockAreaWidth * 2 + x + this.rockAreaWidth;
                    bool activeObstacle = true;
                    foreach(var obstacle in obstacles)
                    {                        
                        var area = obstacle.GetComponent<ClimbObstacle>().GetObstacleArea();
                        // Unit square centred on the cell's unjittered local position, tested
                        // against the obstacle's area; prefab offset and jitter are not included.
                        Rect rockArea = new Rect(new Vector2(x * 2 - 0.5f, y * 2 - 0.5f), Vector2.one);
                        if (area.Overlaps(rockArea)) {
                            activeObstacle = false;
                            break;
                        }
                    }

                    rockPositions.Add(posKey);
                    // Rocks under an obstacle are still created and pooled, only inactive, so
                    // Update can recycle them later.
                    SpawnRock(x, y, null, randomPrefabOffset).SetActive(activeObstacle);
                }
            }

            // Spawn rest of the blocks
            for (int i = 0; i < rockAmount; i++) {
                bool validRockPosition = false;
				bool activeObstacle = true;

                int x;
                int y;
                int rowPlace;
                // Up to 100 draws; if none lands on a free key, the last drawn cell is used
                // anyway.
                int retryCount = 0;

                do {
                    x = RandRange.RandInt(rowRandom, -rockAreaWidth, rockAreaWidth + 1);
                    // The drawn row is shifted down by one before the key is built.
                    y = RandRange.RandInt(rowRandom, 0, rockAreaHeight) - 1;
                    rowPlace =y * rockAreaWidth * 2 + x + rockAreaWidth;
                    validRockPosition = !rockPositions.Contains(rowPlace);

                    if (validRockPosition) {
                        // The obstacle test runs only for a free cell, marking the rock inactive
                        // when it overlaps any obstacle.
                        foreach(var obstacle in obstacles)
                        {
                            var area = obstacle.GetComponent<ClimbObstacle>().GetObstacleArea();
                            Rect rockArea = new Rect(new Vector2(x * 2 - 0.5f, y * 2 - 0.5f), Vector2.one);
                            if (area.Overlaps(rockArea)) {
                                activeObstacle = false;
                                break;
                            }
                        }
                    }

                    if (validRockPosition) {
                        break;
                    }
                } while(++retryCount < 100);

                rockPositions.Add(rowPlace);
                // Passing rowRandom gives scattered rocks a seeded jitter of length
                // rockPosVariance.
                SpawnRock(x, y, rowRandom, randomPrefabOffset).SetActive(activeObstacle);
            }

            this.monkeyRobot.Init();

            this.itemBehaviour.itemEvents.ItemSelectedEvent += ItemSelected;

            // Camera smoothing is slowed to 1.5 for a 2-second intro pan with levelAnimPlaying
            // set, then the configured value is restored and the instructions and first trial
            // start.
            var smoothTransition = cameraTrackingSmooth;
            cameraTrackingSmooth = 1.5f;
            this.levelAnimPlaying = true;
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                this.levelAnimPlaying = false;
                cameraTrackingSmooth = smoothTransition;
                PlayLevelInstructionsAndStartTrial(0.2f);
            }, 2f);
        }

        /// <summary>
        /// Places this trial's items. It measures the visible area, keeps rocks that are active,
        /// inside screen margins, away from the robot and its grabbing hands, and apart from each
        /// other. It then spreads the items on an ellipse around the camera centre and snaps each
        /// to the nearest remaining valid rock. Returns the items with a target first.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial() {
            
            // Just a bit of cheating :) We want to have target first.
            List<TrialItem> orderedList = new List<TrialItem>(activeTrial.Items);
            
            List<TMP_Text> textList = new List<TMP_Text>();
            var cam = mainCam;
            Vector3 camTransform = cam.transform.position;
            // Viewport points at depth -camera z land on the z=0 plane when the camera sits at
            // negative z, giving world-space screen edges.
            screenTopLeft = cam.ViewportToWorldPoint(new Vector3(0, 1, -camTransform.z));
            Vector3 screenBottomRight = cam.ViewportToWorldPoint(new Vector3(1, 0, -camTransform.z));
            float screenWidth = screenBottomRight.x - screenTopLeft.x;
            float screenHeight = screenTopLeft.y - screenBottomRight.y;

            var shuffledRocks = new List<GameObject>(this.rocks);
            shuffledRocks.Shuffle();
            // Pick rocks that are valid
            var validRocks = new List<Transform>();
            var monkeyPos = monkeyRobot.transform.position;
            foreach (var rock in shuffledRocks) {
                bool existsNearby = false;
                var rockTransform = rock.transform;
                var rockPos = rockTransform.position;

                // Rocks hidden under obstacles never carry targets.
                if (!rock.activeSelf) continue;

                // Too close to bottom of the screen
                if (rockPos.y < screenBottomRight.y + 3) continue;
                // Too close to top of the screen
                if (rockPos.y > screenTopLeft.y - 1.5f) continue;
                // Too close to left of the screen
                if (rockPos.x < screenTopLeft.x + 1.5f) continue;
                // Too close to right of the screen
                if (rockPos.x > screenBottomRight.x - 1.5f) continue;

                // Too close to monkey
                if ((rockPos - monkeyPos).sqrMagnitude < 6.25f) continue;

                // Too close to monkey's hands
                if(monkeyRobot.IsGrabbingNearPos(rockTransform.position, 1f)) continue;

                // Selection is greedy in shuffled order: a rock within 2 units (squared 4) of one
                // already chosen is dropped.
                foreach (var validRock in validRocks) {
                    // Valid rocks must be far enough from each other. We're doing
                    // this with quick distance check so you might occasionally
                    // see two closely placed targets :) Happens quite rarely.
                    Vector3 distance = validRock.position - rockPos;
                    if (distance.sqrMagnitude < 4f) {
                        existsNearby = true;
                        break;
                    }
                }

                if (!existsNearby) {
                    validRocks.Add(rockTransform);
                }
            }

            // Any target after index 0 is moved to the front, so the first item placed, at the
            // random start angle, is a target.
            for (int i = 0; i < orderedList.Count; i++) {
                if (i > 0 && orderedList[i].isTarget) {
                    TrialItem target = orderedList[i];
                    orderedList.RemoveAt(i);
                    orderedList.Insert(0, target);
                }
            }

            foreach(Transform r in validRocks) {
				Debug.DrawLine (r.position, monkeyRobot.transform.position, Color.yellow, 5f);
			}

            trialObjects.Clear();
            // Items are spread evenly around the ellipse from a random start angle; four items sit
            // 90 degrees apart, roughly one per quadrant around the camera centre.
            float angle = 2 * Mathf.PI / (orderedList.Count);
            float randomAngle = Random.value * Mathf.PI * 2;
            foreach (var item in orderedList) {
                ClimbTrialObject trialObj = this.trialItemFactory.CreateItem(item) as ClimbTrialObject;
                trialObj.GameModule = this;
                trialObj.transform.localScale = this.trialItemFactory.ItemPrefab.transform.localScale;
                trialObjects.Add(trialObj);
                textList.Add(trialObj.text);

                trialObj.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
                // Cleared first so an item left without a rock keeps null, which ItemSelected
                // passes on to GrabClimbTarget.
                trialObj.GetComponent<ClimbTarget>().AttachedRock = null;

                // Pick a random position inside camera view
                float horzOffset = screenWidth * 0.75f * 0.5f;
                // Ellipse radii are 37.5% of screen width and 30% of screen height; on a 20 by 12
                // view an item at angle 0 starts 7.5 units right of the camera centre.
                float vertOffset = screenHeight * 0.6f * 0.5f;
                float xPos = Mathf.Cos(randomAngle) * horzOffset;
                float yPos = Mathf.Sin(randomAngle) * vertOffset;
                Vector3 targetPos = new Vector3(cam.transform.position.x + xPos, cam.transform.position.y + yPos, 0);

                // Search for closest rock
                if (validRocks.Count > 0) {
                    float closestDist = float.MaxValue;
                    int closestIndex = -1;
                    for (int i = 0; i < validRocks.Count; i++) {
                        Vector3 diff = validRocks[i].position - targetPos;
                        var sqrMag = diff.sqrMagnitude;
                        if (sqrMag < closestDist) {
                            closestDist = sqrMag;
                            closestIndex = i;
                        }
                    }

                    Transform closestRock = validRocks[closestIndex];
                    // Removing the chosen rock ensures no two items share one.
                    validRocks.RemoveAt(closestIndex);

                    targetPos = closestRock.position;

                    // Set graphics
                    trialObj.GetComponent<ClimbTarget>().AttachedRock = closestRock;
                    string rockName = closestRock.name;
                    // The graphics variant comes from the last character of the rock's name,
                    // counted from '1': a name ending in 3 gives variant 2. This relies on
                    // SpawnRock stripping "(Clone)" from the name.
                    int prefabIndex = rockName[rockName.Length - 1] - '1';
                    trialObj.SetGraphicsVariant(prefabIndex);
                }
                else {
                    // Without a valid rock the item stays on its ellipse point with one of five
                    // random variants, 0 to 4.
                    trialObj.SetGraphicsVariant(UnityEngine.Random.Range(0, 5));
                }

                // The small negative z puts the item in front of its rock as seen from the camera.
                trialObj.transform.position = targetPos + new Vector3(0, 0, -0.05f);
                trialObj.AppearAnimation(0.8f);

                // Rotate to match the next quadrant
                randomAngle += angle;
            }

            ItemTextResizer.NormalizeTextSizeTMP(textList, true);

            // Process collisions (picked rocks might collide with decorative rocks)
            Physics2D.autoSimulation = false;
            // Automatic simulation is switched off so ten fixed steps can run at once inside this
            // call, then switched back on.
            for (int i = 0; i < 10; i++) {
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            Physics2D.autoSimulation = true;

            this.SetTrialInstruction();
            this.PlayTrialInstruction();

            return orderedList;
        }

        /// <summary>
        /// Each frame it moves the camera and recalculates the top screen edge. It recycles objects
        /// more than 12 units below the camera centre and hides the floor once it passes below that
        /// line.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            var cam = mainCam;
            var camPos = cam.transform.position;

            // Update camera's y position for following the robot
            float wantedCamY = this.cameraFollowsPlayer ? this.monkeyRobot.transform.position.y : cliffTop.transform.position.y + 5;
            // SmoothDamp uses the current smoothing time, which Start and the success ending raise
            // to 1.5 for slower panning.
            camPos.y = Mathf.SmoothDamp(camPos.y, wantedCamY, ref cameraVelocity, cameraTrackingSmooth);
            cam.transform.position = camPos;

            // Update new screen boundaries after camera has moved
            screenTopLeft = cam.ViewportToWorldPoint(new Vector3(0, 1, -camPos.z));
            Vector3 screenTopRight = cam.ViewportToWorldPoint(new Vector3(1, 1, -camPos.z));
            Debug.DrawLine(screenTopLeft, screenTopRight, Color.white);

            // Objects are recycled once they're not visible anymore
            const float OFFSCREEN_MARGIN = 12;
            float borderY = camPos.y - OFFSCREEN_MARGIN;

            // Obstacles stop recycling once the level has ended.
            if (!this.levelEnded) {
                // Update obstacles
                foreach (var obstacle in this.obstacles) {
                    var obstacleTransform = obstacle.transform;
                    var pos = obstacleTransform.position;

                    // Obstacles miss the border a bit so rocks can stay at same place until they're completely gone
                    if (pos.y < borderY - 2 && obstacle.activeSelf) {
                        obstacle.SetActive(false);

                        // Find new suitable y position
                        var maxY = 0f;
                        // The new height is 15 above the highest other obstacle, searched from 0:
                        // with others at 40 and 55, the moved one goes to 70.
                        foreach (var ob in obstacles) {
                            if (ob != obstacle && ob.transform.position.y > maxY) {
                                maxY = ob.transform.position.y;
                            }
                        }

                        pos.y = maxY + OBSTACLE_SPACING;
                        pos.x = Random.Range(-rockAreaWidth, rockAreaWidth + 1);
                        obstacleTransform.position = pos;
                        obstacle.GetComponent<ClimbObstacle>().ApplyVariantAndRotation();

                        obstacle.SetActive(true);
                    }
                }
            }

            // After the level ends, a rock recycled to or above a third of a unit below the cliff
            // top is hidden instead of placed.
            float levelEndRockY = this.levelEnded ? this.cliffTop.transform.position.y : 0;
            
            // Update blocks
            foreach (var rock in rocks) {
                var rockTransform = rock.transform;
                var pos = rockTransform.position;

                if (pos.y < borderY) {
                    // Find new position
                    var newPos = UnityEngine.Random.insideUnitCircle;
                    // A passed rock keeps its x and jumps to rockAreaHeight units above the camera
                    // centre.
                    pos.y = camPos.y + rockAreaHeight;


                    if (this.levelEnded && pos.y >= levelEndRockY - 0.333f) {
                        rock.SetActive(false);
                    }
                    else {
                        bool activeRock = true;
                        // Search for possible overlaps with obstacles
                        foreach (var obstacle in obstacles) {
                            // Only active obstacles count here, while the layout checks in Start
                            // test every obstacle.
                            if (obstacle.activeSelf) {
                                var area = obstacle.GetComponent<ClimbObstacle>().GetObstacleArea();
                                Rect rockArea = new Rect(new Vector2(pos.x - 0.5f, pos.y - 0.5f), Vector2.one);
                                if (area.Overlaps(rockArea)) {
                                    activeRock = false;
                                    break;
                                }
                            }
                        }

                        rockTransform.position = pos;
                        rock.SetActive(activeRock);
                    }
                }
            }

            // Disable floor if on the top
            if (borderY > floorObj.position.y && floorObj.gameObject.activeSelf) {
                // The floor is only ever disabled, never re-enabled.
                floorObj.gameObject.SetActive(false);
            }
        }

        #region game events

        /// <summary>
        /// Plays right or wrong feedback and makes the robot grab the item's rock with the limb for
        /// the item's quadrant relative to the robot. It also turns the body toward the item.
        /// Climbing starts only on a correct first-try pick when the count of clickable targets is
        /// one or zero.
        /// </summary>
        public void ItemSelected(BaseTrialObject item, bool correct)
        { 
            // Counted at entry: target items among the active trial objects that are still
            // clickable.
            var nrOfCorrectItemsLeft = this.trialItemFactory.activeTrialObjects.CountHowMany(i => i.Item.isTarget && i.gameObject.IsClickable());
            this.playerAvatar.GetComponent<EyeFollower>().lookAtPosition = item.transform.position;
            
            var trialObj = (ClimbTrialObject) item;
            if(correct)
            {
                trialObj.CorrectAnswer();
                if(this.trialResult == TrialResult.CorrectOnFirst)
                {
                    EventScheduler.Instance.ScheduleEvent(()=>
                    {
                        // Alternates Correct1 and Correct2: index 0 gives Correct1, 1 gives
                        // Correct2, 2 gives Correct1 again.
                        playerAvatar.GetAnimator().SetTrigger("Correct"+(correctReactionIndex++ % 2 + 1));
                    }, 0.2f);
                }
            }
            else
            {
                trialObj.WrongAnswer();
            }

            var quadrant = FindQuadrantForPos(this.monkeyRobot.transform.position, item.transform.position);
            // Captured before the new grab so a wrong pick can be undone.
            var previousLimbTarget = this.monkeyRobot.GetLimbTarget(quadrant);

            bool climb = (correct && this.trialResult == TrialResult.CorrectOnFirst && nrOfCorrectItemsLeft <= 1);

            this.monkeyRobot.GrabClimbTarget(item.GetComponent<ClimbTarget>().AttachedRock);

            // A target left of the robot tilts the body by 0.5; right or straight above tilts it
            // by -0.5.
            if (item.transform.position.x - this.monkeyRobot.transform.position.x < 0) {
                this.monkeyRobot.ChangeBodyRotation(0.5f);
            }
            else {
                this.monkeyRobot.ChangeBodyRotation(-0.5f);
            }

            if (climb) {
                // Three climb steps, then a wait for the camera to settle.
                this.StartCoroutine(ClimbRoutine(quadrant, 3, true, monkeyRobot.climbAnimDelay));
            }
            // When wrong, after animation, restore previous position
            else if(!correct && previousLimbTarget != null) {
                // After 0.2 seconds the same quadrant's limb goes back to the rock it held before
                // the wrong pick.
                EventScheduler.Instance.ScheduleEvent(()=>
                {
                    monkeyRobot.GrabClimbTarget(previousLimbTarget, quadrant);
                }, 0.2f);
            }
        }

        /// <summary>
        /// Runs repeats climb animations back to back, waiting each time while the robot reports
        /// climbing; the quadrant applies only to the first step, later ones pass -1.
        /// levelAnimPlaying stays true until the end, optionally after waiting until camera speed
        /// is at most 0.2 or 3 seconds pass.
        /// </summary>
        IEnumerator ClimbRoutine(int quadrant, int repeats, bool waitForCamera, float climbDelay, float climbWait = 0.3f)
        {
            this.levelAnimPlaying = true;
            for(int i = 0; i < repeats; ++i)
            {
                if(i > 0)
                {
                    // From the second step on, the eyes look 3 units above the robot.
                    this.playerAvatar.GetComponent<EyeFollower>().lookAtPosition = this.monkeyRobot.transform.position + Vector3.up * 3f;
                }
                this.monkeyRobot.StartClimbingAnim(climbDelay, quadrant, climbWait);
                quadrant = -1;
                while(this.monkeyRobot.IsClimbing())
                {
                    yield return null;
                }
            }
            if(waitForCamera)
            {
                float safeTimer = 3f;
                while(Mathf.Abs(cameraVelocity) > 0.2f && safeTimer > 0)
                {
                    safeTimer -= Time.deltaTime;
                    yield return null;
                }
            }
            this.levelAnimPlaying = false;
        }

        internal override void ResetTrialItemAfterDelay(GameObject o, float delay = 0)
        {
            // Falling items reset after 2 seconds, whatever delay was asked for.
            bool forceResetAfterLongerDelay = (o.GetComponent<ClimbTrialObject>().Falling);
            base.ResetTrialItemAfterDelay(o, forceResetAfterLongerDelay ? 2f : delay);
        }

        #endregion

        #region object spawning

        /// <summary>
        /// Instantiates a rock under rocksHolder at grid cell (x, y) times 2, plus the prefab's own
        /// local offset and an optional jitter, and adds it to the pool. Prefabs cycle by pool size
        /// plus prefabOffset: with 3 prefabs and offset 1, the fifth rock (count 4) uses prefab
        /// (4+1)%3 = 2.
        /// </summary>
        private GameObject SpawnRock(int x, int y, MersenneTwister rand, int prefabOffset = 0) {
            var prefab = rockPrefabs[(this.rocks.Count + prefabOffset) % rockPrefabs.Length];
            var newRock = Instantiate(prefab, rocksHolder);
            // Normalizing the random vector makes the jitter rockPosVariance long in a random
            // direction; a null generator gives no jitter, so pattern rocks sit exactly on the
            // grid.
            Vector2 randomOffset = rand != null ? new Vector2(RandRange.RandFloat(rand, -1, 1), RandRange.RandFloat(rand, -1, 1)).normalized : Vector2.zero;
            newRock.transform.localPosition = new Vector3(x * 2, y * 2, 0) + prefab.transform.localPosition + new Vector3(randomOffset.x * rockPosVariance, randomOffset.y * rockPosVariance, 0);
            rocks.Add(newRock);
            newRock.name = newRock.name.Replace("(Clone)", string.Empty);

            return newRock;
        }

        #endregion

        // Returns the index into quadrantDirections, or -1.
        internal int FindQuadrantForPos(Vector3 monkeyPos, Vector3 targetPos) {
            // Zero differences count as positive: a target straight below the robot, diff (0, -3),
            // maps to (1, -1), index 3.
            Vector2 diff = targetPos - monkeyPos;
            int horzDir = diff.x >= 0 ? 1 : -1;
            int vertDir = diff.y >= 0 ? 1 : -1;

            for (int i = 0; i < 4; i++) {
                var quadrant = this.quadrantDirections[i];
                if (horzDir == quadrant.x && vertDir == quadrant.y) {
                    return i;
                }
            }

            return -1; // Shouldnt happen
        }

        /// <summary>
        /// Finds the nearest active rock in the quadrant given by the signs dirX and dirY, at or
        /// above minY and other than avoidRock; returns null when none qualifies. Distance is
        /// squared, and rocks more than one unit above the screen top add their squared excess: a
        /// rock 3 units over that line adds 9.
        /// </summary>
        internal GameObject FindNearestRockInQuadrant(Vector3 monkeyPos, int dirX, int dirY, float minY = 0f, Transform avoidRock = null) {
            // Penalize rocks that are offscreen above by increasing their "distance" to the monkey's pos
            const float HEIGHT_PENALTY = 1f;
            float screenVertDist = this.screenTopLeft.y + HEIGHT_PENALTY;

            GameObject nearestRock = null;
            float nearestDist = float.MaxValue;

            foreach (var rock in rocks) {
                var rockPos = rock.transform.position;

                if (rockPos.y < minY) continue;
                if (avoidRock != null && avoidRock == rock.transform) continue;
                if (!rock.activeSelf) continue;

                Vector2 diff = rockPos - monkeyPos;
                int horzDir = diff.x >= 0 ? 1 : -1;
                int vertDir = diff.y >= 0 ? 1 : -1;

                if (horzDir != dirX || vertDir != dirY) continue;

                float distToMonkey = diff.sqrMagnitude;
                if (rockPos.y > screenVertDist) {
                    distToMonkey += (rockPos.y - screenVertDist)*(rockPos.y - screenVertDist);
                }

                if (distToMonkey < nearestDist) {
                    nearestDist = distToMonkey;
                    nearestRock = rock;
                }
            }

            return nearestRock;
        }

        /// <summary>
        /// Plays nothing for a skipped level. With 70% or more of trials correct, it places the
        /// cliff top at the top of the last background segment, and the robot climbs there,
        /// releases its limbs, opens its wings and flies away. Otherwise the robot auto-grabs until
        /// it stops climbing. Both outcomes end with the BoringEnding trigger, a perplexed look and
        /// a 5-second wait.
        /// </summary>
        protected override System.Collections.IEnumerator PlayEndingAnimationRoutine()
        {
            if(this.levelWasSkipped)
            {
                yield break;
            }

            var expressions = this.PlayerAvatarExpressions as NewAvatarExpressions;
            var eyeTarget = this.playerAvatar.GetComponent<EyeFollower>();

            var cam = mainCam;
            // Share of correct among all counted trials, 0 when there were none: 7 correct and 3
            // wrong give 0.7, just enough for the flight.
            float portOfCorrectTrials = this.correctTrialsInLevel + this.wrongTrialsInLevel > 0 ? 
                this.correctTrialsInLevel / (float) (this.correctTrialsInLevel + this.wrongTrialsInLevel) : 0;
            MonoBehaviour.print("Correct percentage: " + portOfCorrectTrials);

            if(portOfCorrectTrials >= 0.7f)
            {
                backgroundSegments.enabled = false;
                Bounds lastSegmentBounds = default(Bounds);
                var lastBgSegment = backgroundSegments.GetLastSegment(out lastSegmentBounds);
                // Segment centre plus half its height puts the cliff at the segment's top edge.
                var newCliffPos = cliffTop.transform.position.WithY(lastBgSegment.position.y + lastSegmentBounds.extents.y);
                cliffTop.transform.position = newCliffPos;
                cliffTop.SetActive(true);

                petSpawner.SetParent(petTopPos, false);
                petSpawner.localPosition = Vector3.zero;
                petSpawner.localRotation = Quaternion.identity;

                cloudSystem.SetActive(true);

                foreach(var obstacle in this.obstacles)
                {
                    // Obstacles more than 2 units above the screen top, and rocks above half a
                    // unit below the cliff, are hidden so nothing shows over the cliff.
                    if(obstacle.transform.position.y > this.screenTopLeft.y + 2)
                    {
                        obstacle.SetActive(false);   
                    }
                }

                foreach(var rock in this.rocks)
                {
                    if(rock.transform.position.y > newCliffPos.y - 0.5f)
                    {
                        rock.SetActive(false);
                    }
                }

                if(this.animateEndingClimbWithTween)
                {
                    monkeyRobot.autoGrabNearest = true;
                    monkeyRobot.GetComponent<Rigidbody>().isKinematic = true;
                    var endPos = this.monkeyRobot.transform.position.WithXY(0, newCliffPos.y - 3);
                    // The tween lasts a third of the distance in seconds, so 30 units take about
                    // 10 seconds; the target is x = 0, three units below the cliff.
                    var endTimeScale = (endPos - this.monkeyRobot.transform.position).magnitude * 0.333f;
                    eyeTarget.lookAtPosition = endPos;
                    var tween = GoKitLite.instance.positionTo(monkeyRobot.transform, endTimeScale, endPos, false)
                        .setDelay(0f)
                        .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
                    while(GoKitLite.instance.isTweenActive(tween.getId()))
                    {
                        yield return null;
                    }
                }
                else
                {
                    // Halving the limb smoothing speeds the limbs up; two-step climbs repeat until
                    // the robot is within 4 units of the cliff.
                    this.monkeyRobot.limbSmoothTime *= 0.5f;
                    while(this.monkeyRobot.transform.position.y < newCliffPos.y - 4)
                    {
                        yield return StartCoroutine(ClimbRoutine(-1, 2, false, 0, 0.1f));
                    }
                }

                this.monkeyRobot.autoGrabNearest = false;
                for(int q = 0; q < 4; ++q)
                {
                    // Each limb is released to a point 2 units along z from the body; half a
                    // second later the climber and its limbs are switched off.
                    this.monkeyRobot.SetLimbTarget(q, null, this.monkeyRobot.transform.position + new Vector3(0f, 0f, 2f));
                }
                const float robotFlyDur = 0.5f;
                EventScheduler.Instance.ScheduleEvent(()=>
                {
                    this.monkeyRobot.enabled = false;
                    this.monkeyRobot.SetLimbsActive(false);
                }, robotFlyDur);
                
                if(roboWingsMesh != null)
                {
                    this.roboWingsMesh.enabled = true;
                    var tween = new FloatTweenProperty(this, "RoboWingsShut", 0f);
                    GoKitLite.instance.propertyTween(tween, 1f).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
                }

                float flightDur = 4f;

                EventScheduler.Instance.ScheduleEvent(()=>
                {
                    this.cameraFollowsPlayer = false;
                }, flightDur);

                cameraTrackingSmooth = 1.5f;

                monkeyRobot.GetComponent<Rigidbody>().isKinematic = true;
                var rotation = this.playerAvatar.gameObject.AddOrGetComponent<AutoRotation>();
                // Spin speed ramps to 90 about y, in a random direction, over 3 seconds after a
                // 1-second delay.
                var tw = new Vector3TweenProperty(rotation, "AutoRotationSpeed", new Vector3(0, (Random.value < 0.5f ? 1f : -1f) * 90f, 0));
                
                GoKitLite.instance.propertyTween(tw, 3f).setDelay(1);

                // The flight goes to a random x within 15 units, 13 above the cliff, over 4
                // seconds with ease-in; when it ends, the camera stops following and drifts toward
                // 5 above the cliff with smoothing 1.5.
                Vector3 flightEndPos = new Vector3(Random.Range(-15f, 15f), newCliffPos.y + 13f, -3f);
                eyeTarget.lookAtPosition = flightEndPos;

                var flightTween = GoKitLite.instance.positionTo(this.monkeyRobot.transform, flightDur, flightEndPos, false)
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);
                while(GoKitLite.instance.isTweenActive(flightTween.getId()))
                {
                    yield return null;
                }
            }
            else
            {
                this.monkeyRobot.autoGrabNearest = true;
                while(this.monkeyRobot.IsClimbing())
                {
                    yield return null;
                }
            }


            // Reached by both the flight and the plain ending.
            this.playerAvatar.GetAnimator().SetLayerWeight(1, 1f);
            this.playerAvatar.GetAnimator().SetTrigger("BoringEnding");
            if(expressions)
            {
                expressions.expressionTransitionTime = 1f;
                EventScheduler.Instance.ScheduleEvent(()=>
                {
                    expressions.SetCurrentExpression("Perplexed", 3f);
                }, 1f);
            }
            
            // The eyes look slightly right of the camera during the final 5-second wait.
            eyeTarget.lookAtPosition = cam.transform.position + new Vector3(0.2f, 0f, 0f);
            yield return new WaitForSeconds(5f);
        }
    }
}
