/*
 * Grants a random number of coins when used. Its category is INVENTORY, so Card.Use only runs it
 * when the card is in the inventory and removes it afterwards.
 */
using UnityEngine;
using UI = UnityEngine.UI;
using QuateVia.player;
using System;

namespace QuateVia.ingame
{
    public class CoinsCard : InventoryCardBehaviour
    {
        public int minCoins = 5;
        public int maxCoins = 100;
        public UnityEngine.AnimationCurve distributionCurve;

        public override bool CanUse()
        {
            return true;
        }

        public override bool Use()
        {
            float rndNum = UnityEngine.Random.value;
            // The curve shapes a uniform random number into a fraction of the range. For example,
            // 0.5 with the defaults gives 5 + 0.5 × 95 = 52.5, which is truncated to 52 and then
            // passed through ShopContents.ConvertCardPrice.
            float resultNum = distributionCurve.Evaluate(rndNum);

            int coins = ShopContents.ConvertCardPrice((int)(minCoins + resultNum * (maxCoins - minCoins)));
            var player = PlayerHandler.CurrentPlayer;
            player.progress.ChangeCoinCount(coins);

            return true;
        }
    }
}
