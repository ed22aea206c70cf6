/*
 * Drives a pet animal's animator and NavMeshAgent from a small state machine run each frame in
 * Update. It starts out walking to the player and plays with the player once it is within one
 * unit. AnimationFinished either repeats the play animation or lets the pet wander to random
 * points on the navigation mesh, and after arriving it may switch to idling or to a play action
 * for a while. currentState records the animator state hash this script last started, so each
 * state is only cross-faded into once.
 */
using UnityEngine;
using UnityEngine.AI;

public class AnimalAI : MonoBehaviour
{
    public enum DogStates
    {
        IdleStand,
        SwitchPosition,
        Walk,
        Run,
        Jump,
        Play,
        Sit,
        BarkStand,
        BarkSit,
        IdleSit,
        PawSit
    };

    /// <summary>
    /// Selects which branch Update runs.
    /// </summary>
    enum MoveState
    {
        Idle,
        Action,
        Moving,
        PlayingWithPlayer
    };
    public Transform player;
    public Animator animator;
    public NavMeshAgent navMeshAgent;

    /// <summary>
    /// Hashed once in Start so Update can pass integers to the Animator.
    /// </summary>
    int speedHash;
    int idleHash;
    int walkHash;
    int runHash;
    int locomotionHash;
    int playHash;

    /// <summary>
    /// Hash of the animator state this script last switched to. It is not read back from the
    /// animator.
    /// </summary>
    int currentState;
    MoveState moveState;
    /// <summary>
    /// Counts down every frame in every mode and may go negative.
    /// </summary>
    float actionTimer;
    #region MonoBehaviour
    // Start is called before the first frame update
    void Start()
    {
        speedHash = Animator.StringToHash("Speed");
        locomotionHash = Animator.StringToHash("Locomotion");
        idleHash = Animator.StringToHash("A_idle");
        walkHash = Animator.StringToHash("A_walk");
        runHash = Animator.StringToHash("A_run");
        playHash = Animator.StringToHash("A_play");

        moveState = MoveState.PlayingWithPlayer;
    }

    void UpdateMoveTarget()
    {
        Vector2 dir2D = Random.insideUnitCircle;
        // Picks a random direction for a wander target.
        Vector3 dir = new Vector3(dir2D.x, 0f, dir2D.y).normalized;
        // The integer overload gives a distance from 5 to 9 units.
        float length = Random.Range(5, 10);
        // Snaps the point to the nearest navigation mesh position within that distance across all
        // areas. If none is found, the destination stays the same, and the Moving branch tries
        // again on its next frame.
        if (NavMesh.SamplePosition(transform.position + dir * length,out var hit, length, -1))
        {
            navMeshAgent.SetDestination(hit.position);
            navMeshAgent.isStopped = false;
        }
    }
    #region Obsolete at the moment
    // Update is called once per frame
    void Update()
    {
        actionTimer -= Time.deltaTime;
        switch (moveState)
        {
            case MoveState.PlayingWithPlayer:
                Vector3 dir = player.position - transform.position;
                // If not in play animation. Wait until play animation starts. Otherwise potential to play the play animation again when the dog reaches the player after the play animation. 
                if (currentState != playHash) // If this does not look reachable. It is at the moment. Java had leftover code. If you ever see dogs go away from the player just for .5 seconds without playing, that's this bug.
                {
                    // While the agent moves, only the locomotion animation is updated.
                    if (navMeshAgent.velocity.sqrMagnitude > 0)
                    {
                        UpdateMoveAnimation(navMeshAgent.velocity.magnitude);
                    }
                    else if (navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance && (!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude <= 0))
                    {
                        // Within one unit of the player, since the check uses the squared
                        // distance.
                        if (dir.sqrMagnitude <= 1)
                        {
                            transform.LookAt(player);
                            animator.CrossFade(playHash, 0f);
                            currentState = playHash;
                            animator.SetFloat(speedHash, 1.0f);
                            // Play lasts at least 5 seconds; AnimationFinished keeps repeating it
                            // until this timer runs out.
                            actionTimer = 5f;
                        }
                        else
                        {
                            // Stops 0.8 units short of the player. For example, with the player 3
                            // units away, the target is 2.2 units from the pet, which normally
                            // puts it within the one unit needed to start playing.
                            navMeshAgent.SetDestination(player.position - dir.normalized * .8f);
                            navMeshAgent.isStopped = false;
                        }
                    }
                }
                break;
            case MoveState.Idle:
                // The idle animation is cross-faded only on the first frame in this mode.
                if (currentState != idleHash)
                {
                    Debug.Log("start idling");
                    animator.CrossFade(idleHash, 0f);
                    currentState = idleHash;
                    animator.SetFloat(speedHash, 1.0f);
                }
                if (actionTimer <= 0)
                {
                    Debug.Log("stop idling");
                    moveState = MoveState.Moving;
                    // The integer Random.Range gives 3, 4 or 5.
                    actionTimer = Random.Range(3, 6);
                }
                break;
            case MoveState.Action:
                if (currentState != playHash)
                {
                    Debug.Log("start playing");
                    animator.CrossFade(playHash, 0f);
                    currentState = playHash;
                    animator.SetFloat(speedHash, 1.0f);
                }
                if (actionTimer <= 0)
                {
                    Debug.Log("stop playing");
                    moveState = MoveState.Moving;
                    actionTimer = Random.Range(3, 6);
                }
                break;
            case MoveState.Moving:
                {
                    // The current agent speed drives both the animation and the arrival check.
                    float speed = navMeshAgent.velocity.magnitude;
                    UpdateMoveAnimation(speed);

                    if (navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance && (!navMeshAgent.hasPath || speed <= 0))
                    {
                        if (currentState == locomotionHash || currentState == walkHash || currentState == runHash)
                        {
                            if (actionTimer <= 0)
                            {
                                // Random.Range(0, 2) yields 0 or 1, meaning Idle or Action, which
                                // then lasts 2 to 5 seconds.
                                moveState = (MoveState)Random.Range(0, 2);
                                actionTimer = Random.Range(2f, 5f);
                                break;
                            }
                        }
                        // Any other arrival picks a new wander target straight away.
                        UpdateMoveTarget();
                    }
                    break;
                }
        }
    }
    #endregion
    #endregion

    void UpdateMoveAnimation(float speed)
    {
        // A speed of zero leaves the animator unchanged.
        if (speed > 0)
        {
            if (currentState != locomotionHash)
            { 
                animator.CrossFade(locomotionHash, 0.1f);
                currentState = locomotionHash;
            }
            // The blend value is the speed as a fraction of the agent's maximum; for example, 1.75
            // out of 3.5 gives 0.5.
            animator.SetFloat(speedHash, speed / navMeshAgent.speed);
        }
    }

    public void AnimationFinished()
    {
        // Only do animation callback for play
        if (moveState == MoveState.PlayingWithPlayer)
        {
            // Once the 5 second play timer has run out, the pet leaves the player and wanders,
            // with 3 to 5 seconds on the timer.
            if (actionTimer <= 0)
            {
                moveState = MoveState.Moving;
                actionTimer = Random.Range(3, 6);
            }
            else
            {
                // Restarts the play state from its beginning. Layer -1 lets the animator find the
                // state on any layer.
                animator.Play(playHash, -1, 0);
            }
        }
    }
}
