/*
 * Builds the objects for one FlowGame trial from a pool of reusable trial objects. GenerateTrial
 * resets the pool, picks the targets plus a capped or padded set of distractors, and shuffles
 * them. It then places the items on a jittered ellipse around the camera, giving all of them one
 * randomly chosen FlowItem type. CreateItem takes a deactivated pooled object or makes a new one,
 * then fills in its item and text. At the end the trial resets the shared worm to the centre and
 * to idle, and sets the module's camera speed back to the default.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.flowgame;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Factory for FlowGame trial items.
/// </summary>
public class FlowItemFactory : PositioningItemFactory
{
	private readonly MersenneTwister rand = new MersenneTwister(); // Random number generator.
	[Header("FlowItemFactory")]
	public FlowGame module; // FlowGame module.
	public Color textColor; // Color for all text in FlowGame.

	public override BaseTrialObject CreateItem(
		float itemSize, TrialItem item, string text,
		bool showText = true,
		float x = 0, float y = 0, float speedX = 0, float speedY = 0)
	{
		// A null item returns null without touching the pool.
		if (item == null)  // No NULL items
		{
			return null;
		}

		// Load the default Prefab, if custom Prefab for spawning is NOT set
		if (itemPrefab == null)
		{
			// The default prefab is loaded from Resources only once; the loaded value is kept in
			// itemPrefab.
			itemPrefab = Resources.Load("ItemObject") as TrialObject;
		}

		BaseTrialObject trialObject = null;

		// Find and use already allocated, but unused game objects
		for (int i = 0; i < trialItemPool.Count; i++)
		{
			// Only DEACTIVATED objects are reused, and the first one found wins; it is reset
			// before it gets new data.
			if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
			{
				trialObject = trialItemPool[i];
				ResetItemObject(trialObject);
				break;
			}
		}

		if (trialObject == null)  // No unused old spare TrialObjects found. Create new one, if necessary.
		{
			// A new object joins the pool so that later trials can reuse it.
			trialObject = Object.Instantiate(itemPrefab) as TrialObject;
			trialItemPool.Add(trialObject);
		}

		// Activate the TrialObject in use
		trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

		// Set the parent of TrialObject and coordinates
		SetTrialItemParent(trialObject.transform);
		trialObject.name = "ItemObject " + item.name;
		trialObject.Item = item;

		// Text is applied only when shown and not empty; otherwise the pooled object keeps
		// whatever text state the reset left it with.
		if (showText && text != null && text.Length > 0)
		{
			TextMeshPro textComp = trialObject.GetComponentInChildren<TextMeshPro>();
			if (textComp != null)
			{
				textComp.text = text;
				Color color = textComp.color;
				color.a = 1.0f;
				textComp.color = color;
				// The worm turns off the MeshRenderer under an item it eats, so a reused object
				// needs this renderer and full alpha restored.
				textComp.GetComponent<MeshRenderer>().enabled = true;
				SetOverrideFont(textComp, OverrideFont);
			}
		}

		trialObject.tag = GameObjectType.INGAME.tag;
		return trialObject;
	}

	/// <summary>
	/// Generate a new trial.
	/// </summary>
	/// <param name="activeTrial">The new trial.</param>
	/// <param name="layout">Layout parameter just constructed based on the new window.</param>
	/// <param name="clickListener">Mouse click listener.</param>
	/// <returns>List of trial objects for the new trial.</returns>
	public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<MouseClickedEvent> clickListener)
	{
		// Generate trial objects for a new trial
		ResetTrialItems();

		float camX = Camera.main.gameObject.GetLogicalPositionX();
		float camY = Camera.main.gameObject.GetLogicalPositionY();

		int maxItems = module.adaptation.levelSettings.moduleSettings.maxItemsOnScreen;
		List<TrialItem> items = new List<TrialItem>();
		IList<TrialItem> targets = activeTrial.GetTargets();
		IList<TrialItem> distractors = activeTrial.GetDistractors();

		// Example: with maxItemsOnScreen 6, 1 target and 8 distractors, only the first 5
		// distractors are used. If the targets alone reach the limit, the count is zero or less
		// and no distractor is added.
		if (distractors.Count > 0)
		{
			int distractorCount = distractors.Count;
			if (distractorCount + targets.Count > maxItems)
			{
				distractorCount = maxItems - targets.Count;
				Debug.LogWarning(string.Format("FlowGame can only show {0} items, reducing distractor count from {1} to {2}", maxItems, distractors.Count, distractorCount));
			}
			for (int i = 0; i < distractorCount; i++)
			{
				items.Add(distractors[i]);
			}
			int minItems = module.adaptation.levelSettings.adaptationSettings.minItems;
			// Pads the non-target items up to minItems - 1 by repeating distractors. Example:
			// minItems 6 with 2 distractors gives 3 extra: distractors 0 and 1 again, then one
			// random distractor.
			int extraDistractors = Mathf.Max(0, minItems - 1 - items.Count);
			for (int i = 0; i < extraDistractors; i++)
			{
				var item = distractors[i < distractors.Count ? i : RandRange.RandInt(rand, 0, distractors.Count)];
				items.Add(item);
			}
		}
		items.AddRange(targets);

		// Shuffling keeps the targets, added last, from always landing in the same ring positions.
		items.Shuffle();

		float spriteSize = 0.33f;
		int randomSelectedType = -1;
		var flowItemTypeTexts = new List<TextMeshPro>();
		// Example: with 4 items each step is a quarter turn, cut to 90 to 100 percent of that, so
		// the ring never wraps past its random starting angle.
		float angleAddition = 2 * Mathf.PI / items.Count;
		float currentAngle = RandRange.RandFloat(0, 2 * Mathf.PI);
		var objects = new List<BaseTrialObject>(items.Count);

		for (int i = 0; i < items.Count; i++)
		{
			var item = items[i];

			BaseTrialObject trialObject = CreateItem(spriteSize, item, item.RichText);
			FlowItem flowItem = trialObject.GetComponent<FlowItem>();
			// The Item set by CreateItem is replaced with a clone, so each object holds its own
			// copy of the trial item.
			trialObject.Item = item.Clone();

			if (item.canClick)
			{
				trialObject.gameObject.AddEventListener(clickListener);
			}

			// The type is drawn once, for the first item, so every item in the trial shares the
			// same FlowItem type.
			if (randomSelectedType == -1)
				randomSelectedType = RandRange.RandInt(0, flowItem.flowItemTypes.Length);

			flowItem.selectedFlowItemIndex = randomSelectedType;
			flowItem.SelectedFlowItemType.RandomizeSprite();
			flowItem.UpdateSprite();

			// The horizontal radius (0.5 to 0.6) and the vertical radius (0.45 to 0.5) in logical
			// units form a slightly random ellipse centred on the camera.
			float x = RandRange.RandFloat(0.5f, 0.6f);
			float y = RandRange.RandFloat(0.45f, 0.5f);
			float logicalX = Mathf.Cos(currentAngle) * x;
			float logicalY = Mathf.Sin(currentAngle) * y;
			currentAngle += RandRange.RandFloat(0.9f, 1.0f) * angleAddition;

			trialObject.gameObject.SetObjectLayer(ObjectLayer.GAME_OBJECTS);
			trialObject.gameObject.SetLogicalPosition(camX + logicalX, camY + logicalY);

			flowItemTypeTexts.Add(trialObject.GetComponentInChildren<TextMeshPro>());
			objects.Add(trialObject.GetComponent<BaseTrialObject>());
		}

		// Text sizes are evened out only after every item exists, because this works over the
		// whole list.
		ItemTextResizer.NormalizeTextSize(flowItemTypeTexts);

		// The worm is sent back to the centre with no eating target, ready for the next pick.
		module.worm.TargetLogicalPosition = new Vector3(camX, camY, module.worm.transform.position.z);
		module.worm.State = Worm.WormState.IDLE;
		module.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED;

		return objects;
	}
}
