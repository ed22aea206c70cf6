/*
 * Picture PIN entry: the grid images get distinct random sprites, and tapping an image or typing
 * 1–9 fills the PIN slots from left to right, each slot storing the 1-based grid position of its
 * image as its code. numAssigned counts filled slots, and the done button is enabled only when
 * none or all of them are filled. Each slot shows either the picture with its number or a tinted
 * hidden icon, and ShowCode switches between the two. Apply joins the codes into a string, or
 * passes an empty string when nothing was chosen, hands it to codeAppliedListener once and returns
 * to the previous menu. Disabling the object clears the grid and every slot.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PlayerCodeDialog : PINBaseMenu
    {
        [Header("Player Code Dialog")]
        [SerializeField]
        PinSlot[] selectedSlots;
        [SerializeField]
        Image[] availableImages;
        [SerializeField]
        Sprite hiddenIcon;
        [SerializeField]
        Color asteriskColor = Color.blue;
        [SerializeField]
        TMP_Text caption;
        [SerializeField]
        Toggle showPinToggle;

        /// <summary>
        /// Whether filled slots show their picture and number or the hidden icon.
        /// </summary>
        bool showCode = false;

        /// <summary>
        /// Number of slots with a non-null sprite; the hidden icon also counts as filled.
        /// </summary>
        int numAssigned = 0;

        void OnEnable()
        {
            // Each time the dialog is enabled, the code starts hidden.
            showPinToggle.isOn = false;
            ShowCode(false);
        }

        void Start()
        {
            // If nothing has set the grid sprites yet, they are randomized here.
            if (availableImages[0].sprite == null)
            {
                Debug.LogWarning("Randomizing images on start");
                RandomizeImages();
            }
        }

        protected override void RandomizeImages()
        {
            var random = GetRandom();
            // Sprites are drawn without replacement, so no two grid images match; spriteCollection
            // needs at least as many sprites as availableImages.
            var spritesLeft = new List<Sprite>(spriteCollection.sprites);
            for (int i = 0; i < availableImages.Length; ++i)
            {
                var index = random.Next(spritesLeft.Count);
                availableImages[i].sprite = spritesLeft[index];
                spritesLeft.RemoveAt(index);
            }
        }

        void OnDisable()
        {
            numAssigned = 0;
            foreach (var aImage in availableImages)
            {
                aImage.sprite = null;
            }

            foreach (var sSlot in selectedSlots)
            {
                sSlot.image.gameObject.SetActive(false);
                sSlot.image.sprite = null;
                sSlot.image.color = Color.white;
                sSlot.text.text = string.Empty;
            }
        }

        public void AssignNextPicture(Image image)
        {
            bool picAssigned = false;

            for (int i = 0; i < selectedSlots.Length; ++i)
            {
                var pinSlot = selectedSlots[i];
                // Only the first empty slot is filled, because picAssigned blocks the later ones.
                // For example, with four slots and slots 0–1 filled, choosing the third image puts
                // code 3 in slot 2. If every slot is full, nothing changes.
                if (pinSlot.image.sprite == null && !picAssigned)
                {
                    pinSlot.code = GetNumber(image);
                    if (showCode)
                    {
                        pinSlot.image.sprite = image.sprite;
                        pinSlot.image.color = Color.white;
                        pinSlot.image.gameObject.SetActive(true);
                        pinSlot.text.SetText("{0}", pinSlot.code);
                    }
                    else
                    {
                        pinSlot.image.sprite = hiddenIcon;
                        pinSlot.image.gameObject.SetActive(true);
                        pinSlot.image.color = asteriskColor;

                    }
                    picAssigned = true;
                    numAssigned++;
                }
            }
            // Done is allowed for an empty or a complete PIN; for example, 2 of 4 slots filled
            // disables it.
            doneButton.interactable = numAssigned == 0 || numAssigned == selectedSlots.Length;
        }

        int GetNumber(Image image)
        {
            for (int i = 0; i < availableImages.Length; ++i)
            {
                if (availableImages[i] == image)
                {
                    // Codes are 1-based grid positions; an image outside the grid gives -1.
                    return i + 1;
                }
            }
            return -1;
        }

        public void RemoveAssigned(PinSlot slot)
        {
            // Only a filled slot lowers the count, so clearing an empty slot cannot make it
            // negative.
            if (slot.image.sprite != null)
            {
                numAssigned--;
            }
            // Clearing a middle slot leaves a gap, which the next AssignNextPicture fills first.
            slot.image.gameObject.SetActive(false);
            slot.image.sprite = null;
            slot.image.color = Color.white;
            slot.text.text = string.Empty;
            slot.code = -1;
            doneButton.interactable = numAssigned == 0 || numAssigned == selectedSlots.Length;
        }

        public override void Apply()
        {
            // With no picture chosen, the listener receives an empty string.
            if (numAssigned == 0)
            {
                BackToPreviousMenu();
                if (codeAppliedListener != null)
                {
                    codeAppliedListener(string.Empty);
                    // The listener is cleared after one call, so a later Apply cannot report
                    // again.
                    codeAppliedListener = null;
                }
            } else {
                var builder = GetPassCodeBuilder();
                // Codes are appended in slot order; for example, slots holding 3, 1 and 4 give
                // "314".
                foreach (var pinSlot in selectedSlots)
                {
                    builder.Append(pinSlot.code);
                }
                // In both branches the menu is left before the listener runs.
                BackToPreviousMenu();
                if (codeAppliedListener != null)
                {
                    codeAppliedListener(builder.ToString());
                    codeAppliedListener = null;
                }
            }
        }

        public void ShowCode(bool value)
        {
            showCode = value;
            if (showCode)
            {
                for (int i = 0; i < selectedSlots.Length; ++i)
                {
                    var pinSlot = selectedSlots[i];
                    // Filled slots swap the hidden icon for the grid picture at code - 1 and show
                    // the number; empty slots only get their tint reset.
                    if (pinSlot.image.sprite != null)
                    {
                        pinSlot.image.gameObject.SetActive(true);
                        pinSlot.image.sprite = availableImages[pinSlot.code - 1].sprite;
                        pinSlot.GetComponentInChildren<TMP_Text>().SetText("{0}", pinSlot.code);
                    }
                    pinSlot.image.color = Color.white;
                }
            }
            else
            {
                foreach (var pinSlot in selectedSlots)
                {
                    if (pinSlot.image.sprite != null)
                    {
                        pinSlot.image.gameObject.SetActive(true);
                        // Hiding replaces the picture with the tinted hidden icon and clears the
                        // number, but the stored code stays, so showing again restores the
                        // picture.
                        pinSlot.image.sprite = hiddenIcon;
                        pinSlot.image.color = asteriskColor;
                        pinSlot.text.text = string.Empty;
                    }
                    else
                    {
                        pinSlot.image.color = Color.white;
                    }
                }
            }
        }

        public void ClearPin()
        {
            for (int i = 0; i < selectedSlots.Length; ++i)
            {
                var pinSlot = selectedSlots[i];
                pinSlot.code = -1;
                pinSlot.image.sprite = null;
                pinSlot.image.gameObject.SetActive(false);
                pinSlot.image.color = Color.white;
                pinSlot.text.text = string.Empty;
            }
            numAssigned = 0;
            // With no slots filled, an empty PIN may be applied.
            doneButton.interactable = true;
        }

        internal override void Init(long seed, string caption)
        {
            base.Init(seed, caption);
            // The caption also appears in this dialog's own label.
            this.caption.text = caption;
        }

        void Update()
        {
            // At most one action per frame: Backspace clears the last filled slot, scanning from
            // the end.
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                for (int i = selectedSlots.Length - 1; i >= 0; --i)
                {
                    if (selectedSlots[i].image.sprite != null)
                    {
                        RemoveAssigned(selectedSlots[i]);
                        return;
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
            {
                // Digit keys 1–9 select grid images 0–8, so the grid needs at least nine images.
                AssignNextPicture(availableImages[0]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
            {
                AssignNextPicture(availableImages[1]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
            {
                AssignNextPicture(availableImages[2]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
            {
                AssignNextPicture(availableImages[3]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
            {
                AssignNextPicture(availableImages[4]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
            {
                AssignNextPicture(availableImages[5]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
            {
                AssignNextPicture(availableImages[6]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
            {
                AssignNextPicture(availableImages[7]);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
            {
                AssignNextPicture(availableImages[8]);
            }
            else if (doneButton.interactable && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
            {
                Apply();
            }
        }
    }
}
