/*
 * Switches the info area between the card panel and the avatar panel for the chosen inventory tab,
 * closing both popups on every switch.
 */
using UnityEngine;

public class InventoryInfoPanelSwitcher : MonoBehaviour
{
    public GameObject cardRelated;
    public GameObject avatarRelated;

    public GameObject wearableEquipPopup;
    public GameObject coloringPopup;

    internal void ShowHideObjects(bool showCardRelated, bool showAvatarRelated)
    {
        cardRelated.SetActive(showCardRelated);
        avatarRelated.SetActive(showAvatarRelated);
        // Both popups close whatever the tab, so a switch never leaves one open over the wrong
        // panel.
        wearableEquipPopup.SetActive(false);
        coloringPopup.SetActive(false);
    }

    public void SwitchTab(BaseInventory.InventoryTab tab)
    {
        bool showCards;
        bool showPet;

        switch (tab)
        {
            case BaseInventory.InventoryTab.Cards:
                showCards = true;
                showPet = false;
                break;
            case BaseInventory.InventoryTab.Wearables:
            case BaseInventory.InventoryTab.Pets:
            case BaseInventory.InventoryTab.Colors:
                showCards = false;
                showPet = true;
                break;
            // None and any value outside the enum fall back to the card panel.
            default:
                showCards = true;
                showPet = false;
                break;
        }
        ShowHideObjects(showCards, showPet);
    }
}
