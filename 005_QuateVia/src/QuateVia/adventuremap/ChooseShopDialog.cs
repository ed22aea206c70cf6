/*
 * Handles the two buttons of a dialog offering a shop visit. OpenShop hands the button's shop
 * inventory to the shop screen, advances that shop's progress, and saves and changes scene at the
 * avatar's position. CancelShop returns the shop card to the player's profile and re-enables map
 * input. Both hide the dialog.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.treasure;

namespace QuateVia.adventuremap {
public class ChooseShopDialog : MonoBehaviour {
    public const int SHOP_CARD_ID = 371354957;

    public void OpenShop(GameObject shopButton) {

        if (AdventureMapLevelSelector.HasInstance) {
            var shopButtonComp = shopButton.GetComponent<ShopButton>();
            if (shopButtonComp == null) {
                Debug.LogError("No ShopButton-component on " + shopButton);
                return;
            }

            // Assigned before the null check. A missing inventory therefore clears the shop
            // screen's value and leaves the dialog open.
            global::ShopScreen.shopInventory = shopButtonComp.shopInventoryPrefab;

            if (shopButtonComp.shopInventoryPrefab == null) {
                Debug.LogWarning("Shop inventory not set for "+ shopButton, shopButton);
                return;
            }

            ShopInventory.AdvanceShopProgress(shopButtonComp.shopInventoryPrefab.name);
            AdventureMapLevelSelector.Instance.SaveAndChangeScene(SceneName.SHOP_SCREEN, false, true, AvatarNavigator.Instance.transform.position);
        }

        // Without a level selector, nothing opens but the dialog still hides.
        gameObject.SetActive(false);
    }

    public void CancelShop() {
        // add shop card back to profile!
        var shopCard = CardsMap.Instance.GetCard(SHOP_CARD_ID);
        TreasureCard.AddCardToPlayerProfile(shopCard, false);

        gameObject.SetActive(false);
        AdventureMapLevelSelector.Instance.EnableInputs = true;
    }

}
}
