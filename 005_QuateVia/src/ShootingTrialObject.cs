/*
 * Returns a plate-borne answer object to a blank state: plate hidden and level, text cleared at
 * full alpha, clicks off, and then the base reset.
 */
using UnityEngine;
using UnityEngine.Events;
using QuateVia.adaptation;

[RequireComponent(typeof(RotatingItem))]
public class ShootingTrialObject : TrialObject
{
    public RotatingItem rotatingItem;

    public override void ResetTrialObject()
    {
        rotatingItem.ResetRotation();

        if(text != null)
        {
            text.alpha = 1f;
            text.text = string.Empty;
        }

        gameObject.SetClickable(false);

        base.ResetTrialObject();
    }

    private void Reset(ShootingTrialObject trialObject)
    {
        trialObject.ResetTrialObject();
    }
}
