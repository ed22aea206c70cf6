/*
 * Abstract base for every block kind: a component under a grid block group that knows its Blocks
 * owner and derives its grid coordinate from its parent group.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// Single square of the ground 
    /// </summary>
    public abstract class Block : MonoBehaviour {
        /// <summary>
        /// Assigned by Blocks.CreateBlock right after spawning; Coordinate and the subclass colours
        /// read it.
        /// </summary>
        public Blocks Ground { get; set; }

        /// <summary>
        /// Gets block's coordinates from BlockGrid
        /// </summary>
        public virtual BlockGrid.Coordinate Coordinate {
            get {
                var coordinate = BlockGrid.Coordinate.zero;
                Transform blockGroup = transform.parent;
                // Throws when the parent transform is not a group registered in the grid.
                if (!Ground.Grid.TryGetCoordinate(blockGroup, out coordinate)) {
                    throw new System.InvalidOperationException(string.Format("Unable to read coordinate for clicked block group {0}", blockGroup));
                }
                return coordinate;
            }
        }

        public abstract Bounds GetBounds();
        public abstract void ResetBlock();
    }
}
