/*
 * Shows the card the player picked from the shop, with its picture, texts and price, and runs the
 * show, hide and buy animations. Requests go through SelectedShopCard and State, which restart the
 * SetState coroutine. m_targetState records where that coroutine is heading, and m_currentState
 * stays INVALID until it arrives. Clicks arrive from ShopContents and the buy button, and the
 * insta-buy, selected and bought events let ShopScreen and the avatar perform the purchase and
 * reactions. A card clicked during a purchase is queued and selected once the buy animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

using Prime31.GoKitLite;
using QuateVia.player;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia;

[RequireComponent(typeof(Animation))]
public class ShowCardSelector : MonoBehaviour {
    public ShopContents shopCards;

    [SerializeField]
    private bool m_isVisible;
    [SerializeField]
    private Image picture; // Change picture
    [SerializeField]
    private TextMeshProUGUI title; // Change text
    [SerializeField]
    private TextMeshProUGUI description; // Change text
    [SerializeField]
    private CoinCounterNew  priceTag; // Change price
    [SerializeField]
    private Button buyButton;
    [SerializeField]
    private AnimationClip showAnimation;
    [SerializeField]
    private AnimationClip hideAnimation;
    [SerializeField]
    private AnimationClip buyAnimation;
    public delegate void ShopCardHandlerNew(ShopCard card);
    public event ShopCardHandlerNew CardInstaBuyListeners, CardSelectedListeners, CardBoughtListeners;
    private Animation anim;

    /// <summary>
    /// INVALID marks a transition in progress; BOUGHT only lasts through the purchase animation and
    /// then turns into HIDDEN.
    /// </summary>
    public enum CardState   { INVALID, VISIBLE, HIDDEN, BOUGHT }
    private CardState m_currentState = CardState.HIDDEN;
    private CardState m_targetState = CardState.HIDDEN;
    public bool enableAnimations = true;

    private GameObject avatarButton;
    private GameObject inventoryButton;
    private GameObject colorsButton;

    /// <summary>
    /// Card clicked while a purchase is animating; SetState selects it when the BOUGHT phase ends.
    /// </summary>
    private ShopCard m_queuedShopCard;
    /// <summary>
    /// GoKitLite tween moving the card during a purchase; 0 means none has been started.
    /// </summary>
    private int buyTweenID;

    private ShopCard _selectedShopCard;
    public ShopCard SelectedShopCard {
        get {
            return _selectedShopCard;
        }

        set {
            // Changes are refused while a purchase is under way, that is, while heading to BOUGHT
            // but not there yet.
            if (m_targetState == CardState.BOUGHT && m_currentState != CardState.BOUGHT)
                return;

            // The same card is re-applied if the selector is not heading to VISIBLE, so picking it
            // during a hide brings it back.
            if (_selectedShopCard != value || m_targetState != CardState.VISIBLE)
            {
                _selectedShopCard = value;
                State = (value == null ? CardState.HIDDEN : CardState.VISIBLE);

                if (value != null && CardSelectedListeners != null) CardSelectedListeners(_selectedShopCard);
            }
        }
    }

    /// <summary>
    /// Moving the click subscription from the old ShopContents to the new one keeps a single
    /// handler attached.
    /// </summary>
    public ShopContents ShopCards
    {
        get { return shopCards; }

        set
        {
            if (shopCards != null)
            {
                shopCards.ShopCardClickedListeners -= HandleShopCardClicked;
            }
            if (value != null)
            {
                value.ShopCardClickedListeners += HandleShopCardClicked;
            }

            shopCards = value;
        }
    }

    public bool IsVisible
    {
        get { return m_isVisible; }
        // Only the children are toggled, so this object stays active and can keep running the
        // SetState coroutine.
        set
        {
            m_isVisible = value;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(value);
            }
        }
    }

    public CardState State
    {
        get { return m_currentState; }
        set
        {
            // Any new value differs from INVALID, so a request made mid-transition stops the
            // running coroutine and starts over.
            if (m_currentState != value)
            {
                StopAllCoroutines();

                m_targetState = value;
                m_currentState = CardState.INVALID;

                StartCoroutine(SetState(m_targetState));
            }
            else if (value == CardState.VISIBLE)
            {
                // Requesting VISIBLE when already visible just refreshes the shown texts, price
                // and buy button.
                UpdateSelectedCardInfo();
            }
        }
    }

    public void HideCurrentCard()
    {
        if(_selectedShopCard != null)
            SelectedShopCard = null;
    }

	void Awake () {
        anim = GetComponent<Animation>();
    }

    /// <summary>
    /// Assigning ShopCards to itself subscribes to its click event, which the serialized field
    /// alone does not do.
    /// </summary>
    void Start() {

        // Register for the button event
        buyButton.onClick.AddListener(HandleBuyButtonClicked);

        // Register for whenever the shop screen changes card prices
        ShopCards = shopCards;

        // Hide card selector
        IsVisible = m_isVisible;
        IsVisible = false;

        if (GameSettings.researchSettings.hideItemDescription == true) {
            description.enabled = false;
        }
        
        // Targets for the purchase fly-out, found by name. A missing one is null; SetState then
        // replaces an inactive target with the avatar button and skips the flight when no target
        // remains.
        avatarButton = GameObject.Find("AvatarButton");
        colorsButton = GameObject.Find("ColorsButton");
        inventoryButton = GameObject.Find("InventoryButton");
    }

    void OnDestroy()
    {
        if (GoKitLite.HasInstance)
        {
            if (buyTweenID != 0)
            {
                GoKitLite.instance.stopTween(buyTweenID, false);
            }
        }
    }

    /// <summary>
    /// Purchases start only from a settled VISIBLE state with a selected card.
    /// </summary>
    public void BuySelectedCard()
    {
        if (m_currentState != CardState.VISIBLE)
            return;

        if (SelectedShopCard == null)
            return;

        State = CardState.BOUGHT;
    }

    /// <summary>
    /// Requires a selected card; it is only reached while showing a card.
    /// </summary>
    void UpdateSelectedCardInfo()
    {
        picture.sprite = _selectedShopCard.Card.GetPictureOrOverride();
        description.text = _selectedShopCard.Card.TranslatedDescription;
        title.text = _selectedShopCard.Card.TranslatedTitle;
        priceTag.CoinCount = _selectedShopCard.Price;

        CardIconColor.ApplyColor(picture, _selectedShopCard.Card.gameObject);
        CardIconDetail.ApplyDetailSprite(picture, _selectedShopCard.Card.gameObject, true);

        UpdateBuyButton();
    }

    public void UpdateBuyButton()
    {
        if (_selectedShopCard != null)
        {
            // The button is enabled only when the player can afford the card and does not already
            // own it as a permanent card; for example, a price of 30 with 25 coins disables it.
            bool interactable = (_selectedShopCard.Price <= PlayerHandler.CurrentPlayer.progress.CoinCount);
            if (interactable)
            {
                if (_selectedShopCard.Card.IsPermanent &&
                    PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory()).GetCardList().Exists(x => x.prefabID == _selectedShopCard.Card.prefabID))
                    interactable = false;
            }
            buyButton.interactable = interactable;
        }
    }

    private IEnumerator SetState(CardState state)
    {
        ShopCard willSelectQueuedCard = null;

        if (state == CardState.BOUGHT)
        {
            // Cards with the AvatarColor feature skip the fly-out tween unless their category is
            // COLORS.
            bool cancelPropellerAnimation = (_selectedShopCard.Card.Features & CardFeature.AvatarColor) == CardFeature.AvatarColor;

            if (enableAnimations)
            {
                buyButton.interactable = false;
                anim.Play(buyAnimation.name);

                GameObject animTarget = null;
                switch (_selectedShopCard.Card.Category)
                {
                    case CardCategory.INVENTORY:
                    case CardCategory.FREE:
                    case CardCategory.MAP:
                        animTarget = inventoryButton;
                        break;
                    case CardCategory.COLORS:
                        cancelPropellerAnimation = false;
                        animTarget = colorsButton;
                        break;
                    case CardCategory.AVATAR:
                    default:
                        animTarget = avatarButton;
                        break;
                }

                // If animTarget is configured, but it's not active for some reason
                if (animTarget != null && !animTarget.activeSelf) {
                    animTarget = avatarButton;
                }

                // Fly to the counter icon, if:
                if (!cancelPropellerAnimation && animTarget != null)
                {
                    Vector3 targetPos = animTarget.transform.position;
                    // The card flies towards a point one unit up and right of the target, at its
                    // own depth, for the length of the buy animation.
                    targetPos += new Vector3(1,1);
                    targetPos.z = transform.position.z;
                    buyTweenID = GoKitLite.instance.positionTo(transform, buyAnimation.length, targetPos, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
                }

            }

            // The selection is cleared before waiting; the setter ignores requests until this
            // coroutine reaches BOUGHT.
            _selectedShopCard = null;

            // Wait until animations are finished
            if (enableAnimations) {
                while (anim.isPlaying) {
                    yield return null;
                }
            }

            IsVisible = false;
            buyButton.interactable = true;

            // A card queued during the purchase is picked up here and selected after the state is
            // updated.
            willSelectQueuedCard = m_queuedShopCard;
            m_queuedShopCard = null;
        }
        else
        {
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;

            // If we wish to remove the card
            if (state == CardState.HIDDEN)
            {
                if (enableAnimations)
                {
                    // Cancel the current animation
                    if (anim.isPlaying)
                        anim.CrossFade(hideAnimation.name, 0.1f);
                    else
                        anim.Play(hideAnimation.name);

                    // Wait until animations are finished
                    while (anim.isPlaying)
                        yield return null;
                }

                // Finished removing the card
                IsVisible = false;
            }
            // We wish to change the currently visible card
            else if (state == CardState.VISIBLE)
            {
                // Card is already visible, hide it first.
                if (IsVisible)
                {
                    // Hiding the shown card waits out a running buy animation, otherwise
                    // cross-fades into the hide animation; without animations it skips straight
                    // on.
                    if (enableAnimations)
                    {
                        // Cancel the current animation
                        if (anim.isPlaying)
                        {
                            // If we were removing a card, wait until it's removed...
                            if (m_currentState == CardState.BOUGHT)
                            {
                                // Wait until animations are finished
                                while (anim.isPlaying)
                                    yield return null;
                            }
                            // ... otherwise immediately start removing it
                            else
                            {
                                anim.CrossFade(hideAnimation.name, 0.1f);
                            }
                        }
                        else
                            anim.Play(hideAnimation.name);

                        // Wait until animations are finished
                        while (anim.isPlaying)
                            yield return null;
                    }

                }
                // Otherwise the card is not visible, move it off of other cards' animation
                else
                {
                    // Sampling the show animation at time 0 puts the card in its starting pose
                    // before its children are shown.
                    anim.GetComponent<Animation>()[showAnimation.name].time = 0;
                    anim.Sample();
                    anim.Stop();
                    IsVisible = true;
                }

                // The new card's content is filled in only after the old one has finished hiding.
                UpdateSelectedCardInfo();

                // Display the new card
                if (enableAnimations)
                    anim.PlayQueued(showAnimation.name, QueueMode.CompleteOthers);
            }
        }

        // The state is settled only here; after a purchase with no queued card it moves on to
        // HIDDEN.
        m_currentState = state;

        if (willSelectQueuedCard)
            SelectedShopCard = willSelectQueuedCard;
        else if (m_currentState == CardState.BOUGHT)
            State = CardState.HIDDEN;
    }

    void HandleShopCardClicked(ShopCard card)
    {
        // Can they buy more cards?
        if (LimitExtraActivitiesHandler.HandleRestriction())
            return;

        // Holding Left Shift raises the insta-buy event instead of selecting. During a purchase, a
        // click is queued only while the animation plays and is dropped otherwise.
        if (GInput.GetKey(KeyCode.LeftShift)) {
            if (CardInstaBuyListeners != null) CardInstaBuyListeners(card);
        } else {
            // Make sure no card is being bought
            if (m_targetState != CardState.BOUGHT)
            {
                SelectedShopCard = card;
            }
            else 
            {
                // Were we currently buying a card?
                if(anim.isPlaying)
                    m_queuedShopCard = card;
            }
        }
    }

    public void HandleBuyButtonClicked()
    {
        if (SelectedShopCard != null)
        {
            if (LimitExtraActivitiesHandler.HandleRestriction())
                return;

            // The bought event is raised before the state changes, so listeners such as ShopScreen
            // charge for and store the card while it is still selected.
            if (m_currentState != CardState.VISIBLE)
                return;
            if (CardBoughtListeners != null) CardBoughtListeners(SelectedShopCard);
            BuySelectedCard();
        }
    }

    void HandleCloseButtonClicked(MouseClickedEvent e)
    {
        SelectedShopCard = null;
    }
}
