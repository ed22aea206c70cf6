/*
 * Shared settings for a fish school, read by each FishAI below it: turn and move speeds, a
 * preferred roaming area relative to this object's position, and a fish scale range. The scale
 * range is also used for each fish's offset from the leader.
 */
using UnityEngine;

namespace QuateVia.ingame.flowgame
{
    public class FishSchool : MonoBehaviour
    {
        public float turnSpeed = 1f; // How fast they turn around
        public float moveSpeed = 1f; // How fast they move (randomized a bit for every child that is added to the school)
        public float myPreferredYMin = -1f;
        public float myPreferredYMax = 1f; // These two variables set the Y bounds for this school.
        public float myPreferredXMin = -1f;
        public float myPreferredXMax = 1f; // These two variables set the X bounds for this school.
        public float scaleMin = 0.004f;
        public float scaleMax = 0.006f; // Change this to change them how big they get
    }
}
