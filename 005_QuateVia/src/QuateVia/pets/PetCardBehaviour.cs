/*
 * A card that makes its pet the player's current pet, or removes it if it already is. It does this
 * by writing the card's prefab ID and its pet asset ID into the player's progress. The card can be
 * used only when the pet card category is enabled and a player with progress exists.
 */
using QuateVia.player;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.pets
{
    public class PetCardBehaviour : BaseCardBehaviour
    {
        [Tooltip("Pet asset prefab in GameSpecific/Resources/PetAssets")]
        public PetAssetField petAsset;

        public override bool CanUse()
        {
            return PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null &&
                (game.GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) != 0;
        }

        public override bool Use()
        {
            var progress = PlayerHandler.CurrentPlayer.progress;
            // Both settings always change together; 0 in both means no pet, which PetSpawner and
            // PlayerPets treat as nothing to show.
            if (progress.GetSetting<int>(ProgressID.PlayerCurrentPetID) == this.Card.prefabID)
            {
                // deactivate current pet
                progress.SetSetting(ProgressID.PlayerCurrentPetID, 0, DataChangeImportance.DoesNotTriggerSaveToServer);
                progress.SetSetting(ProgressID.PlayerCurrentPetAssetID, 0, DataChangeImportance.DoesNotTriggerSaveToServer);
            }
            else
            {
                // activate pet
                progress.SetSetting(ProgressID.PlayerCurrentPetID, this.Card.prefabID, DataChangeImportance.DoesNotTriggerSaveToServer);
                progress.SetSetting(ProgressID.PlayerCurrentPetAssetID, petAsset.PetAssetID, DataChangeImportance.DoesNotTriggerSaveToServer);
            }
            // Returns true whether the pet was set or removed.
            return true;
        }

        public override CardPermanentType GetPermanentType()
        {
            return CardPermanentType.PERMANENT;
        }

        public override CardCategory GetCategory()
        {
            return CardCategory.PETS;
        }
    }
}
