/*
 * Flattens a hair mesh under a hat by moving every hair vertex on the far side of a clip plane
 * back onto that plane, optionally only inside a HairClipperArea. It can later put the original
 * vertices back. ClipMesh and RestoreMesh only schedule the work and enable the component;
 * LateUpdate performs it once and disables the component again. The original vertices, mesh and
 * transforms are kept between a clip and its restore. ResetHair drops them unless a restore is
 * still pending.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class HairClipper : MonoBehaviour
    {
        /// <summary>
        /// The reason a vertex fails SanityCheckVertex, used only in log messages.
        /// </summary>
        private enum InvalidVertex
        {
            OK = 0,
            NaN = 1,
            PosInf = 2,
            NegInf = 3,
        }

        /// <summary>
        /// The work waiting for the next LateUpdate.
        /// </summary>
        private enum ScheduledClip
        {
            None,
            Clip,
            Restore,
        }

        /// <summary>
        /// True once a clip has been applied. ResetHair and an abandoned DoClip set it back to
        /// false.
        /// </summary>
        public bool clipped { get; private set; }

        private MeshFilter targetMeshFilter;
        /// <summary>
        /// Vertex positions read before clipping, which DoRestore writes back.
        /// </summary>
        private Vector3[] sourceVertices;
        private Vector3[] targetVertices;
        private Mesh targetMesh;
        private Transform targetTransform;
        private ScheduledClip scheduledClip;

        private Transform clipTransform;

        /// <summary>
        /// Records the clip plane and hair transforms and enables the component so the next
        /// LateUpdate clips. Calling it again before then only replaces the targets.
        /// </summary>
        public void ClipMesh(Transform clipMeshTransform, Transform hairTransform)
        {
            // A pending restore runs now. Otherwise the Clip schedule below would replace it, and
            // the next clip would read already clipped vertices as its source.
            if(scheduledClip == ScheduledClip.Restore) // force restore first
            {
                DoRestore();
            }

            scheduledClip = ScheduledClip.Clip;
            clipTransform = clipMeshTransform;
            targetTransform = hairTransform;
            targetMeshFilter = hairTransform.GetComponent<MeshFilter>();
            enabled = true;
        }

        private void LateUpdate()
        {
            // always late
            switch(scheduledClip)
            {
                case ScheduledClip.Clip:
                    DoClip();
                    scheduledClip = ScheduledClip.None;
                    break;
                case ScheduledClip.Restore:
                    // DoRestore clears the schedule itself before resetting state.
                    DoRestore();
                    break;
            }

            // The component stays disabled until the next ClipMesh or RestoreMesh, so it does no
            // per-frame work between requests.
            enabled = false;
        }

        /// <summary>
        /// Writes the saved source vertices back into the mesh and warns about any NaN or infinite
        /// entries. It then clears the schedule and drops all references.
        /// </summary>
        private void DoRestore()
        {
            if (targetMesh != null)
            {
                if(sourceVertices == null || sourceVertices.Length < 3)
                {
                    Debug.LogError("Invalid source vertices, can't restore!");
                }
                else
                {
                    for (int i = 0; i < sourceVertices.Length; ++i)
                    {
                        if(!SanityCheckVertex(sourceVertices[i], out InvalidVertex invReason))
                        {
                            Debug.LogWarning("Source vertex "+i+"/"+ sourceVertices.Length+" on "+targetMesh.name+" is invalid: "+invReason);
                        }
                    }
                }

                targetMesh.vertices = sourceVertices;
                targetMesh.RecalculateBounds();
            }

            // This must be cleared before ResetHair, which does nothing while a restore is still
            // scheduled.
            scheduledClip = ScheduledClip.None;

            ResetHair();
        }

        private void DoClip()
        {
            // If the targets were dropped or destroyed between scheduling and this frame, the clip
            // is abandoned and the component is turned off.
            if (clipTransform == null ||
                targetMeshFilter == null ||
                targetMeshFilter.transform == null ||
                targetMeshFilter.mesh == null ||
                targetMeshFilter.mesh.vertices == null)
            {
                Debug.LogWarning("Hair clipper reseted(?) but trying to do a clip.");
                clipped = false;
                enabled = false;
                scheduledClip = ScheduledClip.None;
                return;
            }

            HairClipperArea area = clipTransform.GetComponent<HairClipperArea>();

            Vector3 forwards = clipTransform.forward;

            if(forwards.y > 0) // clipper is up, need to invert!
            {
                forwards *= -1;
            }

            // Points on the normal's side stay where they are; points on the other side get
            // clipped.
            Plane clipPlane = new Plane(forwards, clipTransform.position);

            targetTransform = targetMeshFilter.transform;
            // MeshFilter.mesh gives this filter its own mesh instance, so the edit stays on this
            // hair. Reading vertices returns a copy, which is kept as the source for restoring.
            targetMesh = targetMeshFilter.mesh;
            sourceVertices = targetMesh.vertices;
            targetVertices = new Vector3[sourceVertices.Length];

            // A small extra push along the normal, so clipped vertices end 0.001 units past the
            // plane on the kept side.
            Vector3 clipPushYDir = forwards * .001f;

            for (int i = 0; i < sourceVertices.Length; ++i)
            {
                Vector3 vertex = sourceVertices[i];
                Vector3 vertexWorldSpace = targetTransform.TransformPoint(vertex);
                // GetSide is false for points opposite the normal, which with a downward normal
                // means points above the plane.
                if (!clipPlane.GetSide(vertexWorldSpace))
                {
                    // This distance is negative for these points, since they lie on the side
                    // opposite the normal.
                    float dist = clipPlane.GetDistanceToPoint(vertexWorldSpace);
                    
                    if (area != null)
                    {
                        // test clipArea
                        if (!area.TestClipArea(vertexWorldSpace, dist, clipPlane))
                        {
                            // Vertices outside the area keep their original position.
                            targetVertices[i] = vertex;
                            continue;
                        }
                    }

                    // Subtracting the normal times a negative distance moves the vertex onto the
                    // plane. With normal (0,-1,0), the plane at y 1.5 and a vertex at y 1.6, the
                    // distance is -0.1, so y becomes 1.5, then 1.499 after the push.
                    vertexWorldSpace = vertexWorldSpace - forwards * dist + clipPushYDir;
                    targetVertices[i] = targetTransform.InverseTransformPoint(vertexWorldSpace);
                }
                else
                {
                    targetVertices[i] = vertex;
                }

                // Invalid results are only logged; the vertex is still written.
                if (!SanityCheckVertex(targetVertices[i], out InvalidVertex invReason))
                {
                    Debug.LogWarning("Clipped vertex " + i + "/" + sourceVertices.Length + " on " + targetMesh.name + " is invalid: " + invReason);
                }
            }


            // Bounds are recalculated so culling uses the clipped shape.
            targetMesh.vertices = targetVertices;
            targetMesh.RecalculateBounds();
            clipped = true;
        }

        /// <summary>
        /// Checks all three axes for NaN, then negative infinity, then positive infinity, and
        /// returns false with the first failing reason.
        /// </summary>
        private static bool SanityCheckVertex(Vector3 v, out InvalidVertex result)
        {
            result = InvalidVertex.OK;

            if (float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z))
            {
                result = InvalidVertex.NaN;
                return false;
            }

            if (float.IsNegativeInfinity(v.x) || float.IsNegativeInfinity(v.y) || float.IsNegativeInfinity(v.z))
            {
                result = InvalidVertex.NegInf;
                return false;
            }

            if (float.IsPositiveInfinity(v.x) || float.IsPositiveInfinity(v.y) || float.IsPositiveInfinity(v.z))
            {
                result = InvalidVertex.PosInf;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only schedules the restore; it happens in the next LateUpdate.
        /// </summary>
        public void RestoreMesh()
        {
            scheduledClip = ScheduledClip.Restore;
            enabled = true;
        }

        /// <summary>
        /// Forgets the current clip targets and saved vertices without touching the mesh.
        /// </summary>
        public void ResetHair()
        {
            // Keeps the saved vertices while a restore is pending, so DoRestore can still use
            // them.
            if(scheduledClip == ScheduledClip.Restore)
            {
                return;
            }

            targetMeshFilter = null;
            targetMesh = null;
            sourceVertices = null;
            targetVertices = null;
            targetTransform = null;
            clipTransform = null;
            clipped = false;
        }
    }
}
