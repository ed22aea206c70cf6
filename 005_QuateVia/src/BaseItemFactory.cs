/*
 * Contract for a component that builds the objects shown in a trial and tracks which of them are
 * active. It also switches their clickability and moves them between active and pooled parents.
 * ItemFactory supplies the shared implementation.
 */
using QuateVia;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

public abstract class BaseItemFactory : MonoBehaviour
{
    public abstract List<BaseTrialObject> activeTrialObjects { get; protected set; }

    public abstract void ResetTrialItems();
    public abstract IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<MouseClickedEvent> clickListener);
    public abstract BaseTrialObject CreateItem(TrialItem item);
    public abstract void SetTrialItemsClickable(bool value);
    public abstract void ResetItemObject(BaseTrialObject trialObject);
    public abstract void SetTrialItemParent(Transform item, bool activeParent = true, bool worldPositionStays = true);

    public abstract BaseTrialObject ItemPrefab { get; }
}
