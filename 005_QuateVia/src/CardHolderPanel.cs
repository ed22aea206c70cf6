/*
 * Builds a panel of randomly drawn in-game cards when the scene starts and handles their use.
 * Start reads the player's owned in-game cards, filters them by whitelist or blacklist and draws
 * up to usableCardsCount distinct ones. Each card is wrapped in an icon holder button that calls
 * UseCard. UseCard refuses while the game is paused, after the level ends, without an active trial
 * or while a card of the same behaviour type is in progress, and a refused card gets a short
 * shake. When a card reports that it has ended, its type is freed, and the panel slides out once
 * every card is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;

using System.Linq;
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;
using UnityEngine.EventSystems;
using QuateVia;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.levels;

public class CardHolderPanel : MonoBehaviour
{
    public enum PanelOrientation
    {
        HORIZONTAL,
        VERTICAL
    }
	/// <summary>
	/// Holders in draw order, created in Start; GetUsableCards and HandleCardUsingEnded need Start
	/// to have run.
	/// </summary>
	private List<CardIconHolder> cards = null;
	/// <summary>
	/// Prefab IDs of finished cards in the order they finish; they are only appended here.
	/// </summary>
	private List<int> usedCards = null;
	// How many cards at different points in the game?
	public int usableCardsCount = 4;

	BaseTrialGame gameModule;

	public CardIconHolder cardIconHolderPrefab;

	/// <summary>
	/// The audio that is played when a card is used
	/// </summary>
	public AudioClip cardUseAudio;

    /// <summary>
    /// Both lists are created lazily and must be filled before Start to have any effect; a
    /// non-empty whitelist means the blacklist is ignored.
    /// </summary>
    List<int> _blacklistedCardIDs;
    public List<int> BlacklistedCardIDs
    {
        get {
            if (_blacklistedCardIDs == null)
            {
                _blacklistedCardIDs = new List<int>();
            }
            return _blacklistedCardIDs; }
    }
    List<int> _whitelistedCardIDs;
    public List<int> WhitelistedCardIDs
    {
        get
        {
            if (_whitelistedCardIDs == null)
            {
                _whitelistedCardIDs = new List<int>();
            }
            return _whitelistedCardIDs;
        }
    }

    /// <summary>
    /// Behaviour types of cards currently being used. One entry is added per successful UseCard and
    /// removed when that card reports it has ended, which blocks a second card of the same type
    /// meanwhile.
    /// </summary>
    List<Type> cardsInProgress = new List<Type>();

    /// <summary>
    /// A card counts as usable only if it is neither used nor in use and its own CanUse agrees; a
    /// new list is returned on every call.
    /// </summary>
    public List<CardIconHolder> GetUsableCards()
    {
        List<CardIconHolder> holders = new List<CardIconHolder>();
        foreach (CardIconHolder c in cards)
        {
            if(!c.IsUsed && !c.IsInUse && c.Card.CanUse())
                holders.Add(c);
        }
        return holders;
    }

	private Transform _transform;

    public PanelOrientation orientation = PanelOrientation.HORIZONTAL;
    /// <summary>
    /// Exactly one layout group is enabled. The DPI scaler is constrained by height for a
    /// horizontal panel and by width for a vertical one, and all three components must be on this
    /// object.
    /// </summary>
    private void UpdateOrientation()
    {
        // Automatically disables components we don't wan't
        GetComponent<HorizontalLayoutGroup>().enabled = orientation == PanelOrientation.HORIZONTAL;
        GetComponent<VerticalLayoutGroup>().enabled = orientation == PanelOrientation.VERTICAL;

        var cds = GetComponent<ComponentDPIScaler>();
        cds.constraintDirection = orientation == PanelOrientation.HORIZONTAL ? ComponentDPIScaler.ConstraintDirection.Height : ComponentDPIScaler.ConstraintDirection.Width;
    }

    void Start()
    {
        UpdateOrientation();


        _transform = transform;

        // The cards can be any of the InGame cards
        List<CardInfo> availableCards = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory()).GetCardsOfCategory(CardCategory.INGAME);
        // Apply whitelist or blacklist if not empty
        if (WhitelistedCardIDs.Count > 0)
        {
            availableCards = availableCards.Where(x => WhitelistedCardIDs.Contains(x.prefabID)).ToList();
        }
        else if (BlacklistedCardIDs.Count > 0)
        {
            availableCards = availableCards.Where(x => !BlacklistedCardIDs.Contains(x.prefabID)).ToList();
        }

        // Draws without replacement. For example, with 6 available cards and a limit of 4, the
        // first index is taken from 0 to 5, that entry is removed, the next is taken from 0 to 4,
        // and so on; with only 2 available, 2 cards are drawn.
        int numCardsToShow = Mathf.Min(availableCards.Count, usableCardsCount);
        List<Card> randomCards = new List<Card>(numCardsToShow);
        usedCards = new List<int>(numCardsToShow);
        for (int i = 0; i < numCardsToShow; i++)
        {
            int setId = UnityEngine.Random.Range(0, availableCards.Count);
            CardInfo info = availableCards[setId];
            // Each holder gets its own instance of the mapped card prefab.
            Card cardInstance = Instantiate(CardsMap.Instance.GetCard(info));
            availableCards.RemoveAt(setId);
            randomCards.Add(cardInstance);
        }

        cards = new List<CardIconHolder>(randomCards.Count);
        for (int i = 0; i < randomCards.Count; ++i)
        {
            Card c = randomCards[i];
            CardIconHolder iconHolder = GameObject.Instantiate(cardIconHolderPrefab);
            iconHolder.Card = c;
            // The card object is placed under its holder, and the holder joins the panel with
            // SetParent(…, false), so the layout group sets its position.
            c.CardUsingEndedListeners += HandleCardUsingEnded;
            c.transform.parent = iconHolder.transform;
            iconHolder.transform.SetParent(_transform, false);
            // iconHolder is declared inside the loop, so each button's listener uses its own
            // holder.
            iconHolder.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(() => { UseCard(iconHolder); }));
            cards.Add(iconHolder);
        }

        gameModule = FindObjectOfType<BaseTrialGame>();

        // The panel is hidden when there are no cards, or when a game module exists and its level
        // is not a PROGRESS level; with no module and some cards, it stays.
        if (numCardsToShow <= 0 || gameModule != null && gameModule.currentLevel.analysisSettings.levelIntention != LevelIntention.PROGRESS)
        {
            gameObject.SetActive(false);
        }

        if (gameObject.activeSelf)
        {
            // Forcing the canvas update gives the layout group time to size the panel before
            // ComputeBounds reads its corners for the slide distance.
            Canvas.ForceUpdateCanvases();
            AnimatePanel(0.5f, false);
        }
    }

    /// <summary>
    /// Tween IDs, where -1 means none; iconTween also guards UseCard so only one shake runs at a
    /// time.
    /// </summary>
    private int iconTween = -1;
    private int moveTween = -1;
    void Destroy()
    {
        StopCoroutine(iconAnim);
        if (GoKitLite.instance)
        {
            GoKitLite.instance.stopTween(iconTween, false);
            GoKitLite.instance.stopTween(moveTween, false);
        }
    }

    /// <summary>
    /// The checks run in order: game state, a same-type card in progress, CanUse, then Use itself.
    /// Only after Use returns true are the sound played, the button disabled and the type recorded,
    /// and only then is true returned.
    /// </summary>
    public bool UseCard(CardIconHolder cardHolder)
    {
        if (Game.Paused || gameModule.levelEnded || gameModule.activeTrial == null)
            return false;

        if (cardHolder == null)
            return false;

        bool canUseCard = true;
        if (cardsInProgress.Contains(cardHolder.Card.CardBehaviour.GetType()))
        {
            if (Game.IsDebugBuild)
            {
                Debug.Log("Tried to use a card type that is already in use: " + cardHolder.Card.CardBehaviour.GetType());
            }
            canUseCard = false;
        }
        else
        {
            canUseCard = cardHolder.Card.CanUse();
        }

        if (!canUseCard)
        {
            if (iconTween < 0)
            {
                iconAnim = CantUseCardAnimation(cardHolder.gameObject);
                StartCoroutine(iconAnim);
            }
            return false;
        }

        if (!cardHolder.Card.Use())
        {
            return false;
        }

        if (cardUseAudio != null)
        {
            SoundEngine.Instance.Play(cardUseAudio, 1, 1);
        }

        cardHolder.GetComponent<Button>().interactable = false;

        // Add to cards in progress
        cardsInProgress.Add(cardHolder.Card.CardBehaviour.GetType());
        return true;
    }

    /// <summary>
    /// Called when a card has finished being used; hides the panel once all cards have been used.
    /// </summary>
    /// <param name="card"></param>
    void HandleCardUsingEnded(Card card)
    {
        usedCards.Add(card.prefabID);

        // The panel slides out only when every holder reports IsUsed, after a 1 s delay, and it
        // deactivates when the tween ends; removing the type afterwards makes that behaviour type
        // usable again.
        bool allUsed = true;

        for (int i = 0; i < cards.Count; i++)
        {
            if (!cards[i].IsUsed)
            {
                allUsed = false;
                break;
            }
        }

        if (allUsed)
        {
            AnimatePanel(1.0f, true);
        }

        // Remove from cards in progress
        cardsInProgress.Remove(card.CardBehaviour.GetType());
    }

    IEnumerator iconAnim;
    /// <summary>
    /// Dims the icon's RGB to 75% and disables the button. It then tilts the icon +10°, swings it
    /// to -10° and returns it, over 0.05, 0.1 and 0.05 s chained through completion handlers, each
    /// stage updating iconTween. After 0.2 s it restores the color, rotation and interactable state
    /// and clears iconTween.
    /// </summary>
    IEnumerator CantUseCardAnimation(GameObject iconHolder)
    {
        Button button = iconHolder.GetComponent<Button>();
        bool wasInteractable = button.interactable;
        button.interactable = false;
        CardIconHolder holder = iconHolder.GetComponent<CardIconHolder>();
        Image iconImg = holder.icon;
        Transform iconTr = iconHolder.transform;

        Color col = iconImg.color;
        iconImg.color = new Color(col.r * 0.75f, col.g * 0.75f, col.b * 0.75f, col.a);

        Vector3 currentRot = iconTr.localEulerAngles;
        Vector3 rot = new Vector3(0, 0, 10);

        GoKitLite.Tween t = GoKitLite.instance.localRotationTo(iconTr, 0.05f, rot + currentRot).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        iconTween = t.getId();
        t.setCompletionHandler(delegate (Transform tt)
        {
            rot.z = -rot.z;
            t = GoKitLite.instance.localRotationTo(tt, 0.1f, rot + currentRot).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            iconTween = t.getId();
            t.setCompletionHandler(delegate (Transform ttt)
            {
                rot.z = 0;
                t = GoKitLite.instance.localRotationTo(ttt, 0.05f, rot + currentRot).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                iconTween = t.getId();
            });
        });

        yield return new WaitForSeconds(0.2f);
        iconImg.color = col;
        iconTween = -1;
        iconTr.localEulerAngles = currentRot;
        button.interactable = wasInteractable;
    }

    Vector3[] corners = new Vector3[4];
    /// <summary>
    /// Width is the x from the bottom-left corner to the top-right corner, and height is the y from
    /// the bottom-left corner to the top-left corner, both in world units; the corners array is
    /// reused on every call.
    /// </summary>
    Vector2 ComputeBounds()
    {
        GetComponent<RectTransform>().GetWorldCorners(corners);
        return new Vector2(corners[2].x - corners[0].x, corners[1].y - corners[0].y);

    }

    /// <summary>
    /// The offset point is one panel height above a horizontal panel or one panel width left of a
    /// vertical one. Hiding tweens the panel to that point and then deactivates it; showing tweens
    /// it from that point back to where it is. For example, a horizontal panel 2 units tall at y -4
    /// slides between -2 and -4.
    /// </summary>
    void AnimatePanel(float delay, bool hide)
    {
        Vector2 size = ComputeBounds();
        Vector3 from = _transform.position;
        if (orientation == PanelOrientation.HORIZONTAL)
        {
            from.y = from.y + size.y;
        }
        else
        {
            from.x = from.x - size.x;
        }
        GoKitLite.Tween t = null;
        if (hide)
        {
            t = GoKitLite.instance.positionTo(_transform, 0.75f, from, false).setDelay(delay).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
            t.setCompletionHandler(delegate (Transform tt)
            {
                base.gameObject.SetActive(false);
            });
        }
        else
        {
            t = GoKitLite.instance.positionFrom(_transform, 0.75f, from, false).setDelay(delay).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
        }
        moveTween = t.getId();
    }
}
