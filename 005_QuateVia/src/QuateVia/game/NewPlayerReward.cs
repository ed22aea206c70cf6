/*
 * Carries a new player's starting coin count and a treasure chest prefab name, both set by the
 * constructor.
 */
namespace QuateVia.game
{

    public struct NewPlayerReward
    {
        public int initialCoins;
        public string initialTreasureChestPrefab;

        public NewPlayerReward(int coins, string treasureChestPrefab)
        {
            initialCoins = coins;
            initialTreasureChestPrefab = treasureChestPrefab;
        }
    }
}
