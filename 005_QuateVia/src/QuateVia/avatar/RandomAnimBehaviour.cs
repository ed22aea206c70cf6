/*
 * On entering its animator state, picks a random number from 0 up to but not including randomCount
 * and writes it to an integer animator parameter, so the transitions keyed on that parameter
 * choose one of several animations. It can optionally redraw to avoid repeating the last choice.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class RandomAnimBehaviour : StateMachineBehaviour
    {
        [SerializeField] private string paramName;
        [SerializeField] private int randomCount;
        [SerializeField] private bool preventSameAnimationRepeat;
        [SerializeField, Tooltip("Name of the animator state to which this behaviour is attached to")] private string stateName;


        private int paramHash;
        private int previousValue;
        private int stateHash;

        /// <summary>
        /// Hashes are computed once. previousValue starts at -1 so the first pick can never count
        /// as a repeat.
        /// </summary>
        private void Awake()
        {
            this.paramHash = Animator.StringToHash(paramName);
            this.stateHash = Animator.StringToHash(stateName);
            this.previousValue = -1;                  
        }
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Entries into states whose short name hash does not match stateName are ignored.
            if (this.stateHash != stateInfo.shortNameHash) return;

            var newValue = 0;

            // After 10 draws the last one is used even if it repeats. For example, a randomCount
            // of 1 always gives 0, so the loop runs out and 0 is set again.
            for (int i = 0; i < 10; i++)  // Added a limit on how many times we search for a new value.
            {
                newValue = Random.Range(0, this.randomCount);

                if (!preventSameAnimationRepeat) break;

                if (newValue != this.previousValue) break;
            }
            animator.SetInteger(this.paramHash, newValue);
            this.previousValue = newValue;
        }
    }
}
