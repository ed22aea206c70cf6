/*
 * ItemFactory variant whose active list starts with objects assigned in the inspector; a trial's
 * items are handed to those objects in order instead of making new ones.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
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

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<MouseClickedEvent> clickListener)
    {
        // No objects are made: the objects already in play take the trial's items in order, and
        // items beyond their count are left without an object.
        var objects = new List<BaseTrialObject>();
        for (int i = 0; i < activeTrial.Items.Count && i < activeTrialObjects.Count; i++)
        {
            activeTrialObjects[i].Item = activeTrial.Items[i];
            objects.Add(activeTrialObjects[i]);
        }
        return objects;
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        // The first object in play that holds no item takes this one; null when none is free.
        BaseTrialObject trialObject = activeTrialObjects.Find(o => o.Item == null);
        if (trialObject != null)
        {
            trialObject.Item = item;
        }
        return trialObject;
    }
}
