/*
 * Stores a box relative to the pawn for overlap checks: LocalBounds returns it as set, while
 * WorldBounds adds only the transform's position, with no rotation or scale. A pawn at (2,0,0)
 * with center (0,1,0) and size (1,2,0) gets world center (2,1,0) and keeps that size.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Specifies a bounding area for pawns, used also for collision resolution between pawns
    /// </summary>
    public class MapPawnBounds : MonoBehaviour
    {
        [SerializeField]
        private Bounds m_bounds;

        public Vector3 Center
        {
            get { return m_bounds.center; }
            set { m_bounds.center = value; }
        }

        public Vector3 Size
        {
            get { return m_bounds.size; }
            set { m_bounds.size = value; }
        }

        public Bounds LocalBounds
        {
            get
            {
                return this.m_bounds;
            }
        }

        public Bounds WorldBounds
        {
            get
            {
                return new Bounds(this.transform.position + m_bounds.center, m_bounds.size);
            }
        }
    }
}
