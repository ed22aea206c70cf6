/*
 * Runs a floor-grid game. It builds a square map of floor tiles with noise-varied heights and
 * places the current trial's items on usable tiles around the player. It then fills a hint banner
 * whose wording depends on whether reaching the target needs a jump. Tile coordinates and world
 * positions convert both ways through one centring offset, so the tile list, the camera, the
 * avatar and the ladder all share one grid. A correct pick moves the player's tile coordinates,
 * may pick a new goal and re-rolls which tiles are usable; a wrong pick disables the clicked tile.
 * Start must build the map before theming and placing the player, and the ending coroutine runs a
 * timed ladder exit that Escape can cut short.
 */
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;


namespace QuateVia.ingame
{
    /// <summary>
    /// Overrides the trial-game hooks for trial generation, item fading, the victory sequence and
    /// the ending animation, and keeps per-level grid state in the fields below.
    /// </summary>
    public class TempleGame : BaseTrialGame
    {
        /// <summary>
        /// The goal is kept for a random number of correct answers drawn from this inclusive range;
        /// see RandomGoalPosition.
        /// </summary>
        private const int NEW_GOAL_BETWEEN_TRIALS_MIN = 2;
        private const int NEW_GOAL_BETWEEN_TRIALS_MAX = 4;
        /// <summary>
        /// Compared against a squared tile distance. A value of 2 lets orthogonal neighbours
        /// (squared distance 1) and diagonal neighbours (squared distance 2) be walked to, while
        /// anything farther needs a jump.
        /// </summary>
        private const int MIN_TILE_DISTANCE_FOR_JUMP = 2;

        /// <summary>
        /// Read once in Start; when true, items show their word instead of their symbol.
        /// </summary>
        public enum ModuleParams { [Template(typeof(bool))] useTextItems }

        /// <summary>
        /// Hashed once so each SetTrigger call skips the string lookup.
        /// </summary>
        private static readonly int TRIGGER_WRONG_ANSWER = Animator.StringToHash("WrongAnswer");
        private static readonly int TRIGGER_JUMP = Animator.StringToHash("JumpTrigger");

        [SerializeField]
        private float jumpDuration = 1f;
        [SerializeField]
        private float jumpHeight = 2f;
        [SerializeField]
        private float idleRotationDelay = 1f;
        [SerializeField]
        private float avatarHeadTrackingSpeed = 1;
        [SerializeField]
        private Color lightColorCorrect = Color.green;
        [SerializeField]
        private Color lightColorWrong = Color.red;
        [SerializeField]
        private float lightFadeDuration = 1f;
        /// <summary>
        /// Clamp bounds for the camera position: x limits world x and y limits world z.
        /// </summary>
        [SerializeField]
        private Vector2 cameraExtentsMin = Vector2.zero;
        [SerializeField]
        private Vector2 cameraExtentsMax = Vector2.zero;
        [SerializeField]
        private Vector3 cameraOffsetFromPlayer = Vector2.zero;
        [SerializeField]
        private float cameraTrackingSmooth = 0.3f;
        /// <summary>
        /// Side length of the square grid; the grid holds mapSizeInTiles squared tiles.
        /// </summary>
        [SerializeField]
        private int mapSizeInTiles = 16;
        [SerializeField]
        private float heightNoiseScale = 1f;
        [SerializeField]
        private float rotationVariation = 5;
        /// <summary>
        /// Time allowed for the tile usability animation before levelAnimPlaying is cleared.
        /// </summary>
        [SerializeField, Range(0f, 2f)]
        private float floorTileAnimDuration = 1;

        /// <summary>
        /// Row-major grid: the tile at column x and row y is at index y * mapSizeInTiles + x,
        /// matching the build order in GenerateTileMap.
        /// </summary>
        private List<TempleTile> tiles = new List<TempleTile>();
        /// <summary>
        /// Reused buffer that FindNearTiles clears and refills on every trial.
        /// </summary>
        private List<TempleTile> nearTiles = new List<TempleTile>();
        /// <summary>
        /// Items placed for the current trial; they are billboarded every LateUpdate and toggled by
        /// OnSetTrialItemsVisible.
        /// </summary>
        private List<TempleTrialObject> trialSymbols = new List<TempleTrialObject>();
        /// <summary>
        /// Id of the running light fade tween, or -1 when no fade is running.
        /// </summary>
        private int lightTweenID = -1;

        public List<TempleTrialObject> TrialSymbols { get { return trialSymbols; } }

        [Header("TempleGame")]
        [SerializeField]
        private TempleGameTheme[] themes = null;
        private TempleGameTheme theme = null;

        [SerializeField]
        private Transform playerWrapper = null;
        private Animator avatarAnimator = null;
        private AvatarAnimationAdjuster avatarAdjuster = null;

        [SerializeField]
        private AnimationCurve unusableTilesSpread = null;

        [SerializeField]
        private GameObject banner = null;
        [SerializeField]
        private TMP_Text bannerText = null;
        /// <summary>
        /// Handed to the adaptation object in Start.
        /// </summary>
        [SerializeField]
        private AnimationCurve adaptationDistractorCurve = null;

        public GameObject smokePuffPrefab = null;

        [SerializeField]
        private Sprite missingSymbolSprite = null;

        [Header("Avatar Animation")]
        [SerializeField]
        private AnimationCurve playerJumpCurve = null;
        [SerializeField]
        private TempleGameLadder ladder = null;
        [SerializeField]
        private Light torchLight = null;
        [SerializeField]
        private Transform avatarForwardPoint = null;
        private Transform torch;

        [Header("Sounds")]
        [SerializeField]
        private SoundSet jumpSound = null;
        [SerializeField]
        private SoundSet landingSound = null;
        [SerializeField]
        private SoundSet footstepSounds = null;
        [SerializeField]
        private SoundSet tileFallSound = null;
        public AudioClip smokePuffSound = null;

        [Header("Dynamic Light")]
        [SerializeField]
        private Light dynamicLight = null;
        [SerializeField]
        private float lightFadeDelay = 0;
        /// <summary>
        /// Intensity set on the light in the inspector, captured in Start so each flash restarts
        /// from it after a fade to zero.
        /// </summary>
        private float dynamicLightIntensity;

        [Header("Camera")]
        [SerializeField]
        private Camera movingCamera = null;
        /// <summary>
        /// SmoothDamp state; it is zeroed whenever the camera snaps.
        /// </summary>
        private Vector3 cameraVelocity;
        /// <summary>
        /// World point the camera follows. It is moved to the avatar's destination, not the
        /// avatar's current position.
        /// </summary>
        private Vector3 cameraTargetPos;

