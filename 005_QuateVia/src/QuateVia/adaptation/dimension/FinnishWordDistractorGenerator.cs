/*
 * Makes wrong-answer words for hyphen-split targets in three ways: reusing the syllable generator
 * on one chunk, doubling or undoubling a letter, or reversing the whole word. GetDistractors
 * derives a structure string with WordStructure.GetStructure, reads the stored count for it, and
 * calls GetRandomDistractorWords. That method tries each slot up to 100 times and keeps only
 * candidates that pass the target, vowel-mix, unacceptable-word and duplicate checks. The
 * inherited TrialFinished adjusts the stored counts for each structure, with the base class's
 * shared maxDistractors as its cap.
 */
using System;
using System.Collections.Generic;
using QuateVia.GraphoTools.Content;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public class FinnishWordDistractorGenerator : FinnishSyllableDistractorGenerator
    {
        /// <summary>
        /// Hides the base class's private field of the same name. Only this class's GetDistractors
        /// reads it, while the base receives 0.
        /// </summary>
        private readonly int forceDistractors;

        // Used for debug
        public static int whileCounter2 = 0;

        /// <summary>
        /// Passing 0 to base resets the shared maxDistractors to 4. A forced count here therefore
        /// changes only how many distractors GetDistractors asks for, not the cap TrialFinished
        /// uses.
        /// </summary>
        public FinnishWordDistractorGenerator(int forceDistractors, string distractorSetting) : base(0, distractorSetting)
        {
            this.forceDistractors = forceDistractors;
        }

        /// <summary>
        /// Removes hyphen placeholders from Agglutinative languages.
        /// </summary>
        /// <param name="input">Input</param>
        /// <returns>The input without hyphen placeholders.</returns>
        private static string StripDashes(string input)
        {
            return input.Replace("-", string.Empty);
        }

        /// <summary>
        /// Fills up to distractorCount slots in order. Slots whose index is below
        /// includeDoubleLetterDistractors try GetDoubleLetterDistractor first. At most one reversal
        /// per call is tried, with probability min(0.25, distractorCount × 0.1): 0.2 for 2 slots
        /// and 0.25 for 3 or more. Anything still null falls back to GetRandomWordDistractor. A
        /// slot whose 100 attempts all fail is left out, so the result can be shorter than
        /// distractorCount.
        /// </summary>
        public static string[] GetRandomDistractorWords(string target, string structure, int distractorCount, int includeDoubleLetterDistractors, string[] distractorsToAvoid = null)
        {
            IList<string> distractors = new List<string>();
            bool gotBackwardDistractor = false;
            for (int i = 0; i < distractorCount; i++)
            {
                int attempts = 0;
                while (attempts < 100)
                {
                    whileCounter2++;
                    attempts++;
                    string candidate = null;
                    if (i < includeDoubleLetterDistractors)
                    {
                        candidate = GetDoubleLetterDistractor(target);
                    }
                    if (candidate == null && gotBackwardDistractor == false)
                    {
                        float addBackward = Mathf.Min(0.25f, distractorCount * 0.1f);
                        if(RandRange.RandFloat(0.0f, 1.0f) < addBackward)
                        {
                            candidate = GetBackwardDistractor(target, structure);
                            if (candidate != null)
                            {
                                // Set as soon as a reversal is produced, even if the checks below
                                // then reject it, so no second reversal is tried in this call.
                                gotBackwardDistractor = true;
                            }
                        }
                    }
                    if (candidate == null)
                    {
                        candidate = GetRandomWordDistractor(target, structure);
                    }
                    // Length counts hyphens too. Candidates of five characters or fewer that mix
                    // a/o/u with ä/ö/y are dropped: "ka-lä" has five characters and is rejected,
                    // while a six-character mix passes. The caller's distractorsToAvoid is checked
                    // along with the kept distractors.
                    if (!candidate.EqualsIgnoreCase(target) && (candidate.Length > 5 || !ContainsBackAndForwardVowels(candidate)) && !Unacceptable(candidate) && !AlreadyHave(distractors, candidate, distractorsToAvoid))
                    {
                        distractors.Add(candidate);
                        break;
                    }
                }
            }
            string[] distractorArray = new string[distractors.Count];
            distractors.CopyTo(distractorArray, 0);
            return distractorArray;
        }

        /// <summary>
        /// Reverses the whole string, hyphens included, so "ka-la" gives "al-ak". Returns null when
        /// the reversal matches the target, as it does for "a-a".
        /// </summary>
        private static string GetBackwardDistractor(string target, string structure)
        {
            string reversed = Reverse(target);
            if (reversed.EqualsIgnoreCase(target))
            {
                return null;
            }
            return reversed;
        }

        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Checks the caller's avoid list first and then the distractors already kept, both through
        /// EqualsIgnoreCase.
        /// </summary>
        private static bool AlreadyHave(IList<string> dist, string newOne, string[] distractorsToAvoid)
        {
            if (distractorsToAvoid != null)
            {
                foreach (string avoided in distractorsToAvoid)
                {
                    if (avoided.EqualsIgnoreCase(newOne))
                    {
                        return true;
                    }
                }
            }
            foreach (string kept in dist)
            {
                if (kept.EqualsIgnoreCase(newOne))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whole words that Unacceptable matches after hyphens are removed from the candidate.
        /// </summary>
        internal static readonly string[] unacceptableList = new string[]
        {
            "paska",
            "paskaa",
            "piru",
            "vittu",
            "tapa",
            "tissi",
            "kusi",
            "hutsu",
            "rivo"
        };

        /// <summary>
        /// Hyphens are removed before the comparison, so "ta-lo" is compared as "talo" and the list
        /// can hold plain words.
        /// </summary>
        private static bool Unacceptable(string word)
        {
            string target = StripDashes(word);
            foreach(string u in unacceptableList)
            {
                if (u.EqualsIgnoreCase(target))
                {
                    return true;
                }
            }
            return false;
        }

        private static string[] vowels = new string[]
        {
            "a",
            "e",
            "i",
            "o",
            "u",
            "y",
            "ä",
            "ö"
        };

        /// <summary>
        /// Matches one letter against vowels; a string of more than one letter never matches.
        /// </summary>
        private static bool isVowel(string letter)
        {
            for (int i = 0; i < vowels.Length; i++)
            {
                if (vowels[i].EqualsIgnoreCase(letter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a word one letter longer or shorter than target, with hyphens and "·" removed,
        /// or null when none can be made. A single vowel is doubled ("a" gives "aa"). A single
        /// consonant or an empty string gives null.
        /// </summary>
        public static string GetDoubleLetterDistractor(string target)
        {
            if (target.Contains("-") || target.Contains("·"))
            {
                target = target.Replace("-", "");
                target = target.Replace("·", "");
            }
            if (target.Length == 1) // one letter words
            {
                if (isVowel(target))
                {
                    return target + target;
                }
                return null;
            }
            else if (target.Length > 1) // real words
            {
                // Half the time, the first adjacent pair of equal letters is reduced to one
                // letter: "kissa" gives "kisa". If there is no such pair, or in the other half,
                // the code goes on to doubling a letter.
                if(UnityEngine.Random.Range(0, 100) < 50)
                {
                    // Remove doubleletter
                    for (int i = 0; i < target.Length - 1; i++)
                    {
                        if (target[i] == target[i + 1])
                        {
                            return target.Remove(i, 1);
                        }
                    }
                }
                // Otherwise double a single letter
                int[] carray = new int[target.Length];
                for (int i = 0; i < target.Length; i++)
                {
                    carray[i] = i;
                }
                carray.Shuffle();

                for (int c = 0; c < carray.Length; c++)
                {
                    int i = carray[c];
                    // A position next to an equal letter is skipped, so doubling never makes three
                    // of the same letter in a row.
                    int skip = 0;
                    for (int j = Math.Max(0, i - 1); j <= Math.Min(target.Length - 1, i + 1); j++)
                    {
                        if (j != i && target[j] == target[i])
                        {
                            skip++;
                        }
                    }
                    if (skip == 0)
                    {
                        bool isCharVowel = isVowel(target[i].ToString());
                        int na = 0;
                        // A consonant qualifies only with a vowel on both sides (na reaches 2), so
                        // a consonant at the word edge never qualifies. For "kala", 'k' is
                        // skipped, 'a' at 1 gives "kaala", 'l' at 2 gives "kalla" and 'a' at 3
                        // gives "kalaa".
                        if (!isCharVowel)
                        {
                            for (int j = Math.Max(0, i - 1); j <= Math.Min(target.Length - 1, i + 1); j++)
                            {
                                if (j != i)
                                {
                                    if (isVowel(target[j].ToString()))
                                    {
                                        na++;
                                    }
                                }
                            }
                        }
                        if (isCharVowel || na == 2)
                        {
                            return target.Insert(i, target[i].ToString());
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when the string has at least one of ä, ö, y and at least one of a, o, u; e and i
        /// count as neither. "kylä" gives true and "kesi" gives false.
        /// </summary>
        public static bool ContainsBackAndForwardVowels(string newOne)
        {
            bool hasBackVowel = false;
            bool hasFrontVowel = false;
            for (int i = 0; i < newOne.Length; i++)
            {
                string c = newOne[i].ToString();
                if ("ä".EqualsIgnoreCase(c))
                {
                    hasFrontVowel = true;
                }
                if ("ö".EqualsIgnoreCase(c))
                {
                    hasFrontVowel = true;
                }
                if ("y".EqualsIgnoreCase(c))
                {
                    hasFrontVowel = true;
                }
                if ("a".EqualsIgnoreCase(c))
                {
                    hasBackVowel = true;
                }
                if ("o".EqualsIgnoreCase(c))
                {
                    hasBackVowel = true;
                }
                if ("u".EqualsIgnoreCase(c))
                {
                    hasBackVowel = true;
                }
            }
            if (hasBackVowel && hasFrontVowel)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits on '-', picks one chunk at random, replaces only that chunk and rejoins with '-'.
        /// A one-letter chunk goes to GetRandomLetter. A longer chunk goes to the syllable
        /// generator with the structure WordStructure.GetStructure gives it and allowSame false,
        /// which retries until the result differs and is allowed. For "ka-la" with chunkIndex = 1, "ka-"
        /// is kept and only "la" is rebuilt.
        /// </summary>
        protected internal static string GetRandomWordDistractor(string target, string structure)
        {
            string[] chunks = target.Split('-');
            int chunkIndex = RandRange.RandInt(0, chunks.Length);
            var _sb = new System.Text.StringBuilder();
            for (int i = 0; i < chunks.Length; i++)
            {
                if (i > 0)
                {
                    _sb.Append('-');
                }
                if (chunkIndex == i)
                {
                    if (chunks[i].Length == 1)
                    {
                        _sb.Append(GetRandomLetter(chunks[i][0]));
                    }
                    else
                    {
                        _sb.Append(FinnishSyllableDistractorGenerator.GetRandomDistractor(chunks[i], WordStructure.GetStructure(chunks[i]), false, null));
                    }
                }
                else
                {
                    _sb.Append(chunks[i]);
                }
            }
            return _sb.ToString();
        }

        /// <summary>
        /// Vowels, including å, map to a random entry of vowels, which has no å. Everything else
        /// maps to one of nine consonants. The checks use case-sensitive Equals, so an uppercase
        /// vowel takes the consonant branch.
        /// </summary>
        protected internal static string GetRandomLetter(char character)
        {
            string letter = char.ToString(character);
            string[] consonants = new string[]
            {
                "p",
                "t",
                "k",
                "s",
                "l",
                "r",
                "m",
                "n",
                "h"
            };
            if (letter.Equals("a") || letter.Equals("e") || letter.Equals("i") || letter.Equals("o") || letter.Equals("u") || letter.Equals("y") || letter.Equals("ä") || letter.Equals("ö") || letter.Equals("å"))
            {
                int vowelIndex = RandRange.RandInt(0, vowels.Length);
                return vowels[vowelIndex];
            }
            int consonantIndex = RandRange.RandInt(0, consonants.Length);
            return consonants[consonantIndex];
        }

        /// <summary>
        /// Unlike the base method, the stored count is keyed by the structure string from
        /// WordStructure.GetStructure, not by content.content. The "M" shortcut and the floor of 1
        /// work as in the base method.
        /// </summary>
        public override IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
        {
            IList<TrialItem> list = new List<TrialItem>();
            if (content.content.StartsWith("M"))
            {
                foreach (string instance in content.instances)
                {
                    if (!instance.Equals(target.RichText))
                    {
                        TrialItem item = new TrialItem(instance, instance, string.Empty);
                        list.Add(item);
                    }
                }
                return list;
            }
            string structure = WordStructure.GetStructure(target.RichText);
            int distractorCount = PlayerKnowledge.GetDistractorsCount(structure);
            distractorCount = Math.Min(GetMaxDistractors(), distractorCount);

            // Admin can demand a specified amount of distractors
            if (forceDistractors > 0)
            {
                distractorCount = forceDistractors;
            }

            // Setting distractorcount setting to 1 if it contradicts.
            if (distractorCount < 1)
            {
                distractorCount = 1;
                PlayerKnowledge.SetDistractorsCount(structure, 1);
            }

            // Random.Range(0, 2) returns 0 or 1, so in half the calls the first slot tries a
            // double-letter change first.
            string[] randomDistractors = GetRandomDistractorWords(target.RichText, structure, distractorCount, UnityEngine.Random.Range(0, 2), null);
            foreach (string distractor in randomDistractors)
            {
                TrialItem distractorItem = new TrialItem(distractor, distractor, string.Empty);
                list.Add(distractorItem);
            }
            return list;
        }

        /// <summary>
        /// Logs five distractors each for fixed sample words; the last sample allows two
        /// double-letter slots.
        /// </summary>
        public static void Main(string[] args)
        {
            UnityEngine.Debug.Log("VC-CV an-na*" + P(GetRandomDistractorWords("an-na", "VC-CV", 5, 1, null)));
            UnityEngine.Debug.Log("CV-CLL-CV po-lii-si*" + P(GetRandomDistractorWords("po-lii-si", "CV-CLL-CV", 5, 1, null)));
            UnityEngine.Debug.Log("CV-CV ka-la*" + P(GetRandomDistractorWords("ka-la", "CV-CV", 5, 1, null)));
            UnityEngine.Debug.Log("V-CV i-sÃ¤*" + P(GetRandomDistractorWords("i-sä", "V-CV", 5, 2, null)));
        }

        /// <summary>
        /// Joins the entries into one string, each entry preceded by a space.
        /// </summary>
        private static string P(string[] entries)
        {
            var s = string.Empty;
            foreach (string a in entries)
            {
                s += " " + a;
            }
            return s;
        }

        /// <summary>
        /// Returns random distractors for the target.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="distCount"></param>
        /// <param name="includeDoubleLetterDistractors"></param>
        /// <param name="distractorsToAvoid"></param>
        /// <returns></returns>
        internal static string[] GetRandomDistractors(string target, int distCount, int includeDoubleLetterDistractors, string[] distractorsToAvoid = null)
        {
            // Works like GetRandomDistractorWords, but computes the structure from the target
            // instead of taking it as an argument.
            string structure = WordStructure.GetStructure(target);
            return GetRandomDistractorWords(target, structure, distCount, includeDoubleLetterDistractors, distractorsToAvoid);
        }

        /// <summary>
        /// True only when the lengths differ by exactly one and removing one letter of an adjacent
        /// equal pair in the longer word gives the shorter word. For "kissa" and "kisa", dif is 1,
        /// and removing the 's' at index 2 yields "kisa", so the result is true.
        /// </summary>
        public static bool isDoubleLetterDistractor(string target, string distractor)
        {
            int dif = target.Length - distractor.Length;
            if (Math.Abs(dif) == 1)
            {
                if (dif < 0)
                {
                    return CheckDoubleLetterDifference(distractor, target);
                }
                return CheckDoubleLetterDifference(target, distractor);
            }
            return false;
        }

        /// <summary>
        /// word1 must be the longer word. The == comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool CheckDoubleLetterDifference(string word1, string word2)
        {
            for (int i = 0; i < word1.Length - 1; i++)
            {
                if (word1[i] == word1[i + 1] && word1.Remove(i, 1) == word2)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
