/*
 * Draggable letter block for the spelling game, moved by a SpringJoint2D. Mouse down zeroes
 * gravity, raises drag and anchors the joint at the grab point; FixedUpdate moves the joint's
 * target to the cursor. Mouse up restores physics, throws the block with its last step's motion,
 * and treats the release as a click or a drop. A click sends a free block to the first free answer
 * slot and a placed block home; a drop frees its slot and places it in the slot under its center.
 * Game must be set before input, and the "inslot", "oldx" and "oldy" internal data give slot state
 * and home position.
 */
using System.Collections;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(SortingGroup))]
public class WordFormingItem : SpriteTrialObject
{
	private BaseWritingGame baseWritingGame;

	private Vector3 startDragPoint;

	[HeaderAttribute("WordFormingItem")]
	public Rigidbody2D rb2D;

	public SpringJoint2D joint2D;

	public BoxCollider2D coll2D;

	private float defaultJointFreq;

	/// <summary>
	/// Movement below this distance from the press point counts as a click: 0.04 units, compared
	/// squared as 0.0016.
	/// </summary>
	protected float dragLimit = 0.04f;

	private bool isDragging;

	/// <summary>
	/// Rigidbody position from the last FixedUpdate, used for the release velocity.
	/// </summary>
	private Vector2 prevPosition;

	private SortingGroup sortingGroup;

	private const int TOPMOST_SORTING_ORDER = 10;

	private const int BACKGROUND_SORTING_ORDER = -10;

	private int _defaultSortingOrder;

	private WaitForSeconds revertWait = new WaitForSeconds(0.5f);

	private Camera mainCam;

