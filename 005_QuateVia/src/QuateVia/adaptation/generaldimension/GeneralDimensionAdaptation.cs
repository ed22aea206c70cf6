/*
 * Chooses which kind of content, letters, syllables or words, each reading-practice trial uses,
 * builds the trial from that content, and feeds the learner's answers back into it.
 * SetupAdaptation reads the level's adaptation parameters and loads each active content type from
 * text resources. Letter contents are loaded first because syllable and word contents are built on
 * them, and the loaded set is cached per player. SetContent can replace the set with lists passed
 * in directly. Each call to GetNextTrialInternal either replays the last trial after a failure or
 * picks a content type at random, weighted by the learner's knowledge. PlayerSelectedAnswer and
 * TrialFinished then update knowledge, the repeat state and the trial budget, and EndAdaptation
 * records the percentages known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.adaptation.generaldimension;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.adaptation.generaldimension
{
    /// <summary>
    /// Manages logic about what kind of situations next trial will contain and also what kind of distractors it has.
    /// </summary>
    public class GeneralDimensionAdaptation : AdaptationBase, IDimensionAdaptation
    {
        /// <summary>
        /// Each member carries a Template attribute giving the value type that SetupAdaptation
        /// reads for it through GetAdaptationParam; the member name is the key looked up in the
        /// level's adaptation settings.
        /// </summary>
        public enum AdaptationParams {
            [Template(typeof(bool))]
            readOnly,
            
            [Template(typeof(ContentType))]
            onlyContentsType,
            
            [Template(typeof(string))]
            letterContentsFile,
            
            [Template(typeof(int))]
            forceDistractors,
            
            [Template(typeof(bool))]
            ignoreWeighedPerformance,
            
            [Template(typeof(int))]
            forceRepeatsAfterFailure,
            
            [Template(typeof(bool))]
            exactTrialCount,
            
            [Template(typeof(bool))]
            highlightOnLastTry
        };

        /// <summary>
        /// Resource paths passed to ResourceList.Instance.GetText when no custom letter file is
        /// configured.
        /// </summary>
        public const string DEFAULT_LETTER_CONTENTS_FILE = "levels/letter_contents";
        public const string DEFAULT_SYLLABLE_CONTENTS_FILE = "levels/syllable_contents";
        public const string DEFAULT_WORD_CONTENTS_FILE = "levels/word_contents";

        
        /// <summary>
        /// Static, so loaded contents outlive this instance and are reused by later levels for the
        /// same player ID. A cached entry holds the same dictionary object as currentContents, so
        /// entries added to one later appear in the other.
        /// </summary>
        private static Dictionary<long, Dictionary<ContentType, Contents>> playerContents = new Dictionary<long, Dictionary<ContentType, Contents>> ();
        /// <summary>
        /// Loaded contents by type; only types present here can produce trials, percentages or
        /// names.
        /// </summary>
        private Dictionary<ContentType, Contents> currentContents = new Dictionary<ContentType, Contents> ();

        /// <summary>
        /// Per-type switch taken from player progress or from SetContent; a type that is switched
        /// on but whose resource text is empty is switched back off during setup.
        /// </summary>
        private Dictionary<ContentType, bool> activeContents = new Dictionary<ContentType, bool>();
        
        
        /// <summary>
        /// Counts down once per finished trial that TrialFinished decides to count; zero ends the
        /// level, and int.MaxValue is used when no trial count is configured.
        /// </summary>
        int trialsLeft = 0;

        // Counter variable to count how many times in a row the player has failed level
        int repeatPreviousTrialCount = 0;

        // Used to determine when it's necessary to repeat the same trial again
        bool repeatPreviousTrial = false;

        /// <summary>
        /// One selector instance is handed to every contents object built here, so all content
        /// types share it.
        /// </summary>
        TargetSelector targetSelector = new TargetSelector ();

        /// <summary>
        /// Uncloned trial last built or replayed; TrialFinished reads its item count and the repeat
        /// path clones it.
        /// </summary>
        Trial previousTrial;

        // Adaptation parameter variables
        private int forceRepeatsAfterFailure = 0;
        /// <summary>
        /// When true, the last forced repeat is turned into a practice trial with the correct
        /// answer highlighted.
        /// </summary>
        private bool highlightOnLastTry = false;
        /// <summary>
        /// Type the current trial was drawn from; GetNextTrialInternal sets it and TrialFinished
        /// and PlayerSelectedAnswer route results to that contents object.
        /// </summary>
        private ContentType activeContentsType = ContentType.Undefined;
        /// <summary>
        /// Anything other than Undefined makes GetSuitableContents return this type on every draw,
        /// bypassing the weighted choice.
        /// </summary>
        private ContentType onlyContentsType = ContentType.Undefined;
        private bool exactTrialCount;
        private bool readOnly;
        /// <summary>
        /// True when the level names its own letter file; such contents are neither read from nor
        /// written to the per-player cache.
        /// </summary>
        private bool customContents = false;
        private bool ignoreWeighedPerformance = false;
        
        /// <summary>
        /// Must run before trials are requested: it fills activeContents, currentContents and
        /// trialsLeft, and it sets the static GeneralDimension.ItemKnowledgeLimit.
        /// </summary>
        public override void SetupAdaptation()
        {
            // Defaults to 6 when there are no level settings or the configured value is zero or
            // negative.
            int maxItems = 6;
            LevelSettings levelSettings = this.levelSettings;
            if (levelSettings != null) {
                maxItems = levelSettings.adaptationSettings.maxItems;
            }
            
            int forceDistractors = 0;

            if (maxItems <= 0)
            {
                maxItems = 6;
            }

            string letterFile = null;
            customContents = false;
            // Each parameter keeps its current field value as the default, so a level that omits
            // one inherits whatever an earlier setup left in this instance; onlyContentsType and
            // the letter file are reset every time.
            if (levelSettings != null && levelSettings.adaptationSettings.HasAdaptationParams) {
                readOnly = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.readOnly, readOnly);
                forceDistractors = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceDistractors, forceDistractors);
                onlyContentsType = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.onlyContentsType, ContentType.Undefined);
                letterFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.letterContentsFile, (string)null);
                if (letterFile != null) {
                    customContents = true;
                }
                ignoreWeighedPerformance = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.ignoreWeighedPerformance, ignoreWeighedPerformance);
                forceRepeatsAfterFailure = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
                exactTrialCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.exactTrialCount, exactTrialCount);
                highlightOnLastTry = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.highlightOnLastTry, highlightOnLastTry);
            }
            // Active flags come from the player's saved progress for each of the three types.
            activeContents[ContentType.Letters] = PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Letters);

            activeContents[ContentType.Syllables] = PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Syllables);
            activeContents[ContentType.Words] = PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Words);
            
            if (activeContents.Count <= 0) {
                activeContents[ContentType.Letters] = true;
                activeContents[ContentType.Syllables] = true;
                activeContents[ContentType.Words] = true;
            }
            
            long playerID = PlayerHandler.CurrentPlayer.playerID;
            // A cached set is reused only without a custom letter file; the loading steps below
            // then add only the types still missing from it.
            if (!customContents && playerContents.ContainsKey(playerID)) {
                // Load from cache
                currentContents = playerContents[playerID];
            }

            // The player's setting is written to a static, so it applies to every
            // GeneralDimension; -1 is used when the player has no value.
            GeneralDimension.ItemKnowledgeLimit = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.adaptationItemKnowledgeLimit, -1);
            
            // A custom letter file always rebuilds letter contents, even if letters are inactive
            // or already loaded.
            if (customContents) {
                LetterContents contents = new LetterContents(ResourceList.Instance.GetText(letterFile), letterFile, maxItems, forceDistractors, targetSelector);
                currentContents[ContentType.Letters] = contents;
            } else if (activeContents.ContainsKey(ContentType.Letters) &&
                activeContents[ContentType.Letters] && 
                !currentContents.ContainsKey(ContentType.Letters)) {
                letterFile = DEFAULT_LETTER_CONTENTS_FILE;
                string letterContents = ResourceList.Instance.GetText(letterFile);
                if (string.IsNullOrEmpty(letterContents)) {
                    Debug.Log("No letter contents file found");
                    activeContents[ContentType.Letters] = false;
                } else {
                    LetterContents contents = new LetterContents(letterContents, letterFile, maxItems, forceDistractors, targetSelector);
                    currentContents[ContentType.Letters] = contents;
                }
            }
                
            // Syllable and word contents take the letter contents as a constructor argument, so
            // the letter block above must run first.
            if (activeContents.ContainsKey(ContentType.Syllables) &&
                activeContents[ContentType.Syllables] &&
                !currentContents.ContainsKey(ContentType.Syllables)) {
                string syllableFile = DEFAULT_SYLLABLE_CONTENTS_FILE;
                string syllableContents = ResourceList.Instance.GetText(syllableFile);
                if (string.IsNullOrEmpty(syllableContents)) {
                    Debug.Log("No word syllable file found");
                    activeContents[ContentType.Syllables] = false;
                } else {
                    SyllableContents contents = new SyllableContents(syllableContents, syllableFile, currentContents[ContentType.Letters], targetSelector);
                    currentContents[ContentType.Syllables] = contents;
                }
            }
                
            if (activeContents.ContainsKey(ContentType.Words) && 
                activeContents[ContentType.Words] && 
                !currentContents.ContainsKey(ContentType.Words)) {
                string wordFile = DEFAULT_WORD_CONTENTS_FILE;
                string wordContents = ResourceList.Instance.GetText(wordFile);
                if (string.IsNullOrEmpty(wordContents)) {
                    Debug.Log("No word contents file found");
                    activeContents[ContentType.Words] = false;
                } else {
                    WordContents contents = new WordContents(wordContents, wordFile, currentContents[ContentType.Letters], targetSelector);
                    currentContents[ContentType.Words] = contents;
                }
            }

            // Stores the dictionary itself, so later changes to currentContents also appear in the
            // cache.
            if (!customContents && !playerContents.ContainsKey(playerID)) {
                playerContents[playerID] = currentContents; // cache
            }

            if (levelSettings != null) {
                trialsLeft = levelSettings.adaptationSettings.trialCount;
            }
            
            // A trial count of zero or below makes the level run until content runs out or the
            // caller stops it.
            if (trialsLeft <= 0) {
                trialsLeft = int.MaxValue;
            }
        }

        /// <summary>
        /// Replaces the content set with lists given directly as one flat list of section markers
        /// and items. The markers are the ContentType names, for example "Letters", "a", "b",
        /// "Syllables", "ba" gives letters "a\nb\n" and syllables "ba\n". Nothing here is cached
        /// per player.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            // A null or empty list leaves the contents set up earlier untouched.
            if (content == null || content.Count <= 0) {
                return;
            }

            int forceDistractors = 0;
            customContents = false;
            // All three types are switched off first, so only the sections found in the list end
            // up active.
            activeContents[ContentType.Letters] = false;
            activeContents[ContentType.Syllables] = false;
            activeContents[ContentType.Words] = false;
            
            LevelSettings levelSettings = this.levelSettings;
            if (levelSettings != null && levelSettings.adaptationSettings.HasAdaptationParams) {
                forceDistractors = levelSettings.adaptationSettings.GetAdaptationParam(GeneralDimensionAdaptation.AdaptationParams.forceDistractors, forceDistractors);
            }

            GeneralDimension.ItemKnowledgeLimit = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.adaptationItemKnowledgeLimit, -1);
            
            // The letters section runs up to the Syllables marker, or else the Words marker, or
            // else the end of the list. If that end marker comes before Letters, the loop adds no
            // items.
            if (content.Contains(ContentType.Letters.ToString())) {
                int listBegin = content.IndexOf(ContentType.Letters.ToString());
                int listEnd = content.IndexOf(ContentType.Syllables.ToString());
                if (listEnd < 0) {
                    listEnd = content.IndexOf(ContentType.Words.ToString());
                }

                if (listEnd < 0) {// Let's just assume it's the end of the list
                    listEnd = content.Count;
                }
                
                if (listBegin >= 0) {
                    StringBuilder sb = new StringBuilder();
                    for (int i = listBegin + 1; i < listEnd; i++) {
                        string item = content[i];
                        sb.Append(item);
                        sb.Append("\n");
                    }
                    
                    // Built from newline-joined items with a null content name, which keeps
                    // LetterDimension.loadContent from caching or reusing it under a name.
                    LetterContents contents = new LetterContents(new LetterDimension(ContentType.Letters, "Letters", sb.ToString(), null, RequirementType.knowsNothing, new global::QuateVia.adaptation.dimension.LetterDistractorGenerator(5, forceDistractors), 3, false, targetSelector));
                    activeContents[ContentType.Letters] = true;
                    currentContents[ContentType.Letters] = contents;
                }
            }
                
            // The syllables section ends at the Words marker or at the end of the list.
            if (content.Contains(ContentType.Syllables.ToString())) {
                int listBegin = content.IndexOf(ContentType.Syllables.ToString());
                int listEnd = content.IndexOf(ContentType.Words.ToString());

                if (listEnd < 0) {// Let's just assume it's the end of the list
                    listEnd = content.Count;
                }
                
                if (listBegin >= 0) {
                    StringBuilder sb = new StringBuilder();
                    for (int i = listBegin + 1; i < listEnd; i++) {
                        string item = content[i];
                        sb.Append(item);
                        sb.Append("\n");
                    }
                    SyllableContents contents = new SyllableContents(new GeneralDimension(ContentType.Syllables, sb.ToString(), null, "Syllables", QuateVia.game.GameSettings.dimensionSettings.generalDimensionContentRequirement, null, new GeneralDistractorGenerator(0), 4, false, targetSelector));
                    activeContents[ContentType.Syllables] = true;
                    currentContents[ContentType.Syllables] = contents;
                }
            }
                
            // The words section always runs to the end of the list, so it must be the last
            // section.
            if (content.Contains(ContentType.Words.ToString())) {
                int listBegin = content.IndexOf(ContentType.Words.ToString());
                int listEnd = content.Count;

                if (listBegin >= 0) {
                    StringBuilder sb = new StringBuilder();
                    for (int i = listBegin + 1; i < listEnd; i++) {
                        string item = content[i];
                        sb.Append(item);
                        sb.Append("\n");
                    }
                    WordContents contents = new WordContents(new GeneralDimension(ContentType.Words, sb.ToString(), null, "Words", QuateVia.game.GameSettings.dimensionSettings.generalDimensionContentRequirement, null, new GeneralDistractorGenerator(0), 4, false, targetSelector));
                    activeContents[ContentType.Words] = true;
                    currentContents[ContentType.Words] = contents;
                }
            }
        }

        /// <summary>
        /// Get active contents, that is contents that have been chosen by adaptation to be used at the moment.
        /// </summary>
        /// <returns>Dictionary</returns>
        public Dictionary<ContentType, bool> GetIncludedDimensions()
        {
            // Returns the live dictionary, so changes made by the caller affect this adaptation.
            return activeContents;
        }

        /// <summary>
        /// Does content exist in dimension
        /// </summary>
        public bool ContainsContent(ContentType content, string item)
        {
            // A type that is missing or switched off reports false without consulting its
            // contents.
            if (this.activeContents == null || !this.activeContents.ContainsKey(content) || !activeContents[content])
            {
                return false;
            }

            return currentContents[content].ContainsItem(item);
        }

        /// <summary>
        /// Return the percentage of how much player knows from selected content
        /// </summary>
        /// <param name="contentType">Type of Content letter/syllable/word</param>
        /// <returns>Percentage how much player knows from content</returns>
        public float GetPercentageKnown(ContentType contentType) {
            // Undefined and unloaded types report 0 known.
            if ((contentType == ContentType.Undefined) || !currentContents.ContainsKey(contentType)) {
                return 0;
            }
            return currentContents[contentType].GetPercentageKnown();
        }

        public string GetDimensionName(ContentType contentType)
        {
            if ((contentType == ContentType.Undefined) || !currentContents.ContainsKey(contentType))
            {
                return null;
            }
            return currentContents[contentType].GetName();
        }

        /// <summary>
        /// Returns how many trials are left.
        /// </summary>
        /// <returns></returns>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // The parameter has no effect; the same counter is returned either way.
            return trialsLeft;
        }
        
        /// <summary>
        /// Returns a clone, so the caller's changes never reach previousTrial, which the repeat
        /// path copies. Returns null when the budget is used up or no content type yields a trial.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            // Only exactly zero stops here; the int.MaxValue budget used for unlimited levels
            // never reaches zero in practice.
            if (trialsLeft == 0) {
                if (Game.IsDebugBuild) {
                    Debug.Log("No trials left");
                }
                return null;
            }
			
            // A failed or canceled trial is replayed before any new choice is made: the items are
            // reshuffled, and tryCount carries the repeat number, 1 for the first replay.
            if (repeatPreviousTrial) {
                repeatPreviousTrial = false;
                repeatPreviousTrialCount++;
                Trial repeatingTrial = previousTrial.Clone();
                repeatingTrial.Items.Shuffle();
                repeatingTrial.tryCount = repeatPreviousTrialCount; //To work with log
                // With forceRepeatsAfterFailure 2, the second replay has count 2, equal to the
                // limit, so only that final attempt shows the answer.
                if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure) {
                    repeatingTrial.practiceTrial = true;
                    repeatingTrial.SetHighlightCorrect(true);
                }
                return repeatingTrial;
            }
            
            // Also stores the choice in activeContentsType, which the fallback loop below may move
            // to another type.
            ContentType startContentType = activeContentsType = GetSuitableContents();
            if (startContentType == ContentType.Undefined) {
                return null;
            }
            
            // Cleared first so that a type that is missing from either dictionary counts as
            // yielding no trial.
            previousTrial = null;
            if (activeContents.ContainsKey(activeContentsType) && 
                currentContents.ContainsKey(activeContentsType)) {
                previousTrial = currentContents[activeContentsType].GetNextTrial();
            }
            
            // If there are no trials left with selected contents, let's move to easier ones
            while (previousTrial == null && activeContentsType > ContentType.Undefined) {//Null check
                // Steps down through the ContentType values one at a time until a loaded type
                // returns a trial or Undefined is reached.
                activeContentsType--;
                if (activeContents.ContainsKey(activeContentsType) && 
                currentContents.ContainsKey(activeContentsType)) {
                    previousTrial = currentContents[activeContentsType].GetNextTrial();
                }
            }

            if (previousTrial == null) {
                return null;//Null check
            }

            // Init sound our selves so that it's set up before first use and init any font.
            previousTrial.firstTarget.InitItemSound (true);
            // The stored trial is shuffled and tagged before cloning, so a later replay starts
            // from this same order and settings.
            previousTrial.Items.Shuffle ();
            previousTrial.ItemCase = GetItemCase ();
            previousTrial.contentType = activeContentsType;
            previousTrial.OverrideFont = levelSettings.itemSettings.font;
			
            return previousTrial.Clone ();
        }
        
        /// <summary>
        /// Returns the content type for the next new trial. When letters are well enough known and
        /// the dimension settings allow it, it draws a weighted random choice. The weights fall as
        /// each type's known and correct percentages rise, and syllables get whatever weight
        /// letters leave.
        /// </summary>
        private ContentType GetSuitableContents() {
            // A fixed content type skips every calculation below.
            if (onlyContentsType != ContentType.Undefined) {
                return onlyContentsType;
            }
            float letter_percent_correct			= 0;
            float syllable_percent_correct			= 0;
            float letter_percent_known				= 0;
            float syllable_percent_known			= 0;
            float syllable_chance					= 0;
            float word_chance						= 0;
            float letter_chance						= 0;
            
            int allowedLetterDimension = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Letters);
            int allowedSyllableDimension = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Syllables);
            int allowedWordDimension = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Words);
			
            if (activeContents.ContainsKey(ContentType.Letters) && currentContents.ContainsKey(ContentType.Letters)) {
                LetterContents letterContents = (LetterContents)currentContents[ContentType.Letters];
                letter_percent_known = letterContents.GetPercentageKnown();
                // Forces letters while letter knowledge is under the configured letters-only
                // limit, or when the settings allow letter dimensions (index 0 or more), or when
                // the latest allowed syllable dimension is exactly 0.
                if (letter_percent_known < QuateVia.game.GameSettings.dimensionSettings.generalDimensionLettersOnlyLimit || allowedLetterDimension >= 0 || allowedSyllableDimension == 0) {//Letters only unless letter dimension configuration allows syllables before
                    return ContentType.Letters;
                }
                letter_percent_correct = ignoreWeighedPerformance ? letter_percent_known : letterContents.GetCorrectPercentageWeighed();
				
                // With letters not fully known, the weight is 0.33 plus 0.67 × (1 − known ×
                // correct); known 0.8 and correct 0.9 give x = 0.72 and 0.33 + 0.67 × 0.28 =
                // 0.5176.
                if (letter_percent_known < 1f) {
                    letter_chance = 0.33f;
                    var differ = 1-letter_chance; // probability of all left
                    var x = letter_percent_known * letter_percent_correct;
                    letter_chance += (differ) - (x * differ);
                } else {
                    // Once every letter is known, the weight falls toward 0.05 as correctness
                    // rises; correct 0.9 gives 0.05 + 0.95 × 0.1 = 0.145.
                    var chance = 0.05f;
                    var diff = 1-chance;
                    letter_chance = chance + (diff - diff*letter_percent_correct);
                }
            }
            if (activeContents.ContainsKey(ContentType.Syllables) && currentContents.ContainsKey(ContentType.Syllables)) {
                SyllableContents wordContents = (SyllableContents)currentContents[ContentType.Syllables];
                syllable_percent_known = wordContents.GetPercentageKnown();
                syllable_percent_correct = ignoreWeighedPerformance ? syllable_percent_known : wordContents.GetCorrectPercentageWeighed();

                // Syllables start with whatever letters leave; after a letter weight of 0.5176
                // that is 0.4824.
                syllable_chance		= 1 - letter_chance;
				
                float minSyllableChance = 0.7f;
                // Below 0.7 correct, syllables keep the full leftover weight; only at 0.7 or above
                // does the reduction below apply.
                if (syllable_chance > 0 && syllable_percent_correct >= minSyllableChance) { //We've mastered the letters, increase positive knowledge based on correct knowledge
                    float x = syllable_percent_known*syllable_percent_correct;
                    float chance = 0.05f;
					
                    float maxChance = syllable_chance;
                    // With base 0.4824, syllables known 0.5 and correct 0.8: x = 0.4, so 0.05 ×
                    // 0.4824 + 0.95 × 0.4824 × 0.6 ≈ 0.2991.
                    syllable_chance = (chance*syllable_chance) + (1-chance)*(syllable_chance - x*syllable_chance);
                    float reliableSyllableLimit = 0.33333334f;
                    // At 90% correct or better, the syllable weight is capped at one third.
                    if (syllable_chance > reliableSyllableLimit && syllable_percent_correct >= 0.9) {
                        syllable_chance = Mathf.Min(syllable_chance, reliableSyllableLimit);
                    }
					
                    // If only a little of syllables are known, we want to maintain a minimal base rate for that content so that they don't fall behind for too much while this player is studying letters
                    if (syllable_percent_known <= 0.99 && syllable_chance < maxChance) {
                        float minSyllableContentsChance = QuateVia.game.GameSettings.dimensionSettings.minSyllableContentsChance;
                        // Raised to at least the configured minimum, but never above the weight
                        // syllables started with.
                        syllable_chance = Mathf.Min(Mathf.Max(syllable_chance, minSyllableContentsChance), maxChance);
                    }
                }
            }
            // Words take the rest only when no syllable dimension is allowed (negative index) and
            // the word allowance is not exactly 0; in the example that rest is 1 − 0.5176 − 0.2991
            // ≈ 0.1833.
            if (allowedSyllableDimension < 0 && allowedWordDimension != 0 &&
                        activeContents.ContainsKey(ContentType.Words) && currentContents.ContainsKey(ContentType.Words)) {
                word_chance = 1 - letter_chance - syllable_chance;
            }
            
            // Normalising makes the three weights sum to 1 whichever of them were computed.
            float chanceDiv = letter_chance + syllable_chance + word_chance;
            letter_chance /= chanceDiv;
            syllable_chance /= chanceDiv;
            word_chance /= chanceDiv;
            chanceDiv = letter_chance + syllable_chance + word_chance; // Should be 1 by now, but anyway...
            // The roll is split into consecutive bands of letters, then syllables, then words; in
            // the example, 0.6 exceeds 0.5176 but not 0.8167, so syllables are chosen.
            float result = UnityEngine.Random.value * chanceDiv;
            if (result <= letter_chance) {
                return ContentType.Letters;
            }
            if (result <= (letter_chance+syllable_chance)) {
                return ContentType.Syllables;
            } // else
            return ContentType.Words;
        }

        /// <summary>
        /// Called once per attempt after GetNextTrialInternal; it updates the contents chosen for
        /// that trial, decides whether the next call replays it and whether it uses up budget.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A canceled trial is replayed from a repeat count of zero without telling the
            // contents and without using budget.
            if (trialResult == TrialResult.Canceled) {
                repeatPreviousTrialCount = 0;
                repeatPreviousTrial = true;
                return;
            }
                
            if (trialResult != TrialResult.Skipped && trialResult != TrialResult.Canceled && !selectionLogicIsWorking) {
                UnityEngine.Debug.LogWarning("PlayerSelectedAnswer must be called at least once before trialFinished.");
            }
            
            // The contents receive the repeat count, so they can tell a first attempt from a
            // replay.
            currentContents[activeContentsType].TrialFinished(trialResult, previousTrial.Items.Count, repeatPreviousTrialCount);
            // With forceRepeatsAfterFailure 0 and exactTrialCount off, a failed trial uses no
            // budget, so the level only ends after that many first-try successes. With
            // exactTrialCount on, or once forced repeats run out, each trial counts once.
            if (trialResult != TrialResult.CorrectOnFirst) {
                if (repeatPreviousTrialCount < forceRepeatsAfterFailure) {
                    repeatPreviousTrial = true;
                } else if (exactTrialCount || (forceRepeatsAfterFailure > 0 && repeatPreviousTrialCount >= forceRepeatsAfterFailure)) {
                    trialsLeft--;
                }
            } else {
                trialsLeft--;
            }
            
            // The counter survives only while a replay is pending, so the next new trial starts
            // again at zero.
            if (!repeatPreviousTrial) {
                repeatPreviousTrialCount = 0;
            }
        }

        /// <summary>
        /// Called when player has selected an answer. Updates the adaptation by increasing or decreasing knowledges.
        /// </summary>
        /// <param name="selectedItem">Item that player has selected</param>
        ///<param name="correct">Was player correct with it or not</param>
        /// <param name="reliabilityMultiplier">If the adaptation does not want to take account the full reliability of player's performance (e.g. the answer is not really between wrong ones) apply a multiplier</param>
        /// <param name="correctAnswersVisible">Trial.correctAnswers</param>
        /// <param name="wrongAnswersVisible">Visible wrong answers from Trial.wrongAnswers</param>
        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            if (repeatPreviousTrialCount > 0) {//Failed already, user actions are irrelevant unless we increase the number of distractors in future trials
                reliabilityMultiplier = 0f;
            }
            selectionLogicIsWorking = true;
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);
            // Uses the counts of visible answers, so the change depends on how many options were
            // shown.
            float knowledgeChange = CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);
            
            // Knowledge changes only when exactly one correct answer and at least one wrong answer
            // were visible, and never in read-only mode.
            if (!readOnly && correctAnswersVisible.Count == 1 && wrongAnswersVisible.Count > 0) {
                currentContents[activeContentsType].PlayerSelectedSomething(selectedItem, knowledgeChange, correctAnswersVisible, wrongAnswersVisible);
            }
        }
        
        /// <summary>
        /// One entry per loaded contents object, keyed by its runtime type name.
        /// </summary>
        public override Dictionary<string, string> PrintState() {
            Dictionary<string, string> debugInfo = new Dictionary<string, string>();
            foreach (Contents contents in currentContents.Values) {
                string contentDebugInfo = contents.PrintState();
                debugInfo[contents.GetType().ToString()] = contentDebugInfo;
            }
            
            return debugInfo;
        }

        public int GetReachedDimension(ContentType contentType)
        {
            // An unloaded content type reports -1.
            if (!currentContents.ContainsKey(contentType)) {
                return -1;
            }
            return currentContents[contentType].GetReachedDimensionIndex();
        }
        
        /// <summary>
        /// Records the percentage known per content type with the player's total game time, then
        /// lets the dimension settings apply their triggers with this adaptation. Read-only levels
        /// record nothing.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result) {
            if (readOnly) {
                return;
            }
            // One slot per ContentType value, indexed by the type's numeric value; slots for types
            // with no loaded contents stay 0.
            short[] dimensions = new short[Enum.GetValues(typeof(ContentType)).Length];
            foreach (Contents contents in currentContents.Values) {
                int contentTypeIndex = (byte)contents.GetContentType();

                // Converts a fraction to whole percent by truncation: 0.756 becomes 75.
                short percentage = (short) (contents.GetPercentageKnown() * 100);
                dimensions[contentTypeIndex] = percentage;
            }
            PlayerHandler.CurrentPlayer.analysisData.AddDimensionAdaptationState(new DateTime(), PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeMS, dimensions);
            
            // Runs after the state is stored, with this adaptation passed in so the triggers can
            // query it.
            QuateVia.game.GameSettings.dimensionSettings.ApplyTriggers(this);
        }
    }
}
