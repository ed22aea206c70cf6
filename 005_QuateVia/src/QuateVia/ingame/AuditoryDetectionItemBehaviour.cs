/*
 * Item behaviour for the two-choice detection module. It sorts the two shown items into correct
 * and wrong answers by their target flag. Before the base class handles a click, it logs the
 * adaptation parameters for the current trial result when full logging is on.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.game.Logging;
using QuateVia.game;

namespace QuateVia.ingame
{
    public class AuditoryDetectionItemBehaviour : BaseItemBehaviour
    {
        AuditoryDetection module;

        void Start()
        {
            // The cast leaves module null when the base module is not an AuditoryDetection.
            module = baseModule as AuditoryDetection;
        }

        /// <summary>
        /// Return the correct and wrong answers shown in the scene
        /// </summary>
        public override void GetVisibleAnswers(List<string> correctItems, List<string> wrongItems)
        {
            // Each item's RichText goes to the correct list if the item is a target, and to the
            // wrong list otherwise.
            var items = new[] { module.item1.Item, module.item2.Item };
            foreach (TrialItem item in items)
            {
                if (item.isTarget)
                {
                    correctItems.Add(item.RichText);
                }
                else
                {
                    wrongItems.Add(item.RichText);
                }
            }
        }

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            // The parameters are logged before the base handling runs, so they use trialResult as
            // it stands at that moment.
            LogTrialResultParams();
            base.CorrectItemClicked(gameItem);
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            LogTrialResultParams();
            base.WrongItemClicked(gameItem);
        }

        private void LogTrialResultParams()
        {
            // The cast throws if the module's adaptation is not an AuditoryDetectionAdaptation.
            // Nothing is logged when full logs are off or no parameters come back.
            AuditoryDetectionAdaptation adaptation = (AuditoryDetectionAdaptation)baseModule.adaptation;
            List<LogEventParameter> parameters = adaptation.GetTrialAdaptationParams(baseModule.trialResult);
            if (GameSettings.logging.fullLogs && parameters != null)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, parameters);
            }
        }
    }
}
