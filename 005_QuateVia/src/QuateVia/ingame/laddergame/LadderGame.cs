/*
 * Runs the tower-climb level. Floor objects from the object pool are tracked by FloorId, not by
 * list index. They are kept spawned about four floors above CurrentFloorId and recycled once they
 * are more than two below it. Each trial, GenerateTrial calls PopulateCurrentFloor, which tops up
 * floors, creates targets and distractors, and places them on the current floor's ladders
 * (spilling onto the next floor's) or in rows on the floor. Clicks reach PlayGhostCinematics,
 * which moves the ghost while levelAnimPlaying is held, and LateUpdate eases the camera after it.
 * After the last trial the top floor is built and a bell is rung before the victory dance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Game level script for the ladder game.
/// </summary>
namespace QuateVia.ingame.laddergame
{
    public class LadderGame : BaseTrialGame
    {
        [Header("LadderGame")]
        public TrialResources trialResources;
        /// <summary>
        /// ClassicLadderGame is read in Awake with a default of true. It chooses placing items on
        /// ladders over laying them out in rows on the floor.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(bool))]
            ClassicLadderGame,
        }

        public Ghost ghost;
        Animator avatarAnimator;
        /// <summary>
        /// Animator trigger names. PlayAvatarReaction fires one of the three at random per click,
        /// taking them from the array that matches the answer.
        /// </summary>
        string[] correctAnimationTriggers = { "Correct1", "Correct2", "Correct3" };
        string[] wrongAnimationTriggers = { "Wrong1", "Wrong2", "Wrong3" };

        /// <summary>
        /// SmoothDamp's running velocity, carried from frame to frame by UpdateCamera. It has to
        /// persist between calls for the damping to stay smooth.
        /// </summary>
        private float cameraVelocity = 0f;

        // Add here whatever you want to attach to the floor
        public GameObject bellPrefab;
        GameObject bell;
        /// <summary>
        /// Set only by the level timeout handler. When it is true, the ending skips the bell and
        /// the victory dance.
        /// </summary>
        bool timeRanOut;
        public AudioClip bellSound;

        // The ghost will be 5th on the floor
        private const float baseLevelLogicalY = 4f;

        // MODULE PARAMETERS

        /// If classic ladder game is true, items are placed on the ladders. Otherwise items will be placed on the floor
        private bool itemsOnLadders;
        public int CurrentFloorId { get; internal set; }
        /// <summary>
        /// Count of floors spawned so far with ids from 0, which is also the id the next spawned
        /// floor receives. Floor -1 from InitializeGame is not counted.
        /// </summary>
        public int NumberOfFloors { get; private set; }
        private float cameraTrackingSpeed = 0.2f;

        /// <summary>
        /// The items in the current floor.
        /// </summary>
        public IList<ItemHolder> CurrentFloorItems { get; private set; }
        public TrialItem TargetItem { get; private set; }
        public ItemHolder ClickedItem { get; set; }
        /// <summary>
        /// Live floors in spawn order, which can include floor -1. Look them up with GetFloor,
        /// because recycled floors are removed and the indices shift.
        /// </summary>
        private IList<Floor> floors;
        [SerializeField]
        private Transform floorsHolder;

        // prefab for one floor, it contains two ladders
        public GameObject floorPrefab;

        private Camera mainCam;


        /// <summary>
        /// Builds a standalone test level: pseudo-random adaptation over 12 trials, each item
        /// occurring 3 times, with 2 to 8 items per trial and score progress counting both correct
        /// and incorrect answers.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            int mode = 0;
            string levelName = mode == 0 ? "LadderGameModern" : "LadderGame";
            GameLevel level = new GameLevel(levelName);
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.adaptationSettings.trialCount = 12;
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
            level.settings.adaptationSettings.minItems = 2;
            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.itemCountMultiplier = 1;


            level.settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Awake()
        {
            base.Awake();
            mainCam = Camera.main;
            itemsOnLadders = GetModuleParam<bool>(ModuleParams.ClassicLadderGame, true);
            // The handler only records the timeout. PlayEndingAnimationRoutine reads the flag
            // later.
            LevelTimeOutEvent += () =>
            {
                timeRanOut = true;
            };
            floors = new List<Floor>(4);
            // The floor list and mainCam must exist before InitializeGame, which spawns floors and
            // snaps the camera.
            InitializeGame();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void Start()
        {
            base.Start();
            // A missing avatar leaves avatarAnimator null, in which case PlayAvatarReaction does
            // nothing.
            GameObject avatar = PlayerAvatar.FindActivePlayerAvatar();
            if (avatar != null)
            {
                avatarAnimator = avatar.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            }
            else
            {
                Debug.LogWarning("Avatar not found. Animations will not work.");
            }
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        /// <summary>
        /// Caps each axis of the head's scale multiplier at 1.5, so (2, 1.2, 1.8) becomes (1.5,
        /// 1.2, 1.5). Other body parts pass through unchanged, and the method always returns true.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            if (bodyPart == AvatarBodyPart.Head)
            {
                scaleMul.x = Mathf.Min(scaleMul.x, 1.5f);
                scaleMul.y = Mathf.Min(scaleMul.y, 1.5f);
                scaleMul.z = Mathf.Min(scaleMul.z, 1.5f);
            }
            return true;
        }

        /*
            Creates a floor and two ladders if needed for that floor
        */
        private Floor AddFloor(int trialId, int numItems, bool lastFloor, bool initialize)
        {
            // Spawns the floor under floorsHolder. UpdateFloors passes initialize as false so that
            // InitFloor can wait until the floor comes within range.
            GameObject floorObj = ObjectPool.Spawn(floorPrefab, floorsHolder);
            Floor floor = floorObj.GetComponent<Floor>();
            floor.trialResources = trialResources;
            floor.FloorId = trialId;
            // The last floor gets no ladders. A negative count is clamped to 0 before the cast to
            // uint, so it cannot wrap around.
            floor.LadderCount = (uint)(lastFloor ? 0 : Math.Max(numItems, 0));
            floor.IsLastFloor = lastFloor;
            if (initialize)
            {
                floor.InitFloor();
            }
            // Floors step 0.666666666 apart in world y. Id 0 lands at -3.6667, id -1 at -4.3333
            // and id 3 at -1.6667.
            floorObj.transform.position = new Vector3(0f, trialId * 0.666666666f - baseLevelLogicalY + 0.33333333f);
            return floor;
        }

        /// <summary>
        /// On the current floor, finds the ladder whose x is nearest the given position, comparing
        /// x only. It returns that x together with the ghost's own y and z.
        /// </summary>
        public Vector3 FindClosestLadder(Vector3 position)
        {
            float minDistance = float.MaxValue;
            IList<GameObject> ladders = GetFloor(CurrentFloorId).ladders;
            GameObject closestLadder = null;
            for (int i = 0; i < ladders.Count; i++)
            {
                float distance = Mathf.Abs(ladders[i].transform.position.x - position.x);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestLadder = ladders[i];
                }
            }
            // A floor without ladders, such as the last floor, leaves closestLadder null, and the
            // ghost's position is returned unchanged.
            if (closestLadder == null)
            {
                Debug.LogError("Uh oh, didn't find the nearest ladder!");
                return ghost.transform.position;
            }
            return new Vector3(closestLadder.transform.position.x, ghost.transform.position.y, ghost.transform.position.z);
        }

        /// <summary>
        /// LateUpdate runs after Update, so the camera follows the ghost position from the same
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            UpdateCamera();
        }

        private void UpdateCamera()
        {
            // Update camera position
            float camY = Mathf.SmoothDamp(mainCam.transform.position.y, ghost.transform.position.y + 0.33333333f,
                                            ref cameraVelocity, cameraTrackingSpeed);
            // Only y follows the ghost, aiming 0.33333333 above it with cameraTrackingSpeed as the
            // smoothing time. X and z stay fixed.
            mainCam.transform.position = new Vector3(mainCam.transform.position.x, camY, mainCam.transform.position.z);
        }

        private void InitializeGame()
        {
            // CurrentFloorId must be 0 before UpdateFloors runs. UpdateFloors then spawns floors 0
            // to 3 with 2, 3, 2 and 3 ladders, and initializes all of them because each is below 0
            // + 4.
            CurrentFloorId = 0;

            UpdateFloors(false);

            // Adds an initialized floor -1 with no ladders, outside NumberOfFloors, below the
            // first trial floor.
            floors.Add(AddFloor(-1, 0, false, true));
            Floor currentFloor = GetFloor(0);

            // Centers the ghost between floor 0's first two ladders. Floor 0 therefore needs at
            // least two ladders, which its count of 2 + 0 % 2 provides.
            float ghostX = (currentFloor.ladders[0].GetLogicalPositionX() + currentFloor.ladders[1].GetLogicalPositionX()) * 0.5f;
            float ghostHeight = ghost.gameObject.GetLogicalHeight();
            ghost.gameObject.SetLogicalPosition(ghostX,
                                                baseLevelLogicalY + ghostHeight * -0.5f - currentFloor.floor.GetLogicalHeight() * 0.75f);
            // Snaps the camera to the same 0.33333333 offset that UpdateCamera aims for, so the
            // level opens without a camera glide.
            mainCam.transform.position = new Vector3(mainCam.transform.position.x,
                                                     ghost.transform.position.y + 0.33333333f, mainCam.transform.position.z);
        }

        private ItemHolder AddItem(List<ItemHolder> objects, TrialItem item)
        {
            // Every item is made clickable, but only targets and distractors get the click
            // listener. Any ItemAppearEvent listeners on the new object are removed first, and the
            // holder is appended to objects.
            item.canClick = true;
            BaseTrialObject itemObj = trialItemFactory.CreateItem(item);

            itemObj.gameObject.RemoveEventListeners<ItemAppearEvent>();
            if (item.itemType == ItemType.TARGET || item.itemType == ItemType.DISTRACTOR)
            {
                if (item.canClick)
                {
                    itemObj.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
                }

            }

            ItemHolder holder = itemObj.ItemHolder;
            objects.Add(holder);
            return holder;
        }

        internal void CreateBell()
        {
            bell = Instantiate(bellPrefab);
            bell.AddEventListener<MouseClickedEvent>(BellClicked);
            bell.AddComponent<PulseAnimation>();

            // The bell sits 0.56666666 above the current floor's position, and the ghost's eyes
            // are turned toward it.
            Vector3 bellPos = GetFloor(CurrentFloorId).transform.position;
            bellPos.y += 0.56666666f;
            bell.transform.position = bellPos;
            ghost.eyes.StareAt(bell);
        }

        /// <summary>
        /// Clicking is turned off and the pulse stops, so the ring plays once per bell. A
        /// BellRocker left from earlier is re-enabled rather than added a second time.
        /// </summary>
        private void BellClicked(MouseEvent e)
        {
            ghost.IsJumping = false;
            StartCoroutine(ghost.MoveTo(bell));
            bell.GetComponent<PulseAnimation>().enabled = false;
            bell.SetClickable(false);
            BellRocker bellRocker = bell.GetComponent<BellRocker>();
            if (!bellRocker)
            {
                bell.AddComponent<BellRocker>();
            }
            else
            {
                bellRocker.enabled = true;
            }
            SoundEngine.Instance.Play(bellSound, 1f);
        }

        /// <summary>
        /// Places holder at the ladder's logical x. Its y is the ladder's logical y plus floorY plus
        /// half the ladder's logical width.
        /// </summary>
        private void PositionOnLadder(GameObject holder, GameObject ladder, float floorY)
        {
            holder.SetLogicalPosition(ladder.GetLogicalPositionX(),
                ladder.GetLogicalPositionY() + floorY + ladder.GetLogicalWidth() * 0.5f);
        }

        /// <summary>
        /// Searches from the end, so the newest floor with that id wins. Returns null when nothing
        /// matches, for example for an id that has already been recycled.
        /// </summary>
        public Floor GetFloor(int id)
        {
            for (int i = floors.Count - 1; i >= 0; i--)
            {
                if (floors[i].FloorId == id)
                {
                    return floors[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps floors spawned up to 4 above CurrentFloorId. With NumberOfFloors 6 and
        /// CurrentFloorId 3 there are 3 above, so one more floor is added: id 6 with 2 + 6 % 2 = 2
        /// ladders.
        /// </summary>
        private void UpdateFloors(bool createTopFloor)
        {
            int extraFloors = 4;
            int currentSpawnedTop = NumberOfFloors - CurrentFloorId;
            int floorsToSpawn = extraFloors - currentSpawnedTop;

            Floor topFloor = GetFloor(NumberOfFloors - 1);
            // In the ending case, one more floor is forced even when there are enough, unless the
            // top one is already last. createTopFloor is tested first, so topFloor, which is null
            // before any floor exists, is not read in ordinary calls.
            if (createTopFloor && floorsToSpawn <= 0 && !topFloor.IsLastFloor)
            {
                floorsToSpawn = 1;
            }

            if (floorsToSpawn > 0)
            {
                for (int i = NumberOfFloors; i < NumberOfFloors + floorsToSpawn; i++)
                {
                    // Only the final floor of an ending batch is marked last, and AddFloor gives
                    // that floor zero ladders.
                    bool last = createTopFloor && i == NumberOfFloors + floorsToSpawn - 1;
                    Floor newFloor = AddFloor(i, 2 + i % 2, last, false);
                    floors.Add(newFloor);
                }

                NumberOfFloors += floorsToSpawn;
            }

            for (int i = floors.Count - 1; i >= 0; i--)
            {
                Floor f = floors[i];
                if (f == null)
                {
                    continue;
                }
                // Floors more than two below the current one are cleared, returned to the pool and
                // dropped from the list. Walking backwards keeps RemoveAt from skipping entries.
                if (f.FloorId < CurrentFloorId - 2)
                {
                    f.Clear();
                    ObjectPool.Recycle(f);
                    floors.RemoveAt(i);
                    continue;
                }
                else if (f.FloorId < CurrentFloorId + extraFloors || createTopFloor)
                {
                    // Floors below CurrentFloorId + 4, or every floor in the ending case, get
                    // InitFloor once. IsInitialized prevents a second call.
                    if (!f.IsInitialized)
                    {
                        f.InitFloor();
                    }
                }
            }
        }

        /// <summary>
        /// Creates this trial's item objects, places them, and returns their holders in shuffled
        /// order.
        /// </summary>
        private List<ItemHolder> PopulateCurrentFloor(Trial trial)
        {
            UpdateFloors(false);
            Floor floor = GetFloor(CurrentFloorId);
            Floor lookAheadFloor = null;
            // A lookahead floor is used only from floor 2 upward, and only while the next id is
            // below floors.Count - 2.
            if (CurrentFloorId > 1 && CurrentFloorId + 1 < floors.Count - 2)
            {
                lookAheadFloor = GetFloor(CurrentFloorId + 1);
            }
            // spread the items between current and lookahead floor
            int floorMaxItemCount = itemsOnLadders
                ? floor.ladders.Count
                : currentLevel.moduleSettings.maxItemsOnScreen;

            // Capacity in ladder mode is the current floor's ladder count plus the lookahead
            // floor's. Otherwise it is maxItemsOnScreen.
            if (lookAheadFloor != null && itemsOnLadders)
            {
                floorMaxItemCount += lookAheadFloor.ladders.Count;
            }

            List<ItemHolder> trialItems = new List<ItemHolder>();

            IList<TrialItem> targets = trial.GetTargets();
            IList<TrialItem> distractors = trial.GetDistractors();
            this.TargetItem = trial.firstTarget;

            // Capacity is also capped by how many items exist. For example, 3 + 2 ladders with 1
            // target and 4 distractors gives 5.
            floorMaxItemCount = Mathf.Min(floorMaxItemCount, distractors.Count + targets.Count);

            // Every target is always added, even beyond capacity.
            foreach (TrialItem target in targets)
            {
                AddItem(trialItems, target);
            }
            
            int dCount;

            // Two or more distractors are shuffled and fill the remaining capacity, for example 5
            // - 1 = 4. With fewer than two, all of them are used. If targets exceed capacity,
            // dCount goes negative and no distractor is added.
            if (distractors.Count >= 2)
            {
                distractors.Shuffle();
                dCount = floorMaxItemCount - targets.Count;
            }
            else
            {
                dCount = distractors.Count;
            }

            // The level's maxItems also bounds the total. With maxItems 8 and 1 target, at most 7
            // distractors are added.
            dCount = Mathf.Min(currentLevel.settings.adaptationSettings.maxItems - targets.Count, dCount);
            
            for (int i = 0; i < dCount; i++)
            {
                // The modulo keeps the index in range. In the shuffled case dCount cannot exceed
                // distractors.Count, because capacity was capped by the item count.
                TrialItem di = distractors[i % distractors.Count];
                AddItem(trialItems, di);
            }

            // Shuffling after everything is added scatters the targets randomly among the
            // positions.
            trialItems.Shuffle();

            if (trialItems.Count < floorMaxItemCount)
            {
                floorMaxItemCount = trialItems.Count;
            }

            if (itemsOnLadders)
            {
                IList<GameObject> ladders = floor.ladders;
                // Fills the current floor's ladders first, in ladder order. With 5 items and 3
                // ladders, items 0 to 2 go here and 2 are left for the lookahead floor.
                int count = Math.Min(ladders.Count, floorMaxItemCount);

                // Now if we have enough ladders for the trial, fill both floors
                for (int i = 0; i < count; i++)
                {
                    GameObject ladder = ladders[i];
                    ItemHolder holder = trialItems[i];
                    PositionOnLadder(holder.gameObject, ladder, floor.gameObject.GetLogicalPositionY());
                }

                if (count < floorMaxItemCount && lookAheadFloor != null)
                {
                    // Use the extra ladders from the lookahead floor
                    ladders = lookAheadFloor.ladders;
                    int itemsLeftToPlace = floorMaxItemCount - count;

                    // If there is only one item left, try to put it on the middle ladder to break 
                    // the alternating left-right ladder pattern.
                    int ladderOffset = 0;
                    // For example, a single leftover item with 3 lookahead ladders goes to ladder
                    // 1 instead of ladder 0.
                    if (itemsLeftToPlace == 1 && ladders.Count % 2 == 1)
                    {
                        ladderOffset = ladders.Count / 2;
                    }

                    for (int i = 0; i < itemsLeftToPlace; i++)
                    {
                        GameObject ladder = ladders[i + ladderOffset];
                        // Leftover items continue after the ones already placed on the current
                        // floor.
                        ItemHolder holder = trialItems[i + count];
                        PositionOnLadder(holder.gameObject, ladder, lookAheadFloor.gameObject.GetLogicalPositionY());
                    }
                }
            }
            else
            {
                // Row layout puts up to 4 items in a first row 0.73333333 below the floor's y, and
                // the rest in a second row 0.666666667 higher. For example, 6 items give rows of 4
                // and 2.
                int itemsInRow1 = Math.Min(4, floorMaxItemCount);
                float y = floor.gameObject.GetLogicalPositionY() - 0.73333333f;
                LayoutItemRow(trialItems, itemsInRow1, 0, y);

                if (itemsInRow1 < floorMaxItemCount)
                {
                    // Row 2
                    int itemsInRow2 = floorMaxItemCount - itemsInRow1;
                    y += 0.666666667f;
                    LayoutItemRow(trialItems, itemsInRow2, itemsInRow1, y);
                }
            }

            // Text sizes are normalized across all created items once placement is done.
            ItemTextResizer.NormalizeTextSize<ItemHolder>(trialItems);

            return trialItems;
        }

        /// <summary>
        /// Centers numItems items, starting at index offset, in a row around x = 0 at height
        /// floorY, spaced 0.1 apart. Every item is treated as being as wide as the first item's
        /// sprite. That width comes from the sprite's on-screen width as a fraction of screen
        /// width, doubled.
        /// </summary>
        private void LayoutItemRow(List<ItemHolder> itemObjects, int numItems, int offset, float floorY)
        {
            Bounds b = itemObjects[0].gameObject.GetComponent<SpriteRenderer>().bounds;
            Vector3 topLeftCorner = mainCam.WorldToScreenPoint(new Vector3(b.min.x, b.max.y, 0));
            Vector3 bottomRightCorner = mainCam.WorldToScreenPoint(new Vector3(b.max.x, b.min.y, 0));
            float spriteWidth = 2.0f * Mathf.Abs((bottomRightCorner.x - topLeftCorner.x) / Screen.width);

            // startX holds the row's total width, n·w + 0.1·(n−1). The first center is half of
            // that to the left plus half a sprite. With w 0.5 and 3 items the total is 1.7, so the
            // centers fall at -0.6, 0 and 0.6.
            float startX = spriteWidth * numItems + 0.1f * (numItems - 1);
            float startX1 = startX * -0.5f + spriteWidth * 0.5f;


            float x = startX1;
            for (int i = 0; i < numItems; i++)
            {
                itemObjects[i + offset].gameObject.SetLogicalPosition(x, floorY);
                x += spriteWidth + 0.1f;
            }
        }

        /// <summary>
        /// Runs once per trial. It places items on the current floor and stores their holders in
        /// CurrentFloorItems. It then sets and plays the instruction and returns the items in the
        /// same shuffled order.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            List<ItemHolder> objects = PopulateCurrentFloor(activeTrial);
            CurrentFloorItems = objects;

            SetTrialInstruction();
            PlayTrialInstruction();

            List<TrialItem> trialItems = new List<TrialItem>();
            for (int i = 0; i < objects.Count; i++)
            {
                trialItems.Add(objects[i].item);
            }
            return trialItems;
        }

        // plays a avatar reaction animation 
        public void PlayAvatarReaction(bool answerCorrect)
        {
            if (avatarAnimator == null)
                  return;
            string[] animations = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;
            // The int overload of Random.Range excludes its upper bound, so any of the three
            // triggers can be picked.
            string animationTrigger = animations[UnityEngine.Random.Range(0, animations.Length)];
            // Resetting first clears the same trigger if it is still pending from an earlier
            // click, then sets it again.
            avatarAnimator.ResetTrigger(animationTrigger);
            avatarAnimator.SetTrigger(animationTrigger);
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // The bell ending plays only if time did not run out and the current floor is one of
            // the top two spawned ids. Otherwise the routine ends at once.
            if (!timeRanOut && CurrentFloorId >= NumberOfFloors - 2)
            {
                CreateBell();

                float waitTime = 0.2f;
                WaitForSeconds wait = new WaitForSeconds(waitTime);
                float waitTimer = 0f;
                // Wait until back into idle position (time budget of 3s to allow proper animations etc.)
                while (ghost.GhostIdle())
                {
                    // Polls every 0.2 s while GhostIdle returns true. With the test robot active,
                    // the bell is clicked on every poll. Otherwise, once waitTimer passes 3
                    // (roughly 3 s), the bell is clicked automatically and the loop ends.
                    yield return wait;
                    waitTimer += waitTime;

                    if (Ekapeli.EkapeliInstance.testRobotActive)
                    {
                        bell.GetComponent<EventDispatcher>().NotifyMouseClicked();
                    }

                    if (waitTimer > 3f)
                    {
                        bell.GetComponent<EventDispatcher>().NotifyMouseClicked();
                        break;
                    }
                }
                // The dance starts whichever way the loop ended, and 3 s are then left for it to
                // play.
                PlayVictorySequence(true, avatarAnimator, "Dance", true);

                yield return new WaitForSeconds(3f);
            }
        }

        /// <summary>
        /// Holds levelAnimPlaying for the whole animation. Item re-enabling, forced-correct
        /// scheduling and the trial end all wait for it to clear.
        /// </summary>
        public IEnumerator PlayGhostCinematics(bool end = false)
        {
            levelAnimPlaying = true;

            if (end)
            {
                // In the ending, the top floor is built and initialized before the ghost climbs
                // onto it. IsJumping is cleared again when the bell is clicked.
                UpdateFloors(true);
                yield return StartCoroutine(ghost.ClimbTop());
                ghost.IsJumping = true;
            }
            else
            {
                // ClickedItem must already be set by the click handler. The ghost climbs when the
                // last remaining target was clicked, or when a non-target was clicked and the
                // feedback has no wrong-trial feedback. A target with more targets left moves
                // nothing.
                bool targetsLeft = itemBehaviour.HasMoreCorrectAnswers();
                if ((!targetsLeft && ClickedItem.item.isTarget) ||
                    (!trialBehaviour.feedback.HasWrongTrialFeedback && !ClickedItem.item.isTarget)) // correct
                {
                    yield return StartCoroutine(ghost.Climb());
                }
                else if (!ClickedItem.item.isTarget)
                {
                    // Otherwise a non-target drops the ghost. It climbs back when no targets
                    // remain or when clicking after a wrong answer is not allowed.
                    yield return StartCoroutine(ghost.Fall());
                    if (!targetsLeft || !trialBehaviour.feedback.AllowClickingAfterWrong)
                    {
                        yield return StartCoroutine(ghost.Climb());
                    }
                }
            }

            levelAnimPlaying = false;
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            // The base hide starts with zero delay, and every active trial object is moved to the
            // pool at once rather than after it.
            Coroutine c = StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, 0f));
            // move the items to the obj pool immediately
            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
            {
                trialItemFactory.SetTrialItemParent(trialItemFactory.activeTrialObjects[i].transform, false, true);
            }
            // Only a first-try correct answer waits for the base hide to finish. Every path then
            // waits 0.25 s more.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                yield return c;
            }
            yield return new WaitForSeconds(0.25f);
        }
    }
}
