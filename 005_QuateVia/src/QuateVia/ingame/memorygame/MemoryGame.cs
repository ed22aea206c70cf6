/*
 * Runs the card-matching game. GenerateTrial lays out one face-down card per trial item. A click
 * goes from the card's button through ItemClicked and the item behaviour into HandleCardClick,
 * where a small state machine pairs two picks. A match locks both cards; a mismatch waits and then
 * turns them back. Update drives every card's hover and flip, and once all pairs are found the
 * trial ends or the done button appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using TMPro;
using UnityEngine.EventSystems;
using QuateVia.sound;

namespace QuateVia.ingame.memorygame
{
	public class MemoryGame : BaseTrialGame
	{
		/// <summary>
		/// Idle waits for a first pick, PickedCard waits for the second, and Waiting blocks picks
		/// while a pair is judged or turned down.
		/// </summary>
		private enum GameState
		{
			Idle,
			PickedCard,
			Waiting
		}

		[Header("MemoryGame")]
		public RectTransform contentGrid;

		[SerializeField]
		private GameObject levelCanvas;
		[SerializeField]
		private GameObject doneButton;
		public Sprite cardBackground;
		public Sprite cardExposed;

		[SerializeField]
		private AudioClip cardClickSound;

		private GameState state;

		private List<MemoryGameItemObject> cardObjects = new List<MemoryGameItemObject>();

		private int matchedPairs;
		private MemoryGameItemObject pickedCard;

		/// <summary>
		/// Counts down before a mismatched pair turns back; it starts at WAIT_TIME and halves on
		/// each click during Waiting.
		/// </summary>
		private float waitTimer;
		private const float WAIT_TIME = 2.5f;

		/// <summary>
		/// Uses the level "Testing:MemoryGame" when launched as MemoryGame and that level exists.
		/// Otherwise it builds a default with 2 to 4 pairs and eight words, five of them with
		/// sounds.
		/// </summary>
		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = null;

			switch (LaunchConfig.Instance.gameID)
			{
			case GameID.MemoryGame:
				// try to get a override for the test level for widget tests
				level = GameLevels.Instance.GetLevel("Testing:MemoryGame", true);
				break;
			}

			if (level == null)
			{
				// default test level
				level = new GameLevel("MemoryGame");
				level.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.firstTrialPairs, 2);
				level.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.lastTrialPairs, 4);

				level.AddContentRawData("susi image=\"wolf\" sound=\"susi\"");
				level.AddContentRawData("aasi image=\"donkey\" sound=\"aasi\"");
				level.AddContentRawData("jänis image=\"rabbit\" sound=\"jänis\"");
				level.AddContentRawData("vuohi image=\"goat\" sound=\"vuohi\"");
				level.AddContentRawData("karhu image=\"bear\" sound=\"karhu\"");
				level.AddContentRawData("kala image=\"fish\"");
				level.AddContentRawData("rapu image=\"crab\"");
				level.AddContentRawData("kissa image=\"cat\"");
			}

			if (level != null)
			{
				ApplyFeedbackTestSettings(level);
			}

			return level;
		}

		protected override void Start()
		{
			base.Start();

			doneButton.SetActive(false);

			// Delete old items
			for (int i = contentGrid.childCount - 1; i >= 0; i--)
			{
				// Going from the last child down keeps indices valid while each child is destroyed
				// at once.
				DestroyImmediate(contentGrid.GetChild(i).gameObject);
			}

			if (backgroundScenes == BackgroundScenes.OnlyFirstOne)
			{
				UseTemplateBackground();
				PlayLevelInstructionsAndStartTrial(0.2f);
			}
        }

		/// <summary>
		/// Resets the match count and state, then creates and wires one card per item. It gathers
		/// the text components of text cards and sizes them together once layout is rebuilt.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial()
		{
			List<TrialItem> items = activeTrial.Items;

			levelCanvas.SetActive(true);

			cardObjects.Clear();
			matchedPairs = 0;

			state = GameState.Idle;

			UIItemFactory factory = (UIItemFactory)trialItemFactory;
			List<TMP_Text> texts = new List<TMP_Text>(items.Count / 2);

			// 2 per row
			int row = 0;
			int col = 0;

			for (int i = 0; i < items.Count; i++)
			{
				TrialItem item = items[i];
				MemoryGameItemObject itemObj = factory.CreateItem(item) as MemoryGameItemObject;
				itemObj.Game = this;
				itemObj.SetExposed(false, false);

				Button button = itemObj.GetComponentInChildren<Button>();

				// Clearing first leaves exactly one handler, so a reused button never reports a
				// click twice.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => ItemClicked(itemObj));
				cardObjects.Add(itemObj);

				itemObj.VisualsTransform = itemObj.transform.GetChild(0).transform as RectTransform;
				// row goes up every two cards, so cards 0 and 1 sit at 0, cards 2 and 3 at -40,
				// and cards 4 and 5 at 0 again.
				itemObj.VisualsTransform.anchoredPosition = new Vector2(0.0f, (row % 2 == 0 ? 0.0f : -40.0f));
				itemObj.Offset = itemObj.VisualsTransform.anchoredPosition;
				itemObj.ResetOffset();

				col++;
                if (col == 2)
                {
                    col = 0;
                    row++;
                }

                if (itemObj.TextEnabled)
				{
					texts.Add(itemObj.text);
				}
			}

			// Forces layout now so the cards have their final sizes before the texts are
			// normalised.
			LayoutRebuilder.ForceRebuildLayoutImmediate(factory.ActiveTrialItemsHolder as RectTransform);

			ItemTextResizer.NormalizeTextSizeTMP(texts, false);

			return items;
		}

		protected override void Update()
		{ 
			base.Update();

			foreach (MemoryGameItemObject card in cardObjects)
			{
				card.UpdateCard();
			}
		}

		public void DoneButtonClicked()
		{
			trialBehaviour.EndTrial();
			doneButton.SetActive(false);
		}

		internal void HandleCardClick(MemoryGameItemObject cardObj)
		{
			if (cardObj.Exposed)
			{
				return;
			}

			// While a pair is pending, a click only halves the wait, 2.5 to 1.25 to 0.625 seconds.
			// After the last match the state stays Waiting, so further clicks do nothing else.
			if (state == GameState.Waiting)
			{
				waitTimer *= 0.5f;
				return;
			}

			SoundEngine.Instance.PlayIndependent(cardClickSound, 1.0f, 1.0f);
			cardObj.SetExposed(true, true);

			if (cardObj.Item.HasItemSound)
			{
				trialSoundEngine.LoadAndQueueSounds(cardObj.Item.ItemSounds, null, null, 0.0f, 0.0f);
			}

			// The first pick is stored; the second starts the wait and judges the pair. Waiting
			// never reaches this switch.
			switch (state)
			{
			case GameState.Idle:
				state = GameState.PickedCard;
				pickedCard = cardObj;
				break;
			case GameState.PickedCard:
				state = GameState.Waiting;
				waitTimer = WAIT_TIME;
				CheckPair(pickedCard, cardObj);
				break;
			}
		}

	    /// <summary>
	    /// One card must carry plain text and the other's item name must equal it, ignoring case: a
	    /// card with text "kala" pairs with an item named "kala".
	    /// </summary>
	    private void CheckPair(MemoryGameItemObject card1, MemoryGameItemObject card2)
		{
			string card1Text;
			string card2Text;

			// only plain text is supported
			if (!string.IsNullOrEmpty(card1.Item.PlainText))
			{
				card1Text = card1.Item.PlainText;
				card2Text = card2.Item.name;
			}
			else
			{
				card1Text = card2.Item.PlainText;
				card2Text = card1.Item.name;
			}
			

            if (card1Text != null && card2Text != null && card1Text.EqualsIgnoreCase(card2Text))
            {
                
                // Non-interactable cards also stop reacting to hover.
                card1.selectable.interactable = card2.selectable.interactable = false;
                card1.ResetOffset();
                card2.ResetOffset();

                matchedPairs++;

                CorrectClicked(card1.gameObject, 1);
                HighlightPoint(card1.gameObject);
                HighlightPoint(card2.gameObject);
                
                // Eight cards give four pairs, so the fourth match ends the round; otherwise
                // picking resumes.
                if (matchedPairs >= cardObjects.Count / 2)
                {
                    StartCoroutine(AllPairsCollectedRoutine());
                }
                else
                {
                    state = GameState.Idle;
                }
            }
            else
            {
                HighlightPoint(card1.gameObject, false, true);
                HighlightPoint(card2.gameObject, false, true);
                StartCoroutine(TurnDownCardsRoutine(card1, card2));
            }
        }

		/// <summary>
		/// Waits a quarter second and for all trial sounds to finish. Then it shows the done button
		/// while trials remain, or ends the trial and holds trialAnimPlaying for WAIT_TIME.
		/// </summary>
		IEnumerator AllPairsCollectedRoutine()
		{ 
			yield return new WaitForSeconds(0.25f);

			while (trialSoundEngine.IsPlaying() || !trialSoundEngine.IsQueueEmpty())
			{
				yield return null;
			}

			if (adaptation.GetTrialsLeft(true) > 0)
			{
				// next trial
				doneButton.SetActive(true);
			}
			else
			{
				trialBehaviour.EndTrial();
				trialBehaviour.trialAnimPlaying = true;
				yield return new WaitForSeconds(WAIT_TIME);
				trialBehaviour.trialAnimPlaying = false;
			}
		}

		/// <summary>
		/// Counts waitTimer down by frame time and waits for queued sounds. Then it flips both
		/// cards face down and allows picking again.
		/// </summary>
		IEnumerator TurnDownCardsRoutine(MemoryGameItemObject card1, MemoryGameItemObject card2)
		{
			while (waitTimer > 0.0f)
			{
				waitTimer -= Time.deltaTime;
				yield return null;
			}

			while (trialSoundEngine.IsPlaying() || !trialSoundEngine.IsQueueEmpty())
			{
				yield return null;
			}

			card1.SetExposed(false, true);
			card2.SetExposed(false, true);

			state = GameState.Idle;
		}

		/// <summary>
		/// The card is the sender, so the item behaviour can find its MemoryGameItemObject.
		/// </summary>
		private void ItemClicked(UITrialObject trialObject)
		{
			BaseEvent baseEvent = new BaseEvent();
			baseEvent.sender = trialObject.gameObject;
			itemBehaviour.ItemClicked(baseEvent);
		}
	}
}
