using System;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This class is used in the HousePassCode module.
/// It contains properties and methods for the object displayed on left side of the house UI, that can be dragged on top of the correct
/// sprite that matches the letter associated with the room where the image belongs. 
/// </summary>
[RequireComponent(typeof(Button))]
public class HouseDraggableObject : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler {
	public Image image;
	[SerializeField]
	private Image highlight;
	public TMP_Text text;
	// This stores the offset of the object relative to the cursor, taken when the pointer goes down
	private Vector2 dragOffset;
	private RectTransform rectParent;
	private Button button;

	/// <summary>
	/// This is the position among siblings, so it changes if the hierarchy is reordered.
	/// </summary>
	public int Index {
		get { return transform.GetSiblingIndex(); }
	}

	internal HousePassCodeDialog House { get; set; }

	/// <summary>
	/// Used to highlight the object when it is being dragged or clicked on the house child game module
	/// </summary>
    public bool Highlighted {
        get { return highlight.gameObject.activeSelf; }
        set { highlight.gameObject.SetActive(value); }
    }

    public bool WasPlacedInRoom { get; set; }

    void Awake() {
        // Used to check interactable
		button = GetComponent<Button>();
		Highlighted = false;
    }

	// Do not allow starting a drag event on top of another drag event or while not interactable
	public void OnBeginDrag(PointerEventData eventData) {
		// Marks the gesture as a drag so that releasing it does not also fire a click, even when
		// the checks below refuse the drag.
		eventData.eligibleForClick = false;
		// Cannot start a new drag while dragging
		if (House.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject) { 
			return;
		}
		// Block access while not interactable
		if (!button.IsInteractable()) {
			return;
		}
		House.DraggedObject = this;
		House.CurrentState = HousePassCodeDialog.HouseDialogState.DragObject;
		House.DragPointerID = eventData.pointerId;
		Highlighted = true;
		// Cleared here so OnEndDrag can tell whether a room's drop handler claimed the item; Unity
		// sends the drop event before the end-drag event.
		WasPlacedInRoom = false;
		// Starting a drag cancels any item that was selected by clicking, so only one item is ever
		// pending.
		if (House.ClickedObject != null) {
			// No need to keep this if dragging one obj after selecting another for dragging
			House.ClickedObject.Highlighted = false;
			House.ClickedObject = null;
		}

		if (rectParent == null) {
			rectParent = transform.parent as RectTransform;
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
		// Convert to position within the object, sets the object offset relative to cursor
		(transform as RectTransform).MouseToPointInRectangle(House.GUICam, out dragOffset);
	}

	public void OnDrag(PointerEventData eventData) {
		// Only follow the pointer that started the drag
		if (House.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject && House.DragPointerID == eventData.pointerId) {
			House.UpdateDraggedImpostor(eventData.position, dragOffset);
		}
	}

	public void OnEndDrag(PointerEventData eventData) {
		if (House.CurrentState == HousePassCodeDialog.HouseDialogState.DragObject && House.DragPointerID == eventData.pointerId) {
			// If not dropped on room slot image, cancel/remove dragging:
			if (!WasPlacedInRoom) {
				House.ObjectRemoved(House.DraggedObjectImpostorPos);
			}
			House.DraggedObject = null;
			House.CurrentState = HousePassCodeDialog.HouseDialogState.Idle;
			Highlighted = false;
		}
	}

	/// <summary>
	/// Does nothing when no text component is assigned.
	/// </summary>
	public void SetLetterText(string letter, Color letterColor) {
		if (text != null) {
			text.text = letter;
			text.color = letterColor;
		}
	}
}
