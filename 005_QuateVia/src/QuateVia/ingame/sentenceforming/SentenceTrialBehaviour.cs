/*
 * Connects the sentence panel to the shared trial flow. When a trial becomes active, the module
 * rebuilds its word slots. The hint lookup returns the tile that belongs in the first free slot,
 * and the end of a trial resets both the tiles and the slots.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.UI;
namespace QuateVia.ingame.sentenceforming
{
    public class SentenceTrialBehaviour : BaseTrialBehaviour
    {
        [Header("SentenceTrialBehaviour")]
        [SerializeField]
        private SentencePanel sentencePanel;

        protected override void Start()
        {
            base.Start();
            // Subscribed in Start so the slot list is rebuilt each time a trial becomes active;
            // the cast throws if baseModule does not implement ISentenceFormingModule.
            trialEvents.TrialActiveEvent += () =>
            {
                ((ISentenceFormingModule)baseModule).SetupWordHolders();
            };
        }

        public override BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
        {
            // Look for sentence object in a first free holder being identical to model sentence
            int firstFree = sentencePanel.GetFirstFreePosIndex();
            if (firstFree >= 0)
            {
                for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
                {
                    SentenceTrialObject tile = (SentenceTrialObject)baseModule.trialItemFactory.activeTrialObjects[i];
                    if (target)
                    {
                        // originalIndex is compared with a slot index, so the hint is the tile
                        // whose place is the next empty slot; with slots 0 and 1 filled, that is
                        // the tile with originalIndex 2.
                        if (tile.Item.originalIndex == firstFree)
                        {
                            return tile;
                        }
                    }
                }
            }
            return null;
        }

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            baseModule.trialItemFactory.ResetTrialItems();
            ((SentenceItemFactory)baseModule.trialItemFactory).ResetWordHolders();
            yield return null;
        }
    }
}
