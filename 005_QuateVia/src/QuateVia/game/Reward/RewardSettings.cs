/*
 * Holds the reward and level-summary settings with their default values, such as a coin multiplier
 * of 1, 5 coins at level end and at most 3 stars per level.
 */
namespace QuateVia.game.Reward
{
    /// <summary>
    /// The public fields can be changed from anywhere. levelSummary, showFireworksReward,
    /// hideLevelSummaryDetails and separatePassedAndFailedRewards have internal setters, so outside
    /// this assembly they can only be read, and they keep their default values unless set inside
    /// it.
    /// </summary>
    public class RewardSettings
    {
        /// <summary>
        /// Reward over time amount multiplier.
        /// </summary>
        public float rewardCoinMultiplier = 1f;
        
        /// <summary>
        /// Amount of coins awarded at the end of the level.
        /// </summary>
        public int constantCoinsRewardAmount = 5;
        
        /// <summary>
        /// Are rewards shown on the Sticker book or not.
        /// </summary>
        public bool useStickerBook = true;

        /// <summary>
        /// Reward type used in games that use defulat reward screen.
        /// </summary>
        public RewardType defaultReward = RewardType.None;
        

        /// <summary>
        /// Level summary show mode.
        /// </summary>
        public LevelSummaryType levelSummary { get; internal set; }
        
        /// <summary>
        /// Maximum amount of stars to win from levels.
        /// </summary>
        public int maxStarsForLevel = 3;


        /// <summary>
        /// Show fireworks on rewards or not.
        /// </summary>
        public bool showFireworksReward { get; internal set; }

        /// <summary>
        /// Hide percent from stars.
        /// </summary>
        public bool hideLevelSummaryPercent;
        
        /// <summary>
        /// Hide detailed level summary.
        /// </summary>
        public bool hideLevelSummaryDetails { get; internal set; }

        /// <summary>
        /// Separate passed and failed levels in the Log Viewer level summary on/off
        /// </summary>
        public bool separatePassedAndFailedRewards { get; internal set; }
    }
}
