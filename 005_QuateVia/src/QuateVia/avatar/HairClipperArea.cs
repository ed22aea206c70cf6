/*
 * Decides whether a point, once dropped onto the clip plane, lies inside a rectangle centred on
 * this transform. HairClipper uses it to leave hair outside the rectangle unclipped.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    /// Limits hair clipping to a rectangular area around this transform.
    /// </summary>
    public class HairClipperArea : MonoBehaviour
    {
        public float areaRadiusX = 1f;
        public float areaRadiusY = 1f;

        public bool TestClipArea(Vector3 worldPos, float dist, Plane clipPlane)
        {
            // This lands the point on the clip plane. Each axis then compares against radius times
            // lossy scale, so radius 1 at scale 0.5 allows 0.5.
            Vector3 offsetFromClipOrigin = Vector3.ProjectOnPlane(worldPos, clipPlane.normal) - clipPlane.normal * clipPlane.distance;
            offsetFromClipOrigin -= transform.position;

            Vector3 wsc = transform.lossyScale;

            Vector3 cutDir = transform.right * areaRadiusX * wsc.x;
            Vector3 cutDirNorm = transform.up * areaRadiusY * wsc.y;
            Vector3 part1 = Vector3.Project(offsetFromClipOrigin, cutDir);
            Vector3 part2 = Vector3.Project(offsetFromClipOrigin, cutDirNorm);

            return part1.sqrMagnitude <= cutDir.sqrMagnitude && part2.sqrMagnitude <= cutDirNorm.sqrMagnitude;
        }
    }
}
