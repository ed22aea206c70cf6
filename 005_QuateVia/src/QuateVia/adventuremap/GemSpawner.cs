/*
 * Hands out a gem reward. When the map's CollectibleRewards exists, it plays a sound and starts
 * the fly-in animation. It always credits the player's coin count. The coin count is read before
 * it is changed, so the counter animation can count up from the old value.
 */
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class GemSpawner : MonoBehaviour
    {
        public Transform spawnTransform;
        public AudioClip spawnSound;
        public float spawnDelay = 0f;
        [SerializeField]
        [Tooltip("If true, gems will fly around the avatar, otherwise around the spawner object.")]
        private bool spawnAroundAvatar;

        /// <summary>
        /// Converts a base of 10 through the shop's LOW price category.
        /// </summary>
        public void GiveGemReward()
        {
            // base reward is 10 gems
            int rewardAmount = ShopContents.ConvertCardPrice(10, null, CardPriceCategory.LOW);

            SpawnRewardGems(rewardAmount);
        }

        public void SpawnRewardGems(int amount)
        {
            int rewardAmount = amount;

            if (AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.collectibleRewards != null)
            {
                if (spawnSound != null)
                {
                    SoundEngine.Instance.Play(spawnSound, 1f);
                }

                // The point the gems land around; they always take off from spawnTransform.
                Vector3 avatarPos = spawnAroundAvatar ? AvatarNavigator.Instance.transform.position : spawnTransform.position;
                if (player.PlayerHandler.CurrentPlayer != null)
                {
                    AdventureMapLevelSelector.Instance.collectibleRewards.SpawnCollectibles(player.PlayerHandler.CurrentPlayer.progress.CoinCount, rewardAmount, spawnTransform.position, avatarPos, spawnDelay);
                }
            }

            // Coins are credited even when there is no map animation to show them.
            if (player.PlayerHandler.CurrentPlayer != null)
            {
                player.PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(rewardAmount);
            }
        }
    }
}
