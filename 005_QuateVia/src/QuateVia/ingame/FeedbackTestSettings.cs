/*
 * Lets a scene override a level's feedback behaviour with one of several fixed presets for
 * testing. testLevel is chosen on the component. ApplySettings writes three module parameters into
 * the given level's settings: how wrong answers are handled, how correct answers are shown, and
 * whether the sound repeats after a wrong answer.
 */
using UnityEngine;
using static QuateVia.ingame.BaseTrialGame;
using QuateVia.levels;

namespace QuateVia.ingame
{
    public class FeedbackTestSettings : MonoBehaviour
    {
        /// <summary>
        /// Unity stores enum fields by their numeric value, so renumbering these changes which
        /// preset a saved scene selects.
        /// </summary>
        public enum TestLevel
        {
            UseDefaultFeedback = -1,

            NoFeedback = 0,
            ShowCorrectRepeat = 1,
            ForceCorrectRepeat = 2,
            ShowCorrectNoRepeat = 3,
            ForceCorrectNoRepeat = 4,

            AllCorrectRepeat = 5,
            AllCorrectNoRepeat = 6,

            RepeatWrongForceCorrect = 7,
        }

        /// <summary>
        /// Field initializer for a newly added component; a value saved in the scene replaces it.
        /// </summary>
        public TestLevel testLevel = TestLevel.ForceCorrectRepeat;

        internal void ApplySettings(GameLevel level)
        {
            // UseDefaultFeedback leaves the level untouched and logs nothing.
            if (testLevel == TestLevel.UseDefaultFeedback) return;

            // The color tag is Unity rich text, so the console shows this line in yellow.
            Debug.Log("<color=yellow>Using test feedback settings:" + testLevel + "</color>");

            // Presets come in pairs that differ only in RepeatSoundAfterWrong, and every preset
            // except NoFeedback shows correct answers. A value outside the enum matches no case,
            // so only the log line runs.
            switch (testLevel)
            {
                case TestLevel.NoFeedback:
                    // The only preset that turns off feedback for both wrong and correct answers.
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                case TestLevel.ShowCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.ShowCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                case TestLevel.ForceCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.ForceCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                case TestLevel.AllCorrectRepeat:
                    // Both AllCorrect presets use DisableAnswer for wrong answers.
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.AllCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;

                case TestLevel.RepeatWrongForceCorrect:
                    // The only preset that uses RepeatWrongForceCorrect for wrong answers; sound
                    // repetition is on.
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.RepeatWrongForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
            }
        }


    }
}