	public int DefaultSortingOrder
	{
		get
		{
			return _defaultSortingOrder;
		}
		set
		{
			_defaultSortingOrder = value;
			sortingGroup.sortingOrder = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		base.gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
		base.gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
		IgnoreDisabledGreyout = true;
		sortingGroup = GetComponent<SortingGroup>();
		// Cached so the frequency changed while dragging can be restored on release and after
		// reverting home.
		defaultJointFreq = joint2D.frequency;
		mainCam = Camera.main;
	}

	public void SendToFront()
	{
		sortingGroup.sortingOrder = TOPMOST_SORTING_ORDER;
	}

	public void RestoreSortingOrder()
	{
		sortingGroup.sortingOrder = DefaultSortingOrder;
	}

	public void SendToBack()
	{
		sortingGroup.sortingOrder = BACKGROUND_SORTING_ORDER;
	}

	private void HandleMouseDown(MouseEvent e)
	{
		if (baseWritingGame.AllowInteraction)
		{
			Transform transform = base.gameObject.transform;
			startDragPoint = transform.position;
			rb2D.gravityScale = 0f;
			rb2D.drag = 10f;
			joint2D.connectedAnchor = startDragPoint;
			joint2D.enabled = true;
			joint2D.frequency = 0f;
			isDragging = true;
			prevPosition = rb2D.position;
			baseWritingGame.IgnoreBlockCollisions(this, ignoreAnswers: true, ignoreChoices: true);
			SendToFront();
			// The cursor in the block's local space becomes the joint anchor, so the block is held
			// at the grabbed spot rather than its pivot.
			joint2D.anchor = transform.InverseTransformPoint(mainCam.MouseToWorldPoint());
		}
	}

	private void FixedUpdate()
	{
		if (!baseWritingGame.AllowInteraction)
		{
			return;
		}
		if (isDragging)
		{
			Vector2 connectedAnchor = mainCam.MouseToWorldPoint();
			joint2D.connectedAnchor = connectedAnchor;
			prevPosition = rb2D.position;
			// Only a block not yet on trialItemsLayer and moved past dragLimit is checked, so
			// pulling a placed block out happens once per drag.
			if (base.gameObject.layer != baseWritingGame.trialItemsLayer && (base.transform.position - startDragPoint).sqrMagnitude >= dragLimit * dragLimit)
			{
				object internalData = base.gameObject.GetInternalData("inslot");
				// A placed block pulled away moves to trialItemsLayer, ignores block collisions
				// and disables the apply button.
				if (internalData != null && internalData.Equals(true))
				{
					base.gameObject.layer = baseWritingGame.trialItemsLayer;
					baseWritingGame.IgnoreBlockCollisions(this, ignoreAnswers: true, ignoreChoices: true);
					baseWritingGame.applyButton.interactable = false;
				}
			}
		}
	}

	private void HandleMouseUp(MouseEvent e)
	{
		if (!baseWritingGame.AllowInteraction)
		{
			return;
		}
		Transform transform = base.gameObject.transform;
		rb2D.gravityScale = 1f;
		rb2D.drag = 0f;
		isDragging = false;
		joint2D.enabled = false;
		joint2D.frequency = defaultJointFreq;
		joint2D.anchor = Vector2.zero;
		// Throw velocity: position change over the last physics step scaled by 25.
		rb2D.velocity = (rb2D.position - prevPosition) * 25f;
		baseWritingGame.IgnoreBlockCollisions(this, ignoreAnswers: false, ignoreChoices: false);
		RestoreSortingOrder();
		object internalData = base.gameObject.GetInternalData("inslot");
		// Short move, handled as a click.
		if ((transform.position - startDragPoint).sqrMagnitude < dragLimit * dragLimit)
		{
			if (internalData == null || internalData.Equals(false))
			{
				int freeAnswerSlot = baseWritingGame.GetFreeAnswerSlot();
				if (freeAnswerSlot != -1)
				{
					baseWritingGame.MoveToAnswerSlot(this, freeAnswerSlot, true, true);
				}
			}
			else
			{
				StartCoroutine(RevertToHomeSlot());
			}
		}
		else
		{
			if (internalData != null && internalData.Equals(true))
			{
				baseWritingGame.FreeSlot(this);
				baseWritingGame.lastChosenObject = null;
			}
			Bounds blockBounds = base.gameObject.GetComponent<Renderer>().bounds;
			for (int i = 0; i < baseWritingGame.answer.Count; i++)
			{
				Bounds slotBounds = baseWritingGame.answerSlots[i].GetComponent<Renderer>().bounds;
				// The block's renderer center must lie strictly inside a slot's renderer bounds on
				// both axes; the first matching slot ends the search.
				if (!(blockBounds.center.x > slotBounds.min.x) || !(blockBounds.center.x < slotBounds.max.x) || !(blockBounds.center.y > slotBounds.min.y) || !(blockBounds.center.y < slotBounds.max.y))
				{
					continue;
				}
				BaseTrialObject baseTrialObject = baseWritingGame.answer[i];
				// Unity's bool check also treats destroyed objects as missing. An empty slot takes
				// the block, and a clickable occupant is sent home and replaced. An unclickable
				// occupant leaves the drop ignored.
				bool occupantReplaceable = !baseTrialObject || baseTrialObject.gameObject.IsClickable();
				if (baseTrialObject == null)
				{
					baseWritingGame.MoveToAnswerSlot(this, i, true, true);
				}
				else if (occupantReplaceable)
				{
					WordFormingItem occupant = baseTrialObject.GetComponent<WordFormingItem>();
					occupant.StartCoroutine(occupant.RevertToHomeSlot());
					baseWritingGame.MoveToAnswerSlot(this, i, true, true);
				}
				break;
			}
		}
	}

	internal BaseWritingGame Game
	{
		get
		{
			return baseWritingGame;
		}
		set
		{
			baseWritingGame = value;
		}
	}

	public IEnumerator RevertToHomeSlot(float waitTime = 0f)
	{
		if (waitTime > 0f)
		{
			yield return new WaitForSeconds(waitTime);
		}
		baseWritingGame.FreeSlot(this);
		RestoreSortingOrder();
		// Collider and gravity are switched off, and a frame passes, before the joint pulls the
		// block toward its home position.
		coll2D.enabled = false;
		rb2D.gravityScale = 0f;
		yield return null;
		// Home position is read as doubles from "oldx" and "oldy".
		double x = (double)gameObject.GetInternalData("oldx");
		double y = (double)gameObject.GetInternalData("oldy");
		joint2D.connectedAnchor = new Vector2((float)x, (float)y);
		joint2D.enabled = true;
		// After 0.5 s the block gets collisions, gravity and the default frequency back, and the
		// joint releases it.
		yield return revertWait;
		coll2D.enabled = true;
		rb2D.gravityScale = 1f;
		rb2D.velocity = Vector2.zero;
		joint2D.frequency = defaultJointFreq;
		joint2D.enabled = false;
		baseWritingGame.lastChosenObject = null;
	}

	public override void ResetTrialObject()
	{
		base.ResetTrialObject();
		IgnoreDisabledGreyout = true;
	}
}
