/*
 * Keeps the single adventure progress object for the current player and stores it in the player's
 * progress settings as a versioned binary blob. Visited maps go into a short history of
 * visit-prefixed names with a movable index, while per-scene visit counts and the portal pairs
 * used are kept in dictionaries. When a level started from a map node is reported finished, that
 * node is queued for opening, and the queue is handled at once: nearby random nodes are
 * auto-activated, the node is unblocked, new level nodes are created and the nav mesh is rebaked.
 * Candidate next levels are cached and refreshed from the level selector. LoadState or
 * CreateInstanceForTesting must run before Instance returns anything.
 */
using QuateVia.GraphoTools.serialization;
using QuateVia.ZalnenorTools.serialization;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    public class AdventureState : IGraphoSerializable
    {
        /// <summary>
        /// Written first by Serialize; Deserialize reads portal pairs as one pair per scene for
        /// version 2 and as full lists from version 3 on, and it only warns about newer versions.
        /// </summary>
        private const byte BIN_VERSION = 3;
        /// <summary>
        /// AddMapToHistory drops the oldest entries, and deletes their saved map data, once the
        /// history holds more than five.
        /// </summary>
        private const int MAX_MAP_HISTORY = 5;

        /// <summary>
        /// Index of the current entry in mapHistory. Travelling forward past the end leaves it at
        /// Count, and CurrentMap is then null unless an override is set.
        /// </summary>
        private int mapHistoryIndex = 0;

        public string CurrentMap
        {
            // An override wins; otherwise the history entry at the index is returned without its
            // visit prefix, so "2_Forest" gives "Forest".
            get
            {
                if (!string.IsNullOrEmpty(this.CurrentMapOverride))
                {
                    return this.CurrentMapOverride;
                }
                else if (this.mapHistoryIndex >= 0 && this.mapHistoryIndex < this.mapHistory.Count)
                {
                    return RemoveVisitPrefix(this.mapHistory[this.mapHistoryIndex]);
                }
                else
                {
                    return null;
                }
            }
        }

        public string CurrentMapInstance
        {
            // Same lookup as CurrentMap but keeps the visit prefix, so the result names one
            // particular visit's save, such as "2_Forest".
            get
            {
                if (!string.IsNullOrEmpty(this.CurrentMapOverride))
                {
                    return this.CurrentMapOverride;
                }
                else if (this.mapHistoryIndex >= 0 && this.mapHistoryIndex < this.mapHistory.Count)
                {
                    return this.mapHistory[this.mapHistoryIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Serialize doesn't include this value; SaveState stores it under its own progress
        /// setting, and while it is non-empty TravelMapHistory only clears it.
        /// </summary>
        public string CurrentMapOverride { get; set; }

        public bool HasEarlierMapHistory
        {
            get
            {
                // Also true when the index sits one past the end after forward travel.
                return this.mapHistoryIndex > 0;
            }
        }

        public bool PlayerIsOnMostRecentMap()
        {
            // For an empty history this is false, since an index of 0 never equals Count - 1 = -1.
            return this.mapHistoryIndex == this.mapHistory.Count - 1;
        }

        /// <summary>
        /// Set only by LoadState and CreateInstanceForTesting, and set back to null by
        /// FreeInstanceMemory.
        /// </summary>
        private static AdventureState _instance;

        public static AdventureState Instance
        {
            get { return _instance; }
        }

        public static void CreateInstanceForTesting()
        {
            // An existing instance is left untouched, so a new one is made only when nothing has
            // been loaded yet.
            if (_instance == null)
            {
                Debug.Log("New adventurestate being created for testing! You should only get this when testing a map directly.");
                _instance = new AdventureState();
            }
        }

        public static bool HasInstance()
        {
            return _instance != null;
        }

        /// <summary>
        /// Coin count captured whenever the state is reset or loaded and whenever a level is
        /// started.
        /// </summary>
        public int LastCoinCount { get; set; } = 0;

        /// <summary>
        /// Entries are "&lt;visits&gt;_&lt;scene&gt;" names from GetMapSaveName, with the oldest
        /// first.
        /// </summary>
        private List<string> mapHistory = new List<string>();
        /// <summary>
        /// Visit counts per plain scene name, which supply the prefix of the history entries.
        /// </summary>
        private Dictionary<string, int> mapVisits = new Dictionary<string, int>();
        //the last used spawn+dest pair per scene
        private Dictionary<string, List<Tuple<int, int>>> mapPortalPairs = new Dictionary<string, List<Tuple<int, int>>>();
        /// <summary>
        /// Map object ID of the node whose completion should open paths; 0 means no request is
        /// queued.
        /// </summary>
        private int queuedLevelCreationNodeID = 0;
        /// <summary>
        /// ID whose paths are opened: the queued node's spawner when it has one, otherwise the node
        /// itself.
        /// </summary>
        private int queuedPathNodeID = 0;
        /// <summary>
        /// Scratch set that AutoActivateRandomNodes fills on each queue run with random nodes whose
        /// paths should also open.
        /// </summary>
        private HashSet<int> additionalNodesToOpen = new HashSet<int>();

        /// <summary>
        /// Cached candidate levels; an empty list makes GetNextPlayLevels request new ones.
        /// </summary>
        private List<GameLevel> nextPlayLevels = new List<GameLevel>();

        /// <summary>
        /// Level and node recorded by WillStartLevel; HandleLevelPlayed compares them with the
        /// finished level.
        /// </summary>
        private string lastStartedLevel = null;
        private int lastStartedLevelNode = 0;

        public AdventureState()
        {

        }

        public void Init()
        {
            // Resets everything to a fresh adventure; a current player must exist, because the
            // coin count is read from it.
            this.mapHistoryIndex = 0;
            this.mapHistory.Clear();
            this.mapVisits.Clear();
            this.mapPortalPairs.Clear();
            this.CurrentMapOverride = null;
            CancelQueuedLevelCreation();
            this.nextPlayLevels.Clear();
            this.lastStartedLevel = null;
            this.lastStartedLevelNode = 0;
            this.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
            ErrorLog.LogWithoutConsole("Adventure initialized. Starting from the beginning.");
        }

        internal static void FreeInstanceMemory()
        {
            if (_instance != null)
            {
                Debug.Log("Clearing adventure state memory..");
                _instance = null;
            }
        }

        /// <summary>
        /// Both IDs at 0 is what HandleQueuedLevelCreation treats as an empty queue.
        /// </summary>
        public void CancelQueuedLevelCreation()
        {
            this.queuedLevelCreationNodeID = 0;
            this.queuedPathNodeID = 0;
        }

        public void AddPortalPair(string mapSceneName, int startPortal, int endPortal)
        {
            // Pairs are appended and never replaced, so each scene keeps every pair in the order
            // used, duplicates included.
            List<Tuple<int, int>> pairHistory;
            if (!this.mapPortalPairs.TryGetValue(mapSceneName, out pairHistory))
            {
                pairHistory = new List<Tuple<int, int>>();
                this.mapPortalPairs[mapSceneName] = pairHistory;
            }
            pairHistory.Add(new Tuple<int, int>(startPortal, endPortal));
        }

        /// <summary>
        /// Get the portal pair that was last used to start the specified map
        /// </summary>
        public Tuple<int, int> GetLastUsedPortalPair(string mapSceneName)
        {
            // The last appended pair is the most recent one; a scene with no pairs gives the
            // type's default value, which callers have to check for.
            if (this.mapPortalPairs.TryGetValue(mapSceneName, out var pairHistory) && pairHistory.Count > 0)
            {
                return pairHistory[pairHistory.Count - 1];
            }

            return default(Tuple<int, int>);
        }

        public List<Tuple<int, int>> GetLastUsedPortalPairHistory(string mapSceneName)
        {
            // The stored list itself is returned, so changing it changes the saved history; an
            // unknown scene gets a new empty list that isn't stored.
            if (this.mapPortalPairs.TryGetValue(mapSceneName, out var pairHistory))
            {
                return pairHistory;
            }
            return new List<Tuple<int, int>>();
        }

        /// <summary>
        /// Queue creation to happen after the map is active again (done by creating child nodes near to target path nodes).
        /// The requested object will be deblocked if it can be deblocked, to make sure it doesn't block
        /// the player from opening nodes.
        /// </summary>
        public void QueueLevelCreation(IdentifiableMapObject node)
        {
            // While the map scene is changing, the request is dropped instead of being kept for
            // later.
            if (AdventureMapLevelSelector.MapSceneIsChanging)
            {
                Debug.LogWarning("Map scene is currently changing, skipping queuing level creation..");
                return;
            }

            // A different node that is already queued is overwritten after the warning, so only
            // the latest request is kept.
            if (this.queuedLevelCreationNodeID != 0 && this.queuedLevelCreationNodeID != node.mapObjectID)
            {
                Debug.LogWarning("There is already level creation queued! Previously queued node: " +
                    this.queuedLevelCreationNodeID + ", new node: " + node.mapObjectID);
            }

            this.queuedLevelCreationNodeID = node.mapObjectID;

            //figure out right path +node to open -- check if this node has a spawner
            int spawnerID = 0;
            // A node spawned by spawner 12 opens paths from node 12; a node without a spawner, or
            // with spawner ID 0, opens paths from its own ID.
            if (node.TryGetComponent<SpawnableNode>(out var spawnableNode))
            {
                spawnerID = spawnableNode.SpawnerObjectID;
            }

            if (spawnerID == 0)
            {
                spawnerID = node.mapObjectID;
            }

            // The queue is handled right away, and HandleQueuedLevelCreation clears it when it
            // finishes.
            this.queuedPathNodeID = spawnerID;

            //try to handle right away
            HandleQueuedLevelCreation();
        }

        /// <summary>
        /// Starts each random node that lies within its auto-activation range of position, with a
        /// one-second delay, and records the ones that don't block their path so that their paths
        /// open as well. When paths are given, only random nodes at either end of one of those
        /// paths qualify.
        /// </summary>
        private static void AutoActivateRandomNodes(List<MapPath> paths, Vector3 position, AdventureMap map,
            ref HashSet<int> additionalNodesToOpen)
        {
            var randsInScene = map.NodeManager.FindRandomNodes(true);
            if (randsInScene != null && randsInScene.Count > 0)
            {
                if (paths != null && paths.Count > 0)
                {
                    //protect against balancing errors (can autoactivate on closest node, but other random is closer as the crow
                    //flies. only works, though, when the other node is somewhere to be walked to along the current path.)

                    //only allow autoactivation within distance if it is in a path that starts at this node
                    foreach (var rand in randsInScene)
                    {
                        int randomID = rand.GetComponent<IdentifiableMapObject>().mapObjectID;
                        if (paths.Find(p => p.fromID == randomID || p.toID == randomID) != null)
                        {
                            // Squared distances avoid a square root: a range of 4 with a
                            // multiplier of 1 gives 16, so a node 3.9 units away (15.21) activates
                            // and one 4.1 away (16.81) doesn't.
                            float actDist = rand.autoActivationDistance * rand.autoActivationDistance * map.autoActivationDistMul;
                            if ((rand.transform.position - position).sqrMagnitude < actDist)
                            {
                                rand.ActivateDelayed(1.0f);
                                if (!rand.BlocksPathUntilActivated())
                                {
                                    additionalNodesToOpen.Add(randomID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no known paths, every random node in range qualifies.
                    foreach (var rand in randsInScene)
                    {
                        float actDist = rand.autoActivationDistance * rand.autoActivationDistance * map.autoActivationDistMul;
                        if ((rand.transform.position - position).sqrMagnitude < actDist)
                        {
                            rand.ActivateDelayed(1.0f);
                            if (!rand.BlocksPathUntilActivated())
                            {
                                additionalNodesToOpen.Add(rand.GetComponent<IdentifiableMapObject>().mapObjectID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the queue in a fixed order: gather the path node's paths, auto-activate random
        /// nodes, unblock the queued node, open paths for the extra nodes and then for the path
        /// node, rebake the nav mesh once, and clear the queue. If the map scene is changing, it
        /// returns with the queue still set.
        /// </summary>
        private void HandleQueuedLevelCreation()
        {
            if (this.queuedLevelCreationNodeID != 0)
            {
                ErrorLog.LogWithoutConsole("Open paths");
                if (AdventureMapLevelSelector.MapSceneIsChanging)
                {
                    Debug.LogWarning("Map scene is currently changing, skipping queued level creation/node activation..");
                    return;
                }

                AdventureMap map = AdventureMap.Instance;

                // Cleared first so that nodes found in an earlier run aren't opened again.
                additionalNodesToOpen.Clear();
                IdentifiableMapObject mapObject = map.FindMapObjectByID(this.queuedPathNodeID);
                if (mapObject != null)
                {
                    List<MapPath> paths = null;
                    // A level node uses only the path that owns it; any other node uses every path
                    // attached to it.
                    if (mapObject.TryGetComponent<MapLevelNode>(out var levelNode))
                    {
                        MapPath path = levelNode.OwnerPath;
                        if (path != null)
                        {
                            paths = new List<MapPath>(1);
                            paths.Add(path);
                        }
                    }
                    else
                    {
                        paths = new List<MapPath>();
                        map.PathManager.GetAllPathsForNode(this.queuedPathNodeID, ref paths);
                    }

                    AutoActivateRandomNodes(paths, mapObject.transform.position, map, ref additionalNodesToOpen);
                }

                mapObject = map.FindMapObjectByID(this.queuedLevelCreationNodeID);
                // Unblocking is tried even when the path node wasn't found, so the queued node
                // can't keep the player from opening nodes.
                if (mapObject == null)
                {
                    Debug.LogWarning("Didn't find queued level creation node to unblock: " + this.queuedLevelCreationNodeID);
                }
                else
                {
                    //try to unblock the queued creation node as well
                    if (mapObject.TryGetComponent<IPathBlockingObject>(out var blocker))
                    {
                        blocker.UnblockPath();
                    }
                }

                foreach (var nodeID in additionalNodesToOpen)
                {
                    ErrorLog.LogWithoutConsole($"Opening additional paths for node {nodeID}");
                    map.PathManager.CreateLevelNodes(nodeID, 0.08f);
                }
                // The path node is opened after the extra random nodes, and the nav mesh is baked
                // once after all of them.
                map.PathManager.CreateLevelNodes(this.queuedPathNodeID, 0.08f);
                map.PathManager.BakeNavMesh(1.1f);

                // Reached only after a full run; the early return above leaves both IDs set, and
                // they are saved with the state.
                this.queuedLevelCreationNodeID = 0;
                this.queuedPathNodeID = 0;
            }
        }

        internal void WillStartLevel(GameLevel level, MapLevelNode levelNode)
        {
            // Has to run before a level starts, because HandleLevelPlayed opens paths only when
            // the finished level matches the name recorded here.
            this.lastStartedLevel = level.FullName;
            this.lastStartedLevelNode = levelNode.GetComponent<IdentifiableMapObject>().mapObjectID;
            this.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        /// <summary>
        /// Handle the logic when a level was played.
        /// </summary>
        /// <param name="lastFinishedLevel">Level stats of the last finished level</param>
        /// <param name="map">The current adventure map</param>
        /// <param name="levelNodeTransform">Transform of the completed path's level node, if succesful</param>
        /// <returns>False if there is no finished level, otherwise true.</returns>
        internal bool HandleLevelPlayed(LastFinishedLevelInfo lastFinishedLevel, AdventureMap map,
            out Transform levelNodeTransform)
        {
            levelNodeTransform = null;
            if (lastFinishedLevel == null)
            {
                return false;
            }

            // A mismatch, including the case where no start was recorded, returns true without
            // opening anything and leaves the recorded level as it is.
            if (!lastFinishedLevel.levelName.Equals(this.lastStartedLevel))
            {
                if (!string.IsNullOrEmpty(this.lastStartedLevel))
                {
                    Debug.LogWarning("Last finished level is not the same as the last started level: " +
                        lastFinishedLevel.levelName + " vs " + this.lastStartedLevel);
                }
                return true;
            }

            // From here on the finished level matches, so its node is queued, which opens paths at
            // once when possible, and is told the level is complete.
            IdentifiableMapObject mapNode = map.FindMapObjectByID(this.lastStartedLevelNode);

            if (mapNode == null)
            {
                Debug.LogWarning("Didn't find level node that started the level " + this.lastStartedLevel + ", ID: " + this.lastStartedLevelNode);
            }
            else
            {
                QueueLevelCreation(mapNode);

                var level = mapNode.GetComponent<MapLevelNode>();
                levelNodeTransform = mapNode.transform;
                if (level != null)
                {
                    level.OnLevelComplete();
                }
            }

            //update possible play levels (no need to wait for the opening animations, shouldn't affect anything)
            RequestNextPlayLevels(ref this.nextPlayLevels, 3);

            //clear last levels
            this.lastStartedLevel = null;
            // Clearing the record means a second report of the same finished level takes the
            // mismatch branch instead of opening paths twice.
            this.lastStartedLevelNode = 0;
            return true;
        }

        internal List<GameLevel> GetNextPlayLevels(int preferredCount)
        {
            // preferredCount is used only when the cache is empty, and the cached list itself is
            // returned.
            if (this.nextPlayLevels.Count <= 0)
            {
                RequestNextPlayLevels(ref this.nextPlayLevels, preferredCount);
            }

            return this.nextPlayLevels;
        }

        /// <summary>
        /// Fills the given list in place: it is cleared when the selector returns null, and
        /// otherwise replaced by the shuffled result.
        /// </summary>
        private static void RequestNextPlayLevels(ref List<GameLevel> nextPlayLevels, int preferredCount)
        {
            //levels for the 'paths'
            var newPlayLevels = AdventureMapLevelSelector
                .Instance.FindNextPlayLevels(preferredCount);

            //no levels found
            if (newPlayLevels == null)
            {
                if (QuateVia.game.GameSettings.levelSelection.levelChooser.NeedToAlwaysHaveLevels())
                {
                    Debug.LogError("Couldn't request next play levels!");
                }
                else
                {
                    Debug.LogWarning("Couldn't request next play levels!");
                }
                nextPlayLevels.Clear();
                return;
            }

            // A single result that comes from the level queue counts as a queued pick, so the flag
            // is set and the queue consumed; any other result removes the flag.
            if (newPlayLevels.Count == 1 && newPlayLevels[0].IsFromLevelQueue)
            {
                //player selected a level from the "queue" -- increment this so we know always when to show it.
                PlayerHandler.CurrentPlayer.progress
                    .SetSetting(ProgressID.MapHasQueuedLevel, true, DataChangeImportance.Normal);

                //and consume it
                AdventureMapLevelSelector.Instance.ConsumeLevelQueue();
            }
            else
            {
                //remove the value since player decided to do something else
                PlayerHandler.CurrentPlayer.progress
                    .RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
            }

            //shuffle these as well
            newPlayLevels.Shuffle();
            nextPlayLevels.Clear();
            nextPlayLevels.AddRange(newPlayLevels);
        }

        internal void RecreateNextPlayLevels()
        {
            // Only empties the cache; the next GetNextPlayLevels call makes the request.
            nextPlayLevels.Clear();
            Debug.Log("Forcing new levels to be requested..");
        }

        public bool TravelMapHistory(int direction)
        {
            // An active override is cleared instead of moving, and the index stays where it was.
            if (!string.IsNullOrEmpty(this.CurrentMapOverride))
            {
                this.CurrentMapOverride = null;
                return true;
            }
            this.mapHistoryIndex += direction;
            // Moving below 0 clamps the index to 0 and returns false; moving past the end sets it
            // to Count and returns false. With three entries at index 2, a direction of +1 gives
            // index 3 and a null CurrentMap.
            if (this.mapHistoryIndex < 0)
            {
                this.mapHistoryIndex = 0;
                return false;
            }
            else if (this.mapHistoryIndex > this.mapHistory.Count - 1)
            {
                this.mapHistoryIndex = this.mapHistory.Count; //HasEarlierMapHistory will be true afterwards..
                return false;
            }
            return true;
        }

        private static string RemoveVisitPrefix(string map)
        {
            // Strips a leading visit count, so "3_Forest" gives "Forest", while "Forest_A" stays
            // the same because it doesn't start with a digit. The name must be non-empty, since
            // map[0] is read.
            int index = map.IndexOf('_');
            if (Char.IsNumber(map[0]) && index > 0)
            {
                return map.Substring(index + 1);
            }
            return map;
        }

        public int GetMapVisits(AdventureMap map)
        {
            return GetMapVisits(map.gameObject.scene.name);
        }

        public int GetMapVisits(string mapName)
        {
            int visits = 0;
            // Scenes that were never visited count as zero.
            if (this.mapVisits.TryGetValue(mapName, out visits))
            {
                return visits;
            }
            return 0;
        }

        private void IncreaseVisits(AdventureMap map)
        {
            IncreaseVisits(map.gameObject.scene.name);
        }

        private void IncreaseVisits(string mapName)
        {
            int visits = 0;
            // A missing entry starts at zero, so the first visit stores 1.
            this.mapVisits.TryGetValue(mapName, out visits);
            this.mapVisits[mapName] = visits + 1;
        }

        public string GetMapSaveName(string mapName)
        {
            // Uses the current count, so after two visits to Forest this gives "2_Forest".
            int visits = GetMapVisits(mapName);
            return string.Format("{0}_{1}", visits, mapName);
        }

        public void AddMapToHistory(string mapName)
        {
            // The count is raised before the name is built, so the first visit is stored as
            // "1_Forest"; the index isn't moved to the new entry here.
            IncreaseVisits(mapName);
            mapName = GetMapSaveName(mapName);
            this.mapHistory.Add(mapName);
            // Beyond five entries the oldest is removed, the index is shifted down so it still
            // points at the same entry, and that visit's saved map data is deleted.
            while (this.mapHistory.Count > MAX_MAP_HISTORY)
            {
                string toRemove = this.mapHistory[0];
                this.mapHistory.RemoveAt(0);
                this.mapHistoryIndex--;
                AdventureMap.DeleteSavedData(toRemove);
            }
            Debug.Log(" - Added map " + mapName + " to history. History index: " + this.mapHistoryIndex);
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds outside the editor.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void PrintState()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<color=white><b>Adventure state:</b></color>");
            sb.AppendLine(" - Current map + index: ");
            var map = this.CurrentMap;
            sb.Append(!string.IsNullOrEmpty(map) ? map : "(null)").Append(" / ").Append(this.mapHistoryIndex).AppendLine();
            for (int i = 0; i < this.mapHistory.Count; ++i)
            {
                var m = this.mapHistory[i];
                sb.Append(" - ").Append(i).Append(": ").Append(m);
                sb.Append(" (scene visits: ").Append(GetMapVisits(RemoveVisitPrefix(m))).Append(')');
                // Marks the history entry that is the current map instance.
                if (this.CurrentMapInstance != null && this.CurrentMapInstance.Equals(m))
                {
                    sb.Append(" <b>*</b>");
                }
                sb.AppendLine();
            }
            sb.Append("(override map: ");
            if (!string.IsNullOrEmpty(this.CurrentMapOverride))
            {
                sb.Append(this.CurrentMapOverride).Append(" <b>*</b>");
                
            }
            else
            {
                sb.Append(" ---"); //override empty
            }
            sb.AppendLine(")");

            sb.AppendLine("\nNext play levels:");
            if (this.nextPlayLevels != null)
            {
                foreach (var level in this.nextPlayLevels)
                {
                    sb.Append(" - ").Append(level.FullName).Append(", module: ")
                        .Append(level.moduleSettings.gameModule)
                        .AppendLine();
                }
            }

            sb.AppendLine("\nLast portal pairs per map:");
            if (this.mapPortalPairs.Count > 0)
            {
                foreach (var kv in this.mapPortalPairs)
                {
                    sb.Append(" - ").Append(kv.Key).Append(':').AppendLine();
                    foreach (var t in kv.Value)
                    {
                        sb.Append("start=").Append(t.First).Append(", end=").Append(t.Second).AppendLine();
                    }
                }
            }

            Debug.Log(sb.ToString());
        }

        public void SaveState()
        {
            // The binary blob doesn't include the override, so the override is written to its own
            // setting, one that doesn't trigger a server save.
            byte[] data = ZalnenorSerializer.Serialize(this);
            PlayerHandler.CurrentPlayer.progress
                .SetSetting(ProgressID.AdventureCurrentMapOverride, this.CurrentMapOverride, DataChangeImportance.DoesNotTriggerSaveToServer);
            PlayerHandler.CurrentPlayer.progress
                .SetSetting(ProgressID.AdventureState, data, DataChangeImportance.Normal);

            

            ErrorLog.LogWithoutConsole("Adventure state saved. ({0} bytes)", data.Length);
        }

        public static void LoadState()
        {
            // Replaces the instance: a new empty state when nothing is saved, otherwise the
            // decoded blob. The override and coin count are applied afterwards because Deserialize
            // clears the override.
            byte[] data = null;
            data = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureState, data);
            if (data == null || data.Length == 0)
            {
                //no saved data
                _instance = new AdventureState();
                return;
            }
            _instance = ZalnenorSerializer.Deserialize<AdventureState>(data);
            _instance.CurrentMapOverride = PlayerHandler.CurrentPlayer.progress
                .GetSetting(ProgressID.AdventureCurrentMapOverride, (string)null);
            ErrorLog.LogWithoutConsole("Adventure state loaded.");
            _instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        public void DeleteState()
        {
            // Removes the state, the map saves, the override and the quest state settings, then
            // resets the object in memory through Init.
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureState, DataChangeImportance.DoesNotTriggerSaveToServer);
            //also the actual map saves
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureMapSaves, DataChangeImportance.DoesNotTriggerSaveToServer);
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureCurrentMapOverride, DataChangeImportance.DoesNotTriggerSaveToServer);
            PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureQuestState, DataChangeImportance.Normal);
            Init();
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.AdventureState;
        }

        public byte[] Serialize()
        {
            // Layout in order: version byte; history count plus, if non-zero, the index and the
            // names; visit counts; queued IDs; last started node plus its level name if non-zero;
            // next levels as name and module; portal pair lists per scene. Deserialize must read
            // them in exactly this order.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(BIN_VERSION);
                    writer.Write((UInt16)this.mapHistory.Count);
                    if (this.mapHistory.Count > 0)
                    {
                        // The index is written only when there is history, which matches the
                        // reader.
                        writer.Write((UInt16)this.mapHistoryIndex);
                        foreach (var m in this.mapHistory)
                        {
                            writer.Write(m);
                        }
                    }

                    writer.Write((UInt16)this.mapVisits.Count);
                    foreach (var kv in this.mapVisits)
                    {
                        writer.Write(kv.Key);
                        writer.Write(kv.Value);
                    }

                    //queued level
                    writer.Write(queuedLevelCreationNodeID);
                    writer.Write(queuedPathNodeID);
                    writer.Write(this.lastStartedLevelNode);
                    // The level name is written only with a non-zero node ID, which mirrors the
                    // read side.
                    if (this.lastStartedLevelNode != 0)
                    {
                        writer.Write(this.lastStartedLevel);
                    }

                    writer.Write((UInt16)this.nextPlayLevels.Count);
                    foreach (var g in this.nextPlayLevels)
                    {
                        writer.Write(g.FullName);
                        // The module is stored so that a level whose module is Generic can be
                        // given a concrete one on load.
                        writer.Write((int)g.moduleSettings.gameModule);
                    }

                    //since 3
                    writer.Write((UInt16)this.mapPortalPairs.Count);
                    // Each scene's pair count is written as an Int32, unlike the UInt16 scene
                    // count.
                    foreach (var pair in this.mapPortalPairs)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value.Count);
                        foreach (var portals in pair.Value)
                        {
                            writer.Write(portals.First);
                            writer.Write(portals.Second);
                        }
                    }
                }

                // ToArray is called after the writer has been disposed, which flushes it.
                return ms.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Every field is reset first so nothing from the previous state remains, including the
            // override, which LoadState sets afterwards.
            this.mapHistory.Clear();
            this.mapVisits.Clear();
            this.mapPortalPairs.Clear();
            this.mapHistoryIndex = 0;
            CancelQueuedLevelCreation();
            this.nextPlayLevels.Clear();
            this.lastStartedLevelNode = 0;
            this.lastStartedLevel = null;
            this.CurrentMapOverride = null;

            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    byte version = reader.ReadByte();
                    if (version > BIN_VERSION)
                    {
                        Debug.LogWarning("AdventureState version is too new, probably causes problems! "
                           + version + " vs " + AdventureState.BIN_VERSION);
                    }

                    int count = reader.ReadUInt16();
                    if (count > 0)
                    {
                        // The index is read only when the history is non-empty, which mirrors
                        // Serialize.
                        this.mapHistoryIndex = reader.ReadUInt16();
                        for (int i = 0; i < count; ++i)
                        {
                            string map = reader.ReadString();
                            this.mapHistory.Add(map);
                        }
                    }

                    count = reader.ReadUInt16();
                    for (int i = 0; i < count; ++i)
                    {
                        string map = reader.ReadString();
                        int visits = reader.ReadInt32();
                        this.mapVisits[map] = visits;
                    }

                    this.queuedLevelCreationNodeID = reader.ReadInt32();
                    this.queuedPathNodeID = reader.ReadInt32();

                    this.lastStartedLevelNode = reader.ReadInt32();
                    if (this.lastStartedLevelNode != 0)
                    {
                        this.lastStartedLevel = reader.ReadString();
                    }

                    // Two bytes are read, the same width as the UInt16 count that is written.
                    count = reader.ReadInt16();
                    for (int i = 0; i < count; ++i)
                    {
                        // Each level is read inside its own try, so an error is logged and the
                        // loop goes on with the next entry.
                        try
                        {
                            string name = reader.ReadString();
                            int playModule = reader.ReadInt32();

                            GameLevel level = GameLevels.Instance.GetLevel(name, true);
                            if (level == null)
                            {
                                Debug.LogWarning("Couldn't find level " + name + ", skipping..");
                            }
                            else
                            {
                                //deep copy so we won't modify the actual level as we might have tweaked the settings
                                level = level.DeepCopy();

                                // For Generic levels, a concrete saved module becomes the base
                                // settings; a saved Generic picks a random possible module, so
                                // Range(0, 3) gives index 0, 1 or 2 because the upper bound is
                                // exclusive.
                                if (level.moduleSettings.gameModule == IngameModule.Generic)
                                {
                                    //hack to fix broken games -- if we have a generic module, just select one of the 
                                    //possible modules randomly
                                    var module = (IngameModule)playModule;
                                    if (module == IngameModule.Generic)
                                    {
                                        Debug.LogWarning(" - Generic module for " + name + ", trying to fix..");
                                        module = level.moduleSettings.possibleGameModules[
                                            UnityEngine.Random.Range(0, level.moduleSettings.possibleGameModules.Length)];
                                    }
                                    //this is safe now, since we're making a copy of the level group.
                                    level.SetModule(module);
                                }

                                this.nextPlayLevels.Add(level);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Error while reading levels: " + e);
                        }
                    }

                    //portal pairs
                    if (version == 2)
                    {
                        // Version 2 stored one pair per scene, which becomes a single-entry list;
                        // version 1 data has no pairs, so the dictionary stays empty.
                        count = reader.ReadUInt16();
                        for (int i = 0; i < count; ++i)
                        {
                            string mapName = reader.ReadString();
                            int startPortal = reader.ReadInt32();
                            int endPortal = reader.ReadInt32();
                            
                            var pairs = new List<Tuple<int, int>>();
                            pairs.Add(new Tuple<int, int>(startPortal, endPortal));
                            this.mapPortalPairs[mapName] = pairs;
                        }
                    }
                    if (version >= 3)
                    {
                        // From version 3 on, each scene has a full pair list in the order used, so
                        // its last entry is what GetLastUsedPortalPair returns.
                        count = reader.ReadUInt16();
                        for (int i = 0; i < count; ++i)
                        {
                            string mapName = reader.ReadString();
                            int pairCount = reader.ReadInt32();
                            var pairs = new List<Tuple<int, int>>();
                            this.mapPortalPairs[mapName] = pairs;
                            for (int j = 0; j < pairCount; ++j)
                            {
                                int startPortal = reader.ReadInt32();
                                int endPortal = reader.ReadInt32();
                                pairs.Add(new Tuple<int, int>(startPortal, endPortal));
                            }
                        }
                    }
                }
            }

            //post processing: remove incorrect map scenes from history
            if (AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.mapScenes != null)
            {
                // Walking backwards keeps the earlier indices valid while entries are removed. A
                // removed scene also loses its visit count, and the index moves down when the
                // removed entry was at or before it, never below 0: with four entries at index 3,
                // removing entry 1 gives index 2.
                var scenes = AdventureMapLevelSelector.Instance.mapScenes;
                for (int i = this.mapHistory.Count - 1; i >= 0; --i)
                {
                    string mapScene = RemoveVisitPrefix(this.mapHistory[i]);
                    if (!scenes.HasScene(mapScene))
                    {
                        Debug.LogWarning(" - Scene " + mapScene + " in map history doesn't exist, removing..");
                        this.mapHistory.RemoveAt(i);
                        this.mapVisits.Remove(mapScene);
                        if (this.mapHistoryIndex >= i && this.mapHistoryIndex > 0)
                        {
                            this.mapHistoryIndex--;
                        }
                    }
                }
            }
        }
    }
}
