/*
 * Keeps a scrolling window of block groups on a BlockGrid filled around a center coordinate. Each
 * cell gets a pooled background block, and row 0 also gets a ground block from the selected theme.
 * Changing Center runs UpdateBlocks, which fills the smaller min window and removes only groups
 * outside the larger max window, so cells between the two windows survive short moves back and
 * forth. Every block is spawned through CreateBlock, which sets its Ground back-reference, scales
 * it to the grid cell using sizes cached when its pool was made, and then resets it. Avatar must
 * be assigned before Start, because applying the theme passes the dirt colour to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// Manages block groups on BlockGrid.
    /// </summary>
    public class Blocks : MonoBehaviour {
        [SerializeField]
        BlockGrid grid;

        /// <summary>
        /// Set at runtime from the selected theme in ApplyTheme, not from the inspector; null until
        /// the first theme is applied.
        /// </summary>
        Block groundPrefab;
        [SerializeField]
        BackgroundBlock backgroundBlockPrefab;
        [SerializeField]
        ForegroundBlock foregroundBlockPrefab;
        [SerializeField]
        RockBlock rockBlockPrefab;
        [SerializeField]
        ItemBlock itemBlockPrefab;

        /// <summary>
        /// Not set from the inspector, so Start builds the first window around row 0, column 0.
        /// </summary>
        BlockGrid.Coordinate _center = BlockGrid.Coordinate.zero;
        /// <summary>
        /// The min counts size the window that gets filled; the max counts size the window outside
        /// which groups are destroyed, so each max should be at least its min.
        /// </summary>
        [SerializeField]
        int minVerticalBlockCount = 10;
        [SerializeField]
        int minHorizontalBlockCount = 10;
        [SerializeField]
        int maxVerticalBlockCount = 10;
        [SerializeField]
        int maxHorizontalBlockCount = 20;

        int _selectedThemeIndex;
        [SerializeField]
        Theme[] themes;
        [SerializeField]
        Sprite[] blockSprites;
        /// <summary>
        /// Keyed by prefab; filled by InitializeObjectPool and read by CreateBlock, which throws
        /// for a prefab that never passed through it.
        /// </summary>
        Dictionary<Block, Vector3> blockPrefabSizes = new Dictionary<Block, Vector3>();

        public Color BlockColor { get; set; }
        public Color DiggedBlockColor { get; set; }
        public Color ItemBlockColor { get; set; }

        public Sprite[] BlockSprites {
            get {
                return blockSprites;
            }
        }

        public Theme[] Themes {
            get {
                return themes;
            }
        }

        /// <summary>
        /// Wraps by the theme count, e.g. 5 with three themes selects index 2; an empty themes
        /// array makes the modulo throw.
        /// </summary>
        public int SelectedThemeIndex {
            get {
                return _selectedThemeIndex;
            }
            set {
                _selectedThemeIndex = value % themes.Length;
            }
        }

        /// <summary>
        /// Sets the center position of CameraView
        /// </summary>
        public BlockGrid.Coordinate Center {
            get {
                return _center;
            }
            // Assigning an equal coordinate does nothing, so callers can set it every frame
            // without rebuilding the window.
            set {
                if (!_center.Equals(value)) {
                    _center = value;
                    UpdateBlocks();
                }
            }
        }

        /// <summary>
        /// Returns BlockGrid instance of this Blocks.
        /// </summary>
        public BlockGrid Grid {
            get {
                return grid;
            }
        }

        internal DiggingGameAvatar Avatar { get; set; }

        /// <summary>
        /// Makes failing UnityEngine.Assertions checks throw instead of only logging.
        /// </summary>
        static Blocks() {
            Assert.raiseExceptions = true;
        }

        private void Awake() {
            // The background pool is pre-sized for one full min window, since every filled cell
            // holds a background block; the other kinds start with one instance.
            InitializeObjectPool(backgroundBlockPrefab, minHorizontalBlockCount * minVerticalBlockCount);

            InitializeObjectPool(foregroundBlockPrefab, 1);
            InitializeObjectPool(rockBlockPrefab, 1);
            InitializeObjectPool(itemBlockPrefab, 1);
        }

        private void Start() {
            // Start runs after every Awake, so the pools exist before the first theme creates the
            // ground pool and UpdateBlocks spawns into them.
            ApplyTheme(themes[SelectedThemeIndex]);

            UpdateBlocks();
        }

        /// <summary>
        /// Theme colours are read by index: 0 for undug blocks, 1 for dug blocks and 2 for active
        /// item blocks, so each theme needs at least three.
        /// </summary>
        private void ApplyTheme(Theme theme) {
            BlockColor = theme.colors[0];
            DiggedBlockColor = theme.colors[1];
            ItemBlockColor = theme.colors[2];

            Avatar.SetDirtColor(BlockColor);

            // Resetting after the colours are set makes the existing blocks pick up the new
            // colours before the old ground instances are recycled.
            ResetBlocks();

            // Recycle previous ground prefab
            if (groundPrefab != null) {
                ObjectPool.RecycleAll<Block>(groundPrefab);
            }

            // Create pool for new ground prefab
            groundPrefab = theme.groundPrefab.GetComponent<Block>();
            // Ground blocks only appear in row 0, so one row's worth of instances is enough to
            // start the pool.
            InitializeObjectPool(groundPrefab, minHorizontalBlockCount);
        }

        public void ResetBlocks() {
            // Calls ResetBlock on every Block child of every used group; children without a Block
            // component are skipped.
            foreach (BlockGrid.Coordinate cell in grid.UsedCoordinates) {
                Transform group = grid.GetBlockGroup(cell.row, cell.column);

                for (int i = 0; i < group.childCount; i++) {
                    Block child = group.GetChild(i).GetComponent<Block>();
                    if (child != null) {
                        child.ResetBlock();
                    }
                }
            }
        }

        void InitializeObjectPool<T>(T prefab, int poolSize = 0) where T : Block {
            ObjectPool.CreatePool(prefab, poolSize);

            // The size is measured on the prefab itself, so CreateBlock can scale any instance to
            // the grid's cell width.
            blockPrefabSizes[prefab] = prefab.GetBounds().size;
        }

        void UpdateBlocks() {
            // All coordinates that are currently used.
            List<BlockGrid.Coordinate> removedBlocksCoordinates = grid.UsedCoordinates;

            // Coordinates to which we create blocks
            BlockGrid.Coordinate topLeftBlock = TopLeft(Center, minVerticalBlockCount, minHorizontalBlockCount);
            BlockGrid.Coordinate bottomRightBlock = BottomRight(Center, minVerticalBlockCount, minHorizontalBlockCount);

            for (int row = topLeftBlock.row; row <= bottomRightBlock.row; row++) {
                // Check if row is the ground level
                bool isGroundLevel = row == 0;

                for (int column = topLeftBlock.column; column <= bottomRightBlock.column; column++) {
                    Transform blockGroup = grid.AddOrGetBlockGroup(row, column);

                    // Create background block to the block group if is not created yet
                    if (GetBlock<BackgroundBlock>(blockGroup) == null) {
                        CreateBackgroundBlock(blockGroup);

                        // If row is 0, also create ground block
                        if (isGroundLevel) {
                            CreateGroundBlock(blockGroup);
                        }
                    }

                    // Mark this coordinate as used
                    removedBlocksCoordinates.Remove(new BlockGrid.Coordinate(row, column));
                }
            }

            // Delete remaining blocks outside of the viewable container
            if (removedBlocksCoordinates.Count > 0) {
                // With the default 20 max columns and center column 3, groups survive from column
                // -7 to 12, while rows use the same count of 10 as the min window.
                BlockGrid.Coordinate topLeftMaxBlock = TopLeft(Center, maxVerticalBlockCount, maxHorizontalBlockCount);
                BlockGrid.Coordinate bottomRightMaxBlock = BottomRight(Center, maxVerticalBlockCount, maxHorizontalBlockCount);

                foreach (BlockGrid.Coordinate cell in removedBlocksCoordinates) {
                    if (cell.row < topLeftMaxBlock.row || cell.row > bottomRightMaxBlock.row || cell.column < topLeftMaxBlock.column || cell.column > bottomRightMaxBlock.column) {
                        Transform blockGroup = grid.GetBlockGroup(cell.row, cell.column);
                        if (blockGroup == null) {
                            Debug.LogError("Whaaat!!!");
                        }

                        // Destroy and recycle remaining blocks
                        for (int i = blockGroup.childCount - 1; i >= 0; i--) {
                            blockGroup.GetChild(i).Recycle();
                        }

                        // The group is unregistered from the grid before its GameObject is
                        // destroyed.
                        grid.RemoveBlockGroup(blockGroup);

                        Destroy(blockGroup.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns first encountered block from blockGroup.
        /// </summary>
        public T GetBlock<T>(Transform blockGroup) where T : Block {
            // Returns null when blockGroup is null or no child has a T component; GetComponent
            // also matches subclasses, so T = DiggableBlock finds foreground, item or rock blocks.
            T block = default(T);
            if (blockGroup != null) {
                for (int i = 0; i < blockGroup.childCount; i++) {
                    block = blockGroup.GetChild(i).gameObject.GetComponent<T>();

                    if (block != null) {
                        break;
                    }
                }
            }

            return block;
        }

        public T GetBlock<T>(int row, int column) where T : Block {
            return GetBlock<T>(grid.GetBlockGroup(row, column));
        }

        T CreateBlock<T>(Transform blockGroup, T blockPrefab) where T : Block {
            var instance = blockPrefab.Spawn<T>(blockGroup);
            instance.name = blockPrefab.name + " (clone)";

            // Ground must be set before Coordinate is read, because Coordinate looks the parent
            // group up through Ground.Grid.
            instance.Ground = this;
            BlockGrid.Coordinate coordinate = instance.Coordinate;
            instance.name = string.Format("{2} (r: {0}, c: {1})", coordinate.row, coordinate.column, instance.name);

            Vector3 originalSize = Vector3.one;
            if (!blockPrefabSizes.TryGetValue(blockPrefab, out originalSize)) {
                throw new InvalidOperationException(string.Format("Unable to find prefab size for {0}", blockPrefab));
            }
            // The uniform scale comes from the width alone: a cell 0.5 wide and a prefab 2 units
            // wide give a scale of 0.25 on every axis.
            float desiredScale = grid.BlockSize.x / originalSize.x;
            instance.transform.localScale = Vector3.one * desiredScale;
            instance.transform.localPosition = Vector3.zero;

            // ResetBlock runs last, after Ground, scale and position are set, because subclass
            // resets read Ground, for example to copy the background's sprite.
            instance.ResetBlock();

            return instance;
        }

        public ForegroundBlock CreateForegroundBlock(Transform blockGroup) {
            var instance = CreateBlock(blockGroup, foregroundBlockPrefab);
            // Moving one unit along -z puts the block in front of the background at z 0.
            instance.transform.localPosition += Vector3.back;
            instance.name = "Foreground " + instance.name;

            return instance;
        }

        public BackgroundBlock CreateBackgroundBlock(Transform blockGroup) {
            var instance = CreateBlock(blockGroup, backgroundBlockPrefab);
            instance.name = "Background " + instance.name;

            return instance;
        }

        public Block CreateGroundBlock(Transform blockGroup) {
            var instance = CreateBlock(blockGroup, groundPrefab);
            // The ground block sits half a cell above the group's center and one unit in front of
            // it.
            instance.transform.localPosition = new Vector3(0, grid.BlockSize.y * 0.5f, -1);

            return instance;
        }

        public RockBlock CreateRock(Transform blockGroup) {
            var instance = CreateBlock(blockGroup, rockBlockPrefab);
            instance.transform.localPosition += Vector3.back;

            return instance;
        }

        public ItemBlock CreateItemBlock(Transform blockGroup) {
            var instance = CreateBlock(blockGroup, itemBlockPrefab);
            instance.transform.localPosition += Vector3.back;

            return instance;
        }

        static BlockGrid.Coordinate TopLeft(BlockGrid.Coordinate center, int rowCount, int columnCount) {
            // Rows are clamped at 0, so the window never extends above the ground row; columns can
            // go negative.
            int row = Mathf.Max(0, center.row - rowCount / 2);

            int column = center.column - columnCount / 2;

            return new BlockGrid.Coordinate(row, column);
        }

        static BlockGrid.Coordinate BottomRight(BlockGrid.Coordinate center, int rowCount, int columnCount) {
            // When the top is clamped, this negative offset pushes the bottom down by the same
            // amount to keep the row count: center row 2 with 10 rows gives an offset of -3 and
            // rows 0 to 9.
            int above0Offset = Mathf.Min(0, center.row - rowCount / 2);
            // Subtracting 1 for an even count gives exactly rowCount rows: 10 rows around row 5
            // give 0 to 9, while 11 rows give 0 to 10.
            int row = center.row + (rowCount / 2) - ((rowCount + 1) & 1) - above0Offset;

            int column = center.column + (columnCount / 2) - ((columnCount + 1) & 1);

            return new BlockGrid.Coordinate(row, column);
        }

        /// <summary>
        /// Colors and materials for a specific theme
        /// </summary>
        [Serializable]
        public class Theme {
            /// <summary>
            /// The colours must be in the order ApplyTheme reads them.
            /// </summary>
            public GameObject groundPrefab;
            public Color[] colors;
        }
    }
}
