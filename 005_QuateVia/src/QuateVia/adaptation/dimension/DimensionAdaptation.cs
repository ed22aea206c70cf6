/*
 * Chooses the next reading exercise from up to three content dimensions (letters, syllables,
 * words), each a Dimension built from a level text file with its own distractor generator.
 * SetupAdaptation must run first: it reads level settings, builds the dimensions and sets the
 * trial budget. Each round then follows GetNextTrialInternal, then one or more
 * PlayerSelectedAnswer calls, then TrialFinished. The shared fields activeContentType,
 * previousTrial and the repeat counters carry the current trial between those calls. A failed
 * trial can be served again before a new dimension is drawn, and EndAdaptation stores each
 * dimension's known percentage in the player's analysis data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public class DimensionAdaptation : AdaptationBase, IDimensionAdaptation
    {
        /// <summary>
        /// Setting keys read by SetupAdaptation; the Template attribute on each member gives the
        /// value type its setting holds (bool, int or string).
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))] readOnly,
            [Template(typeof(int))] onlyDimension,
            [Template(typeof(bool))] onlyHard,
            [Template(typeof(string))] dimension0File,
            [Template(typeof(string))] dimension1File,
            [Template(typeof(string))] dimension2File,
            [Template(typeof(int))] forceDistractors,
            [Template(typeof(int))] forceRepeatsAfterFailure,
            [Template(typeof(bool))] exactTrialCount,
            [Template(typeof(bool))] highlightOnLastTry,
            [Template(typeof(string))] distractors,
            [Template(typeof(bool))] useRandomSyllableDistractor,
            [Template(typeof(bool))] useRandomWordDistractor,
            [Template(typeof(int))] dimensionVariability0,
            [Template(typeof(int))] dimensionVariability1,
            [Template(typeof(int))] dimensionVariability2
        }

        /// <summary>
        /// Holds only the dimensions SetupAdaptation built, so every lookup below must allow a
        /// content type to be missing.
        /// </summary>
        private Dictionary<ContentType, Dimension> dimensions = new Dictionary<ContentType, Dimension>();
        /// <summary>
        /// Dimension of the trial now in play; TrialFinished and PlayerSelectedAnswer route results
        /// to dimensions[activeContentType], so it must stay unchanged until that trial and its
        /// repeats are finished.
        /// </summary>
        private ContentType activeContentType = ContentType.Undefined;

        private ItemCase trialItemCase;
        /// <summary>
        /// Normalised selection weights per dimension, rebuilt on every call to
        /// GetNextActiveContentType.
        /// </summary>
        private Dictionary<ContentType, float> randomizeDimension = new Dictionary<ContentType, float>();
        /// <summary>
        /// Number of repeats already served for previousTrial; zero on a fresh trial, reset by
        /// TrialFinished once no further repeat is scheduled.
        /// </summary>
        private int repeatPreviousTrialCount;
        private bool repeatPreviousTrial;
        /// <summary>
        /// The last freshly generated trial, kept so a failed trial can be cloned and served again.
        /// </summary>
        private Trial previousTrial;

        /// <summary>
        /// Remaining trial budget; 25 unless level settings give a positive trialCount.
        /// </summary>
        private int trialsLeft = 25;
        private bool exactTrialCount = true;
        private bool readOnly = false;
        /// <summary>
        /// Wrong answers across the whole level; GetScheduleTrainingLevel suggests nothing while
        /// this is 2 or less.
        /// </summary>
        private int mistakesCount = 0;

        private ContentType onlyContentType = ContentType.Undefined;
        private int forceRepeatsAfterFailure;
        private bool highlightOnLastTry = false;
        private bool useRandomSyllableDistractor = false;
        private bool useRandomWordDistractor = false;

        /// <summary>
        /// One selector instance passed to every dimension, so all dimensions share it.
        /// </summary>
        private TargetSelector targetSelector = new TargetSelector();

        public string GetDimensionName(ContentType type)
        {
            // Returns null for Undefined or for a dimension that was not built.
            if (type == ContentType.Undefined || !dimensions.ContainsKey(type))
                return null;
            return dimensions[type].DimensionName;
        }

        public float GetPercentageKnown(ContentType type)
        {
            // Missing dimensions report 0 here, whereas GetNextActiveContentType treats them as
            // fully known.
            if (type == ContentType.Undefined || !dimensions.ContainsKey(type))
                return 0;
            return dimensions[type].GetPercentageKnown();
        }

        /// <summary>
        /// Resets all tunables to defaults, overrides them from levelSettings.adaptationSettings
        /// when present, then builds the dimensions. It must run before any trial is requested,
        /// because GetNextTrialInternal and TrialFinished index into dimensions.
        /// </summary>
        public override void SetupAdaptation()
        {
            int forceDistractors = -1;
            onlyContentType = ContentType.Undefined;
            forceRepeatsAfterFailure = 1;
            bool onlyHard = false;
            highlightOnLastTry = false;
            string allDistractors = "";
            useRandomSyllableDistractor = false;
            useRandomWordDistractor = false;

            trialItemCase = PlayerHandler.CurrentPlayer.progress.GetLetterCase();


            // Maximum items shown in a letter trial; the letter distractor generator gets one
            // less, matching the trimming in GetNextTrialInternal that counts Count - 1 as
            // distractors.
            int dimLetterMaxToAsk = 6;

            var settingsForAllDimensions = levelSettings?.adaptationSettings;
            if (settingsForAllDimensions != null)
            {
                dimLetterMaxToAsk = settingsForAllDimensions.maxItems;
            }

            var dimensionFiles = new Dictionary<ContentType, string>()
            {
                { ContentType.Letters, "levels/letters.txt" },
                { ContentType.Syllables, "levels/syllables.txt" },
                { ContentType.Words, "levels/words.txt" }
            };

            // How many variants each dimension may use per item; letters default to 3, syllables
            // and words to 1.
            var dimVariability = new Dictionary<ContentType, int>()
            {
                { ContentType.Letters, 3 },
                { ContentType.Syllables, 1 },
                { ContentType.Words, 1 }
            };


            // Each parameter passes its current default, so a setting left out of the level keeps
            // the default assigned above.
            if (settingsForAllDimensions != null && settingsForAllDimensions.HasAdaptationParams)
            {
                useRandomSyllableDistractor = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.useRandomSyllableDistractor, false);
                useRandomWordDistractor = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.useRandomWordDistractor, false);
                forceDistractors = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.forceDistractors, forceDistractors);
                forceRepeatsAfterFailure = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
                readOnly = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.readOnly, false);
                exactTrialCount = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.exactTrialCount, true);

                int dimensionOnly = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.onlyDimension, -1);
                // The setting is zero-based and shifted by one, so 0 selects the enum value after
                // 0; -1 (the default) leaves all dimensions active.
                if (dimensionOnly >= 0) onlyContentType = (ContentType)(dimensionOnly + 1);

                onlyHard = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.onlyHard, false);
                highlightOnLastTry = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.highlightOnLastTry, false);
                allDistractors = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.distractors, allDistractors);
                dimensionFiles[ContentType.Letters] = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.dimension0File, dimensionFiles[ContentType.Letters]);
                dimensionFiles[ContentType.Syllables] = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.dimension1File, dimensionFiles[ContentType.Syllables]);
                dimensionFiles[ContentType.Words] = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.dimension2File, dimensionFiles[ContentType.Words]);
                dimVariability[ContentType.Letters] = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.dimensionVariability0, dimVariability[ContentType.Letters]);
                dimVariability[ContentType.Syllables] = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.dimensionVariability1, dimVariability[ContentType.Syllables]);
                dimVariability[ContentType.Words] = settingsForAllDimensions.GetAdaptationParam(AdaptationParams.dimensionVariability2, dimVariability[ContentType.Words]);
            }

            bool createLetterDimension = true;
            bool createSyllableDimension = true;
            bool createWordDimension = true;

            if (!createLetterDimension && !createSyllableDimension && !createWordDimension)
            {
                createLetterDimension = true;
                createSyllableDimension = true;
                createWordDimension = true;
            }

            // Because && binds tighter than ||, a dimension is built either when no single
            // dimension is forced, or when it is the forced one.
            if (onlyContentType == ContentType.Undefined && createLetterDimension || onlyContentType == ContentType.Letters)
            {
                Debug.Log("Init letter dimension " + dimensionFiles[ContentType.Letters]);
                // Letters require nothing; syllables and words below require letters, then letters
                // plus syllable structure, so the three form a progression.
                var letterDim = new Dimension(
                    this,
                    ContentType.Letters,
                    "Kirjaimet",
                    ResourceList.Instance.GetText(dimensionFiles[ContentType.Letters]),
                    RequirementType.knowsNothing,
                    new LetterDistractorGenerator(dimLetterMaxToAsk - 1, forceDistractors),
                    dimVariability[ContentType.Letters],
                    onlyHard,
                    targetSelector);
                dimensions[ContentType.Letters] = letterDim;
            }

            if (onlyContentType == ContentType.Undefined && createSyllableDimension || onlyContentType == ContentType.Syllables)
            {
                Debug.Log("Init syllable dimension " + dimensionFiles[ContentType.Syllables]);

                DistractorGenerator sd = null;
                // Syllables and words choose between a random distractor generator and a
                // language-specific one that also gets the distractors string.
                if (useRandomSyllableDistractor)
                {
                    sd = new RandomDistractorGenerator(forceDistractors);
                }
                else
                {
                    sd = new FinnishSyllableDistractorGenerator(forceDistractors, allDistractors);
                }
                var syllableDim = new Dimension(
                    this,
                    ContentType.Syllables,
                    "Tavut",
                    ResourceList.Instance.GetText(dimensionFiles[ContentType.Syllables]),
                    RequirementType.knowsCharacters,
                    sd,
                    dimVariability[ContentType.Syllables],
                    onlyHard,
                    targetSelector);
                dimensions[ContentType.Syllables] = syllableDim;
            }

            if (onlyContentType == ContentType.Undefined && createWordDimension || onlyContentType == ContentType.Words)
            {
                Debug.Log("Init word dimension " + dimensionFiles[ContentType.Words]);

                DistractorGenerator wd = null;
                if (useRandomWordDistractor)
                {
                    wd = new RandomDistractorGenerator(forceDistractors);
                }
                else
                {
                    wd = new FinnishWordDistractorGenerator(forceDistractors, allDistractors);
                }

                var wordDim = new Dimension(
                    this,
                    ContentType.Words,
                    "Sanat",
                    ResourceList.Instance.GetText(dimensionFiles[ContentType.Words]),
                    RequirementType.knowsAlphabetAndSyllableStructure,
                    wd,
                    dimVariability[ContentType.Words],
                    onlyHard,
                    targetSelector);
                dimensions[ContentType.Words] = wordDim;
            }

            // A trialCount of 0 or below keeps the default of 25.
            if (settingsForAllDimensions != null && settingsForAllDimensions.trialCount > 0)
                trialsLeft = settingsForAllDimensions.trialCount;

            if (trialsLeft < 0)
                trialsLeft = int.MaxValue;
        }

        /// <summary>
        /// Ignored: dimensions load their own item lists from files in SetupAdaptation.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
        }

        /// <summary>
        /// Returns the same budget whether or not practice trials are included.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        /// <summary>
        /// Returns null when the budget is spent or no dimension can supply a trial. Otherwise it
        /// serves a pending repeat, or draws a dimension, takes its next trial and prepares its
        /// items.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            if (trialsLeft <= 0) // Note: should not saturate to negative values, because of exactTrialCount
                return null;

            // A repeat reuses previousTrial without consulting any dimension, so activeContentType
            // and the dimension state stay those of the failed trial.
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                repeatPreviousTrialCount++;

                //When repeating trial, clone it and shuffle the trialItems, previousTrial doesn't shuffle it
                var t = previousTrial.Clone();
                t.Items.Shuffle();
                t.tryCount = repeatPreviousTrialCount;
                // With forceRepeatsAfterFailure = 2, the second repeat (count 2) is the last try
                // and is marked practice with the correct answer highlighted.
                if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure)
                {
                    t.practiceTrial = true;
                    t.SetHighlightCorrect(true);
                }

                return t;
            }

            activeContentType = GetNextActiveContentType();
            if (activeContentType == ContentType.Undefined)
                return null;

            previousTrial = null;
            if (dimensions.ContainsKey(activeContentType))
                previousTrial = dimensions[activeContentType].GetNextTrial();
            // If the drawn dimension has no trial or was not built, the loop steps down the enum
            // one value at a time until a dimension yields a trial or Undefined is reached. A
            // drawn Words dimension can thus fall back to Syllables and then Letters.
            while (previousTrial == null && activeContentType > ContentType.Undefined)
            {
                activeContentType -= 1;
                if (dimensions.ContainsKey(activeContentType))
                    previousTrial = dimensions[activeContentType].GetNextTrial();
            }

            if (previousTrial == null)
                return null;

            // Drops items from the end until at most maxDistractors remain besides one; with
            // maxDistractors 2 and 5 items, the last two are removed, leaving 3.
            if (maxDistractors > 0)
            {
                var items = previousTrial.Items;
                while (items.Count - 1 > maxDistractors)
                {
                    items.RemoveAt(items.Count - 1);
                }
            }

            previousTrial.firstTarget.InitItemSound(true);
            for (int i = 0; i < previousTrial.Items.Count; i++)
            {
                var item = previousTrial.Items[i];
                // Hyphens are removed from the displayed text before the item name is copied from
                // it below.
                item.RichText = item.RichText.Replace("-", string.Empty);
            }
            // Shuffling happens once here; repeats reshuffle their own clone, leaving this order
            // stored.
            previousTrial.Items.Shuffle();
            for (int i = 0; i < previousTrial.Items.Count; i++)
            {
                var trialItem = previousTrial.Items[i];
                trialItem.ItemCase = trialItemCase;
                trialItem.name = trialItem.RichText;
            }
            
            // Set after the fallback loop, so it records the dimension that actually produced the
            // trial.
            previousTrial.contentType = activeContentType;
            if (previousTrial.firstTarget == null)
            {
                Debug.LogWarning("No target in trial " + previousTrial);
            }
            else if (Game.IsDebugBuild)
            {
                Debug.Log("DimensionAdaptation gives " + previousTrial);
                Debug.Log("Trial target: " + previousTrial.firstTarget.RichText);
            }

            // The stored trial stays in previousTrial for repeats, and the caller receives Clone()
            // of it.
            return previousTrial.Clone();
        }

        /// <summary>
        /// Updates the active dimension, schedules a repeat after a failure while repeats remain,
        /// and spends the trial budget.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A finished trial that was neither skipped nor cancelled is rejected unless
            // PlayerSelectedAnswer has set selectionLogicIsWorking.
            if (trialResult != TrialResult.Skipped && trialResult != TrialResult.Canceled && !selectionLogicIsWorking)
            {
                Debug.LogError("PlayerSelectedAnswer must be called at least once before trialFinished.");
                return;
            }

            // Dimension updates are written only when not readOnly; the item count and repeat
            // count are passed so the dimension can weigh the result.
            dimensions[activeContentType].TrialFinished(trialResult, !readOnly, previousTrial.Items.Count, repeatPreviousTrialCount);

            // With forceRepeatsAfterFailure = 1: a first-try failure at count 0 schedules a
            // repeat. That repeat runs at count 1, and its finish schedules nothing, so the count
            // returns to 0.
            if (trialResult != TrialResult.CorrectOnFirst)
            {
                if (repeatPreviousTrialCount < forceRepeatsAfterFailure)
                {
                    repeatPreviousTrial = true;
                }
                // When exactTrialCount is false, only first-try successes spend the budget, so
                // failures and their repeats add extra trials.
                if (exactTrialCount)
                    trialsLeft--;
            }
            else
            {
                trialsLeft--;
            }

            if (!repeatPreviousTrial)
            {
                repeatPreviousTrialCount = 0;
            }
        }

        /// <summary>
        /// Draws a dimension at random, weighted by knowledge. A dimension known at least 99% gets
        /// 0.1. Otherwise letters get 1.6, and syllables and words get max(0, (letters known -
        /// 0.45) * 2).
        /// </summary>
        private ContentType GetNextActiveContentType()
        {
            // A forced dimension skips the draw entirely.
            if (onlyContentType != ContentType.Undefined)
                return onlyContentType;
            randomizeDimension.Clear();
            var dimProgress = new Dictionary<ContentType, float>();

            float sum = 0;
            foreach (ContentType c in Enum.GetValues(typeof(ContentType)))
            {
                // If the dimension doesn't exists, assume it has 100% knowledge
                if (!dimensions.ContainsKey(c))
                    dimProgress[c] = 1;
                else
                    dimProgress[c] = dimensions[c].GetPercentageKnown();
                
                if (dimensions.ContainsKey(c))
                {
                    if (dimProgress[c] >= 0.99f)
                    {
                        randomizeDimension[c] = 0.1f;
                    }
                    else
                    {
                        // Worked case: letters at 0.7 give syllables and words 0.5 each, so the
                        // sum is 2.6 and letters are drawn with probability about 0.62. At 0.45 or
                        // below only letters can be drawn.
                        if (c == ContentType.Words)
                        {
                            randomizeDimension[c] = Mathf.Max(0f, (dimProgress[ContentType.Letters] - 0.45f) * 2f);
                        }
                        else if (c == ContentType.Syllables)
                        {
                            randomizeDimension[c] = Mathf.Max(0, (dimProgress[ContentType.Letters] - 0.45f) * 2f);
                        }
                        else
                        {
                            randomizeDimension[c] = 1.6f;
                        }
                    }
                    sum += randomizeDimension[c];
                }
            }

            // Dividing by the sum turns the weights into probabilities that add to 1.
            var tempD = new Dictionary<ContentType, float>();
            foreach (var kvPair in randomizeDimension)
            {
                tempD[kvPair.Key] = kvPair.Value / sum;
            }
            randomizeDimension = tempD;

            // Roulette selection: Random.value lies in [0, 1] and is matched to the slice whose
            // cumulative range contains it.
            float value = UnityEngine.Random.value;
            float acc = 0;
            foreach (var kvPair in randomizeDimension)
            {
                if (value >= acc && value < acc + kvPair.Value)
                {
                    return kvPair.Key;
                }
                acc += kvPair.Value;
            }

            // Reached when no dimension was built or no slice matched the drawn value; the caller
            // then returns no trial.
            return ContentType.Undefined;
        }

        /// <summary>
        /// Counts mistakes, marks that an answer was given, and passes the computed knowledge
        /// change to the active dimension unless readOnly.
        /// </summary>
        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            // Answers on repeated trials get zero reliability in the knowledge calculation, since
            // the player has already seen the correct answer.
            if (repeatPreviousTrialCount > 0)
                reliabilityMultiplier = 0;

            if (!correct)
                mistakesCount++;
            selectionLogicIsWorking = true;
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);
            float knowledgeChange = CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);
            if (Game.IsDebugBuild)
            {
                Debug.Log("Selected " + selectedItem + " " + (correct ? "Correct" : "Incorrect") + " Reliability:" + reliabilityMultiplier + " Guess chance:" + (float)correctAnswersVisible.Count / (correctAnswersVisible.Count + wrongAnswersVisible.Count) + " Knowledge Change: " + knowledgeChange);
            }

            if (!readOnly)
            {
                dimensions[activeContentType].PlayerSelectedSomething(selectedItem, knowledgeChange);
            }
        }

        /// <summary>
        /// Returns a training level from levelSettings.trainingLevels, or the string "NULL" when
        /// none is suggested; any exception also yields "NULL".
        /// </summary>
        public override string GetScheduleTrainingLevel()
        {
            try
            {
                if (mistakesCount <= 2)
                    return "NULL";

                string trainingLevels = levelSettings.trainingLevels;
                if (string.IsNullOrEmpty(trainingLevels))
                    return "NULL";

                //letters, syllables, words
                ContentType currentC = ContentType.Undefined;
                // Finds the first built dimension in enum order to seed the minimum; Undefined is
                // skipped only by continuing past it.
                foreach (ContentType c in (ContentType[]) Enum.GetValues(typeof(ContentType)))
                {
                    currentC = c;
                    if (dimensions.ContainsKey(currentC))
                        break;
                }

                if (currentC == ContentType.Undefined)
                {
                    Debug.LogError("Didn't find the first dimension!");
                    return "NULL";
                }

                var minContentType = dimensions[currentC].ContentType;
                var minCorrectPercentage = dimensions[currentC].GetCorrectPercentageValuedByGuessChance();

                if (Game.IsDebugBuild)
                    Debug.Log("Correct percentages: " + minCorrectPercentage);

                foreach (var dimension in dimensions.Values)
                {
                    // Other dimensions are compared only while GetNextTrial still returns a trial
                    // for them.
                    if (dimension.ContentType != currentC && dimension.GetNextTrial() != null)
                    {
                        float cp = dimension.GetCorrectPercentageValuedByGuessChance();
                        if (cp < minCorrectPercentage)
                        {
                            minContentType = dimension.ContentType;
                            minCorrectPercentage = cp;
                        }
                    }
                }
                
                // No suggestion when even the weakest dimension scores above 0.7 or when the
                // weakest is syllables.
                if (minCorrectPercentage > 0.7f)
                    return "NULL";

                if (minContentType == ContentType.Syllables)
                    return "NULL";

                // The space-separated list is indexed by the content type's integer value; if the
                // list is too short, the first entry is used instead. For example, an index of 3
                // with two entries returns the first.
                var splitted = trainingLevels.Split(' ');

                var trainingLevel = splitted[0];
                if (splitted.Length > (int) minContentType)
                    trainingLevel = splitted[(int) minContentType];

                return trainingLevel;
            }
            catch (Exception)
            {
            }

            return "NULL";
        }

        /// <summary>
        /// Writes one snapshot of known percentages to the player's analysis data; nothing is
        /// recorded in readOnly mode.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            if (readOnly)
                return;

            // One slot per ContentType value, indexed by its integer value; -1 marks dimensions
            // that were not built.
            short[] percentageKnownByDimension = new short[Enum.GetValues(typeof(ContentType)).Length];
            for (int i = 0; i < percentageKnownByDimension.Length; i++)
            {
                percentageKnownByDimension[i] = -1;
            }

            foreach (Dimension d in dimensions.Values)
            {
                // Stored as a whole percentage; the cast truncates, so 0.876 becomes 87.
                percentageKnownByDimension[(int)d.ContentType] = (short)(d.GetPercentageKnown() * 100);
                if (Game.IsDebugBuild) Debug.Log(" - Dimension " + d.ContentType + " percentage: " + percentageKnownByDimension[(int)d.ContentType]);
            }

            PlayerHandler.CurrentPlayer.analysisData.AddDimensionAdaptationState(
                new DateTime(),
                PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeMS,
                percentageKnownByDimension
                );
        }

        /// <summary>
        /// One entry per built dimension, keyed by its content type name.
        /// </summary>
        public override Dictionary<string, string> PrintState()
        {
            var info = new Dictionary<string, string>();
            foreach (Dimension d in dimensions.Values)
            {
                info[d.ContentType.ToString()] = d.PrintState();
            }

            return info;
        }

        /// <summary>
        /// Lists all three content types as included, independent of which dimensions
        /// SetupAdaptation built.
        /// </summary>
        public Dictionary<ContentType, bool> GetIncludedDimensions()
        {
            var result = new Dictionary<ContentType, bool>();
            result.Add(ContentType.Letters, true);
            result.Add(ContentType.Syllables, true);
            result.Add(ContentType.Words, true);
            return result;
        }
    }
}
