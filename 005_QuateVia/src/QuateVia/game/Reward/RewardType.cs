/*
 * The reward of a level. ADAPTATION_DEFAULT (a level that sets none) falls back to the game's
 * default reward.
 */
// Level settings, adaptations and games outside QuateVia.game name these types Reward.RewardType
// and Reward.LevelSummaryType.
global using Reward = QuateVia.game.Reward;

namespace QuateVia.game.Reward
{
	public enum RewardType
	{
		ADAPTATION_DEFAULT = 0,
		None = 1,
		Coins = 2,
		ConstantCoins = 3,
		CollectCoins = 4,
		StickerBook = 5,
		Story = 6,
	}
}
