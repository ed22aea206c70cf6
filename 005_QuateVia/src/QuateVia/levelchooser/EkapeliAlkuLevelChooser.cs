/*
 * Picks the next batch of levels from four streams: letters, words, fluency and auditory duration.
 * Each stream is fetched through CopyStream, trimmed to restrictToLevels and shuffled on every
 * call. Two numbers drive the mix: a word likelihood taken from the share of well-known letters,
 * and the highest stored word adaptation index; the player's reading level setting can override
 * both. GiveAuditoryDurationLevels runs first, and when it adds anything the batch holds only
 * auditory duration levels; otherwise GiveRegularLevels fills the list with a weighted random mix.
 * CanRead uses the same letter share and word index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuateVia.game;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.adaptation;
using Graphogame.levels;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Alku level chooser
    /// </summary>
    class EkapeliAlkuLevelChooser : LevelChooser
    {
        private string wordStreamName = null;
        private string letterStreamName = null;
        private string fluencyStreamName = null;
        private string auditoryDurationStreamName = null;

       #region Forced reading level
        /// <summary>
        /// Static, so it applies to every instance. While it is true, the player's stored reading
        /// level setting is ignored and Automatic is used, which leaves the computed likelihoods in
        /// force.
        /// </summary>
        public static bool ForceAutomaticReadingLevel
        {
            get;
            set;
        }
        #endregion

        #region LevelChooser
        public EkapeliAlkuLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationStreamName)
		{
			letterStreamName = letterStream;
			wordStreamName = wordStream;
            this.fluencyStreamName = fluencyStreamName;
            this.auditoryDurationStreamName = auditoryDurationStreamName;
        }
        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            List<GameLevel> availableLevels = new List<GameLevel>();

			GameLevels gameLevels = GameLevels.Instance;

			// HandleRestriction removes every level not named in restrictToLevels; with a null
			// list the streams come back whole.
			GameLevelStream letterStream = HandleRestriction(gameLevels.CopyStream(letterStreamName, true), restrictToLevels);
			GameLevelStream wordStream = HandleRestriction(gameLevels.CopyStream(wordStreamName, true), restrictToLevels);
            GameLevelStream fluencyStream = HandleRestriction(gameLevels.CopyStream(fluencyStreamName, true), restrictToLevels);
            GameLevelStream auditoryDurationStream = HandleRestriction(gameLevels.CopyStream(auditoryDurationStreamName, true), restrictToLevels);

            // find the reading level setting
            ReadingLevelSetting readingLevelSetting = ForceAutomaticReadingLevel? 
                ReadingLevelSetting.Automatic : 
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting();
			

            // shuffle
            if (letterStream!=null)
				letterStream.streamLevels.Shuffle();
            if (wordStream != null)
                wordStream.streamLevels.Shuffle();
            if (fluencyStream != null)
                fluencyStream.streamLevels.Shuffle();
            if (auditoryDurationStream != null)
                auditoryDurationStream.streamLevels.Shuffle();

            // init the number of returned levels
            availableLevels = new List<GameLevel>(preferredCount);

			float wordLevelLikelyHood = 0;

	        //calculate word incidence only if there's a word stream available
			if(wordStream.streamLevels.Count > 0)
			{
				// For example, 15 of 20 letters known gives 0.75, so (0.75 - 0.5) * 2 = 0.5; at
				// 50% or below the value clamps to 0, and all letters known gives 1.
				float letterPercentage = GetLetterPercentage();

				//first, make sure 50% of the letters is known at minimum 4/10
				//if that criteria exists, start increasing the chance of having a word appear
				//from 0 to max when letter PC = 100%
				wordLevelLikelyHood = System.Math.Max(0, (letterPercentage-.5f)*2);
			}

            // GET THE INDEX
            int bestWordIndex = GetBestWordLevelIndex();

            // The setting overrides the computed likelihood: Words sets it to 1 so random picks go
            // to the word stream, and Fluency sets an even split. Any other setting keeps the
            // letter-based value.
            switch (readingLevelSetting)
            {
                case ReadingLevelSetting.Words: wordLevelLikelyHood = 1; break;
                case ReadingLevelSetting.Fluency: wordLevelLikelyHood = .5f; break;
            }

            // Both helpers append to the same availableLevels list, which is why its count decides
            // the early return below.
            GiveAuditoryDurationLevels(preferredCount, genericModuleChooser, auditoryDurationStream, readingLevelSetting, availableLevels, wordLevelLikelyHood, bestWordIndex);

			// stop if we have auditory duration levels
			if (availableLevels.Count > 0)
			{
				return availableLevels;
			}

            GiveRegularLevels(preferredCount, letterStream, wordStream, fluencyStream, readingLevelSetting, availableLevels, wordLevelLikelyHood, bestWordIndex);

            return availableLevels;
        }

        /// <summary>
        /// Builds a chance and rolls once. A hit fills the batch with up to preferredCount levels
        /// from the front of the shuffled duration stream, and a miss adds nothing. The base chance
        /// is a tenth of the word likelihood, so 0.5 gives 0.05.
        /// </summary>
        private static void GiveAuditoryDurationLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, GameLevelStream durationStream, ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels, float wordLevelLikelyHood, int bestWordIndex)
        {
            float chance = wordLevelLikelyHood * .1f;
            // The AuditoryDuration setting forces a chance of 1 and skips the error boost and the
            // word-index cap below. Letters and Undefined switch these levels off entirely, even
            // when a doubleLetter alert exists.
            if(readingLevelSetting == ReadingLevelSetting.AuditoryDuration)
            {
                chance = 1;
            }
            else if(readingLevelSetting == ReadingLevelSetting.Letters || readingLevelSetting == ReadingLevelSetting.Undefined)
            {
                chance = 0;
            }

            if(chance>0)
            {
                // if the player has a lot of wrong answers, increase the chance
                if(readingLevelSetting != ReadingLevelSetting.AuditoryDuration)
                {
                    var history = QuateVia.adaptation.AuditoryDurationAdaptation.GetAnswerHistory();
                    // With more than five answers in the history, the wrong share scales the
                    // chance tenfold, capped at 0.5. For example, a base of 0.1 with 30% wrong
                    // gives 0.1 * 3 = 0.3, and with 80% wrong the 0.8 is cut to 0.5. A history
                    // with no wrong answers drives the chance to 0.
                    if (history.Count > 5)
                    {
                        float wrongPc = 1 - QuateVia.adaptation.AuditoryDurationAdaptation.GetHistoricCorrectPercentage(history);
                        const float MaxChance = 0.5f;
                        float wrongFactor = wrongPc * 10f;
                        chance = UnityEngine.Mathf.Min(MaxChance, chance * wrongFactor);

                        // only log the details in debug builds
                        if (Game.IsDebugBuild)
                        {
                            UnityEngine.Debug.Log(" - Wrong percentage: " + wrongPc + " for " + history.Count + " samples -> " + chance);
                        }
                    }
                }


                QuateVia.player.alerts.Alert alert = QuateVia.player.PlayerHandler.CurrentPlayer.Alerts.GetAlert("doubleLetter");
                if (alert != null)
                {
                    // A doubleLetter alert sets a floor of one hundredth of its level, so level 40
                    // gives at least 0.4; this floor can exceed the 0.5 cap above.
                    chance = UnityEngine.Mathf.Max(((byte)alert.AlertLevel) * .01f, chance);
                }

                if(readingLevelSetting != ReadingLevelSetting.AuditoryDuration)
                {
                    // The word-index cap comes last, so it limits the alert floor too: (index -
                    // 30) * 0.0125 gives 0 at index 30, 0.5 at 70 and 1 at 110. Below index 30 the
                    // cap is negative, and no duration level is given.
                    chance = UnityEngine.Mathf.Min((bestWordIndex - 30) * (.5f / 40), chance);
                }

                if (UnityEngine.Random.value < chance)
                {
                    if (Game.IsDebugBuild)
                    {
                        UnityEngine.Debug.Log(" - FORCE AUDITORY DURATION level, likelyhood was " + chance);
                    }

                    // The stream is already shuffled, so taking the first levels gives a random
                    // choice; each level gets its own generic module before it is added.
                    for (int i = 0; i < UnityEngine.Mathf.Min(preferredCount, durationStream.streamLevels.Count); i++)
                    {
                        GameLevel lvl = durationStream.streamLevels[i];

                        genericModuleChooser.ChooseGenericModule(lvl);

                        availableLevels.Add(lvl);
                    }
                }
            }
        }

        private static void GiveRegularLevels(int preferredCount, GameLevelStream letterStream, GameLevelStream wordStream, GameLevelStream fluencyStream, ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels, float wordLevelLikelyHood, int bestWordIndex)
        {
            // Fluency starts above word index 250 and rises 0.002 per step: index 300 gives 0.1,
            // 550 gives 0.6 and 750 gives 1. The Fluency setting jumps straight to 1.
            float fluencyFactor = System.Math.Max(0, (bestWordIndex - 250) * .002f);
            if (readingLevelSetting == ReadingLevelSetting.Fluency)
            {
                fluencyFactor = 1;
            }

            //check if we need to shift to words
            if (fluencyFactor > 0 && wordStream.streamLevels.Count > 0)
            {
                //first word will be wordStream[0]
                availableLevels.Add(wordStream.streamLevels[0]);
                wordStream.streamLevels.RemoveAt(0);
            }

            // At a fluency factor of 0.6 or more the guaranteed letter level is dropped, so the
            // batch may hold no letter level at all.
            if (fluencyFactor < .6f && letterStream.streamLevels.Count > 0)
            {
                //first letter level will be letterStream[0]
                availableLevels.Add(letterStream.streamLevels[0]);
                letterStream.streamLevels.RemoveAt(0);
            }
            //randomize the rest
            for (int k = 0; availableLevels.Count < preferredCount && k < 100; k++)
            {
                // Each round starts from letters, may switch to words with the word likelihood,
                // and may then switch to fluency with the fluency factor, so fluency wins when
                // both rolls hit.
                GameLevelStream stream = letterStream;
                if (UnityEngine.Random.Range(0f, 1f) < wordLevelLikelyHood)
                    stream = wordStream;

                if (UnityEngine.Random.Range(0f, 1f) < fluencyFactor)
                {
                    stream = fluencyStream;
                    // Each fluency pick cuts the factor to 40%, for example 1, then 0.4, then
                    // 0.16, so repeated fluency levels grow rarer within one batch.
                    fluencyFactor *= .4f;
                }

                // Weighted draw by levelProbabilityMultiplier: multipliers 1, 2 and 1 sum to 4,
                // and a roll of 2.5 passes the running sums 1 and 3 to pick the second level. The
                // picked level is removed, so it cannot repeat in this batch.
                float likelyhoodSum = 0;
                //calculate sum of probabilities for current stream
                for (int i = 0; i < stream.streamLevels.Count; i++)
                {
                    float multiplier = stream.streamLevels[i].levelProbabilityMultiplier;
                    likelyhoodSum += multiplier;
                }
                //select a random number
                float rand = UnityEngine.Random.Range(0, likelyhoodSum);
                // An empty stream gives a sum of 0 and no match, so the round adds nothing; the
                // limit of 100 rounds is what ends the loop when the streams run dry.
                float rangeSum = 0;
                for (int i = 0; i < stream.streamLevels.Count; i++)
                {
                    float mupliler = stream.streamLevels[i].levelProbabilityMultiplier;
                    rangeSum += mupliler;
                    if (rand < rangeSum)
                    {
                        availableLevels.Add(stream.streamLevels[i]);
                        stream.streamLevels.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest of the player's stored word adaptation indices; for example, values
        /// 12 and 40 give 40. It returns 0 when nothing is stored, when every value is negative, or
        /// when reading the setting throws (the error is logged).
        /// </summary>
        private static int GetBestWordLevelIndex()
        {
            int wordIndex = 0;
            try
            {
                var wordAdaptations = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(QuateVia.player.ProgressID.EkapeliAlkuWordAdaptationIndex);
                if (wordAdaptations != null)
                {
                    foreach (KeyValuePair<string, int> entry in wordAdaptations)
                    {
                        wordIndex = UnityEngine.Mathf.Max(wordIndex, entry.Value);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                wordIndex = 0;
            }

            return wordIndex;
        }

        /// <summary>
        /// A letter counts as known when its lower-case or upper-case form has knowledge of at
        /// least 4; the result is the known share of letterScreenLetters, so 8 of 20 gives 0.4.
        /// </summary>
        private static float GetLetterPercentage()
        {
            int knownLetterCount = 0;

            string[] allLetters = QuateVia.game.GameSettings.generalSettings.letterScreenLetters;

            foreach (string letter in allLetters)
            {
                if (UnityEngine.Mathf.Max(
                        PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()),
                        PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant())
                    ) >= 4f)
                {
                    knownLetterCount++;
                }
            }

            float letterPercentage = knownLetterCount / (float)allLetters.Length;
            return letterPercentage;
        }

		/// <summary>
		/// Letters need more than 10% of letters known. Words need a best word index above 5 or a
		/// Words, AuditoryDuration or Fluency setting. Sentences need an index above 120 or the
		/// Fluency setting. These checks read the player's setting directly, ignoring
		/// ForceAutomaticReadingLevel, and other content types throw.
		/// </summary>
		public bool CanRead(ContentType content)
		{
            if (content == ContentType.Letters)
            {
                return GetLetterPercentage() > .1f;
            }
			else if(content == ContentType.Words)
			{
                if (GetBestWordLevelIndex() > 5 || 
                    QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.Words || 
                    QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.AuditoryDuration || 
                    QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.Fluency 
                    )
                {
                    return true;
                }

				return false;
			}
            else if (content == ContentType.Sentences)
            {
                if (GetBestWordLevelIndex() > 120 || QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.Fluency)
                {
                    return true;
                }

                return false;
            }

			throw new NotImplementedException();
		}

        #region Restrictions
        /// <summary>
        /// Matching compares FullName exactly and is case-sensitive. Stepping i back after RemoveAt
        /// keeps the level that slid into slot i from being skipped, and the same stream object is
        /// returned after being edited in place.
        /// </summary>
        private GameLevelStream HandleRestriction(GameLevelStream gameLevelStream, string[] restrictToLevels)
		{
			if (restrictToLevels != null)
			{
				for (int i = 0; i < gameLevelStream.streamLevels.Count; i++)
				{
					bool found = false;
					for(int j=0; j<restrictToLevels.Length; j++)
					{
						if (restrictToLevels[j] == gameLevelStream.streamLevels[i].FullName)
						{
							found = true;
							break;
						}
					}

					if (!found)
					{
						gameLevelStream.streamLevels.RemoveAt(i);
						--i;
					}
				}
			}

			return gameLevelStream;
		}


		#endregion
		#endregion

		public bool CanSkipLevelsAfterTries()
		{
			return true;
		}
		public bool NeedToAlwaysHaveLevels()
		{
			return true;
		}


		public void OnLevelSetChanged()
		{
			throw new NotImplementedException();
		}
	}
}
