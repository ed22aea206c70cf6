/*
 * Builds a smooth path through a list of points as a chain of cubic Bézier segments whose inner
 * handles are derived rather than placed by hand. Each CubicSegment links to its neighbours and
 * stores its start point; only the last one's stored end point is used. Any change marks the
 * affected segments stale, and their handles are recomputed lazily from the neighbouring points.
 * The component keeps the head segment and converts to and from a point list. It maps a 0 to 1
 * position along the whole curve, by approximate length, to a segment and local parameter for
 * PointAt and DirectionAt.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;

public class BezierCurve : MonoBehaviour
{
    /// <summary>
    /// One link of a doubly linked chain. The stored end point only matters on the last segment,
    /// because P3 reads Next.P0 whenever a next segment exists.
    /// </summary>
    [System.Serializable]
    public class CubicSegment
    {
        [SerializeField]
        private const float CONTROL_POINT_RELATIVE_LENGTH = 0.3f;

        [SerializeField]
        private Vector3[] m_points = new Vector3[4];

        // Links are stored as references, so a saved or copied chain keeps each segment once, with
        // its links to the same neighbours, however long it is.
        [SerializeReference]
        private CubicSegment m_previous;
        [SerializeReference]
        private CubicSegment m_next;

        /// <summary>
        /// Starts stale, so the handles are computed on the first read of P1 or P2.
        /// </summary>
        [SerializeField]
        private bool m_needsUpdate = true;

        public Vector3 P0
        {
            get { return m_points[0]; }
            set
            {
                m_points[0] = value;
                // Also marks stale the previous segment, whose end is this start, and the one
                // before that, whose end handle aims at its next segment's end, which is this
                // start.
                Invalidate();
                if(m_next != null)
                {
                    m_next.Invalidate();
                }
                if(m_previous != null)
                {
                    m_previous.Invalidate();
                    if(m_previous.m_previous != null)
                    {
                        m_previous.m_previous.Invalidate();
                    }
                }
            }
        }

        public Vector3 P1
        {
            get
            {
                // Handles are rebuilt from the current neighbours only when some change marked
                // this segment stale.
                if (m_needsUpdate)
                    UpdateControlPoints();
                return m_points[1];
            }
            protected set { m_points[1] = value; }
        }

        public Vector3 P2
        {
            get
            {
                if (m_needsUpdate)
                    UpdateControlPoints();
                return m_points[2];
            }
            protected set { m_points[2] = value; }
        }

        public Vector3 P3
        {
            get { return Next != null ? Next.P0 : m_points[3]; }
            // Setting the stored end invalidates only the last segment and its previous, since on
            // any other segment this value is ignored.
            set { m_points[3] = value; if(Next == null) { Invalidate(); if(m_previous != null) { m_previous.Invalidate(); } } }
        }

        public CubicSegment Next
        {
            get { return m_next; }
            set
            {
                // Keeps links one-to-one: the old next loses its back link, value's old previous
                // loses its forward link, and each segment whose neighbours change is marked
                // stale.
                if (m_next != null)
                {
                    m_next.m_previous = null;
                    m_next.Invalidate();
                }

                if (value != null)
                {
                    if (value.m_previous != null)
                    {
                        value.m_previous.m_next = null;
                        value.m_previous.Invalidate();
                    }
                    value.m_previous = this;
                    value.Invalidate();
                }

                m_next = value;
                Invalidate();
                if (m_previous != null)
                    m_previous.Invalidate();
            }
        }

        public CubicSegment Previous
        {
            get { return m_previous; }
            set
            {
                // Mirror of Next: the old previous and value's old next are unlinked, so no
                // segment ends up with two neighbours on one side.
                if (m_previous != null)
                {
                    m_previous.m_next = null;
                    m_previous.Invalidate();
                }

                if (value != null)
                {
                    if (value.m_next != null)
                    {
                        value.m_next.m_previous = null;
                        value.m_next.Invalidate();
                    }
                    value.m_next = this;
                    value.Invalidate();
                    if (value.m_previous != null)
                        value.m_previous.Invalidate();
                }

                m_previous = value;
                Invalidate();
            }
        }

        private bool IsValid { get { return !m_needsUpdate; } set { m_needsUpdate = !value; } }

        private void Invalidate()
        {
            IsValid = false;
        }

        public float SegmentLength
        {
            get
            {
                // Recomputed by sampling on every read, so Length and SegmentAt do work
                // proportional to the segment count on each call.
                return InterpolateLength( P0, P1, P2, P3 );
            }
        }

        public override string ToString()
        {
            return string.Format( "[CubicSegment: P0={0}, P1={1}, P2={2}, P3={3}]{4}",
                P0, P1, P2, P3, (Next == null ? "" : " -> " + Next.ToString()) );
        }

        private float InterpolateLength( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3 )
        {
            Vector3 prevPoint = p0;
            float t = 0;
            float length = 0;
            // Approximates the length as the sum of straight chords between curve points about
            // 0.05 apart in t.
            while( t <= 1f ) 
            {
                t += 0.05f;
                Vector3 newPoint = PointAt(p0, p1, p2, p3, t);
                length += Vector3.Magnitude(prevPoint - newPoint);
                prevPoint = newPoint;
            }
            return length;
        }

        public Vector3 PointAt(float t)
        {
            return PointAt(P0, P1, P2, P3, t);
        }

        public Vector3 DirectionAt(float t)
        {
            return DirectionAt(P0, P1, P2, P3, t);
        }

        public CubicSegment(Vector3 from, Vector3 to, CubicSegment previous)
        {
            m_points[0] = from;
            m_points[3] = to;
            // Goes through the Previous setter, so previous also gets its forward link and both
            // are marked stale.
            Previous = previous;
        }

        public CubicSegment()
        {
        }

        public CubicSegment(Vector3 from)
        {
            // The end point stays the zero vector until P3 is set or a next segment is attached.
            m_points[0] = from;
        }

        public CubicSegment(Vector3 from, CubicSegment previous)
        {
            m_points[0] = from;
            Previous = previous;
        }

        private void UpdateControlPoints()
        {
            Vector3 p0 = P0;
            Vector3 p3 = P3;

            Vector3 v0;
            Vector3 v1;

            // v1 is the tangent leaving p0 and v0 the tangent arriving at p3, pointed backwards.
            // Without neighbours both follow the chord, so the segment is straight.
            v1 = p3 - p0;
            v0 = p0 - p3;

            if (Previous != null)
            {
                // Halfway, by slerp, between the incoming chord from the previous start and this
                // chord. At a joint this is the exact reverse of the previous segment's v0, so the
                // path keeps its direction there.
                v1 = Vector3.Slerp(Vector3.Normalize(p0 - Previous.P0), Vector3.Normalize(p3 - p0), 0.5f);
            }

            if (Next != null)
            {
                v0 = Vector3.Slerp(Vector3.Normalize(p3 - Next.P3), Vector3.Normalize(p0 - p3), 0.5f);
            }

            // Handles are 0.3 of the chord length. Example: p0 (0,0,0) and p3 (10,0,0) with no
            // neighbours give P1 (3,0,0) and P2 (7,0,0).
            float cpLength = Mathf.Max(Vector3.Distance(p0, p3) * CONTROL_POINT_RELATIVE_LENGTH, 0);
            P1 = p0 + v1.normalized * cpLength;
            P2 = p3 + v0.normalized * cpLength;
            // Marking the segment valid stops P1 and P2 from recomputing; the protected setters
            // used above do not invalidate.
            IsValid = true;
        }

        public static CubicSegment FromPoints(IList<Vector3> points)
        {
            if (points.Count > 0)
            {
                // Links are set on the fields directly, and handles are computed only after the
                // whole chain exists, because each segment's handles read its neighbours' points.
                // Returns the head segment, or null for an empty list; the Points setter only
                // passes two or more points.
                List<CubicSegment> segments = new List<CubicSegment>(points.Count - 1);
                for (int i = 0; i < points.Count - 1; ++i)
                {
                    CubicSegment curQuad = new CubicSegment();
                    curQuad.m_points[0] = points[i];
                    if (i < points.Count - 1)
                    {
                        curQuad.m_points[3] = points[i + 1];
                    }

                    if (i > 0)
                    {
                        curQuad.m_previous = segments[i - 1];
                        segments[i - 1].m_next = curQuad;
                    }
                    segments.Add(curQuad);
                }

                foreach (CubicSegment segment in segments)
                {
                    segment.UpdateControlPoints();
                }
                return segments[0];
            }
            else {
                return null;
            }
        }

        public static Vector3 PointAt(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // Cubic Bernstein form. Example with the handles above at t = 0.5: x = 0.375·3 +
            // 0.375·7 + 0.125·10 = 5.
            float x = Mathf.Pow(1 - t, 3) * p0.x +
                      3 * Mathf.Pow(1 - t, 2) * t * p1.x +
                      3 * (1 - t) * Mathf.Pow(t, 2) * p2.x +
                      Mathf.Pow(t, 3) * p3.x;
            float y = Mathf.Pow(1 - t, 3) * p0.y +
                      3 * Mathf.Pow(1 - t, 2) * t * p1.y +
                      3 * (1 - t) * Mathf.Pow(t, 2) * p2.y +
                      Mathf.Pow(t, 3) * p3.y;
            float z = Mathf.Pow(1 - t, 3) * p0.z +
                      3 * Mathf.Pow(1 - t, 2) * t * p1.z +
                      3 * (1 - t) * Mathf.Pow(t, 2) * p2.z +
                      Mathf.Pow(t, 3) * p3.z;
            return new Vector3(x, y, z);
        }

        public static Vector3 DirectionAt(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // Derivative with respect to t, not normalized, so its length is the speed along the
            // segment. For the same straight segment it is (9,0,0) at t = 0 and (10.5,0,0) at t =
            // 0.5.
            float x = 3 * Mathf.Pow(1 - t, 2) * (p1.x - p0.x) +
                      6 * (1 - t) * t * (p2.x - p1.x) +
                      3 * Mathf.Pow(t, 2) * (p3.x - p2.x);
            float y = 3 * Mathf.Pow(1 - t, 2) * (p1.y - p0.y) +
                      6 * (1 - t) * t * (p2.y - p1.y) +
                      3 * Mathf.Pow(t, 2) * (p3.y - p2.y);
            float z = 3 * Mathf.Pow(1 - t, 2) * (p1.z - p0.z) +
                      6 * (1 - t) * t * (p2.z - p1.z) +
                      3 * Mathf.Pow(t, 2) * (p3.z - p2.z);
            return new Vector3(x, y, z);
        }
    }

    [SerializeReference]
    private CubicSegment m_segmentRoot;

    public IList<Vector3> Points
    {
        get
        {
            if (m_segmentRoot == null) return new List<Vector3>();

            List<Vector3> points = new List<Vector3>();
            CubicSegment cur = m_segmentRoot;
            while (cur != null)
            {
                // Each segment contributes its start and the last one also its end, so n segments
                // give n + 1 points, the same list the setter takes.
                points.Add(cur.P0);
                if (cur.Next == null)
                {
                    points.Add(cur.P3);
                }

                cur = cur.Next;
            }
            return points;
        }
        set
        {
            // Fewer than two points cannot form a segment, so the curve is cleared.
            if (value.Count > 1)
            {
                m_segmentRoot = CubicSegment.FromPoints(value);
            }
            else
            {
                m_segmentRoot = null;
            }
        }
    }

    public float Length
    {
        get
        {
            float len = 0;
            CubicSegment cur = m_segmentRoot;
            while (cur != null)
            {
                len += cur.SegmentLength;
                cur = cur.Next;
            }
            return len;
        }
    }

    public Vector3 From
    {
        get
        {
            return m_segmentRoot != null ? m_segmentRoot.P0 : Vector3.zero;
        }
    }

    public Vector3 To
    {
        get
        {
            if (m_segmentRoot == null)
                return Vector3.zero;
            CubicSegment cur = m_segmentRoot;
            while (cur.Next != null)
            {
                cur = cur.Next;
            }

            return cur.P3;
        }
    }

    private Tuple<CubicSegment, float> SegmentAt(float t)
    {
        // t is clamped to 0 to 1, and both ends are answered without the length walk.
        t = Mathf.Clamp(t, 0, 1);
        if (m_segmentRoot == null)
        {
            return new Tuple<CubicSegment, float>(null, 0);
        }
        if (Mathf.Abs(t) < Mathf.Epsilon)
        {
            return new Tuple<CubicSegment, float>(m_segmentRoot, 0);
        }
        else if (Mathf.Abs(t - 1) < Mathf.Epsilon)
        {
            CubicSegment cur = m_segmentRoot;
            while (cur.Next != null)
            {
                cur = cur.Next;
            }
            return new Tuple<CubicSegment, float>(cur, 1);
        }
        else
        {
            float totalLength = this.Length;
            // Walks the segments until the running length reaches the target. Example: lengths 4
            // and 6 with t = 0.5 give target 5; the first is skipped with 4, and the local value
            // is (5 − 4) / 6 ≈ 0.17. That local value is a length fraction used directly as the
            // segment's Bézier parameter.
            float target = t * totalLength;
            float curLength = 0;
            CubicSegment cur = m_segmentRoot;
            while (cur != null)
            {
                float segLen = cur.SegmentLength;
                if (segLen + curLength >= target)
                {
                    break;
                }
                curLength += segLen;
                cur = cur.Next;
            }

            if (cur != null)
            {
                return new Tuple<CubicSegment, float>(cur, (target - curLength) / (float)cur.SegmentLength);
            }
            else
            {
                // Reached when the walk passes the last segment without reaching the target; the
                // curve's end is returned instead.
                Debug.LogWarning("Length at t=" + t + " is " + curLength + " is larger than total target length " + target + " for curve " + m_segmentRoot.ToString());
                CubicSegment last = m_segmentRoot;
                while (last.Next != null)
                {
                    last = last.Next;
                }

                return new Tuple<CubicSegment, float>(last, 1);
            }

        }
    }

    public Vector3 PointAt(float t)
    {
        Tuple<CubicSegment, float> result = SegmentAt(t);

        if (result.First != null)
        {
            return result.First.PointAt(result.Second);
        }
        else
        {
            // An empty curve yields the zero vector after logging.
            Debug.LogError("BezierCurve has no points at t=" + t + ", curve points:\r\n" + (m_segmentRoot != null ? m_segmentRoot.ToString() : "none"));
            return Vector3.zero;
        }

    }
    public Vector3 DirectionAt(float t)
    {
        Tuple<CubicSegment, float> result = SegmentAt(t);
        return result.First.DirectionAt(result.Second);
    }

}
