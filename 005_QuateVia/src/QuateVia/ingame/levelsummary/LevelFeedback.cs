/*
 * Holds one candidate end-of-level message: an ID, an importance used for ranking, a repeat
 * interval, and parallel lists of written texts and sounds that the summary screen joins and
 * plays. AddGenericGood adds a random praise line and picks its sound by the same index, so the
 * spoken and written praise match.
 */
using QuateVia.sound;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.levelsummary
{
    public class LevelFeedback {
        public enum LevelFeedbackID {
            LearnedLetter,
            LevelDone,
            NoRush,
            PracticeMakesPerfect,
            BetterThanLastTime,
            GoodSpeed,
            MoreSpeed,
            ErrorInWord,
            ReverseReading,
            LetterMistake,
            Duration
        }

        public enum LevelFeedbackImportance {
            Trivial,
            Normal,
            Critical
        }
        public LevelFeedbackID id;
        public List<RandomSound> sounds = new List<RandomSound>();
        public List<string> texts = new List<string>();
        /// <summary>
        /// Number of most recent entries in the shown-feedback history in which this ID must not
        /// appear for it to be picked again. Zero means the message is never held back.
        /// </summary>
        internal int showInterval;
        public LevelFeedbackImportance importance = LevelFeedbackImportance.Normal;

        public LevelFeedback(LevelFeedbackID id, int showInterval) {
            this.id = id;
            this.showInterval = showInterval;
        }

        internal void AddText(string text, RandomSound sound) {
            texts.Add(text);
            sounds.Add(sound);
        }

        internal void AddGenericGood() {
            string[] langs = Language.Get("feedback_genericGoodExclamation").Split('/');
            // Random.Range with ints excludes the maximum, so i is a valid index into the
            // '/'-separated variants and also selects the sound "praise" + i.
            int i = UnityEngine.Random.Range(0, langs.Length);
            AddText(langs[i], ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "praise" + i));
        }
    }
}
