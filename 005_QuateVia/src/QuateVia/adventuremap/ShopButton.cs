/*
 * Sits on a button that opens one shop; ChooseShopDialog.OpenShop reads which shop inventory the
 * button stands for.
 */
using UnityEngine;

public class ShopButton : MonoBehaviour
{
    public ShopInventory shopInventoryPrefab;
}
