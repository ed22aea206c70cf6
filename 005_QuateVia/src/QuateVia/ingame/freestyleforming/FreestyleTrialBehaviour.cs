/*
 * Trial behaviour for the freestyle forming trial. It sets up word holders whenever a trial
 * becomes active and offers as target answer the piece whose original index matches the panel's
 * first free slot. At trial end it fully resets items and holders only when the trial is really
 * finished; otherwise it just clears the sentence panel so the same trial continues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using QuateVia.ingame;
using QuateVia.game;
using QuateVia.ingame.sentenceforming;

namespace QuateVia.ingame.freestyleforming
{
    public class FreestyleTrialBehaviour : BaseTrialBehaviour
    {
        [Header("FreestyleTrialBehaviour")]
        [SerializeField] private SentencePanel sentencePanel;
        public bool reallyFinished { get; set; }

        protected override void Start()
        {
            base.Start();
            trialEvents.TrialActiveEvent += () => ((ISentenceFormingModule)baseModule).SetupWordHolders();
        }

        /// <summary>
        /// Returns null when target is false, when the panel has no free slot (index below zero) or
        /// when no piece matches.
        /// </summary>
        public override BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
        {
            int nextEmptyPositionIndex = sentencePanel.GetFirstFreePosIndex();
            if (nextEmptyPositionIndex >= 0)
            {
                for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
                {
                    var tile = (SentenceTrialObject)baseModule.trialItemFactory.activeTrialObjects[i];
                    if (target && tile.Item.originalIndex == nextEmptyPositionIndex)
                    {
                        return tile;
                    }
                }
            }
            return null;
        }

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            if (reallyFinished)
            {
                baseModule.trialItemFactory.ResetTrialItems();
                ((SentenceItemFactory)baseModule.trialItemFactory).ResetWordHolders();
            }
            else
            {
                // Partial round: only the built sentence is cleared, so the pieces and holders
                // stay for the reused trial.
                yield return ((FreestyleForming)baseModule).sentencePanel.RemoveAll(Color.white);
            }
            yield return null;
        }
    }
}
