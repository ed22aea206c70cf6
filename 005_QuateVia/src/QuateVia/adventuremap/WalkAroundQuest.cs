/*
 * Makes a map character walk on the NavMesh once it is woken, either wandering to random nearby
 * points or following a map object or the avatar, and saves that state. WakeUp, Sleep and
 * DeserializeBytes change the wake flag and then call UpdateAnim. UpdateAnim switches between the
 * NavMeshObstacle and the NavMeshAgent and caches the agent that Update drives, so Update does
 * nothing until UpdateAnim has run with an agent present. One timer serves both the off-mesh warp
 * retry and the wander interval. The saved bytes hold the version, the wake flag, the stop
 * distance, the follow flag and the target ID.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.conversation;
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap {
    [RequireComponent (typeof(UnityEngine.AI.NavMeshAgent))]
    public class WalkAroundQuest : SaveableScript {

        bool wake = false;
        public float WalkTime = 5f;
        public float WalkRange = 10f;
        /// <summary>
        /// A negative value leaves the agent's own stoppingDistance untouched, because UpdateAnim
        /// only applies values of zero or more.
        /// </summary>
        float stopDistance = -1f;

        /// <summary>
        /// Setting this before the agent is cached only stores the value, and UpdateAnim applies it
        /// later when it finds the agent.
        /// </summary>
        public float StopDistance {
            get { return stopDistance; }
            set {
                stopDistance = value;

                // update any existing nav agents
                if( agent != null )
                    agent.stoppingDistance = value;
            }
        }


        UnityEngine.AI.NavMeshAgent agent;

        /// <summary>
        /// Counts down in seconds and is shared by the warp retry every 5 seconds and the wander
        /// interval, so time left from one state carries over into the other.
        /// </summary>
        float timer = 0;
        public bool followTarget = false;
        public IdentifiableMapObject target;

        Animator animController;
        bool hasParamSpeed;
        /// <summary>
        /// Last destination sent in follow mode, kept so the agent only repaths when the target has
        /// moved more than 0.5 units from it.
        /// </summary>
        Vector3 destination;

        /// <summary>
        /// Caches the Animator and whether it has the Speed parameter, so Update never sets a
        /// parameter the controller lacks; UpdateAnim also makes the agent and obstacle match the
        /// wake flag.
        /// </summary>
        void OnEnable() {
            animController = gameObject.GetComponentInChildren<Animator>();
            UpdateAnim();

            hasParamSpeed = false;
            if( animController != null ) {
                foreach( AnimatorControllerParameter p in animController.parameters ) {
                    // avatar locomotion has an animation controller parameter "Speed"
                    if( p.nameHash == AvatarLocomotion.ANIM_SPEED ) {
                        hasParamSpeed = true;
                        break;
                    }
                }
            }
        }

        void Update() {

            if( agent != null && agent.enabled ) {
                // An agent off the mesh can't take destinations, so every 5 seconds it tries to
                // warp to a NavMesh point within 1 unit of its position, and it stays put if none
                // is found.
                if( !agent.isOnNavMesh ) {
                    timer -= Time.deltaTime;
                    if( timer < 0 ) {
                        timer = 5f;
                        // Find neares nav mesh point and warp agent into it
                        if( UnityEngine.AI.NavMesh.SamplePosition( transform.position, out UnityEngine.AI.NavMeshHit hit, 1f, -1 ) ) {
                            agent.Warp( hit.position );
                        }
                    }
                }
                else {
                    if( hasParamSpeed ) {
                        // Speed is normalised against the agent's maximum speed, so full speed
                        // gives 1 and standing still gives 0.
                        animController.SetFloat( AvatarLocomotion.ANIM_SPEED, agent.velocity.magnitude / agent.speed );
                    }

                    if( followTarget ) {
                        Vector3 targetPos;
                        if( target == null ) {
                            //follow avatar
                            targetPos = AvatarNavigator.Instance.transform.position;
                        }
                        else { 
                            targetPos = target.transform.position;
                        }

                        // Example: a target that has moved 0.3 units since the last destination
                        // sends nothing, while one that has drifted 0.6 units requests a new path.
                        if( Vector3.Distance( destination, targetPos ) > 0.5f ) {
                            agent.destination = destination = targetPos;
                        }
                    }
                    else {
                        timer -= Time.deltaTime;
                        if( timer < 0 ) {
                            // The int overload of Random.Range excludes the maximum, so with
                            // WalkTime 5 the next pick comes after 5 or 6 seconds.
                            timer = WalkTime + UnityEngine.Random.Range( 0, 2 );

                            // Optimization: pick target only when this object is relatively near the screen
                            if( CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera, transform.position) ) {

                                // Takes a random point up to WalkRange away and snaps it to the
                                // nearest NavMesh position within WalkRange on any area; when none
                                // is found, the retry waits a tenth of the interval, for example
                                // 0.5 or 0.6 seconds instead of 5 or 6.
                                if( UnityEngine.AI.NavMesh.SamplePosition( UnityEngine.Random.insideUnitSphere * WalkRange + transform.position, out UnityEngine.AI.NavMeshHit hit, WalkRange, -1) ) {
                                    agent.destination = hit.position;
                                }
                                else {
                                    // if nav space is blocked due to something.. let's retry sooner
                                    timer *= 0.1f;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool IsWake() {
            return wake;
        }

        /// <summary>
        /// Only the first call after sleeping acts, and the first wander target comes after
        /// WalkTime seconds; during an enabled conversation the agent switch waits for the
        /// conversation's end through UpdateAnimLater.
        /// </summary>
        [ContextMenu("Wake up")]
        public void WakeUp() {
            if( !wake ) {
                wake = true;
                timer = WalkTime;

                // Play a bit around the time of dialog using this as an excuse for realism;
                // make it seem that when interacting avatar is reacting on something happening
                if( ConversationSystem.HasInstance && ConversationSystem.Instance.enabled ) {
                    ConversationSystem.Instance.conversationEndCallback += UpdateAnimLater;
                }
                else {
                    UpdateAnim();
                }
            }
        }

        /// <summary>
        /// With updateState false only the flag changes, so the agent and obstacle keep their state
        /// until UpdateAnim runs again, for instance on the next WakeUp or on deserialisation.
        /// </summary>
        public void Sleep(bool updateState) {
            wake = false;
            if( updateState ) {
                if( hasParamSpeed ) {
                    animController.SetFloat( AvatarLocomotion.ANIM_SPEED, 0 );
                }
                UpdateAnim();
            }
        }

        /// <summary>
        /// Unsubscribes itself from the end callback so it fires once per WakeUp, then applies
        /// UpdateAnim one second after the conversation ends.
        /// </summary>
        void UpdateAnimLater() {
            StartCoroutine( UpdateAnimLaterRoutine() );
            ConversationSystem.Instance.conversationEndCallback -= UpdateAnimLater;
        }

        IEnumerator UpdateAnimLaterRoutine() {
            yield return new WaitForSeconds( 1f );
            UpdateAnim();
        }

        /// <summary>
        /// Resolves the name with FindApproximate and logs an error without waking when nothing
        /// matches.
        /// </summary>
        public void StartFollowing(string name) {
            GameObject obj = GameObjectExtensions.FindApproximate(name);
            if( obj == null ) {
                Debug.LogError( "Didn't find GameObject '" + name + "' to follow!" );
                return;
            }
            StartFollowing( obj );
        }

        /// <summary>
        /// When the object lacks IdentifiableMapObject the error is logged but the character still
        /// wakes; target is then null, so in follow mode Update heads for the avatar. followTarget
        /// itself is not changed here.
        /// </summary>
        public void StartFollowing(GameObject targetObj) {
            target = targetObj.GetComponent<IdentifiableMapObject>();
            if( target == null ) {
                Debug.LogError( "Follow target object " + targetObj + " is not an identifiable map object!", targetObj );
            }
            WakeUp();
        }

        /// <summary>
        /// Keeps the obstacle and the agent in opposite states: a sleeping character carves the
        /// NavMesh as an obstacle, and a woken one walks as an agent. This is also where the agent
        /// reference used by Update and StopDistance gets cached.
        /// </summary>
        void UpdateAnim() {

            // disable other components..
            UnityEngine.AI.NavMeshObstacle comp = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
            if( comp != null ) {
                comp.enabled = !wake;
            }

            agent = GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
            if( agent != null ) {
                agent.enabled = wake;
                if( stopDistance >= 0 ) {
                    agent.stoppingDistance = stopDistance;
                }
            }

            if( wake ) {

                // Quick'n'dirty hack:
                // Deactivate NavMeshSpace if such exists.. this oughta be the most common case for
                // this behaviour and if the character is "mounted" into a wall, it'll mean that
                // the wall is still there and might be causing unnecessary obstacles when pathfinding

                NavMeshSpace obs = GetComponent<NavMeshSpace>();
                if( obs != null ) {
                    obs.makeNavMeshSpace = false;
                }
            }
        }

        // Serialization

        // Version: 1 = initial ver.
        const int VERSION = 1;

        /// <summary>
        /// Layout: int version, bool wake, float stopDistance, bool followTarget, then int target
        /// mapObjectID with 0 meaning no target; DeserializeBytes reads the fields in this same
        /// order.
        /// </summary>
        public override byte[] SerializeBytes() {
            using ( MemoryStream stream = new MemoryStream() ) {
                using ( BinaryWriter writer = new BinaryWriter( stream ) ) {

                    writer.Write( VERSION );

                    writer.Write( wake );
                    writer.Write( stopDistance );
                    writer.Write( followTarget );
                    if( target != null ) {
                        writer.Write( target.mapObjectID );
                    }
                    else {
                        writer.Write( 0 );
                    }
                }
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes) {
            using ( MemoryStream stream = new MemoryStream( bytes ) ) {
                using ( BinaryReader reader = new BinaryReader( stream ) ) {

                    try {
                        // A read failure such as truncated data is logged, keeps the fields
                        // already read and skips UpdateAnim.
                        int ver = reader.ReadInt32();
                        wake = reader.ReadBoolean();

                        if( ver >= 1 ) {
                            stopDistance = reader.ReadSingle();
                            followTarget = reader.ReadBoolean();
                            int targetID = reader.ReadInt32();
                            if( targetID != 0 ) {
                                // The saved ID is turned back into an object through AdventureMap,
                                // and an ID of 0 clears the target.
                                target = AdventureMap.Instance.FindMapObjectByID( targetID, false );
                                targetID = 0;
                            }
                            else {
                                target = null;
                            }
                        }

                        // Reapplies the agent and obstacle state, together with the loaded
                        // stopDistance, for the restored wake flag.
                        UpdateAnim();
                    }
                    catch( System.Exception e ) {
                        Debug.LogException( e );
                    }
                }
            }
        }

    }
}
