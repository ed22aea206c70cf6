/*
 * After the base class handles a click, plays the correct or wrong feedback sounds and then the
 * tutorial sounds that PhonologyTest took from the trial, one after the other. When
 * StopHourglassDuringInstruction is set, the timeout timer is paused first, and nothing here
 * unpauses it.
 */
using System.Collections;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Item behaviour mostly designed for modules that have sounds, but no strict tutorialBehaviours involved.
    /// </summary>
    public class PhonologyTestItemBehaviour : BaseItemBehaviour
    {
        /// <summary>
        /// Set in Start; null when the owning module is not a PhonologyTest.
        /// </summary>
        private PhonologyTest module;

        void Start()
        {
            module = baseModule as PhonologyTest;
        }
        
        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);

            StartCoroutine(PlayTrialEnd(true));
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            base.WrongItemClicked(gameItem);

            StartCoroutine(PlayTrialEnd(false));
        }

        private IEnumerator PlayTrialEnd(bool correct)
        {
            if (module.StopHourglassDuringInstruction)
            {
                module.pauseTimeOutTimer = true;
            }

            if (correct)
            {
                yield return StartCoroutine(module.PlayFeedbackCorrectSounds());
            }
            else
            {
                yield return StartCoroutine(module.PlayFeedbackWrongSounds());
            }

            // Tutorial sounds follow the feedback whether the answer was right or wrong.
            yield return StartCoroutine(module.PlayTutorialSounds());
        }
    }
}
