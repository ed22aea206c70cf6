/*
 * Places the map camera on an orbit around a smoothed look point: the target's position plus
 * TargetOffset, pushed ahead along the avatar's NavMeshAgent velocity. Each LateUpdate eases the
 * current angles and distance toward the public orbit fields. It then puts the camera distance
 * units behind the look point along the orbit rotation and adds shake while ShakeTimer is
 * positive. Code that changes orbitDistance or the angles, as MapCameraVolume does, makes the
 * camera glide to the new values, and the Original* values recorded in Start let it restore the
 * authored setup. Outside play mode the camera snaps without smoothing.
 */
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Map camera.
    /// </summary>
    [ExecuteInEditMode]
    public class MapCamera : MonoBehaviour
    {
        // The avatar is the default target of the camera, but can also be swapped to something with SetTarget(Transform)
        [SerializeField]
        private bool alwaysTargetAvatar = true; // Simple fool-prevention

        [SerializeField]
        private Vector3 targetOffset = Vector3.zero;

        [Header("Orbit controls")]
        [Range(1, 100)]
        public float orbitDistance = 15;

        [Range(-180, 180)]
        public float orbitAngleHorizontal;

        [Range(20, 90)]
        public float orbitAngleVertical = 50;

        [Header("Smooth movement")]
        [SerializeField]
        private bool smoothFollow = true;

        [SerializeField]
        private float cameraTrackingSmooth = 0.3f;

        /// <summary>
        /// Seconds of avatar velocity to lead by: moving at 3 units/s with a value of 1 puts the
        /// look point 3 units ahead.
        /// </summary>
        [SerializeField]
        private float targetDirectionAdvance = 1f;

        [Header("Camera shake")]
        [SerializeField]
        private float shakeDisplacement = 0.2f;

        [SerializeField]
        private float shakeSpeed = 25f;

        public Transform cameraZoomPoint;

        // Runtime cache for smoothing
        private Vector3 cameraVelocity;
        /// <summary>
        /// Smoothed look point; the camera orbits this rather than the target itself.
        /// </summary>
        private Vector3 cameraTargetPos;
        private float currentDistance;
        private float currentAngleHorizontal;
        private float currentAngleVertical;
        /// <summary>
        /// Phases of the shake sine waves, randomized in Start and advanced only while shaking.
        /// </summary>
        private float angleX;
        private float angleY;
        private float rotationPhase;
        private float _shakeTimer;
        private float distanceVelocity;
        private float angleHorVelocity;
        private float angleVerVelocity;

        [Header("Camera target")]
        [SerializeField]
        private Transform target;

        // Used for setting the target direction.
        [SerializeField]
        private NavMeshAgent avatarNavMeshAgent;

        // Using single set target - reset target
        private Transform originalTarget;
        private Transform previousTarget;
        private float originalTrackingSmooth;

        public Vector3 TargetOffset
        {
            get => targetOffset;
            set => targetOffset = value;
        }

        public Vector3 OriginalTargetOffset { get; private set; }
        public float OriginalOrbitDistance { get; private set; }
        public float OriginalAngleHorizontal { get; private set; }
        public float OriginalAngleVertical { get; private set; }

        public float ShakeTimer
        {
            get => _shakeTimer;
            // Caps assigned values at 1.1, so a shake set here lasts about 1.1 s at most, with the
            // first 0.1 s at full strength.
            set => _shakeTimer = Mathf.Min(1.1f, value);
        }

        private void Start()
        {
            currentAngleHorizontal = orbitAngleHorizontal;
            currentAngleVertical = orbitAngleVertical;
            currentDistance = orbitDistance;

            // Captured before any volume can change the orbit; MapCameraVolume restores from these
            // on exit.
            OriginalOrbitDistance = orbitDistance;
            OriginalAngleHorizontal = orbitAngleHorizontal;
            OriginalAngleVertical = orbitAngleVertical;
            OriginalTargetOffset = TargetOffset;

            originalTrackingSmooth = cameraTrackingSmooth;

            angleX = Random.value * 2 * Mathf.PI;
            angleY = Random.value * 2 * Mathf.PI;
            rotationPhase = 0;

            if (Application.isPlaying)
            {
                // The fallback wiring to the avatar happens only in play mode.
                if (AvatarNavigator.HasInstance && alwaysTargetAvatar)
                {
                    if (target == null)
                    {
                        target = AvatarNavigator.Instance.transform;
                        Debug.LogWarning("Map Camera now targeting avatar, should set it in the scene though!");
                    }
                    if (avatarNavMeshAgent == null)
                    {
                        avatarNavMeshAgent = AvatarNavigator.Instance.GetComponent<NavMeshAgent>();
                        Debug.LogWarning("Map Camera found avatar nav mesh agent, should set it in the scene though!");
                    }
                }

                // The first placement is unsmoothed, so the camera starts on its target instead of
                // gliding in from its scene position.
                UpdateCamera(false);
            }

            // Recorded after the avatar fallback, so ResetTarget returns to the avatar when none
            // was assigned in the scene.
            originalTarget = target;
        }

        public void OverrideOrbitDistance(float dist)
        {
            // Jumps the current distance and zeroes its velocity while orbitDistance stays
            // unchanged, so the camera then eases back to orbitDistance over about 1.5 s.
            currentDistance = dist;
            distanceVelocity = 0f;
        }
        
        public void SnapToTargetValues()
        {
            // Current values are set to the targets and velocities are zeroed, so the next frame
            // has no easing left.
            currentDistance = orbitDistance;
            currentAngleHorizontal = orbitAngleHorizontal;
            currentAngleVertical = orbitAngleVertical;
            distanceVelocity = angleHorVelocity = angleVerVelocity = 0f; 
        }

        public void SetTarget(GameObject target)
        {
            // Only one level of history: a second SetTarget overwrites previousTarget.
            previousTarget = this.target;
            this.target = target.transform;
        }

        public void ResetTarget(bool resetSmooth)
        {
            target = originalTarget;

            if (resetSmooth)
                cameraTrackingSmooth = originalTrackingSmooth;
        }

        public void SetPreviousTarget(bool resetSmooth)
        {
            // previousTarget is not cleared here, so repeated calls keep returning to the same
            // transform.
            if (previousTarget != null)
                target = previousTarget;
            else
                target = originalTarget;

            if (resetSmooth)
                cameraTrackingSmooth = originalTrackingSmooth;
        }

        public void SetCameraTrackingSmoothing(float value)
        {
            cameraTrackingSmooth = value;
        }

        private void LateUpdate()
        {
            // smoothly is false outside play mode, so in the editor the camera snaps to its target
            // every frame.
            UpdateCamera(Application.isPlaying);
        }

        private void UpdateCamera(bool smoothly)
        {
            if (target != null)
            {
                LerpCameraValues(out float verAngle, out float horAngle, out float distance);

                Vector3 navMeshVel = Vector3.zero;
                Transform thisTrans = transform;
                
                // Extend target position to navigation direction of avatar.
                if (avatarNavMeshAgent != null)
                    navMeshVel = avatarNavMeshAgent.velocity;

                // The agent is independent of target, so the avatar's velocity still pushes the
                // look point even when another transform is being followed; with the agent stopped
                // this is just target plus offset.
                Vector3 advancedTarget = target.position + targetOffset + (navMeshVel * targetDirectionAdvance);
                Quaternion localRot = Quaternion.Euler(verAngle, horAngle, 0);
                
                if (smoothFollow && smoothly)
                {
                    // SmoothDamp reaches advancedTarget in roughly cameraTrackingSmooth seconds,
                    // and cameraVelocity carries over between frames. For that reason the
                    // unsmoothed branch zeroes it, so the camera does not lurch when smoothing
                    // resumes.
                    cameraTargetPos = Vector3.SmoothDamp(cameraTargetPos, advancedTarget, ref cameraVelocity, cameraTrackingSmooth);
                }
                else
                {
                    cameraTargetPos = advancedTarget;
                    cameraVelocity = Vector3.zero;
                }

                // Rotating (0, 0, -distance) puts the camera behind the look point along its own
                // forward axis, so with localRot applied it looks straight at cameraTargetPos. At
                // a vertical angle of 50 and a distance of 15, the camera is about 11.5 units
                // above the look point and 9.6 units back horizontally.
                Vector3 lookPos = cameraTargetPos + (localRot * new Vector3(0, 0, -distance)); 

                if (ShakeTimer > 0)
                {
                    ApplyCameraShake(ref lookPos, ref localRot);
                }

                // Rotation
                thisTrans.rotation = localRot;

                // Position
                thisTrans.position = lookPos;
            }
        }

        public void AddScreenShake(float val)
        {
            // This adds to the backing field directly, so the setter's 1.1 cap does not apply.
            // ApplyCameraShake still clamps intensity to 1, so a large value makes the shake last
            // longer, not stronger.
            _shakeTimer += val;
        }

        void ApplyCameraShake(ref Vector3 pos, ref Quaternion rotation)
        {
            angleX += Time.deltaTime * shakeSpeed;
            angleY += Time.deltaTime * shakeSpeed;
            rotationPhase += Time.deltaTime * shakeSpeed * 0.5f;

            // Decrease
            _shakeTimer -= Time.deltaTime;
            // The timer drops before the offset is computed; once it reaches zero the frame gets
            // no shake.
            if (_shakeTimer < 0)
            {
                _shakeTimer = 0;
                return;
            }

            // With 0.5 left on the timer the intensity is 0.5, so each axis jitters up to 0.1
            // units at the default displacement of 0.2.
            float shakeIntensity = Mathf.Min(ShakeTimer, 1f);
            float jitterX = Mathf.Sin(angleX) * shakeDisplacement * shakeIntensity;
            float jitterY = Mathf.Cos(angleY) * shakeDisplacement * shakeIntensity;

            // 0.01 radians in degrees, about 0.57: the peak roll around the view axis at full
            // intensity, oscillating at half shakeSpeed.
            float shakeRotateMod = 0.01f * Mathf.Rad2Deg;
            rotation.eulerAngles = rotation.eulerAngles + Vector3.forward * Mathf.Sin(rotationPhase) * shakeRotateMod * shakeIntensity;

            // Camera position in world space.
            // Always on camera's XY plane.
            pos = pos + new Vector3(jitterX, jitterY, 0);
        }

        // Camera smoothing
        void LerpCameraValues(out float verAngle, out float horAngle, out float distance)
        {
            // With zero delta time, as when paused or in edit mode, the current values are
            // returned without advancing the smoothing.
            if (Time.deltaTime <= 0)
            {
                verAngle = currentAngleVertical;
                horAngle = currentAngleHorizontal;
                distance = currentDistance;

                return;
            }

            // The angles ease over about 1 s vertically and 1.5 s horizontally, and the distance
            // over 1.5 s. These times are fixed and do not depend on cameraTrackingSmooth.
            verAngle = Mathf.SmoothDamp(currentAngleVertical, orbitAngleVertical, ref angleVerVelocity, 1f);
            horAngle = Mathf.SmoothDamp(currentAngleHorizontal, orbitAngleHorizontal, ref angleHorVelocity, 1.5f);
            currentAngleVertical = verAngle;
            currentAngleHorizontal = horAngle;

            distance = Mathf.SmoothDamp(currentDistance, orbitDistance, ref distanceVelocity, 1.5f);
            currentDistance = distance;
        }
    }
}
