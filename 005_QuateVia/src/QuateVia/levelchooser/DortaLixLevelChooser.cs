/*
 * Builds a round of letter and word practice from restricted, shuffled copies of a letter stream
 * and an easy-word stream. Levels are drawn by weighted random choice, and the word stream is
 * chosen more often the more letters the player knows. One letter level is always scheduled first;
 * generic modules are then chosen and the whole list is shuffled.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.levelchooser
{

    class DortaLixLevelChooser : LevelChooser
    {

        public static bool ForceAutomaticReadingLevel { get; set; }

        private string easyWordStreamName;
        private string letterStreamName;
        public DortaLixLevelChooser(string letterStream, string easyWordStream)
        {
            letterStreamName = letterStream;
            easyWordStreamName = easyWordStream;
        }

        public bool CanSkipLevelsAfterTries()
        {
            return true;
        }

        public bool NeedToAlwaysHaveLevels()
        {
            return true;
        }

        /// <summary>
        /// The streams are copied from GameLevels on every call, so a new level set needs nothing here.
        /// </summary>
        public void OnLevelSetChanged()
        {
        }

        /// <summary>
        /// Expects both named streams to exist.
        /// </summary>
        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            var gameLevels = GameLevels.Instance;
            GameLevelStream letterStream = HandleRestriction(gameLevels.CopyStream(letterStreamName, true), restrictToLevels);
            GameLevelStream easyWordStream = HandleRestriction(gameLevels.CopyStream(easyWordStreamName, true), restrictToLevels);

            if (letterStream != null)
            {
                letterStream.streamLevels.Shuffle();
            }

            if (easyWordStream != null)
            {
                easyWordStream.streamLevels.Shuffle();
            }

            var scheduledLevels = new List<GameLevel>(preferredCount);
            float pWord = 0;
            // A letter counts as learned when its lower- or upper-case form has item knowledge of
            // at least 4. pWord = max(0, (learned fraction − 0.5) × 2): 15 of 20 letters gives
            // 0.75 and pWord 0.5, half or fewer gives 0, and all gives 1.
            if (easyWordStream.streamLevels.Count > 0)
            {
                // see if player knows some letters
                int knowledgeLimit = 4; // 4 means more than 1/2 
                int countOfLearnedLetters = 0;
                string[] letters = GameSettings.generalSettings.letterScreenLetters;
                foreach (var letter in letters)
                {
                    if (Mathf.Max(
                            PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()),
                            PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant())) >= knowledgeLimit)
                    {
                        countOfLearnedLetters++;
                    }
                }
                float percentLearned = countOfLearnedLetters / (float)letters.Length;
                pWord = System.Math.Max(0, (percentLearned - 0.5f) * 2);
            }
            // A letter level from the shuffled stream is scheduled whenever one is left, and it is
            // removed so it cannot be drawn again.
            if (letterStream.streamLevels.Count > 0)
            {
                scheduledLevels.Add(letterStream.streamLevels[0]);
                letterStream.streamLevels.RemoveAt(0);
            }

            // Each draw removes the chosen level, so none repeats. A draw from an empty stream
            // picks nothing, and the cap of 100 draws ends the loop if the streams run out before
            // preferredCount is reached.
            for (int trialCounter = 0; scheduledLevels.Count < preferredCount && trialCounter < 100; trialCounter++)
            {
                GameLevelStream streamToPlay = letterStream;
                if (Random.Range(0f, 1f) < pWord)
                {
                    streamToPlay = easyWordStream;
                }

                float total = 0;

                for (int i = 0; i < streamToPlay.streamLevels.Count; i++)
                {
                    float probabilityMultiplier = streamToPlay.streamLevels[i].levelProbabilityMultiplier;
                    total += probabilityMultiplier;
                }

                // Roulette choice by levelProbabilityMultiplier: with weights 1 and 3 the number
                // falls in [0, 4), so below 1 picks the first level and from 1 up picks the
                // second.
                float randomNumber = Random.Range(0f, total);
                float comulative = 0;
                for (var i = 0; i < streamToPlay.streamLevels.Count; i++)
                {
                    float probabilityMultiplier = streamToPlay.streamLevels[i].levelProbabilityMultiplier;
                    comulative += probabilityMultiplier;
                    if (randomNumber < comulative)
                    {
                        scheduledLevels.Add(streamToPlay.streamLevels[i]);
                        streamToPlay.streamLevels.RemoveAt(i);
                        break;
                    }
                }
            }

            genericModuleChooser.ChooseGenericModules(scheduledLevels, null);
            // Shuffling after modules are chosen means the guaranteed letter level can land
            // anywhere in the round.
            scheduledLevels.Shuffle();
            return scheduledLevels;
        }

        /// <summary>
        /// With no restriction list the stream is returned unchanged. Otherwise levels whose full
        /// name is not listed are removed in place, and i steps back after each removal so the next
        /// level is not skipped.
        /// </summary>
        private GameLevelStream HandleRestriction(GameLevelStream gameLevelStream, string[] restrictToLevels)
        {
            if (restrictToLevels != null)
            {
                for (int i = 0; i < gameLevelStream.streamLevels.Count; i++)
                {
                    bool isRestricted = false;
                    for (int j = 0; j < restrictToLevels.Length; j++)
                    {
                        if (restrictToLevels[j] == gameLevelStream.streamLevels[i].FullName)
                        {
                            isRestricted = true;
                            break;
                        }
                    }

                    if (!isRestricted)
                    {
                        gameLevelStream.streamLevels.RemoveAt(i);
                        i--;
                    }
                }
            }
            return gameLevelStream;
        }
    }
}
