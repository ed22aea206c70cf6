/*
 * Tells whether the texts of a trial, read in the order they are shown, spell a word that must not
 * be put in front of a child. The words are the ones the Finnish distractor generators already
 * refuse to make.
 */
using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation
{
    public class WordChecker
    {
        /// <summary>
        /// True when a refused word stands anywhere in text, whatever its case: "aKUSIo" holds
        /// "kusi".
        /// </summary>
        public bool IsInappropriate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string lower = text.ToLowerInvariant();
            foreach (string word in FinnishWordDistractorGenerator.unacceptableList)
            {
                if (lower.Contains(word))
                {
                    return true;
                }
            }
            foreach (string word in FinnishSyllableDistractorGenerator.forbiddenWords)
            {
                if (lower.Contains(word))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
