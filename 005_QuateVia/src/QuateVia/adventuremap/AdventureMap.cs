/*
 * Builds and persists the play state of one adventure map scene. InitializeMap chooses a start
 * portal and an end portal. It prunes portals and random nodes that cannot be reached from the
 * start, fills unused portals and random nodes with spawnables, and places the avatar. Every
 * identifiable object registers in a shared ID dictionary. SaveContent writes the non-plain
 * entries of that dictionary into the player's progress under SaveName, and LoadContent replays
 * them, restores parenting and recovers the avatar. Both then notify IAdventureMapCallback
 * components, and CallMapEvents is what finally re-enables quest triggering after either path.
 */
using System;
using QuateVia.adventuremap.serialization;
using QuateVia.adventuremap.conversation;
using QuateVia.player;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine.Rendering;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// ExecuteInEditMode makes Awake and OnDestroy run in the editor as well, which is why Start,
    /// SaveContent and LoadContent check Application.isPlaying.
    /// </summary>
    [DisallowMultipleComponent, RequireComponent(typeof(MapNodeManager), typeof(MapPathManager)), ExecuteInEditMode]
    public class AdventureMap : MonoBehaviour
    {
        /// <summary>
        /// Written as the first byte of every save, and compared on load so that saves from a newer
        /// format are flagged with a warning.
        /// </summary>
        private const byte MAP_SAVE_BIN_VERSION = 1;
        
        /// <summary>
        /// Assigned in the inspector; nothing in this class reads it.
        /// </summary>
        public DynamicMapAssets dynamicMapAssets;
        /// <summary>
        /// Assigned in the inspector; nothing in this class reads it.
        /// </summary>
        public IdentifiableMapObject levelNodesHolder;

        /// <summary>
        /// Read by code outside this class; nothing here uses it.
        /// </summary>
        public bool zoomInWhenEntering = true;
        /// <summary>
        /// Interior maps may lack portals, so a missing start or end portal is not logged as an
        /// error for them.
        /// </summary>
        public bool isInteriorMap = false;

        /// <summary>
        /// Assigned in the inspector; nothing in this class reads it.
        /// </summary>
        [Header("Prefabs")]
        public GameObject levelNodePrefab;

        /// <summary>
        /// Passed to MapRandomSpawns and to every node spawn during InitializeMap, together with
        /// the requirements list below.
        /// </summary>
        [Header("Random Node Spawnables")]
        public MapRandomSpawns randomSpawnables;
        /// <summary>
        /// Handed to MapRandomSpawns.BeginSpawning along with randomSpawnables.
        /// </summary>
        [SerializeField]
        private List<SpawnRequirement> spawnRequirements = null;
        /// <summary>
        /// The default of ~0 sets every flag bit, so by default every spawn type is allowed on
        /// leftover portals.
        /// </summary>
        [SerializeField, BitMask, Tooltip("Types of dynamic nodes that can spawn over unused portals. Levels can always spawn.")]
        private MapRandomNode.RandomNodeSpawnType portalAllowedSpawnables = (MapRandomNode.RandomNodeSpawnType)~0;

        /// <summary>
        /// Exposed for other classes; this class only stores the multiplier.
        /// </summary>
        [Range(0.5f, 1.5f), Tooltip("Multiplier for the random node auto-activation distance. Reduce for smaller maps, possibly enlarge for bigger maps.")]
        public float autoActivationDistMul = 1f;

        /// <summary>
        /// Only touched when overrideLighting is set, and may be null.
        /// </summary>
        public Light sunLight;
        /// <summary>
        /// Copied into RenderSettings in Start only when overrideLighting is true, so the value
        /// used while baking can differ from the one used at runtime.
        /// </summary>
        [Header("Lighting Override"), SerializeField, Tooltip("Ambient light is set to this value at runtime. Allows using different ambient when baking map lighting.")]
        private Color ambientLight = Color.gray;
        /// <summary>
        /// Applied to sunLight in Start, under the same overrideLighting condition as the ambient
        /// colour.
        /// </summary>
        [SerializeField]
        private Color sunLightColor = Color.white;
        /// <summary>
        /// Applied to sunLight in Start together with sunLightColor.
        /// </summary>
        [SerializeField]
        private float sunLightIntensity = 1f;
        /// <summary>
        /// When false, Start leaves the scene's lighting exactly as it was baked.
        /// </summary>
        [SerializeField]
        private bool overrideLighting = false;

        /// <summary>
        /// CallMapEvents invokes exactly one of these two events, depending on whether the map was
        /// restored from a save or freshly initialized.
        /// </summary>
        [Header("Events")]
        [SerializeField]
        private UnityEvent onMapInitialized = new UnityEvent();
        [SerializeField]
        private UnityEvent onMapLoaded = new UnityEvent();

        /// <summary>
        /// Singleton reference. The most recently awakened map replaces any earlier one, and it is
        /// cleared only by the map that currently holds it.
        /// </summary>
        private static AdventureMap _instance;
        /// <summary>
        /// Lets callers test for a live map without dereferencing Instance.
        /// </summary>
        public static bool HasInstance { get { return _instance != null; } }
        public static AdventureMap Instance { get { return _instance; } }
        /// <summary>
        /// Fetched in Awake from the same GameObject; RequireComponent guarantees that the
        /// component exists.
        /// </summary>
        public MapNodeManager NodeManager { get; private set; }
        /// <summary>
        /// Fetched in Awake from the same GameObject; RequireComponent guarantees that the
        /// component exists.
        /// </summary>
        public MapPathManager PathManager { get; private set; }
        /// <summary>
        /// Created fresh in Awake and cleared in OnDestroy, so its contents live exactly as long as
        /// this map.
        /// </summary>
        public ConversationCache ConversationCache { get; private set; }

        /// <summary>
        /// Key under which this map's bytes are stored in the player's progress dictionary;
        /// InitializeMap sets it from the adventure state.
        /// </summary>
        private string _saveName;
        public string SaveName { get { return _saveName; } set { _saveName = value; } }

        /// <summary>
        /// Captured once in Awake from Camera.main; a camera swapped in later is not picked up.
        /// </summary>
        public Camera MapCamera { get; private set; }

        /// <summary>
        /// Registry of every map object by ID. Entries are either live objects or Deleted markers
        /// that carry no object, and SaveContent iterates this dictionary to decide what to
        /// persist.
        /// </summary>
        private Dictionary<int, IdentifiableObjectInfo> mappedObjects = new Dictionary<int, IdentifiableObjectInfo>();
        /// <summary>
        /// 0 means no start portal was chosen or loaded. LoadContent also uses it as the fallback
        /// warp target for the avatar.
        /// </summary>
        internal int startPortalID;
        /// <summary>
        /// 0 means no end portal was chosen. It is only set during InitializeMap and is never
        /// saved.
        /// </summary>
        internal int endPortalID;
        /// <summary>
        /// Remembered on the first load so that later loads can reset the avatar to its original
        /// scale.
        /// </summary>
        private Vector3? avatarDefaultScale;

        /// <summary>
        /// Unity runs this before any Start, so other components can use Instance, NodeManager and
        /// PathManager from their own Start methods.
        /// </summary>
        private void Awake()
        {
            if (_instance != null)
            {
                Debug.LogWarning("AdventureMap instance already exists, overriding the singleton: " + _instance.gameObject.name + ". This may cause issues!");
            }
            // The newer map wins even when another instance is still alive, and the warning above
            // is the only trace of the replacement.
            _instance = this;

            ErrorLog.LogWithoutConsole("Using AdventureMap from scene " + gameObject.scene.name + "..");

            ConversationCache = new ConversationCache();

            NodeManager = GetComponent<MapNodeManager>();
            PathManager = GetComponent<MapPathManager>();
            MapCamera = Camera.main;

            // Quest triggers stay disabled from here until CallMapEvents runs, so objects that
            // load or spawn during setup cannot fire quests early.
            MapQuestTrigger.CanTriggerQuests = false;
        }

        /// <summary>
        /// The play-mode check keeps edit-mode execution from overwriting the scene's stored
        /// RenderSettings.
        /// </summary>
        private void Start()
        {
            if (Application.isPlaying && overrideLighting)
            {
                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.ambientLight = ambientLight;

                if (sunLight != null)
                {
                    sunLight.color = sunLightColor;
                    sunLight.intensity = sunLightIntensity;
                }
            }
        }

        /// <summary>
        /// Clears the singleton only if it still points here, so destroying a replaced map does not
        /// null out its successor.
        /// </summary>
        private void OnDestroy()
        {
            if (ConversationCache != null)
            {
                ConversationCache.ClearCache();
                ConversationCache = null;
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Looks the ID up in the registry first. When that misses and deepSearch is set, it scans
        /// the active scene's IdentifiableMapObjects and returns the first one whose mapObjectID
        /// matches, registering it if it has no parent map yet. Returns null when nothing matches.
        /// </summary>
        public IdentifiableMapObject FindMapObjectByID(int objectID, bool deepSearch = false)
        {
            IdentifiableObjectInfo result;
            if (mappedObjects.TryGetValue(objectID, out result))
            {
                return result.identifiableObject;
            }

            if (deepSearch)
            {
                List<IdentifiableMapObject> sceneObjects = new List<IdentifiableMapObject>();
                GameObjectExtensions.FindObjectsOfTypeInActiveScene(true, sceneObjects);
                if (sceneObjects.Count > 0)
                {
                    for (int i = 0; i < sceneObjects.Count; i++)
                    {
                        IdentifiableMapObject currObj = sceneObjects[i];
                        if (currObj.mapObjectID == objectID)
                        {
                            // Registering here adds the object to mappedObjects, so the next
                            // lookup for this ID takes the dictionary fast path.
                            if(currObj.ParentMap == null)
                            {
                                currObj.RegisterToMap();
                            }

                            if (Game.IsDebugBuild)
                            {
                                Debug.Log("Identifiable object " + currObj + "/" + objectID + " found with deep search.");
                            }
                            return currObj;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Keeps the caller's ID when it is non-zero and unused. Otherwise it draws random IDs
        /// until it gets one that is non-zero and free, and writes that ID back through the ref
        /// parameter. It returns true only when a new ID was assigned, and in every case it stores
        /// info under the final ID.
        /// </summary>
        internal bool RegisterMapObject(MonoBehaviour obj, ref int mapObjectID, IdentifiableObjectInfo info)
        {
            bool assignedNewID = false;
            // 0 is reserved as the meaning of "no object", so it can never be registered.
            if (mapObjectID == 0 || mappedObjects.ContainsKey(mapObjectID))
            {
                if (mapObjectID != 0)
                {
                    Debug.LogWarning(string.Format("GameObject {0} map object ID {1} is already reserved, registering new ID", obj, mapObjectID), obj);
                }

                do
                {
                    // Random.Range with integer bounds excludes the maximum, so int.MaxValue is
                    // never drawn. The loop retries until it lands on a free ID.
                    mapObjectID = Random.Range(int.MinValue, int.MaxValue);
                } while (mapObjectID == 0 || mappedObjects.ContainsKey(mapObjectID));

                assignedNewID = true;
            }
            
            //Mark the map object
            mappedObjects[mapObjectID] = info;

            return assignedNewID;
        }

        /// <summary>
        /// Dynamic entries are dropped outright because nothing in the scene has to be removed for
        /// them on the next load. Every other ID, including one that was never registered, becomes
        /// a Deleted marker, so SaveContent records it and LoadContent destroys the matching scene
        /// object.
        /// </summary>
        internal void DeleteMapObject(int mapObjectID)
        {
            if(mapObjectID == 0)
            {
                throw new ArgumentException("Map Object ID cannot be 0");
            }

            if (mappedObjects.ContainsKey(mapObjectID))
            {
                if (mappedObjects[mapObjectID].IsDynamic)
                {
                    mappedObjects.Remove(mapObjectID);
                    return;
                }
            }

            const MapObjectType deletedType = MapObjectType.Deleted;
            mappedObjects[mapObjectID] = new IdentifiableObjectInfo(deletedType, null);
        }

        /// <summary>
        /// Picks portals, prunes unreachable nodes, spawns the random content and positions the
        /// avatar, then records the chosen start and end portals. It expects
        /// AvatarNavigator.Instance to exist, and it runs on a fresh map, not after LoadContent.
        /// </summary>
        public void InitializeMap()
        {
            if (!AdventureMapLevelSelector.HasInstance)
            {
                // Without a level selector there is no real adventure state, so a test state is
                // created to let the map run on its own.
                AdventureState.CreateInstanceForTesting();
            }

            //Setup map name for saving/loading
            SaveName = AdventureState.Instance.CurrentMapInstance;

            // This is the fallback position when no start portal is chosen. It is replaced by the
            // start portal's position further down.
            Vector3 startPos = AvatarNavigator.Instance.transform.position;

            // Shared scratch set for IsNodeReachable. It is cleared before each query so visited
            // nodes from the previous search do not leak into the next.
            HashSet<int> nodesFound = new HashSet<int>();
            this.startPortalID = 0;
            this.endPortalID = 0;

            bool startPathCreated = false;
            bool endPathCreated = false;

            // Every portal still in this list at each stage is a candidate. Entries are removed as
            // they are chosen, destroyed or set aside.
            List<MapPortalNode> allPortalNodes = this.NodeManager.FindPortalNodes();

            if (allPortalNodes.Count > 0)
            {
                //Removed "overlapping / impossible" portals that may spawn (thus making the map easier to play)
                //Always remove the two used portals. For the rest, check if they are somehow behind the used portals
                if (allPortalNodes.Count > 2)
                {
                    // The pair used on the previous visit to this scene. It is only acted on when
                    // both IDs are non-zero and more than two portals exist, so small maps keep
                    // all their portals.
                    Tuple<int, int> usedPortalIDs = AdventureState.Instance.GetLastUsedPortalPair(gameObject.scene.name);
                    if (usedPortalIDs.First != 0 && usedPortalIDs.Second != 0)
                    {
                        // Iterates backwards so that RemoveAt does not skip the element that
                        // follows a removed one.
                        for (int i = allPortalNodes.Count - 1; i >= 0; i--)
                        {
                            MapPortalNode node = allPortalNodes[i];
                            int nodeID = node.GetComponent<IdentifiableMapObject>().mapObjectID;
                            if (nodeID == usedPortalIDs.First || nodeID == usedPortalIDs.Second)
                            {
                                // Paths and the registry entry go first, so that no path or ID
                                // keeps pointing at the destroyed portal.
                                PathManager.RemoveAllPathsForNode(nodeID);
                                DeleteMapObject(nodeID);
                                UnityEngine.Object.Destroy(node.gameObject);
                                allPortalNodes.RemoveAt(i);
                            }
                        }
                    }
                }

                MapPortalNode startNode = null;
                // Portals explicitly typed as Start take priority, and one of them is chosen
                // uniformly at random.
                List<MapPortalNode> preferredStartNodes = allPortalNodes.FindAll(p => p.portalType == MapPortalNode.PortalType.Start);
                if(preferredStartNodes == null || preferredStartNodes.Count <= 0)
                {
                    //Find the portal that has been least used as a start
                    MapPortalNode chosenStartNode = allPortalNodes[0];
                    // Lowest start-usage count seen so far; -1 means no portal has been counted
                    // yet.
                    int lastFoundCommonValue = -1;
                    List<Tuple<int, int>> historyPortalIDs = AdventureState.Instance.GetLastUsedPortalPairHistory(gameObject.scene.name);
                    if (historyPortalIDs.Count > 0)
                    {
                        foreach (MapPortalNode n in allPortalNodes)
                        {
                            int nodeID = n.GetComponent<IdentifiableMapObject>().mapObjectID;
                            int nodeUsageCount = 0;
                            foreach(Tuple<int, int> portalPair in historyPortalIDs)
                            {
                                if(portalPair.First == nodeID)
                                {
                                    nodeUsageCount++;
                                }
                            }

                            // Keeps the portal with the fewest uses as a start, and on ties the
                            // earlier one. For example, with history pairs (A,B), (A,C), (D,B) and
                            // portals A, D, E, the counts are A=2, D=1 and E=0, so E is chosen.
                            // With no history, the first portal is used.
                            if(lastFoundCommonValue < 0 || nodeUsageCount < lastFoundCommonValue)
                            {
                                chosenStartNode = n;
                                lastFoundCommonValue = nodeUsageCount;
                            }
                        }
                    }
                    startNode = chosenStartNode;
                }
                else
                {
                    startNode = preferredStartNodes[Random.Range(0, preferredStartNodes.Count)];
                }

                if (startNode == null)
                {
                    startPathCreated = false;
                }
                else
                {
                    // When earlier map history exists, the start portal stays visible and the
                    // avatar is placed on a path next to it. Otherwise the portal is hidden and
                    // the avatar stands on the portal's own position.
                    bool spawnSinglePortal = AdventureState.Instance.HasEarlierMapHistory;
                    Vector3 newAvatarPos = startNode.transform.position;

                    MapNode node = startNode.GetComponent<MapNode>();
                    List<MapPath> startNodePaths = new List<MapPath>();
                    PathManager.GetAllPathsForNode(node.mapObjectID, ref startNodePaths);
                    if (startNodePaths.Count <= 0)
                    {
                        Debug.LogError("No paths connect to the portal node " + node);
                    }
                    else if (spawnSinglePortal)
                    {
                        float[] cache = null;
                        float len;

                        MapPath path = startNodePaths[0];
                        // Places the avatar 20% of the way along the path measured from the
                        // portal's end. t is 0.2 when the portal is the path's from-node and 0.8
                        // when it is the to-node, so the avatar is always near the portal.
                        float newAvatarT = path.fromID == node.mapObjectID ? 0.2f : 0.8f;
                        newAvatarPos = path.ComputePathPointEvenly(newAvatarT, ref cache, path.ApproximateLength(), out len);
                    }

                    // Level nodes are generated starting from the chosen start portal.
                    this.PathManager.CreateLevelNodes(node.mapObjectID);

                    // Removed from the candidate list so it can never be chosen as the end portal
                    // as well.
                    allPortalNodes.Remove(startNode);

                    startPos = newAvatarPos;
                    // Hidden unless spawnSinglePortal is set, matching the avatar placement above.
                    node.gameObject.SetActive(spawnSinglePortal);
                    if (spawnSinglePortal)
                    {
                        startNode.SetPortalType(MapPortalNode.PortalType.Start);
                    }
                    this.startPortalID = node.mapObjectID;
                    startPathCreated = true;
                }


                //Clean up all other unneeded start portals
                //(Determined based on the type of portal or whether they are possible to get to without any level nodes, which may be undesireble.. or can be made more intelligent)
                allPortalNodes.RemoveAll(p => p.portalType == MapPortalNode.PortalType.Start);
                for(int i = allPortalNodes.Count-1; i >= 0; i--)
                {
                    MapPortalNode n = allPortalNodes[i];
                    int nodeID = n.GetComponent<IdentifiableMapObject>().mapObjectID;
                    nodesFound.Clear();

                    // Any portal that cannot be reached from the start portal is fully removed:
                    // its paths, its registry entry and its GameObject.
                    if (!PathManager.IsNodeReachable(this.startPortalID, nodeID, nodesFound))
                    {
                        PathManager.RemoveAllPathsForNode(nodeID);
                        DeleteMapObject(nodeID);
                        UnityEngine.Object.Destroy(n.gameObject);
                        allPortalNodes.RemoveAt(i);
                    }
                }

                //Find a portal specifically for ending, appears always when all level nodes are used
                //(If no "end" portals found, use one of the remaining random portals)
                if (allPortalNodes.Count > 0)
                {
                    MapPortalNode endNode = null;

                    // Falls back to every remaining portal when none is typed End. In that case
                    // the sort below reorders allPortalNodes itself, because both names refer to
                    // the same list.
                    List<MapPortalNode> preferredEndNodes = allPortalNodes;
                    List<MapPortalNode> goodEndNodes = allPortalNodes.FindAll(p => p.portalType == MapPortalNode.PortalType.End);
                    if (goodEndNodes != null && goodEndNodes.Count > 0)
                    {
                        preferredEndNodes = goodEndNodes;
                    }

                    Vector3 startNodePos = startNode.transform.position;
                    // Sorts by squared distance from the start portal, farthest first, which
                    // avoids a square root per comparison.
                    preferredEndNodes.Sort(delegate (MapPortalNode a, MapPortalNode b)
                    {
                        float distA = (a.transform.position - startNodePos).sqrMagnitude;
                        float distB = (b.transform.position - startNodePos).sqrMagnitude;
                        return -(distA.CompareTo(distB));
                    });

                    // The end portal is chosen at random from the two farthest candidates. For
                    // example, with squared distances 9, 4 and 1, only the portals at 9 and 4 can
                    // be picked.
                    int chooseRange = Mathf.Min(preferredEndNodes.Count, 2);

                    endNode = preferredEndNodes[Random.Range(0, chooseRange)];

                    if (endNode == null)
                    {
                        endPathCreated = false;
                    }
                    else
                    {
                        allPortalNodes.Remove(endNode);

                        endNode.SetPortalType(MapPortalNode.PortalType.End);
                        endPathCreated = true;
                        this.endPortalID = endNode.GetComponent<IdentifiableMapObject>().mapObjectID;
                    }


                    // Portals that were neither start nor end are hidden here. They stay in
                    // allPortalNodes, which makes them the hosts for the transport spawns below.
                    foreach (MapPortalNode n in allPortalNodes)
                    {
                        n.gameObject.SetActive(false);
                    }
                }
            }

            if (!startPathCreated && !isInteriorMap)
            {
                Debug.LogError("Didn't find starting portal in the map!");
            }

            if (!endPathCreated && !isInteriorMap)
            {
                Debug.LogWarning("Didn't find ending portal in the map!");
            }


            //Store last used portal IDs
            if(startPathCreated && endPathCreated)
            {
                AdventureState.Instance.AddPortalPair(gameObject.scene.name, this.startPortalID, this.endPortalID);
            }
            
            //Spawn any random node spawnables
            MapRandomSpawns.BeginSpawning(randomSpawnables, spawnRequirements);
            
            //First spawn any "transport portals", which are portals left unused when a transport-only map is generated.
            if(startPathCreated && endPathCreated)
            {
                // Each hidden leftover portal gets a spawnable restricted by
                // portalAllowedSpawnables, and the spawned object is revealed at once if it
                // supports that.
                if (allPortalNodes.Count > 0)
                {
                    foreach (MapPortalNode n in allPortalNodes)
                    {
                        GameObject spawned;
                        MapRandomNode.DoSpawn(n.gameObject, out spawned, this.portalAllowedSpawnables, randomSpawnables, this, true);

                        var revealable = spawned.GetComponent<IRandomNodeSpawnable>();
                        if (revealable != null)
                        {
                            revealable.OnSpawnedNodeReveal();
                        }
                    }
                }
            }

            List<MapRandomNode> availableRandomNodes = NodeManager.FindRandomNodes();
            if (availableRandomNodes != null && availableRandomNodes.Count > 0)
            {
                //Clean up node records that have not been placed to some path
                for (int i = availableRandomNodes.Count-1; i >= 0; i--)
                {
                    MapRandomNode n = availableRandomNodes[i];
                    int nodeID = n.GetComponent<IdentifiableMapObject>().mapObjectID;
                    nodesFound.Clear();
                    if (!PathManager.IsNodeReachable(this.startPortalID, nodeID, nodesFound))
                    {
                        PathManager.RemoveAllPathsForNode(nodeID);
                        DeleteMapObject(nodeID);
                        UnityEngine.Object.Destroy(n.gameObject);
                        availableRandomNodes.RemoveAt(i);
                    }
                }


                // Shuffling changes the order in which nodes spawn, so spawnables that are limited
                // in number land on different nodes each time.
                availableRandomNodes.Shuffle();
                foreach (MapRandomNode mapRandomNode in availableRandomNodes)
                {
                    mapRandomNode.Spawn(randomSpawnables, this);
                }
            }
            MapRandomSpawns.EndSpawning();

            // Either the start portal's position, the point along its path, or the avatar's
            // original position when no start portal was chosen.
            AvatarNavigator.Instance.SetStartingPosition(startPos);

            if(Game.IsDebugBuild)
            {
                Debug.Log("<color=lime>Map initialized.</color>");
            }
        }

        /// <summary>
        /// Writes the map as: version byte, a zero byte, the int32 start portal ID, then one record
        /// for each registry entry that is not plain Identifiable. Each record is an int32 ID and a
        /// type byte, followed for non-Deleted entries by an int32 length and that many bytes from
        /// Serialize. Plain Identifiable entries write nothing because the scene already contains
        /// them.
        /// </summary>
        public void SaveContent()
        {
            if(!Application.isPlaying)
            {
                Debug.Log("Not attempting to save in edit-mode..");
                return;
            }

            List<int> removedDynamicObjects = null;
            byte[] savedData;
            using (MemoryStream outStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(outStream))
                {
                    writer.Write(MAP_SAVE_BIN_VERSION);
                    // Reserved byte, always written as 0. LoadContent reads it and discards it.
                    writer.Write((byte)0);  //Version 2

                    writer.Write(startPortalID);

                    foreach (var kvp in mappedObjects)
                    {
                        int objKey = kvp.Key;
                        IdentifiableObjectInfo info = kvp.Value;
                        IdentifiableMapObject identifiableObject = info.identifiableObject;
                        MapObjectType objectType = info.mapObjectType;
                        
                        // A dynamic entry whose object has been destroyed is left out of the save.
                        // Its ID is collected and removed after the loop, because removing entries
                        // from a dictionary while enumerating it throws.
                        if(identifiableObject == null && info.IsDynamic)
                        {
                            if(removedDynamicObjects == null)
                            {
                                removedDynamicObjects = new List<int>();
                            }
                            removedDynamicObjects.Add(objKey);
                            continue;
                        }

                        if (objectType != MapObjectType.Identifiable)
                        {
                            writer.Write(objKey);
                            writer.Write((byte)objectType);
                        }

                        if (objectType == MapObjectType.Deleted)
                        {
                            continue;
                        }
                        
                        if (objectType != MapObjectType.Identifiable)
                        {
                            // Every entry that reaches this point has a type other than
                            // Identifiable and Deleted, and is cast to SaveableMapObject.
                            byte[] saveData = ((SaveableMapObject)identifiableObject).Serialize();
                            writer.Write(saveData.Length);
                            writer.Write(saveData);
                        }
                    }
                }
                savedData = outStream.ToArray();
            }
            // The bytes are stored under SaveName, replacing whatever was saved for this map
            // before.
            PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.AdventureMapSaves, SaveName, savedData);
            
            ErrorLog.LogWithoutConsole("Saved map " + SaveName + " (" + savedData.Length + " bytes)");

            //Clean up any removed dynamic objects
            if(removedDynamicObjects != null)
            {
                for(int i = 0; i < removedDynamicObjects.Count; i++)
                {
                    int objKey = removedDynamicObjects[i];
                    mappedObjects.Remove(objKey);
                }
            }

            //Call save events
            try
            {
                foreach (var kvp in mappedObjects)
                {
                    IdentifiableObjectInfo info = kvp.Value;
                    if (info.mapObjectType == MapObjectType.Deleted || info.identifiableObject == null)
                    {
                        continue;
                    }

                    IAdventureMapCallback[] callbacks = info.identifiableObject.GetComponents<IAdventureMapCallback>();
                    if (callbacks != null)
                    {
                        foreach (IAdventureMapCallback callback in callbacks)
                        {
                            callback.OnMapSaved();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to call save event for objects: " + e);
            }
        }

        /// <summary>
        /// Returns false in edit mode or when no save exists for SaveName, which leaves the caller
        /// to initialize the map instead. Otherwise it replays the records written by SaveContent,
        /// runs the per-object script loading, restores parenting, notifies callbacks and checks
        /// the avatar's position.
        /// </summary>
        public bool LoadContent()
        {
            if(!Application.isPlaying)
            {
                Debug.Log("Not attempting to load in edit-mode..");
                return false;
            }
            
            // Captured only on the first load, so a scale changed during play does not become the
            // new default. The fixed fallback is used only when no avatar exists at that moment.
            if (!avatarDefaultScale.HasValue)
            {
                if(AvatarNavigator.HasInstance)
                {
                    avatarDefaultScale = AvatarNavigator.Instance.transform.localScale;
                }
                else
                {
                    avatarDefaultScale = new Vector3(0.3f, 0.3f, 0.3f);
                    Debug.LogWarning("Didn't find avatar navigator, can't get the default scale!");
                }
            }

            byte[] data = null;
            data = PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.AdventureMapSaves, SaveName, data);
            if (data == null || data.Length == 0)
            {
                return false;
            }
            
            List<Tuple<int, int>> pathParentMapping = new List<Tuple<int, int>>();
            List<SaveableMapObject> initializeList = new List<SaveableMapObject>();
            using (MemoryStream inStream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(inStream))
                {
                    long streamLength = inStream.Length;

                    // A version number higher than this build's only produces a warning, and
                    // parsing continues with the current layout.
                    int version = reader.ReadByte();
                    if (version > MAP_SAVE_BIN_VERSION)
                    {
                        Debug.LogWarning("Loading newer map save, doesn't work most likely! " + version + " vs " + MAP_SAVE_BIN_VERSION);
                    }
                    // Skips the reserved byte that SaveContent writes as 0.
                    reader.ReadByte(); //Version 2

                    this.startPortalID = reader.ReadInt32();
                    // Reads records until the end of the stream. A truncated record makes the
                    // BinaryReader throw rather than stop quietly.
                    while (inStream.Position < streamLength)
                    {
                        int objectID = reader.ReadInt32();
                        MapObjectType objectType = (MapObjectType)reader.ReadByte();
                        // Deleted records carry no payload. The scene object is destroyed
                        // immediately, and the ID is then marked Deleted again so the next save
                        // keeps it deleted.
                        if (objectType == MapObjectType.Deleted)
                        {
                            //Find and remove
                            IdentifiableMapObject toBeDeletedObj = FindMapObjectByID(objectID);
                            if (toBeDeletedObj != null)
                            {
                                GameObject.DestroyImmediate(toBeDeletedObj.gameObject);
                            }
                            DeleteMapObject(objectID);
                            continue;
                        }

                        int dataSize = reader.ReadInt32();
                        // A record with zero or negative length is rejected by throwing, which
                        // aborts the whole load.
                        if (dataSize <= 0)
                        {
                            throw new IOException("Invalid data length while loading object " + objectID);
                        }
                        // The payload is read before the type is examined, so a record skipped
                        // below still leaves the stream positioned at the next record.
                        byte[] objectData = reader.ReadBytes(dataSize);

                        SaveableMapObject loadedObject = null;
                        switch (objectType)
                        {
                            case MapObjectType.Saveable:
                                // Saveable objects already exist in the scene, so they are found
                                // by ID, using the deep search, and their state is overwritten in
                                // place.
                                loadedObject = (SaveableMapObject)FindMapObjectByID(objectID, true);
                                if (loadedObject == null)
                                {
                                    Debug.LogWarning("Could not find saveable scene object with ID " + objectID);
                                    continue;
                                }
                                else
                                {
                                    loadedObject.Deserialize(objectData);
                                }
                                break;

                            case MapObjectType.Dynamic:
                                try
                                {
                                    // Dynamic objects are rebuilt from their bytes. A failure is
                                    // logged and only that record is skipped.
                                    loadedObject = DynamicMapObject.LoadObject(objectData, this);
                                }
                                catch(Exception e)
                                {
                                    Debug.LogError("Failed to load dynamic object with ID " + objectID + ": " + e.Message);
                                    Debug.LogException(e);
                                    continue;
                                }
                                break;

                            default:
                                // An unknown type byte makes this throw, which aborts the rest of
                                // the load.
                                throw new IOException("Unsupported map object type " + objectType);
                        }

                        // Parent links are collected now and applied after every record has been
                        // read, so a parent that appears later in the stream can still be found.
                        if(loadedObject.parentMapObjectID != 0)
                        {
                            pathParentMapping.Add(new Tuple<int, int>(loadedObject.mapObjectID, loadedObject.parentMapObjectID));
                        }

                        if (loadedObject != null)
                        {
                            initializeList.Add(loadedObject);
                        }
                    }
                }
            }

            // Runs only after every record has been read, so each object's scripts see the fully
            // restored map.
            foreach (SaveableMapObject smo in initializeList)
            {
                smo.LoadSaveableScripts();
            }


            //After the map has been loaded, update object structure (parenting)
            for (int i = 0; i < pathParentMapping.Count; i++)
            {
                Tuple<int, int> parentMap = pathParentMapping[i];

                SaveableMapObject childObj = FindMapObjectByID(parentMap.First, false) as SaveableMapObject;
                IdentifiableMapObject parentObj = FindMapObjectByID(parentMap.Second);

                if (childObj == null)
                {
                    Debug.LogError("Setting parent for non-saveable object? ID: " + parentMap.First);
                    continue;
                }
                else if (parentObj == null)
                {
                    Debug.LogWarning("Could not find parent object with ID " + parentMap.Second + " for saveable object " + childObj);
                    continue;
                }
                else
                {
                    // The saved local transform is applied first, and SetParent with
                    // worldPositionStays set to false keeps those local values under the new
                    // parent.
                    childObj.ApplyChildLocalTransform();
                    childObj.transform.SetParent(parentObj.transform, false);
                }
            }
            
            //Call map events
            try
            {
                foreach (var kvp in mappedObjects)
                {
                    IdentifiableObjectInfo info = kvp.Value;
                    if (info.mapObjectType == MapObjectType.Deleted || info.identifiableObject == null)
                    {
                        continue;
                    }

                    IAdventureMapCallback[] callbacks = info.identifiableObject.GetComponents<IAdventureMapCallback>();
                    if(callbacks != null)
                    {
                        foreach(IAdventureMapCallback callback in callbacks)
                        {
                            callback.OnMapLoaded();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to call map load event for objects: " + e);
            }


            //Restore avatar
            AvatarNavigator.Instance.transform.localScale = avatarDefaultScale.Value;
            // SetStartingPosition returns false when the avatar cannot stand at its current
            // position. The avatar is then warped to the start portal instead.
            if (!AvatarNavigator.Instance.SetStartingPosition(AvatarNavigator.Instance.transform.position))
            {
                //Avatar can't stand in saved position, teleport to the start portal
                //Note: This shouldn't really happen though (however it is possible, as maps can be edited)
                if(startPortalID == 0)
                {
                    List<MapPortalNode> portalNodes = NodeManager.FindPortalNodes();
                    foreach (MapPortalNode p in portalNodes)
                    {
                        if (p.portalType == MapPortalNode.PortalType.Start)
                        {
                            startPortalID = p.GetComponent<IdentifiableMapObject>().mapObjectID;
                            break;
                        }
                    }
                }

                if (startPortalID != 0)
                {
                    Debug.LogWarning("Avatar save position was not usable, returning to start portal " + startPortalID + "..");
                    IdentifiableMapObject startPortalPos = FindMapObjectByID(startPortalID, false);
                    if (startPortalPos != null)
                    {
                        AvatarNavigator.Instance.Warp(startPortalPos.transform.position, false);
                    }
                    else
                    {
                        Debug.LogError("Couldn't find start portal with ID " + startPortalID + " from the map, can't teleport lost avatar! " + SaveName);
                    }
                }
                else
                {
                    Debug.LogError("Couldn't find start portal from the map, can't teleport lost avatar! " + SaveName);
                }
            }

            return true;
        }

        /// <summary>
        /// Invokes onMapLoaded or onMapInitialized depending on which path built the map, then
        /// allows quest triggers, which Awake disabled. Call it after InitializeMap or a successful
        /// LoadContent.
        /// </summary>
        public void CallMapEvents(bool mapWasLoaded)
        {
            if (mapWasLoaded)
            {
                if (onMapLoaded != null)
                {
                    onMapLoaded.Invoke();
                }
            }
            else
            {
                if (onMapInitialized != null)
                {
                    onMapInitialized.Invoke();
                }
            }

            MapQuestTrigger.CanTriggerQuests = true;
        }
        
        
        /// <summary>
        /// Removes one map's save from the player's progress and writes the dictionary back only
        /// when an entry was actually removed.
        /// </summary>
        public static void DeleteSavedData(string mapName)
        {
            Dictionary<string, byte[]> savedMaps = null;
            savedMaps = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureMapSaves, savedMaps);
            if(savedMaps != null && savedMaps.Count > 0)
            {
                if (savedMaps.Remove(mapName))
                {
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureMapSaves, savedMaps);
                }
            }
        }
    }
}
