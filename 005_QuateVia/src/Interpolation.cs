/*
 * Animates this object's position, local scale and rotation from Update. Each of the three
 * channels has its own start time, duration and mode flags. Methods such as Lerp, SmoothStep and
 * Scale record the current value as the start, together with a target and a duration. Every frame
 * Update recomputes the value from the fraction elapsed/duration, and it clears the mode flags
 * once that fraction passes 1. A movement can also follow a GameObject: the object's position plus
 * an offset is read again as the target each frame until the duration ends.
 */
using UnityEngine;

public class Interpolation : MonoBehaviour {
    private GameObject targetObject;
    private Vector3 gameObjectOffset;

    private Vector3 movingTo;

    private Vector3 movingFrom;

    /// <summary>
    /// Start times default to -10 s, so the end checks in Update treat every channel as finished
    /// from the first frame.
    /// </summary>
    private float movementStarted = -10f;

    private float movementDuration = 1f;

    /// <summary>
    /// moved, scaled and rotated stay true after the first request, and the mode flags alone decide
    /// whether anything is written.
    /// </summary>
    private bool moved;

    private bool lerp;

    private bool slerp;

    private bool smoothstep;

    private bool scaled;

    private bool scalingLerp;

    private bool scalingSmoothStep;

    private Vector3 scalingFrom;

    private Vector3 scalingTo;

    private float scalingStarted = -10f;

    private float scalingDuration = 1f;

    private Vector3 rotatingFrom = Vector3.zero;

    private Vector3 rotatingTo = Vector3.zero;

    private bool rotated;

    private bool rotationLerp;

    private float rotationStarted = -10f;

    private float rotationDuration = 1f;

    private bool rotationSmoothStep;

    private void Start() {
        if (targetObject == null) {
            gameObjectOffset = Vector3.zero;
        }
    }

    // Update is called once per frame
    private void Update() {
        if (targetObject != null) {
            // The target is read again each frame so that a moving object is followed. When the
            // duration ends, the link and the offset are dropped and the last target stays in
            // place.
            movingTo = targetObject.transform.position + gameObjectOffset;

            if (Time.time - movementStarted > movementDuration) {
                targetObject = null;
                gameObjectOffset = Vector3.zero;
            }
        }

        // The fraction is not clamped here, but Vector3.Lerp, Vector3.Slerp and Mathf.SmoothStep
        // clamp it to [0, 1], so frames past the end settle on the target.
        if (moved) {
            if (lerp) {
                transform.position = Vector3.Lerp(movingFrom, movingTo, (Time.time - movementStarted) / movementDuration);
            } else if (smoothstep) {
                // Each axis eases on its own. E.g. from 0 to 10 over 2 s, at 0.5 s (t = 0.25) the
                // value is 10·(3·0.0625 − 2·0.015625) = 1.5625.
                float _x = Mathf.SmoothStep(movingFrom.x, movingTo.x, (Time.time - movementStarted) / movementDuration);
                float _y = Mathf.SmoothStep(movingFrom.y, movingTo.y, (Time.time - movementStarted) / movementDuration);
                float _z = Mathf.SmoothStep(movingFrom.z, movingTo.z, (Time.time - movementStarted) / movementDuration);
                transform.position = new Vector3(_x, _y, _z);
            } else if (slerp) {
                // Slerp treats the positions as vectors from the world origin, so the path arcs
                // around the origin rather than running straight.
                transform.position = Vector3.Slerp(movingFrom, movingTo, (Time.time - movementStarted) / movementDuration);
            }
        }

        if (scaled) {
            if (scalingLerp) {
                transform.localScale = Vector3.Lerp(scalingFrom, scalingTo, (Time.time - scalingStarted) / scalingDuration);
            } else if (scalingSmoothStep) {
                float _x = Mathf.SmoothStep(scalingFrom.x, scalingTo.x, (Time.time - scalingStarted) / scalingDuration);
                float _y = Mathf.SmoothStep(scalingFrom.y, scalingTo.y, (Time.time - scalingStarted) / scalingDuration);
                float _z = Mathf.SmoothStep(scalingFrom.z, scalingTo.z, (Time.time - scalingStarted) / scalingDuration);
                transform.localScale = new Vector3(_x, _y, _z);
            }
        }

        if (rotated) {
            if (rotationLerp) {
                // Euler angles are interpolated one component at a time, so e.g. 350° to 10° turns
                // the long way through 180° instead of 20°.
                transform.rotation = Quaternion.Euler(Vector3.Lerp(rotatingFrom,
                        rotatingTo, (Time.time - rotationStarted) / rotationDuration));
            } else if (rotationSmoothStep) {
                float _x = Mathf.SmoothStep(rotatingFrom.x, rotatingTo.x, (Time.time - rotationStarted) / rotationDuration);
                float _y = Mathf.SmoothStep(rotatingFrom.y, rotatingTo.y, (Time.time - rotationStarted) / rotationDuration);
                float _z = Mathf.SmoothStep(rotatingFrom.z, rotatingTo.z, (Time.time - rotationStarted) / rotationDuration);
                transform.rotation = Quaternion.Euler(new Vector3(_x, _y, _z));
            }
        }

        // Flags are cleared only after this frame's write, which clamped its fraction above 1 to
        // the target, so each animation ends exactly on its target.
        if ((Time.time - scalingStarted) / scalingDuration > 1.0f) {
            scalingSmoothStep = false;
            scalingLerp = false;
        }

        if ((Time.time - movementStarted) / movementDuration > 1.0f) {
            lerp = false;
            slerp = false;
            smoothstep = false;
        }

        if ((Time.time - rotationStarted) / rotationDuration > 1.0f) {
            rotationLerp = false;
            rotationSmoothStep = false;
        }
    }

