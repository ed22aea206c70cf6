/*
 * Gives a non-player avatar its customization source before base setup runs: an assigned
 * NPCAvatarSettings, else one already on the same object, else a newly added one. After base.Awake
 * it reads the model instance's Animator and, when disableAnimatorEvents is set, stops it from
 * firing animation events.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class NPCAvatar: BaseAvatar
    {
        public bool disableAnimatorEvents = true;

        [Header("NPC Avatar")]
        public NPCAvatarSettings npcAvatarSettings;

        protected override void Awake()
        {
            if(npcAvatarSettings == null)
            {
                npcAvatarSettings = GetComponent<NPCAvatarSettings>();
                if (npcAvatarSettings == null)
                {
                    npcAvatarSettings = this.gameObject.AddComponent<NPCAvatarSettings>();
                }
            }
            avatarCustomization = npcAvatarSettings;

            base.Awake();

            Animator anim = this.ModelInstance.GetComponent<Animator>();
            if (anim != null && disableAnimatorEvents)
            {
                anim.fireEvents = false;
            }
        }
    }
}
