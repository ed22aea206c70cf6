/*
 * Scene-wide controller that sends the avatar to clicked map points and reports its arrival.
 * NavigateTo snaps the target onto reachable navmesh, sets stopping distance and gaze, computes a
 * path and hands it to AvatarLocomotion, storing a one-shot finished callback. Locomotion, or the
 * fallback in Update, fires that callback through CallFinishedListener when movement ends. While
 * the avatar moves toward a clicked object, FixedUpdate lets that object observe the agent. An
 * idle event fires once after the avatar stands still for secondsBeforeIdle and is re-armed by
 * each navigation.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace QuateVia.adventuremap {
[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent)), RequireComponent(typeof(AvatarLocomotion))]
public class AvatarNavigator : MonoBehaviour {
    [Header("Idling")] 
    [SerializeField] private float secondsBeforeIdle = 2f;
    public UnityEvent onIdleEvent = new UnityEvent();

    public Vector3 TargetPos { get { return agent.destination; } }

    public DefaultDelegate onNavigationFinished;

    bool wasMoving;
    float idleTimer;
    bool idleEventFired;

    UnityEngine.AI.NavMeshAgent agent;
    AvatarLocomotion locomotion;

    private static AvatarNavigator _instance;

    public static bool HasInstance { get { return _instance != null; } }

    public static AvatarNavigator Instance {
        get {
            return _instance;
        }
    }

    int walkableMask;
    MapObjectClickable navigationTargetClickable;

    public MapObjectClickable GetNavigationTargetClickable() {
        return navigationTargetClickable;
    }

    void Awake() {
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        locomotion = GetComponent<AvatarLocomotion>();
        // The last Awake wins. OnDestroy clears it so HasInstance becomes false.
        _instance = this;

        // The Walkable area plus one more fixed area bit. Every navmesh sampling in this class
        // uses this mask.
        walkableMask = (1 << NavMesh.GetAreaFromName("Walkable")) | 16;
    }

    void OnDisable() {
        // A pending callback is dropped, so it never fires after the avatar is disabled.
        onNavigationFinished = null;
    }

    void OnDestroy() {
        _instance = null;
    }

    /// <summary>
    /// Drops the point onto terrain from 5 units above (searching up to 30 units down), rebuilds
    /// the local navmesh around it, then snaps to walkable navmesh within 10 units. If nothing is
    /// found, the avatar is placed unsnapped and false is returned.
    /// </summary>
    public bool SetStartingPosition(Vector3 pos) {
        RaycastHit hit;

        // first raycast downward to find the terrain pos
        if (Physics.Raycast(pos + new Vector3(0, 5f, 0), Vector3.down, out hit, 30, 1 << LayerMask.NameToLayer("Terrain"))) {
            pos = hit.point;
        }

        LocalizedNavMesh.Instance.UpdateNavMeshWithPosition(pos);

        bool samepleSuccessful = false;

        NavMeshHit navmeshHit;
        if (NavMesh.SamplePosition(pos, out navmeshHit, 10f, walkableMask)) {
            agent.Warp(navmeshHit.position);
            transform.position = navmeshHit.position;

            samepleSuccessful = true;
        }
        else {
            Debug.LogWarning("Didn't find suitable position for the avatar near " + pos);
            agent.Warp(pos);
            transform.position = pos;
        }
        locomotion.enabled = true;

        return samepleSuccessful;
    }

    /// <summary>
    /// Moves both agent and transform. It can first drop the point onto terrain like
    /// SetStartingPosition, then snap it to a point the agent can reach.
    /// </summary>
    public void Warp(Vector3 pos, bool raycastToTerrain, bool sampleNavMesh=false) {
        RaycastHit hit;
        if (raycastToTerrain && Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down, out hit, 30, 1 << LayerMask.NameToLayer("Terrain"))) {
            pos = hit.point;
        }
        if (sampleNavMesh) {
            pos = SamplePositionFromNavMeshThatAgentCanReach(pos);
        }

        agent.Warp(pos);
        transform.position = pos; // just in case

    }

    /// <summary>
    /// Snaps within 4 units, then, if the agent is on the navmesh, returns the last corner of a
    /// path to that point. An unreachable point therefore becomes the end of a partial path; off
    /// the navmesh, the sampled point is returned as is.
    /// </summary>
    private Vector3 SamplePositionFromNavMeshThatAgentCanReach(Vector3 pos) {
        NavMeshPath path = new NavMeshPath();

        // first find position AT the navmesh
        NavMeshHit navmeshSample;
        if (NavMesh.SamplePosition(pos, out navmeshSample, 4f, walkableMask)) {
            pos = navmeshSample.position;
        }

        if (agent.isOnNavMesh) {
            agent.enabled = true;
            agent.CalculatePath(pos, path);
            // if a path was found, use the point where it ends
            if (path.status != NavMeshPathStatus.PathInvalid) {
                var corners = path.corners;
                for (int i = 1; i < corners.Length; i++) {
                    Debug.DrawLine(corners[i - 1], corners[i], Color.blue, 5);
                }

                // just sample the last corner point instead
                pos = corners[corners.Length - 1];
            }
        }

        return pos;
    }

    public void StopNavigating() {
        locomotion.StopMoving();
        navigationTargetClickable = null; // stop navigation

        // Fires any pending callback at once, so callers waiting for arrival are still notified.
        CallFinishedListener();
    }

    /// <summary>
    /// Returns false only when no path could be computed, and then drops the listener without
    /// calling it.
    /// </summary>
    public bool NavigateTo(Vector3 targetPos, MapObjectClickable clickedObject, float stoppingDistance = -1, DefaultDelegate navigationFinishedListener=null, float activationRadius=-1, bool visualizeClick=true) {
        navigationTargetClickable = clickedObject;

        // A global NavMesh setting, so it affects every agent in the scene.
        UnityEngine.AI.NavMesh.avoidancePredictionTime = 0; // avoiding all the other characters reduces the amount of obscure paths

        // the object can warp the avatar tho
        if (Ekapeli.CheatsEnabled || AdventureMapLevelSelector.AvatarWarping) {
            // Level-selector warping always jumps, while cheats jump only with Ctrl or Command
            // held. The listener is assigned before StopNavigating so it fires immediately.
            if (AdventureMapLevelSelector.AvatarWarping || (global::GInput.GetKey(KeyCode.LeftControl) || global::GInput.GetKey(KeyCode.LeftCommand))) {
                // sample to nearest nav mesh
                NavMeshHit warpNavmeshSample;
                if (NavMesh.SamplePosition(targetPos, out warpNavmeshSample, 4f, walkableMask)) {
                    targetPos = warpNavmeshSample.position;
                }
                
                onNavigationFinished = navigationFinishedListener;
                Warp(targetPos, false);
                StopNavigating();
                if (AdventureMapLevelSelector.HasInstance) {
                    AdventureMapLevelSelector.Instance.VisualizeClick(targetPos, NavMeshPathStatus.PathPartial);
                }
                return true;
            }
        }

        var origTargetPos = targetPos;


        // sample a position that we can actually reach with navmesh
        targetPos = SamplePositionFromNavMeshThatAgentCanReach(targetPos);

        // if clicked on object and sampled point is not equal, we have to use the object activation radius
        if (clickedObject != null) {
            var diff = origTargetPos - targetPos;
            // The sampled point lies at least 0.1 units (0.01 squared) from the click. The avatar
            // then stops within 0.5 units instead of the caller's distance.
            if (diff.sqrMagnitude >= 0.01f) { // it's not the same pos, object maybe blocks the navmesh
                stoppingDistance = 0.5f;
            }
        }

        // A negative distance restores the default captured in AvatarLocomotion.Start.
        if (stoppingDistance >= 0)
            agent.stoppingDistance = stoppingDistance;
        else
            agent.stoppingDistance = locomotion.DefaultStoppingDistance;

        // draw a small cross on the clicked point
        Debug.DrawLine(targetPos + new Vector3(-1, 0, 0), targetPos + new Vector3(1, 0, 0), Color.red, 2);
        Debug.DrawLine(targetPos + new Vector3(0, 0, -1), targetPos + new Vector3(0, 0, 1), Color.red, 2);

        locomotion.OverrideLookAtPosition(targetPos, -1f);
        locomotion.IsLooking = true;

        // A new navigation re-arms the idle event.
        idleTimer = 0f;
        idleEventFired = false;


        NavMeshPath path = new NavMeshPath();

        // enable agent so we can calculate paths
        agent.enabled = true;

        // make sure the agent is on a navmesh
        NavMeshHit navmeshSample;
        // After StopMoving the agent may be off the mesh. It is put back within 10 units so a path
        // can be calculated.
        if (!agent.isOnNavMesh && NavMesh.SamplePosition(agent.transform.position, out navmeshSample, 10f, walkableMask)) {
            agent.Warp(navmeshSample.position);
        }

        NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        if (agent.isOnNavMesh) {
            agent.CalculatePath(targetPos, path);
            status = path.status;
        }


        if (visualizeClick && AdventureMapLevelSelector.HasInstance) {
            // Shows the originally clicked point, not the snapped one, together with the path
            // status.
            AdventureMapLevelSelector.Instance.VisualizeClick(origTargetPos, status);
        }

        if (status == NavMeshPathStatus.PathInvalid) {
            onNavigationFinished = null;
            return false;
        }

        // we are actually able to start moving
        agent.SetPath(path);

        locomotion.StartMoving();

        // Reset so the fallback in Update fires only after movement has actually been seen.
        wasMoving = false;

        // assign the callback
        onNavigationFinished = navigationFinishedListener;

        return true;
    }
    
    void FixedUpdate() {
        // Runs only while both a clicked target and a pending callback exist.
        if (locomotion.IsMoving && navigationTargetClickable != null && onNavigationFinished != null) {
            navigationTargetClickable.NavigationUpdate(this, agent);
        }
    }
    

    // Check if we miss an OnNavigationFinished event
    void Update() {
        // Fallback: once movement has been seen and the avatar stops with a callback still
        // pending, the callback is fired here.
        if (!locomotion.IsMoving) {
            if (wasMoving && onNavigationFinished != null) {
                CallFinishedListener();
                wasMoving = false;
            }

            if (!idleEventFired) {
                idleTimer += Time.deltaTime;

                if (idleTimer >= secondsBeforeIdle) {
                    if (onIdleEvent != null) {
                        onIdleEvent.Invoke();
                        idleEventFired = true;
                    }
                    // Subtracting keeps any overshoot, but idleEventFired stops further firing
                    // until the next navigation.
                    idleTimer -= secondsBeforeIdle;
                }
            }
        }
        else {
            // is moving
            if (locomotion.IsMoving) {
                idleTimer = 0;
                wasMoving = true;
            }
        }
    }

    internal void CallFinishedListener() {
        if (onNavigationFinished != null) {
            // The field is cleared before the call, so a callback that starts a new navigation
            // keeps its new listener, and a nested call does nothing.
            var tmp = onNavigationFinished;
            onNavigationFinished = null;
            tmp();
        }
    }
}
}
