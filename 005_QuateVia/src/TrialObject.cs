/*
 * Abstract base for world-space trial items. Awake finds a TextMeshPro in the children when none
 * is assigned, and TextEnabled maps onto that text object's active state. Activate makes the item
 * active and clickable, Deactivate makes it unclickable before the base deactivation, and Disable
 * keeps it visible but unclickable.
 */
using System;
using TMPro;
using UnityEngine;

using Random=UnityEngine.Random;


// Default class for all TrialItem objects
/////////////////////////////////////////////
public abstract class TrialObject : BaseTrialObject
{
    protected virtual void Awake()
    {
        if (text == null)
        {
            text = gameObject.GetComponentInChildrenRecursive<TextMeshPro>();
        }
    }

	public override bool TextEnabled
    {
        get { return text != null && text.gameObject.activeSelf;}
        set { if (text != null) { text.gameObject.SetActive(value); } }
    }

	protected override void Activate()
	{
		gameObject.SetActive(true);
		gameObject.SetClickable(true);
	}

	protected override void Deactivate() {
		gameObject.SetClickable(false);
		base.Deactivate();
	}

	protected override void Disable()
	{
		// Unlike Deactivate, the object stays active, so a disabled item remains on screen.
		gameObject.SetActive (true);
        gameObject.SetClickable(false);
	}
}
