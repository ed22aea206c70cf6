/*
 * Shows one answer item: a sprite chosen from several types and sprite sets, with the item's text
 * on top. Start gives each item a random angle, a slightly random size and a slow spin. Update
 * turns the text to a grey colour while the EventDispatcher reports the item as not clickable.
 * Mouse enter and exit events swap between the normal and highlighted sprite. The factory sets the
 * type index and picks a sprite before Unity calls Start, so the first UpdateSprite call in Start
 * already draws that choice.
 */
using QuateVia.game;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A food item for the worm.
/// Contains a set of sprites from which one can be selected at a time.
/// 
/// Also handles visuals and events related to clicking it.
/// </summary>
public class FlowItem : MonoBehaviour
{
	[SerializeField]
	private Color disabledTextColor = Color.gray; // Color of the text on the sprite when it's disabled.
	public SpriteRenderer graphicObject; // The game object where sprites are drawn.
	[SerializeField]
	private TMP_Text text; // Text that's written on top of the sprite.
	private EventDispatcher eventDispatcher; // Event dispatcher of the same game object.

	/// <summary>
	/// The factory picks one index into this array and gives it to every item of a trial; each item
	/// then picks its own sprite inside that type.
	/// </summary>
	public FlowItemType[] flowItemTypes; // All flow item types.
	public float rotationSpeed; // Rotation speed of the item.
	public int selectedFlowItemIndex; // Index for the selected type.

	/// <summary>
	/// Returns null when selectedFlowItemIndex is negative or past the end of the array, so the
	/// index must be set before UpdateSprite runs.
	/// </summary>
	public FlowItemType SelectedFlowItemType {
		get
		{
			// Return the selected item type or null 
			if (selectedFlowItemIndex >= 0 && selectedFlowItemIndex < flowItemTypes.Length)
				return flowItemTypes[selectedFlowItemIndex];
			else
				return null;
		}
	}

	private bool clickable = true; // Is the item clickable?
	private Color clickableColor; // Text color that the text is set to when the item is clickable.

	[Serializable]
	public class FlowItemType
	{
		[Serializable]
		public class FlowItemSprite
		{
			public Sprite normal; // Sprite when it's not being hovered.
			public Sprite highlighted; // Sprite when the item is being hovered.
		}

		public int selectedSpriteIndex; // Index of the active sprite.
		public FlowItemSprite[] sprites; // Set of sprites to choose from.

		public FlowItemSprite SelectedSprite
		{
			get
			{
				// Return the selected sprite or null
				if (selectedSpriteIndex >= 0 && selectedSpriteIndex < sprites.Length)
					return sprites[selectedSpriteIndex];
				else
					return null;
			}
		}

		/// <summary>
		/// Randomizes the selected sprite.
		/// </summary>
		/// <returns>The selected sprite.</returns>
		public FlowItemSprite RandomizeSprite()
		{
			// Randomly select a sprite index
			selectedSpriteIndex = RandRange.RandInt(0, sprites.Length);
			// The index comes from RandRange.RandInt given 0 and the sprite count; SelectedSprite
			// returns null for any index outside the array.
			return SelectedSprite;
		}
	}

	/// <summary>
	/// Updates the sprite so it's either normal or highlighted.
	/// </summary>
	/// <param name="isHighlighted">Should the item be highlighted?</param>
	protected internal void UpdateSprite(bool isHighlighted = false)
	{
		// Precondition: both the type index and the sprite index must be in range, because the
		// sprite returned here is used without a null check.
		var flowItemSprite = SelectedFlowItemType.SelectedSprite;
		// Toggle normal and highlight sprites
		graphicObject.sprite = isHighlighted ? flowItemSprite.highlighted : flowItemSprite.normal;
	}

	private void Update()
	{
		// The colour is written only when clickability changes against the cached flag. Start
		// assigns eventDispatcher, and Unity always runs Start before the first Update.
		if (eventDispatcher.IsClickable() != clickable)
		{
			clickable = eventDispatcher.IsClickable();
			// Activate / disable the text based on clickability.
			text.color = clickable ? clickableColor : disabledTextColor;
		}

		// Rotate the object
		if (rotationSpeed != 0f)
		{
			graphicObject.transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
		}
	}

	private void Start()
	{
		// Show the normal sprite initially
		UpdateSprite();

		// Example: the prefab scale is multiplied by 0.9 to 1.1, and rotationSpeed is between -10
		// and 10 degrees per second, so items do not spin in step.
		graphicObject.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.value * 360f);
		graphicObject.gameObject.SetScale(graphicObject.transform.localScale.x * RandRange.RandFloat(0.9f, 1.1f));
		rotationSpeed = RandRange.RandFloat(-10f, 10f);

		gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
		gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
		// The colour is read here, before any dimming, so that Update can restore it when the item
		// becomes clickable again.
		clickableColor = text.color;
		eventDispatcher = GetComponent<EventDispatcher>();
	}

	private void HandleMouseEnter(MouseEvent e)
	{
		// Highlight the object on mouse entry
		if (gameObject.IsClickable())
			UpdateSprite(true);
	}

	private void HandleMouseExit(MouseEvent e)
	{
		// Return to the original state on mouse exit
		if (gameObject.IsClickable())
			UpdateSprite(false);
	}
}
