/*
 * Chooses which reward type and prefab each random map node gets while a map is generated.
 * BeginSpawning builds shared static state from the asset's spawn lists, the game's allowed
 * filters and the map's requirements; ChooseSpawnable is then called once per node and updates
 * counts and positions; EndSpawning releases that state, so calls must follow that order. Each
 * choice filters the node's allowed types, reweights them so that enforced minimums win and
 * repeats spread out, picks one by weighted random draw, and then takes the next prefab from a
 * shuffled queue for that type. Per-type limits switch a type off once its count reaches the map
 * or list maximum.
 */
using QuateVia.adventuremap;
using QuateVia.pets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace QuateVia.adventuremap
{
    [Serializable]
    public class RandomSpawnList
    {
        /// <summary>
        /// An empty name always includes the list; otherwise it must appear in the game settings'
        /// allowedRandomSpawns for BeginSpawning to use it.
        /// </summary>
        [SerializeField]
        internal string filterName;
        [SerializeField]
        internal List<GameObject> spawnables;
        [Tooltip("If greater than zero, only allow spawning max this many instances of this spawn type on a single map. Note: the smaller number between this and the map specified limit takes preference!")]
        [SerializeField]
        internal int maxSpawnCount;
        [SerializeField]
        internal MapRandomNode.RandomNodeSpawnType spawnType = MapRandomNode.RandomNodeSpawnType.Shop;
        /// <summary>
        /// The base weight of this type, restored after every draw once the temporary adjustments
        /// in ChooseSpawnable are done.
        /// </summary>
        [SerializeField, Range(0.001f, 1f)]
        internal float probability = 1f;
    }

    [Serializable]
    public class SpawnRequirement
    {
        /// <summary>
        /// Matched against RandomSpawnList.spawnType to find the limits that apply to a type.
        /// </summary>
        public MapRandomNode.RandomNodeSpawnType spawnType;
        public bool enforceMin;
        public int minSpawns;
        [Space]
        public bool enforceMax;
        public int maxSpawns;

        /// <summary>
        /// Initializes SpawnRequirement with default values
        /// </summary>
        public SpawnRequirement()
        {
            this.spawnType = 0;
            this.enforceMin = enforceMax = false;
            this.minSpawns = maxSpawns = 0;
        }

        /// <summary>
        /// Initializes SpawnRequirement from an existing object
        /// </summary>
        public SpawnRequirement(SpawnRequirement r)
        {
            this.spawnType = r.spawnType;
            this.enforceMax = r.enforceMax;
            this.enforceMin = r.enforceMin;
            this.minSpawns = r.minSpawns;
            this.maxSpawns = r.maxSpawns;
        }
    }

    [CreateAssetMenu(menuName = "Adventure Map/Random Spawnables")]
    public class MapRandomSpawns : ScriptableObject
    {
        public List<RandomSpawnList> spawnableObjects;
        [Space, Tooltip("Spawner that spawns a random \"fluff\" effect when activated. Used to avoid question marks revealing plain levels.")]
        public GameObject fluffSpawnerPrefab;

        /// <summary>
        /// spawnTypeValues is filled once and kept across spawning sessions; the other fields exist
        /// only between BeginSpawning and EndSpawning.
        /// </summary>
        static MapRandomNode.RandomNodeSpawnType[] spawnTypeValues;
        static List<MapRandomNode.RandomNodeSpawnType> allowedTypeList;
        static Dictionary<MapRandomNode.RandomNodeSpawnType, SpawnState> spawnStates;
        static List<SpawnRequirement> spawnRequirements;
        static Dictionary<MapRandomNode.RandomNodeSpawnType, float> probabilities;

        [Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
        static void Log(string msg, Object context = null) {
        }

        /// <summary>
        /// Start dynamic node spawning by changing spawn states and enforcement. Call this before generating.
        /// </summary>
        public static void BeginSpawning(MapRandomSpawns randomSpawns, List<SpawnRequirement> reqs) {
            if (spawnTypeValues == null)
            {
                // Gives every defined flag value, which ChooseSpawnable uses to split a node's
                // allowed mask into single types.
                spawnTypeValues = (MapRandomNode.RandomNodeSpawnType[])Enum.GetValues(typeof(MapRandomNode.RandomNodeSpawnType));
            }            
            allowedTypeList = new List<MapRandomNode.RandomNodeSpawnType>();
            spawnStates = new Dictionary<MapRandomNode.RandomNodeSpawnType, SpawnState>(new SpawnTypeComparer());

            foreach(var list in randomSpawns.spawnableObjects) {
                if(string.IsNullOrEmpty(list.filterName) || game.GameSettings.adventureMapSettings.allowedRandomSpawns.Contains(list.filterName)) {
                    // A later list with the same spawnType replaces an earlier one in the
                    // dictionary.
                    spawnStates[list.spawnType] = new SpawnState(list.spawnables, list.probability);
                }
            }

            // Copy the requirement lists so that the originals won't be modified
            spawnRequirements = new List<SpawnRequirement>(reqs.Count);
            foreach(var r in reqs) {
                spawnRequirements.Add(new SpawnRequirement(r));

                // If the max spawns are 0, the requirement should never trigger, which means spawning is disabled
                if(r.enforceMax && r.maxSpawns <= 0 && spawnStates.TryGetValue(r.spawnType, out SpawnState disabledState)) {
                    // Turns the type off before any node is chosen.
                    disabledState.CanSpawn = false;
                }
            }

            // Cap max spawn counts from the levels
            foreach(var spawns in randomSpawns.spawnableObjects) {
                if(spawns.maxSpawnCount > 0) {
                    // Example: a list maxSpawnCount of 3 and a requirement maxSpawns of 5 leave a
                    // maximum of 3; with no requirement, a new max-only one of 3 is added.
                    var req = spawnRequirements.Find(r => r.spawnType == spawns.spawnType);
                    if(req != null) {
                        // Take the smaller of the existing requirement and the spawnable list
                        req.maxSpawns = req.enforceMax ? Mathf.Min(spawns.maxSpawnCount, req.maxSpawns) : spawns.maxSpawnCount;
                    }
                    else {
                        // Create a new requirement
                        req = new SpawnRequirement();
                        req.spawnType = spawns.spawnType;
                        req.maxSpawns = spawns.maxSpawnCount;
                        spawnRequirements.Add(req);
                    }
                    req.enforceMax = true;
                }
            }

            // Among enforced minimums, larger minSpawns come first; every other pair compares as
            // equal.
            spawnRequirements.Sort((a, b) => (a.enforceMin && b.enforceMin) ? -a.minSpawns.CompareTo(b.minSpawns) : 0);

            probabilities = new Dictionary<MapRandomNode.RandomNodeSpawnType, float>(new SpawnTypeComparer());
        }

        /// <summary>
        /// Stop all dynamic node spawning. Call this after all map generating is done or aborted.
        /// </summary>
        public static void EndSpawning()
        {
            // Must run after generation; a later ChooseSpawnable without a new BeginSpawning would
            // fail on these null fields.
            allowedTypeList.Clear();
            allowedTypeList = null;

            spawnStates.Clear();
            spawnStates = null;

            spawnRequirements.Clear();
            spawnRequirements = null;

            probabilities = null;
        }

        /// <summary>
        /// Returns null when no allowed type can spawn, which MapRandomNode.DoSpawn turns into a
        /// plain level.
        /// </summary>
        internal GameObject ChooseSpawnable(MapRandomNode.RandomNodeSpawnType allowedSpawns, Vector3 spawnPos, GameObject spawner) {

            // Check if the player genuinely can get more pets
            const MapRandomNode.RandomNodeSpawnType petSurpriseType = MapRandomNode.RandomNodeSpawnType.PetSurprise;
            int petSurprisePlayerPetCount;
            // PetSurprise stays possible only while the player's pets plus all placements in
            // PetState are fewer than PlayerPets.Instance.Count.
            if (PlayerPets.CanGivePets(player.PlayerHandler.CurrentPlayer, out petSurprisePlayerPetCount))
            {
                int petSurprisePlacementCount = PetState.Instance.TotalPetPlacements;
                int petSurprisePetCount = petSurprisePlayerPetCount + petSurprisePlacementCount;
                if(petSurprisePetCount >= PlayerPets.Instance.Count) {
                    // Can't give more possible pets, PetState is duplicated across players!
                    allowedSpawns &= ~petSurpriseType;
                }
            }
            else
            {
                // PetSurprise is not allowed because it would just give chests
                allowedSpawns &= ~petSurpriseType;
            }

            // Find out the allowed spawn types
            allowedTypeList.Clear();
            foreach(MapRandomNode.RandomNodeSpawnType type in spawnTypeValues) {
                // A single-bit test: with a mask of 9, Chest passes since 9 & 8 = 8, while
                // StickerBook fails since 9 & 2 = 0.
                if((allowedSpawns & type) == type) {
                    allowedTypeList.Add(type);
                }
            }

            int typeCount = allowedTypeList.Count;

            // If only one allowed type, no need to check for spawns
            if(typeCount != 1) {
                // Drops types with no spawn list or whose limit is reached; a node that allows
                // exactly one type only drops it when it has no prefabs, so a type at its limit is kept.
                allowedTypeList.RemoveAll((type) => { return (!spawnStates.TryGetValue(type, out SpawnState state)) || !spawnStates[type].CanSpawn; });
            }
            else {
                allowedTypeList.RemoveAll((type) => { return (!spawnStates.TryGetValue(type, out SpawnState state)) || state.spawnables.Count == 0; });
            }

            typeCount = allowedTypeList.Count;

            if(typeCount > 0) {
                var spawnType = typeCount == 1 ? allowedTypeList[0] : MapRandomNode.RandomNodeSpawnType.Shop;

                // Check if there are enforcement requirements...
                if(typeCount > 1) {
                    // True when some still-allowed type has an unmet enforced minimum.
                    bool requirementsExist = spawnRequirements.FindIndex((r) => r.enforceMin && allowedTypeList.Contains(r.spawnType)) >= 0;
                    foreach(var type in allowedTypeList) {
                        var state = spawnStates[type];
                        bool hasMinimum = spawnRequirements.FindIndex((r) => r.enforceMin && r.spawnType == type) >= 0;
                        if(requirementsExist && !hasMinimum) {
                            // Types without a minimum are pushed down while a minimum is pending:
                            // the weight is multiplied by 0.05 with no earlier spawns, 0.03 after
                            // two, and 0.01 from four on.
                            state.SpawnProbability *= 0.05f - Mathf.Min(state.spawnedCount, 4) * 0.01f;
                        }
                        if(hasMinimum) {
                            // Set after the reduction above, so a type with a minimum always ends
                            // at weight 1 whatever its base weight.
                            state.SpawnProbability = 1f;
                        }
                        // if there have been previous spawns, try to spread them out
                        if(state.spawnedPositions.Count > 0) {
                            float minDist = float.MaxValue;
                            foreach(var spawnedPos in state.spawnedPositions) {
                                float dist = (spawnedPos - spawnPos).magnitude;
                                if(dist < minDist) {
                                    minDist = dist;
                                }
                            }
                            // Only spawns within 175 units count. Example: nearest earlier spawn
                            // at 87.5 gives 0.5 cubed = 0.125 times the weight, while one at the
                            // same spot gives 0.
                            if(minDist <= 175f) {
                                float dist01 = minDist / 175f;
                                state.SpawnProbability *= dist01*dist01*dist01;
                            }
                        }
                    }

                    // The last allowed type is passed as the fallback when the draw passes every tally.
                    spawnType = PickRandomType(allowedTypeList, allowedTypeList[typeCount - 1]);

                    foreach(var type in allowedTypeList) {
                        var state = spawnStates[type];
                        // The adjustments apply to this draw only; restoring the base weights
                        // keeps them from compounding across nodes.
                        state.SpawnProbability = state.OriginalSpawnProbability;
                    }
                }

                SpawnState spawnState = spawnStates[spawnType];
                GameObject spawnPrefab = spawnState.GetNextSpawnable();

                // Recorded whether or not the draw ran, so later nodes near here lower this type's
                // weight.
                spawnState.spawnedPositions.Add(spawnPos);

                SpawnRequirement spawnRequirement = spawnRequirements.Find((r) => r.spawnType == spawnType);
                spawnState.spawnedCount++;
                if(spawnRequirement != null) {
                    // Check if this will meet the maximum spawnables condition...
                    if(spawnState.CanSpawn && spawnRequirement.enforceMax && spawnState.spawnedCount >= spawnRequirement.maxSpawns) {
                        spawnState.CanSpawn = false;
                    }
                    // Check if this will meet the minimum, if so, remove the enforcement requirement
                    if(spawnRequirement.enforceMin && spawnState.spawnedCount >= spawnRequirement.minSpawns) {
                        // Once met, the minimum stops boosting this type and stops holding back
                        // the others.
                        spawnRequirement.enforceMin = false;
                    }
                }

                return spawnPrefab;
            }
            return null;
        }

        /// <summary>
        /// Turns weights into shares of their sum and walks the cumulative total. Example: weights
        /// 1 and 3 become 0.25 and 0.75; a random value of 0.6 passes 0.25, then falls within 1.0
        /// and picks the second type. defaultType is returned only if the value exceeds every
        /// tally.
        /// </summary>
        static MapRandomNode.RandomNodeSpawnType PickRandomType(List<MapRandomNode.RandomNodeSpawnType> allowedTypes, MapRandomNode.RandomNodeSpawnType defaultType ) {
            probabilities.Clear();
            float total = 0f;

            foreach(var type in allowedTypes) {
                total += spawnStates[type].SpawnProbability;
            }

            foreach(var type in allowedTypes) {
                probabilities[type] = total > 0f ? spawnStates[type].SpawnProbability / total : 1f / allowedTypes.Count;
            }

            // The sum of probabilities should be 1
            float value = UnityEngine.Random.value;
            float tally = 0f;

            foreach(var type in allowedTypes) {
                tally += probabilities[type];
                if(value <= tally) {
                    return type;
                }
            }

            return defaultType;
        }

        List<GameObject> GetSpawnables(MapRandomNode.RandomNodeSpawnType type) {
            foreach(var list in spawnableObjects) {
                if(list.spawnType == type) {
                    return list.spawnables;
                }
            }
            return null;
        }

        /// <summary>
        /// Per-type bookkeeping for one spawning session: the prefab pool, a draw queue, how many
        /// were spawned and where.
        /// </summary>
        class SpawnState
        {
            public List<GameObject> spawnables;
            public List<GameObject> spawnQueue;
            public int spawnedCount;
            public List<Vector3> spawnedPositions;

            public bool CanSpawn { get; set; }
            /// <summary>
            /// Relative probability of this type appearing. Can be infinite, zero or otherwise any value. The sum of probabilities of the types are equal to one.
            /// </summary>
            public float SpawnProbability { get; set; }
            /// <summary>
            /// Used to restore the original SpawnProbability after it has been normalized.
            /// </summary>
            public float OriginalSpawnProbability { get; private set; }

            public SpawnState(List<GameObject> spawnables, float probability) {
                this.spawnables = new List<GameObject>(spawnables);
                this.spawnQueue = new List<GameObject>(spawnables.Count);
                // A type with an empty list can never spawn.
                this.CanSpawn = spawnables.Count > 0;
                this.SpawnProbability = probability;
                this.OriginalSpawnProbability = probability;
                this.spawnedPositions = new List<Vector3>();
            }

            /// <summary>
            /// Works as a shuffled bag: when the queue is empty it is refilled with every prefab
            /// and reordered by Shuffle, then drawn from the end, so with 3 prefabs each appears
            /// once in every 3 draws.
            /// </summary>
            public GameObject GetNextSpawnable() {
                if(spawnQueue.Count <= 0) {
                    spawnQueue.AddRange(spawnables);
                    spawnQueue.Shuffle();
                }
                GameObject nextSpawnable = spawnQueue[spawnQueue.Count - 1];
                spawnQueue.RemoveAt(spawnQueue.Count - 1);
                return nextSpawnable;
            }
        }

        /// <summary>
        /// Compares the enum values directly and hashes each by its integer value.
        /// </summary>
        public struct SpawnTypeComparer : IEqualityComparer<MapRandomNode.RandomNodeSpawnType> {
            public bool Equals(MapRandomNode.RandomNodeSpawnType x, MapRandomNode.RandomNodeSpawnType y) {
                return x == y;
            }

            public int GetHashCode(MapRandomNode.RandomNodeSpawnType obj) {
                return (int)obj;
            }
        }
    }
}
