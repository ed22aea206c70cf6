/*
 * A trial item of the memory span task that knows its place in the sequence the player must tap
 * back: correctOrder counts from 0, and -1 marks an item that is not in the sequence. globalOrder
 * is the place the next tap fills; the trial behaviour resets it at trial start and the item
 * behaviour moves it on each tap. So an item is the target only while its place is the next.
 */
namespace QuateVia.adaptation
{
    public class TrialItemWithOrder : TrialItem
    {
        public static int globalOrder;

        public int correctOrder = -1;

        public override bool isTarget => correctOrder == globalOrder;

        /// <summary>
        /// Copies the item's text, image, sound and flags; its sounds are looked up again on use.
        /// </summary>
        public TrialItemWithOrder(TrialItem item) : base(item.name, item.RichText, item.Image)
        {
            presetSoundName = item.presetSoundName;
            SoundFolder = item.SoundFolder;
            itemType = item.itemType;
            ItemCase = item.ItemCase;
            isTarget = item.isTarget;
            canClick = item.canClick;
            originalIndex = item.originalIndex;
            SetShowItemBackground(item.GetShowItemBackground());
        }
    }
}
