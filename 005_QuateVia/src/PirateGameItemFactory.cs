/*
 * Lays out and recycles the balloons that carry trial items. GenerateTrial picks targets before
 * distractors up to maxBalloonLimit, shuffles them and passes them to InitializeBalloons, which
 * spreads slots across the terrain camera's view at cloud height. A balloon already visible near a
 * slot is relabelled in place. Otherwise CreateItemBalloon takes a deactivated, idle balloon from
 * trialItemPool or instantiates the prefab, and the new balloon rises into place. Visible balloons
 * left without a slot fly off to the sides.
 */
using QuateVia;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.adaptation;
using QuateVia.ingame;
using TMPro;

public class PirateGameItemFactory : ItemFactory
{
    /// <summary>
    /// Upper bound on balloons per trial. PirateGame.Start overwrites this default with the level's
    /// maxItemsOnScreen.
    /// </summary>
    public int maxBalloonLimit = 8;

    public PirateGame module;
    public Camera terrainCamera;
    public Transform cloudLevel;

    /// <summary>
    /// Collects balloons from both the active list and the pool that are not DEACTIVATED and not
    /// rising, fleeing or dropping. Hit balloons can still be included, so callers check isHit
    /// themselves.
    /// </summary>
    public List<HotAirBalloon> VisibleBalloons
    {
        get
        {
            List<HotAirBalloon> balloons = new List<HotAirBalloon>();

            List<List<BaseTrialObject>> trialObjectLists = new List<List<BaseTrialObject>>();
            trialObjectLists.Add(activeTrialObjects);
            trialObjectLists.Add(trialItemPool);

            foreach (var itemList in trialObjectLists) {
                foreach (var trialObject in itemList) {
                    if (trialObject.ItemState != BaseTrialObject.TrialItemState.DEACTIVATED) {
                        HotAirBalloon balloon = trialObject.GetComponent<HotAirBalloon>();
                        if (!balloon.IsRising && !balloon.IsFleeing && !balloon.IsDropping) {
                            balloons.Add(balloon);
                        }
                    }
                }
            }

            return balloons;
        }
    }

    internal List<BaseTrialObject> InitializeBalloons(int balloonCount, GameEventListener<MouseClickedEvent> clickListener = null)
    {
        // Builds a list of balloonCount null items, which gives balloons with empty text.
        var list = new List<TrialItem>(new TrialItem[balloonCount]);
        return InitializeBalloons(list, clickListener);
    }

