/*
 * Exposes the selectable as a DraggableText; the cast throws for any other type.
 */
namespace QuateVia.ingame.sentenceforming
{
    public class SentenceTrialObject : UITrialObject
    {
        public DraggableText draggableText
        {
            get
            {
                return (DraggableText)selectable;
            }
        }
    }
}
