/*
 * Passes the formed sentence and whether it was correct to the item events as a trial-selected
 * event.
 */
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceItemBehaviour : BaseItemBehaviour
    {
        internal void SentenceFormed(string formedSentence, bool correct)
        {
            itemEvents.InvokeTrialSelectedEvent(formedSentence, correct);
        }
    }
}
