/*
 * Restores a pooled item object to a blank state before the base reset runs: the scale recorded in
 * Awake comes back, pulsing and event listeners stop, the item is cleared, and any text is emptied
 * and set to full opacity.
 */
using QuateVia.game;
using UnityEngine;

public class SimpleTrialObject : TrialObject
{
    private Vector3 origScale;
    
    protected override void Awake()
    {
        base.Awake();

        origScale = transform.localScale;
    }
    
    public override void ResetTrialObject()
    {
		gameObject.StopPulseAnimation();
		gameObject.transform.localScale = origScale;
		gameObject.RemoveEventListeners();
		
		Item = null;

	    if (text != null)
	    {
		    var textColor = text.color;
		    textColor.a = 1f;
		    text.color = textColor;
		    text.text = string.Empty;
	    }
	    
        base.ResetTrialObject();
    }
}
