/*
 * Turns a hidden map spot into whatever reward or level it reveals, and keeps that choice across
 * saves. Spawn asks MapRandomSpawns for a prefab through DoSpawn, places it on the terrain, and
 * stores the new object's map ID in spawnedObjectID. The spawned object then either stays hidden
 * until OnActivate, which is reached directly, through ActivateDelayed and Update, or after
 * loading, or it is shown at once. Activated, spawnedObjectID and any pending delay are written by
 * SerializeBytes, and FindSpawnedObject uses the stored ID to find the object again after a
 * reload.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using QuateVia.adventuremap.serialization;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapRandomNode : MapNodeState, IPathBlockingObject, IAdventureMapCallback
    {
        /// <summary>
        /// Map node spawn types that correspond to <see cref="MapNodeState.NodeType"/> types.
        /// </summary>
        [Flags]
        public enum RandomNodeSpawnType
        {
            /// <summary>
            /// Each value is a single bit, so a node can allow several types by OR-ing them, e.g.
            /// Shop | Chest = 1 | 8 = 9.
            /// </summary>
            Shop = 1,
            StickerBook = 2,
            Chest = 8,
            Fluff = 64,
            PetSurprise = 128,
            Jukebox = 256,
        }

        public override NodeType Type { get { return NodeType.RandomNode; } }
        public bool Activated { get; internal set; }

        [Header("Random node")]
        [BitMask, Tooltip("Types of dynamic nodes that can spawn here. Levels can always spawn.")]
        public RandomNodeSpawnType allowedSpawnableNodes = (RandomNodeSpawnType)(-1);
        [SerializeField, Tooltip("If true, the thing spawned here is visible (revealed) without user interaction. Useful for \"dead end\" random nodes, so the player can see what's waiting at the end of the path.")]
        bool alwaysVisibleAfterSpawning;
        [Tooltip("When activating other nodes (such as clearing levels) within this distance from this random node, it is also auto-activated.")]
        public float autoActivationDistance = 10f;

        /// <summary>
        /// A value of 0 means nothing has been recorded; OnActivate and BlocksPathUntilActivated
        /// check for 0 before looking the object up.
        /// </summary>
        int spawnedObjectID;
        GameObject spawnedObject;
        /// <summary>
        /// Counts down in Update; any value above zero means an activation is still pending, and
        /// BlocksPathUntilActivated treats that like being activated.
        /// </summary>
        float delayToActivate;

        /// <summary>
        /// Any exception during spawning is logged and the node is disabled, so one bad spawn does
        /// not stop the rest of the map from generating.
        /// </summary>
        internal void Spawn(MapRandomSpawns randomSpawns, AdventureMap map) {
            try {
                bool level = DoSpawn(gameObject, out spawnedObject, allowedSpawnableNodes, randomSpawns, map, true);
                if(spawnedObject != null) {
                    spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;
                }
                // A level is activated at once; any other spawn decides here whether it is shown
                // now or stays hidden until the player activates this node.
                if(!level) {
                    bool open = alwaysVisibleAfterSpawning;
                    if(!alwaysVisibleAfterSpawning) {
                        // Without an IRandomNodeSpawnable component, open stays false and the
                        // spawn starts hidden.
                        var spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
                        if(spawnable != null) {
                            open = spawnable.IsVisibleAfterSpawning();
                        }
                    }
                    else {
                        int id = GetComponent<IdentifiableMapObject>().mapObjectID;
                        int pathCount = map.PathManager.CountAllPathsForNode(id);
                        // The always-visible setting is overruled when more than one path meets
                        // this node, and the spawn stays hidden.
                        if(pathCount > 1) {
                            Debug.LogError("Random node " + gameObject.name + " has several path connections while having \"Always visible after spawning\" set! That setting is intended for dead-ends only, where only one path connects to the node.", gameObject);
                            open = false;
                        }
                    }
                    if(open) {
                        OnActivate();
                    }
                    else {
                        // Hidden until OnActivate turns it back on.
                        spawnedObject.SetActive(false);
                    }
                }
                else {
                    OnActivate();
                }
            }
            catch(Exception x) {
                Debug.LogError("Unable to spawn random node " + gameObject + "!: " + x);
                gameObject.SetActive(false);
            }
        }

        /// <returns> If a level was spawned </returns>
        internal static bool DoSpawn(GameObject spawner, out GameObject spawnedObject, RandomNodeSpawnType allowedSpawnableNodes, MapRandomSpawns randomSpawns, AdventureMap map, bool allowLevelSpawns) {
            Vector3 spawnPos = spawner.transform.position;
            var level = false;
            var chosenPrefab = randomSpawns.ChooseSpawnable(allowedSpawnableNodes, spawnPos, spawner);
            // A null choice means no allowed type can spawn, so the map's plain level prefab is
            // used instead.
            if(chosenPrefab == null) {

                chosenPrefab = map.levelNodePrefab;
                level = true;
                if(!allowLevelSpawns) {
                    spawnedObject = null;
                    return true;
                }
            }
            // Casts down from 5 units above the spawner for up to 50 units, hitting only the
            // Terrain layer; on a miss the spawner's own position is used unchanged.
            if(Physics.Raycast(spawnPos + new Vector3(0f, 5f, 0f), Vector3.down, out RaycastHit rch, 50f, 1 << LayerMask.NameToLayer("Terrain"))) {
                spawnPos = rch.point;
                var terrainPlacer = chosenPrefab.GetComponent<PlaceOnTerrain>();
                if(terrainPlacer != null) {
                    // Lets a prefab sit at a fixed offset from the terrain hit point.
                    spawnPos += terrainPlacer.offset;
                }
            }
            InstantiateSpawn(spawner, spawnPos, out spawnedObject, chosenPrefab, map);
            return level;
        }

        public void OnMapSaved() { }
        
        public void OnMapLoaded() {
            // Delayed by 0.1 seconds rather than run at once, so the check happens after loading
            // has finished this call.
            EventScheduler.Instance.ScheduleEvent(OpenIfSpawnMissing, 0.1f);
        }
        
        private void OpenIfSpawnMissing()
        {
            try
            {
                // Unity's overloaded == makes this true when the component or object has been
                // destroyed before the scheduled call runs.
                if (this == null || gameObject == null)
                {
                    return;
                }
                if (GetComponent<SaveableMapObject>().ParentMap == null)
                {
                    return;
                }
                if (FindSpawnedObject() == null)
                {
                    var mrn = GetComponent<IdentifiableMapObject>();
                    // Creation is queued only when the node sits between a closed and an open
                    // path, which is where a missing spawn would leave the player stuck.
                    if (AdventureMap.Instance.PathManager.IsNextToAClosedPath(mrn) && AdventureMap.Instance.PathManager.IsNextToAnOpenPath(mrn))
                    {
                        Debug.Log("Open up", gameObject);
                        AdventureState.Instance.QueueLevelCreation(GetComponent<IdentifiableMapObject>());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e, gameObject);
            }
        }

        static void InstantiateSpawn(GameObject spawner, Vector3 spawnPos, out GameObject spawnedObject, GameObject spawnPrefab, AdventureMap map) {
            spawnedObject = DynamicMapObject.InstantiatePrefab(spawnPrefab, map);
            // Parented with worldPositionStays false, then given its world position, so the
            // terrain-adjusted spawnPos is what it ends up at.
            spawnedObject.transform.SetParent(map.levelNodesHolder.transform, false);
            spawnedObject.transform.position = spawnPos;
            var spawnableNode = spawnedObject.GetComponent<SpawnableNode>();
            if(spawnableNode == null) {
                Debug.LogError("Prefabs spawned by RandomNode need to have SpawnableNode-component!", spawnPrefab);
                // The object has already been instantiated at this point; it simply has no link
                // back to its spawner.
                return;
            }
            // Records this spawner's ID on the spawned node so the two can be matched later.
            spawnableNode.SpawnerObjectID = spawner.GetComponent<IdentifiableMapObject>().mapObjectID;
        }

        /// <summary>Activate this random node after a certain delay.</summary>
        public void ActivateDelayed(float delay) {
            // Update triggers OnActivate once this reaches zero; the value is also saved, so a
            // pending activation survives a reload.
            delayToActivate = delay;
        }

        void Update() {
            if(delayToActivate > 0f) {
                delayToActivate -= Time.deltaTime;
                // Fires only on the frame the countdown crosses zero, so OnActivate runs once per
                // ActivateDelayed call.
                if(delayToActivate <= 0f) {
                    OnActivate();
                }
            }
        }

        public override void OnActivate() {
            // Makes activation idempotent: the timer, the spawn code and other callers can all
            // reach this without revealing twice.
            if(Activated) { return; }
            if(spawnedObject == null && spawnedObjectID != 0) {
                FindSpawnedObject();
            }
            // Unity's bool conversion also treats a destroyed object as missing.
            if(!spawnedObject) {
                Debug.LogError("Couldn't find spawned object, cannot activate! Spawn ID: " + spawnedObjectID);
                // When the spawn is lost, a level is queued for this node instead and the marker
                // is hidden, so the path is not left blocked.
                AdventureState.Instance.QueueLevelCreation(GetComponent<IdentifiableMapObject>());
                gameObject.SetActive(false);
                return;
            }
            spawnedObject.SetActive(true);
            // The spawned object takes the place of this marker on the map.
            gameObject.SetActive(false);
            Activated = true;

            var spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
            if(spawnable != null) {
                spawnable.OnSpawnedNodeReveal();
            }
        }

        /// <summary>
        /// Trace: before activation with no ID recorded the result is true; after activation with a
        /// spawned shop, whose own check returns false, the result is false; with an ID whose
        /// object cannot be found, the result is false.
        /// </summary>
        public bool BlocksPathUntilActivated() {
            if(Activated || delayToActivate > 0f) {
                if(FindSpawnedObject()) {
                    var pbo = spawnedObject.GetComponent<IPathBlockingObject>();
                    if(pbo != null) {
                        if(!pbo.BlocksPathUntilActivated()) {
                            return false;
                        }
                    }
                }
            }
            if(spawnedObjectID != 0) {
                if(!FindSpawnedObject()) {
                    return false;
                }
            }
            return true;
        }

        GameObject FindSpawnedObject() {
            // Keeps the previous spawnedObject reference when the lookup finds nothing, so the
            // result may still be null.
            var miss = GetComponent<SaveableMapObject>().ParentMap.FindMapObjectByID(spawnedObjectID, false);
            if(miss != null) {
                spawnedObject = miss.gameObject;
            }

            return spawnedObject;
        }

        public void UnblockPath() {
            // Spawning opens the blocked surrounding path
        }

        #region Serialization
        /// <summary>
        /// Writes 9 bytes: a 1-byte bool, a 4-byte int and a 4-byte float, in the order
        /// DeserializeBytes reads them.
        /// </summary>
        public override byte[] SerializeBytes() {
            using(var ms = new MemoryStream()) {
                using(var writer = new BinaryWriter(ms)) {
                    writer.Write(Activated);
                    writer.Write(spawnedObjectID);
                    writer.Write(delayToActivate);
                }

                return ms.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes) {
            using(var ms = new MemoryStream(bytes)) {
                using(var reader = new BinaryReader(ms)) {
                    Activated = reader.ReadBoolean();
                    spawnedObjectID = reader.ReadInt32();
                    delayToActivate = 0f;
                    // The delay is read only when bytes remain, so data holding just the bool and
                    // the ID still loads, with no pending activation.
                    if(ms.Position < ms.Length) {
                        delayToActivate = reader.ReadSingle();
                    }
                }
            }
        }
        #endregion
    }
}
