/*
 * Waits until a PlayableDirector's time passes a threshold, then dresses the NPC avatar in the
 * prefab registered under itemId, once per component instance.
 */
using QuateVia.game;
using QuateVia.adventuremap.conversation;
using QuateVia.avatar.items;
using UnityEngine;
using UnityEngine.Playables;

namespace QuateVia.avatar
{
    public class NPCAvatarItemChanger : MonoBehaviour
    {
        public NPCAvatar avatar;
        public PlayableDirector director;

        public float time = 5.0f;
        public int itemId = -960234895;

        /// <summary>
        /// Set before the swap, so the item changes only once even if the timeline is rewound.
        /// </summary>
        private bool changed = false;


        void Update()
        {
            if(director.time > time && !changed)
            {
                changed = true;
                ChangeItem(itemId);
            }
        }

        public void ChangeItem(int itemId)
        {
            GameObject itemPrefab = WearableItems.Instance.GetPrefab(itemId);
            WearableItem desc = itemPrefab.GetComponent<WearableItem>();

            avatar.WearItem(itemPrefab, false, true); //wear the new item on the body (replace old)

            // Rendering for the avatar's conversation camera is set up again after the item
            // change.
            avatar.GetComponentInChildren<ConversationCamera>().SetupRenderering(avatar.gameObject);
        }
    }
}
