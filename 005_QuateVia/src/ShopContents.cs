/*
 * Builds the shop's item list and its tiles. Reload first picks which cards to offer: every
 * filtered card when both filters are ALL, otherwise the selector for the configured progress type
 * (dynamic, linear/percentage or random-and-full). Each selector reads the player's owned items
 * and the persisted stored selection, and records which picks should be marked new. Prices are
 * converted, possibly fixed in persisted storage, then a coroutine builds one tile per kept card
 * and fills them frame by frame. It then freezes the grid layout and hands over to
 * ScrollPanelMoved, which reparents tiles outside the viewport. Awake must run before
 * ScrollPanelMoved, and inventoryPrefab must be set before Reload.
 */
using QuateVia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopContents : MonoBehaviour {

	/// <summary>
	/// Filled by the selectors only when a stored selection already existed, and read by SetCard to
	/// set IsNewItem; it is cleared only on the non-ALL selection path.
	/// </summary>
	private List<int> newlyAddedCardIDs = new List<int>();

	[SerializeField] private ShopCard m_cardPrefab = null;
	[SerializeField] private GameObject loadingAnim = null;
	/// <summary>
	/// Set from outside; Reload reads its filters without a null check, so it must be assigned
	/// before Reload runs.
	/// </summary>
	[NonSerialized] public ShopInventory inventoryPrefab; // prefab stuff

	public AvatarSyncWithScrollBar avatarSync = null;
	public delegate void ShopCardClickedDelegate(ShopCard card);

	public delegate void ShopCardsChangedDelegate(List<ShopCard> cards);

	/// <summary>
	/// Null until the first generation, then reused and cleared on each reload; index i always
	/// pairs with entry i of the list the coroutine was given.
	/// </summary>
	public List<ShopCard> currentCards {
		get;
		private set;
	} = null;

	public event ShopCardsChangedDelegate ShopCardsChangedListeners;
	public event ShopCardClickedDelegate ShopCardClickedListeners;
	/// <summary>
	/// The name is the key for persisted shop progress and the stored selection, and the
	/// random-full shop appends "_" to it for a second counter; with no prefab the key is an empty
	/// string.
	/// </summary>
	public string InventoryPrefabName => inventoryPrefab ? inventoryPrefab.name : "";

	/// <summary>
	/// Subscribes so price tags recolour when coins change, and caches the viewport width from the
	/// parent, which must be a RectTransform; the width is read only here.
	/// </summary>
	void Awake() {
		QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener += CoinsChanged;
		itemsrect = GetComponent<RectTransform>();
		viewPortRectWidth = ((RectTransform)itemsrect.parent).rect.width;
	}

	/// <summary>
	/// Removes the handler added in Awake, so the player's progress no longer calls into a
	/// destroyed component.
	/// </summary>
	void OnDestroy() {
		QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener -= CoinsChanged;
	}

	void CoinsChanged( int amount ) {
		ColorizePriceTags();
	}

	/// <summary>
	/// Selection runs synchronously. The coroutine runs on the game instance rather than on this
	/// behaviour, so it keeps going while this object is inactive and checks itself for destruction
	/// instead.
	/// </summary>
	public void Reload() {
		List<CardInfo> inventoryCards = GetInventoryCards();
		QuateVia.Game.Instance.StartCoroutine( GenerateInventoryCardObjects( this, inventoryCards ) );
	}

    private List<CardInfo> GetInventoryCards() {
		// With both filters at ALL, every filtered card is offered with converted prices; no
		// progress rules apply and newlyAddedCardIDs is left as it was.
		if( inventoryPrefab.categories == CardCategory.ALL && inventoryPrefab.features == CardFeature.ALL ) {
			// get all cards in filters
			// not possible to tell which cards are shown from all cards
			List<CardInfo> allCards = inventoryPrefab.FilteredCards;
			ConvertCardPrices( allCards );
			return allCards;
		}

		// there can be multiple cards with same prefab id, so have to use classes
		List<CardInfo> sellableCards = new List<CardInfo>( inventoryPrefab.FilteredNonSortedCards );

		// Receives the offered cards. If the progress type matches none of the branches, it stays
		// empty and the shop shows no items.
		List<CardInfo> hmm = new List<CardInfo>();
		newlyAddedCardIDs.Clear();
		if( QuateVia.game.GameSettings.shopSettings.progressType == QuateVia.game.ShopSettings.ProgressType.Dynamic ) {
			DynamicShop( sellableCards, hmm );
		} else if( QuateVia.game.GameSettings.shopSettings.progressType == QuateVia.game.ShopSettings.ProgressType.PassedLevelsPercentage ||
				   QuateVia.game.GameSettings.shopSettings.progressType == QuateVia.game.ShopSettings.ProgressType.PassedLevelCountPercentage ) {
			LinearShop( sellableCards, hmm );
		} else if( QuateVia.game.GameSettings.shopSettings.progressType == QuateVia.game.ShopSettings.ProgressType.RandomAndFull ) {
			RandomFullShop( sellableCards, hmm );
		}

		return hmm;
	}

	/// <summary>
	/// Keeps up to SHOP_SIZE offered items. The "_" counter is advanced until it equals the real
	/// shop progress, so progressed is true only when progress moved since the last visit. Example:
	/// progress 5 and counter 3 give two advances; with 6 stored items, the oldest is dropped,
	/// leaving 5.
	/// </summary>
	private void RandomFullShop( List<CardInfo> sellableCards, List<CardInfo> availableCards ) {
		int SHOP_SIZE = 10;

		string inventoryPrefabName = InventoryPrefabName;
		int previousShopProgress = ShopInventory.GetShopProgress( inventoryPrefabName );
		int dynamicShopProgress = ShopInventory.GetShopProgress( inventoryPrefabName + "_" );
		bool progressed = false;
		while( dynamicShopProgress < previousShopProgress ) {
			dynamicShopProgress = ShopInventory.AdvanceShopProgress( inventoryPrefabName + "_" );
			progressed = true;
		}

		List<int> inventoryStored = ShopInventory.GetShopAvailableInventory( inventoryPrefabName );
		if( progressed && inventoryStored.Count > 4 && previousShopProgress > 3 ) {
			// Remove first item.
			Debug.Log( "Remove first item." );
			inventoryStored.RemoveAt( 0 );
		}

		// 1. add stored cards to available cards
		PlayerInventory inventory = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>( QuateVia.player.ProgressID.playerInventory );
		// Null when the player has no inventory setting; every owned check below guards for null,
		// so that case is treated as owning nothing.
		List<int> inventoryCardIDs = ( inventory != null ) ? inventory.GetCardPrefabIDsList() : null;

		// Stored IDs whose colour or card no longer exists in the maps are dropped before use.
		List<int> inventoryCardIDsNew = new List<int>( inventoryStored.Count );
		foreach( int cardID in inventoryStored ) {
			// check whether card still exists
			if( QuateVia.game.ColorsMap.Instance.ColorExists( cardID ) ||
				QuateVia.game.CardsMap.CheckIDExists( cardID ) ) {
				inventoryCardIDsNew.Add( cardID );
			}
		}

		int numPermanentStored = 0;
		int numColorsStored = 0;
		// The stored count before any additions: saving compares against it, and when it is zero
		// (the first visit) new picks are not flagged as new.
		int numNewStored = inventoryCardIDsNew.Count;
		foreach( int cardID in inventoryCardIDsNew ) {
			int index = sellableCards.FindIndex( c => c.prefabID == cardID );
			if( index < 0 ) {
				Debug.LogWarning( "Didn't find shop stored inventory card " + cardID + " from shops sellable cards!?" );
				continue;
			}
			CardInfo card = sellableCards[index];
			// Permanent items the player already owns are hidden but stay in the stored list, so
			// the fill below tops the shop up with other cards.
			if( card.IsPermanent() && inventoryCardIDs != null && inventoryCardIDs.Contains( card.prefabID ) ) {
				numPermanentStored++;
				continue;
			}

			// Counted so the fill stage stops adding colour unlocks once two are present; stored
			// colours are never removed by this cap.
			if( card.IsColorUnlock() )
				numColorsStored++;

			AddCardUnlessExists( availableCards, card );
		}

		// 2. if not enough cards, add new ones to inventory & available cards
		if( availableCards.Count < SHOP_SIZE ) {
			// One shuffle, then items are popped from the end, giving a random draw without
			// repeats; sellableCards is a local copy, so consuming it is harmless.
			sellableCards.Shuffle();
		}
		while( availableCards.Count < SHOP_SIZE && sellableCards.Count > 0 ) {
			CardInfo card = sellableCards[sellableCards.Count - 1];
			sellableCards.RemoveAt( sellableCards.Count - 1 );

			if( numColorsStored >= 2 && card.IsColorUnlock() )
				continue;

			// Unlike the stored phase, any owned item is skipped here, permanent or not.
			if( inventoryCardIDs != null && inventoryCardIDs.Contains( card.prefabID ) ) {
				continue;
			}

			if( AddCardUnlessExists( availableCards, card ) ) {
				if( card.IsColorUnlock() )
					numColorsStored++;

				// store if cards actually added
				inventoryCardIDsNew.Add( card.prefabID );
				inventoryStored.Add( card.prefabID );
				if( numNewStored > 0 ) {
					newlyAddedCardIDs.Add( card.prefabID );
				}

			}
		}

		// The selection is persisted only when new cards were added.
		if( inventoryCardIDsNew.Count != numNewStored ) {
			ShopInventory.StoreShopAvailableInventory( inventoryPrefabName, inventoryStored );
		}

		// Only the offered cards are converted, so under the adaptive system only they get a price
		// fixed in storage.
		ConvertCardPrices( availableCards );
	}

	/// <summary>
	/// Sorting uses the unconverted prices, then every sellable card is converted; under the
	/// adaptive system this fixes a stored price for all of them.
	/// </summary>
	private void LinearShop( List<CardInfo> sellableCards, List<CardInfo> availableCards ) {

		sellableCards.Sort( ( CardInfo c1, CardInfo c2 ) => c1.price.CompareTo( c2.price ) );
		ConvertCardPrices( sellableCards );

		float passedPercantage = 0f;
		if( QuateVia.game.GameSettings.shopSettings.progressType == QuateVia.game.ShopSettings.ProgressType.PassedLevelsPercentage ) {
			passedPercantage = QuateVia.player.PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage( QuateVia.levels.GameLevels.Instance );
		} else if( QuateVia.game.GameSettings.shopSettings.progressType == QuateVia.game.ShopSettings.ProgressType.PassedLevelCountPercentage ) {
			// Clamped so that passing more levels than the target still counts as 100%.
			passedPercantage = Mathf.Min( 1f, QuateVia.player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed() / QuateVia.game.GameSettings.shopSettings.passedLevelsTarget );
		}

		// Scales progress by dynamicLimit. Example: 0.3 passed with a limit of 0.6 gives 0.5, so
		// the cheaper half of each category is unlocked.
		float dynamicPercentage = passedPercantage / QuateVia.game.GameSettings.shopSettings.dynamicLimit;
		int max = sellableCards.Count;

		if( QuateVia.Game.IsDebugBuild ) {
			Debug.Log( string.Format( "{0} cards, progress {1}, dynamic percentage {2}", max, passedPercantage, dynamicPercentage ) );
		}

		CardCategory[] categories = System.Enum.GetValues( typeof( CardCategory ) ) as CardCategory[];
		List<CardInfo> temp = new List<CardInfo>();
		// Categories are handled one at a time in enum order; within each, cards keep their
		// ascending price order from the sort.
		foreach( CardCategory c in categories ) {
			// pick cards from a single category
			temp.Clear();
			for( int i = 0; i < max; i++ ) {
				CardInfo card = sellableCards[i];
				if( card.cardCategory == c ) {
					temp.Add( card );
				}
			}
			int catMax = temp.Count;
			if( catMax > 0 ) {
				for( int i = 0; i < catMax; i++ ) {
					CardInfo card = temp[i];
					if( i > 0 ) { // don't lock the free thing
						// Position fraction within the category. Example: 5 cards at 0.5 give 0,
						// 0.25, 0.5, 0.75 and 1, so only indexes 3 and 4 lock. A single-card
						// category never reaches this line, so there is no division by zero.
						float percentage = i / ( ( float )catMax - 1 );
						card.locked = ( percentage > dynamicPercentage );
					}

					// if we don't want to show locked cards, break here
					// because since shop is sorted by price and cards are
					// locked based on index, no more cards should show
					if( !QuateVia.game.GameSettings.shopSettings.showLockedItems && card.locked ) {
						break;
					}

					AddCardUnlessExists( availableCards, card );
				}
			}
		}

		// Final order comes from ShopInventory.CARD_COMPARER, not from the category order used
		// above.
		availableCards.Sort( ShopInventory.CARD_COMPARER );
	}

	private void DynamicShop( List<CardInfo> sellableCards, List<CardInfo> availableCards ) {
		string inventoryPrefabName = InventoryPrefabName;

		// Progress is raised to at least 1, so the target count and random ranges below are never
		// built from zero.
		int progress = Mathf.Max( 1, ShopInventory.GetShopProgress( inventoryPrefabName ) );

		int hash = inventoryPrefabName.GetHashCode();
		if( random == null ) {
			// The random source is built from, or reset to, the player ID, the shop name's hash
			// and the progress.
			random = new HashRandom( (int)QuateVia.player.PlayerHandler.CurrentPlayer.playerID, hash, progress );
		} else {
			random.Reset( hash, progress );
		}

		sellableCards.Sort( ( CardInfo c1, CardInfo c2 ) => c1.price.CompareTo( c2.price ) );
		ConvertCardPrices( sellableCards );

		int max = sellableCards.Count;

		// The target number of stored items grows by two per progress step: progress 1 gives 4,
		// progress 3 gives 8.
		int shouldHave = 2 + progress * 2;

		List<int> inventoryStored = ShopInventory.GetShopAvailableInventory( inventoryPrefabName );

		// remove cards that shouldn't exist
		List<int> inventoryCardIDsNew = new List<int>( inventoryStored.Count );
		foreach( int cardID in inventoryStored ) {
			// check whether card still exists
			if( QuateVia.game.ColorsMap.Instance.ColorExists( cardID ) ||
				QuateVia.game.CardsMap.CheckIDExists( cardID ) ) {
				inventoryCardIDsNew.Add( cardID );
			}
		}

		PlayerInventory existingInventory = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>( QuateVia.player.ProgressID.playerInventory );
		List<int> inventoryCardIDs = ( existingInventory != null ) ? existingInventory.GetCardPrefabIDsList() : null;

		int numPermanentStored = 0;

		// add stored stuff first
		int numNewStored = inventoryCardIDsNew.Count;
		foreach( int cardID in inventoryCardIDsNew ) {
			// find card with prefab id
			int index = sellableCards.FindIndex( c => c.prefabID == cardID );
			if( index < 0 ) {
				Debug.LogWarning( "Didn't find shop stored inventory card " + cardID + " from shops sellable cards!?" );
				continue;
			}
			CardInfo card = sellableCards[index];
			// Hidden owned items still count in inventoryCardIDsNew, so they still use up part of
			// the shouldHave target.
			if( card.IsPermanent() && inventoryCardIDs != null && inventoryCardIDs.Contains( card.prefabID ) ) {
				// remove card from shop because player already owns that card
				numPermanentStored++;
				continue;
			}

			// add from stored
			AddCardUnlessExists( availableCards, card );
		}

		// still not enough 'new' items available, add
		if( shouldHave > inventoryCardIDsNew.Count && inventoryCardIDsNew.Count < max ) {
			// get all different types sorted by price
			CardCategory[] categories = System.Enum.GetValues( typeof( CardCategory ) ) as CardCategory[];
			Dictionary<CardCategory, List<CardInfo>> all = new Dictionary<CardCategory, List<CardInfo>>();
			foreach( CardCategory c in categories ) {
				all[c] = new List<CardInfo>();
			}

			// Because sellableCards is price-sorted, each category list is cheapest first; stored
			// cards and owned permanent cards are left out.
			for( int i = 0; i < max; i++ ) {
				CardInfo card = sellableCards[i];
				// doesn't exist already
				if( !inventoryCardIDsNew.Contains( card.prefabID ) ) {
					// skip those already owned, that we have stored in inventory - these are the
					// old leftovers
					if( card.IsPermanent() && inventoryCardIDs != null && inventoryCardIDs.Contains( card.prefabID ) ) {
						continue;
					}
					all[card.cardCategory].Add( card );
				}
			}
			// skip empty categories

			List<CardCategory> nonEmptyCategories = new List<CardCategory>();
			foreach( CardCategory c in categories ) {
				if( all[c].Count > 0 ) {
					nonEmptyCategories.Add( c );
				}
			}

			// Starts at the stored count, hidden owned items included, so only the shortfall is
			// drawn.
			int count = numNewStored;
			// start from a different category depending on shop progress
			int offset = progress - 1;

			// Round-robin, taking one pick per category per pass. It ends when the target is met
			// or every category list is empty; with no non-empty categories the inner loop does
			// nothing and the emptiness check exits.
			while( count < shouldHave ) {
				int catCount = nonEmptyCategories.Count;

				for( int i = 0; i < catCount; i++ ) {
					if( count >= shouldHave ) {
						break;
					}

					// The start category rotates with progress: with 3 non-empty categories,
					// progress 2 starts at the second and wraps around.
					CardCategory category = nonEmptyCategories[( i + offset ) % nonEmptyCategories.Count];
					List<CardInfo> cards = all[category];
					if( cards.Count > 0 ) {
						int index;
						// Colours are drawn from the whole list. Other categories draw from the
						// four most expensive 15% of the time, otherwise from the cheap end, whose
						// width grows with progress. The clamp folds out-of-range draws onto the
						// ends: with 3 cards, a draw of 4 gives index 2, and the negative lower
						// bound cards.Count-4 is raised to 0.
						if( category == CardCategory.COLORS ) {
							index = random.Range( 0, cards.Count );
						} else {
							if( random.Value() <= 0.15f ) {
								index = random.Range( cards.Count - 4, cards.Count );
							} else {
								index = random.Range( 0, progress * 2 + 1 );
							}
							index = Mathf.Clamp( index, 0, cards.Count - 1 );
						}

						CardInfo c = cards[index];

						if( AddCardUnlessExists( availableCards, c ) ) {
							count++;
							// Removing the pick stops the same card from being drawn again in
							// later passes.
							cards.RemoveAt( index );

							// store if cards actually added
							inventoryCardIDsNew.Add( c.prefabID );
							inventoryStored.Add( c.prefabID );
							if( numNewStored > 0 ) {
								// don't show yellow colored text on first shop
								newlyAddedCardIDs.Add( c.prefabID );
							}
						}
					}
				}

				int catsLeft = 0;
				foreach( var kvp in all ) {
					catsLeft += kvp.Value.Count;
				}
				if( catsLeft <= 0 ) {
					break;
				}
			}

			List<CardInfo> colors = all[CardCategory.COLORS];
			// On the first shop only, one extra colour is added beyond the shouldHave target.
			if( progress == 1 && colors.Count > 0 ) {
				// add new color to show 1+1, relevant only on first shop, so that we inherit to cards section
				CardInfo c = colors[random.Range( 0, colors.Count )];
				if( AddCardUnlessExists( availableCards, c ) ) {
					count++;
					// store if card actually added
					inventoryCardIDsNew.Add( c.prefabID );
					inventoryStored.Add( c.prefabID );
					if( numNewStored > 0 ) {
						// don't show yellow text on first shop
						newlyAddedCardIDs.Add( c.prefabID );
					}
				}
			}

			if( QuateVia.Game.IsDebugBuild ) {
				Debug.Log( string.Format( "{0}/{1} cards, shop progress {2}, new items needed: {3}, shop items: {4} (owned & hidden from shop: {5})", availableCards.Count, max, progress, shouldHave, inventoryCardIDsNew.Count, numPermanentStored ) );
			}

			if( inventoryCardIDsNew.Count != numNewStored ) {
				ShopInventory.StoreShopAvailableInventory( inventoryPrefabName, inventoryStored );
			}
		}

		// Reversing puts the latest picks first and the stored items last.
		availableCards.Reverse();

		// Every sellable card that is not already offered is appended as locked; offered cards are
		// skipped by prefab ID, so they keep their state.
		if( QuateVia.game.GameSettings.shopSettings.showLockedItems ) {
			for( int i = 0; i < sellableCards.Count; i++ ) {
				CardInfo card = sellableCards[i];
				card.locked = true;
				AddCardUnlessExists( availableCards, card );
			}
		}
	}

	/// returns true if added, false if not
	private bool AddCardUnlessExists( List<CardInfo> cards, CardInfo card ) {
		int cardID = card.prefabID;
		for( int i = 0; i < cards.Count; i++ ) {
			if( cards[i].prefabID == cardID ) {
				return false;
			}
		}
		cards.Add( card );
		return true;
	}

	// Takes original price to return converted price. If necessary, PriceID & PriceCategory allow allows
	//  price to remain constant by cross-instance storing in persistent memory, such that items bought
	//  remain affordable. Buying set to true will include balance AdaptivePrice value calculations when
	//  CashBalance is low.
	public static int ConvertCardPrice( int originalPrice, string priceID = null, CardPriceCategory priceCategory = CardPriceCategory.NONE, bool buying = false ) {
		if( QuateVia.game.GameSettings.shopSettings.priceSystem == QuateVia.game.ShopSettings.ShopPriceType.Fixed
			|| priceCategory == CardPriceCategory.NONE ) {
			return Math.Max( 1, ( int )Math.Round( ( double )( originalPrice * QuateVia.game.GameSettings.shopSettings.shopPriceMultiplier ), MidpointRounding.AwayFromZero ) );
		} else if( QuateVia.game.GameSettings.shopSettings.priceSystem == QuateVia.game.ShopSettings.ShopPriceType.Adaptive ) {
			return GetPriceAdaptive( priceID, priceCategory, buying );
		} else {
			Debug.LogError( "Not implemented" );
		}

		return originalPrice;
	}

	/// <summary>
	/// The price ID is derived from the prefab, so entries that share a prefab share one stored
	/// adaptive price; each element is written back after conversion.
	/// </summary>
	public static void ConvertCardPrices( List<CardInfo> cards ) { // Convert card prices to those dictated by ConvertCardPrice on all cards in a cardlist
		for (int i = 0; i < cards.Count; i++)
		{
			CardInfo card = cards[i];
			card.price = ConvertCardPrice(card.price, "card_" + card.prefabID, card.priceCategory, true);
			cards[i] = card;
		}
	}

	// Attempt to return value set forth in persistent memory first, otherwise calculate and store value in persistent memory - such that a card price never changes.
	private static int GetPriceAdaptive(string priceID, CardPriceCategory priceCategory, bool TakeCashIntoAccount) {
		int returnPrice = AdaptivePrice(priceCategory, TakeCashIntoAccount);

		Dictionary<string, int> seenPrices = new Dictionary<string, int>(); // stores all prices set already in the VGPList "seenPricesInShop"
		if (!string.IsNullOrEmpty(priceID)) // if valid priceID
		{
			int seenPrice = 0;
			seenPrices = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(QuateVia.player.ProgressID.seenPricesInShop, seenPrices);
			if (seenPrices.TryGetValue(priceID, out seenPrice)) // if this priceID is set within seenPricesInShop, output that price.
			{
				return seenPrice;
			}
		}
		if (!string.IsNullOrEmpty(priceID)) // if a valid priceID, set the price being returned into seenPricesInShop
		{
			seenPrices[priceID] = returnPrice;
			QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(QuateVia.player.ProgressID.seenPricesInShop, seenPrices, QuateVia.player.DataChangeImportance.DoesNotTriggerSaveToServer); // Send out changes
		}
		return returnPrice;
	}

	// Card buying price in universe of algorithmic float random number
	private static int AdaptivePrice(CardPriceCategory priceCategory, bool takeCashIntoAccount ) {
		int returnVal;
		float characterNoPerLine = 5;
		if (QuateVia.player.PlayerHandler.CurrentPlayer != null) {
			characterNoPerLine = Mathf.Max(5, QuateVia.player.PlayerHandler.CurrentPlayer.MiniLogs.GetAverageCorrectAnswers(10));
		}
		float randomMax = 5;
		randomMax = characterNoPerLine;
		float priceCardnessMultiplier = 1f; // How cool is the card?
		switch (priceCategory) // Thus is the set multiplier for price based on how cool the card is.
		{
			case CardPriceCategory.TRASH:
				priceCardnessMultiplier = 1f;
				break;

			case CardPriceCategory.LOW:
				priceCardnessMultiplier = 2f;
				break;

			case CardPriceCategory.NORMAL:
				priceCardnessMultiplier = 3f;
				break;

			case CardPriceCategory.COOL:
				priceCardnessMultiplier = 4f;
				break;

			case CardPriceCategory.SUPERCOOL:
				priceCardnessMultiplier = 10f;
				break;
		}

		returnVal = (int)(priceCardnessMultiplier * randomMax + UnityEngine.Random.Range(0.0f, randomMax));

		// The surplus is coins minus price, and the limit is four times the base; a quarter of any
		// excess is added. Example: 100 coins, price 20, base 6 give 80 minus 24 = 56, so 14 is
		// added and the price is 34.
		if (takeCashIntoAccount && QuateVia.player.PlayerHandler.CurrentPlayer != null) // Increase prices of cards if cash balance is too high.
		{
			int expectedWeeklyCostPastDay = QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCount - returnVal;
			int cashBalanceLowerLimit = (int)(randomMax * 4); // Expected Cashbalance => Taking no card into consideration, this is the cash balance expected. Should be 4 * stuff.
			if (expectedWeeklyCostPastDay > cashBalanceLowerLimit) {
				int surplusPurchasingAmount = ( int )( ( expectedWeeklyCostPastDay - cashBalanceLowerLimit ) * 0.25f ); // Multiplier to incentivize buying when low on surplus.
				returnVal = returnVal + surplusPurchasingAmount;
			}
		}
		return returnVal;
	}

	/// <summary>
	/// The scrolled content rect; its anchored x drives the visibility calculation.
	/// </summary>
	private RectTransform itemsrect;

	private HashRandom random;

	/// <summary>
	/// Computed lazily from the grid on the first visibility pass.
	/// </summary>
	private float distanceBetweenColumns; // how much movement equals to one item in object space

	private float viewPortRectWidth;

	/// <summary>
	/// False during a reload; while false, ScrollPanelMoved does nothing.
	/// </summary>
	private bool allCardsLoaded = false;

	/// <summary>
	/// Holds tiles reparented out of the content while off-screen.
	/// </summary>
	public GameObject nonVisibleCardsParent = null;

	/// <summary>
	/// Static and given self so it can run on the game instance. The yield after enabling the
	/// loading animation lets it appear before the heavy work starts.
	/// </summary>
	private static IEnumerator GenerateInventoryCardObjects( ShopContents self, List<CardInfo> sellableCards ) {
		// block clicking while reloading and hide any old cards
		self.allCardsLoaded = false;
		self.loadingAnim.SetActive( true );
		yield return null;

		if( self.currentCards == null ) {
			self.currentCards = new List<ShopCard>();
		}

		List<int> inventoryCardIDs = null;
		PlayerInventory inventory = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>( QuateVia.player.ProgressID.playerInventory );
		if( inventory != null ) {
			inventoryCardIDs = inventory.GetCardPrefabIDsList( true );
		}

		for( int i = 0; i < self.currentCards.Count; i++ ) {
			if( self.currentCards[i] != null )
				Destroy( self.currentCards[i].gameObject );
		}
		self.currentCards.Clear();

		// remove old children
		for( int i = 0, n = self.transform.childCount; i < n; i++ ) {
			Destroy( self.transform.GetChild( i ).gameObject );
		}

		for( int i = 0; i < sellableCards.Count; i++ ) {

			// remove permanent shop cards user owns permanently
			CardInfo sellableCard = sellableCards[i];

			// The i-- keeps sellableCards aligned with currentCards, since the filling loop pairs
			// them by index.
			if( sellableCard.IsPermanent() && inventoryCardIDs != null && inventoryCardIDs.Contains( sellableCard.prefabID ) ) {
				sellableCards.RemoveAt( i-- );
				continue;
			}

			ShopCard c = Instantiate( self.m_cardPrefab );
			self.currentCards.Add( c );
			c.transform.SetParent( self.transform, false );
			c.transform.localScale = Vector3.one;

			// to get some cards to be visible while loading, we'll set first cards visible as true, then put to non active parent
			c.visibleNow = true;
		}
		yield return QuateVia.Game.Instance.StartCoroutine( ShopContents.SetLayoutsEnabled( self, true ) );
		yield return null;

		// Called after the tiles exist and a frame has passed.
		self.avatarSync.Init();

		for( int i = 0; i < self.currentCards.Count; i++ ) {
			// Unity's null check is true once the component is destroyed, which stops the filling.
			if( self == null )
				yield break; // we are changing level etc

			ShopCard shopCardObject = self.currentCards[i];
			CardInfo sellableCard = sellableCards[i];

			// image helper
			if( ( sellableCard.features & CardFeature.AvatarColor ) == CardFeature.AvatarColor ) {
				Card card = QuateVia.game.ColorsMap.Instance.CreateCardInstance( sellableCard );
				self.SetCard( sellableCard, card, shopCardObject );
				yield return null;
			} else {
				yield return QuateVia.game.CardsMap.Instance.GetCardAsync( sellableCard, ( Card card ) => {
					if( self != null ) {
						self.SetCard( sellableCard, card, shopCardObject );
					}
				} );
			}
		}

		if( self == null )
			yield break; // we are changing level etc
		if(self.ShopCardsChangedListeners != null)
			self.ShopCardsChangedListeners( self.currentCards );


		// let users click stuff
		self.loadingAnim.SetActive( false );


		GameObject gobject = self.gameObject;
		// The grid positions tiles only while enabled; once layouts are turned off, reparenting
		// tiles in ScrollPanelMoved does not reflow the remaining ones.
		yield return new WaitUntil( () => gobject.activeInHierarchy );
		// disable layout after all stuff is loaded

		yield return QuateVia.Game.Instance.StartCoroutine( ShopContents.SetLayoutsEnabled( self, false ) );

		// after everything, set all to visible

		self.allCardsLoaded = true;
		// The first visibility pass, made now that loading is marked complete.
		self.ScrollPanelMoved();
	}

	/// <summary>
	/// Wrapped in try/catch so one failing tile is logged and the rest still load. TooExpensive is
	/// set from current coins here, and ColorizePriceTags keeps it current.
	/// </summary>
	private void SetCard( CardInfo sellableCard, Card card, ShopCard shopCardObject ) {
		try {
			shopCardObject.transform.localScale = Vector3.one;

			shopCardObject.Card = card;
			shopCardObject.name = sellableCard.name;

			shopCardObject.Price = sellableCard.price;
			shopCardObject.Colorable = ( sellableCard.features & CardFeature.Colorable ) != 0;

			shopCardObject.SoldOut = false;

			int coinCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCount;
			shopCardObject.TooExpensive = coinCount < shopCardObject.Price;
			shopCardObject.Locked = sellableCard.locked;
			shopCardObject.IsNewItem = newlyAddedCardIDs.Contains( sellableCard.prefabID );

			GameObject cardgobj = shopCardObject.gameObject;

			TestRobotClickable clickable = cardgobj.AddOrGetComponent<TestRobotClickable>();
			clickable.ClickProbability = 1f / currentCards.Count;

			shopCardObject.RemoveUnusedChildren( shopCardObject.transform ); // remove stuff that doesn't appear in shoescreen
			AddClickListener( shopCardObject );
		} catch( Exception e ) {
			Debug.LogException( e );
		}
	}

	/// <summary>
	/// Old listeners are cleared first, so filling the same tile again doesn't stack click
	/// handlers.
	/// </summary>
	private void AddClickListener( ShopCard card ) {
		card.button.onClick.RemoveAllListeners();
		card.button.onClick.AddListener( () => {
			card.IsNewItem = false; // remove newly added status so colors don't get updated
			if( ShopCardClickedListeners != null )
				ShopCardClickedListeners( card );
		} );
	}

	/// <summary>
	/// Runs on every coin change and recomputes affordability for all current tiles.
	/// </summary>
	public void ColorizePriceTags() {
		if( currentCards == null )
			return;
		int coinCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCount;
		for( int i = 0; i < currentCards.Count; i++ ) {
			ShopCard card = currentCards[i];
			card.TooExpensive = coinCount < card.Price;
		}
	}

	/// <summary>
	/// Content size fitters are switched first, and the per-card layouts one frame later.
	/// </summary>
	private static IEnumerator SetLayoutsEnabled( ShopContents self, bool value ) {
		yield return null;
		self.GetComponent<ContentSizeFitter>().enabled = value;
		self.GetComponent<GridLayoutGroup>().enabled = value;

		for( int i = 0; i < self.currentCards.Count; i++ ) {
			self.currentCards[i].SetContentSizeFitterEnabled( value );
		}

		yield return null;

		for( int i = 0; i < self.currentCards.Count; i++ ) {
			self.currentCards[i].SetLayoutsEnabled( value );
		}
	}

	// rows are going line by line, so cards in same row havea certain minimum distance between each other. If one is visible, then next one in same row is visible
	public void ScrollPanelMoved() {
		if( currentCards != null && currentCards.Count > 8 && allCardsLoaded ) {
			float x = itemsrect.anchoredPosition.x;

			// detect first visible column
			if( distanceBetweenColumns == 0 ) {
				GridLayoutGroup gl = GetComponent<GridLayoutGroup>();
				distanceBetweenColumns = gl.cellSize.x + gl.spacing.x;
			}

			int firstVisibleColumn = (int)( -x / distanceBetweenColumns );
			int lastVisibleColumn = (int)( ( -x + viewPortRectWidth ) / distanceBetweenColumns ) + 1;



			// detect visible objects in range
			// these are in columns, so index is column index * 2 + 0 or + 1
			// columns is index / 2
			for( int i = 0; i < currentCards.Count; i++ ) {
				bool shouldBeVisible = i >= ( firstVisibleColumn * 2 ) && i < ( lastVisibleColumn * 2 );

				ShopCard card = currentCards[i];

				if( card.visibleNow != shouldBeVisible ) {
					card.visibleNow = shouldBeVisible;
					if( shouldBeVisible ) {
						// worldPositionStays is false, so the local position is kept; with layouts
						// disabled, a tile returns to where the grid placed it.
						card.transform.SetParent( transform, false );
					} else {
						card.transform.SetParent( nonVisibleCardsParent.transform, false );

					}
				}
			}
		}
	}
}
