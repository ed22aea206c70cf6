/*
 * Runs the sticker shop: at startup it builds one hidden shop sticker per collection entry, a few
 * per frame. On each open it swaps desk objects for shop objects, reactivates the stickers in
 * batches, lets the grid lay them out once and then turns the layout components off. Buying checks
 * the player's coins, deducts the price, closes the shop and hands the sticker to the owning
 * module's purchase routine. The stickers array, IsOpen and the disableLayouts/shopOpenedFrame
 * pair are shared between coroutines and Update, and the coroutines run on mainModule rather than
 * on this component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.files;

/**
 * Controller class for the Sticker shop.
 */
public class StickerShop : MonoBehaviour {

	public StickerBookModule mainModule;

    public GridLayoutGroup stickerContainer;
    public GameObject stickerObjectPrefab; // prefab used to instantiate sticker objects
    public GameObject[] shopRelated;
    public GameObject[] deskRelated;

	/// <summary>
	/// Only the first open resets the scroll to the start; later opens keep the previous scroll
	/// position.
	/// </summary>
	bool firstTimeOpen = true;
	/// <summary>
	/// Cleared after the first completed open, so the ContentSizeFitter sizes the container on that
	/// pass only and stays off afterwards.
	/// </summary>
	private bool shouldUseContentSizeFitter = true;

	public bool IsOpen {
		get;
		set;
	}

    private StickerObject[] stickers;
    public RectTransform stickerbuyPanel;
    public Button toggleShopButton;

    public AudioClip buySound;
	public AudioClip failSound;

    public ScrollRect scrollPanel;

    [SerializeField]
    private GameObject loadingAnim;

    /// <summary>
    /// Set once all stickers are active; Update then disables layouts on a frame later than
    /// shopOpenedFrame, so the grid gets one layout pass first.
    /// </summary>
    private bool disableLayouts = false;
    private int shopOpenedFrame;
    private float averageCorrectAnswers;

    /// <summary>
    /// The toggle stays disabled until LoadStickers has filled the stickers array that opening,
    /// closing and colouring iterate.
    /// </summary>
    private IEnumerator Start() {
        toggleShopButton.interactable = false;
        loadingAnim.SetActive(true);

        // Read before loading because adaptive pricing in GetStickerPrice uses it while the
        // stickers are created.
        averageCorrectAnswers = PlayerHandler.CurrentPlayer.MiniLogs.GetAverageCorrectAnswers(10);
        yield return this.mainModule.StartCoroutine(LoadStickers());
        loadingAnim.SetActive(false);
        toggleShopButton.interactable = true;
    }

    /**
     *  Opens the shop
     */
    public void OpenShop() {
        IsOpen = true;
        loadingAnim.SetActive(true);
        for (int i = 0; i < deskRelated.Length; i++) {
            deskRelated[i].SetActive(false);
        }
        for (int i = 0; i < shopRelated.Length; i++) {
            shopRelated[i].SetActive(true);
        }
        // Runs on mainModule; the coroutine checks IsOpen before each sticker, so closing the shop
        // mid-load stops it and hides the loading animation.
        this.mainModule.StartCoroutine(EnableStickerObjects());
        if (firstTimeOpen) {
            scrollPanel.horizontalNormalizedPosition = 0;
            firstTimeOpen = false;
		}
		scrollPanel.StopMovement ();
	}

    /**
     *  Closes the shop.
     */
	public void CloseShop() {
        IsOpen = false;
        for (int i = 0; i < deskRelated.Length; i++) {
            deskRelated[i].SetActive(true);
        }
        for (int i = 0; i < shopRelated.Length; i++) {
            shopRelated[i].SetActive(false);
        }
        // Layouts are re-enabled and any pending disable is cancelled, so the next open starts
        // from a grid that can lay itself out again.
        EnableLayouts(true);
        disableLayouts = false;
        foreach (StickerObject s in stickers) {
            s.gameObject.SetActive(false);
        }
    }

    /**
     * Toggles the visibility of the shop.
     */
	public void ToggleShop() {
		if (!this.IsOpen) {
			OpenShop();
		} else {
			CloseShop();
		}
	}

    private void Update() {
        // Waiting for a frame after shopOpenedFrame lets the grid and fitter position the stickers
        // once before their layout components are switched off.
        if (disableLayouts && Time.frameCount > shopOpenedFrame) {
            disableLayouts = false;
            EnableLayouts(false);
        }
    }

