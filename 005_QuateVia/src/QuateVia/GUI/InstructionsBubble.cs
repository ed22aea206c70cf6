/*
 * Shows instruction text in a bubble that closes on the next click anywhere, then calls listener
 * to report that it was dismissed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace QuateVia.GUI
{
    public class InstructionsBubble : MonoBehaviour
    {
        public DefaultDelegate listener;
        public TextMeshProUGUI textObject;

        [SerializeField] private Button nextButton;

        public bool ShowButton
        {
            get
            {
                if (nextButton == null) return false;
                return nextButton.interactable;
            }
            set { if (nextButton != null) nextButton.interactable = value; }
        }

        public string text
        {
            get { return textObject.text; }
            set { textObject.text = value; }
        }

        public void Start()
        {

        }

        public void Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                // When a next button is present but not interactable, clicks are ignored. When no
                // button is assigned, any click dismisses the bubble.
                if (nextButton && !ShowButton) return; // Don't allow click overlay if button should be disabled
                // Destroy takes effect at the end of the frame, so the listener still runs while
                // the bubble exists. listener must be set, or the call throws.
                Destroy(gameObject);
                listener();
            }
        }
    }
}