    /// <summary>
    /// Freezes every channel where it is. moved, scaled and rotated stay true but do nothing
    /// without a mode flag, and a follow target is not cleared.
    /// </summary>
    public void StopAll() {
        scalingSmoothStep = false;
        scalingLerp = false;
        lerp = false;
        slerp = false;
        smoothstep = false;
        rotationLerp = false;
        rotationSmoothStep = false;
    }

    /// <summary>
    /// Starts from wherever the object is now, so calling it during an animation carries on
    /// smoothly from the current point.
    /// </summary>
    public void Lerp(Vector3 target, float duration) {
        targetObject = null;
        moved = true;
        lerp = true;
        smoothstep = false;
        slerp = false;
        movementStarted = Time.time;
        movementDuration = duration;
        movingTo = target;
        movingFrom = transform.position;
    }

    public void SmoothStep(Vector3 target, float duration) {
        targetObject = null;
        moved = true;
        smoothstep = true;
        slerp = false;
        lerp = false;
        movementStarted = Time.time;
        movementDuration = duration;
        movingTo = target;
        movingFrom = transform.position;
    }

    /// <summary>
    /// Follows target for the duration of the move, because Update replaces movingTo with the
    /// target's current position each frame.
    /// </summary>
    public void SmoothStep(GameObject target, float duration) {
        SmoothStep(target.transform.position, duration);
        targetObject = target;
        gameObjectOffset = Vector3.zero;
    }

    /// <summary>
    /// Like the overload above, with a fixed world offset added to the followed position.
    /// </summary>
    public void SmoothStep(GameObject target, float duration, Vector3 offset) {
        SmoothStep(target.transform.position + offset, duration);
        targetObject = target;
        gameObjectOffset = offset;
    }

    /// <summary>
    /// Scales linearly from the current local scale toward target; the scale channel has no slerp
    /// mode.
    /// </summary>
    public void Scale(Vector3 target, float duration) {
        scaled = true;
        scalingLerp = true;
        scalingSmoothStep = false;
        scalingFrom = transform.localScale;
        scalingTo = target;
        scalingStarted = Time.time;
        scalingDuration = duration;
    }

    public void ScaleSmoothStep(Vector3 target, float duration) {
        scaled = true;
        scalingLerp = false;
        scalingSmoothStep = true;
        scalingFrom = transform.localScale;
        scalingTo = target;
        scalingStarted = Time.time;
        scalingDuration = duration;
    }

    /// <summary>
    /// Clears only the movement modes; a follow target is still tracked in movingTo until its time
    /// ends, but it is no longer applied.
    /// </summary>
    public void StopMoving() {
        lerp = false;
        slerp = false;
        smoothstep = false;
    }
}
