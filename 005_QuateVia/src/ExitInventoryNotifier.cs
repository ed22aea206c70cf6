/*
 * Raises ClickedListeners when the exit button's OnClick or the escape key arrives while the
 * inventory object is active. Activating an inventory-category card makes the button
 * non-interactable, and any card change makes it interactable again. Update turns the button's
 * ExitModule off for as long as the inventory is active.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

public class ExitInventoryNotifier : MonoBehaviour
{
    public delegate void ClickedHandler();
    public event ClickedHandler ClickedListeners;
    private bool isInventoryActive;

    public bool IsInventoryLoaded { get { return inventory.gameObject.activeSelf; } }

    public BaseInventory inventory;

    // Disables the button when cards match and when the clicked card is an inventory card to prevent an exception from being thrown.
    public Button exitButton;


    void Awake()
    {
        inventory.CardActivatedListeners += HandleCardActivation;
        inventory.CardChangedListeners += HandleCardChanging;
    }

    void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    void HandleCardChanging(Card card) 
    {
        exitButton.interactable = true;
    }

    void HandleCardActivation(Card card ) 
    {
        if(card.Category == CardCategory.INVENTORY)
        {
            exitButton.interactable = false;
        }
    }

    bool OnEscPressed()
    {
        if (IsInventoryLoaded)
        {
            NotifyExit();
            // Returns true only when the event was raised.
            return true;
        }
        return false;
    }

    void Update()
    {
        // Acts only on a change, so GetComponent runs once per switch. Because the flag starts
        // false, an inventory already active at start is caught on the first frame.
        if (isInventoryActive != IsInventoryLoaded)
        {
            isInventoryActive = IsInventoryLoaded;
            exitButton.GetComponent<ExitModule>().enabled = !isInventoryActive;
        }
    }

    void NotifyExit()
    {
        if (ClickedListeners != null)
        {
            ClickedListeners();
        }
    }

    public void OnClick()
    {
        if (IsInventoryLoaded)
        {
            NotifyExit();
        }    
    }
}
