/*
 * Adapts a reading-time limit to the current player. UpdateValue moves a stored reading-speed
 * value between 0 and 1 after each answer, and GetValue turns that value into seconds for a given
 * amount of text through a curve loaded from Resources. A non-negative FixedValue replaces the
 * stored value and stops it from changing.
 */
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.ingame
{
    public class ReadingSpeedAjuster
    {
        private const float defaultSpeedValue = 0.35f;
        private ScriptableCurve scriptableCurve;
        private float minimumTrialLength = 0.5f;
        private Vector3 minMaxCPM = new Vector2(200, 1600);

        private Vector2 minMaxWordOverhead = new Vector2(0.2f, 0.0f);

        private float _fixedValue = -1f;
        public float FixedValue
        {
            get => _fixedValue;
            // Clamped to the range -1 to 1; any negative value means the player's stored speed is
            // used.
            set => _fixedValue = Mathf.Clamp(value, -1, 1);
        }

        public ReadingSpeedAjuster()
        {
            scriptableCurve = Resources.Load<ScriptableCurve>("Curves/ReadingSpeedCurve");
        }

        public void UpdateValue(TrialResult result)
        {
            
            if (FixedValue >= 0f){
                return;
            }
            var currentReadingSpeed = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);
            // Correct-on-first raises the speed by 0.025, and any other result lowers it by 0.05.
            // From the default 0.35, one correct answer gives 0.375 and one miss gives 0.3, so two
            // first-time corrects undo one miss.
            if (result == TrialResult.CorrectOnFirst)
            {
                currentReadingSpeed += 0.025f;
            }
            else
            {
                currentReadingSpeed -= 0.05f;
            }

            currentReadingSpeed = Mathf.Clamp(currentReadingSpeed, 0f, 1f);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdaptiveReadingSpeed,
                currentReadingSpeed, DataChangeImportance.Normal);
        }

        public float GetValue(List<BaseTrialObject> trialItems)
        {
            int characters = 0;
            int words = 0;
            for (int i = 0; i < trialItems.Count; i++)
            {
                // The mesh is updated first so the textInfo counts reflect the current text.
                trialItems[i].text.ForceMeshUpdate();
                TMPro.TMP_TextInfo info = trialItems[i].text.textInfo;
                characters += info.characterCount;
                words += info.wordCount;
            }

            return GetValue(characters, words);
        }

        public float GetRawSpeedValue(int characterCount, int wordCount)
        {
            if (FixedValue >= 0f)
            {
                return FixedValue;
            }
            return PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);
        }

        public float GetValue(int characterCount, int wordCount)
        {
            var currentReadingSpeed = FixedValue;
            if (currentReadingSpeed < 0f)
            {
                currentReadingSpeed = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);
            }
            
            var t = scriptableCurve.Evaluate(currentReadingSpeed);
            // Mathf.Lerp clamps t, so the rate stays between 200 and 1600 characters per minute
            // and the word overhead between 0.2 and 0 s.
            var currentCPM = Mathf.Lerp(minMaxCPM.x, minMaxCPM.y, t);
            // Holds total seconds for all characters. Example: t of 0.5 gives 900 per minute, so
            // 30 characters take 2 s; an overhead of 0.1 s for each of 5 words adds 0.5 s, making
            // 2.5 s.
            var timePerCharacter = characterCount * (60f / currentCPM);

            var currentWordOverhead = Mathf.Lerp(minMaxWordOverhead.x, minMaxWordOverhead.y, t);
            timePerCharacter += wordCount * currentWordOverhead;
            // Results at or below 0.5 s are raised to 0.5 s.
            if (timePerCharacter <= minimumTrialLength)
            {
                timePerCharacter = minimumTrialLength;
            }

            Debug.Log("Curve val: " + t + ", CPM: " + currentCPM + " * " + characterCount + ", word overhead: " + currentWordOverhead + " * " + wordCount + ", result time: " + timePerCharacter + "\nWords: " + wordCount + ", characters: " + characterCount);
            return timePerCharacter;
        }
    }
}
