/*
 * Shows how a trial is answered: the items are laid out and the trial's sound is played as in the
 * classic game, then the distractors fade and the target is pointed out with a highlight. The
 * demo goes on when the learner selects the target.
 */
using QuateVia.adaptation;
using QuateVia.sound;

namespace QuateVia.ingame.demo
{
    public class SelectionDemo : ClassicGame
    {
        protected override void InstructionPlayed(QueuedSound sound)
        {
            foreach (BaseTrialObject trialObject in trialItemFactory.activeTrialObjects)
            {
                if (trialObject.Item == null || trialObject.Item.itemType == ItemType.MODEL)
                {
                    continue;
                }
                if (trialObject.Item.isTarget)
                {
                    HighlightPoint(trialObject.gameObject, true, false);
                }
                else
                {
                    FadeItem(trialObject.gameObject, false, 0.6f, 0f);
                }
            }
            base.InstructionPlayed(sound);
        }
    }
}
