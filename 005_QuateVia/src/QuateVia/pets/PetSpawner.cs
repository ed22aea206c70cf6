/*
 * Shows the current player's pet as a child of this object, built from the pet asset's inventory
 * prefab. If configured, it hides this object when there is no pet to show. It runs at Start and
 * can be run again from the context menu after the pet changes.
 */
using UnityEngine;

namespace QuateVia.pets
{
    public class PetSpawner : MonoBehaviour
    {
        [SerializeField]
        private bool deactivateWhenNoPet = true;
        [SerializeField]
        private bool applyPetOffset = true;
        [Tooltip("If false, the pets marked as large pets cannot spawn here. Use when space is limited around spawn point.")]
        [SerializeField]
        private bool allowLargePets = true;

        /// <summary>
        /// Stays 0 until a pet is spawned; compared with the player's ID to skip spawning the same
        /// pet again.
        /// </summary>
        private int currentPetAssetID;
        private GameObject currentPetObj;

        private void Start()
        {
            ActivatePet();
        }

        [ContextMenu("Activate pet")]
        public void ActivatePet()
        {
            var petAssetID = PlayerPets.CurrentPlayerPetAssetID;

            if (petAssetID == 0)
            {
                // With deactivateWhenNoPet off, the object stays active and any pet already
                // spawned stays.
                if (deactivateWhenNoPet) gameObject.SetActive(false);
                return;
            }
            else
            {
                gameObject.SetActive(true);
            }

            // The pet shown is already the current one, so nothing is rebuilt.
            if (currentPetAssetID == petAssetID)
            {
                // already activated
                return;
            }

            GameObject petObj = null;

            PetAsset petAsset = PlayerPets.Instance.GetPetAsset(petAssetID);
            if (petAsset != null && petAsset.inventoryPetPrefab != null)
            {
                // Large pets are skipped at spawners that do not allow them, so nothing new is
                // spawned here.
                if (allowLargePets || !petAsset.isLargePet)
                {
                    petObj = Instantiate(petAsset.inventoryPetPrefab, transform);

                    if (petObj != null)
                    {
                        petObj.SetLayerRecursively(gameObject.layer);
                        
                        if (applyPetOffset)
                        {
                            petObj.transform.localPosition = petAsset.stationaryOffset;
                        }

                        // Applied to the new instance only, so the scale does not build up: a
                        // scale of (1,1,1) becomes (2,2,2).
                        petObj.transform.localScale *= 2f;

                        // The old pet is destroyed only after the new one exists, so a failed
                        // spawn leaves it in place.
                        if (currentPetObj != null)
                        {
                            Destroy(currentPetObj);
                        }

                        currentPetObj = petObj;
                        currentPetAssetID = petAssetID;
                    }
                }
            }

            // Covers a missing asset, a missing prefab or a large pet that is not allowed.
            if (petObj == null && deactivateWhenNoPet)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
