/*
 * Spends colour items from the inventory to recolour avatar slots. PopulatePopup loads the colour,
 * snapshots the avatar's current slot colours and enables only the slots that can be tinted. Each
 * toggle then previews the colour on InventoryHandler.panelAvatar and updates the price.
 * ApplyColors removes one colour card per selected slot from the saved inventory, keeps the
 * preview and runs the caller's callback. Closing any other way, by HidePopup, Escape or
 * disabling, puts the snapshot colours back. Show and hide use GoKitLite tweens, and both ignore
 * calls while a tween runs.
 */
using Prime31.GoKitLite;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;
using QuateVia.player;
using QuateVia.game;
using QuateVia.sound;

namespace QuateVia.avatar.items
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ColoringPopup : MonoBehaviour
    {
        [Serializable]
        public class SlotToggle
        {
            public AvatarSlot slot;
            public UI.Toggle toggle;
        }

        private const float ANIM_DURATION = 0.2f;
        /// <summary>
        /// The scale the content grows from and shrinks to, 20% of full size.
        /// </summary>
        private static readonly Vector3 ANIM_SCALE = new Vector3(0.2f, 0.2f, 0.2f);

        [SerializeField] private Image bottleImage;
        [SerializeField] private Image priceBottleImage;
        [SerializeField] private RectTransform contentHolder;
        [SerializeField] private Button buyButton;
        private TMP_Text priceText;

        [Space]
        [SerializeField] private SlotToggle[] slotToggles;
        [SerializeField] private Material greyscaleMaterial;
        [SerializeField] private AudioClip coloringSound;

        /// <summary>
        /// Set only between PopulatePopup and HidePopup; OnSlotSelection and RestorePreviousColors
        /// do nothing while it is null.
        /// </summary>
        private InventoryItem currentColorItem;
        private ColorCardInfo colorInfo;

        /// <summary>
        /// Set while a show or hide scale tween runs and cleared by that tween's completion
        /// handler.
        /// </summary>
        private bool isAnimating;

        private Vector3 expandedFromPosition;

        /// <summary>
        /// Tween IDs are kept so OnDestroy can stop any tween still running.
        /// </summary>
        private int scaleTweenId;
        private int fadeTweenId;
        private int positionTweenId;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Its panelAvatar receives both the preview and the restore, so it must be set before any
        /// toggle changes on a populated popup.
        /// </summary>
        public InventoryHandler InventoryHandler
        {
            get; set;
        }

        private DefaultDelegate onColorizeAction;

        /// <summary>
        /// Number of colour items available; buying needs no more selected slots than this.
        /// </summary>
        private int colorCount = 1;

        /// <summary>
        /// Colour prefab IDs captured in PopulatePopup, used to undo the preview.
        /// </summary>
        private int previousColorHat;
        private int previousColorHair;
        private int previousColorShirt;
        private int previousColorPants;
        private int previousColorShoes;

        /// <summary>
        /// Set by ApplyColors so the hide that follows does not undo the colours just bought.
        /// </summary>
        private bool appliedColors;

        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            priceText = buyButton.GetComponentInChildren<TMP_Text>(true);

            foreach (var slot in slotToggles)
            {
                // Listeners are removed before isOn is reset, so the reset does not reach
                // OnSlotSelection.
                slot.toggle.onValueChanged.RemoveAllListeners();
                slot.toggle.isOn = false;

                // The foreach variable is fresh on each pass, so each toggle reports its own slot.
                slot.toggle.onValueChanged.AddListener((bool selected) =>
                {
                    OnSlotSelection(slot.slot, selected);
                });
            }
        }

        /// <summary>
        /// Covers the popup being disabled without HidePopup; after a hide, currentColorItem is
        /// null and the restore does nothing.
        /// </summary>
        private void OnDisable()
        {
            RestorePreviousColors();

            onColorizeAction = null;
            GInput.OnEscapePressedEvent -= OnESCPressed;
        }

        void OnDestroy()
        {
            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(scaleTweenId);
                GoKitLite.instance.stopTween(fadeTweenId);
                GoKitLite.instance.stopTween(positionTweenId);
            }

            GInput.OnEscapePressedEvent -= OnESCPressed;
        }

        /// <summary>
        /// Hides the popup and returns true only when it is open and not animating; otherwise it
        /// returns false.
        /// </summary>
        private bool OnESCPressed()
        {
            if (!isAnimating && gameObject.activeInHierarchy)
            {
                HidePopup();
                return true;
            }
            return false;
        }

        public void PopulatePopup(InventoryItem colorItem, int colorCount, PlayerAvatar avatar, DefaultDelegate colorizeAction)
        {
            // The colour info's prefabID is the value written into the slot colour settings.
            colorInfo = ColorsMap.Instance.GetColorCardInfo(colorItem.Card.prefabID);

            this.onColorizeAction = colorizeAction;
            this.colorCount = colorCount;
            // A new session starts unapplied, so closing it restores the snapshot.
            this.appliedColors = false;

            var settings = avatar.playerAvatarSettings;

            previousColorHat = settings.HatColorPrefabID;
            previousColorHair = settings.HairColorPrefabID;
            previousColorShirt = settings.ClothesColorPrefabID;
            previousColorPants = settings.PantsColorPrefabID;
            previousColorShoes = settings.ShoeColorPrefabID;

            bottleImage.color = priceBottleImage.color = colorInfo.colorARGB.ARGBUIntToColor();
            priceText.text = "0";

            // Disable all non-equipped options
            foreach (SlotToggle slot in slotToggles)
            {
                // Reset toggle selection
                slot.toggle.isOn = false;

                // Disable all toggles we have no equipment on
                WearableItem item = avatar.GetEquippedVisibleItem(slot.slot);

                // Hair can always be coloured; other slots need a visible equipped item whose
                // shader supports tinting on the current avatar model.
                slot.toggle.interactable = (slot.slot == AvatarSlot.hair || (item != null && item.IsColorableInShader(avatar.IsNewAvatarModel)));

                // Dim non-interactable buttons. Normal color is white
                if (slot.toggle.interactable)
                {
                    // Child 1 of each toggle holds the icon image; a null material shows it
                    // normally, and the greyscale material dims unusable slots.
                    slot.toggle.transform.GetChild(1).GetComponent<Image>().material = null;
                }
                else
                {
                    slot.toggle.transform.GetChild(1).GetComponent<Image>().material = greyscaleMaterial;
                }
            }

            buyButton.interactable = false;

            // Assigned last, so after a previous hide the toggle resets above still see it as null
            // and OnSlotSelection ignores them.
            currentColorItem = colorItem;
        }

        private void OnSlotSelection(AvatarSlot slot, bool selected)
        {
            // Ignores toggle changes on a hidden or unpopulated popup, such as the resets in Awake
            // and PopulatePopup.
            if (!gameObject.activeInHierarchy || currentColorItem == null)
            {
                return;
            }

            // Count how many are selected and disable buying if more than the available colors
            int selectionCount = CountSelections();
            priceText.text = selectionCount.ToString();

            // Needs between 1 and colorCount selections; e.g. with colorCount 2, three selected
            // slots show price 3 with buying off.
            buyButton.interactable = (selectionCount > 0 && selectionCount <= colorCount);

            SoundEngine.Instance.PlayClickEffect();

            // Set the preview to show the selected slots
            var settings = InventoryHandler.panelAvatar.playerAvatarSettings;
            int colorID = colorInfo.prefabID;

            // Selecting writes the new colour ID into that slot's setting; deselecting writes back
            // the snapshot value.
            switch (slot)
            {
                case AvatarSlot.hat:
                    settings.HatColorPrefabID = selected ? colorID : previousColorHat;
                    break;
                case AvatarSlot.hair:
                    settings.HairColorPrefabID = selected ? colorID : previousColorHair;
                    break;
                case AvatarSlot.shirt:
                    settings.ClothesColorPrefabID = selected ? colorID : previousColorShirt;
                    break;
                case AvatarSlot.pants:
                    settings.PantsColorPrefabID = selected ? colorID : previousColorPants;
                    break;
                case AvatarSlot.shoes:
                    settings.ShoeColorPrefabID = selected ? colorID : previousColorShoes;
                    break;
                // Any toggle slot other than these five throws.
                default:
                    throw new NotImplementedException("Invalid slot to colorize!");
            }
        }

        /// <summary>
        /// Writes all five snapshot colours back, unless the colours were bought or no popup is
        /// populated.
        /// </summary>
        private void RestorePreviousColors()
        {
            if (appliedColors)
            {
                return;
            }

            if (currentColorItem != null)
            {
                var settings = InventoryHandler.panelAvatar.playerAvatarSettings;

                settings.HatColorPrefabID = previousColorHat;
                settings.HairColorPrefabID = previousColorHair;
                settings.ClothesColorPrefabID = previousColorShirt;
                settings.PantsColorPrefabID = previousColorPants;
                settings.ShoeColorPrefabID = previousColorShoes;
            }
        }

        public void ApplyColors()
        {
            if (isAnimating)
            {
                return;
            }
            // Without a populated popup and a callback nothing is spent, but the sound and the
            // hide below still run.
            if (currentColorItem != null && onColorizeAction != null)
            {
                // Count the selected slots
                var colors = (int)AvatarSlot.none;
                var colorsCount = 0;

                foreach (var slot in slotToggles)
                {
                    if (slot.toggle.isOn)
                    {
                        colors |= (int)slot.slot;
                        colorsCount++;
                    }
                }

                // Remove the correct amount of color items from inventory
                var playerProgress = PlayerHandler.CurrentPlayer.progress;
                var playerInventory = playerProgress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
                var playerCards = playerInventory.GetCardList();

                // Walks backward so RemoveCardAt does not shift cards still to be checked, and
                // stops once enough are removed; e.g. two slots and three matching cards remove
                // the last two, and with fewer matches than slots all matches are removed.
                for (int i = playerCards.Count - 1; i >= 0 && colorsCount > 0; --i)
                {
                    if (playerCards[i].prefabID == currentColorItem.Card.prefabID)
                    {
                        playerInventory.RemoveCardAt(i);
                        colorsCount--;
                    }
                }

                // Save changes
                playerProgress.SetSetting(ProgressID.playerInventory, playerInventory, DataChangeImportance.Normal);

                // Marks the preview as kept before HidePopup calls RestorePreviousColors.
                appliedColors = true;

                // The caller's callback runs after the inventory has been saved.
                onColorizeAction.Invoke();
            }

            // Play a sound on successful colorize
            if (coloringSound != null)
            {
                SoundEngine.Instance.Play(coloringSound);
            }
            else
            {
                SoundEngine.Instance.PlayClickEffect();
            }

            HidePopup();
        }

        public void ShowPopup(Vector3 fromPos)
        {
            if (isAnimating)
            {
                return;
            }

            gameObject.SetActive(true);
            
            // This subscription is paired with the unsubscribe in HidePopup, OnDisable and OnDestroy.
            GInput.OnEscapePressedEvent += OnESCPressed;
            isAnimating = true;

            expandedFromPosition = fromPos;

            // Scale is reset to full so scaleFrom grows from 0.2 to 1, with the slight overshoot
            // of the Back ease.
            contentHolder.localScale = Vector3.one;
            var scaleTween = GoKitLite.instance.scaleFrom(contentHolder, ANIM_DURATION, ANIM_SCALE).setEaseFunction(GoKitLiteEasing.Back.EaseOut);
            // Being time-scale independent, the tweens still run while the game's time scale is
            // zero.
            scaleTween.setTimeScaleIndependent();
            scaleTweenId = scaleTween.getId();
            // Only the scale tween clears isAnimating, so the popup takes input again once it
            // finishes after 0.2 s.
            scaleTween.setCompletionHandler((Transform t) =>
            {
                isAnimating = false;
            });

            // Fades in over 0.18 s, slightly quicker than the scale.
            canvasGroup.alpha = 0;
            var fadeProperty = new FloatTweenProperty(canvasGroup, "alpha", 1.0f);
            fadeTweenId = GoKitLite.instance.propertyTween(contentHolder, fadeProperty, ANIM_DURATION - 0.02f)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setTimeScaleIndependent().getId();

            // Restart position tween
            contentHolder.localPosition = Vector3.zero;
            // Slides from fromPos to the centre over 0.16 s.
            positionTweenId = GoKitLite.instance.positionFrom(contentHolder, ANIM_DURATION - 0.04f, fromPos).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setTimeScaleIndependent().getId();
        }

        public void HidePopup()
        {
            if (isAnimating)
            {
                return;
            }

            // Preview colours are undone before currentColorItem is cleared, because
            // RestorePreviousColors needs it.
            RestorePreviousColors();

            // Once these are cleared, later toggle changes and OnDisable leave the avatar alone.
            currentColorItem = null;
            onColorizeAction = null;

            isAnimating = true;
            GInput.OnEscapePressedEvent -= OnESCPressed;

            contentHolder.localScale = Vector3.one;
            var scaleTween = GoKitLite.instance.scaleTo(contentHolder, ANIM_DURATION, ANIM_SCALE).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
            scaleTween.setTimeScaleIndependent();
            scaleTweenId = scaleTween.getId();
            // The object is deactivated only after the shrink finishes, which also triggers
            // OnDisable.
            scaleTween.setCompletionHandler((Transform t) =>
            {
                isAnimating = false;
                gameObject.SetActive(false);
            });

            canvasGroup.alpha = 1;
            var fadeProperty = new FloatTweenProperty(canvasGroup, "alpha", 0);
            fadeTweenId = GoKitLite.instance.propertyTween(contentHolder, fadeProperty, ANIM_DURATION).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setTimeScaleIndependent().getId();

            // Restart position tween
            positionTweenId = GoKitLite.instance.positionTo(contentHolder, ANIM_DURATION - 0.04f, expandedFromPosition).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setTimeScaleIndependent().getId();
        }

        /// <summary>
        /// Number of toggles currently on, shown as the price.
        /// </summary>
        private int CountSelections()
        {
            int count = 0;

            foreach (SlotToggle toggle in slotToggles)
            {
                if (toggle.toggle.isOn)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
