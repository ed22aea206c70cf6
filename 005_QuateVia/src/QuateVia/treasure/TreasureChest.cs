/*
 * Runs a treasure chest from its closed state through opening, dealing cards, and moving them into
 * the player's inventory. GiveCards starts a coroutine that switches to TreasureCardsMenu, rolls
 * the cards with PrepareCards and opens the chest. It then instantiates a TreasureCard for each
 * card in the menu's holder and freezes the layout. Each reveal lowers unrevealedCardsCount, and
 * at zero the close button is shown. The close button leads to Close, which flies the cards to the
 * avatar button, adds them to the profile and returns to the previous menu. cardsMenu, cards and
 * treasureCards carry state between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.treasure
{
    public class TreasureChest : MonoBehaviour
    {
        public GameObject cardPrefab;
        [SerializeField] private TreasureContents treasureContents;

        private List<Card> cards;
        /// <summary>
        /// Indexed like cards. An entry stays null where the card at the same index is null.
        /// </summary>
        private TreasureCard[] treasureCards;
        private int unrevealedCardsCount;

        public AudioSource unlockSound;
        public AudioSource creakSound;
        [SerializeField] private AudioClip cardsAnimateSound;
        public Animator animator;
        public Camera treasureCamera;
        public Camera chestCamera;
        public Transform chestTransform;
        [SerializeField] private GameObject lockImage;
        [SerializeField] private GameObject fluff;

        private TreasureCardsMenu cardsMenu;

        public delegate void TreasureChestHandler(TreasureChest chest);

        public event TreasureChestHandler ClosedListeners;
        public event DefaultDelegate openListener;


        private void Awake()
        {
            // Cameras fall back to Camera.main, and the animator falls back to this object's own
            // Animator, when they are not assigned.
            if (treasureCamera == null)
                treasureCamera = Camera.main;

            if (animator == null)
                animator = GetComponent<Animator>();

            if (chestCamera == null)
                chestCamera = Camera.main;
        }

        public GameObject GetFluff()
        {
            return fluff;
        }

        public void GiveCards()
        {
            TestRobotClickable botClick = GetComponent<TestRobotClickable>();
            if (botClick != null)
            {
                // A TestRobotClickable on the chest has its ClickProbability set to 0 once opening
                // starts.
                botClick.ClickProbability = 0f;
            }

            StartCoroutine(GiveCardsRoutine());
        }

        private IEnumerator GiveCardsRoutine()
        {
            // Change UI over loading screen so nothing visible happens before the camera changes
            // Change the UI quite early to prevent cheating.
            GameObject menuObject = MenuManager.Instance.SwitchMenu("TreasureCardsMenu", null);
            cardsMenu = menuObject.GetComponent<TreasureCardsMenu>();
            // The menu's close button calls InvokeCloseListener, which now reaches Close and
            // CloseRoutine.
            cardsMenu.closeListener = Close;

            // Generate Cards
            cards = cardsMenu.PrepareCards(treasureContents);

            // Create TreasureCards without parameters. Parameters will be set once the chest is opened
            unrevealedCardsCount = cards.FindAll(c => c != null).Count;
            // The array is sized like cards so the same index names the same card in both.
            treasureCards = new TreasureCard[cards.Count];

            // Wait a frame to give other stuff a change to execute in the right order. Not scientifically proven though.
            yield return new WaitForEndOfFrame();

            // openListener fires and the opening animation plays, then a one-second wait passes
            // before the cards are created.
            OpenChest();

            yield return new WaitForSeconds(1f);

            // Prepare cards
            if (cardsAnimateSound != null)
            {
                SoundEngine.Instance.Play(cardsAnimateSound, 1f, 1f);
            }

            for (int index = 0; index < cards.Count; index++)
            {
                Card card = cards[index];
                if (card == null)
                    continue;

                GameObject cardObject = Instantiate(cardPrefab);
                cardObject.transform.SetParent(cardsMenu.cardsHolder, false);
                TreasureCard treasureCard = cardObject.GetComponent<TreasureCard>();
                treasureCard.SetCard(card);
                treasureCards[index] = treasureCard;
                // Every card's button reports back here, so each reveal counts once per click that
                // reaches CardRevealed.
                treasureCard.AddRevealListener(CardRevealed);
            }

            // With no card to reveal, the close button is shown at once.
            if (unrevealedCardsCount <= 0)
                CardRevealed();

            // Wait a frame for the LayoutGroup to kick in
            yield return null;

            // Disable LayoutGroup so that it doesn't mess with the animations (the first card is full-sized, the others are smaller)
            cardsMenu.cardsHolder.GetComponent<ContentSizeFitter>().enabled = false;
            cardsMenu.cardsHolder.GetComponent<LayoutGroup>().enabled = false;
        }

        private void CardRevealed()
        {
            // When the last card is revealed, the close button is enabled and shown.
            unrevealedCardsCount--;
            if (unrevealedCardsCount <= 0)
            {
                Debug.Log("All cards revealed");
                cardsMenu.closeButton.interactable = true;
                cardsMenu.closeButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the chest into an opened state. Public for easier sharing with TreasureCardsMenu.
        /// </summary>
        [ContextMenu("Open Chest")]
        public void OpenChest()
        {
            // openListener runs before the sounds and animation. The unlock sound starts after
            // 0.01 seconds and the creak after 0.22. A CrossFade of 0 jumps straight to the state.
            if (openListener != null)
                openListener();

            if (unlockSound != null)
            {
                unlockSound.PlayDelayed(0.01f);
            }
            if (creakSound != null)
            {
                creakSound.PlayDelayed(0.22f);
            }

            if (fluff != null)
            {
                fluff.SetActive(false);
            }
            animator.CrossFade("Open", 0f);
        }

        [ContextMenu("Close Chest")]
        public void CloseChest()
        {
            animator.CrossFade("Close", 0f);
        }

        public void SetAlreadyOpened(bool alreadyOpened, bool canOpen)
        {
            // An opened chest shows the Opened state with no lock and can't be clicked. Otherwise
            // the lock shows only when canOpen is false and the fluff only when it is true; for
            // example, canOpen false gives a visible lock, no fluff and no clicks.
            if (alreadyOpened)
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Chest already opened!");
                }
                fluff.SetActive(false);
                animator.CrossFade("Opened", 0f);
                lockImage.SetActive(false);
                chestTransform.gameObject.SetClickable(false);
            }
            else
            {
                lockImage.SetActive(!canOpen);
                fluff.SetActive(canOpen);
                animator.CrossFade("Closed", 0f);
                chestTransform.gameObject.SetClickable(canOpen);
            }
        }

        /// <summary>
        /// Closes the chest while doing closing animations at the same time.
        /// </summary>
        public void Close()
        {
            StartCoroutine(CloseRoutine());
        }

        private IEnumerator CloseRoutine()
        {
            // One WaitForSeconds is reused for every card. Without an AvatarButton object, the
            // cards fly to the world origin.
            WaitForSeconds waitFor = new WaitForSeconds(0.2f);
            GameObject avatarButton = GameObject.Find("AvatarButton");
            Vector3 targetPos = Vector3.zero;
            if (avatarButton != null)
            {
                targetPos = avatarButton.transform.position;
            }

            // Animate cards into the avatar button
            for (int index = 0; index < treasureCards.Length; index++)
            {
                // Cards start 0.2 seconds apart and each flight lasts 1 second. With 3 cards, the
                // last starts at 0.4 seconds and lands at 1.4; the loop ends at 0.6 seconds and
                // the wait below runs to 1.7.
                if (treasureCards[index] == null)
                    continue;

                treasureCards[index].HideCard(targetPos);
                yield return waitFor; // wait a little before animating next card away
            }

            yield return new WaitForSeconds(1.1f); // wait until the last card has finished its animation

            // Any exception while adding cards is logged, so NotifyClosing still runs and the menu
            // still closes.
            try
            {
                // Add cards to the player's inventory (before the avatar button is animating too far down -- so that they end up in the right place)
                // Separate loop to avoid cards moving to avatar button becoming out of synced, since the cards could be added async?...
                foreach (Card card in cards)
                {
                    if (card == null)
                        continue;

                    // Each card is stored with disableUse set to true.
                    TreasureCard.AddCardToPlayerProfile(card, true);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error adding treasure cards to player inventory!");
                Debug.LogException(e);
            }

            NotifyClosing();
        }

        private void NotifyClosing()
        {
            // Listeners hear about the close before the menu goes back. cardsMenu is cleared
            // afterwards, so this runs once per GiveCards.
            if (ClosedListeners != null)
            {
                ClosedListeners(this);
            }

            cardsMenu.closeButton.gameObject.SetActive(false);
            cardsMenu.BackToPreviousMenu();
            cardsMenu = null;
        }

        //Remove any openListeners that were registered via SetNarrativeButtonAction
        //This is necessary because the same object may be used for multiple auto narratives and
        //We want to ensure that the open Listener only resolves the state effects of the narrative
        //that is currently active.
        internal void ClearOpenListeners()
        {
            openListener = null;
        }
    }

    [System.Serializable]
    public class TreasureContents
    {
        /// <summary>
        /// These are set in the inspector. PrepareCards treats a totalCards of zero or less as one,
        /// and a moneyCardID of zero turns off the money roll.
        /// </summary>
        public Card[] predeterminedCards;

        public int totalCards;

        [Tooltip("Money card ID to use, or zero if no money card should be given.")]
        public int moneyCardID = 900802926;
    }
}
