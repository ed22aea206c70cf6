/*
 * Parent panel that passes the previewed avatar and the player being created to every colour
 * chooser beneath it. While enabled, it can also turn the Escape key into a UnityEvent.
 */
using QuateVia.player;
using QuateVia.game;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.avatar.customization
{
    public class ColorChoosers : MonoBehaviour
    {
        [SerializeField] protected PlayerAvatar avatar;
        [SerializeField] private bool useESCHandler = false;
        [SerializeField] private UnityEvent onESCPressedEvent;

        private void Awake()
        {
            // This runs in Awake so the choosers already hold the avatar when their own Start
            // builds the buttons. GetComponentsInChildren skips inactive children by default.
            GetComponentInChildren<LegacySkinColorChooser>(true).avatar = avatar;

            var colorChoosers = GetComponentsInChildren<BaseColorChooser>(true);
            foreach (var choosers in colorChoosers)
            {
                choosers.avatar = avatar;
            }
        }

        void OnEnable()
        {
            if (useESCHandler)
            {
                // The handler is subscribed only while the panel is enabled, and OnDisable removes
                // the same handler.
                GInput.OnEscapePressedEvent += OnEscPressed;
            }
        }

        void OnDisable()
        {
            if (useESCHandler)
            {
                GInput.OnEscapePressedEvent -= OnEscPressed;
            }
        }

        bool OnEscPressed()
        {
            if (useESCHandler)
            {
                if (onESCPressedEvent != null)
                {
                    onESCPressedEvent.Invoke();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// This only sets playerData, which a chooser reads at its next build, either at Start or
        /// on a later enable.
        /// </summary>
        internal void SetPlayer(Player player)
        {
            var colorChoosers = GetComponentsInChildren<BaseColorChooser>();
            foreach (var choosers in colorChoosers)
            {
                choosers.playerData = player;
            }
        }
    }
}
