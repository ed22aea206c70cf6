/*
 * Answer handling for the questionnaire game. Selected and disabled buttons are faded through the
 * module at once instead of being animated. When wrong answers end by showing the correct one,
 * ending a trial waits an extra two seconds, and then the trial animation flag is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.ingame
{
    public class QuestionnaireItemBehaviour : BaseItemBehaviour
    {
        private QuestionnaireGame _module;

        /// <summary>
        /// Cached cast of baseModule. It is null if the module is not a QuestionnaireGame, and the
        /// cast is then tried again on each access.
        /// </summary>
        public QuestionnaireGame Module
        {
            get
            {
                if (_module == null)
                {
                    _module = baseModule as QuestionnaireGame;
                }
                return _module;
            }
        }

        #region Overridable Functions

        /// <summary>
        /// The given fade time and delay are ignored, and zero is always passed instead.
        /// </summary>
        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6F, float delay = 0.0F)
        {
            // no fade animations, the game handles the fade
            base.DisableTrialItem(itemObject, 0f, 0f);
            baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, 0f, 0f);
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            // mark buttons by fading them, no animations otherwise
            baseModule.FadeAndResetTrialItem(trialObject.gameObject, false, 0f, 0f);
        }

        protected override IEnumerator ShowCorrectAnswersAndEndTrial()
        {
            yield return StartCoroutine(base.ShowCorrectAnswersAndEndTrial());

            if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect)
            {
                yield return new WaitForSeconds(2f);
            }

            // Clears the flag that QuestionnaireGame.GenerateTrial sets, once the answers have
            // been shown.
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }

        #endregion
    }
}
