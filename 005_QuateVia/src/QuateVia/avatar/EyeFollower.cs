/*
 * Animates an avatar's eyes every frame. On older models (IsNewAvatarModel false) the eyes blink
 * on a random timer by driving head blend shape 0 and hiding the eye renderers, and the eye
 * objects slide toward a target. On new models the eye bones rotate by clamped angles instead.
 * Start reads the model kind from a BaseAvatar on the same object and caches renderers.
 * SetHeadModel lets callers swap in a new head, whose visibility gates all of this work.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    /// Simple eye follower script that attaches itself to a given avatar
    /// and rotates the eye models of that avatar towards a given transform,
    /// or a given point in space.
    /// </summary>
    public class EyeFollower: MonoBehaviour
    {
        /// <summary>
        /// A transform to follow if exists.
        /// </summary>
        public Transform lookAt;
        /// <summary>
        /// Override point to follow when lookAt transform is not defined.
        /// </summary>
        public Vector3 lookAtOffset = Vector3.zero;
        /// <summary>
        /// If no lookAt is defined, world space position to follow.
        /// </summary>
        public Vector3 lookAtPosition = Vector3.zero;
        /// <summary>
        /// Height offset from avatar origo.
        /// </summary>
        public float eyeHeight;
        /// <summary>
        /// The maximum distance that the eye models can move away from their
        /// "neutral" eye pose position. A spatial limit.
        /// </summary>
        public float eyeMoveRadius;
        /// <summary>
        /// The maximum vertical angle the eye models can move. An angle limit.
        /// </summary>
        public float eyeVerticalLimit = 25f;

        /// <summary>
        /// Left eye model object.
        /// </summary>
        public Transform leftEye;
        /// <summary>
        /// Right eye model object.
        /// </summary>
        public Transform rightEye;
        /// <summary>
        /// Head model object.
        /// </summary>
        public Transform head;
        /// <summary>
        /// Head object whose Renderer gates Update by visibility. On older models its
        /// SkinnedMeshRenderer also carries the blink blend shape.
        /// </summary>
        public GameObject headModel;
        [CanBeNull]
        private SkinnedMeshRenderer skin;
        /// <summary>
        /// Replaces the head and refreshes the cached renderer, so the visibility check in Update
        /// follows the new head. The blink skin is read only in Start and is not changed here.
        /// </summary>
        public void SetHeadModel(GameObject head)
        {
            headModel = head;
            headRenderer = headModel.GetComponent<Renderer>();
        }

        /// <summary>
        /// Blink intervals are drawn uniformly from this range in seconds. For example, a draw of
        /// 4.2 starts the next blink 4.2 seconds later.
        /// </summary>
        private const float MIN_BLINK_INTERVAL = 1f;
        public const float MAX_BLINK_INTERVAL = 10f;
        /// <summary>
        /// Counts down to the next blink, and keeps falling below zero while the eyes are closed.
        /// </summary>
        private float eyeBlinkTime;
        /// <summary>
        /// Lid closure, from 0 for open to 1 for closed. It is applied as blend shape weight times
        /// 100.
        /// </summary>
        private float eyesClosedFactor;

        private Renderer headRenderer;
        private Renderer leftEyeRenderer;
        private Renderer rightEyeRenderer;

        private Vector3 eyeVelocity;
        /// <summary>
        /// Copied from the BaseAvatar in Start. It chooses between the blinking, sliding path and
        /// the eye-bone rotation path.
        /// </summary>
        private bool isNewAvatar;

        public void Start()
        {
            BaseAvatar avatar = GetComponent<BaseAvatar>();
            if (avatar != null)
            {
                isNewAvatar = avatar.IsNewAvatarModel;
            }

            // Only older models blink and need the skin and eye renderers. On new models these
            // stay null.
            if (!isNewAvatar)
            {
                skin = headModel != null ? headModel.GetComponent<SkinnedMeshRenderer>() : null;

                // Each avatar draws its own first delay, so several avatars started together blink
                // at different times.
                eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
                
                if (leftEye != null)
                {
                    leftEyeRenderer = leftEye.GetComponent<Renderer>();
                }
                if (rightEye != null)
                {
                    rightEyeRenderer = rightEye.GetComponent<Renderer>();
                }
            }
            

            // Runs for both model kinds and repeats what SetHeadModel does, covering a head
            // assigned in the Inspector.
            if (headModel != null)
            {
                headRenderer = headModel.GetComponent<Renderer>();
            }
        }

        /// <summary>
        /// Opens the eyes at once and pushes the next blink to at least time seconds plus a fresh
        /// random interval. New models ignore the call.
        /// </summary>
        public void DontBlinkNow(float time)
        {
            if (isNewAvatar)
            {
                return;
            }

            eyeBlinkTime = time + UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
            RemoveBlink();
        }

        /// <summary>
        /// Opens the eyes on disable so the avatar is not left with its lids shut. While
        /// Game.Exited is set, nothing is touched.
        /// </summary>
        public void OnDisable()
        {
            if (Game.Exited)
            {
                return;
            }
            if (!isNewAvatar)
            {
                RemoveBlink();
            }
        }

        /// <summary>
        /// Sets blend shape 0 to fully open and shows both eye renderers. Each part is skipped when
        /// it is missing.
        /// </summary>
        private void RemoveBlink()
        {
            if (isNewAvatar)
            {
                return;
            }
            if(skin)
            {
                skin.SetBlendShapeWeight(0, 0f);
            }
            if (leftEyeRenderer != null)
            {
                leftEyeRenderer.enabled = true;
            }
            if (rightEyeRenderer != null)
            {
                rightEyeRenderer.enabled = true;
            }
        }

        /// <summary>
        /// Older models run the blink step first. Both kinds then aim at lookAt's position plus
        /// lookAtOffset, or at lookAtPosition plus lookAtOffset when lookAt is unset.
        /// </summary>
        public void Update()
        {
            // Skips blinking and eye movement while no camera sees the head. Without a head
            // renderer, the check is skipped and the work always runs.
            if (headRenderer != null)
            {
                if (!headRenderer.isVisible)
                {
                    return;
                }
            }

            Vector3 neckPosition;
            Vector3 eyeTargetPos;
            if (!isNewAvatar)
            {
                // At 60 per second, the lids go from open to shut in about 1/60 of a second.
                const float MAX_EYES_CLOSED_PERCENT_PER_SECOND = 60.0f;
                eyeBlinkTime -= Time.deltaTime;
                
                // The lids close while the timer is at or below zero, and open otherwise.
                if (eyeBlinkTime <= 0)
                    eyesClosedFactor += Time.deltaTime * MAX_EYES_CLOSED_PERCENT_PER_SECOND;
                else
                    eyesClosedFactor -= Time.deltaTime * MAX_EYES_CLOSED_PERCENT_PER_SECOND;
                
                // The eye renderers stay visible only while closure is under 0.1, so they vanish
                // as soon as the lids begin to close.
                bool eyesOpen = eyesClosedFactor < 0.1f;
                if (leftEyeRenderer != null) leftEyeRenderer.enabled = eyesOpen;
                if (rightEyeRenderer != null) rightEyeRenderer.enabled = eyesOpen;
                
                // The timer runs from 0 down to -0.2 while the eyes are closed, holding them shut
                // for about 0.2 seconds. Then a new interval is drawn and the lids reopen.
                if (eyeBlinkTime <= -0.2f)
                {
                    eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
                }

                // Keeps the factor in 0..1, so it cannot build up while the eyes stay open or
                // closed for many frames.
                eyesClosedFactor = Math.Min(1.0f, Math.Max(0.0f, eyesClosedFactor));

                if (skin != null) skin.SetBlendShapeWeight(0, eyesClosedFactor * 100.0f);
            }

            {
                // The eye origin sits eyeHeight along the head's up axis from the head position.
                neckPosition = head.position + eyeHeight * head.up;
                eyeTargetPos = (lookAt != null ? lookAt.position : lookAtPosition) + lookAtOffset;
                // Despite its name, this points from the target to the neck. Both branches negate
                // it after moving it into head space.
                Vector3 neckToTarget = neckPosition - eyeTargetPos;

                Debug.DrawLine(neckPosition, eyeTargetPos, Color.blue);

                // With a zero time step, such as a timeScale of 0, the eyes keep their last pose.
                if (Time.deltaTime <= 0) return;

                if (!isNewAvatar)
                {
                    Vector3 eyeTargetLocal = -head.transform.InverseTransformDirection(neckToTarget);
                    // Limits how far the eyes slide. For example, with radius 0.01, a head-space
                    // direction of length 2 keeps its direction but shrinks to length 0.01.
                    if (eyeTargetLocal.sqrMagnitude > eyeMoveRadius * eyeMoveRadius)
                    {
                        eyeTargetLocal = eyeTargetLocal.normalized * eyeMoveRadius;
                    }

                    // Dropping z keeps the eyes sliding in the head's x-y plane rather than moving
                    // forward or back.
                    eyeTargetLocal.z = 0;

                    {
                        // Both eyes take the left eye's smoothed position and reach the target in
                        // about 0.07 seconds. eyeVelocity carries the smoothing state between
                        // frames.
                        rightEye.localPosition = leftEye.localPosition = Vector3.SmoothDamp(leftEye.localPosition, eyeTargetLocal, ref eyeVelocity, 0.07f);
                    }
                }
                else
                {
                    //new avatar

                    //Direction to look towards in cartesian co-ordinates relative to the head ignoring clamps
                    neckToTarget = -head.transform.InverseTransformDirection(neckToTarget);

                    //Calculate the direction angles by turning the cartesian co-ordinates into spherical co-ordinates then clamping them
                    //horizontal rotation angle = twist
                    float horAngle = Vector3.Angle(neckToTarget, new Vector3(0, neckToTarget.y, neckToTarget.z));
                    // Vector3.Angle is never negative, so this caps the size at 20 degrees and the
                    // sign is restored from x below. For example, direction (1,0,1) gives 45,
                    // which is capped to 20.
                    horAngle = Mathf.Clamp(horAngle, -20f, 20f);

                    //vertical rotation angle = lean
                    float verAngle = Vector3.Angle(neckToTarget, new Vector3(neckToTarget.x, 0, neckToTarget.z));
                    // Abs makes a negative limit act like a positive one, so -25 still allows 25
                    // degrees up or down.
                    float maxAngle = Mathf.Abs(eyeVerticalLimit);
                    verAngle = Mathf.Clamp(verAngle, -maxAngle, maxAngle);

                    // Restores the side: a target on the head's negative x or y side gets a
                    // negative angle.
                    if (neckToTarget.x <= 0) { horAngle *= -1f; }
                    if (neckToTarget.y <= 0) { verAngle *= -1f; }

                    // The current angles are read from the right eye only, and both eyes receive
                    // the same result.
                    Vector3 eDir = rightEye.localEulerAngles;

                    // eye bones are rotated sideways
                    Vector3 eyeTarget = new Vector3(verAngle, 0f, 180f + horAngle);
                    // SmoothDampAngle takes the short way across the 0/360 seam, so going from 350
                    // to 10 passes through 0. horVelo and verVelo keep its speed between frames.
                    eyeTarget.z = Mathf.SmoothDampAngle(eDir.z, eyeTarget.z, ref horVelo, 0.07f);
                    eyeTarget.x = Mathf.SmoothDampAngle(eDir.x, eyeTarget.x, ref verVelo, 0.07f);

                    rightEye.localEulerAngles = eyeTarget;
                    leftEye.localEulerAngles = eyeTarget;
                }
            }
        }

        float horVelo;
        float verVelo;
    }
}
