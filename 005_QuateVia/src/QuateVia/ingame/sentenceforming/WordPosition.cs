/*
 * One slot in the sentence line, holding at most one word tile and tracking whether it is free,
 * used or predetermined. Assigning CurrentText first releases any old tile. It then either parents
 * the new tile here and links tile and slot both ways, or marks the slot free and restores its
 * placeholder image.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{

    public class WordPosition : MonoBehaviour
    {
        public enum WordPositionStatus
        {
            Free,
            Used,
            Predetermined
        };

        public WordPositionStatus status = WordPositionStatus.Free;


        [SerializeField]
        private Image tempHolderImage;

        private SentenceTrialObject _currentText;
        private bool showImage;

        public SentenceTrialObject CurrentText
        {
            get
            {
                return _currentText;
            }
            set
            {
                // The old tile's Holder link is cleared and its position reset before anything
                // else, so a tile never points at a slot that has let it go.
                if (_currentText != null)
                {
                    _currentText.draggableText.Holder = null;
                    // Needed to have correctly positioned clone elements
                    _currentText.draggableText.ResetPos();
                    _currentText = null;
                }
                if (value != null)
                {
                    value.transform.SetParent(transform);
                    status = WordPositionStatus.Used;
                    tempHolderImage.gameObject.SetActive(false);
                    value.draggableText.Holder = this;
                    value.draggableText.InPlace = true;
                    _currentText = value;
                }
                else
                {
                    status = WordPositionStatus.Free;
                    // The placeholder comes back only if its Image was enabled at Awake.
                    tempHolderImage.gameObject.SetActive(showImage);
                }
            }
        }

        private void Awake()
        {
            showImage = tempHolderImage.enabled;
        }

    }
}
