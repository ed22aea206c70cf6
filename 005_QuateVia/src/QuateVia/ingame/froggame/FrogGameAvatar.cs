/*
 * Plays the player avatar's reaction each time FrogGameItemBehaviour raises Answered: a Correct or
 * Wrong trigger, with SmallReaction left on three times in four. It subscribes in OnEnable and
 * unsubscribes in OnDisable, skipping the unsubscribe while Game.Exited is set.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class FrogGameAvatar : MonoBehaviour
    {
        private static readonly int CORRECT = Animator.StringToHash("Correct");
        private static readonly int WRONG = Animator.StringToHash("Wrong");
        private static readonly int SMALL = Animator.StringToHash("SmallReaction");

        private Animator animator;

        [SerializeField] private FrogGameItemBehaviour itemBehaviour;

        void Start()
        {
            // get animator to control this avatar
            var avatar = GetComponent<PlayerAvatar>();
            animator = avatar.GetAnimator();
            animator.SetBool(SMALL, true);
        }
        
        /// <summary>
        /// Animate the character to react based on given flower state
        /// </summary>
        /// <param name="answerCorrect"></param>
        public void CharacterReaction(bool answerCorrect)
        {
            // The integer Range excludes 4, so rand is 0 to 3 and SmallReaction is switched off
            // one time in four.
            var rand = Random.Range(0, 4);
            animator.SetBool(SMALL, true);
            if (rand == 0)
                animator.SetBool(SMALL, false);

            var hash = answerCorrect ? CORRECT : WRONG;
            // Resetting first drops any pending trigger, so a quick second answer plays one
            // reaction instead of a stale extra one.
            animator.ResetTrigger(hash);
            animator.SetTrigger(hash);
        }

        void OnEnable()
        {
            itemBehaviour.Answered += CharacterReaction;
        }

        void OnDisable()
        {
            // Check if we're closing the game first
            if (!Game.Exited)
                itemBehaviour.Answered -= CharacterReaction;
        }
    }
}
