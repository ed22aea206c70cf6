/*
 * Opens the current player's expanded progress card from a menu button and keeps the game paused
 * while the card is shown. The card lives in a separate scene that LoadExpandedCardScene adds the
 * first time it is needed. That method finds the canvas, points it at the GUI camera, hooks the
 * card's close event, resets the card and binds it to the player. Later opens skip the load, bind
 * the card to the current player again and call ExpandCard. ExpandCard subscribes OnEscPressed
 * to escape input, and CloseCard unsubscribes it and unpauses, so the two must stay paired.
 */
using QuateVia.player;
using QuateVia.ui.menus;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PlayerInfoSubmenu : BaseMenu
    {
        [SerializeField]
        private Button playerCardButton;
        [SerializeField]
        private Button knownLettersButton;

        private GameObject expandedCardScreen = null;
        private PlayerManagerExpandedElement expandedCard = null;
        private bool expandedCardLoaded = false;

        /// <summary>
        /// True only once the loaded scene has yielded both the canvas root and the card component.
        /// ExpandCard does nothing until then.
        /// </summary>
        public bool IsPlayerCardReady
        {
            get
            {
                return expandedCardScreen != null && expandedCard != null;
            }
        }

		/// <summary>
		/// Hides the known-letters button when the game settings define no letter-screen letters.
		/// </summary>
		void Awake()
		{
			if (game.GameSettings.generalSettings.letterScreenLetters == null)
			{
				knownLettersButton.gameObject.SetActive(false);
			}
		}

		internal override void OnShowMenu()
		{
			Player curPlayer = PlayerHandler.CurrentPlayer;
			// The card needs both progress and its overview, so the button stays disabled when the
			// player is missing or either part is missing.
			playerCardButton.interactable = curPlayer != null && curPlayer.progress != null && curPlayer.progressOverview != null;
		}

		public void OpenPlayerCard()
		{
			// Other menus are closed first so the card is the only thing on screen.
			MenuManager.Instance.CloseAllMenus();

			Game.SetPaused(true, PauseCause.MENU);

			if (user.UserHandler.Instance.CurrentUser.isLocal)
			{
				PrepareOrOpenCard();
			}
			else
			{
				// We don't need to fetch any data from the server here as we already have processed
				// all that is needed in GameModuleSettings for this player.
				PrepareOrOpenCard();
			}
		}

		private void PrepareOrOpenCard()
		{
			// LoadExpandedCardScene sets the flag at the start of the load, so a second tap while
			// the scene is still loading does not start another load.
			if (!expandedCardLoaded)
			{
				GameModule.FindModule().StartCoroutine(LoadExpandedCardScene());
			}
			else
			{
				if (IsPlayerCardReady) expandedCard.dummyPlayerCard.Init(PlayerHandler.CurrentPlayer, null);
				ExpandCard();
			}
		}

		private void ExpandCard()
		{
			// Returns early while loading is unfinished or when the card is already active. This
			// also keeps the escape handler from being subscribed twice.
			if (!IsPlayerCardReady || expandedCard.gameObject.activeInHierarchy) return; // Already open

			Game.SetPaused(true, PauseCause.MENU);

			GInput.OnEscapePressedEvent += OnEscPressed;

			expandedCardScreen.SetActive(true);

			expandedCard.gameObject.SetActive(true);
			expandedCard.SetupExpandedCard(null, expandedCard.dummyPlayerCard);

			expandedCard.AnimateIn(expandedCard.transform.position);
		}

        private void CloseCard()
        {
            Game.SetPaused(false, PauseCause.MENU);

            GInput.OnEscapePressedEvent -= OnEscPressed;

			expandedCard.gameObject.SetActive(false);

			expandedCardScreen.SetActive(false);
        }

		private IEnumerator LoadExpandedCardScene()
		{
			Game.SetPaused(true, PauseCause.MENU);

            expandedCardLoaded = true;

			ProgressDialogUI.ShowProgressDialog(null, true);
			yield return SceneManager.LoadSceneAsync("PlayerManagerExpandedCard", LoadSceneMode.Additive);

			// Find our expanded card canvas in that scene, and set the right camera as
			// we've enabled same layer renderer
			Scene sceneInstance = SceneManager.GetSceneByName("PlayerManagerExpandedCard");
			// Takes the first root object that has a Canvas as the card screen and ignores the
			// rest.
			foreach (GameObject go in sceneInstance.GetRootGameObjects())
			{
				Canvas expCanvas = go.GetComponent<Canvas>();
				if (null != expCanvas)
				{
					expCanvas.worldCamera = Game.GetGUICamera();
					expandedCardScreen = go;
					break;
				}
			}

			ProgressDialogUI.CloseProgressDialog();

			if (null == expandedCardScreen)
			{
				Debug.LogError("Didn't find our expanded card canvas!");
				yield break;
			}

			expandedCard = expandedCardScreen.GetComponentInChildren<PlayerManagerExpandedElement>(true);
			if (null == expandedCard)
			{
				Debug.LogError("Didn't find the expanded card instance!");
				yield break;
			}

			expandedCard.OnExpandedCardClosed += CloseCard;

			// Explicit close for the expanded card scene here; we don't know what it's animation state is as it's
			// just been loaded
			CloseCard();

			// The card is bound to the player only after it has been reset. ExpandCard then pauses
			// again, because CloseCard has just unpaused.
			expandedCard.dummyPlayerCard.Init(PlayerHandler.CurrentPlayer, null);

			ExpandCard();
		}

		/// <summary>
		/// Returns true, meaning the escape press was used, only when both the screen and the card
		/// are active. It asks the card to close itself.
		/// </summary>
		private bool OnEscPressed()
		{
			if (expandedCard != null && expandedCardScreen != null && expandedCardScreen.activeInHierarchy && expandedCard.gameObject.activeInHierarchy)
			{
				expandedCard.CloseExpandedCard();
				return true;
			}

			return false;
		}
	}
}
