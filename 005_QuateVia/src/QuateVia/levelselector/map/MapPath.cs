/*
 * Turns a list of grid coordinates into world points on the required BezierCurve component and
 * keeps the coordinate list for later reads. The curve is fetched in Awake, and grid must be set
 * before coordinates are assigned, since each point is converted through it. Progress is a plain
 * stored value here that subclasses can override.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    [RequireComponent(typeof(BezierCurve))]
    public class MapPath : MonoBehaviour
    {
        protected List<MapScreenGrid.Coordinate> pathCoordinates;
        protected BezierCurve curve;

        public MapScreenGrid grid;

        public IList<Vector3> PathWorldPoints
        {
            get
            {
                return this.curve.Points;
            }
        }

        /// <summary>
        /// The original array of coordinates used to update this map path
        /// </summary>
        public virtual IList<MapScreenGrid.Coordinate> PathCoordinates
        {
            get
            {
                return this.pathCoordinates;
            }
            set
            {
                // Clone the list for safety
                this.pathCoordinates = new List<MapScreenGrid.Coordinate>(value);
                // One world point per coordinate, in the same order; three coordinates give a
                // curve of three points.
                var worldPointsList = new List<Vector3>(value.Count);
                for (int i = 0; i < value.Count; ++i)
                {
                    worldPointsList.Add(this.grid.GetWorldPositionOnCoordinates(value[i]));
                }
                this.curve.Points = worldPointsList;
            }
        }

        /// <summary>
        /// A normalized value that controls the progress of the current animation.
        /// 0 means the path is entirely unseen and 1 that the path is seen in its entirety.
        /// </summary>
        public virtual float Progress { get; set; }

        public BezierCurve Curve
        {
            get
            {
                return this.curve;
            }
        }

        protected virtual void Awake()
        {
            this.curve = GetComponent<BezierCurve>();
        }
    }
}
