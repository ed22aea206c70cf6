/*
 * A word tile that forwards clicks to SentencePanel.ToggleObject for its trial object. Init must
 * run before any click and before Holder is set to null, because it supplies the panel and the
 * items holder.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia.sound;

namespace QuateVia.ingame.sentenceforming
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DraggableText : Selectable, IPointerClickHandler
    {
        private bool _inPlace;

        private RectTransform rectTrans;
        private WordPosition _holder;
        [SerializeField] private SentenceTrialObject trialObject;

        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite placedSprite;
        private RectTransform itemsHolder { get; set; }
        private Camera itemsCam { get; set; }
        public SentencePanel sentencePanelScript { get; set; }
        /// <summary>
        /// True gives the tile the placed sprite and a normal-colour alpha of 0 (0 when disabled);
        /// false gives the normal sprite and alpha 1 (0.5 when disabled). The sprite is left alone
        /// when both sprites are the same.
        /// </summary>
        public bool InPlace
        {
            get { return _inPlace; }
            set
            {
                _inPlace = value;
                if (normalSprite != placedSprite)
                {
                    image.sprite = value ? placedSprite : normalSprite;
                }
                SwitchColorAlpha(value ? 0 : 1);
            }
        }

        public WordPosition Holder
        {
            get { return _holder; }
            // Only null moves the tile, sending it back under the items holder without keeping its
            // world position; assigning a holder does not reparent the tile here.
            set
            {
                _holder = value;
                if (_holder == null)
                {
                    rectTrans.SetParent(itemsHolder, false);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            rectTrans = (RectTransform)transform;
        }

        public void Init(SentencePanel sentencePanel, RectTransform itemsHolder, Camera cam)
        {
            sentencePanelScript = sentencePanel;
            this.itemsHolder = itemsHolder;
            itemsCam = cam;
        }

        public void SwitchColorAlpha(float alpha) 
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back as a whole for
            // the change to take effect.
            ColorBlock cb = colors;
            Color c = cb.normalColor;
            c.a = alpha;
            cb.normalColor = c;
            c = cb.disabledColor;

            // This multiplication halves the alpha value when the item is disabled
            c.a = alpha * 0.5f;
            cb.disabledColor = c;
            colors = cb;
        }

        public void SetNormalColor(Color color)
        {
            ColorBlock cb = colors;
            cb.normalColor = color;
            colors = cb;
        }

        internal void ResetPos()
        {
            // SetParent is called without the flag, so the tile keeps its world position when it
            // goes back under the items holder.
            rectTrans.SetParent(itemsHolder);
            InPlace = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Ignores the click that ends a drag and clicks on a tile that is not interactable.
            if (!eventData.dragging && IsInteractable())
            {
                SoundEngine.Instance.PlayClickEffect();
                sentencePanelScript.ToggleObject(trialObject);
            }
        }
    }
}
