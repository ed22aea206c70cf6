/*
 * ItemFactory variant whose active list starts with objects assigned in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary> This item factory is mostly used if we set the item parenting to be event based e.g. if you enable/disable the correct child a parent shuffler might be used and enabling the child might have different results to what you expect. </summary>
public partial class DummyItemFactory : ItemFactory
{
    [Header("DummyItemFactory")]
    [Tooltip("This list contains the initial trial objects in a trial. This value is useful if the trial objects are persistent and we want them to stay in active trial pool.")]
    public List<BaseTrialObject> initialActiveTrialObjects = new List<BaseTrialObject>();

    void Start()
    {
        // Runs after ItemFactory.Awake has created activeTrialObjects; AddRange does not check for
        // duplicates.
        activeTrialObjects.AddRange(initialActiveTrialObjects);
    }
}
