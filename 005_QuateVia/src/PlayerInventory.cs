/*
 * Holds the cards a player owns and saves them as a protobuf-encoded list of prefab IDs. Cards
 * enter through AddCard, which also records first-acquisition tutorial flags on the current
 * player, and leave through RemoveCard. Deserialize looks up each saved ID in the card map. IDs
 * that match no card are set aside and written back on the next Serialize, so they survive a load
 * and save round trip.
 */
using QuateVia;
using UnityEngine;
using System;
using System.Collections.Generic;

using QuateVia.player;
using QuateVia.GraphoTools.serialization;
using QuateVia.game;

public class PlayerInventory : IGraphoSerializable
{
	List<CardInfo> m_cards = new List<CardInfo>();

	/// <summary>
	/// Saved IDs the card map could not resolve; null until the first such ID is loaded.
	/// </summary>
	private List<int> nonExistingItems;

	public List<CardInfo> GetCardList()
	{
		// Returns a copy, so callers can change the list without touching the inventory.
		return new List<CardInfo>(m_cards);
	}

	public List<int> GetCardPrefabIDsList(bool permanentOnly = false)
	{
		List<int> list = new List<int>(m_cards.Count);
		foreach (CardInfo card in m_cards)
		{
			if (!permanentOnly || card.IsPermanent())
			{
				list.Add(card.prefabID);
			}
		}
		return list;
	}

	internal List<CardInfo> GetCardsOfCategory(CardCategory cardCategory)
	{
		List<CardInfo> cards = new List<CardInfo>();

		for (int i = 0; i < m_cards.Count; i++)
		{
			CardInfo card = m_cards[i];
			// Every bit of the requested category must be set. Asking for a combined value returns
			// only cards that carry all of its bits.
			if ((card.cardCategory & cardCategory) == cardCategory)
			{
				cards.Add(card);
			}
		}

		return cards;
	}

	public void AddCard(CardInfo card)
	{
		UpdateTutorial(card);

		// No duplicate check is made, so the same card can be held more than once.
		m_cards.Add(card);
	}
	
	public bool HasCard(int cardID)
	{
		return m_cards.FindIndex((CardInfo card) => { return card.prefabID == cardID; } ) >= 0;
	}

	void UpdateTutorial(CardInfo card)
	{
		if(PlayerHandler.CurrentPlayer != null)
		{
			if( card.cardCategory == CardCategory.INGAME || card.cardCategory == CardCategory.INVENTORY || card.cardCategory == CardCategory.MAP)
			{
				PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstUsableAcquired, true);
			}
			else if( card.cardCategory == CardCategory.WEARABLE )
			{
				PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstWearableAcquired, true);
			}
			else if( card.cardCategory == CardCategory.PETS)
			{
				PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstPetAcquired, true);
			}
			else if( card.cardCategory == CardCategory.COLORS)
			{
				PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstColorAcquired, true);
			}
		}
	}

	public bool AddCard(Card card, bool disableUse = false)
	{
		if(card != null)
		{
			if(!disableUse && card.Category == CardCategory.USE_ON_ACQUIRE)
			{
				card.Use();
			}

			// A card with prefab ID 0 can still be used on acquire but is not stored.
			if(card.prefabID != 0)
			{
				var cardInfo = card.GetCardInfo();
				UpdateTutorial(cardInfo);

				m_cards.Add(cardInfo);

				if(PlayerHandler.CurrentPlayer != null)
				{
					// Each stored card also adds 1000 to the current player's point count.
					PlayerHandler.CurrentPlayer.ChangeGraphoPointsCount(1000);
				}
			}
		}

		return true;
	}

	public bool RemoveCard(CardInfo card)
	{
		// IndexOf compares the whole struct, so an entry must match on every field, not just the
		// prefab ID. Only the first match is removed.
		var index = m_cards.IndexOf(card);
		if (index >= 0)
		{
			RemoveCardAt(index);
			return true;
		}
		return false;
	}

	public void RemoveCardAt(int index)
	{
		lock (m_cards)
		{
			m_cards.RemoveAt(index);
		}
	}

	public byte[] Serialize()
	{
		List<int> idList = null;

		lock (m_cards)
		{
			idList = new List<int>(m_cards.Count);
			for (int i = 0; i < m_cards.Count; i++)
			{
				idList.Add(m_cards[i].prefabID);
			}
		}
		// Unresolved IDs are appended after the owned cards, so their original position in the
		// list is not kept.
		if (nonExistingItems != null)
		{
			for (int i = 0; i < nonExistingItems.Count; i++)
			{
				idList.Add(nonExistingItems[i]);
			}
		}
		return ProtoSerializer.SerializeProtoObject(idList);
	}

	public void Deserialize(byte[] data)
	{
		if (data == null || data.Length == 0)
		{
			return;
		}
		List<int> idList = ProtoSerializer.DeserializeProtoObject<List<int>>(data);
		if (idList == null || idList.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < idList.Count; i++)
		{
			int cardID = idList[i];
			CardInfo card = CardsMap.Instance.GetCardInfo(cardID);

			if(card.prefabID != 0)
			{
				m_cards.Add(card);
			}
			else
			{
				if (nonExistingItems == null)
				{
					nonExistingItems = new List<int>();
				}
				nonExistingItems.Add(cardID);
			}
		}
	}

	public GraphoSerializableID GetSerializableID()
	{
		return GraphoSerializableID.PlayerInventory;
	}

}
