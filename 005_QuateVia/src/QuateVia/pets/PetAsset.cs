/*
 * Pairs a pet asset reference with its numeric ID for the inspector, and defines the prefabs, size
 * flag and offset that describe a pet.
 */
using UnityEngine;

namespace QuateVia.pets
{
    [System.Serializable]
    public class PetAssetField
    {
        [SerializeField]
        private PetAsset _petAsset;
        [SerializeField]
        private int _petAssetID;

        /// <summary>
        /// This ID is what PetCardBehaviour stores as the player's current pet asset.
        /// </summary>
        public int PetAssetID { get { return _petAssetID; } }
    }

    /// <summary>
    /// Looked up with GetComponent on a mapped prefab by PlayerPets.GetPetAsset.
    /// </summary>
    public class PetAsset : MappedPrefab
    {
        [Header("Prefabs for inventory and map")]
        [Tooltip("Pet prefab as it appears on the inventory (not containing navigation scripts, etc.)")]
        public GameObject inventoryPetPrefab;

        [Tooltip("Pet prefab as it appears on the adventure map. Contains navigation scripts, etc.")]
        public GameObject mapPetPrefab;

        [Tooltip("Large pets are not shown in all places where space is limited. Enable for larger pets.")]
        public bool isLargePet;

        [Space]
        [Tooltip("Offset for the stationary pets, using inventory prefab. Probably zero for non-flying pets.")]
        public Vector3 stationaryOffset = Vector3.zero;
    }
}
