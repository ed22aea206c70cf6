/*
 * Handles balloon clicks in the pirate minigame: the captain animates and changes expression
 * opposite to the player's result, and subscribers to BalloonClickedListeners learn which balloon
 * was clicked and whether it was correct. Awake resolves the PirateGame module, and Start, which
 * Unity runs after Awake, uses it to find the captain's animator and optional expressions.
 */
using QuateVia.avatar;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame
{
    public class PirateGameItemBehaviour : BaseItemBehaviour
    {
        /// <summary>
        /// Trigger names are hashed once, so SetTrigger avoids string lookups on each click.
        /// </summary>
        private static readonly int PIRATE_FAIL_TRIGGER_ID = Animator.StringToHash("Fail");
        private static readonly int PIRATE_SUCCEED_TRIGGER_ID = Animator.StringToHash("Succeed");
        private PirateGame m_pirateGameModule;
        private Animator m_pirateCaptainAnimator;
        private BaseAvatarExpressions pirateExpressions;

        protected override void Awake()
        {
            base.Awake();
            m_pirateGameModule = baseModule as PirateGame;
        }

        public delegate void BalloonClickedHandler(HotAirBalloon balloon, bool wasCorrect);
        public event BalloonClickedHandler BalloonClickedListeners;

        private void Start()
        {
            // Register captain animations
            var pirateCaptainAvatar = m_pirateGameModule.pirateCaptain.GetComponentInChildren<BaseAvatar>();
            m_pirateCaptainAnimator = pirateCaptainAvatar.GetAnimator();
            pirateExpressions = pirateCaptainAvatar.GetComponent<BaseAvatarExpressions>();
        }

        internal override void ItemClicked(BaseEvent e)
        {
            base.ItemClicked(e);

            // registered for all, so this will not be a POSTVIEW item
            HotAirBalloon balloon = e.sender.GetComponent<HotAirBalloon>();

            if (balloon != null && balloon.Item != null)
            {
                var wasCorrect = balloon.Item.isTarget;
                // A correct pick fires the captain's Fail trigger, and a wrong pick fires Succeed.
                m_pirateCaptainAnimator.SetTrigger(!wasCorrect ? PIRATE_SUCCEED_TRIGGER_ID : PIRATE_FAIL_TRIGGER_ID);

                // manage expressions, if any
                if (pirateExpressions != null)
                {
                    if (wasCorrect)
                    {
                        pirateExpressions.SetCurrentExpression(ExpressionName.Angry);
                    }
                    else
                    {
                        pirateExpressions.SetRandomHappyExpression(1.5f);
                    }
                }

                // Raised only for balloons that carry an item.
                if (BalloonClickedListeners != null)
                {
                    BalloonClickedListeners(balloon, wasCorrect);
                }
            }
        }

        internal override protected void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0.0f)
        {
            GameObject go = itemObject.gameObject;
            // Clicks are blocked before the balloon text fades over 0.5 s and the balloon is
            // reparented through the factory.
            SetCanClickItem(itemObject, false);
            go.SetClickable(false);

            HotAirBalloon hotAirBalloon = itemObject.GetComponent<HotAirBalloon>();

            // Item text on balloon should resize here - fade it out
            hotAirBalloon.FadeText(true, 0.5f, 0);

            baseModule.trialItemFactory.SetTrialItemParent(hotAirBalloon.transform, false, true);
        }
    }
}
