/*
 * Plays the two sounds of a detection trial one after the other, with both items locked, and
 * unlocks them afterwards. After the base trial start, PlayTrial runs unless the level has ended,
 * and AuditoryDetection also calls it to replay the sounds. In test-sound mode, each item plays a
 * fixed correct or wrong clip instead of its own sound. It also returns the object holding the
 * target or non-target item while the trial is undecided. When full logging is on, it logs the
 * stimulus level each time a trial becomes active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.game;
using QuateVia.game.Logging;

namespace QuateVia.ingame
{
    public class AuditoryDetectionTrialBehaviour : BaseTrialBehaviour
    {
        AuditoryDetection module;

        [SerializeField]
        AudioClip correctInstructionTestSound;

        [SerializeField]
        AudioClip wrongInstructionTestSound;

        protected override void Awake()
        {
            base.Awake();
            module = baseModule as AuditoryDetection;
            if (GameSettings.logging.fullLogs)
            {
                // The subscription depends on the logging setting at Awake time only.
                trialEvents.TrialActiveEvent += LogAdditionalTrialInfo;
            }
        }

        private void LogAdditionalTrialInfo()
        {
            var stimulusLevel = ((AuditoryDetectionAdaptation)module.adaptation).stimulusLevel;
            GameLogger.instance.LogTrialParameters(new LogEventParameter("stimulusLevel", stimulusLevel.ToString()));
        }

        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
            // Once the trial has any result, no object is returned.
            if (module.trialResult != TrialResult.Nothing) return null;
            // item1 is checked first, so if both items match the flag, item1 is returned.
            if (module.item1.Item != null)
            {
                if (module.item1.Item.isTarget == target) return module.item1;
            }
            if (module.item2.Item != null)
            {
                if (module.item2.Item.isTarget == target) return module.item2;
            }
            return null;
        }

        protected internal override IEnumerator StartTrialRoutine(float startDelay = 0)
        {
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));
            if (!module.levelEnded)
                yield return StartCoroutine(PlayTrial());
        }

        public IEnumerator PlayTrial()
        {
            bool useTestSounds = false;
            if (module.adaptation is AuditoryDetectionAdaptation)
            {
               useTestSounds = ((AuditoryDetectionAdaptation)module.adaptation).UseTestSounds;
            }
                
            // Both items stay unclickable until both sounds have played, so no answer can be given
            // early.
            module.item1.gameObject.SetClickable(false);
            module.item2.gameObject.SetClickable(false);

            // Waits for any sound already playing to end, so the trial sounds do not overlap it.
            while (baseModule.trialSoundEngine.IsPlaying())
                yield return null;

            if (GameSettings.logging.fullLogs)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
            }

            if (useTestSounds)
            {
                // Example: if item2 is the target, item1 plays wrongInstructionTestSound and then
                // item2 plays correctInstructionTestSound.
                yield return StartCoroutine(module.item1.PlayInstruction(baseModule.trialSoundEngine, module.item1.Item.isTarget ? correctInstructionTestSound : wrongInstructionTestSound));
                yield return StartCoroutine(module.item2.PlayInstruction(baseModule.trialSoundEngine, module.item2.Item.isTarget ? correctInstructionTestSound : wrongInstructionTestSound));
            }
            else
            {
                yield return StartCoroutine(module.item1.PlayInstruction(baseModule.trialSoundEngine));
                yield return StartCoroutine(module.item2.PlayInstruction(baseModule.trialSoundEngine));
            }

            if (GameSettings.logging.fullLogs)
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
            }

            // Both items become clickable again only after the second sound's coroutine has
            // finished.
            module.item1.gameObject.SetClickable(true);
            module.item2.gameObject.SetClickable(true);
        }
    }
}