    private IEnumerator LoadStickers() {
        int numStickers = mainModule.stickerCollection.stickers.Count;
        stickers = new StickerObject[numStickers];
        // The highest price across all StickersMap entries is the denominator for adaptive prices.
        int maxPrice = 0;
        foreach (QuateVia.game.StickerInfo sticker in QuateVia.game.StickersMap.Instance.stickers) {
            maxPrice = Mathf.Max(sticker.price, maxPrice);
        }
        for (int i = 0; i < numStickers; i++) {
            StickerData stickerData = this.mainModule.stickerCollection.stickers[i];
            stickers[i] = CreateShopSticker(i, stickerData.sprite, stickerData.id, maxPrice);
            stickers[i].gameObject.SetActive(false);
            // Yields after indices 5, 10, 15 and so on, spreading instantiation over frames.
            if (i > 0 && i % 5 == 0) {
                yield return null;
            }
        }
        EnableLayouts(false);
        ColorizePriceTags();
    }

    private IEnumerator EnableStickerObjects() {
        stickerContainer.enabled = true;
        int numInactive = 0;
        foreach (StickerObject s in stickers) {
            if (!IsOpen) {
                // Exit routine after the shop has been opened and closed
                loadingAnim.SetActive(false);
                yield break;
            }
            s.EnableLayout(true);
            s.gameObject.SetActive(true);
            // Yields after every fifth activated sticker.
            if (++numInactive % 5 == 0) {
                yield return null;
            }
        }
        // True only on the first completed open; afterwards the fitter stays off and the container
        // keeps the size from that first pass.
        stickerContainer.GetComponent<ContentSizeFitter>().enabled = shouldUseContentSizeFitter;
        shouldUseContentSizeFitter = false;
        disableLayouts = true;
        shopOpenedFrame = Time.frameCount;
        loadingAnim.SetActive(false);
    }

    public IEnumerator HandleStickerBuying(StickerObject sticker) {
        // Ignored while the main module blocks input, which this method sets once a purchase
        // starts, so a second tap during the purchase returns here.
        if (!this.mainModule.AllowInputs) {
            yield break;
        }

		// play buying sound
		if (PlayerHandler.CurrentPlayer.progress.CoinCount < sticker.Price)
		{
			SoundEngine.Instance.Play(failSound);
			yield break;
		}

		SoundEngine.Instance.Play(buySound);
        this.mainModule.AllowInputs = false;

		// transaction
		PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(-sticker.Price);

		// close shop
		this.CloseShop();

        // show gained sticker
        yield return this.mainModule.StartCoroutine(this.mainModule.StickerPurchasedRoutine(sticker.StickerID, this.stickerbuyPanel));
    }

	private StickerObject CreateShopSticker(int index, Sprite sprite, int id, int maxPrice) {

		// instantiate object
		StickerObject newSticker = Instantiate(stickerObjectPrefab).GetComponent<StickerObject>();
		newSticker.priceTag.SetActive(true);
		newSticker.transform.SetParent(this.stickerContainer.transform, false);
		newSticker.PositionAndScale(Vector3.zero, Vector3.one, sprite, false);
		// The price is fixed when the sticker is created, so adaptive prices use the
		// averageCorrectAnswers read in Start.
		newSticker.SetBuyable(GetStickerPrice(id, maxPrice), id);

		return newSticker;
	}

    private int GetStickerPrice(int id, int maxPrice) {
        int price =  QuateVia.game.StickersMap.Instance.GetStickerInfo(id).price;
        
        // Fixed converts the base price through ShopContents. Adaptive scales it by maxCoins =
        // max(10, average*2): with an average of 8, price 50 and maxPrice 200, the cost is
        // (50/200)*16 = 4 after truncation. Any other setting uses the raw price.
        switch (QuateVia.game.GameSettings.shopSettings.priceSystem) {
            case QuateVia.game.ShopSettings.ShopPriceType.Fixed:
                return ShopContents.ConvertCardPrice(price, null, CardPriceCategory.NONE, true);
            case QuateVia.game.ShopSettings.ShopPriceType.Adaptive:
                float maxCoins = Mathf.Max(10f, averageCorrectAnswers * 2f);
                return (int)((price / ((float)maxPrice)) * maxCoins);
            default:
                return price;
        }
    }

    /// <summary>
    /// Reads the coin count at call time, so it must be called again after the balance changes to
    /// update the too-expensive flags.
    /// </summary>
    public void ColorizePriceTags() {
        int coins = PlayerHandler.CurrentPlayer.progress.CoinCount;

        for (int i = 0; i < stickers.Length; i++) {
            StickerObject s = stickers[i];
            s.TooExpensive = coins < s.Price;
        }
    }

    /// <summary>
    /// Disabling also turns off the ContentSizeFitter, but enabling leaves it alone;
    /// EnableStickerObjects decides whether the fitter comes back on.
    /// </summary>
    private void EnableLayouts(bool enabled) {
        stickerContainer.enabled = enabled;
        if (!enabled) {
            stickerContainer.GetComponent<ContentSizeFitter>().enabled = enabled;
        }
        for (int i = 0; i < stickers.Length; i++) {
            stickers[i].EnableLayout(enabled);
        }
    }
}
