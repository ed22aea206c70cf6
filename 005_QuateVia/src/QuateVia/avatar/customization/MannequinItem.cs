/*
 * Links one wearable preview slot to a MannequinAvatar. Just before its ItemSnapshot renders, the
 * mannequin is stripped, dressed in this slot's items, given optional head, ears and brows, and
 * recoloured; just after the render, RestoreFace is called. Every render starts from
 * UnwearEverything, so nothing from an earlier render stays on the mannequin.
 */
using System.Collections.Generic;
using QuateVia.avatar.items;
using UnityEngine;

namespace QuateVia.avatar.customization
{
    [RequireComponent(typeof(ItemSnapshot))]
    public class MannequinItem : MonoBehaviour
    {
        [SerializeField] private MannequinAvatar mannequinAvatar;

        public List<WearableItem> itemsToWear = new List<WearableItem>();

        [Space]
        [SerializeField] private bool overrideFacialFeatures;

        [SerializeField] private HeadModel headModel;
        [SerializeField] private EarModel earModel;
        [SerializeField] private EyeBrowModel eyeBrowModel;

        private ItemSnapshot snapshot;

        void Awake()
        {
            snapshot = GetComponent<ItemSnapshot>();
            snapshot.onRenderSnapshot = OnRenderSnapshot;
            // ItemSnapshot invokes this right after RenderItem has finished.
            snapshot.onRenderSnapshotFinished = mannequinAvatar.RestoreFace;
        }

        void OnDestroy()
        {
            if (snapshot != null)
            {
                snapshot.onRenderSnapshot = null;
            }
        }

        void OnRenderSnapshot()
        {
            mannequinAvatar.UnwearEverything();

            if (itemsToWear.Count > 0)
            {
                // wear target item
                foreach (var item in itemsToWear)
                {
                    mannequinAvatar.WearItem(item.gameObject, false, false);
                }
            }

            if (overrideFacialFeatures)
            {
                var customization = mannequinAvatar.GetCustomization();

                // The enum values are cast to int for the customization calls.
                customization.ActivateHead((int) headModel);
                customization.ActivateEars((int) earModel);
                customization.ActivateBrows((int) eyeBrowModel);
            }

            mannequinAvatar.UpdateColors(true);
            // The mannequin's layer is reapplied to all its children, including the items just
            // worn, so the layer-filtered snapshot camera draws them.
            mannequinAvatar.gameObject.SetLayerRecursively(mannequinAvatar.gameObject.layer);
        }
    }
}
