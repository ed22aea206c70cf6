/*
 * Base for strategies that hide trial items on pause and restore them on resume.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseItemPauseDisabler : MonoBehaviour
{
    public abstract void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible);
}
