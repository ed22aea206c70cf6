/*
 * Treasure chest stop that grants its reward once, either cards or money, with Random picking
 * cards 60% of the time. Opening marks the chest as opened, turns it into a carved navigation
 * obstacle and disables clicking. The opened flag is saved as one byte, and loading it restores
 * the opened look without granting the reward again.
 */
using System;
using UnityEngine;
using QuateVia.treasure;
using Random = UnityEngine.Random;

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
    public class MapTreasureNode : MapNodeState, IPathBlockingObject
    {
        [Header("Treasure Node")]
        [SerializeField]
        TreasureChest treasureScript;
        bool isOpened;
        [SerializeField]
        TreasureType treasureType;
        [SerializeField]
        int moneyAmountMin = 50;
        [SerializeField]
        int moneyAmountMax = 200;
        
        public override NodeType Type { get { return NodeType.TreasureNode; } }

        public void OpenTreasure() {
            // Opening happens at most once, and the saved flag keeps it that way across sessions.
            if (isOpened)
            {
                return;
            }
            if (AdventureMapLevelSelector.HasInstance)
            {
                TreasureType type = treasureType;
                if (type == TreasureType.Random)
                {
                        // Example: a random value of 0.42 gives cards, and 0.75 gives money.
                        type = Random.value < .6f ? TreasureType.Cards : TreasureType.Money;
                }
                switch (type)
                {
                    case TreasureType.Cards:
                        treasureScript.GiveCards();
                        break;
                    case TreasureType.Money:
                        GiveMoney();
                        break;
                    default:
                        break;
                }
            }
            else
            {
				//HACK: The code used to open the chests is embedded in treasureScript/TreasureChest.
				//This is the simplest way to open the chest here without the level selector.
				treasureScript.animator.CrossFade("Open", 0); 
				// Without a level selector, only the opening animation plays and the fluff is
				// hidden; no reward is given, but the chest still counts as opened.
				treasureScript.GetFluff().SetActive(false);
            }
            isOpened = true;
            SetOpenedObstacle();
        }

        void GiveMoney() {
            treasureScript.OpenChest();
            // Unity's integer Random.Range leaves out the maximum, so the defaults draw 50 to 199
            // before conversion by ConvertCardPrice.
            int moneyAmount = ShopContents.ConvertCardPrice(Random.Range(moneyAmountMin, moneyAmountMax), null, CardPriceCategory.TRASH);
            Debug.Log("Giving money from treasure chest: " + moneyAmount);
            var gemSpawner = GetComponent<GemSpawner>();
            // With no GemSpawner on this object, the amount is only logged.
            if (gemSpawner != null)
            {
                gemSpawner.SpawnRewardGems(moneyAmount);
            }
        }

        public override bool PostponeLevelCreation()
        {
            // An opened chest postpones level creation.
            return isOpened;
        }

        void SetOpenedObstacle()
        {
            // The component is used without a null check, so the chest must carry a
            // NavMeshObstacle.
            var navMeshObstacle = GetComponent<UnityEngine.AI.NavMeshObstacle>();
            navMeshObstacle.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
            navMeshObstacle.size = new Vector3(2.0f, 2.1f, 2.5f);
            navMeshObstacle.center = new Vector3(0, 0.9f, 0.3f);
            navMeshObstacle.carving = true;
            var clicker = GetComponent<MapObjectClickable>();
            if (clicker != null)
            {
                clicker.enabled = false;
            }
        }

        public void UnblockPath() {}

        public bool BlocksPathUntilActivated() {
            return false;
        }

        public override byte[] SerializeBytes() {
            return new[] { isOpened ? (byte)1 : (byte)0 };
        }

        /// <summary>
        /// Expects at least one byte; the opened state is restored straight to the final animation,
        /// without running the reward code.
        /// </summary>
        public override void DeserializeBytes(byte[] bytes) {
            isOpened = bytes[0] == 1;
            if (isOpened)
            {
                treasureScript.animator.Play("Opened");
                treasureScript.GetFluff().SetActive(false);
                SetOpenedObstacle();
            }
		}

        enum TreasureType
        {
            /// <summary>
            /// Random is resolved again on each open, so an unopened chest has no fixed reward.
            /// </summary>
            Random = -1,
            Cards = 0,
            Money = 1,
        }

    }
}