        [Header("Tiles")]
        [SerializeField]
        private GameObject[] tilePrefabs = null;
        [SerializeField]
        private Transform tileHolder = null;
        [SerializeField, Range(0f, 1f)]
        private float heightVariation = 0.2f;

        [Header("Walls")]
        [SerializeField]
        private MeshRenderer[] wallRenderers = null;

        private AnimatorLookAtTarget avatarIKTarget;
        private TempleGameAdaptation templeAdaptation;

        /// <summary>
        /// Counts down to a turn of the avatar toward the front; a value of zero or less disables
        /// the turn.
        /// </summary>
        private float idleRotationTimer;
        private int currentPlayerX;
        private int currentPlayerY;
        /// <summary>
        /// Previous player tile. FindNearTiles excludes it, so items never appear on the tile the
        /// avatar just left.
        /// </summary>
        private int lastPlayerX;
        private int lastPlayerY;
        private int goalTileX;
        private int goalTileY;
        /// <summary>
        /// Correct answers left before a new goal is chosen.
        /// </summary>
        private int newGoalTimer;
        /// <summary>
        /// Set by Escape during the ending; the ending coroutine checks it after every wait.
        /// </summary>
        private bool abortEndAnimation;
        private bool useTextItems;

        /// <summary>
        /// When the game is launched directly as TempleGame, loads a named level. If that fails, or
        /// another game is launched, builds a fallback level with five trials, text items, neutral
        /// difficulty multipliers and a fixed word list as raw content.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            GameID gameID = LaunchConfig.Instance.gameID;
            if (gameID == GameID.TempleGame)
            {
                level = GameLevels.Instance.GetLevel("Stream 1:Level 43 TP", true);
            }

            if (level == null)
            {
                level = new GameLevel("TempleGame");
                level.settings.adaptationSettings.AddAdaptationParam<string>(TempleGameAdaptation.AdaptationParams.contentFile, "levels/TempleGameContent1.txt");
                level.settings.adaptationSettings.AddAdaptationParam<float>(TempleGameAdaptation.AdaptationParams.difficultyAdvanceMul, 1f);
                level.settings.adaptationSettings.AddAdaptationParam<float>(TempleGameAdaptation.AdaptationParams.globalDifficultyAdvanceMul, 1f);
                level.settings.adaptationSettings.trialCount = 5;
                level.settings.itemSettings.allowChangeItemCase = true;
                level.settings.moduleSettings.AddModuleParam<bool>(ModuleParams.useTextItems, true);
                level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

                string[] words = { "worm", "apple", "umbrella", "ball", "sun", "hammer", "tree", "butterfly", "bat",
                    "bird", "bee", "shovel", "crown", "flower", "octopus", "lizard", "snail", "car" };
                foreach (string word in words)
                {
                    level.contentRawData.Add(word);
                }
            }

            return level;
        }

        /// <summary>
        /// The order of these calls matters. The avatar adjuster must be found before
        /// RandomPlayerPosition uses it, and the tiles must exist before the theme is applied and
        /// positions are picked. The goal is placed after the player because its distance is
        /// measured from the player tile.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            useTextItems = GetModuleParam<bool>(ModuleParams.useTextItems, useTextItems);

            playerWrapper.gameObject.SetActive(true);

            // The cast assumes the level uses TempleGameAdaptation; any other adaptation leaves
            // templeAdaptation null and the next line throws.
            templeAdaptation = this.adaptation as TempleGameAdaptation;
            templeAdaptation.DistractorCurve = adaptationDistractorCurve;

            SetBannerVisible(false);

            // Hiding first means the light's inspector intensity is captured before any tween has
            // dimmed it.
            HideDynamicLight();
            dynamicLightIntensity = dynamicLight.intensity;

            avatarAdjuster = playerWrapper.GetComponentInChildren<AvatarAnimationAdjuster>();
            avatarAnimator = playerWrapper.GetComponentInChildren<Animator>();
            // The look-at/IK component is added at runtime. The left hand follows a scene marker
            // whose name depends on the avatar model, so the hand holds the torch.
            avatarIKTarget = avatarAnimator.gameObject.AddComponent<AnimatorLookAtTarget>();
            avatarIKTarget.animator = avatarAnimator;
            avatarIKTarget.lookAtTarget = null;
            avatarIKTarget.lookAtHeadWeight = 0.75f;
            avatarIKTarget.leftHandIKTarget = GameObject.Find(playerAvatar.IsNewAvatarModel ? "Torch IK Target NewAvatar" : "Torch IK Target").transform;
            avatarIKTarget.leftHandIKWeight = 0.75f;

            torch = playerAvatar.GetEquippedVisibleItem(AvatarSlot.leftHandItem).transform;

            GenerateTileMap();
            theme = themes[UnityEngine.Random.Range(0, themes.Length)];
            ApplyTheme(theme);
            RandomPlayerPosition();
            RandomGoalPosition();

            StartCoroutine(AnimateFloorTiles());

            // Tile usability is animated first; the level instructions start 0.2 s later.
            PlayLevelInstructionsAndStartTrial(delay: 0.2f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            HideDynamicLight();
        }

        /// <summary>
        /// Re-rolls tile usability around the player and keeps levelAnimPlaying true for
        /// floorTileAnimDuration. When the level has already ended it leaves early, and the flag
        /// stays set.
        /// </summary>
        internal IEnumerator AnimateFloorTiles(float delay = 0f)
        {
            levelAnimPlaying = true;
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            if (levelEnded) yield break;

            MakeSomeTilesUnusable(true, false);

            yield return new WaitForSeconds(floorTileAnimDuration);
            levelAnimPlaying = false;
        }

        /// <summary>
        /// Assigns shuffled trial items to the nearest visible usable tiles, in sort order. The
        /// first target may then be swapped onto the tile nearest the goal. The method builds the
        /// hint from the first target placed and the remaining placed items, and returns the full
        /// shuffled list even when some items found no tile.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            // Shuffle trial to get random placement of symbols
            List<TrialItem> trial = new List<TrialItem>(activeTrial.Items);
            trial.Shuffle();

            // Take only usable tiles near the player.
            trialSymbols.Clear();

            int hintTileX = -1;
            int hintTileY = -1;

            List<TMP_Text> allItemTexts = null;
            if (useTextItems)
            {
                allItemTexts = new List<TMP_Text>();
            }

            // With more than four items the sort favours tiles to the side of the player over
            // tiles in front of or behind, which keeps a large set wider than deep.
            FindNearTiles(currentPlayerX, currentPlayerY, ref nearTiles, 4, true, true, trial.Count > 4);

