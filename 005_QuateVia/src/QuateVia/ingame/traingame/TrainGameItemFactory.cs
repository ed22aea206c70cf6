/*
 * Builds train carts from a pool. A deactivated cart is reused when one exists; otherwise a new
 * one is instantiated from the short or long prefab set chosen by UseShortTrainCarts, cycling
 * through the variants. Each returned cart is activated, bound to its item, placed on the in-game
 * layer and tagged.
 */
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame.traingame
{
    public class TrainGameItemFactory : SimpleItemFactory
    {
        public bool UseShortTrainCarts { get; set; }

        [Header("TrainGameItemFactory")]
        [SerializeField]
        private GameObject[] cartPrefabsLong;
        [SerializeField]
        private GameObject[] cartPrefabsShort;

        private int variantCounter;

        protected override void Awake()
        {
            base.Awake();

            // Random start index within the long set's length, then advanced by one per new cart
            // and taken modulo the active set's length; e.g. 3 prefabs starting at 2 give 2, 0, 1.
            variantCounter = Random.Range(0, cartPrefabsLong.Length);
        }

        /// <summary>
        /// Width of the first prefab in the active set; all carts are spaced by this value, so
        /// variants are treated as equally wide.
        /// </summary>
        public float GetCurrentCartLength()
        {
            if (UseShortTrainCarts)
            {
                return cartPrefabsShort[0].GetBounds(true).size.x;
            }

            return cartPrefabsLong[0].GetBounds(true).size.x;
        }

        public override BaseTrialObject CreateItem(TrialItem item)
        {
            BaseTrialObject trialItem = null;
            for (int i = 0; i < trialItemPool.Count; ++i)
            {
                // Reused carts are not checked for size, which is why the game clears the pool
                // when it switches cart size.
                if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
                {
                    trialItem = trialItemPool[i];

                    ResetItemObject(trialItem);
                    if (item != null && item.canClick)
                    {
                        trialItem.gameObject.SetClickable(true);
                    }
                    break;
                }
            }

            var prefabs = UseShortTrainCarts ? cartPrefabsShort : cartPrefabsLong;

            // New instances are added to the pool, so they can be reused once they are
            // deactivated.
            if (trialItem == null)
            {
                trialItem = Instantiate(prefabs[(variantCounter++ % prefabs.Length)]).GetComponent<TrainTrialObject>();
                trialItemPool.Add(trialItem);
                ResetItemObject(trialItem);
            }

            trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            SetTrialItemParent(trialItem.transform);

            if (item != null)
            {
                trialItem.name = "TrainCart " + item.name;
                trialItem.Item = item;
            }

            trialItem.gameObject.SetObjectLayer(ObjectLayer.INGAME_ITEMS_LAYER);
            trialItem.gameObject.AddOrGetComponent<WispTarget>();

            if (item != null && item.itemType != ItemType.TEXT && !string.IsNullOrEmpty(item.RichText))
            {
                SetText(trialItem.gameObject, item.RichText, OverrideFont);
            }

            trialItem.tag = GameObjectType.INGAME.tag;

            return trialItem;
        }
    }
}
