/*
 * Runs a pet surprise box. A click shows a localized conversation, and when it ends the box plays
 * its opening animation, sounds and particles. It then gives the player a pet not yet owned,
 * chosen at random with cheaper pets more likely. The box registers with PetState on Awake and
 * unregisters on destroy. IsOpened and the given pet ID are saved. At Start, a box saved as
 * opened, or one seen by a player who can't get more pets, shows its opened state with the look-me
 * fluff hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.player;
using QuateVia.adventuremap.serialization;
using QuateVia.pets;
using System.IO;

namespace QuateVia.adventuremap {
	[DisallowMultipleComponent]
	public class MapPetNode : MapNodeState, IPathBlockingObject {
		[Header("Pet Surprise Box Node")]
		[SerializeField]
		private ParticleSystem openingParticles;

		[SerializeField]
		private List<AudioSource> openingSounds;

		[Header("Fluff")]
		[SerializeField]
		private GameObject fluff;

		/// <summary>
		/// canClick blocks clicks for 3 seconds after opening; givenPetID is kept so it can be
		/// saved.
		/// </summary>
		private bool canClick;
		private Animator animator;
		private int givenPetID;

		public bool IsOpened { get; private set; }

		public override NodeType Type {
			get { return NodeType.PetSurpriseNode; }
		}

		private void Awake() {
			PetState.Instance.RegisterPetNode(this);

			// Initialize
			animator = GetComponentInChildren<Animator>();
			canClick = true;
		}

		private void Start() {
			HandleAlreadyOpened();
		}

		private void OnDestroy() {
			if (PetState.HasInstance) {
				PetState.Instance.UnregisterPetNode(this);
			}
		}

		private static string GetRandomText(string key) {
			// The localized entry holds lines separated by newlines. One line is picked at random
			// and any <br> in it becomes a newline; a text without newlines always yields itself.
			string[] quests = Language.Get(key, "Quests").Split('\n');

			return quests[Random.Range(0, quests.Length)].Replace("<br>", "\n");
		}

		/// <summary>
		/// Opens the box. If this has been clicked before it will
		/// open only one pet AFAIK
		/// </summary>
		public void OpenBox() {
			if (!canClick) {
				return;
			}

			// Don't waste time?
			if (IsOpened) {
				// An opened box only shows a message, with no callback, so nothing is given twice.
				MapQuest.DisplayQuestText(GetRandomText("pets_GiftBoxAlreadyOpen"), null, gameObject, null);  
				return;
			}
			int count = 0;

			if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null) {
				// Check how many pets player has.
				count = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).GetCardsOfCategory(CardCategory.PETS).Count;
			}

			// Anounce this is the first pet node
			if (count <= 0) {
				MapQuest.DisplayQuestText(GetRandomText("pets_FirstGiftBoxFound"), null, gameObject, OnConversationEnd);
			} else {
				MapQuest.DisplayQuestText(GetRandomText("pets_GiftBoxFound"), null, gameObject, OnConversationEnd);
			}
		}

		/// <summary>
		/// Shown when the conversation is over.
		/// </summary>
		private void OnConversationEnd() {
			// Hide the 'look-me' fluff
			ShowFluff(false);

			// The box is marked opened before any pet is given, so it stays opened even when the
			// checks below return early or no pet can be given.
			IsOpened = true;
			animator.SetTrigger("Open");
			canClick = false;

			EventScheduler.Instance.ScheduleEvent(() => {
				canClick = true;
			}, 3f);

			// Play sounds
			if (openingSounds != null) {
				for (int i = 0; i < openingSounds.Count; i++) {
					// Sounds are staggered by 0.2 seconds from 0.8 seconds, so three sources start
					// at 0.8, 1.0 and 1.2 seconds.
					openingSounds[i].PlayDelayed(0.8f + i * 0.2f);
				}
			}

			// Play particles
			if (openingParticles != null) {
				openingParticles.Play();
			}

			// Add pets
			if (AdventureMapLevelSelector.HasInstance) {

				if ((game.GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0) {
					Debug.LogError("Pets are not enabled in this game! (PETS card category)");
					return;
				}

				if (PlayerPets.Instance.Count <= 0) {
					Debug.LogError("No pet assets available!");
					return;
				}


				// Try to give a new pet
				CardInfo newPet;

				if (GiveRandomPet(out newPet)) {
					givenPetID = newPet.prefabID;

					try {
						Card card = game.CardsMap.Instance.GetCard(newPet);

						// Present the new pet
						PetBannerPopup.Open(
							1.9f,
							card.GetPictureOrOverride(),
							PetState.Instance.UsedPetPlacements,
							PetState.Instance.TotalPetPlacements
						);
					} catch (System.Exception e) {
						Debug.LogError("Didn't find pet card for " + newPet);
						Debug.LogException(e);
					}
				} else {

					Debug.LogError("Could not give a new pet");
				}
			} else {
				// Without a level selector, no pet is given and the banner opens without a
				// picture.
				PetBannerPopup.Open(
					1.9f,
					null,
					PetState.Instance.UsedPetPlacements,
					PetState.Instance.TotalPetPlacements
				);
			}
		}

		private void ShowFluff(bool enabled) {
			fluff.SetActive(enabled);
		}

		/// <summary>
		/// Reads the inventory, builds the list of pet cards the player doesn't own, weights each
		/// by price and draws one. The inventory is saved only when a card is added.
		/// </summary>
		private static bool GiveRandomPet(out CardInfo newPet) {
			PlayerProgress playerProgress = PlayerHandler.CurrentPlayer.progress;
			PlayerInventory inventory = playerProgress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
			List<CardInfo> ownedPetCards = inventory.GetCardsOfCategory(CardCategory.PETS);

			// Default nothing
			newPet = CardInfo.defaultCard;

			// Don't try to give if we can't
			if (ownedPetCards.Count >= PlayerPets.Instance.Count) {
				Debug.LogError("Can't give a new pet, player already has " + ownedPetCards.Count + " and we have " + PlayerPets.Instance.Count + " pet prefabs!");
				return false;
			}

			// Select pets we don't have
			List<CardInfo> availablePets = null;

			// The list starts as null and is filled by GetFilteredCardInfoList through the ref
			// parameter.
			game.CardsMap.Instance.GetFilteredCardInfoList(ref availablePets);

			// Select only pets
			availablePets.RemoveAll((card) => card.cardCategory != CardCategory.PETS);

			// Drop pets we already have
			availablePets.RemoveAll((card) => ownedPetCards.FindIndex((c) => c.prefabID == card.prefabID) >= 0);

			if (availablePets.Count <= 0) {
				Debug.LogError("Should have pets to give here, but don't!");
				return false;
			}

			// Calculate probabilities for a new pet
			float[] p = new float[availablePets.Count];
			int max = 0; // prices are non-negative

			// Figure out maximum price offset
			foreach (CardInfo card in availablePets) {
				if (card.price > max) {
					max = card.price;
				}
			}

			// Set chance weights and
			// figure out the normalizing sum
			float chanceSum = 0;

			for (int i = 0; i < p.Length; i++) {
				// NOTE: The weight is never zero, even if card price
				// is equal to max, 0.1f
				p[i] = max > 0 ? 1.1f - (availablePets[i].price / (float) max) : 1.1f;
				// The weight is 1.1 - price/max. Prices 0, 50 and 100 give 1.1, 0.6 and 0.1,
				// summing to 1.8, so after normalizing the chances are about 61%, 33% and 6%.
				chanceSum += p[i];
			}

			// Normalize chances
			for (int i = 0; i < p.Length; i++) {
				p[i] /= chanceSum;
			}

			// Now give a random one based on probabilities
			float r = UnityEngine.Random.value;

			chanceSum = 0;

			// The first index whose running sum reaches r wins. If rounding leaves the final sum
			// below r, no card is given and false is returned.
			for (int i = 0; i < availablePets.Count; i++) {
				chanceSum += p[i];

				if (r <= chanceSum) {
					// Give the card!
					newPet = availablePets[i];
					inventory.AddCard(newPet);
					playerProgress.SetSetting(ProgressID.playerInventory, inventory);
					return true;
				}
			}
			return false;
		}

        public override bool PostponeLevelCreation()
        {
            return IsOpened;
        }

		public void UnblockPath() {}
		public bool BlocksPathUntilActivated() {
			return false;
		}

		public override byte[] SerializeBytes() {
			using (MemoryStream memStream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(memStream)) {
				// A closed box saves 2 bytes, the version and IsOpened; an opened one adds the
				// 32-bit pet ID, for 6 bytes.
				writer.Write((byte)0); // version
				writer.Write(IsOpened);

				// Store pet ID if we already gave it..
				if(IsOpened) {
					writer.Write(givenPetID);
				}
				return memStream.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes) {
			givenPetID = 0;
			using (MemoryStream memStream = new MemoryStream(bytes))
			using (BinaryReader reader = new BinaryReader(memStream)) {
				// The version byte is read only to skip it. The pet ID is read only when the box
				// was saved as opened, mirroring SerializeBytes.
				reader.ReadByte(); // version
				IsOpened = reader.ReadBoolean();

				if(IsOpened) {
					givenPetID = reader.ReadInt32();
				}
			}
		}

		/// <summary>
		/// Check if player has all pets and set IsOpened to true and go to the 'already opened' state
		/// if this has already been opened
		/// </summary>
		private void HandleAlreadyOpened() {
			int count;

			// A player who can't get more pets sees every unopened box as already opened.
			if (!IsOpened && !PlayerPets.CanGivePets(PlayerHandler.CurrentPlayer, out count)) {
				IsOpened = true;
			}

			if (IsOpened) {
				animator.SetTrigger("AlreadyOpened");
			}

			ShowFluff(!IsOpened);
		}
	}
}