            if (nearTiles.Count > 0)
            {
                // Only as many items as there are tiles get placed; the rest are reported below.
                int itemCount = Mathf.Min(trial.Count, nearTiles.Count);

                // Put distracting symbols closer to the goal.
                if (UnityEngine.Random.value < 0.8f)
                {
                    Vector3 targetPos = GetWorldPosForTile(goalTileX, goalTileY);
                    // IndexOf returns -1 when firstTarget is not in the list, and the swap below
                    // would then throw; the code relies on the active trial containing its first
                    // target.
                    int originalTargetIndex = trial.IndexOf(activeTrial.firstTarget);
                    float targetDist = Mathf.Infinity;
                    int newTargetIndex = 0;

                    for (int i = 0; i < itemCount; ++i)
                    {
                        // The distance ignores height, so tiles sunk by different noise amounts
                        // compare by grid position only.
                        Vector3 d = nearTiles[i].OriginalPos - targetPos;
                        d.y = 0f;
                        float sqrDist = d.sqrMagnitude;
                        if (sqrDist < targetDist)
                        {
                            targetDist = sqrDist;
                            newTargetIndex = i;
                        }
                    }

                    if (originalTargetIndex != newTargetIndex && UnityEngine.Random.value < 0.9f)
                    {
                        TrialItem ti = trial[newTargetIndex];
                        trial[newTargetIndex] = trial[originalTargetIndex];
                        trial[originalTargetIndex] = ti;
                        // Visible only in the scene view, for two seconds.
                        Debug.DrawLine(targetPos, nearTiles[newTargetIndex].OriginalPos, Color.red, 2f);
                    }
                }

                for (int i = 0; i < itemCount; ++i)
                {
                    var item = trial[i];
                    Sprite sprite = ResourceList.Instance.GetSprite(item.Image);
                    TempleTile tile = nearTiles[i];

                    if (sprite == null)
                    {
                        Debug.LogWarning("Did't find sprite for symbol "+item);
                        sprite = missingSymbolSprite;
                    }

                    TempleTrialObject trialObject = trialItemFactory.CreateItem(item) as TempleTrialObject;
                    trialObject.Item = item;
                    trialObject.AddClickHandler(ItemClicked);
                    trialObject.SetSymbol(sprite, this);
                    trialObject.Tile = tile;
                    trialObject.TextEnabled = useTextItems;

                    // In text mode the symbol is hidden and the nominative word form is shown
                    // instead; every text is collected so the texts can be sized together below.
                    if (useTextItems)
                    {
                        trialObject.text.text = templeAdaptation.GetItemWordForms(item.name)[WordForm.Nominative];
                        allItemTexts.Add(trialObject.text);
                        trialObject.ShowSymbol = false;
                    }

                    tile.Item = trialObject;
                    trialSymbols.Add(trialObject);

                    // Remembers the grid cell of the first target only; FormatHintText uses it to
                    // choose the walk or jump wording.
                    if (item.isTarget && hintTileX < 0)
                    {
                        GetTileForWorldPos(tile.OriginalPos, out hintTileX, out hintTileY);
                    }
                }

                if (nearTiles.Count < trial.Count)
                {
                    Debug.LogError("Didn't find usable tiles for all trial items: " + nearTiles.Count + " vs " + trial.Count + "!");
                }
            }
            else
            {
                Debug.LogError("Didn't find any usable tiles near player, pos: " + currentPlayerX + "," + currentPlayerY);
            }

            TrialItem currentTarget = null;
            List<TrialItem> distractors = new List<TrialItem>();

            // Only the first target becomes currentTarget. Any further targets are passed on as
            // distractors together with the real distractors.
            foreach (TempleTrialObject ts in trialSymbols)
            {
                if (ts.Item.isTarget && currentTarget == null)
                {
                    currentTarget = ts.Item;
                }
                else
                {
                    distractors.Add(ts.Item);
                }
            }

            if (useTextItems)
            {
                // Normalises all item texts as one group, so words of different lengths get a
                // shared size.
                ItemTextResizer.NormalizeTextSizeTMP(allItemTexts, true);
            }

            string hintText = templeAdaptation.GetCurrentHintText(currentTarget, distractors);
            FormatHintText(hintTileX, hintTileY, ref hintText);
            bannerText.text = hintText;
            SetBannerVisible(true);

