/*
 * Reacts to answer clicks in the Temple game. The base behaviour handles each click first. Then
 * colour animations are added on the clicked TempleTrialObject, and the TempleGame is asked to
 * animate its floor tile. Re-enabling items and forcing the correct answer after a wrong pick both
 * wait, frame by frame, until the trial behaviour reports that no trial animation is playing.
 * Disabling an item is held back by at least one second. The TempleGame reference is taken from
 * baseModule in Awake, so the other methods rely on Awake having run on a module of that type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;
namespace QuateVia.ingame
{
    /// <summary>
    /// Specialized item behaviour for Temple game that animates correct anwers
    /// and callsback to game for special transitions
    /// </summary>
    public class TempleGameItemBehaviour : BaseItemBehaviour
    {
        [SerializeField, Header("Temple Game Item Behaviour")]
        Color correctColor = Color.green;
        [SerializeField]
        Color wrongColor = Color.white;

        TempleGame templeGame;

        protected override void Awake()
        {
            base.Awake();
            templeGame = baseModule as TempleGame;
        }

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            TempleTrialObject templeItem = gameItem.GetComponent<TempleTrialObject>();
            // Clicked objects without a TempleTrialObject still get the base handling, but no
            // Temple animations.
            if (templeItem != null)
            {
                templeItem.CorrectAnim(correctColor);
                // The tile's world position is passed so the game's animation plays at the clicked
                // item's floor tile.
                templeGame.PlayCorrectAnswerAnim(templeItem, templeItem.Tile.transform.position);
            }
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            base.WrongItemClicked(gameItem);
            TempleTrialObject templeItem = gameItem.GetComponent<TempleTrialObject>();
            if (templeItem != null)
            {
                templeItem.WrongAnim(wrongColor);
                templeItem.BillboardColor = wrongColor;
                templeGame.PlayWrongAnswerAnim(templeItem, templeItem.Tile.transform.position, templeItem.Tile);
            }
        }

        /// <summary>
        /// A delay of 0.3 becomes 1 second, while 2.5 is passed through unchanged.
        /// </summary>
        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6F, float delay = 0)
        {
            // Have a fixed minimum delay because of the billboard jump animation.
            base.DisableTrialItem(itemObject, fadeTime, Mathf.Max(delay, 1f));
        }

        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            // This polls once per frame, so re-enabling can take longer than the given delay.
            while (templeGame.trialBehaviour.trialAnimPlaying)
            {
                yield return null;
            }
            // The base call gets 0 so it adds no second wait.
            yield return base.EnableItemsAfterDelay(0f);
        }

        protected override void ScheduleForceCorrectAfterWrong()
        {
            StartCoroutine(ScheduleForceForrectAfterWrongRoutine());
        }

        private IEnumerator ScheduleForceForrectAfterWrongRoutine()
        {
            // First comes the general after-wrong pause, then any trial animation still running,
            // and only then is AfterWrongAnswersFaded called.
            yield return new WaitForSeconds(GameSettings.generalSettings.defaultWaitAfterWrong);
            while (templeGame.trialBehaviour.trialAnimPlaying)
            {
                yield return null;
            }
            AfterWrongAnswersFaded();
        }
    }
}
