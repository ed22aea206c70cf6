/*
 * Base for every pawn on the map. It reaches its grid cell through the required GridPositioner and
 * its size through a MapPawnBounds on the same object. It also defines where the player stands
 * relative to the pawn as an offset. Subclasses supply alpha and the data to save, and can hook
 * Activate and CreateJoint, which factories call after placing the pawn.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
    [System.Serializable]
    [RequireComponent(typeof(GridPositioner))]
    public abstract class MapPawn : MonoBehaviour
    {
        /// <summary>
        /// If this is non-zero, player will spawn specified number of grid cells away from the pawn
        /// WARNING: Not serialized
        /// </summary>
        [SerializeField]
        private MapScreenGrid.Coordinate m_playersOffset = new MapScreenGrid.Coordinate(0, -1);

        private GridPositioner m_positioner;
        private MapLevelProgress m_level;
        protected MapPawnBounds m_pawnBounds;

        public abstract float Alpha { get; set; }

        public abstract MapLevelProgress.Pawn GetProgressData();

        public MapScreenGrid.Coordinate PlayersPosition
        {
            get { return this.Positioner.GetPosition() + m_playersOffset; }
            // The setter stores the difference, so the player spot moves with the pawn; a pawn at
            // (2,5) given (2,3) keeps offset (0,-2).
            set { this.m_playersOffset = (value - this.Positioner.GetPosition()); }
        }

        public GridPositioner Positioner
        {
            get
            {
                // Fetched on first use and cached.
                if (m_positioner == null)
                {
                    m_positioner = GetComponent<GridPositioner>();
                }
                return m_positioner;
            }
            set { m_positioner = value; }
        }

        public MapLevelProgress Level
        {
            get { return this.m_level; }
            set { this.m_level = value; }
        }

        public virtual MapPawnBounds PawnBounds
        {
            get
            {
                // Refresh the bounds
                if (m_pawnBounds == null)
                {
                    m_pawnBounds = GetComponent<MapPawnBounds>();
                }
                return m_pawnBounds;
            }
        }

        public bool Weakened { get; set; }

        public virtual bool ShouldSave
        {
            get {
                return true;
            }
        }

        public virtual Bounds GetPawnBoundsOnGrid(MapScreenGrid grid)
        {
            return this.GetPawnBoundsOnGrid(grid, this.Positioner.GetPosition());
        }

        public virtual Bounds GetPawnBoundsOnGrid(MapScreenGrid grid, MapScreenGrid.Coordinate coordinates)
        {
            // Needs a MapPawnBounds on the same object; local center (0,0.5,0) on a cell at world
            // (3,1,0) gives center (3,1.5,0).
            Bounds bounds = this.PawnBounds.LocalBounds;
            Vector3 position = grid.GetWorldPositionOnCoordinates(coordinates);
            bounds.center += position;
            return bounds;
        }

        public virtual void Activate()
        {

        }

        public virtual void CreateJoint()
        {

        }
    }
}
