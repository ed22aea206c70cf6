/*
 * Moves an NPC over the NavMesh and, once it stops, turns it toward an optional face target.
 * MoveTo swaps the obstacle for the agent. Update watches velocity and drives the animator speed.
 * When motion ends, it fires the one-shot listener and calls StopMoving, which swaps back to the
 * obstacle. The obstacle state and the face target's map object ID are saved, and the ID is
 * resolved again on load.
 */
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(SaveableMapObject))]
    public class NPCNavigator : SaveableScript
    {
        [SerializeField]
        private float speedAnimMul = 1f;
        
        /// <summary>
        /// Velocity above the 0.001 squared threshold (about 0.03 units per second) counts as
        /// moving; a null agent counts as still.
        /// </summary>
        public bool IsMoving
        {
            get { 
                if (agent == null) return false;
                return agent.velocity.sqrMagnitude > 0.001f;
            }
        }
        
        private Transform faceTarget;
        private int faceTargetID;
        
        private NavMeshAgent agent;
        private Animator animController;
        private bool hasParamSpeed;
        /// <summary>
        /// True once motion has been seen since the last MoveTo; its drop back to still is what
        /// marks arrival.
        /// </summary>
        private bool wasMoving;
        private DefaultDelegate onDestinationReached;
        
        private NavMeshObstacle obstacle;

        private void Awake()
        {
            agent = GetComponent<NavMeshAgent>();
            animController = gameObject.GetComponentInChildren<Animator>();
            obstacle = GetComponentInChildren<NavMeshObstacle>();
            
            // The speed float is only set when the controller declares it, so controllers without
            // that parameter are never written to.
            if (animController != null) {
                // Evaluate if controller has speed parameter
                hasParamSpeed = false;
                foreach(var param in animController.parameters) {
                    if(param.nameHash == AvatarLocomotion.ANIM_SPEED) {
                        hasParamSpeed = true;
                        break;
                    }
                }
            } else {
                hasParamSpeed = false;
            }
            
            StopMoving();
        }

        private void Update()
        {
            if (agent == null || Time.timeScale <= 0f) return;
            // MoveTo clears wasMoving, so the listener fires only after the agent has first picked
            // up speed and then stopped.
            if(!IsMoving && wasMoving)
            {
                CallFinishedListener();
                StopMoving();
            }

            if (IsMoving)
            {
                if(hasParamSpeed) {
                  // Animator speed is the fraction of top speed times speedAnimMul: a velocity of
                  // 1.5 with an agent speed of 3 and a multiplier of 2 gives 1.
                  animController.SetFloat(AvatarLocomotion.ANIM_SPEED, agent.velocity.magnitude / agent.speed 
                                                              * speedAnimMul);
                }
                wasMoving = true;
            }
            else if(faceTarget != null)
            {
                // Facing is applied only while idle, along the direction to the target with
                // WithY(0f) applied.
                transform.forward = (faceTarget.position - transform.position).WithY(0f);
            }
        }
        
        public void SetFaceTarget(IdentifiableMapObject target)
        {
            if (target == null) {
                faceTarget = null;
                faceTargetID = 0;
            }
            else {
                faceTarget = target.transform;
                faceTargetID = target.mapObjectID;
            }
        }
        public void ResetFaceTarget()
        {
            faceTarget = null;
            faceTargetID = 0;
        }

        public void MoveTo(Vector3 destination, DefaultDelegate destinationReachedListener = null)
        {
            // The obstacle is turned off before the agent is enabled, so the NPC doesn't block its
            // own path.
            if (obstacle != null) obstacle.enabled = false;
            wasMoving = false;
            onDestinationReached = destinationReachedListener;
            agent.enabled = true;
            agent.destination = destination;
        }
        
        public void StopMoving()
        {
            // ResetPath and isStopped are only touched while the agent is placed on the NavMesh,
            // since Unity rejects them otherwise.
            if(agent.isOnNavMesh)
            {
                agent.ResetPath();
                agent.isStopped = true;
            }
            agent.velocity = Vector3.zero;
            agent.enabled = false;
            wasMoving = false;
            if (obstacle != null) obstacle.enabled = true;
            if (animController != null && hasParamSpeed) {
                animController.SetFloat(AvatarLocomotion.ANIM_SPEED, 0f);
            }
        }
        
        private void CallFinishedListener()
        {
            if(onDestinationReached != null)
            {
                // The listener is cleared before it runs, so a listener that calls MoveTo with a
                // new callback keeps that callback.
                var onDestinationReachedTemp = onDestinationReached;
                onDestinationReached = null;
                onDestinationReachedTemp();
            }
        }
        
        /// <summary>
        /// Layout: one version byte, the obstacle's enabled and carving flags, then the face target
        /// ID as a four-byte integer, seven bytes in all; without an obstacle both flags are false.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)0); // Version
                if (obstacle != null)
                {
                    writer.Write(obstacle.enabled);
                    writer.Write(obstacle.carving);
                }
                else
                {
                    writer.Write(false);
                    writer.Write(false);
                }
                if(faceTarget != null)
                    writer.Write(faceTargetID);
                else
                    writer.Write(0);
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            using (var reader = new BinaryReader(stream))
            {
                reader.ReadByte(); // skip version byte
                var obstacleEnabled = reader.ReadBoolean();
                var obstacleCarving = reader.ReadBoolean();
                if (obstacle != null)
                {
                    obstacle.enabled = obstacleEnabled;
                    obstacle.carving = obstacleCarving;
                }

                faceTarget = null;
                faceTargetID = reader.ReadInt32();
                if (faceTargetID != 0)
                {
                    // Resolving needs AdventureMap.Instance and the target object to be loaded; if
                    // it isn't found, faceTarget stays null while the ID is kept, and the next
                    // save writes 0.
                    var target = AdventureMap.Instance.FindMapObjectByID(faceTargetID);
                    if(target != null) faceTarget = target.transform;
                }
            }
        }

    }
    
}
