/*
 * Shows a quest completion banner through a single static instance that registers itself in Awake
 * and clears itself in OnDestroy. OpenBannerPopup opens the existing banner at once, or loads the
 * banner prefab asynchronously and opens it when loading completes, so in that case the call
 * returns before the banner appears.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// A type of banner for quest completion that slides on, then slides out.
    /// </summary>
    public class QuestCompletionBanner : AnimatedBannerPopup
    {
        private static QuestCompletionBanner _instance;

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _instance = null;
        }
        
        /// <summary>
        /// Open the banner popup.
        /// Loads the prefab in case it doesn't exist yet.
        /// </summary>
        public static void OpenBannerPopup(float bannerDelay, DefaultDelegate onBannerClosedListener = null)
        {
            if (_instance == null)
            {
                // loading the prefab instead
                var op = Resources.LoadAsync<GameObject>("QuestCompletionBanner");
                op.completed += (prefab) =>
                {
                    if (_instance != null)
                    {
                        _instance.Open(bannerDelay, onBannerClosedListener);
                        return;
                    }
                    // When the prefab is active, instantiating it runs Awake, which sets
                    // _instance; the banner is opened only if the object exists and an instance
                    // registered.
                    var bannerObj = GameObject.Instantiate(((ResourceRequest)prefab).asset as GameObject);
                    if (bannerObj == null || _instance == null)
                    {
                        Debug.LogError("Failed to load quest completion banner!");
                        return;
                    }
                    bannerObj.SetActive(false);
                    _instance.Open(bannerDelay, onBannerClosedListener);
                };
                
                return;
            }
            _instance.Open(bannerDelay, onBannerClosedListener);
        }
    }
}
