/*
 * Drives one reward card from its appear animation, through being flipped, to flying away. Start
 * plays the appear animation, and about one second later CardReady freezes the pose and enables
 * the button. RevealCard swaps the face in, and listeners added through AddRevealListener run on
 * each button click. HideCard tweens the card to a target point and destroys it when the move
 * finishes; tweenID lets OnDestroy stop that tween if the object goes away first. The static
 * AddCardToPlayerProfile stores a card in the current player's inventory setting and needs no card
 * instance.
 */
using QuateVia.game;
using QuateVia.player;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.treasure
{
    public class TreasureCard : MonoBehaviour
    {
        public Image cardBGImage;
        public Sprite cardBGSpriteHidden;
        public Sprite cardBGSpriteOpen;
        [SerializeField] private Image picture;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;
        public GameObject smokePuff;
        public GameObject starParticles;
        public GameObject cardContent;
        private Button button;
        [SerializeField] private AudioSource cardRevealSound;
        public GameObject cardAppearParticles;
        public Animator animator;
        private Card card;
        private int tweenID;

        /// <summary>
        /// Call this before RevealCard, because RevealCard reads card.Category. Picture, title and
        /// description are filled in now but stay out of sight while cardContent is inactive.
        /// </summary>
        public void SetCard(Card card)
        {
            this.card = card;

            picture.sprite = card.GetPictureOrOverride();
            title.text = card.TranslatedTitle;
            description.text = card.TranslatedDescription;

            CardIconColor.ApplyColor(picture, card.gameObject);
            CardIconDetail.ApplyDetailSprite(picture, card.gameObject, false);
        }

        private void Awake()
        {
            // The card starts face down and cannot be clicked. The Button is taken from the first
            // child transform.
            cardBGImage.sprite = cardBGSpriteHidden;
            button = transform.GetChild(0).GetComponent<Button>();
            button.interactable = false;
        }

        private void Start()
        {
            animator.enabled = true;
            cardAppearParticles.SetActive(true);
            // Until CardReady runs 1.01 seconds later, the button stays disabled from Awake.
            EventScheduler.Instance.ScheduleEvent(CardReady, 1.01f);
        }

        private void OnDestroy()
        {
            // A tweenID of zero means no hide tween is running, because the completion handler
            // resets it. The HasInstance check keeps this from using GoKitLite when no instance
            // exists.
            if (tweenID != 0 && GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(tweenID, false);
            }
        }

        private void CardReady()
        {
            // Turning the animator off leaves whatever pose the appear animation reached, so
            // rotation and scale are reset to upright and full size here.
            animator.enabled = false;
            cardAppearParticles.SetActive(false);
            transform.eulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
            starParticles.SetActive(true);
            button.interactable = true;
        }

        public void RevealCard()
        {
            cardRevealSound.Play();

            // reveal card
            starParticles.SetActive(false);
            // The button is disabled at once so the card can't be revealed twice. The open sprite
            // and content are swapped in 0.4 seconds later, while the smoke puff plays.
            button.interactable = false;
            smokePuff.SetActive(true);
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                cardBGImage.sprite = cardBGSpriteOpen;
                cardContent.SetActive(true);
            }, 0.4f);

            // Cards of this category take effect at reveal, not when they are added to the
            // inventory.
            if (card.Category == CardCategory.USE_ON_ACQUIRE)
            {
                card.Use();
            }
        }

        /// <summary>
        /// This does nothing when there is no current player. It reads the inventory setting, or a
        /// new PlayerInventory if none is stored, and writes it back only when AddCard returns
        /// true. disableUse is passed straight to AddCard.
        /// </summary>
        public static void AddCardToPlayerProfile(Card card, bool disableUse = false)
        {
            if (PlayerHandler.CurrentPlayer != null)
            {
                PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
                PlayerInventory inventory = progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());

                if (inventory.AddCard(card, disableUse))
                {
                    progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
                }

                // Update avatar button with new color card...
                AvatarButtonManager.UpdateButtonsAvailability();
            }
        }

        public void HideCard(Vector3 targetPosition)
        {
            if (transform != null)
            {
                // All three tweens last the same second. The card shrinks to 0.01 scale, turns
                // toward 720 degrees on z and moves to targetPosition. Only the position tween has
                // a completion handler.
                const float duration = 1f;

                const float endScale = 0.01f;
                GoKitLite.instance.scaleTo(transform, duration, new Vector3(endScale, endScale, endScale), false)
                    .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);

                GoKitLite.instance.rotationTo(transform, duration, new Vector3(0, 0, 720), true)
                    .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);

                GoKitLite.Tween goKitLiteTween =
                    GoKitLite.instance.positionTo(transform, duration, targetPosition, false)
                        .setEaseFunction(GoKitLiteEasing.Exponential.EaseIn);
                goKitLiteTween.setCompletionHandler(trans =>
                {
                    tweenID = 0;
                    Destroy(gameObject);
                });

                // The ID is kept so OnDestroy can stop the move if the card is destroyed before
                // the tween ends.
                tweenID = goKitLiteTween.getId();
            }
        }

        public void AddRevealListener(DefaultDelegate defaultDelegate)
        {
            // This uses the button fetched in Awake, and the delegate runs on every click of that
            // button.
            button.onClick.AddListener(() => defaultDelegate());
        }
    }
}
