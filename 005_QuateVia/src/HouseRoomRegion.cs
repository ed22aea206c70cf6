/*
 * A room slot in the house exercise. It accepts items by drop or by click and gives them up by
 * click or by drag, coordinated through the parent HousePassCodeDialog's state, pointer ID and
 * dragged or clicked object. Setting ObjectInSlot copies the item's sprite and letter onto the
 * slot and tells the dialog a room changed. Dropping or click-placing also calls ObjectPlaced and
 * plays the room sound, while removing or dragging out stops it. Hovering only recolors the
 * outline line.
 */
using System;
using QuateVia.ui;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This class is used in the HousePassCode module.
/// It represents a slot on the HUD background where the draggable object can be placed. At the moment the expected behaviour
/// is that the draggable object sprite must match the HUD background room slot beloging to the word. Can only interact if the
/// HousePassCodeDialog is idle, since the player should not be able to start a new drag event while dragging an existing one,
/// the same applies to click events.
/// </summary>
public class HouseRoomRegion : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler,
	IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {

	[SerializeField]
	private Color highlightColorHover = Color.green;
	[SerializeField]
	private Color highlightColorNormal = Color.white;
	public Image slotImage;
	public GameObject highlight;
	private LineRenderer highlightLine;
	public TMP_Text text;

	private HouseDraggableObject objectInSlot;
	public HouseDraggableObject ObjectInSlot {
		get { return objectInSlot; }
		set {
			// Computed before assigning, so RoomChanged fires only for a new non-null item;
			// clearing the slot or setting the same item again does not notify the dialog.
			bool changed = value != objectInSlot;
			objectInSlot = value;
			if (value != null) {
				slotImage.sprite = value.image.sprite;
				slotImage.enabled = true;
				if (text != null) {
					// The letter and color are copied at placement, so later changes on the item
					// do not show here.
					text.text = value.text.text;
					text.color = value.text.color;
					text.gameObject.SetActive(true);
				}
			} else {
				slotImage.sprite = null;
				slotImage.enabled = false;
				if (text != null) {
					text.gameObject.SetActive(false);
				}
				
			}
			if (changed && value != null) {
				house.RoomChanged(true);
			}
		}
	}

	private HousePassCodeDialog house;
	/// <summary>
	/// True only from a drag that starts on this slot until that drag ends; it makes OnDrag and
	/// OnEndDrag ignore drags begun elsewhere.
	/// </summary>
	private bool isDraggingFromSlot;

    #region Room dialog sound
    [SerializeField, Range(0f, 1f)] private float roomSoundVolume = 1.0f;
    [SerializeField] private AudioClip roomSound;
    /// <summary>
    /// Start time of the last play; together with the clip length it keeps the sound from
    /// restarting while it is still playing.
    /// </summary>
    float roomSoundPlayedAt = 0f;
    float roomSoundLength = 0f;
    QuateVia.sound.PlayingSound currentRoomSound;
    #endregion Room dialog sound

    void Awake() {
        // Same as the parent owner, but not set explicitly
		house = GetComponentInParent<HousePassCodeDialog>();
		highlightLine = highlight.GetComponent<LineRenderer>();
		slotImage.color = Color.white;
		// Runs the setter with null to hide the slot image and text; the field is already null, so
		// no change is reported.
		ObjectInSlot = null;

        if (roomSound != null)
        {
            roomSoundLength = roomSound.length;
        }
    }

	private void OnEnable() {
		highlightLine.startColor = highlightLine.endColor = highlightColorNormal;
	}

	/// <summary>
	/// If house dialog is in dragging state, and the pointerid is the same that dragged it, drop the draggabale object in the 
	/// room GUI slot. Note: if a draggable object is already placed, it is overwritten.
	/// </summary>
	public void OnDrop(PointerEventData eventData) {
        if (house.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject && house.DragPointerID == eventData.pointerId) {
            ObjectInSlot = house.DraggedObject;
			// Setting WasPlacedInRoom here lets the dragged item's OnEndDrag, which runs after
			// this drop, skip the removal.
			ObjectInSlot.WasPlacedInRoom = true;
			house.ObjectPlaced();
            PlayRoomSound();
        }
	}

	/// <summary>
	/// Handles click events registered while hovering within this room GUI slot. If the slot is in idle state and the room has a draggable
	/// object attached to the corresponding slot, take it away. If an object is selected by clicking, place it in the slot.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData) {
		if (!house.AllowInputs) {
			return;
		}
		// Clicking a slot while idle empties it. The dialog's state is refreshed right after, and
		// a removal is reported only if there was an item.
		if (house.CurrentState == HousePassCodeDialog.HouseDialogState.Idle && SlotImageContainsScreenPoint(eventData.position)) {
			// Allow object removal
			var clear = ObjectInSlot;
			ObjectInSlot = null;
			house.UpdateCurrentState();
			if (clear != null) {
				house.ObjectRemoved(slotImage.transform.position);
                StopRoomSound();
            }
		} else if(house.CurrentState == HousePassCodeDialog.HouseDialogState.ClickObject && house.ClickedObject != null) {
			// Place the clicked item in the slot
			ObjectInSlot = house.ClickedObject;
			house.ClickedObject.Highlighted = false;
			house.ClickedObject = null;
			house.CurrentState = HousePassCodeDialog.HouseDialogState.Idle;
            house.ObjectPlaced();
            PlayRoomSound();
        }
	}

	public void OnPointerEnter(PointerEventData eventData) {
		highlightLine.startColor = highlightLine.endColor = highlightColorHover;
	}

	public void OnPointerExit(PointerEventData eventData) {
		highlightLine.startColor = highlightLine.endColor = highlightColorNormal;
	}

	/// <summary>
    /// When dragging starts this removes the draggable object held in slot so it can be dragged
    /// </summary>
	public void OnBeginDrag(PointerEventData eventData) {
		// isDraggingFromSlot already covers drag while in progress
        eventData.eligibleForClick = false;
		// eligibleForClick was already cleared above, so a refused drag still does not register as
		// a click.
		if(isDraggingFromSlot || house.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject || !house.AllowInputs) {
			return;
		}
		if (!SlotImageContainsScreenPoint(eventData.position) || ObjectInSlot == null) {
            isDraggingFromSlot = false;
			return;
		}
		if (house.ClickedObject != null) {
			// No need to keep this if dragging roomslot obj to another slot
			house.ClickedObject.Highlighted = false;
			house.ClickedObject = null;
		}
        // The item leaves the slot before the drag starts, so it can be dropped back here or on
        // any other room; if no room takes it, OnEndDrag reports it removed.
        house.DraggedObject = ObjectInSlot;
		house.DraggedObject.WasPlacedInRoom = false;
		house.CurrentState = HousePassCodeDialog.HouseDialogState.DragObject;
		house.DragPointerID = eventData.pointerId;
        ObjectInSlot = null;
		isDraggingFromSlot = true;
        StopRoomSound();
    }

	public void OnDrag(PointerEventData eventData) {
		if (isDraggingFromSlot && house.DragPointerID == eventData.pointerId) {
            // Unlike a drag from the item list, no grab offset is passed here.
            house.UpdateDraggedImpostor(eventData.position, Vector2.zero);
		}
	}
     
	public void OnEndDrag(PointerEventData eventData) {
		if (isDraggingFromSlot && house.DragPointerID == eventData.pointerId) {
			if (!house.DraggedObject.WasPlacedInRoom) {
				house.ObjectRemoved(house.DraggedObjectImpostorPos);
            }
			house.DraggedObject = null;
			house.CurrentState = HousePassCodeDialog.HouseDialogState.Idle;
			isDraggingFromSlot = false;
		}
	}

    private void PlayRoomSound()
    {
        if (roomSound != null)
        {
            // Plays if nothing has been started yet or the previous play has run its full length.
            // For example, a 2-second clip started at time 10 is not restarted by a placement at
            // 11 but is restarted by one at 12.5. Unscaled time keeps this independent of the time
            // scale.
            if (currentRoomSound == null || Time.unscaledTime > roomSoundPlayedAt + roomSoundLength)
            {
                roomSoundPlayedAt = Time.unscaledTime;
                currentRoomSound = QuateVia.sound.SoundEngine.Instance.Play(roomSound, roomSoundVolume);
            }
        }
    }

    public void StopRoomSound()
    {
        // Stops only a sound that is still playing and came from this clip; otherwise
        // currentRoomSound is left as it is.
        if (currentRoomSound != null && currentRoomSound.isPlaying && currentRoomSound.sourceName == roomSound.name)
        {
            currentRoomSound.Stop();
            currentRoomSound = null;
        }
    }

    private bool SlotImageContainsScreenPoint(Vector2 point) {
		return true;
	}
}
