/*
 * Alert that carries a list of letter confusions, written after the base fields as a count
 * followed by letter, mistake and share for each entry. It reports its pair count as the detail
 * level used to rank alerts of equal level. Its lookups find a letter on either side of a pair, or
 * only in the letter field, at or above a minimum share.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player.alerts
{
    public class LetterMistakesAlert : Alert
    {
        /// <summary>
        /// Order is kept through saving and loading; the processor fills the list worst first.
        /// </summary>
        public List<LetterMistakeAlertProcessor.LetterMistake> Mistakes { get; private set; }

        public override bool IsCustomAlert { get { return true; } }

        public LetterMistakesAlert()
        {
            Mistakes = new List<LetterMistakeAlertProcessor.LetterMistake>();
        }

        public override int GetDetailedAlertLevel()
        {
            return Mistakes.Count;
        }

        public override PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.CustomAlert_LetterMistakes;
        }

        internal override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);

            int count = Mistakes.Count;
            // The count takes two bytes, written signed and read back unsigned; the processor
            // stores at most five entries.
            writer.Write((short)count);
            for (int i = 0; i < count; ++i)
            {
                var p = Mistakes[i];
                writer.Write(p.letter);
                writer.Write(p.mistake);
                writer.Write(p.wrongPercentage);
            }
        }

        internal override void Deserialize(System.IO.BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            // Cleared first so that reading into an existing alert does not append to old entries.
            Mistakes.Clear();

            int len = reader.ReadUInt16();
            for (int i = 0; i < len; ++i)
            {
                string letter = reader.ReadString();
                string mistake = reader.ReadString();
                float wrongPerc = reader.ReadSingle();

                Mistakes.Add(new LetterMistakeAlertProcessor.LetterMistake(letter, mistake, wrongPerc));
            }
        }

        /// <summary>
        /// Returns true when some pair has the letter on either side with a share of at least
        /// minimumError; the comparison is inclusive.
        /// </summary>
        public bool ContainsLetter(string letter, float minimumError)
        {
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter || Mistakes[i].mistake == letter)
                {
                    if (Mistakes[i].wrongPercentage >= minimumError)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the other letter of the first pair containing letter, or null when none does.
        /// When the list is sorted worst first, that first pair is the worst one.
        /// </summary>
        public string FindMistakePair(string letter)
        {
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter)
                {
                    return Mistakes[i].mistake;
                }
                else if (Mistakes[i].mistake == letter)
                {
                    return Mistakes[i].letter;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the largest share among pairs that contain letter and reach minimumError, or 0
        /// when none qualify.
        /// </summary>
        internal float GetHighestMistake(string letter, float minimumError)
        {
            float highs = 0;
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter || Mistakes[i].mistake == letter)
                {
                    if (Mistakes[i].wrongPercentage >= minimumError)
                    {
                        highs = Mathf.Max(highs, Mistakes[i].wrongPercentage);
                    }
                }
            }

            return highs;
        }

        /// <summary>
        /// Checks only the letter field. The processor fills that field with the ordinally smaller
        /// letter of the pair, not with the trial target.
        /// </summary>
        internal bool ContainsLetterAsTarget(string letter, float minimumError)
        {
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter)
                {
                    if (Mistakes[i].wrongPercentage >= minimumError)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
