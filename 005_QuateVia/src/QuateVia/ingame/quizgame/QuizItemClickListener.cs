/*
 * Forwards a tap on a quiz item to the running trial game's item behaviour, as a BaseEvent whose
 * sender is this object.
 */
using QuateVia.game;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.quizgame
{
    //Event send back from QuizItem when player taps it
    public class QuizItemClickListener : MonoBehaviour
    {
        //Send a click event with position set
        public void OnClick()
        {
            BaseTrialGame game = GameModule.FindModule<BaseTrialGame>();
            BaseEvent evt = new BaseEvent();
            evt.sender = gameObject;
            game.itemBehaviour.ItemClicked(evt);
        }
    }
}
