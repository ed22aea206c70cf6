/*
 * Flips a plate holder with GoKitLite tweens between a hidden pose, tipped 90 degrees about x, and
 * an upright visible pose, and tells one listener when a flip finishes. Rotate levels the plate
 * and starts a tween whose duration follows the angle left to turn. The completion handler created
 * in Awake invokes the stored handler and then clears it. ResetRotation and OnDestroy stop tweens
 * through StopRotating, and CurrentRotation reads the pose from the transform's Euler angles.
 */
using UnityEngine;
using Prime31.GoKitLite;

public class RotatingItem : MonoBehaviour
{
    public delegate void RotationChangedHandler(RotatingItem target, RotationPosition from, RotationPosition to);

    public delegate void RotatingObjectHandler(ShootingTrialObject trialObject);

    public enum RotationPosition
    {
        HIDDEN,
        VISIBLE,
        ROTATING
    }

    public GameObject plate;
    public ShootingTrialObject trialObject;
    public bool IsHit { get { return isHit; } }

    [SerializeField] ParticleSystem sparklesEffect;
    [HideInInspector] [SerializeField] bool isHit;

    private static readonly float rotationSpeed = 180f;
    private static readonly Vector3 hiddenRotation = new Vector3(90f, 0f, 0f);
    private static readonly Vector3 visibleRotation = new Vector3(0f, 0f, 0f);

    private int rotationTweenId = -1;
    private int facingTweenId = -1;

    private RotatingObjectHandler _rotationDoneEvent;
    private System.Action<Transform> animListener;

    /// <summary>
    /// Holds at most one handler: an add is ignored while a handler is already set. The handler is
    /// cleared once a flip completes or the item is reset.
    /// </summary>
    public event RotatingObjectHandler rotationDoneEvent
    {
        add
        {
            if (_rotationDoneEvent == null)
            {
                _rotationDoneEvent -= value;
                _rotationDoneEvent += value;
            }
        }
        remove
        {
            _rotationDoneEvent -= value;
        }
    }

    public RotationPosition CurrentRotation
    {
        get
        {
            // Compares against each pose with a squared tolerance of 0.0001, so any angle between
            // the two counts as ROTATING.
            if (Vector3.SqrMagnitude(transform.eulerAngles - visibleRotation) <= 0.0001f)
                return RotationPosition.VISIBLE;
            else if (Vector3.SqrMagnitude(transform.eulerAngles - hiddenRotation) <= 0.0001f)
                return RotationPosition.HIDDEN;
            else
                return RotationPosition.ROTATING;
        }
    }

    public bool IsRotating { get { return CurrentRotation == RotationPosition.ROTATING; } }

    void Awake()
    {
        // Created once so every rotation tween gets the same completion handler. It calls the
        // stored listener with this item's trial object and then drops it, which makes each
        // subscription one-shot.
        animListener = (trans) =>
        {
            if (_rotationDoneEvent != null)
            {
                _rotationDoneEvent(trialObject);
            }

            _rotationDoneEvent = null;
        };

        ResetRotation();


    }

    public void ResetRotation()
    {
        StopRotating();
        transform.localRotation = Quaternion.Euler(hiddenRotation);
        plate.transform.localRotation = Quaternion.identity;
        isHit = false;
        _rotationDoneEvent = null;
    }

    void OnDestroy()
    {
        StopRotating();
    }

    public void PlayEffects()
    {
        sparklesEffect.Play();
    }

    public void Rotate(RotationPosition position)
    {
        // Already at the requested pose: the handler runs at once and is not cleared.
        if (CurrentRotation == position)
        {
            if (_rotationDoneEvent != null)
            {
                _rotationDoneEvent(trialObject);
            }
        }
        else
        {
            // The plate's rigidbody is made kinematic so physics does not move it while it is
            // turned back to level over 0.5 s.
            plate.GetComponent<Rigidbody>().isKinematic = true;

            StopRotating();

            if (plate.transform.localEulerAngles.sqrMagnitude > 0.0001f)
            {
                GoKitLite.Tween t = GoKitLite.instance.localRotationTo(plate.transform, 0.5f, Vector3.zero);
                t.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                facingTweenId = t.getId();
            }

            Vector3 targetValue;
            switch (position)
            {
                case RotationPosition.HIDDEN:
                    targetValue = hiddenRotation;
                    break;
                case RotationPosition.VISIBLE:
                    targetValue = visibleRotation;
                    break;
                default:
                    Debug.LogWarning("Tried to start a plate rotating to an invalid state: " + CurrentRotation.ToString());
                    return;
            }

            // Duration is the largest Euler difference divided by 180 degrees per second: from
            // hidden (90, 0, 0) to visible the difference is 90, which gives 0.5 s.
            Vector3 diff = transform.eulerAngles - targetValue;
            float angle = Mathf.Max(Mathf.Abs(diff.x), Mathf.Max(Mathf.Abs(diff.y), Mathf.Abs(diff.z)));
            float time = angle / rotationSpeed;

            GoKitLite.Tween tween = GoKitLite.instance.rotationTo(transform, time, targetValue);
            tween.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            tween.setCompletionHandler(animListener);
            rotationTweenId = tween.getId();
        }
    }

    public void StopRotating()
    {
        StopAllCoroutines();

        // Tween ids are stopped only when a GoKitLite instance already exists.
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(rotationTweenId);
            GoKitLite.instance.stopTween(facingTweenId);
        }
    }
}
