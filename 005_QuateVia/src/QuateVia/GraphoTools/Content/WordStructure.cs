/*
 * Writes a word or syllable as its letter structure, the names the Finnish distractor generators
 * and the letter sound test key their counts by: C for a consonant, V for a vowel and LL for a
 * long vowel (the same vowel twice). Hyphens between syllables stay, so "po-lii-si" gives
 * "CV-CLL-CV" and "an-na" gives "VC-CV".
 */
using System.Text;

namespace QuateVia.GraphoTools.Content
{
    public static class WordStructure
    {
        private const string Vowels = "aeiouyäöå";

        public static string GetStructure(string word)
        {
            StringBuilder sb = new StringBuilder(word.Length);
            for (int i = 0; i < word.Length; i++)
            {
                char c = char.ToLowerInvariant(word[i]);
                if (c == '-')
                {
                    sb.Append('-');
                }
                else if (Vowels.IndexOf(c) < 0)
                {
                    sb.Append('C');
                }
                else if (i + 1 < word.Length && char.ToLowerInvariant(word[i + 1]) == c)
                {
                    sb.Append("LL");
                    i++;
                }
                else
                {
                    sb.Append('V');
                }
            }
            return sb.ToString();
        }
    }
}
