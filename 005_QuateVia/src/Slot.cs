/*
 * Answer slot that a letter block occupies. Its collider is only on while a block is attached, and
 * a click asks the writing game to free the slot for that block.
 */
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class Slot : MonoBehaviour
{
	private Collider2D _collider;

	private WordFormingItem attachedBlock;

	private BaseWritingGame gameModule;

	public WordFormingItem AttachedBlock
	{
		get
		{
			return attachedBlock;
		}
		set
		{
			attachedBlock = value;
			// Enabling the component tracks occupancy; OnEnable and OnDisable then switch the
			// collider, so only occupied slots take clicks.
			base.enabled = attachedBlock != null;
		}
	}

	public bool ShowBackground
	{
		get
		{
			return GetComponent<Renderer>().enabled;
		}
		set
		{
			GetComponent<Renderer>().enabled = value;
		}
	}

	private void OnEnable()
	{
		if (_collider != null)
		{
			_collider.enabled = true;
		}
	}

	private void OnDisable()
	{
		if (_collider != null)
		{
			_collider.enabled = false;
		}
	}

	private void Start()
	{
		gameModule = GameModule.FindModule<BaseWritingGame>();
		base.gameObject.AddEventListener<MouseClickedEvent>(SlotClicked);
		_collider = GetComponent<Collider2D>();
		// Syncs the collider here because OnEnable may run before _collider is cached.
		_collider.enabled = base.enabled;
	}

	private void SlotClicked(MouseEvent e)
	{
		if (gameModule.AllowInteraction)
		{
			gameModule.FreeSlot(AttachedBlock);
		}
	}
}
