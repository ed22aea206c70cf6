/*
 * Maps the pet asset prefabs through a single instance that is created on first use. It reads the
 * current player's pet IDs from progress and decides whether more pet cards can be given. When the
 * pet card category is disabled, the ID properties return 0 and CanGivePets returns false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using QuateVia.player;

namespace QuateVia.pets
{
    /// <summary>
    /// Maps the loaded pet asset resources and gives access to the current player's pet.
    /// </summary>
    public class PlayerPets : game.PrefabsMap
    {
        public const string PETS_FOLDER = "Resources/PetAssets/";
        /// <summary>
        /// Pets folder.
        /// </summary>
        public const string PETS_ASSET_PATH = "Assets/GameSpecific/" + PETS_FOLDER;

        public const string GAMESPECIFIC_RESOURCES_PATH = "Assets/GameSpecific/Resources/";
        public const string MAP_FILE_PATH = "Assets/shared/Pets/Resources/PetAssetsMap.txt";

        private static PlayerPets _instance;

        public static int CurrentPlayerPetID
        {
            get 
            {
                // 0 is returned when pets are disabled or no player with progress exists, and
                // callers treat it as no pet.
                if ((game.GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0) return 0;

                if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null)
                {
                    return player.PlayerHandler.CurrentPlayer.progress.GetSetting<int>(player.ProgressID.PlayerCurrentPetID);
                }
                return 0;
            }
        }

        public static int CurrentPlayerPetAssetID
        {
            get {
                if ((game.GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0) return 0;

                if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null)
                {
                    return player.PlayerHandler.CurrentPlayer.progress.GetSetting<int>(player.ProgressID.PlayerCurrentPetAssetID);
                }
                return 0;
            }
        }

        /// <summary>
        /// Compares the owned pet cards with the number of mapped pet prefabs: 3 owned of 5 mapped
        /// returns true, and 5 of 5 returns false. With no player or progress it returns true and
        /// the count stays 0.
        /// </summary>
        public static bool CanGivePets(player.Player player, out int ownedPetCardsCount)
        {
            ownedPetCardsCount = 0;
            if ((game.GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0) return false;
            if (player == null || player.progress == null) return true;
            var inventory = player.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
            List<CardInfo> owned = inventory.GetCardsOfCategory(CardCategory.PETS);
            ownedPetCardsCount = owned.Count;
            return owned.Count < Instance.Count;
        }

        /// <summary>
        /// Creates the instance early if needed; Instance would otherwise create it on first
        /// access.
        /// </summary>
        public static void ForceInit()
        {
            if (_instance == null)
            {
                CreateInstance();
            }
        }

        static void CreateInstance()
        {
            _instance = new PlayerPets();
            
            // Passes only the map file's name without folder or extension, PetAssetsMap.
            _instance.Initialize(Path.GetFileNameWithoutExtension(MAP_FILE_PATH));
        }

        /// <summary>
        /// The class instance.
        /// </summary>
        public static PlayerPets Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }
                return _instance;
            }
        }

        public PetAsset GetPetAsset(int petAssetID)
        {
            // Returns null for an unmapped ID, a missing prefab or a prefab without a PetAsset
            // component.
            if (prefabsMap.ContainsKey(petAssetID))
            {
                var prefab = GetPrefab(petAssetID); 
                if (prefab != null)
                {
                    return prefab.GetComponent<PetAsset>();
                }
            }
            return null;
        }

        public static bool CheckIDExists(int id)
        {
            return Instance.IDExists(id);
        }

        public static int FindResourceID(string assetPath)
        {
            return Instance.FindResID(assetPath);
        }
    }
}
