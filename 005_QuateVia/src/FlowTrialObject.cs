/*
 * Returns a pooled FlowGame item to a neutral state before reuse: full alpha with the fade turned
 * off, no pulse, unit scale, no click listeners and no item. It also empties the text of any
 * legacy TextMesh child, so stale listeners or text cannot carry over into the next trial.
 */
using QuateVia.game;

/// <summary>
/// A trial object in FlowGame.
/// </summary>
public class FlowTrialObject : TrialObject
{
    /// <summary>
    /// Resets the state of the trial object.
    /// </summary>
	public override void ResetTrialObject()
	{
		ItemFadeOut fadeOut = GetComponent<ItemFadeOut>();
		if (fadeOut != null)
		{
			fadeOut.SetAlpha(1f);
			fadeOut.enabled = false;
		}

        // Make sure that doesn't have animations or click event listeners
		gameObject.StopPulseAnimation();
		transform.localScale = UnityEngine.Vector3.one;
		// Without this, the factory's AddEventListener would stack listeners on a reused object.
		gameObject.RemoveEventListeners<MouseClickedEvent>();
		Item = null;

        // Enable the item text renderer and remove the text value
		var textMesh = GetComponentInChildren<UnityEngine.TextMesh>();
		if (textMesh != null)
		{
			var comp = textMesh.GetComponent<UnityEngine.Renderer>();
			comp.enabled = true;
			textMesh.text = string.Empty;
		}

		base.ResetTrialObject();
	}
}
