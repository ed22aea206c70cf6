/*
 * Describes one serialized link between two map nodes as a cubic Bezier curve. Its end points are
 * the node positions, and its two control points are stored in each node's local space. Every
 * geometry method rebuilds the four world-space points from the live transforms of from and to
 * before calling BezierUtil. Both nodes must therefore be set before any of those methods run, and
 * moving or rotating a node reshapes its paths. The path can also switch its NavMesh modifier to a
 * walkable area and recolour its line renderer. Equality and hashing look only at the two IDs and
 * the type.
 */
using UnityEngine;
using System;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [Serializable]
    public class MapPath : IEquatable<MapPath>
    {

        /// <summary>
        /// This has the same value that SetNavMeshWalkable writes and IsNavMeshWalkable tests.
        /// </summary>
        public const int PATH_AREA_WALKABLE = 4;
        public const int PATH_AREA_NOT_WALKABLE = 3;

        /// <summary>
        /// The color the map states the path can have. Paths can have
        /// custom color overrides, see SetRuntimePathColor().
        /// </summary>
        public static readonly Color OPEN_PATH_COLOR = new Color(0F, 0F, 0F, 0.5F);
        /// <summary>
        /// The closed path color.
        /// </summary>
        public static readonly Color CLOSED_PATH_COLOR = new Color32(144, 57, 57, 200);
        /// <summary>
        /// From node's object ID. This is only to ensure node resolution after deserialization, don't
        /// rely on this for anything else.
        /// </summary>
        public int fromID;

        /// <summary>
        /// From node's control point for the bezier curve.
        /// </summary>
        public Vector3 controlPointFrom;

        /// <summary>
        /// To node's object ID. This is only to ensure node resolution after deserialization, don't
        /// rely on this for anything else.
        /// </summary>
        public int toID;

        /// <summary>
        /// To node's control point for the bezier curve.
        /// </summary>
        public Vector3 controlPointTo;
        
        /// <summary>
        /// What type of path this is. This is important for various state management.
        /// </summary>
        public MapPathType type;

        /// <summary>
        /// If this path has NavMesh modifier, this is set to their component instance.
        /// This is filled at map loading time.
        /// </summary>
        public NavMeshModifier navMeshModifier;

        /// <summary>
        /// The LINE render used to render this path, there is a loose one-to-one relation with paths to line renderers.
        /// This is filled running time so that we may unload unused line renderers from the scene for better performance.
        /// </summary>
        public LineRenderer pathLineRenderer;

        /// <summary>
        /// Changed and read only through SetIsMainRoute and IsMainRoute below.
        /// </summary>
        private bool isMainRoute = false;

        /// <summary>
        /// Populated at runtime when objects are loaded. This is not serialized / deserialized.
        /// </summary>
        public MapNode from { get; set; }
        public MapNode to { get; set; } // Same story as above..

        /// <summary>
        /// Sets the expected rendering color for this path (may override the default render color of states).
        /// </summary>
        public void SetRuntimePathColor(Color col)
        {
            // Both ends get the same colour, so the line is drawn in one flat colour. Without a
            // renderer the call does nothing.
            if (pathLineRenderer != null)
            {
                pathLineRenderer.startColor = pathLineRenderer.endColor = col;
            }
        }

        // Assume straight line, these control points to the end/start of the path.
        // They will work only if they are linear.
        public void SetToStraightLine()
        {
			// Example with unrotated, unscaled nodes at (0,0,0) and (8,0,0): the control points
			// become (2,0,0) and (-2,0,0). Read back through TransformPoint, they land at 2 and 6
			// on the line between the nodes.
			Vector3 dif = to.transform.position - from.transform.position;
            controlPointFrom = dif * 0.25f;
            controlPointTo = -dif * 0.25f;
        }

        internal void SetIsMainRoute(bool value)
        {
            this.isMainRoute = value;
        }

        internal bool IsMainRoute()
        {
            return isMainRoute;
        }

        /// <summary>
        /// Marks the NavMesh modifier associated with this path (if any) to be walkable.
        /// </summary>
        public void SetNavMeshWalkable()
        {
            if (navMeshModifier != null)
            {
                // A NavMeshModifier applies its area only while overrideArea is true, so both
                // fields are set.
                navMeshModifier.overrideArea = true;
                const int AREA_WALKABLE = 4;
                navMeshModifier.area = AREA_WALKABLE;
            }
        }

        /// <summary>
        /// Returns true if this path has navmesh modifier marked walkable.
        /// </summary>
        public bool IsNavMeshWalkable()
        {
            // Walkable only when the override is on and the area matches the value written by
            // SetNavMeshWalkable. With no modifier, this is false.
            return navMeshModifier != null
                && (navMeshModifier.overrideArea && navMeshModifier.area == 4);
        }

        /// <summary>
        /// Approximates the length of the bezier curve described by this path.
        /// </summary>
        /// <returns></returns>
        public float ApproximateLength()
        {
            // TransformPoint turns the locally stored control points into world space, so they
            // follow each node's position, rotation and scale.
            Vector3 p0 = from.transform.position;
            Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
            Vector3 p2 = to.transform.TransformPoint(controlPointTo);
            Vector3 p3 = to.transform.position;
            Vector3 lastPoint = p0;

            float t = 0;
            float totalLength = 0;
            // The length is the sum of straight segments between samples taken every 1/128 of t. A
            // straight 10-unit path gives about 10.
            while (t < 1f)
            {
                t += 0.0078125f; // 1/128
                Vector3 target = BezierUtil.GetBezierPoint(p0, p1, p2, p3, t);
                totalLength += (target - lastPoint).magnitude;
                lastPoint = target;
            }
            return totalLength;
        }

        /// <summary>
        /// Computes a point (and curve direction) on the path segment with a given 0..1 value.
        /// The point will be computed so that it is roughly equally far from positions t-delta and t+delta,
        /// where delta is around 1/subdivisions.
        /// This is much slower than method GetPathPoint.
        /// </summary>
        /// <param name="T">T should be from 0 to 1.</param>
        /// <param name="lengthsLookup">Lengths lookup table, will be filled automatically if it doesn't match with subdivision sample rate.</param>
        /// <param name="curveLength">Curve approximated length, taken from the lookup table when rebuilt or when zero is passed.</param>
        /// <param name="realT">The actual found t value (very close to one given by caller).</param>
        /// <param name="subdivisions">How many lookups per path to make (if using lengthsLookup), about 256-512 should be sufficient, must be at least 64.</param>
        public Vector3 ComputePathPointEvenly(float T, ref float[] lengthsLookup, float curveLength, out float realT
            , int subdivisions = 256)
        {
            // The same four-point setup as GetPathPoint, rebuilt on every call from the current
            // node transforms.
            Vector3 p0 = from.transform.position;
            Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
            Vector3 p2 = to.transform.TransformPoint(controlPointTo);
            Vector3 p3 = to.transform.position;
            
            // Compute spot
            float desiredLength;
            int i, minI, maxI, foundI;
            float foundT;
            // The table is rebuilt when none is passed or its size differs from subdivisions.
            // Because it is passed by ref, the caller keeps the rebuilt table for later calls.
            if (lengthsLookup == null || lengthsLookup.Length != subdivisions)
            {
                // Create lookup table array if not passed in? This is very slow O! Shouldn't be called much if table is not passed in!
                lengthsLookup = new float[subdivisions];
                Vector3 p = p0;
                float deltaT = (1f / subdivisions);
                float approximatedLength = 0;
                // Entry c holds the summed segment length from the start up to t = c /
                // subdivisions. Entry 0 stays 0.
                for (int c = 1; c < subdivisions; c++) // 0 is same as p0 therefore clength is 0, start at subdivision 1.
                {
                    float t = deltaT * c;
                    Vector3 newP = BezierUtil.GetBezierPoint(p0, p1, p2, p3, t);
                    Vector3 dif = newP - p;
                    float length = dif.magnitude;
                    approximatedLength += length;
                    lengthsLookup[c] = approximatedLength;
                    p = newP;
                }
                curveLength = approximatedLength;
            }
            // Example: T = 0.5 with a curveLength of 20 looks for the entry nearest a length of
            // 10.
            if (curveLength <= 0f)
            {
                curveLength = lengthsLookup[lengthsLookup.Length - 1];
            }
            desiredLength = T * curveLength;

            // Binary search for best lookup index
            minI = 0;
            maxI = lengthsLookup.Length - 1;
            foundI = 0;
            foundT = T;
            // A binary search over the rising cumulative lengths narrows foundI toward the last
            // entry below desiredLength.
            while (minI < maxI)
            {
                foundI = minI + (maxI - minI) / 2;
                float val = lengthsLookup[foundI];
                if (val < desiredLength)
                {
                    minI = foundI + 1;
                }
                else
                {
                    maxI = foundI - 1;
                }
            }
            if (lengthsLookup[foundI] > desiredLength) // Loop might end up off-by-one..
            {
                foundI--;
            }
            if (Mathf.Abs(lengthsLookup[foundI] - desiredLength) < 0.001f) // Very matching val, use it!
            {
                // When an entry matches within 0.001, t is its index divided by the table size,
                // for example 64 / 256 = 0.25.
                foundT = (float)foundI / lengthsLookup.Length;
            }
            else
            {
                // Moderately matching, use average between two values!
                float tLeft = (float)foundI / lengthsLookup.Length;
                float tRight = (float)(foundI + 1) / lengthsLookup.Length;
                // Use average
                foundT = (tLeft + tRight) * 0.5f;
            }
            // Callers get the t that was actually used, so they can sample direction at the same
            // spot.
            realT = foundT;
            return BezierUtil.GetBezierPoint(p0, p1, p2, p3, foundT);
        }

        public Vector3 GetPathPoint(float t)
        {
            Vector3 p0 = from.transform.position;
            Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
            Vector3 p2 = to.transform.TransformPoint(controlPointTo);
            Vector3 p3 = to.transform.position;
            return BezierUtil.GetBezierPoint(p0, p1, p2, p3, t);
        }

        /// <summary>
        /// Returns the curve's direction at t from BezierUtil, for example to orient an object
        /// along the path.
        /// </summary>
        public Vector3 GetPathDirection(float t)
        {
            Vector3 p0 = from.transform.position;
            Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
            Vector3 p2 = to.transform.TransformPoint(controlPointTo);
            Vector3 p3 = to.transform.position;
            return BezierUtil.GetBezierDirection(p0, p1, p2, p3, t);
        }

        public void GetPathPointAndDirection(float t, out Vector3 point, out Vector3 dir)
        {
            Vector3 p0 = from.transform.position;
            Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
            Vector3 p2 = to.transform.TransformPoint(controlPointTo);
            Vector3 p3 = to.transform.position;
            point = BezierUtil.GetBezierPoint(p0, p1, p2, p3, t);
            dir = BezierUtil.GetBezierDirection(p0, p1, p2, p3, t);
        }

        public override string ToString()
        {
            // The type comes first in the text, for example "MapPath: (type) A(1) -> B(2)".
            // Missing nodes show as "?".
            return string.Format("MapPath: ({2}) {0}({3}) -> {1}({4})",
                from != null ? from.name : "?",
                to != null ? to.name : "?",
                type, fromID, toID);
        }

        public override int GetHashCode()
        {
            // Example: fromID 1 and toID 2 give ((23*37+1)*37+2)*37 = 1166462, plus the type's
            // hash. Swapping the IDs gives a different value, so direction matters.
            int hash = 23;
            hash = hash * 37 + fromID.GetHashCode();
            hash = hash * 37 + toID.GetHashCode();
            hash = hash * 37 + type.GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            // Any non-MapPath object, including null, compares unequal.
            return obj is MapPath && Equals((MapPath)obj);
        }

        public bool Equals(MapPath other)
        {
            if (other == null) return false;
            // Control points and node references are ignored, so two paths with the same ends and
            // type count as equal even if their curves differ.
            return other.fromID == this.fromID && other.toID == this.toID && other.type == this.type;
        }

    }

}
