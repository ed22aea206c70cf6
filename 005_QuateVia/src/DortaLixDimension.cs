/*
 * Chooses each trial's target for one practice dimension and assembles the answer choices shown
 * with it. Content text is parsed into difficultyAdjustedContent. getNextTrial picks a known
 * (easy) or not-yet-known (hard) entry depending on the success rate over the last ten answers. It
 * then asks the distractor generator for choices and filters or tops them up by regularity type.
 * trialFinished and playerSelectedSomething must follow each getNextTrial, since they act on the
 * previousContent it sets, update PlayerKnowledge and reorder the list so known entries come
 * first. LoadIrregularMaps must run before classifyWordType, which reads the shared static map.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using System;
using QuateVia.ingame;

public class DortaLixDimension {
    /// <summary>
    /// Size of the rolling answer window; getCorrectPercentage drops the oldest entries beyond it.
    /// </summary>
    private static int correctPercentageFromTrials = 10;
    /// <summary>
    /// Shared by all dimensions and filled by LoadIrregularMaps; classifyWordType reads it, so it
    /// needs loading first.
    /// </summary>
    private static Dictionary<string, ContentRegularityType> contentRegularityMap;
    private ContentRegularityType contentType;
    private bool letterDimension;
    private bool assumeLetterKnowledge;

    /// <summary>
    /// Reads irregular1.txt and irregular2.txt, casting the loop index to ContentRegularityType, so
    /// file 1 maps to enum value 1 and file 2 to value 2. Each non-blank line, with dashes removed
    /// and lowercased, becomes a key. A word listed in both files keeps the second file's type. A
    /// failure on one file is logged and the other is still attempted. A new dictionary is built
    /// each call, so earlier entries are discarded.
    /// </summary>
    public static void LoadIrregularMaps() {
        contentRegularityMap = new Dictionary<string, ContentRegularityType>();
        for (int i = 1; i < 3; i++) {
            try {
                string resourceName = "levels/irregular" + i + ".txt";
                TextReader reader = new StringReader(QuateVia.ResourceList.Instance.GetText(resourceName));
                using (reader) {
                    ContentRegularityType irregularType = (ContentRegularityType)i;
                    string line;
                    int count = 0;
                    while ((line = reader.ReadLine()) != null) {
                        line = stripDashes(line.Trim());
                        if (line.Length == 0) continue;
                        contentRegularityMap[line.ToLowerInvariant()] = irregularType;
                        count++;
                    }
                }
            }
            catch (Exception) {
                Debug.LogError("Unable to load irregular words!");
            }
        }
    }

    /// <summary>
    /// Hyphenated and plain spellings then compare equal, e.g. "a-b-c" becomes "abc".
    /// </summary>
    private static string stripDashes(string word) {
        return word.Replace("-", "");
    }

    /// <summary>
    /// Normalizes the word the same way as the map keys, so lookups ignore case and dashes. Any
    /// word in neither file counts as TYPE_REGULAR.
    /// </summary>
    public static ContentRegularityType classifyWordType(string word) {
        word = stripDashes(word.ToLowerInvariant());
        if (contentRegularityMap.ContainsKey(word)) return contentRegularityMap[word];
        return ContentRegularityType.TYPE_REGULAR;
    }

    public void setAssumeLetterKnowledge(bool letterKnowledge) {
        assumeLetterKnowledge = letterKnowledge;
    }

    /// <summary>
    /// Below this success rate getNextTrial serves easy (known) targets; at or above it, hard ones.
    /// </summary>
    double targetCorrectPercentage = 0.75;
    /// <summary>
    /// One score per answered trial from trialFinished: positive for a first-try correct answer,
    /// 0.0 otherwise.
    /// </summary>
    private LinkedList<double> previousTrialAnswers = new LinkedList<double>();

    // By default, a content is considered known after correctLimit of correct answers.
    protected int correctLimit = 3;

    private bool onlyHard;
    private bool onlyEasy;
    private string dimensionName;
    private int position;

    /// <summary>
    /// All entries in order. The order matters: getHardTarget takes the first unknown entries,
    /// pickUniqueDistractor takes the first ten plain ones, and the letter generator weights
    /// distractors by index distance. playerSelectedSomething reorders it with known entries first.
    /// </summary>
    protected List<ContentData> difficultyAdjustedContent = new List<ContentData>();

    private TargetSelector targetSelector;
    protected RequirementType requirementType;
    protected DortaLixDistractorGenerator distractorGenerator;
    private MersenneTwister rand = new MersenneTwister();

    /// <summary>
    /// Upper bound on how many unknown entries getHardTarget considers, taken in list order.
    /// </summary>
    private int howManyTargetsForHard;
    /// <summary>
    /// Set at the end of getNextTrial; trialFinished and playerSelectedSomething record results
    /// against it.
    /// </summary>
    private ContentData previousContent;

    /// <summary>
    /// maxItems counts the target as one item, so the generator gets maxItems - 1 as its maximum
    /// distractor count. The 3 passed to the generator is the distractor count an entry must reach
    /// before isKnown can treat it as known.
    /// </summary>
    public DortaLixDimension(int position, int maxItems, int howManyTargetsForHard, int minDistractors, int forceDistractors, string name,
            string contents, TargetSelector targetSelector, bool onlyEasy, bool onlyHard, ContentRegularityType type) {
        this.position = position;
        this.dimensionName = name;
        this.howManyTargetsForHard = howManyTargetsForHard;
        this.onlyHard = onlyHard;
        this.onlyEasy = onlyEasy;
        this.targetSelector = targetSelector;
        this.contentType = type;
        this.targetCorrectPercentage = 0.75;
        readContent(contents);

        // Check if all contents are letters
        bool onlyLetters = true;
        // The dimension is letters-only when every plain entry is one character and every instance
        // of a #M entry is at most one character. Example: entries "a", "b" plus "#M x y" stay
        // letters, while an entry "ab" makes it a word dimension.
        foreach (ContentData data in difficultyAdjustedContent) {
            if (data.content.Length != 1 && data.instances.Count == 0) {
                onlyLetters = false;
                break;
            }
            if (data.instances.Count > 0) {
                foreach (string instanceContent in data.instances) {
                    if (instanceContent.Length > 1) {
                        onlyLetters = false;
                        break;
                    }
                }
            }
        }
        this.letterDimension = onlyLetters;

        // Create distractor generator version based on whether this is a letter or word dimension.
        if (hasOnlyLetters()) {
            distractorGenerator = new DortaLixLetterDistractorGenerator(maxItems - 1, 3, minDistractors,
                forceDistractors);

            requirementType = RequirementType.knowsNothing;
        } else {
            distractorGenerator = new DortaLixWordDistractorGenerator(maxItems - 1, 3, minDistractors,
                forceDistractors);

            requirementType = RequirementType.knowsCharacters;
        }
    }

    /// <summary>
    /// Blank lines and lines starting with ";" are skipped, and commas act as spaces. A plain line
    /// "a b c" adds three separate entries "a", "b", "c" in that order. A "#M" line becomes one
    /// entry whose content is its first token and whose instances are the remaining tokens. Any
    /// exception is logged, and the entries read so far are kept.
    /// </summary>
    private void readContent(string contents) {
        try {
            using (TextReader reader = new StringReader(contents)) {
                string line = null;
                while ((line = reader.ReadLine()) != null) {
                    line = line.Trim();

                    if (line.Length == 0 || line.StartsWith(";")) continue; // ignore line

                    ContentData data = new ContentData();
                    // Splitting on single spaces can yield empty tokens, which the loops below
                    // skip.
                    string[] elements = line.Replace(",", " ").Split(' ');
                    data.content = stripDashes(elements[0]);

                    // Plain entries are added before their following tokens to keep file order; #M
                    // entries are added only after their instances are collected.
                    if (!line.StartsWith("#M")) {
                        difficultyAdjustedContent.Add(data);
                    }

                    if (elements.Length > 1) {
                        if (line.StartsWith("#M")) {
                            // ##Syllable name
                            for (int i = 1; i < elements.Length; i++) {
                                if (elements[i].Trim().Length != 0) {
                                    data.instances.Add(stripDashes(elements[i]));
                                }
                            }
                        } else {
                            for (int i = 1; i < elements.Length; i++) {
                                if (elements[i].Trim().Length != 0) {
                                    ContentData instanceData = new ContentData();
                                    instanceData.content = stripDashes(elements[i].Trim());
                                    difficultyAdjustedContent.Add(instanceData);
                                }
                            }
                        }
                    }
                    if (line.StartsWith("#M")) {
                        difficultyAdjustedContent.Add(data);
                    }
                }
            }
        }
        catch (Exception e) {
            Debug.LogError(e);
        }
    }

    public bool hasOnlyLetters() {
        return letterDimension;
    }

    /// <summary>
    /// Makes up to 100 attempts. Easy is chosen when onlyEasy is set, or when the rate is below
    /// target and onlyHard is not set. If no easy target exists, position 0 falls back to hard and
    /// other positions return null. The hard path falls back to easy. A pick is retried when the
    /// previous trial was an ä/e or å/o irregular type and this target contains one of those
    /// letters; after 100 retries the last pick is used anyway. With no recorded answers the rate
    /// is NaN, the comparison is false, and the hard path runs unless onlyEasy.
    /// </summary>
    public Trial getNextTrial(ContentRegularityType lastTrialType) {
        ContentData newContentData = null;
        string newContent = null;
        double curCorrectPerc = getCorrectPercentage();
        bool validTrial = false;
        int tries = 0;

        while (!validTrial && tries++ < 100) {
            // && binds tighter than ||, so this is onlyEasy || (rate below target && !onlyHard).
            if (onlyEasy || curCorrectPerc < targetCorrectPercentage && !onlyHard) {
                newContentData = getEasyTarget();
                newContent = getTarget(newContentData);
                if (newContent == null) {
                    if (position == 0) {
                        newContentData = getHardTarget();
                        newContent = getTarget(newContentData);
                    }
                    else return null;
                }
            } else {
                newContentData = getHardTarget();
                newContent = getTarget(newContentData);
                if (newContent != null) {
                    // Only a successfully picked hard target has its shown count cleared;
                    // getEasyTarget later favors least-shown entries.
                    PlayerKnowledge.ResetShownCount(newContentData.content);
                }
                if (newContent == null) {
                    newContentData = getEasyTarget();
                    newContent = getTarget(newContentData);
                }
            }
            if (newContent == null) return null;
            validTrial = true;

            string theContent = newContent.ToLowerInvariant();
            if (lastTrialType == ContentRegularityType.TYPE_IRREGULAR_Ä_E &&
                    (theContent.Contains("ä") || theContent.Contains("e"))) validTrial = false;
            if (lastTrialType == ContentRegularityType.TYPE_IRREGULAR_Å_O &&
                    (theContent.Contains("å") || theContent.Contains("o"))) validTrial = false;
        }

        // Counted once per trial after the retry loop, so rejected picks are not counted.
        PlayerKnowledge.IncreaseShownCount(newContentData.content, 1);
        Trial trial = new Trial();
        TrialItem contentTrialItem = new TrialItem(newContent, newContent);
        contentTrialItem.isTarget = true;
        trial.AddItem(contentTrialItem);

        List<TrialItem> distractors = distractorGenerator.getDistractors (difficultyAdjustedContent,
            contentTrialItem, newContentData);

        // For word dimensions with at least three entries, up to two generated distractors are
        // swapped for real entries from the list. Example: with 3 distractors and a plain target,
        // numBundled is 2, so the last two are removed and two list words added. For a #M target
        // with 3 instances and 3 distractors, numBundled = max(0, 2 - min(3, 2)) = 0, so the
        // instance distractors stay.
        if (!letterDimension && difficultyAdjustedContent.Count >= 3) {
            string[] newDistractors = new string[2];
            int count = 0;
            int numBundled = Math.Min(2, distractors.Count);
            if (newContentData.instances.Count > 0) {
                numBundled = Math.Max(0, numBundled - Math.Min(distractors.Count, newContentData.instances.Count - 1));
            }

            for (int i = 0; i < numBundled; i++) {
                // Removes from the end, where the generator appends its generated words after any
                // instances.
                if (distractors.Count > 0) distractors.RemoveAt(distractors.Count - 1);
            }

            for (; count < numBundled; count++) {
                // Passing count makes each new pick also differ from newDistractors[0..count).
                string newDist = pickUniqueDistractor(newContent, distractors, newDistractors, count, null);
                newDistractors[count] = newDist;
            }
            for (int i = 0; i < count; i++) {
                TrialItem distItem = new TrialItem(newDistractors[i], newDistractors[i]);
                distractors.Add(distItem);
            }
        }

        // Kept so every distractor removed by filtering is replaced one for one.
        int originalDistractorsCount = distractors.Count;
        string[] badLetters = null;

        // In an irregular dimension, distractors containing its confusable letters are dropped
        // unless they are listed as the same irregular type. In a regular dimension after an
        // irregular trial, every distractor with the previous trial's letters is dropped, and
        // badLetters keeps replacements free of them. The else branch covers every non-regular
        // last type other than ä/e.
        if (contentType == ContentRegularityType.TYPE_IRREGULAR_Ä_E) {
            removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_IRREGULAR_Ä_E, true, "ä", "e");
        }
        else if (contentType == ContentRegularityType.TYPE_IRREGULAR_Å_O) {
            removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_IRREGULAR_Å_O, true, "å", "o");;
        }
        else if (contentType == ContentRegularityType.TYPE_REGULAR && lastTrialType != ContentRegularityType.TYPE_REGULAR) {
            if (lastTrialType == ContentRegularityType.TYPE_IRREGULAR_Ä_E) {
                badLetters = new string[] { "ä", "e" };
                removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_REGULAR, false, "ä", "e");
            }
            else {
                badLetters = new string[] { "å", "o" };
                removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_REGULAR, false, "å", "o");
            }
        }

        // Zero when no filter ran or nothing was dropped.
        int newDistractorsToBeGenerated = (originalDistractorsCount - distractors.Count);

            // Create new distractors that are all different from each other too
        for (int i = 0; i < newDistractorsToBeGenerated; i++) {
            // badLetters is null for irregular dimensions, so replacements there are not checked
            // for letters.
            string newDist = pickUniqueDistractor(newContent, distractors, badLetters);

            TrialItem distItem = new TrialItem(newDist, newDist);
            distractors.Add(distItem);
        }

        trial.AddItems(distractors);

        // Later result-recording calls act on this entry.
        previousContent = newContentData;
        return trial;
    }

    /// <summary>
    /// Walks backward so RemoveAt does not skip the following item. The text is lowercased first;
    /// with filterByType, a distractor classified as the given type is kept even if it contains the
    /// letters.
    /// </summary>
    private void removeUnwantedDistractors(List<TrialItem> distractors, ContentRegularityType type, bool filterByType, 
            string bad1, string bad2) {
        for (int i = distractors.Count - 1; i >= 0; i--) {
            string old = distractors[i].RichText.ToLowerInvariant();
            if (filterByType && classifyWordType (old) == type) continue; // we can keep it
            if (old.Contains (bad1) || old.Contains (bad2)) {
                distractors.RemoveAt (i);
            }
        }
    }

    /// <summary>
    /// Draws from the first ten plain entries (no instances) in list order, retrying up to 100
    /// times. A draw must differ, ignoring case, from the target, from dists[0..i) and from every
    /// current distractor, and must contain none of badLetters. After 100 failures the last draw is
    /// returned even if it clashes. Because the list holds known entries first, the pool leans
    /// toward known ones.
    /// </summary>
    private string pickUniqueDistractor(string target, List<TrialItem> distractors, string[] dists, int i, string[] badLetters) {
        bool sameAsAnother = true;
        int retries = 0;
        string newDist = "";

        // Filter out the ones that have instances
        List<ContentData> contentCandidates = new List<ContentData>();
        for (int j = 0; j < difficultyAdjustedContent.Count; j++) {
            ContentData dist = difficultyAdjustedContent[j];
            if (dist.instances.Count > 0) continue;
            contentCandidates.Add(dist);
            if (contentCandidates.Count >= 10) break;
        }

        while (sameAsAnother && retries++ < 100) {
            newDist = contentCandidates[RandRange.RandInt(0, contentCandidates.Count)].content;
            sameAsAnother = false;
            if (newDist.EqualsIgnoreCase(target)) {
                sameAsAnother = true;
                continue;
            }

            if (dists != null) {
                for (int j = 0; j < i; j++) {
                    if (newDist.EqualsIgnoreCase(dists[j])) {
                        sameAsAnother = true;
                        break;
                    }
                }
                if (sameAsAnother) continue;
            }
            for (int j = 0; j < distractors.Count; j++) {
                if (newDist.EqualsIgnoreCase(distractors[j].RichText)) {
                    sameAsAnother = true;
                    break;
                }
            }
            if (sameAsAnother) continue;

            if (badLetters != null) {
                for (int j = 0; j < badLetters.Length; j++) {
                    if (newDist.Contains(badLetters[j])) {
                        sameAsAnother = true;
                        break;
                    }
                }
            }
        }
        return newDist;
    }

    private string pickUniqueDistractor(string target, List<TrialItem> distractors, string[] badLetters) {
        return pickUniqueDistractor(target, distractors, null, 0, badLetters);
    }

    private void printAdjustedContentData(bool shownCount) {
    }

    /// <summary>
    /// Trims the window here rather than when answers are added, then returns the share of positive
    /// scores. Example: 0.75, 0, 0.5, 0 gives 2/4 = 0.5. An empty window gives 0/0, which is NaN.
    /// </summary>
    public double getCorrectPercentage() {
        while (previousTrialAnswers.Count > correctPercentageFromTrials) {
            previousTrialAnswers.RemoveFirst();
        }

        double count = 0;
        foreach (double d in previousTrialAnswers) {
            if (d > 0) count++;
        }

        var percentage = count / previousTrialAnswers.Count;
        return percentage;
    }

    /**
     * By default, simply look for the next "non known" target
     */
    private ContentData getHardTarget() {
        // Collects, in list order, up to howManyTargetsForHard entries that are not known and pass
        // canAsk. Returns null if none qualify. For letter dimensions the first candidate is added
        // twice more. Example: [4, 7] becomes [4, 7, 4, 4], so the earliest unknown letter is
        // weighted 3 to 1.
        List<int> dataCandidates = new List<int>();
        for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
            if ((isKnown(difficultyAdjustedContent[i].content)) ||
                (!canAsk(difficultyAdjustedContent[i]))) continue;
            dataCandidates.Add(i);
            if (dataCandidates.Count >= howManyTargetsForHard) {
                break;
            }
        }

        if (dataCandidates.Count == 0) return null;

        if (hasOnlyLetters()) {
            dataCandidates.Add(dataCandidates[0]);
            dataCandidates.Add(dataCandidates[0]);
        }

        int index = targetSelector.GetTarget(dataCandidates, rand);
        return difficultyAdjustedContent[index];
    }

    private ContentData getEasyTarget() {
        // Takes every known entry, then appends the least-shown ones twice more. Example: known
        // entries a, b, c shown 2, 1, 1 times give [a, b, c, b, b, c, c], so b and c each get 3/7.
        // Returns null when nothing is known.
        List<int> dataCandidates = new List<int>();
        for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
            if (!isKnown(difficultyAdjustedContent[i].content)) continue;
            dataCandidates.Add(i);
        }

        if (dataCandidates.Count > 0) {
            int minTimes = PlayerKnowledge.GetShownCount (difficultyAdjustedContent [dataCandidates [0]].content);
            for (int i = 0; i < dataCandidates.Count; i++) {
                int times = PlayerKnowledge.GetShownCount (difficultyAdjustedContent [dataCandidates [i]].content);
                if (times < minTimes) minTimes = times;
            }
            // Pick only ones that have been seen at the minimum times
            List<int> dataCandidatesSelected = new List<int>();
            for (int i = 0; i < dataCandidates.Count; i++) {
                if (PlayerKnowledge.GetShownCount (difficultyAdjustedContent [dataCandidates [i]].content) == minTimes) {
                    dataCandidatesSelected.Add (dataCandidates [i]);
                }
            }
            foreach (int dataCandidate in dataCandidatesSelected) {
                for (int i = 0; i < 2; i++) { // add twice to increase likelihood of being chosen
                    dataCandidates.Add (dataCandidate);
                }
            }

            int index = targetSelector.GetTarget(dataCandidates, rand);
            return difficultyAdjustedContent[index];
        }
        return null;
    }

    protected bool knowsAlphabet(string content) {
        // Each letter character must be known as a single-character entry. Non-letters are
        // ignored, so a string without letters passes.
        for (int i = 0; i < content.Length; i++) {
            if (Char.IsLetter(content[i])) {
                if (!isKnown(content[i].ToString())) {
                    return false;
                }
            }
        }
        return true;
    }

    private string getTarget(ContentData targetData) {

        // Plain entries return their content. For #M entries in word dimensions, only instances
        // whose letters are all known are eligible, or all instances with assumeLetterKnowledge.
        // Returns null when none qualify, which getNextTrial treats as no target.
        if (targetData == null) return null;

        if (targetData.instances.Count == 0)
            return targetData.content;

        List<string> targetCandidates = new List<string>();
        foreach (string instance in targetData.instances) {
            if (requirementType.Equals(RequirementType.knowsCharacters)) {
                // knows all characters?
                if (assumeLetterKnowledge || knowsAlphabet(instance)) {
                    targetCandidates.Add(instance);
                }
            } else {
                targetCandidates.Add(instance);
            }
        }

        if (targetCandidates.Count == 0) return null;

        return targetSelector.GetTarget(targetCandidates, rand);
    }

    public void trialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount) {
        // A first-try correct answer scores 1 - 1/itemsCount, so more choices score higher: 4
        // items give 0.75 and 2 items give 0.5. With 1 item the score is 0, which counts as a
        // failure. Other results score 0 and, with recordResult, reset the entry's knowledge. The
        // distractor count changes only on the first showing (repeatCount 0).
        if (trialResult.Equals(TrialResult.CorrectOnFirst)) {
            previousTrialAnswers.AddLast(1.0 - 1.0 / itemsCount);
        }
        else {
            previousTrialAnswers.AddLast(0.0);
            if (recordResult) {
                PlayerKnowledge.ResetItemKnowledge(previousContent.content);
            }
        }

        if (recordResult && repeatCount == 0) {
            distractorGenerator.trialFinished(previousContent.content, trialResult);
        }
    }

    public void playerSelectedSomething(string answer, bool recordResult, float knowledgeChange) {
        if (recordResult) {
            // After applying knowledgeChange, rebuilds the list as a stable partition: known
            // entries first, then unknown, each keeping its relative order. This changes what
            // getHardTarget and the distractor pickers see next.
            PlayerKnowledge.ChangeKnowledge(previousContent.content, knowledgeChange);
            List<ContentData> newContents = new List<ContentData>();
            foreach (ContentData content in difficultyAdjustedContent) {
                if (isKnown(content.content)) {
                    newContents.Add(content);
                }
            }
            foreach (ContentData content in difficultyAdjustedContent) {
                if (!isKnown(content.content)) {
                    newContents.Add(content);
                }
            }
            difficultyAdjustedContent = newContents;
        }
    }

    protected bool canAsk(ContentData contentData) {
        // Letter dimensions always allow asking. Word dimensions allow it with
        // assumeLetterKnowledge, for a #M entry when any instance has all its letters known, and
        // for a plain entry when its own letters are known. Any other requirement type returns
        // false.
        if (requirementType.Equals(RequirementType.knowsNothing)) {
            return true;
        }

        bool answerCanBeFound = false;

        if (requirementType.Equals(RequirementType.knowsCharacters)) {
            // All alphabet needs to be known.
            if (assumeLetterKnowledge) {
                answerCanBeFound = true;
            } else if (contentData.instances.Count > 0) {
                foreach (string instance in contentData.instances) {
                    if (knowsAlphabet(instance)) {
                        answerCanBeFound = true;
                    }
                }
            } else {
                if (knowsAlphabet(contentData.content)) {
                    answerCanBeFound = true;
                }
            }
        }

        if (!answerCanBeFound) return false;

        return true;
    }

    public List<ContentData> getDifficultyAdjustedContent() {
        return difficultyAdjustedContent;
    }

    protected bool isKnown(string content) {
        // Both conditions must hold. Example: knowledge 3 with a distractor count of 2 against a
        // threshold of 3 is still unknown.
        if ((PlayerKnowledge.GetDistractorsCount(content) >= distractorGenerator.getMaxDistractorsToKnow())
            && (PlayerKnowledge.GetItemKnowledge(content) >= correctLimit)) return true;
        return false;
    }

    public int getKnownCount() {
        int count = 0;
        foreach (ContentData data in difficultyAdjustedContent) {
            if (isKnown(data.content)) count++;
        }
        return count;
    }

    /**
     * Returns the percentage of contents that are classfied Known by this dimension.
     */
    public float getPercentageKnown() {
        // An empty content list gives 0f/0f, which is NaN.
        return getKnownCount() / (float)difficultyAdjustedContent.Count;
    }

    public void clearPreviousTrialKnowledge() {
        // Until a new answer is added the rate is NaN, so getNextTrial takes the hard path unless
        // onlyEasy.
        previousTrialAnswers.Clear();
    }

    public string getName() {
        return dimensionName;
    }

    public ContentRegularityType getContentType() {
        return contentType;
    }
}