            return trial;
        }

        /// <summary>
        /// Puts the player on a random tile. Current and last position are set equal, so the first
        /// near-tile search excludes only the player's own cell. The camera snaps so the first
        /// frame needs no long glide.
        /// </summary>
        [ContextMenu("Randomize Player Position")]
        private void RandomPlayerPosition()
        {
            currentPlayerX = lastPlayerX = UnityEngine.Random.Range(0, mapSizeInTiles);
            currentPlayerY = lastPlayerY = UnityEngine.Random.Range(0, mapSizeInTiles);
            playerWrapper.position = GetWorldPosForTile(currentPlayerX, currentPlayerY, playerWrapper.position.y);
            avatarAdjuster.targetPosition = playerWrapper.position;
            cameraTargetPos = playerWrapper.position;
            UpdateCamera(false);
        }

        /// <summary>
        /// Draws goals until the goal is at least round(mapSizeInTiles * 0.4) tiles away in
        /// straight-line distance. For a 16 grid that is round(6.4) = 6, so the squared minimum is
        /// 36. After 100 failed draws the last one is kept anyway.
        /// </summary>
        private void RandomGoalPosition()
        {
            int retry = 0;
            int distSq = 0;
            int minDistSq = Mathf.RoundToInt(mapSizeInTiles * 0.4f);
            minDistSq *= minDistSq;

            do
            {
                goalTileX = UnityEngine.Random.Range(0, mapSizeInTiles);
                goalTileY = UnityEngine.Random.Range(0, mapSizeInTiles);

                int dx = currentPlayerX - goalTileX;
                int dy = currentPlayerY - goalTileY;
                distSq = dx * dx + dy * dy;
            }
            while (++retry < 100 && distSq < minDistSq);

            // The upper bound is exclusive for ints, hence the +1. The result is 2, 3 or 4.
            newGoalTimer = UnityEngine.Random.Range(NEW_GOAL_BETWEEN_TRIALS_MIN, NEW_GOAL_BETWEEN_TRIALS_MAX + 1);
        }

        /// <summary>
        /// Hiding takes effect at once, while showing goes through a one-frame coroutine.
        /// </summary>
        public void SetBannerVisible(bool visible)
        {
            if (!visible)
            {
                banner.SetActive(false);
                return;
            }

            StartCoroutine(ActivateBannerRoutine());
        }

        /// <summary>
        /// Needs a CanvasGroup on the banner. The banner is active but transparent for one frame,
        /// then made opaque.
        /// </summary>
        private IEnumerator ActivateBannerRoutine()
        {
            banner.SetActive(true);

            // Make visibility changes one frame later to avoid ui position to be applied incorrectly from
            // layout group.

            CanvasGroup canvasGroup = banner.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;

            yield return null;

            canvasGroup.alpha = 1;
        }

        protected override void Update()
        {
            base.Update();

            // Escape only has an effect once the level has ended. It also clears levelAnimPlaying
            // so the rest of the game is not left waiting.
            if (GInput.GetKeyDown(KeyCode.Escape) && levelEnded)
            {
                abortEndAnimation = true;
                levelAnimPlaying = false;
            }

            // The idle countdown pauses while any level or trial animation plays. When it runs
            // out, the avatar faces a point half a unit up and one unit toward negative z.
            if (idleRotationTimer > 0 && !levelAnimPlaying && !trialBehaviour.trialAnimPlaying)
            {
                idleRotationTimer -= Time.deltaTime;
                if (idleRotationTimer <= 0)
                {
                    FacePlayer(playerWrapper.position + new Vector3(0, 0.5f, -1));
                }
            }

            // Tiles are advanced manually every frame from here.
            foreach (TempleTile tile in tiles)
            {
                tile.UpdateTile();
            }
        }

        /// <summary>
        /// Runs after Update so the camera and billboards react to positions already changed this
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            UpdateCamera();

            Transform camTransform = movingCamera.transform;

            foreach (TempleTrialObject to in trialSymbols)
            {
                to.UpdateBillboard(camTransform);
            }
        }

        /// <summary>
        /// Adds the offset, clamps x and z to the configured extents and then either damps toward
        /// the result or jumps straight to it. Jumping resets the velocity so the next damped move
        /// starts from rest.
        /// </summary>
        private void UpdateCamera(bool smoothly = true)
        {
            Transform camTransform = movingCamera.transform;
            Vector3 targetPos = cameraTargetPos + cameraOffsetFromPlayer;
            targetPos.x = Mathf.Clamp(targetPos.x, cameraExtentsMin.x, cameraExtentsMax.x);
            targetPos.z = Mathf.Clamp(targetPos.z, cameraExtentsMin.y, cameraExtentsMax.y);

            if (smoothly)
            {
                camTransform.position = Vector3.SmoothDamp(camTransform.position, targetPos, ref cameraVelocity, cameraTrackingSmooth);
            }
            else
            {
                cameraVelocity = Vector3.zero;
                camTransform.position = targetPos;
            }
        }

        /// <summary>
        /// Walks a square spiral outward from the given tile until a step leaves the search radius.
        /// It collects tiles that exist, are usable if required, and project inside the central 80%
        /// of the moving camera's view. It skips the last player tile and cells in the same column
        /// with a greater Y. Results are optionally ordered by a weighted distance.
        /// </summary>
        private void FindNearTiles(int tileX, int tileY, ref List<TempleTile> nearTiles, int searchRadius, bool sortByDistance = true, bool includeOnlyUsableTiles = true, bool preferHorizontalLayout = true)
        {
            nearTiles.Clear();

            // A start tile off the grid yields an empty list.
            if (tileX < 0 || tileX >= mapSizeInTiles || tileY < 0 || tileY >= mapSizeInTiles)
            {
                return;
            }

            MapBorders borders = MapBorders.NONE;

            // Step as spiral around the given tile.
            int stepDirX = 1;
            int stepDirY = 0;
            int distMul = 1;
            int currentX = tileX;
            int currentY = tileY;
            int step = 0;
            int tryCount = 0;

            while (true)
            {
                currentX += stepDirX;
                currentY += stepDirY;
                ++tryCount;

                if (Mathf.Abs(currentX-tileX) > searchRadius || Mathf.Abs(currentY-tileY) > searchRadius)
                {
                    break;
                }

                TempleTile tile = GetTile(currentX, currentY);

                // Turning rotates the step direction 90 degrees, (dx, dy) to (-dy, dx). The leg
                // length grows after every second turn, giving legs of 1, 1, 2, 2, 3, 3… From
                // (0,0) the path runs (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1)… With
                // radius 4 the first out-of-range step is (5,-4), so every cell of the 9x9 square
                // except the centre is visited.
                if (++step == distMul)
                {
                    step = 0;
                    int tmpDir = stepDirX;
                    stepDirX = -stepDirY;
                    stepDirY = tmpDir;
                    if (stepDirY == 0)
                    {
                        ++distMul;
                    }
                }

                // Check map borders and stop search if with borders found
                if (currentX < 0)
                {
                    borders |= MapBorders.LEFT;
                }
                else if (currentX >= mapSizeInTiles)
                {
                    borders |= MapBorders.RIGHT;
                }
                if (currentY < 0)
                {
                    borders |= MapBorders.DOWN;
                }
                else if (currentY >= mapSizeInTiles)
                {
                    borders |= MapBorders.UP;
                }

                // The spiral has covered a full square; once it has stepped past all four grid
                // edges, that square contains the whole map, so every later step is off the grid.
                if ((borders & MapBorders.ALL) == MapBorders.ALL)
                {
                    // All borders around player found, stop search.
                    break;
                }

                // Don't use target tile
                if (currentX == tileX && currentY == tileY)
                {
                    continue;
                }

                // Don't use last player tile
                if (currentX == lastPlayerX && currentY == lastPlayerY)
                {
                    continue;
                }

                // Don't use tiles above
                if (currentX == tileX && currentY > tileY)
                {
                    continue;
                }

                // Check found tile info & validity
                if (tile != null && (!includeOnlyUsableTiles || tile.Usable))
                {
                    Vector3 tilePos = tile.transform.position;
                    // The projected point is 0.6 above the tile, roughly where the item sits, so
                    // the item rather than the tile base must be in view.
                    Vector2 pos = movingCamera.WorldToViewportPoint(tilePos+new Vector3(0f, 0.6f, 0f));
                    if (pos.x >= 0.1f && pos.x <= 0.9f && pos.y >= 0.1f && pos.y <= 0.9f)
                    {
                        // Tile in view, add to near tiles
                        nearTiles.Add(tile);
                    }
                }
            }

            if (sortByDistance)
            {
                // Shuffling first randomises the order of tiles with equal distance.
                nearTiles.Shuffle();
                float verticalPenalty = preferHorizontalLayout ? 1.5f : 1f;
                nearTiles.Sort((a, b) =>
                {
                    int xa, ya;
                    GetTileForWorldPos(a.transform.position, out xa, out ya);
                    int xb, yb;
                    GetTileForWorldPos(b.transform.position, out xb, out yb);
                    // Chebyshev distance with the Y term scaled. With the 1.5 penalty, a tile 2
                    // columns away scores 2, a tile 2 rows away scores 3, and a diagonal neighbour
                    // scores 1.5, so side tiles come first.
                    float da = Mathf.Max(Mathf.Abs(xa - tileX), Mathf.Abs(ya - tileY) * verticalPenalty);
                    float db = Mathf.Max(Mathf.Abs(xb - tileX), Mathf.Abs(yb - tileY) * verticalPenalty);
                    return da.CompareTo(db);
                });
            }
        }

        /// <summary>
        /// Also on the context menu, so existing children are removed with DestroyImmediate before
        /// rebuilding.
        /// </summary>
        [ContextMenu("Rebuild Tilemap")]
        private void GenerateTileMap()
        {
            tiles.Clear();

            for (int i = tileHolder.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(tileHolder.GetChild(i).gameObject);
            }

            // Random integer offsets into the noise field, so each build gets a different height
            // pattern.
            float startX = UnityEngine.Random.Range(-10, 10);
            float startY = UnityEngine.Random.Range(-10, 10);
            // Integer division before the float conversion: a 16 grid starts at -8 and an odd 15
            // grid at -7, which matches GetWorldPosForTile.
            float y = -mapSizeInTiles / 2;

            for (int row = 0; row < mapSizeInTiles; row++)
            {
                float x = -mapSizeInTiles / 2;

                for (int col = 0; col < mapSizeInTiles; col++)
                {
                    GameObject tileObj = Instantiate(GetTilePrefab());
                    TempleTile tile = tileObj.GetComponent<TempleTile>();

                    tileObj.name = string.Format("Tile_{0},{1}", col, row);

                    // Perlin noise gives about 0..1, so tiles sink by up to heightVariation below
                    // zero; TileHeight stores the same offset.
                    float heightForTile = Mathf.PerlinNoise(startX + x * heightNoiseScale, startY + y * heightNoiseScale);
                    float tileHeight = heightVariation * heightForTile;

                    tileObj.transform.position = new Vector3(x, -tileHeight, y);
                    tile.TileHeight = -tileHeight;
                    tileObj.transform.SetParent(tileHolder, true);

                    // The mesh is turned by a random quarter turn, and the whole tile by a small
                    // random yaw, to break up repetition.
                    tile.tileMesh.localEulerAngles = new Vector3(0, 90 * UnityEngine.Random.Range(0, 4), 0);
                    if (rotationVariation > 0)
                    {
                        tileObj.transform.eulerAngles = new Vector3(0, UnityEngine.Random.Range(-rotationVariation, rotationVariation), 0);
                    }

                    tile.Usable = true;
                    tiles.Add(tile);

                    ++x;
                }
                ++y;
            }
        }

        /// <summary>
        /// Sets the usable flag and animation delay on every tile. Without avoidNearPlayer about
        /// 80% of tiles stay usable, with no delay. With it, the chance of a tile becoming unusable
        /// comes from the spread curve of its squared distance divided by the grid size: on a 16
        /// grid a tile 3 away gives 9/16 = 0.5625, and anything 4 or more away clamps to 1. When
        /// only near tiles should stay usable, a tile is kept only where the curve gives below 0.1.
        /// </summary>
        private void MakeSomeTilesUnusable(bool avoidNearPlayer = false, bool usableOnlyNearPlayer = false)
        {
            Vector3 playerPos = GetWorldPosForTile(currentPlayerX, currentPlayerY, 0);

            foreach (TempleTile tile in tiles)
            {
                if (avoidNearPlayer)
                {
                    float t;
                    Vector3 d = tile.transform.position - playerPos;
                    d.y = 0;
                    t = Mathf.Clamp01(d.sqrMagnitude / mapSizeInTiles);
                    t = unusableTilesSpread.Evaluate(t);
                    if (usableOnlyNearPlayer)
                    {
                        tile.Usable = t < 0.1f;
                    }
                    else
                    {
                        tile.Usable = UnityEngine.Random.value >= t;
                    }

                    t = d.magnitude;
                    // Delay grows by 0.1 s per unit of distance plus up to 0.05 s of jitter, so
                    // tiles animate in a ring spreading out from the player; a tile 5 units away
                    // starts after 0.5 to 0.55 s.
                    tile.AnimationDelay = t * 0.1f + UnityEngine.Random.value * 0.05f;
                }
                else
                {
                    tile.Usable = UnityEngine.Random.value > 0.2f;
                    tile.AnimationDelay = 0;
                }
            }

            // The player's own tile always stays usable and animates at once, so the avatar never
            // stands on a removed tile.
            TempleTile currentTile = GetTile(currentPlayerX, currentPlayerY);
            if (currentTile != null)
            {
                currentTile.Usable = true;
                currentTile.AnimationDelay = 0;
            }
        }

        /// <summary>
        /// Clicks can come from a child object, so the sender is replaced by the owning trial
        /// object before the shared item behaviour handles the event.
        /// </summary>
        private void ItemClicked(MouseClickedEvent e)
        {
            TempleTrialObject to = (e.sender.GetComponentInParent<TempleTrialObject>());
            e.sender = to.gameObject;
            itemBehaviour.ItemClicked(e);
        }

        public void PlayCorrectAnswerAnim(TempleTrialObject item, Vector3 targetPos)
        {
            StartCoroutine(CorrectAnswerAnimRoutine(item, targetPos));
        }

        /// <summary>
        /// Flashes the correct colour at the chosen tile, moves the player's grid position there
        /// and either walks or jumps. It counts down the goal timer, then waits for the tile
        /// re-roll before clearing levelAnimPlaying and restarting the idle turn.
        /// </summary>
        private IEnumerator CorrectAnswerAnimRoutine(TempleTrialObject item, Vector3 targetPos)
        {
            FacePlayer(targetPos + new Vector3(0f, 0.5f, 0f));
            ShowDynamicLightAt(targetPos + new Vector3(0f, 0.5f, 0f), lightColorCorrect, lightFadeDuration, lightFadeDelay);

            levelAnimPlaying = true;
            yield return new WaitForSeconds(0.5f);

            int tx, ty;
            GetTileForWorldPos(targetPos, out tx, out ty);
            // Uses squared tile distance. From (5,5), a target at (6,6) gives 2 and is walked to,
            // while (7,5) gives 4 and is jumped to.
            bool shouldJump = IsJumpRequired(currentPlayerX, currentPlayerY, tx, ty);

            // Change current player tile AFTER checking does player need to jump.
            lastPlayerX = currentPlayerX;
            lastPlayerY = currentPlayerY;
            GetTileForWorldPos(targetPos, out currentPlayerX, out currentPlayerY);

            avatarAdjuster.targetPosition = new Vector3(targetPos.x, playerWrapper.position.y, targetPos.z);
            cameraTargetPos = avatarAdjuster.targetPosition;

            yield return new WaitForSeconds(0.3f);

            if (shouldJump)
            {
                // Player jumps to new tile
                Vector3 jumpTargetPos = avatarAdjuster.targetPosition;

                avatarAnimator.SetTrigger(TRIGGER_JUMP);
                // The adjuster is disabled during the jump so it doesn't fight the position tween;
                // the tween moves x and z linearly, and the loop below overwrites y each frame
                // from the jump curve.
                avatarAdjuster.enabled = false;

                int tweenID = GoKitLite.instance.positionTo(playerWrapper, jumpDuration, jumpTargetPos)
                    .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
                    .getId();

                SoundEngine.Instance.Play(jumpSound, 1f, UnityEngine.Random.Range(0.9f, 1.1f));

                float timer = 0f;
                float origY = avatarAdjuster.targetPosition.y;
                while (GoKitLite.instance.isTweenActive(tweenID))
                {
                    float h = playerJumpCurve.Evaluate(Mathf.Clamp01(timer / jumpDuration)) * jumpHeight;
                    Vector3 pos = playerWrapper.position;
                    playerWrapper.position = new Vector3(pos.x, origY + h, pos.z);
                    timer += Time.deltaTime;
                    yield return null;
                }

                // Snaps to the exact end point once the tween finishes, then hands control back to
                // the adjuster.
                playerWrapper.position = jumpTargetPos;
                avatarAdjuster.enabled = true;

                SoundEngine.Instance.Play(landingSound, 1f, UnityEngine.Random.Range(0.9f, 1.1f));

                EventScheduler.Instance.ScheduleEvent(() => {
                    // The sound engine may already be gone when the delayed event fires, for
                    // example after the scene unloads.
                    if (SoundEngine.HasInstance)
                    {
                        SoundEngine.Instance.Play(footstepSounds, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
                    }
                },
                    0.15f);
            }
            else
            {
                // No jump needed, wait for the same duration anyway.
                yield return new WaitForSeconds(jumpDuration);
            }

            // Post-decrement, so a timer of 2 keeps the goal for two correct answers and picks a
            // new goal on the third (2, 1, 0 → fires); the new goal also redraws the timer.
            if (newGoalTimer-- <= 0)
            {
                // Time for new random goal
                RandomGoalPosition();
            }

            // Wait a bit and animate tiles
            yield return StartCoroutine(AnimateFloorTiles(0.5f));

            // Animation ended
            levelAnimPlaying = false;
            idleRotationTimer = idleRotationDelay;
        }

        public void PlayWrongAnswerAnim(TempleTrialObject item, Vector3 targetPos, TempleTile tile)
        {
            StartCoroutine(WrongAnswerAnimRoutine(item, targetPos, tile));
        }

        /// <summary>
        /// Marks the trial animation as playing so the idle turn stays paused. It flashes the wrong
        /// colour, steps the avatar toward the clicked tile, disables that tile, plays the
        /// wrong-answer animation while the avatar backs up to its own tile, then waits the default
        /// wrong-answer delay plus one second.
        /// </summary>
        private IEnumerator WrongAnswerAnimRoutine(TempleTrialObject item, Vector3 targetPos, TempleTile tile)
        {
            trialBehaviour.trialAnimPlaying = true;

            // Avatar look at answer
            FacePlayer(targetPos + new Vector3(0f, 0.5f, 0f));
            ShowDynamicLightAt(targetPos + new Vector3(0f, 0.5f, 0f), lightColorWrong, lightFadeDuration, lightFadeDelay);
            yield return new WaitForSeconds(0.5f);

            // Turn to target pos
            Vector3 currentPos = GetWorldPosForTile(currentPlayerX, currentPlayerY, playerWrapper.position.y);
            avatarAdjuster.targetPosition = new Vector3(targetPos.x, playerWrapper.position.y, targetPos.z);
            yield return new WaitForSeconds(0.35f);

            // Hide current tile & play wrong answer animation
            tile.Usable = false;
            SoundEngine.Instance.Play(tileFallSound, 0.3f, UnityEngine.Random.Range(0.8f, 1f));
            avatarAnimator.SetTrigger(TRIGGER_WRONG_ANSWER);
            avatarAdjuster.targetPosition = currentPos;
            // The avatar backs away still facing the tile instead of turning round.
            avatarAdjuster.AllowRotationWhileMoving = false;

            EventScheduler.Instance.ScheduleEvent(() => {
                if (SoundEngine.HasInstance)
                {
                    SoundEngine.Instance.Play(footstepSounds, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
                }
            },
            0.15f);

            EventScheduler.Instance.ScheduleEvent(() => {
                if (SoundEngine.HasInstance)
                {
                    SoundEngine.Instance.Play(landingSound, 0.8f, UnityEngine.Random.Range(0.9f, 1.1f));
                }
            },
            0.25f);

            // Waiting for animation

            yield return new WaitForSeconds(GameSettings.generalSettings.defaultWaitAfterWrong + 1f);

            // Animation completed
            avatarAdjuster.AllowRotationWhileMoving = true;
            trialBehaviour.trialAnimPlaying = false;
            idleRotationTimer = idleRotationDelay;
        }

        /// <summary>
        /// Each step of the exit waits and then checks abortEndAnimation, so Escape stops the
        /// sequence at the next check. A skipped level plays nothing.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            abortEndAnimation = false;

            if (levelWasSkipped) yield break;

            idleRotationTimer = 0.25f;

            yield return new WaitForSeconds(floorTileAnimDuration);

            if (abortEndAnimation) yield break;

            PlayVictorySequence(playMusic: true, avatarAnimator, animationTriggerName: "Dance", showLevelSummary: false);

            // Select ladder tile, prefer position which leaves avatar on left side
            int ladderX = (currentPlayerX < mapSizeInTiles / 2) ? currentPlayerX + 1 : currentPlayerX - 1;

            var ladderPos = GetWorldPosForTile(ladderX, currentPlayerY);
            ladder.DropLadderAt(ladderPos, ladderX < currentPlayerX ? -15f : 15f);
            // Keeps only tiles where the spread curve is below 0.1 and sends every other tile down
            // to -4.2, leaving a small island around the player.
            MakeSomeTilesUnusable(true, true);

            foreach (TempleTile tile in tiles)
            {
                if (!tile.Usable)
                {
                    tile.TargetY = -4.2f;
                }
            }


            yield return new WaitForSeconds(2.5f);

            if (abortEndAnimation) yield break;

            avatarAnimator.SetBool("Dance", false);

            yield return new WaitForSeconds(0.5f);

            // The head tracks a point in front while the eyes follow the ladder's front attach
            // point; the body turns only through FacePlayer.
            avatarIKTarget.lookAtWeight = 0.75f;
            avatarIKTarget.StartLookingAt(avatarForwardPoint, avatarHeadTrackingSpeed);

            if (abortEndAnimation) yield break;

            FacePlayer(ladderPos);
            FacePlayerAndFollow(ladder.GetAvatarAttachPointFront(playerAvatar), true);

            yield return new WaitForSeconds(0.5f);

            if (abortEndAnimation) yield break;

            avatarIKTarget.StartLookingAt(ladder.GetAvatarAttachPointFront(playerAvatar), avatarHeadTrackingSpeed);

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));

            if (abortEndAnimation) yield break;

            avatarAdjuster.targetPosition = new Vector3(ladderPos.x, playerWrapper.position.y, ladderPos.z);
            // Short idle delay so the avatar turns toward the front soon after reaching the
            // ladder.
            idleRotationTimer = 0.5f;

            yield return new WaitForSeconds(2f);

            if (abortEndAnimation) yield break;

            bool facingRight;
            // Picks the side of the ladder from where its side marker lies relative to the
            // avatar's flattened facing: behind means face -x and climb facing left.
            if (IsBehindTransform(playerAvatar.transform, ladder.ladderSideMarker))
            {
                FacePlayer(ladderPos + new Vector3(-1, 0, 0));
                facingRight = false;
            }
            else
            {
                FacePlayer(ladderPos + new Vector3(1, 0, 0));
                facingRight = true;
            }

            // A negative delay stops later assignments to idleRotationTimer from turning the
            // avatar again.
            idleRotationDelay = -1f;

            DropTorch(ladderX);

            yield return new WaitForSeconds(0.5f);

            if (abortEndAnimation) yield break;

            avatarAdjuster.enabled = false;
            // The left hand is freed because the torch was just dropped.
            avatarIKTarget.leftHandIKTarget = null;

            ladder.AttachAvatar(playerAvatar, avatarAnimator, facingRight);
            ladder.ReelLadderUp(0.1f, 3f);
            PlayerAvatarExpressions.SetCurrentExpression(ExpressionName.Laugh);
            PlayerAvatarExpressions.holdExpression = true;

            yield return new WaitForSeconds(0.1f);

            // The right hand grips the ladder attach point on the side the avatar faces.
            avatarIKTarget.rightHandIKTarget = facingRight ? ladder.GetAvatarAttachPointBack(playerAvatar) : ladder.GetAvatarAttachPointFront(playerAvatar);
            avatarIKTarget.rightHandIKWeight = 1;

            if (abortEndAnimation) yield break;

            var camTransform = Camera.main.transform;
            avatarIKTarget.StartLookingAt(camTransform, avatarHeadTrackingSpeed);
            playerAvatar.GetComponentInChildren<EyeFollower>().lookAt = ladder.transform;

            // Holds the ending open until the ladder stops animating, checking for an abort each
            // frame.
            while (ladder.Animating)
            {
                if (abortEndAnimation) yield break;
                yield return null;
            }
        }

        /// <summary>
        /// Parents the torch and its light to the ladder tile at a fixed local pose, so they stay
        /// with that tile. The light's range shrinks to 70%, and one second later the torch starts
        /// going out.
        /// </summary>
        private void DropTorch(int ladderX)
        {
            torch.parent = GetTile(ladderX, currentPlayerY).transform;
            torch.localPosition = new Vector3(0.2f, 0.15f, -0.2f);
            torch.localEulerAngles = new Vector3(-3, 152, -38);
            torchLight.transform.parent = torch.parent;
            torchLight.range *= 0.7f;

            EventScheduler.Instance.ScheduleEvent(PutOutTorch, 1f);
        }

        /// <summary>
        /// Clears the torch particles at once, then dims the light to 0.1 over 1.5 s after a
        /// further one-second delay, so the light fades from 2 s to 3.5 s after the drop.
        /// </summary>
        private void PutOutTorch()
        {
            foreach (var part in torch.GetComponentsInChildren<ParticleSystem>())
            {
                part.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            FloatTweenProperty tweenProperty = new FloatTweenProperty(torchLight, "intensity", 0.1f);
            GoKitLite.instance.propertyTween(torchLight.transform, tweenProperty, 1.5f)
                .setDelay(1f)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseIn)
                .getId();
        }

        /// <summary>
        /// True when the second transform lies behind the first on the horizontal plane; a point
        /// exactly to the side gives a dot product of 0 and counts as not behind.
        /// </summary>
        private static bool IsBehindTransform(Transform first, Transform second)
        {
            var forwardA = first.TransformDirection(Vector3.forward);
            var directionB = second.position - first.position;

            forwardA.y = 0;
            directionB.y = 0;

            return Vector3.Dot(forwardA, directionB) < 0;
        }

        /// <summary>
        /// Moves the adjuster's facing-target transform itself and points the eyes at the same
        /// fixed position.
        /// </summary>
        private void FacePlayer(Vector3 target)
        {
            playerAvatar.GetComponentInChildren<EyeFollower>().lookAtPosition = target;
            avatarAdjuster.facingTarget.position = target;
        }

        /// <summary>
        /// Eyes follow a moving transform, and the body follows too unless eyesOnly is true.
        /// </summary>
        private void FacePlayerAndFollow(Transform target, bool eyesOnly = false)
        {
            playerAvatar.GetComponentInChildren<EyeFollower>().lookAt = target;
            if (!eyesOnly)
            {
                avatarAdjuster.facingTarget = target;
            }
        }

        private GameObject GetTilePrefab()
        {
            return tilePrefabs[UnityEngine.Random.Range(0, tilePrefabs.Length)];
        }

        /// <summary>
        /// Inverse of GetTileForWorldPos. On a 16 grid, tile (0,0) maps to (-8, height, -8) and
        /// tile (15,15) to (7, height, 7).
        /// </summary>
        private Vector3 GetWorldPosForTile(int tileX, int tileY, float height = 0)
        {
            int adjustInt = mapSizeInTiles / 2;
            return new Vector3(-adjustInt + tileX, height, -adjustInt + tileY);
        }

        /// <summary>
        /// Rounds to the nearest cell, so (-7.6, y, 2.2) on a 16 grid gives (0, 10). The return
        /// value tells whether the cell is on the grid; the outputs are filled in either way.
        /// </summary>
        private bool GetTileForWorldPos(Vector3 pos, out int tileX, out int tileY)
        {
            int adjustInt = mapSizeInTiles / 2;
            tileX = Mathf.RoundToInt(pos.x) + adjustInt;
            tileY = Mathf.RoundToInt(pos.z) + adjustInt;
            return tileX >= 0 && tileX < mapSizeInTiles && tileY >= 0 && tileY < mapSizeInTiles;
        }

        /// <summary>
        /// Returns null for off-grid cells or while the list is not fully built.
        /// </summary>
        private TempleTile GetTile(int tileX, int tileY)
        {
            if (tiles != null && tiles.Count >= mapSizeInTiles * mapSizeInTiles && tileX >= 0 && tileX < mapSizeInTiles && tileY >= 0 && tileY < mapSizeInTiles)
            {
                return tiles[tileY * mapSizeInTiles + tileX];
            }

            return null;
        }

        private static bool IsJumpRequired(int playerX, int playerY, int targetX, int targetY)
        {
            int dx = playerX - targetX;
            int dy = playerY - targetY;
            int distanceSq = dx * dx + dy * dy;
            return distanceSq > MIN_TILE_DISTANCE_FOR_JUMP;
        }

        /// <summary>
        /// Any running fade is stopped first, so only one flash is ever shown. On quality levels
        /// below 2 the light stays hidden; otherwise it restarts at full intensity and fades to
        /// zero with a cubic ease-in after the delay, then deactivates itself.
        /// </summary>
        private void ShowDynamicLightAt(Vector3 pos, Color color, float fadeDuration, float delay = 0)
        {
            HideDynamicLight();

            if (QualitySettings.GetQualityLevel() < 2)
            {
                // No lights on low quality level
                return;
            }

            dynamicLight.gameObject.SetActive(true);
            dynamicLight.transform.position = pos;
            dynamicLight.intensity = dynamicLightIntensity;
            dynamicLight.color = color;

            FloatTweenProperty lightIntensityProperty = new FloatTweenProperty(dynamicLight, "intensity", 0);

            var lightTween = GoKitLite.instance.propertyTween(dynamicLight.transform, lightIntensityProperty, fadeDuration)
                .setDelay(delay)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);
            lightTweenID = lightTween.getId();
            lightTween.setCompletionHandler((transform) =>
                {
                    transform.gameObject.SetActive(false);
                    lightTweenID = -1;
                });
        }

        private void HideDynamicLight()
        {
            // The tween engine may already be destroyed during teardown, as when OnDestroy calls
            // this.
            if (lightTweenID >= 0 && GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(lightTweenID, false);
                lightTweenID = -1;
            }

            if (dynamicLight != null)
            {
                dynamicLight.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resolves the first "(a/b)" group in the hint. The part before the slash is used when the
        /// target tile is next to the player and the part after when a jump is needed. Each part
        /// may list alternatives split by COMMA_SEPARATED, and one is chosen at random. With "Go
        /// (walk,step/jump,leap) to it" and a jump needed, the result is "Go jump to it" or "Go
        /// leap to it". Without a placed target, the first part is used.
        /// </summary>
        private void FormatHintText(int targetX, int targetY, ref string hintText)
        {
            int j0 = hintText.IndexOf('(');
            int j1 = hintText.IndexOf('/', Mathf.Max(0, j0));
            int j2 = hintText.IndexOf(')', Mathf.Max(0, j1));

            // All three markers must appear in order; otherwise the text is left as it is.
            if (j0 >= 0 && j1 > j0 && j2 > j1)
            {
                // Implicit verb parse, select correct version
                bool shouldJump = false;
                if (targetX >= 0 && targetY >= 0)
                {
                    shouldJump = IsJumpRequired(currentPlayerX, currentPlayerY, targetX, targetY);
                }

                string param;
                if (shouldJump)
                {
                    // Jump required, select second part of text in brackets
                    param = hintText.Substring(j1 + 1, j2 - j1 - 1).Trim();
                }
                else
                {
                    // Select first part of text in brackets
                    param = hintText.Substring(j0 + 1, j1 - j0 - 1).Trim();
                }

                string[] paramParts = param.Split(TempleGameAdaptation.COMMA_SEPARATED, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder replacedHintText = new StringBuilder(hintText.Length);
                replacedHintText.Append(hintText.Substring(0, j0));
                replacedHintText.Append(paramParts[UnityEngine.Random.Range(0, paramParts.Length)].Trim());
                replacedHintText.Append(hintText.Substring(j2 + 1));
                hintText = replacedHintText.ToString();
            }
        }

        /// <summary>
        /// Loosens the torch hand's IK before the shared victory animation plays.
        /// </summary>
        public override void PlayVictorySequence(bool playMusic, Animator avatarAnimator = null, string animationTriggerName = "Dance", bool showLevelSummary = true)
        {
            avatarIKTarget.leftHandIKWeight = 0.5f;
            base.PlayVictorySequence(playMusic, avatarAnimator, animationTriggerName, showLevelSummary);
        }

        /// <summary>
        /// Ignores the list passed in and toggles every item of the current trial.
        /// </summary>
        public void OnSetTrialItemsVisible(List<BaseTrialObject> itemObjects, bool visible)
        {
            foreach (TempleTrialObject to in trialSymbols)
            {
                to.IsVisible = visible;
            }
        }

        /// <summary>
        /// Every faded item stops being clickable, but only non-targets play the fade animation and
        /// tween their word's alpha to zero; targets stay visible.
        /// </summary>
        public override void FadeItem(GameObject go, bool destroy, float time, float wait)
        {
            go.SetClickable(false);

            if (!go.GetComponent<TrialObject>().Item.isTarget)
            {
                go.GetComponent<Animator>().SetTrigger(TempleTrialObject.ANIM_FADE);
                TempleTrialObject to = go.GetComponent<TempleTrialObject>();
                if (to != null && to.TextEnabled)
                {
                    GoKitLite.instance.propertyTween(to.text.transform, new FloatTweenProperty(to.text, "alpha", 0), time).setDelay(wait);
                }
            }
        }

        /// <summary>
        /// Switches ambient lighting to trilight mode with the theme colour, then themes the walls
        /// and every tile, so it must run after the tile map exists.
        /// </summary>
        private void ApplyTheme(TempleGameTheme theme)
        {
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientLight = theme.ambientLightColor;

            theme.ApplyWallTheme(wallRenderers);

            foreach (TempleTile tile in tiles)
            {
                theme.ApplyTheme(tile);
            }
        }

        /// <summary>
        /// Bit flags recording which grid edges the spiral search has stepped past.
        /// </summary>
        private enum MapBorders : byte
        {
            NONE = 0,
            UP = 1 << 0,
            DOWN = 1 << 1,
            LEFT = 1 << 2,
            RIGHT = 1 << 3,
            ALL = UP | DOWN | LEFT | RIGHT
        }
    }

}
