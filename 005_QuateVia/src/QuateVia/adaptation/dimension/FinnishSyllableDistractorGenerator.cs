/*
 * Makes wrong-answer syllables by changing one or two letters of a target syllable. A structure
 * name that parses to SyllableStructure (such as CVC) picks which letters change, and the "tonga"
 * setting switches CV and CC targets to their own letter pools. GetDistractors reads a count from
 * PlayerKnowledge, caps it by maxDistractors or replaces it with a forced count, and then the
 * instance GetRandomDistractor draws candidates one at a time and retries on repeats.
 * TrialFinished moves the stored count for each structure up or down by one after each trial, and
 * the next GetDistractors call reads that new value. The letter tables and forbiddenWords are
 * static, so every instance and the derived word generator share them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
	public class FinnishSyllableDistractorGenerator : DistractorGenerator
	{
		/// <summary>
		/// Returns count syllables, each meant to differ from target and from the others under
		/// EqualsIgnoreCase. Each slot gets at most 100 attempts. If all of them fail, the last
		/// candidate is still added, so the array always has count entries but can then hold a
		/// repeat or the target itself. For example, count 3 with target "ka" keeps drawing until
		/// three different syllables other than "ka" are found.
		/// </summary>
		protected internal virtual string[] GetRandomDistractor(string target, string structure, int count)
		{
			IList<string> distractors = new List<string>();
			int totalAttempts = 0;
			for (int i = 0; i < count; i++)
			{
				bool rejected = true;
				string candidate = "-";
				int attempts = 0;
				while (rejected && attempts < 100)
				{
					totalAttempts++;
					attempts++;
					rejected = false;
					// allowSame is true, so the static overload returns its first draw without its
					// own retry. The checks below take the place of that retry, including the
					// IsAllowed check.
					candidate = GetRandomDistractor(target, structure, true, distractorSetting);
					if (candidate.EqualsIgnoreCase(target) || !IsAllowed(candidate))
					{
						rejected = true;
					}
					else
					{
						foreach (string value in distractors)
						{
							if (value.EqualsIgnoreCase(candidate))
							{
								rejected = true;
							}
						}
					}
				}
				distractors.Add(candidate);
			}
			string[] distractorArray = new string[distractors.Count];
			distractors.CopyTo(distractorArray, 0);
			return distractorArray;
		}
        /// <summary>
        /// Draws one candidate from the private overload. With allowSame false it keeps drawing
        /// until the result differs from target under case-sensitive Equals and is not in
        /// forbiddenWords. With allowSame true the first draw is returned as it is.
        /// </summary>
        public static string GetRandomDistractor(string target, string structure, bool allowSame, string distractorSetting)
        {
            string text = GetRandomDistractor(target, structure, distractorSetting);
            if (!allowSame)
            {
                for (; text.Equals(target) || !IsAllowed(text); text = GetRandomDistractor(target, structure, distractorSetting))
                {
                }
            }
            return text;
        }

        /// <summary>
        /// Consonant pool for the first-letter option of every structure except VC, VV, LL, LLC,
        /// VVC and VCC, and for any consonant changed in the UNDEFINED case. Contains also tests
        /// letters against it.
        /// </summary>
        private static string[] con = new string[]
		{
			"p",
			"t",
			"k",
			"s",
			"l",
			"r",
			"m",
			"n",
			"v",
			"j",
			"h"
		};

		/// <summary>
		/// The same letters as con without v and j. It is used wherever the syllable's final
		/// consonant is replaced or appended.
		/// </summary>
		private static string[] con2 = new string[]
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

		/// <summary>
		/// Two-consonant clusters that replace or append the final consonant pair in VCC and CVCC.
		/// </summary>
		private static string[] concon = new string[]
		{
			"lp",
			"lt",
			"lk",
			"ls",
			"rp",
			"rt",
			"rk",
			"rs",
			"np",
			"nt",
			"nk",
			"ns",
			"mp"
		};

		/// <summary>
		/// Vowel pool for single-vowel swaps and for the doubled vowel in LL, LLC, CLLC and CLL. It
		/// is also the vowel test in the UNDEFINED case.
		/// </summary>
		private static string[] voc = new string[]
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
		/// Two-vowel entries used as the whole result for VV and as the vowel pair in VVC, CVVC and
		/// CVV.
		/// </summary>
		private static string[] dift = new string[]
		{
			"ai",
			"ei",
			"oi",
			"ui",
			"äi",
			"öi",
			"yi",
			"au",
			"ou",
			"eu",
			"iu",
			"äy",
			"öy",
			"ey",
			"ie",
			"uo",
			"yö"
		};

		/// <summary>
		/// Smaller vowel pool, used only by the "tonga" branch for CV and CC targets.
		/// </summary>
		private static string[] vocTonga = new string[]
		{
			"a",
			"e",
			"i",
			"o",
			"u"
		};

		/// <summary>
		/// Consonant pool for the "tonga" branch. Compared with con it lacks r and adds b, d, f and
		/// g.
		/// </summary>
		private static string[] con3Tonga = new string[]
		{
			"p",
			"t",
			"k",
			"s",
			"l",
			"m",
			"n",
			"v",
			"j",
			"h",
			"b",
			"d",
			"f",
			"g"
		};

		/// <summary>
		/// Static, so every constructor call rewrites it for all instances of this class and its
		/// subclass, and the value set last applies. GetDistractors uses it as the cap, and
		/// TrialFinished uses it as the upper bound for the stored count.
		/// </summary>
		private static int maxDistractors = 4;

		/// <summary>
		/// When positive, GetDistractors uses this count whatever PlayerKnowledge holds.
		/// </summary>
		private int forceDistractors;

		private readonly string distractorSetting;

		/// <summary>
		/// A positive forceDistractors also becomes the shared cap. Zero or a negative value leaves
		/// the cap at 4.
		/// </summary>
		public FinnishSyllableDistractorGenerator(int forceDistractors, string distractorSetting)
		{
			maxDistractors = 4;
			this.forceDistractors = forceDistractors;
			this.distractorSetting = distractorSetting;
			if (forceDistractors > 0)
			{
				maxDistractors = forceDistractors;
			}
		}

		/// <summary>
		/// Returns one entry of from, chosen by the index that RandRange.RandInt(0, from.Length)
		/// returns.
		/// </summary>
		private static string Generate(string[] from)
		{
			return from[RandRange.RandInt(0, from.Length)];
		}

		/// <summary>
		/// Filled once by the static constructor and read by IsAllowed. The allowSame-false path
		/// of the public GetRandomDistractor and the instance overload check it.
		/// </summary>
		internal static readonly HashSet<string> forbiddenWords = new HashSet<string>();

		static FinnishSyllableDistractorGenerator()
		{
			string[] words = new string[]
			{
			"fag",
			"cum",
			"ass",
			"tit"
			};
			foreach (string word in words)
			{
                FinnishSyllableDistractorGenerator.forbiddenWords.Add(word);
			}
		}
		/// <summary>
		/// HashSet&lt;string&gt; with the default comparer matches exactly and case-sensitively, so
		/// a candidate that differs only in case is allowed.
		/// </summary>
		private static bool IsAllowed(string distractor)
		{
			if (forbiddenWords.Contains(distractor))
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Builds one candidate syllable: the structure string picks which positions change and
        /// which pool supplies the new letters. Positions are read straight from target, so target
        /// must be at least as long as the structure implies (for example four characters for
        /// CVVC). A drawn letter can equal the one it replaces, so the result can equal target, and
        /// the callers check for that.
        /// </summary>
        private static string GetRandomDistractor(string target, string structureString, string distractorSetting)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // With no structure, every character is swapped through GetRandomLetter: vowels for
            // vowels and consonants for anything else, so "ka" can become "sö".
            if (structureString == null && target != null)
            {
                for (int i = 0; i < target.Length; i++)
                {
                    stringBuilder.Append(FinnishWordDistractorGenerator.GetRandomLetter(target[i]));
                }
                return stringBuilder.ToString();
            }
            // An unknown name, or a null structureString whose Trim throws, leaves UNDEFINED in
            // place, because every exception is swallowed.
            SyllableStructure syllableStructure = SyllableStructure.UNDEFINED;
            try
            {
                syllableStructure = (SyllableStructure)Enum.Parse(typeof(SyllableStructure), structureString.Trim());
            }
            catch (Exception)
            {
            }
            // This branch handles only CV and CC. Other structures fall through to the cases
            // below, and CC has no case there, so outside "tonga" it ends at the log line.
            if (distractorSetting != null && distractorSetting.EqualsIgnoreCase("tonga"))
            {
                if (syllableStructure == SyllableStructure.CV || syllableStructure == SyllableStructure.CC)
                {
                    // Half the time the first letter is kept and the vowel is swapped; otherwise
                    // the first letter is swapped and the second is kept. For example, "ba" may
                    // give "bo" or "ga".
                    if (RandRange.RandInt(0, 2) == 0)
                    {
                        stringBuilder.Append(target[0]);
                        stringBuilder.Append(Generate(vocTonga));
                        return stringBuilder.ToString();
                    }

                    stringBuilder.Append(Generate(con3Tonga));
                    stringBuilder.Append(target[1]);
                    return stringBuilder.ToString();
                }
            }
            string a = null;
            switch (syllableStructure)
            {
                // Changes one random position and keeps the rest. For "talo" with position = 1, 'a' is
                // in voc, so the result is "t" + a random vowel + "lo", such as "tulo". A
                // character found in neither voc nor con is replaced by a random character of
                // target itself.
                case SyllableStructure.UNDEFINED:
                    {
                        int position = RandRange.RandInt(0, target.Length);
                        char c = target[position];
                        stringBuilder.Append(target.Substring(0, position));
                        if (Contains(voc, c))
                        {
                            stringBuilder.Append(Generate(voc));
                        }
                        else if (Contains(con, c))
                        {
                            stringBuilder.Append(Generate(con));
                        }
                        else
                        {
                            stringBuilder.Append(target[RandRange.RandInt(0, target.Length)]);
                        }
                        stringBuilder.Append(target.Substring(position + 1, target.Length - position - 1));
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.CV:
                    {
                        // Either the vowel or the consonant changes, never both: "ka" gives "k"
                        // plus a new vowel, or a new consonant plus "a".
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(voc));
                            return stringBuilder.ToString();
                        }
                        stringBuilder.Append(Generate(con));
                        stringBuilder.Append(target[1]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.VC:
                    {
                        // Keeps the vowel and draws the final consonant from con2, or draws a new
                        // vowel and keeps target[1].
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(con2));
                            return stringBuilder.ToString();
                        }
                        stringBuilder.Append(Generate(voc));
                        stringBuilder.Append(target[1]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.VV:
                    // target is not read; any two-vowel entry from dift is returned.
                    return Generate(dift);
                case SyllableStructure.LL:
                    {
                        // One random vowel written twice, such as "ää"; target is not read.
                        a = Generate(voc);
                        stringBuilder.Append(a);
                        stringBuilder.Append(a);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.LLC:
                    {
                        // Either the final consonant changes, or the doubled vowel is replaced by
                        // another doubled vowel while target[2] is kept.
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(Generate(con2));
                            return stringBuilder.ToString();
                        }
                        a = Generate(voc);
                        stringBuilder.Append(a);
                        stringBuilder.Append(a);
                        stringBuilder.Append(target[2]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.VVC:
                    {
                        // Keeps the vowel pair and swaps the last consonant, or replaces the pair
                        // with a dift entry and keeps target[2].
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(Generate(con2));
                            return stringBuilder.ToString();
                        }
                        stringBuilder.Append(Generate(dift));
                        stringBuilder.Append(target[2]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.VCC:
                    {
                        // Keeps the vowel and appends a new cluster from concon, or swaps the
                        // vowel and keeps both consonants.
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(concon));
                            return stringBuilder.ToString();
                        }
                        stringBuilder.Append(Generate(voc));
                        stringBuilder.Append(target[1]);
                        stringBuilder.Append(target[2]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.CVVC:
                    {
                        // Three options, each changing one part: the first consonant, the middle
                        // vowel pair through dift, or the final consonant through con2. Any other
                        // value leaves through the break to the log line and returns target.
                        int choice = RandRange.RandInt(0, 3);
                        if (choice == 0)
                        {
                            stringBuilder.Append(Generate(con));
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(target[2]);
                            stringBuilder.Append(target[3]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 1)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(dift));
                            stringBuilder.Append(target[3]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 2)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(target[2]);
                            stringBuilder.Append(Generate(con2));
                            return stringBuilder.ToString();
                        }
                        break;
                    }
                case SyllableStructure.CLLC:
                    {
                        // Works like CVVC, except that the middle option writes one random vowel
                        // twice between target[0] and target[3].
                        int choice = RandRange.RandInt(0, 3);
                        if (choice == 0)
                        {
                            stringBuilder.Append(Generate(con));
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(target[2]);
                            stringBuilder.Append(target[3]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 1)
                        {
                            a = Generate(voc);
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(a);
                            stringBuilder.Append(a);
                            stringBuilder.Append(target[3]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 2)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(target[2]);
                            stringBuilder.Append(Generate(con2));
                            return stringBuilder.ToString();
                        }
                        break;
                    }
                case SyllableStructure.CVV:
                    {
                        // Keeps the consonant and draws a new vowel pair, or swaps the consonant
                        // and keeps both vowels.
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(dift));
                            return stringBuilder.ToString();
                        }
                        stringBuilder.Append(Generate(con));
                        stringBuilder.Append(target[1]);
                        stringBuilder.Append(target[2]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.CLL:
                    {
                        // Keeps the consonant with a new doubled vowel, or swaps the consonant and
                        // keeps target[1] and target[2].
                        if (RandRange.RandInt(0, 2) == 0)
                        {
                            a = Generate(voc);
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(a);
                            stringBuilder.Append(a);
                            return stringBuilder.ToString();
                        }
                        stringBuilder.Append(Generate(con));
                        stringBuilder.Append(target[1]);
                        stringBuilder.Append(target[2]);
                        return stringBuilder.ToString();
                    }
                case SyllableStructure.CVCC:
                    {
                        // Changes the first consonant or the vowel, or replaces the last two
                        // letters with a concon cluster.
                        int choice = RandRange.RandInt(0, 3);
                        if (choice == 0)
                        {
                            stringBuilder.Append(Generate(con));
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(target[2]);
                            stringBuilder.Append(target[3]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 1)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(voc));
                            stringBuilder.Append(target[2]);
                            stringBuilder.Append(target[3]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 2)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(Generate(concon));
                            return stringBuilder.ToString();
                        }
                        break;
                    }
                case SyllableStructure.CVC:
                    {
                        // Changes exactly one of the three letters: "kal" can give "mal", "kyl" or
                        // "kas".
                        int choice = RandRange.RandInt(0, 3);
                        if (choice == 0)
                        {
                            stringBuilder.Append(Generate(con));
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(target[2]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 1)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(Generate(voc));
                            stringBuilder.Append(target[2]);
                            return stringBuilder.ToString();
                        }
                        if (choice == 2)
                        {
                            stringBuilder.Append(target[0]);
                            stringBuilder.Append(target[1]);
                            stringBuilder.Append(Generate(con2));
                            return stringBuilder.ToString();
                        }
                        break;
                    }
            }
            // Reached for CC outside "tonga" and after any break above. target comes back
            // unchanged, so each caller's check against target rejects it and draws again.
            Debug.Log("SyllableDistractorGenerator couldn't find category " + structureString);
            return target;
        }

		/// <summary>
		/// Compares c, as a one-character string, with each pool entry through EqualsIgnoreCase.
		/// Multi-letter entries such as those in concon never match.
		/// </summary>
		private static bool Contains(string[] pool, char c)
		{
			foreach (string entry in pool)
			{
				if (entry.EqualsIgnoreCase("" + c))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Content names starting with "M" skip generation: every listed instance except the target
		/// (case-sensitive Equals) is returned, with no count limit. Otherwise the count comes from
		/// PlayerKnowledge for this content name. It is capped by GetMaxDistractors, replaced by a
		/// positive forceDistractors, and raised to at least 1. For example, a stored 6 with a cap
		/// of 4 gives 4, and a stored 0 gives 1 and writes 1 back.
		/// </summary>
		public virtual IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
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
			int distractorCount = PlayerKnowledge.GetDistractorsCount(content.content);
			distractorCount = Math.Min(GetMaxDistractors(), distractorCount);
			if (forceDistractors > 0)
			{
				distractorCount = forceDistractors;
			}
			if (distractorCount < 1)
			{
				distractorCount = 1;
				PlayerKnowledge.SetDistractorsCount(content.content, 1);
			}
			// content.content is passed as the structure name. The count argument selects the
			// instance overload, which does the retrying and duplicate checks.
			string[] distractors = GetRandomDistractor(target.RichText, content.content, distractorCount);
			foreach (string distractor in distractors)
			{
				TrialItem distractorItem = new TrialItem(distractor, distractor, string.Empty);
				list.Add(distractorItem);
			}
			return list;
		}

		public virtual int GetMaxDistractors()
		{
			return maxDistractors;
		}

		/// <summary>
		/// Only CorrectOnFirst passes +1 to IncreaseDistractorsCount, and only while the count is
		/// below maxDistractors. Any other result passes -1, and only while the count is above 1.
		/// With a cap of 4, a stored 4 and a correct first answer leave the count unchanged. The
		/// local floor of 1 is never written back.
		/// </summary>
		public virtual void TrialFinished(string structure, ingame.TrialResult trialResult)
		{
			int distractorCount = PlayerKnowledge.GetDistractorsCount(structure);
			if (distractorCount < 1)
			{
				distractorCount = 1;
			}
			if (trialResult == ingame.TrialResult.CorrectOnFirst)
			{
				if (distractorCount < maxDistractors)
				{
					PlayerKnowledge.IncreaseDistractorsCount(structure, 1);
				}
			}
			else if (distractorCount > 1)
			{
				PlayerKnowledge.IncreaseDistractorsCount(structure, -1);
			}
		}

		/// <summary>
		/// percentage is not used; this call behaves the same as the three-argument overload.
		/// </summary>
		public virtual IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
		{
			return GetDistractors(adjustedContentDimension, target, content);
		}

		/// <summary>
		/// The private GetRandomDistractor matches the trimmed structure string against these names
		/// with Enum.Parse. UNDEFINED is also the value used when parsing fails.
		/// </summary>
		private enum SyllableStructure
		{
			CV,
			CC,
			VC,
			VV,
			LL,
			LLC,
			VVC,
			VCC,
			CVVC,
			CLLC,
			CVV,
			CLL,
			CVCC,
			CVC,
			UNDEFINED
		}
	}
}
