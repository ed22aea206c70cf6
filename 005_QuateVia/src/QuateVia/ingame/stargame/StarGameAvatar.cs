/*
 * Plays the avatar's telescope look. It points the eyes at telescopeEnd and sets the look trigger.
 * It then polls the animator every 0.5 seconds until layer 0 is back in Idle and the trigger has
 * been used, and finally frees the eyes. Start finds the EyeFollower and the child Animator, and
 * StarGame drives the dance through avatarAnimator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.avatar;
using UnityEngine.Events;

namespace QuateVia.ingame.stargame
{
    /// <summary>
    /// Animate the avatar within StarGame: avatar looks through the telescope and/or dances on victory.
    /// </summary>
    public class StarGameAvatar : MonoBehaviour
    {
        /// <summary>
        /// Hashed once, then used both to set the trigger and to check whether it is still pending.
        /// </summary>
        private static readonly int AVATAR_LOOK_ANIMATION_ID = Animator.StringToHash("LookThroughTelescope");
        private const string AVATAR_IDLE_STATE_NAME = "Idle";

        // component references
        internal Animator avatarAnimator;
        private EyeFollower avatarEyes;

        // other references
        public Transform telescopeEnd;

        private void Start()
        {
            avatarEyes = gameObject.GetComponent<EyeFollower>();
            avatarAnimator = gameObject.GetComponentInChildren<Animator>();
            if (avatarAnimator == null)
            {
                Debug.LogError("Unable to find Animator instance in object " + this);
            }
        }
       
        /// <summary>
        /// Plays the avatar animation that makes him/she look through a telescope.
        /// </summary>
        public void LookThroughTelescope()
        {
            StartCoroutine(LookThroughTelescopeRoutine());
        }

        /// <summary>
        /// Play the avatar animation
        /// </summary>
        /// <returns></returns>
        private IEnumerator LookThroughTelescopeRoutine()
        {           
            avatarEyes.lookAt = telescopeEnd;               
            avatarAnimator.SetTrigger(AVATAR_LOOK_ANIMATION_ID);

            // Right after SetTrigger the state can still be Idle, so the loop also waits while the
            // trigger is still set.
            var info = avatarAnimator.GetCurrentAnimatorStateInfo(0);

            while ((info.IsName(AVATAR_IDLE_STATE_NAME) == false) ||
                   avatarAnimator.GetBool(AVATAR_LOOK_ANIMATION_ID))
            {
                yield return new WaitForSeconds(0.5f);
                info = avatarAnimator.GetCurrentAnimatorStateInfo(0);
            }

            avatarEyes.lookAt = null;
        }
    }
}