    internal List<BaseTrialObject> InitializeBalloons(IList<TrialItem> selectedTrialItems, GameEventListener<MouseClickedEvent> clickListener = null)
    {
        if (selectedTrialItems.Count > maxBalloonLimit) {
            Debug.LogError(string.Format("Maximum balloon count exceeded: {0} > {1}", selectedTrialItems.Count, maxBalloonLimit));
        }

        int levelIntendedItemCount = module.adaptation.levelSettings.adaptationSettings.maxItems * module.adaptation.levelSettings.adaptationSettings.itemCountMultiplier;
        // Slot count is the level's maxItems times itemCountMultiplier, rounded up to even and
        // capped by maxBalloonLimit. For example, maxItems 3 with multiplier 1 gives 4 slots, and
        // maxItems 5 gives 6 under a cap of 8. The clamp below drops items beyond the slot count.
        int balloonCount = Mathf.Min(maxBalloonLimit, levelIntendedItemCount + (levelIntendedItemCount % 2 == 0 ? 0 : 1)); // Keep balloon count an even number.

        int itemCount = Mathf.Clamp(selectedTrialItems.Count, 0, balloonCount);

        List<HotAirBalloon> balloons = VisibleBalloons;

        List<BaseTrialObject> updatedBallons = new List<BaseTrialObject>();
        List<TextMeshPro> normalizables = new List<TextMeshPro>();

        if (itemCount > 0) {
            // Slots lie at the cloud level's depth along the camera's view direction. Clamping the
            // aspect to 1.0–1.4 bounds how far the spread widens with screen shape.
            float distanceFromCamera = Vector3.Project(cloudLevel.position - terrainCamera.transform.position, terrainCamera.transform.forward).magnitude;
            float adjustedAspect = Mathf.Clamp(terrainCamera.aspect, 1.0f, 1.4f);

            // The clamped horizontal view angle is split into balloonCount + 1 steps, and slots
            // alternate left and right of centre, widening outwards. With a 60° fov, aspect 1.4
            // and 4 slots, a step is 16.8°, so i = 0..3 sit at -8.4°, +8.4°, -25.2° and +25.2°. A
            // negative angle makes RotateTowards turn away from the camera's right, which is to
            // the left.
            float anglePerBalloon = (terrainCamera.fieldOfView * adjustedAspect) / (balloonCount + 1) * Mathf.Deg2Rad;
            for (int i = 0; i < itemCount; i++) {
                TrialItem item = selectedTrialItems[i];
                float yAngle = anglePerBalloon * (i / 2 + 0.5f) * (i % 2 == 0 ? -1 : 1);

                Vector3 balloonLocation = Vector3.RotateTowards(terrainCamera.transform.forward, terrainCamera.transform.right, yAngle, 0) * distanceFromCamera;
                balloonLocation += terrainCamera.transform.position;
                // Heights alternate in pairs around cloud level + 4.5: i = 0 is 2.5 higher, i = 1
                // and 2 are 2.0 lower, and i = 3 and 4 are higher again.
                balloonLocation.y = cloudLevel.position.y + 4.5f + (((i + 1) / 2) % 2 == 0 ? 2.5f : -2.0f);

                HotAirBalloon selectedBalloon = null;
                for (int j = 0; j < balloons.Count; j++) {
                    HotAirBalloon balloon = balloons[j];
                    // An unhit, idle balloon within 0.05 units of the slot is reused and only
                    // relabelled. It is removed from the list so the fleeing pass below leaves it
                    // in place.
                    if (!balloon.isHit && !balloon.IsFleeing && !balloon.IsRising && Vector3.Distance(balloon.transform.position, balloonLocation) < 50.0f / 1000f) {
                        balloons.RemoveAt(j);
                        balloon.GetComponent<TrialObject>().ItemState = BaseTrialObject.TrialItemState.DISABLED;
                        balloon.SetText(item.RichText);
                        selectedBalloon = balloon;
                        break;
                    }
                }
                if (selectedBalloon == null) {
                    selectedBalloon = CreateItemBalloon(item, balloonLocation, clickListener);
                    // If the created balloon was in the visible list, it is taken out so the
                    // fleeing pass below does not send it away.
                    for (int j = 0; j < balloons.Count; j++) {
                        if (selectedBalloon == balloons[j]) {
                            balloons.RemoveAt(j);
                            break;
                        }
                    }
                    // Passes a random 2–2.5 to the rising animation when no trial is active, and
                    // 0.2 during trials.
                    selectedBalloon.StartRisingAnimation(module.activeTrial == null ? RandRange.RandFloat(2.0f, 2.5f) : 0.2f);
                }
                else {
                    selectedBalloon.Item = item;
                }

                updatedBallons.Add(selectedBalloon.GetComponent<TrialObject>());
                SetTrialItemParent(selectedBalloon.transform, true);
                normalizables.Add(selectedBalloon.tmp);
            }
        }

        // Every visible balloon not given a slot flees toward its own side, unless it is already
        // fleeing or dropping. It is also detached from the trial item parent.
        for (int i = balloons.Count - 1; i >= 0; i--) {
            HotAirBalloon balloon = balloons[i];
            if (!balloon.IsFleeing && !balloon.IsDropping) {
                balloon.StartFleeingAnimation(balloon.transform.position.x < 0 ? HotAirBalloon.Direction.LEFT : HotAirBalloon.Direction.RIGHT);
            }
            balloons.RemoveAt(i);
            SetTrialItemParent(balloon.transform, false);
        }

       

        // Text sizes are normalised together across all balloons of this layout.
        ItemTextResizer.NormalizeTextSize(normalizables);

        return updatedBallons;
    }

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<MouseClickedEvent> clickListener)
    {
        ResetTrialItems();

        List<TrialItem> distractors = activeTrial.GetDistractors();
        
        List<TrialItem> targets = activeTrial.GetTargets();

        List<TrialItem> balloonItems = new List<TrialItem>(maxBalloonLimit);

        // Targets are added before distractors, so when maxBalloonLimit is reached the distractors
        // are cut first. The flag carries the break out of the outer loop, and shuffling
        // afterwards mixes targets among the slots.
        foreach(var entry in new List<TrialItem>[]{ targets, distractors}) {            
            bool maxBalloonLimitReached = false;
            foreach (var item in entry) {
                if (balloonItems.Count >= maxBalloonLimit) {
                    maxBalloonLimitReached = true;
                    Debug.LogWarning(string.Format("Unable to create all the {0} + {1} items, since the maximum count limit is {2} items", targets.Count, distractors.Count, maxBalloonLimit));
                    break;
                }

                balloonItems.Add(item);
            }
            if (maxBalloonLimitReached) {
                break;
            }
        }

        CollectionExtensions.Shuffle(balloonItems);

        return InitializeBalloons(balloonItems, clickListener);
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        // The balloon is created at the origin with no click listener.
        Vector3 location = Vector3.zero;

        HotAirBalloon balloon = CreateItemBalloon(item, location, null);

        return balloon == null ? null : balloon.GetComponent<TrialObject>();
    }

    public HotAirBalloon CreateItemBalloon(TrialItem item, Vector3 position, GameEventListener<MouseClickedEvent> clickListener, bool showText = true)
    {
        HotAirBalloon balloon = null;

        // A pooled balloon is reused only when it is DEACTIVATED and idle, and it is reset to
        // DISABLED and unclickable. Otherwise the prefab is instantiated, clickListener is added
        // to that new instance only, and the instance joins the pool.
        for (int i = 0; i < trialItemPool.Count; i++) {
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {

                BaseTrialObject trialObject = trialItemPool[i];

                HotAirBalloon availableBalloon = trialObject.GetComponent<HotAirBalloon>();


                if (!availableBalloon.IsFleeing && !availableBalloon.IsDropping && !availableBalloon.IsRising) {
                    balloon = availableBalloon;
                    ResetItemObject(trialObject);
                    trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
                    trialObject.gameObject.SetClickable(false);
                    break;
                }
            }
        }

        if (balloon == null) {
            var itemInst = Instantiate(itemPrefab) as TrialObject;
            balloon = itemInst.GetComponent<HotAirBalloon>();

            if (clickListener != null) {
                itemInst.gameObject.AddEventListener(clickListener);
            }

            if (balloon != null) {
                ResetItemObject(itemInst);
                itemInst.ItemState = BaseTrialObject.TrialItemState.DISABLED;
                trialItemPool.Add(itemInst);
            }
            else {
                Debug.LogError("Unable to use prefab " + itemPrefab.name + " as a HotAirBalloon");
            }
        }
        SetTrialItemParent(balloon.transform, false);
        balloon.transform.position = position;
        balloon.tag = GameObjectType.INGAME.tag;

        // A balloon that still reports a hit or an animation at this point throws.
        if (balloon.isHit || balloon.IsFleeing || balloon.IsDropping || balloon.IsRising) {
            throw new System.Exception(string.Format("Balloon should be resetted, but for some reason it's not! Fleeing: {0}, hit: {1}, dropping: {2}, rising: {3}", balloon.IsFleeing, balloon.isHit, balloon.IsDropping, balloon.IsRising));
        }

        balloon.Item = item;
        balloon.FadeText(true, 0);

        if (item != null) {
            balloon.SetText(item.RichText);
            SetOverrideFont(balloon.tmp, ItemFactory.OverrideFont);
        }
        else {
            balloon.Text = string.Empty;
        }
        // Returned unparented and unclickable. InitializeBalloons parents it, and clicking is
        // enabled elsewhere.
        balloon.gameObject.SetClickable(false);

        return balloon;
    }
}
