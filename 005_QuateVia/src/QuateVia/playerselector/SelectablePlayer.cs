/*
 * A clickable list entry for one player profile that forwards clicks to the PlayerSelector,
 * looking it up when it is unassigned. SetVisible toggles the avatar and the name text as a pair,
 * acting only when the state changes. EnableAnimation freezes the avatar's animator: it first
 * forces one update so the frozen pose is a valid frame, then restores the visibility that
 * SetVisible recorded.
 */
using QuateVia.avatar;
using QuateVia.player;
using TMPro;
using UnityEngine;
using QuateVia.avatar.customization;

namespace QuateVia.playerselector
{
    public class SelectablePlayer : MonoBehaviour
    {
        public RectTransform rectTrans;
        public RectTransform avatarHolder;
        public TextMeshProUGUI playerName;
        public PlayerAvatar playerAvatar;
        public Player PlayerData { get; set; }
        public PlayerSelector playerSelector { get; set; }
        public BaseAvatarExpressions avatarExpressions { get; set; }
        public AvatarExpressions legacyAvatarExpressions { get; set; }

        Animator animator = null;

        private void Awake()
        {
            // The cast throws InvalidCastException if this component sits on an object without a
            // RectTransform, so the entry must be a UI element.
            rectTrans = (RectTransform)transform;
            animator = GetComponentInChildren<Animator>();
        }

        public void OnClick()
        {
            // This is our instance -> select this player!
            if (playerSelector == null)
            {
                // Fallback scene lookup, used only when no selector was assigned before the first
                // click.
                playerSelector = FindObjectOfType<PlayerSelector>();
            }
            playerSelector.PlayerClicked(this);
        }

        /// <summary>
        /// Both flags start true to match the initial shown and animated state; the early
        /// comparisons make repeated calls with the same value do nothing.
        /// </summary>
        bool visible = true;
        bool animEnabled = true;
        internal void SetVisible( bool visible )
        {
            if( this.visible != visible)
            {
                this.visible = visible;
                avatarHolder.gameObject.SetActive( visible );
                playerName.gameObject.SetActive( visible );
            }
        }

        internal void EnableAnimation( bool p )
        {
            if( animEnabled != p)
            {
                // Looked up again in case Awake found no animator. If there is still none,
                // animEnabled stays unchanged, so a later call retries.
                if( animator == null )
                {
                    animator = GetComponentInChildren<Animator>();
                }

                if( animator != null )
                {
                    animEnabled = p;
                    if( !p)
                    {
                        // The holder is forced active so the animator can evaluate its pose, then
                        // restored to the visibility recorded by SetVisible.
                        avatarHolder.gameObject.SetActive(true);
                        if (gameObject.activeInHierarchy)
                        {
                            // Update the animator once before stopping it
                            var cullingMode = animator.cullingMode;
                            // AlwaysAnimate makes the manual 10 ms update apply even when the
                            // animator would otherwise be culled; the original culling mode is put
                            // back right after.
                            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                            var deltaTime = 1f / 100f;
                            animator.Update(deltaTime);
                            animator.cullingMode = cullingMode;
                        }
                        avatarHolder.gameObject.SetActive(visible);
                    }
                    if( p )
                    {
                        animator.speed = 1;
                        
                    } else {
                        // When disabling, the speed is lowered as well as the animator being
                        // turned off; re-enabling restores speed 1.
                        animator.speed = 0.1f;
                    }
                    animator.enabled = p;
                }
            }
        }
    }
}
