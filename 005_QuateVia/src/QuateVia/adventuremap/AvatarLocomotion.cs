/*
 * Drives the avatar's walking from a NavMeshAgent and turns its head toward where it is going.
 * StartMoving and StopMoving switch the agent on and off. Each frame, Update feeds the agent's
 * speed to the animator and aims the eyes at the next steering point; when the avatar comes to
 * rest after starting, it stops the agent and reports to AvatarNavigator. In the animator's IK
 * pass the head then turns gradually toward the same target with a fading look-at weight.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.adventuremap {
[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent)), RequireComponent(typeof(EyeFollower))]
public class AvatarLocomotion : MonoBehaviour {
    [Header("Walking animation")]
    [SerializeField] private float walkAnimationSpeed = 1f;

    [Header("Look At")]
    private Vector3 lookAtTargetPosition;
    [SerializeField] private float lookAtCoolTime = 0.2f;
    [SerializeField] private float lookAtHeatTime = 0.2f;
    [SerializeField] private float headTurningSpeed = 1f;
    [SerializeField] private float lookAtDelay = 0.5f;
    private Transform head;
    private Vector3 lookAtPosition;
    private float lookAtWeight;
    private float lookAtOverrideTime;

    internal static readonly int ANIM_SPEED = Animator.StringToHash("Speed");

    private Animator _animController;
    public Animator AnimController {
        get {
            if (_animController == null) {
                _animController = gameObject.GetComponentInChildren<Animator>();
            }
            return _animController;
        }
    }

    private UnityEngine.AI.NavMeshAgent agent;
    private EyeFollower eyeFollower;
    private int startedMovingOnFrame;
    private MapCamera mapCamera;
    private bool isNewAvatar;

    /// <summary>
    /// Uses velocity rather than remaining distance. The 0.001 threshold is a squared speed,
    /// roughly 0.03 units per second.
    /// </summary>
    public bool IsMoving {
        get {
            if (agent == null)
                return false;

            // remainingDistance doesn't seem to update when the agent is facing the target, but velocity does
            return agent.velocity.sqrMagnitude > 0.001f;
        }
    }

    public bool IsLooking {get;set;}

    internal float DefaultStoppingDistance { get; private set; }

    /// <summary>
    /// The target is placed 5 units from the avatar along the direction to pos, so far and near
    /// points give the same gaze distance. Without a positive duration, the override holds for
    /// lookAtDelay (0.5 s by default).
    /// </summary>
    internal void OverrideLookAtPosition(Vector3 pos, float duration = -1f) {
        var dif = pos - transform.position;
        lookAtTargetPosition = transform.position + dif.normalized * 5;

        if (duration > 0)
            lookAtOverrideTime = duration;
        else
            lookAtOverrideTime = lookAtDelay;
    }

    private AvatarFootstepEffects footstepEffects;

    void Awake() {
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        footstepEffects = GetComponent<AvatarFootstepEffects>();
    }


    void Start() {
        agent.enabled = true;
        // Snaps the agent onto the navmesh at the current position before anything else uses it.
        agent.Warp(transform.position);

        agent.updateRotation = true; // they instruct to disable updateRotation, but then the avatar doesn't move at all :D

        // Captured before any NavigateTo call changes stoppingDistance, so a negative argument
        // there can restore the inspector value.
        DefaultStoppingDistance = agent.stoppingDistance;

        // IK callbacks arrive on the animator's object, so a dispatcher there forwards them to
        // OnAnimatorIKEvent.
        AnimController.gameObject.AddOrGetComponent<AnimatorEventDispatcher>().onAnimatorIK += OnAnimatorIKEvent;

        eyeFollower = GetComponent<EyeFollower>();
        var avatar = GetComponent<BaseAvatar>();

        head = eyeFollower.head.transform;
        lookAtTargetPosition = lookAtPosition = head.position + head.forward * 3;
        IsLooking = true;

        isNewAvatar = avatar.IsNewAvatarModel;
        eyeFollower.lookAtPosition = lookAtTargetPosition + Vector3.up * 0.7f;

        var mapView = AdventureMap.Instance;
        mapCamera = mapView.MapCamera.GetComponent<MapCamera>();

        if (footstepEffects != null) {
            footstepEffects.InitializeFootstepEffects(avatar);
        }

        // The agent stays disabled until a navigation starts.
        StopMoving();
    }


    public void StartMoving() {
        agent.enabled = true;
        
        if (agent.isOnNavMesh) {
            agent.isStopped = false;
        }

        agent.updateRotation = true;

        IsLooking = true;

        // Read by Update to ignore the first frames after starting, before the agent has gained
        // speed.
        startedMovingOnFrame = Time.frameCount;
    }


    public void StopMoving() {
        if (agent.isOnNavMesh) {
            agent.ResetPath();
            agent.isStopped = true;
        }

        agent.updateRotation = false;
        agent.velocity = Vector3.zero;

        // Update returns early while the agent is off the navmesh, so a stopped avatar does no
        // per-frame work.
        agent.enabled = false;

        // stop animating
        if (AnimController != null) {
            AnimController.SetFloat(ANIM_SPEED, 0);
        }

        if (footstepEffects != null) {
            footstepEffects.EnableEffect(false);
        }
    }


    void Update() {
        if (!agent.isOnNavMesh) {
            return;
        }

        Vector3 velocity = agent.velocity;
        float speedSqr = velocity.sqrMagnitude;
        // The animator speed is the fraction of full agent speed times walkAnimationSpeed. Half
        // speed with a multiplier of 1 gives 0.5.
        AnimController.SetFloat(ANIM_SPEED, velocity.magnitude / agent.speed * walkAnimationSpeed);

        if (speedSqr > 0 && agent.remainingDistance > agent.stoppingDistance && agent.hasPath) {
            // step to target
            var lookAtPos = lookAtTargetPosition;
            // While an override counts down, the gaze holds on its target. Afterwards it aims one
            // unit past the steering target along the avatar's facing.
            if (lookAtOverrideTime > 0)
                lookAtOverrideTime -= Time.deltaTime;
            else 
                lookAtPos = agent.steeringTarget + transform.forward;

            lookAtPos.y = head.position.y;
            lookAtTargetPosition = lookAtPos;
            eyeFollower.lookAtPosition = lookAtPos;

            // In giant mode each walking frame adds camera shake in proportion to animation speed
            // (speed 1.0 adds 0.025), and footstep particles follow the feet.
            if (AvatarAnimationAudio.GiantMode && mapCamera != null) {
                var speed = AnimController.GetFloat(ANIM_SPEED);
                mapCamera.ShakeTimer += speed*0.025f;

                if (footstepEffects != null) {
                    footstepEffects.UpdateEffect();
                }
            }

        }
        else if (speedSqr < 0.0001f) {
            // facing target
            var lookAtP = lookAtTargetPosition;
            lookAtP.y = head.position.y;
            eyeFollower.lookAtPosition = lookAtP;
            
            // we might not have moved for a couple frames after starting, so we check this
            if (!agent.isStopped && Time.frameCount > startedMovingOnFrame + 1) {
                StopMoving();

                // Called after StopMoving. The navigator clears its listener before invoking it.
                AvatarNavigator.Instance.CallFinishedListener();
            }
        }
    }

    void OnAnimatorIKEvent(int layerIndex) {
        Vector3 head = this.head.position;

        // Flattens both points to head height so the head turns only horizontally.
        lookAtTargetPosition.y = lookAtPosition.y = head.y;

        float weight = IsLooking ? 1f : 0f;

        // if in same direction as avatar, add distance
        var dirToTargetPrev = lookAtTargetPosition - head;
        // For the new model, a target within 1.5 units is pushed 2 units further out along the
        // same direction.
        if (isNewAvatar && dirToTargetPrev.sqrMagnitude <= 1.50f * 1.50f) {
            lookAtTargetPosition += dirToTargetPrev.normalized * 2f;
        }

        var dirToLookAt = lookAtPosition - head;

        var dirToTarget = lookAtTargetPosition - head;

        // Turn speed scales with the squared gap between the current and wanted directions,
        // reaching full speed at a gap of 3 units. A gap of 1.5 gives 2.25 / 9 = 0.25.
        float rotateSpeedMultiplier = Mathf.Clamp01((dirToTarget - dirToLookAt).sqrMagnitude / 9f);

        dirToLookAt = Vector3.RotateTowards(dirToLookAt, dirToTarget, headTurningSpeed * Time.deltaTime * rotateSpeedMultiplier, float.PositiveInfinity);

        // prevent tilting by flattening y
        dirToLookAt.y = 0;

        if (isNewAvatar) {
            head += eyeFollower.eyeHeight*0.7f * Vector3.up; // for new avatar, we bring the look point a bit down so the avatar doesn't look upwards too much
        }
        
        lookAtPosition = head + dirToLookAt;

        // straighten to target
        float changeTime = (weight > lookAtWeight) ? lookAtHeatTime : lookAtCoolTime;

        // The weight ramps toward 1 over lookAtHeatTime or toward 0 over lookAtCoolTime. With 0.2
        // s, a full change takes 0.2 seconds either way.
        lookAtWeight = Mathf.MoveTowards(lookAtWeight, weight, Time.deltaTime / changeTime);

        // The arguments are overall, body, head, eyes and clamp weights. The new model uses no
        // body turn and a clamp of 0.6.
        if (isNewAvatar)
            AnimController.SetLookAtWeight(lookAtWeight, 0, 0.5f, 0f, 0.6f);
        else
            AnimController.SetLookAtWeight(lookAtWeight, 0.1f, 0.5f, 0f, 0.5f);

        AnimController.SetLookAtPosition(lookAtPosition);
    }
}
}
