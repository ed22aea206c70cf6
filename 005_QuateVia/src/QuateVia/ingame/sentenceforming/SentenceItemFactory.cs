/*
 * Builds word tiles and sentence slots for the sentence panel. Tiles come from the base
 * UIItemFactory; word holders are kept in a pool in which an inactive holder counts as free, and
 * each one is placed under sentenceLayout. Each DEFAULT tile adds one holder. Preview words are
 * placed into an existing holder by child index, and ResetWordHolders empties every holder and
 * returns it to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.adaptation;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceItemFactory : UIItemFactory
    {
        [Header("SentenceItemFactory")]
        public SentencePanel sentencePanel;

        [SerializeField]
        private GameObject wordHolderPrefab;

        public Transform wordHoldersPool;
        [SerializeField] private Camera itemsCamera;

        public Color selectableColor;
        /// <summary>
        /// Text colour for pre-placed preview words; normal tiles use black.
        /// </summary>
        public Color previewTextColor;

        /// <summary>
        /// Holds every holder ever instantiated, whether active or not.
        /// </summary>
        private  List<GameObject> wordHolders = new List<GameObject>();

        public override BaseTrialObject CreateItem(TrialItem item)
        {
            // Returns null for any other type, such as PREVIEW or MODEL; those are handled by
            // AddPreviewItem or left out altogether.
            if (item.itemType != ItemType.DEFAULT && item.itemType != ItemType.DISTRACTOR)
            {
                Debug.LogWarning("Cannot create item from ItemType " + item.itemType + "(" + item.name + ")");
                return null;
            }
            SentenceTrialObject trialObject = (SentenceTrialObject)base.CreateItem(item);
            trialObject.draggableText.Init(sentencePanel, (RectTransform)ActiveTrialItemsHolder, itemsCamera);
            trialObject.selectable.image.enabled = true;
            trialObject.draggableText.enabled = true;
            trialObject.selectable.enabled = true;
            trialObject.name = item.name;
            trialObject.text.color = Color.black;
            // A tile still marked as placed from earlier use is detached and moved back to the
            // items holder before it is used again.
            if (trialObject.draggableText.InPlace)
            {
                trialObject.draggableText.Holder = null;
                trialObject.draggableText.ResetPos();
            }

            // Only correct words get a slot, so the number of slots matches the number of words
            // the sentence needs.
            if (item.itemType == ItemType.DEFAULT)
            {
                AddWordHolder();
            }

            return trialObject;
        }

        /// <summary>
        /// The preview word is shown in previewTextColor, with its image, dragging and selection
        /// turned off. The index counts children of sentenceLayout, so a holder must already exist
        /// at that position. The holder is marked Predetermined.
        /// </summary>
        public void AddPreviewItem(TrialItem item, int index)
        {
            SentenceTrialObject trialObject = (SentenceTrialObject)base.CreateItem(item);
            trialObject.draggableText.Init(sentencePanel, (RectTransform)ActiveTrialItemsHolder, itemsCamera);
            trialObject.name = item.name;
            trialObject.selectable.image.enabled = false;
            trialObject.draggableText.enabled = false;
            trialObject.selectable.enabled = false;
            trialObject.text.color = previewTextColor;
            WordPosition holder = sentencePanel.sentenceLayout.transform.GetChild(index).GetComponent<WordPosition>();
            holder.CurrentText = trialObject;
            holder.status = WordPosition.WordPositionStatus.Predetermined;
        }

        public void AddWordHolder()
        {
            // Reuses the first inactive holder and creates a new one only when all are in use.
            GameObject freeHolder = null;
            for (int i = 0; i < wordHolders.Count; ++i)
            {
                var holder = wordHolders[i];
                if (!holder.activeSelf)
                {
                    freeHolder = holder;
                    break;
                }
            }
            if (freeHolder == null)
            {
                freeHolder = Instantiate(wordHolderPrefab);
                wordHolders.Add(freeHolder);
            }

            // Passing false keeps the holder's local layout values when it joins the sentence
            // layout.
            freeHolder.transform.SetParent(sentencePanel.sentenceLayout.transform, false);
            freeHolder.SetActive(true);
            freeHolder.transform.GetChild(0).gameObject.SetActive(true);
        }

        public void ResetWordHolders()
        {
            for (int i = 0; i < wordHolders.Count; ++i)
            {
                GameObject wordHolder = wordHolders[i];
                // Clears the word first, so a reused holder starts empty; deactivating it then
                // marks it free for AddWordHolder.
                wordHolder.GetComponent<WordPosition>().CurrentText = null;
                wordHolder.SetActive(false);
                wordHolder.transform.SetParent(wordHoldersPool, false);
            }
        }

        public void SetItemsHoldersEnabled(bool value)
        {
            // Shows or hides all active trial tiles at once; GenerateTrial hides them until the
            // thought bubbles have finished.
            ActiveTrialItemsHolder.gameObject.SetActive(value);
        }
    }
}
