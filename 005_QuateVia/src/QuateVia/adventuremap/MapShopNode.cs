/*
 * Shop stop on the adventure map: opening it records a first visit once, hands the shop inventory
 * to ShopScreen and switches to the shop scene, unless the extra-activity limit blocks it. The
 * visited flag is its only saved state, stored as one byte.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapShopNode : MapNodeState, IPathBlockingObject
    {
        [SerializeField]
        ShopInventory shopInventoryPrefab;
        bool shopVisited;

        public override NodeType Type { get { return NodeType.ShopNode; } }

        public override bool PostponeLevelCreation()
        {
            return LimitExtraActivitiesHandler.QueryRestriction();
        }

        public void OpenShop() {
            // When the limit applies, nothing else happens, not even the first-visit record.
            if (LimitExtraActivitiesHandler.HandleRestriction())
            {
                return;
            }
            if (AdventureMapLevelSelector.HasInstance)
            {
                //HACK:default game process, should be decoupled.
                ShopScreen.shopInventory = shopInventoryPrefab;
                if (shopInventoryPrefab == null)
                {
                    Debug.LogWarning("Shop inventory not set for " + gameObject, gameObject);
                    return;
                }
                // Shop progress advances only on the first visit; the flag is set before the scene
                // change call, and SerializeBytes stores it as a single byte.
                if (!shopVisited)
                {
                    Debug.Log("First time visiting " + gameObject.name + ", inventory " + shopInventoryPrefab.name);
                    ShopInventory.AdvanceShopProgress(shopInventoryPrefab.name);
                    shopVisited = true;
                }
                AdventureMapLevelSelector.Instance.SaveAndChangeScene(SceneName.ShopScene, true, true, transform.position);
            }
        }

        public bool BlocksPathUntilActivated() {
            // A revealed shop never blocks the path.
            return false;
        }

        public void UnblockPath() { }
        public override byte[] SerializeBytes() {
            return new[] { shopVisited ? (byte)1 : (byte)0 };
        }

        public override void DeserializeBytes(byte[] bytes) {
            shopVisited = bytes[0] == 1;
        }
    }
}
