/*
 * Resets a trial item after a delay by attaching this component to it and running a coroutine that
 * calls the factory's reset, or the item's own reset when there is no factory. Deactivated items
 * are skipped. Items inactive in the hierarchy are reset at once, since Unity cannot start
 * coroutines on them. A new request cancels any pending reset, so only the latest delay applies,
 * and IsResetting stays true while a reset is pending.
 */
using System.Collections;
using QuateVia.adaptation;
using UnityEngine;

[RequireComponent(typeof(BaseTrialObject))]
public class DelayedTrialItemResetter : MonoBehaviour
{
    BaseTrialObject trialObject;
    bool _isResetting = false;
    public bool IsResetting { get { return _isResetting; } }
    public BaseItemFactory factory;
    private void Awake()
    {
        trialObject = GetComponent<BaseTrialObject>();
    }
    public static void AddDelayedResetToTarget(GameObject target, BaseItemFactory factory, float delay)
    {
        BaseTrialObject trialObject = target.GetComponent<BaseTrialObject>();
        if (trialObject.ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            return;
        if (!trialObject.gameObject.activeInHierarchy)
        {
            Debug.LogWarning("Item " + target.name + " is disabled, resetting immediately");
            if (factory != null)
            {
                factory.ResetItemObject(trialObject);
            }
            else
            {
                if (trialObject != null)
                {
                    trialObject.ResetTrialObject();
                }
            }
            return;
        }

        DelayedTrialItemResetter trialResetter = target.AddOrGetComponent<DelayedTrialItemResetter>();
        trialResetter.factory = factory;
        // Cancelling first keeps a single pending reset per item.
        trialResetter.StopDelayedReset();
        trialResetter.resetRoutine = trialResetter.StartCoroutine(trialResetter.DoDelayedReset(delay));
    }

    Coroutine resetRoutine = null;
    public void StopDelayedReset()
    {
        if (resetRoutine != null)
        {
            StopCoroutine(resetRoutine);
            resetRoutine = null;
        }
        _isResetting = false;
    }

    public IEnumerator DoDelayedReset(float delay = 0)
    {
        _isResetting = true;
        // A delay of zero or less resets in the same frame the coroutine starts.
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        if (factory != null)
        {
            factory.ResetItemObject(this.trialObject);
        }
        else
        {
            BaseTrialObject trialObject = this.GetComponent<BaseTrialObject>();
            if (trialObject != null)
            {
                trialObject.ResetTrialObject();
            }
        }
        _isResetting = false;
    }
}
