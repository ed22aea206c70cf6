/*
 * Routes cart clicks to TrainGame: each clicked cart is made unclickable and shown as right or
 * wrong, then reported through TrainGame.ItemClicked, and correct answers also go on to
 * HandleCorrectAnswer.
 */
namespace QuateVia.ingame.traingame
{
    public class TrainGameItemBehaviour : BaseItemBehaviour
    {
        TrainGame game;

        protected override void Awake()
        {
            base.Awake();
            game = (TrainGame)baseModule;
        }

        protected internal override void CorrectItemClicked(UnityEngine.GameObject item)
        {
            var cart = item.GetComponent<TrainTrialObject>();
            item.SetClickable(false);
            cart.MarkAnswer(true);

            game.ItemClicked(item, true);

            HandleCorrectAnswer(cart);
        }

        protected internal override void WrongItemClicked(UnityEngine.GameObject item)
        {
            var cart = item.GetComponent<TrainTrialObject>();
            item.SetClickable(false);
            cart.MarkAnswer(false);

            game.ItemClicked(item, false);
        }

        /// <summary>
        /// Always true, so the end of a trial is decided by TrainGame's marker count.
        /// </summary>
        public override bool HasMoreCorrectAnswers()
        {
            return true;
        }
    }
}
