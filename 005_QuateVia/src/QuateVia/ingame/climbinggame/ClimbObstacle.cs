/*
 * Gives a scenery obstacle a random look when it starts: a random rotation or an alternating
 * 180-degree flip on a chosen transform, plus one active child chosen from a set of variant
 * objects. Start seeds the flip parity and the first variant index, then calls
 * ApplyVariantAndRotation, which can be called again from the context menu to step to the next
 * variant and flip. GetObstacleArea and the selection gizmo both turn the two corner fields into a
 * world-space rectangle.
 */
using Debug = UnityEngine.Debug;
using System;
using UnityEngine;
using System.Xml.Serialization;
using QuateVia.sound;
using QuateVia.GraphoTools;

namespace QuateVia.ingame.climbinggame
{
    [SelectionBase]
    public class ClimbObstacle : MonoBehaviour
    {
        /// <summary>
        /// Corner offsets from the object's position: areaTopLeft.x is the left edge and
        /// areaTopLeft.y the top, while areaBottomRight gives the right edge and the bottom, as
        /// GetObstacleArea and the gizmo read them.
        /// </summary>
        public Vector2 areaTopLeft, areaBottomRight;

        [SerializeField, Space]
        private Transform rotationTransform;

        public Rotation allowedRotation;
        /// <summary>
        /// Only the parity of this counter matters; each AlternateFlip180 call increments it before
        /// testing it.
        /// </summary>
        private int rotIndex;

        [SerializeField, Space, Tooltip("If set, each of these child objects will be cycled as active in turn while others remain deactivated.")]
        private GameObject[] randomChildren;
        /// <summary>
        /// Index of the child shown on the next ApplyVariantAndRotation call; it stays 0 when there
        /// are fewer than two children.
        /// </summary>
        private int activeChildIndex;

        private void Start()
        {
            // Ensure we have variation in the order of flip behavior.
            rotIndex = UnityEngine.Random.Range(0, 2);

            // Initialize childen if needed.
            if (randomChildren.Length>1)
            {
                activeChildIndex = UnityEngine.Random.Range(0, randomChildren.Length);
            }

            // Ensure rotation transform exists
            if (rotationTransform == null) rotationTransform = transform;

            ApplyVariantAndRotation();
        }

        /// <summary>
        /// Offsets only by position, so rotation and scale are ignored. Example: position (10,5),
        /// areaTopLeft (-1,2), areaBottomRight (1,-2) gives x from 9 to 11 and y from 3 to 7.
        /// </summary>
        public Rect GetObstacleArea()
        {
            Vector3 pos = transform.position;
            var topLeft = new Vector3(areaBottomRight.x, areaTopLeft.y);
            var bottomRight = new Vector3(areaTopLeft.x, areaBottomRight.y);

            return Rect.MinMaxRect(bottomRight.x + pos.x, bottomRight.y + pos.y, topLeft.x + pos.x, topLeft.y + pos.y);
        }

        [ContextMenu("Apply variant and rotation")]
        public void ApplyVariantAndRotation()
        {

            // Apply rotation.

            switch (allowedRotation)
            {
                case Rotation.RandomFull:
                    rotationTransform.localEulerAngles = new Vector3(0, 360*UnityEngine.Random.value, 0);
                    break;

                case Rotation.AlternateFlip180:
                    // The counter is incremented before the test, so a start value of 0 gives 0
                    // degrees and then 180, while a start of 1 gives 180 and then 0. The y angle
                    // alternates on every call.
                    rotationTransform.localEulerAngles = new Vector3(0, ++rotIndex % 2 == 0 ? 180 : 0);
                    break;

                default:
                    break;
            }

            // Apply child variants, if any are defined.
            if (randomChildren.Length > 0)
            {
                for (int i = 0; i < randomChildren.Length; i++)
                {
                    randomChildren[i].SetActive(i == activeChildIndex ? true:false);
                }

                // Advancing after activation means repeated calls cycle through every variant in
                // order, wrapping to 0 after the last one.
                activeChildIndex = (activeChildIndex + 1) % randomChildren.Length;
            }

        }

        private void OnDrawGizmosSelected()
        {
            // Draw a rectangle showing the obstacle area
            Gizmos.color = Color.green;
            // Uses the same corner reading and position-only offset as GetObstacleArea, so the
            // drawn box matches the returned rectangle.
            Vector3 pos = transform.position;
            var topLeft = new Vector3(areaTopLeft.x, areaTopLeft.y);
            var topRight = new Vector3(areaBottomRight.x, areaTopLeft.y);
            var bottomRight = new Vector3(areaBottomRight.x, areaBottomRight.y);
            var bottomLeft = new Vector3(areaTopLeft.x, areaBottomRight.y);
            Gizmos.DrawLine(topLeft + pos, topRight + pos);
            Gizmos.DrawLine(topRight + pos, bottomRight + pos);
            Gizmos.DrawLine(bottomRight + pos, bottomLeft + pos);
            Gizmos.DrawLine(bottomLeft + pos, topLeft + pos);
        }

        // Allowed rotations
        public enum Rotation
        {
            None,
            RandomFull,
            AlternateFlip180
        }
    }
}
