/*
 * Builds the rounds of a sentence-hint word game from a plain-text content file and moves their
 * difficulty up or down to suit the player. SetupAdaptation reads the file into word-form
 * definitions, named symbol sets and hint sentences sorted into ordered difficulty groups, then
 * restores the saved overall progress. SetContent then turns level lines into trial items, which
 * only works for names the content file defined, so it has to run after setup. Each round,
 * GetNextTrialInternal picks a group, a distractor count, a hint and the items, and
 * GetCurrentHintText fills the hint's slots with word forms. PlayerSelectedAnswer and
 * TrialFinished then adjust progress, and EndAdaptation stores the overall value.
 */
namespace QuateVia.adaptation
{
    using QuateVia.player;
    using QuateVia.Protobuf.Logging;
    using QuateVia.ui;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using QuateVia.ingame;
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// Keeps two levels of progress. Each group has its own 0-1 progress, which steers hint choice
    /// and distractor count. A float overall progress, rounded, picks the group. HintGroup objects
    /// are created anew in every SetupAdaptation, so only the overall value carries over between
    /// sessions.
    /// </summary>
    public class TempleGameAdaptation : AdaptationBase
    {
        // Static variables
        private static readonly StringBuilder hintBuf = new StringBuilder();
        /// <summary>
        /// Shared scratch buffers reused by GetCurrentHintText and SplitWithQuotes, so neither may
        /// run while the other is still building a string in them.
        /// </summary>
        private static readonly StringBuilder wordBuf = new StringBuilder();
        /// <summary>
        /// Separators for symbol lines and symbol-set lines: "a b,c|d" splits into the four tokens
        /// a, b, c and d.
        /// </summary>
        public static readonly char[] SYMBOL_SEPARATORS = { ' ', ',', '|' };
        /// <summary>
        /// Comma only, used to split key=value parameter lists such as "set=animals,
        /// difficulty=50".
        /// </summary>
        internal static readonly char[] COMMA_SEPARATED = { ',' };

        // Member variables
        private List<TrialItem> trialItems = new List<TrialItem>();
        /// <summary>
        /// Candidate items for the trial being built. It is refilled from the item pool each time
        /// and shrinks as distractors are drawn, so no item is drawn twice while others remain.
        /// </summary>
        private List<TrialItem> distractors = new List<TrialItem>();// temp container for distractors
        /// <summary>
        /// Maps a symbol name to all of its definitions. A name given on several symbol lines gets
        /// several entries, and GetItemWordForms picks one at random.
        /// </summary>
        private Dictionary<string, List<ItemWithWordForms>> itemDefs = new Dictionary<string, List<ItemWithWordForms>>();
        /// <summary>
        /// Symbol sets by name; a later set line with the same name replaces the earlier set.
        /// </summary>
        private Dictionary<string, SymbolSet> symbolSets = new Dictionary<string, SymbolSet>();
        private TargetSelector targetSelector = new TargetSelector();
        /// <summary>
        /// Default content path, replaced by the contentFile adaptation param in SetupAdaptation
        /// when the level gives one.
        /// </summary>
        private string contentFile = "levels/TempleGameContent.txt";
        private List<TrialItem> substitutions = new List<TrialItem>();// temp container for text substitutions
        private List<Hint> potentialHints = new List<Hint>(); // temp container for potential hint texts
        private List<string> lastHintTextFormats = new List<string>();// temp storage for used hint text formats. Used to avoid duplicates when the same hint can be generated in multiple ways.
        /// <summary>
        /// Only handed to the target selector; every other random choice in this class uses
        /// UnityEngine.Random.
        /// </summary>
        private System.Random rand = new MersenneTwister();

        // Adaptation params
        private float difficultyAdvanceMul = 1.0f;
        /// <summary>
        /// All four default to 1, and SetupAdaptation overwrites each from the level's params when
        /// given. The plain pair scales the step of a group's own progress, and the global pair
        /// scales the step of the overall progress.
        /// </summary>
        private float difficultyReduceMul = 1.0f;
        private float globalDifficultyAdvanceMul = 1.0f;
        private float globalDifficultyReduceMul = 1.0f;
        /// <summary>
        /// Maps a group's progress (0-1) to the factor that places the distractor count between its
        /// lowest and highest value; the default straight line passes progress through unchanged.
        /// </summary>
        private AnimationCurve distractorCurve = AnimationCurve.Linear(0, 0, 1, 1);
        /// <summary>
        /// When false, a hint used once in this session is never offered again. A group whose
        /// fitting hints are all used then yields no trial.
        /// </summary>
        private bool canReuseHints = true;

        /// <summary>
        /// Keys for reading adaptation params from the level settings in SetupAdaptation, each
        /// tagged with the type of value read for it.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(string))]
            contentFile,
            [Template(typeof(float))]
            difficultyAdvanceMul,
            [Template(typeof(float))]
            difficultyReduceMul,
            [Template(typeof(float))]
            globalDifficultyAdvanceMul,
            [Template(typeof(float))]
            globalDifficultyReduceMul,
            [Template(typeof(bool))]
            canReuseHints
        }

        // Values to multiply item difficulty with when determining the overall hint text difficulty
        public const int MAX_DISTRACTOR_SLOTS_IN_HINTS = 3;
        /// <summary>
        /// Base difficulty step per group: the n-th group created gets n*1000. Any hint in a later
        /// group therefore outranks every hint of an earlier one, as long as per-hint difficulty
        /// stays under 1000.
        /// </summary>
        private const int GROUP_DIFFICULTY_POINTS = 1000;
        /// <summary>
        /// Difficulty points per distractor slot in a hint. PickNextHintText also uses this value
        /// as its retry limit when avoiding recently used sentence formats.
        /// </summary>
        private const int DISTRACTOR_COUNT_POINTS = 100;
        private const string DEFAULT_GROUP = "default";

        /// <summary>
        /// One definition of a symbol: its text in each grammatical form, indexed by WordForm, plus
        /// the index of the earliest hint group in which it may be used. The default 0 means no
        /// restriction.
        /// </summary>
        public class ItemWithWordForms
        {
            /// <summary>
            /// Sized to WordForm.NUM_FORMS; forms never set stay null.
            /// </summary>
            private string[] wordForms;

            public int DifficultyRestriction
            {
                get; set;
            }

            public ItemWithWordForms()
            {
                wordForms = new string[(int)WordForm.NUM_FORMS];
            }

            /// <summary>
            /// Returns the requested form, or the nominative when that form is empty. For example,
            /// a definition holding only a nominative returns it for every form, and one without a
            /// nominative returns null for unset forms.
            /// </summary>
            public string GetForm(WordForm form)
            {
                if (form == WordForm.ElativePlural && string.IsNullOrEmpty(wordForms[(int)form]))
                {
                    // Elative plural falls back to elative
                    form = WordForm.Elative;
                }

                if (wordForms.Length < (int)form || string.IsNullOrEmpty(wordForms[(int)form]))
                {
                    return wordForms[(int)WordForm.Nominative]; // return nominative if the given form wasn't defined
                }else
                {
                    return wordForms[(int)form];
                }
            }

            public void SetForm(WordForm form, string text)
            {
                wordForms[(int)form] = text;
            }

            /// <summary>
            /// Indexer alias for GetForm and SetForm, so parsing can write item[form] = word.
            /// </summary>
            public string this[WordForm form]
            {
                get
                {
                    return GetForm(form);
                }
                set
                {
                    SetForm(form, value);
                }
            }
        }

        /// <summary>
        /// A named subset of symbol names. A hint with a set= parameter draws its target and
        /// distractors only from trial items whose names are in the subset.
        /// </summary>
        public class SymbolSet
        {
            public HashSet<string> Symbols
            {
                get; private set;
            }

            public string Name
            {
                get; private set;
            }

            /// <summary>
            /// Starts with an empty name set; ParseSymbolSetLine adds only names that already have
            /// a definition.
            /// </summary>
            public SymbolSet(string name)
            {
                this.Name = name;
                this.Symbols = new HashSet<string>();
            }
        }

        /// <summary>
        /// One hint sentence with {letter digit} slots, where digit 0 is the target and 1-3 are
        /// distractors. Optional parameters come from the part of the content line before '|'.
        /// </summary>
        public class Hint
        {
            /// <summary>
            /// Parameter keys. The constructor lower-cases incoming keys before matching them, so
            /// "Set=" and "set=" both work.
            /// </summary>
            internal const string PARAM_SYMBOLSET = "set";
            internal const string PARAM_TARGET = "target";
            internal const string PARAM_DIFFICULTY_OFFSET = "difficulty";

            /// <summary>
            /// Base difficulty taken from the slot count; the offset parameter is added whenever
            /// Difficulty is read.
            /// </summary>
            private int difficulty;
            public HintGroup ParentGroup
            {
                get; private set;
            }
            public string Text
            {
                get; private set;
            }
            public string SymbolSet
            {
                get; private set;
            }
            public string ForcedTarget
            {
                get; private set;
            }
            public int DifficultyOffset
            {
                get; private set;
            }
            public int UsedCount
            {
                get; set;
            }
            /// <summary>
            /// A random tiebreak fixed at creation. Hints of equal normalized difficulty therefore
            /// sort in a random order that stays the same from call to call.
            /// </summary>
            public int SortingFudge
            {
                get; private set;
            }
            /// <summary>
            /// Example: two distractor slots give 200, and a difficulty=50 parameter makes this
            /// 250.
            /// </summary>
            public int Difficulty
            {
                get
                {
                    return difficulty + DifficultyOffset;
                }
                private set
                {
                    this.difficulty = value;
                }
            }
            /// <summary>
            /// Adds the group's base, so that 250 hint in the second group totals 2250.
            /// </summary>
            public int TotalDifficulty
            {
                get
                {
                    return Difficulty + ParentGroup.Difficulty;
                }
            }
            /// <summary>
            /// Places this hint between the easiest and the hardest hint of its group, from 0 to 1.
            /// Example: a group range of 0-200 puts a hint of 100 at 0.5. It relies on min and max
            /// set by NormalizeHintDifficulty after all hints were added, and a group whose hints
            /// share one difficulty gives 0 for all.
            /// </summary>
            public float DifficultyNormalized
            {
                get
                {
                    if (ParentGroup.maxHintDifficulty - ParentGroup.minHintDifficulty > 0)
                    {
                        return (Difficulty - ParentGroup.minHintDifficulty) / (float)(ParentGroup.maxHintDifficulty - ParentGroup.minHintDifficulty);
                    }else
                    {
                        return 0;
                    }
                }
            }
            /// <summary>
            /// Number of distinct slot digits, counting the target's 0.
            /// </summary>
            public int NumSlots
            {
                get; private set;
            }

            /// <summary>
            /// A hint without any slots gives -1 here.
            /// </summary>
            public int NumDistractorSlots
            {
                get
                {
                    return NumSlots - 1;// number of item slots - target slot
                }
            }

            public Hint(string text, HintGroup parentGroup, List<KeyValuePair<string, string>> paramsList = null)
            {
                this.ParentGroup = parentGroup;
                this.Text = text;
                NumSlots = CountUniqueFormatSlots(text);
                // The floor keeps a slotless hint at 0 instead of -100. Example: "{N0} {G1} {P2}"
                // has 3 slots and 2 distractor slots, worth 200 points.
                this.Difficulty = NumDistractorSlots >= 0 ? NumDistractorSlots * DISTRACTOR_COUNT_POINTS : 0;
                this.SortingFudge = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

                if (paramsList != null)
                {
                    foreach (var param in paramsList)
                    {
                        // Process optional parameters
                        string key = param.Key.ToLowerInvariant();
                        // Unknown keys only log a warning, and a non-numeric difficulty leaves the
                        // offset at 0.
                        switch (key)
                        {
                            case PARAM_SYMBOLSET:
                                this.SymbolSet = param.Value;
                                break;
                            case PARAM_TARGET:
                                this.ForcedTarget = param.Value;
                                break;
                            case PARAM_DIFFICULTY_OFFSET:
                                int diffOffset = 0;
                                if (int.TryParse(param.Value, out diffOffset))
                                {
                                    this.DifficultyOffset = diffOffset;
                                }
                                break;
                            default:
                                Debug.LogWarning("Unknown hint line parameter: " + param.Key + " = " + param.Value + " for line: " + text);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A difficulty level of hint sentences. There is one per [tag] section of the content file
        /// that holds at least one hint, ordered by when that section's first hint appeared.
        /// </summary>
        public class HintGroup
        {
            /// <summary>
            /// Progress inside this group, clamped to 0-1 by the setter. TrialFinished raises it on
            /// first-try correct answers and lowers it on wrong ones.
            /// </summary>
            private float difficultyProgress;
            /// <summary>
            /// Pool k holds hints with k distractor slots, and target-forced hints without slots
            /// also go to pool 0. A trial with n distractors can then offer pools 0 to n.
            /// </summary>
            public List<Hint>[] HintTextPools
            {
                get; private set;
            }
            public string GroupName
            {
                get; private set;
            }
            /// <summary>
            /// Total over all pools. TrialFinished divides by it, so at multiplier 1 a group needs
            /// about NumHints first-try correct answers to fill its progress.
            /// </summary>
            public int NumHints
            {
                get
                {
                    int hintCount = 0;
                    foreach (var p in HintTextPools)
                    {
                        hintCount += p.Count;
                    }

                    return hintCount;
                }
            }
            public int Difficulty
            {
                get;
                private set;
            }
            public float DifficultyProgress
            {
                get
                {
                    return difficultyProgress;
                }
                set
                {
                    difficultyProgress = Mathf.Clamp01(value);
                }
            }
            /// <summary>
            /// Stay -1 until NormalizeHintDifficulty runs; for a group without hints it leaves min
            /// at int.MaxValue and max at -1.
            /// </summary>
            internal int minHintDifficulty = -1;
            internal int maxHintDifficulty = -1;

            /// <summary>
            /// Static counter shared by all groups. SetupAdaptation resets it so that each setup
            /// numbers groups from 1 again.
            /// </summary>
            internal static int nextDifficultyIndex = 0;

            public HintGroup(string groupName)
            {
                GroupName = groupName;

                // Example: the first group created gets 1000 and the second 2000.
                Difficulty = (++nextDifficultyIndex) * GROUP_DIFFICULTY_POINTS;

                // Four pools, for 0 to 3 distractor slots.
                HintTextPools = new List<Hint>[MAX_DISTRACTOR_SLOTS_IN_HINTS + 1];// +1 for the special 0 distractor range
                for (int i = 0; i < HintTextPools.Length; ++i)
                {
                    HintTextPools[i] = new List<Hint>();
                }
            }

            /// <summary>
            /// Largest distractor slot count of any hint in the group, or 0 for an empty group. The
            /// trial builder treats it as the number of distractors needed to offer every hint.
            /// </summary>
            public int GetRequiredDistractorCount()
            {
                int maxDistractorSlots = 0;
                foreach (List<Hint> pool in HintTextPools)
                {
                    foreach (var hintText in pool)
                    {
                        int distractors = hintText.NumDistractorSlots;
                        if (maxDistractorSlots < distractors)
                        {
                            maxDistractorSlots = distractors;
                        }
                    }
                }

                return maxDistractorSlots;
            }

            /// <summary>
            /// Records the smallest and largest hint Difficulty, offsets included, for
            /// DifficultyNormalized. Call it once, after all hints are parsed.
            /// </summary>
            public void NormalizeHintDifficulty()
            {
                minHintDifficulty = int.MaxValue;
                maxHintDifficulty = -1;

                foreach (List<Hint> pool in HintTextPools)
                {
                    foreach (var hint in pool)
                    {
                        int diff = hint.Difficulty;

                        if (diff > maxHintDifficulty)
                        {
                            maxHintDifficulty = diff;
                        }

                        if (diff < minHintDifficulty)
                        {
                            minHintDifficulty = diff;
                        }
                    }
                }
            }
        }

        // Private fields
        private List<HintGroup> groupedHints;
        /// <summary>
        /// Hint chosen by the last GetNextTrialInternal. GetCurrentHintText fills it in, so for one
        /// trial the two must run in that order.
        /// </summary>
        private Hint currentHint;
        /// <summary>
        /// Overall progress measured in groups. The setter clamps it to 0 through groups-1, so
        /// three groups allow 0 to 2. It reads groupedHints, so assign it only after the content is
        /// parsed.
        /// </summary>
        private float PlayerDifficultyProgress
        {
            get
            {
                return playerDifficultyProgress;
            }
            set
            {
                playerDifficultyProgress = Mathf.Clamp(value, 0.0f, groupedHints.Count - 1.0f);
            }
        }

        private float playerDifficultyProgress = 0;
        /// <summary>
        /// Item counts from the level settings, including the target. Distractor counts use these
        /// values minus one.
        /// </summary>
        private int minNumberOfItems;
        private int maxNumberOfItems;
        /// <summary>
        /// Counted down in TrialFinished and reported by GetTrialsLeft.
        /// </summary>
        private int trialsLeft;
        /// <summary>
        /// Index of the group used for the current trial; TrialFinished and GetCurrentHintText read
        /// it after the trial was built.
        /// </summary>
        private int trialDifficulty;
        /// <summary>
        /// Wrong clicks in the current trial. It is reset when a trial is built and raises the
        /// penalty in TrialFinished.
        /// </summary>
        private int wrongSelectionsMadeInTrial;
        /// <summary>
        /// Counts first-try correct answers in a row while the group's progress is full. It resets
        /// on a wrong answer or a change of group. Above 2 in the hardest group, hint choice is no
        /// longer limited by progress.
        /// </summary>
        private int correctAnswersInRowForFullDifficulty;

        /// <summary>
        /// Public so the curve mapping group progress to distractor count can be replaced from
        /// outside.
        /// </summary>
        public AnimationCurve DistractorCurve
        {
            get { return distractorCurve; }
            set { distractorCurve = value; }
        }

        /// <summary>
        /// Rounds overall progress to the nearest group, so 1.4 gives group 1 and 1.6 gives group
        /// 2. A change of group in either direction resets the streak counter.
        /// </summary>
        private int ChooseTrialDifficultyGroup()
        {
            int previousDifficulty = trialDifficulty;
            int newDifficulty = Mathf.Clamp((int)(PlayerDifficultyProgress + 0.5f), 0, groupedHints.Count - 1);

            if (previousDifficulty < newDifficulty)// moving to harder difficulty, reset count
            {
                correctAnswersInRowForFullDifficulty = 0;
            }
            else if (previousDifficulty > newDifficulty)// moving to easier difficulty, reset count
            {
                correctAnswersInRowForFullDifficulty = 0;
            }

            return newDifficulty;
        }

        /// <summary>
        /// Builds one trial and returns null when there are no items or no usable hint. The chosen
        /// group index and hint stay in fields for TrialFinished and GetCurrentHintText.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            // No trial without items
            if (this.trialItems.Count == 0)
            {
                return null;
            }

            // Choose next trial difficulty
            trialDifficulty = ChooseTrialDifficultyGroup();

            // Determine desired and actual number of distractors
            int minDistractors = Mathf.Max(minNumberOfItems - 1, Mathf.Min(maxNumberOfItems - 1, groupedHints[trialDifficulty].GetRequiredDistractorCount()));// until hard difficulty is reached, keep minimum number of distractors above the maximum hint text distractor needs.
            // Example: minItems 3, maxItems 5, group index 1 whose hints need at most 1
            // distractor. Then minDistractors = max(2, min(4, 1)) = 2 and the upper end is min(4,
            // 2+2+1) = 4, so a curve value of 0.5 gives 3 distractors.
            float distractorNumAsCurveT = DistractorCurve.Evaluate(groupedHints[trialDifficulty].DifficultyProgress);
            int numDistractors = Mathf.RoundToInt(Mathf.Lerp(minDistractors, Mathf.Min(maxNumberOfItems - 1, minDistractors + 2 + trialDifficulty), distractorNumAsCurveT));

            // Check if we have enough distractors to support the selected difficulty. If not, deduce back to easier difficulty.
            while (trialDifficulty > 0 && numDistractors < groupedHints[trialDifficulty].GetRequiredDistractorCount())
            {
                // Steps down one group at a time until the hints' needs are met, recomputing the
                // count for the easier group but keeping it at least minDistractors. Group 0 is
                // kept even if its hints need more.
                trialDifficulty--;
                Debug.LogWarning(" - Too few distractors (" + numDistractors + ") for " + groupedHints[trialDifficulty + 1].GroupName + ", reduced to " + groupedHints[trialDifficulty].GroupName);
                numDistractors = Mathf.Max(minDistractors, Mathf.Min(maxNumberOfItems - 1, groupedHints[trialDifficulty].GetRequiredDistractorCount()));
            }

            // Create list of available trial items
            List<TrialItem> itemPool = trialItems;
            // Items are limited to the hint's symbol set when it names a known one; otherwise all
            // trial items are used.
            SymbolSet chosenSymbolSet = null;

            currentHint = PickNextHintText(numDistractors);
            if (currentHint != null && !string.IsNullOrEmpty(currentHint.SymbolSet))
            {
                // An unknown set name is only logged, and the full item list stays in use.
                if (!symbolSets.TryGetValue(currentHint.SymbolSet, out chosenSymbolSet))
                {
                    Debug.LogError("Invalid symbol set: " + currentHint.SymbolSet);
                }else
                {
                    itemPool = new List<TrialItem>();

                    foreach (var item in trialItems)
                    {
                        if (chosenSymbolSet.Symbols.Contains(item.name))
                        {
                            itemPool.Add(item);
                        }
                    }

                    // A set with fewer than two matching items only logs an error, and the trial
                    // goes on with what matched.
                    if (itemPool.Count < 2)
                    {
                        Debug.LogError("Too few items in symbol set: "+ chosenSymbolSet.Name);
                    }
                }
            }else
            {
                // This branch covers hints without a set as well as a null hint. Only a null hint
                // ends the round here, while a hint with an unknown set still builds a trial.
                if (currentHint == null)
                {
                    return null;// No suitable hint text this round :(
                }
            }

            // Create trial structure
            Trial trial = new Trial();

            // Pick target
            TrialItem target = null;
            if (currentHint != null && !string.IsNullOrEmpty(currentHint.ForcedTarget))
            {
                // A forced target is matched by name ignoring case. When it is missing from the
                // pool, the selector below picks the target instead.
                target = itemPool.Find(i => i.name.EqualsIgnoreCase(currentHint.ForcedTarget));
                if (target == null)
                {
                    Debug.LogErrorFormat("Forced target {0} was not found!", currentHint.ForcedTarget);
                }else
                {
                    targetSelector.FeedTarget(target);
                }
            }

            if (target == null)
            {
                target = targetSelector.GetTarget(itemPool, rand);
            }

            // Clone target and add into trial 
            TrialItem targetClone = target.Clone();
            // Only the clone is marked as the target. It goes in first, at index 0, which the
            // duplicate fallback below relies on until the shuffle.
            targetClone.isTarget = true;
            targetClone.presetSoundName = string.Empty;
            targetClone.InitItemSound(true);
            trial.AddItem(targetClone);

            // Pick distractors and add into trial
            distractors.Clear();
            // Candidates are every pool item except the target.
            distractors.AddRange(itemPool);
            distractors.Remove(target);//removes only one instance of target - in case of multiple items for one symbol.

            // Add distractors
            for (int i = 0; i < numDistractors; i++)
            {
                int index;
                TrialItem distractor;

                // Draws without replacement while candidates remain.
                if (distractors.Count > 0)
                {
                    index = UnityEngine.Random.Range(0, distractors.Count);
                    distractor = distractors[index];
                    distractors.RemoveAt(index);
                }else
                {
                    // Last resort: randomize a duplicate, but only one trial item can exist multiple times in the trial! Randomizing because sorting order may then matter.
                    index = UnityEngine.Random.Range(1, trial.Items.Count);// target at index 0 should not be chosen
                    // When the candidates run out, existing non-target items are cloned again.
                    // Example: a pool of two items with 3 distractors gives one real distractor
                    // and two copies of it.
                    distractor = trial.Items[index];
                }

                trial.AddItem(distractor.Clone());
            }

            // Randomize trial items - do not rely on hint text sorting for obvious reasons :P
            trial.Items.Shuffle();

            // Mark hint as used
            if (currentHint != null)
            {
                // The count feeds the canReuseHints filter in PickNextHintText.
                currentHint.UsedCount++;
            }

            // Reset so the penalty in TrialFinished counts only this trial's wrong clicks.
            wrongSelectionsMadeInTrial = 0;

            return trial;
        }

        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

            // Each wrong click in the trial adds to the counter after the base class has handled
            // the answer.
            if (!correct)
            {
                wrongSelectionsMadeInTrial++;
            }
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Canceled trials change neither progress nor the trial count.
            if (trialResult == TrialResult.Canceled)
            {
                return;
            }

            // Adapt
            HintGroup currentGroup = groupedHints[this.trialDifficulty];

            if (trialResult == TrialResult.CorrectOnFirst)
            {
                // Example: with 10 hints and multiplier 1, each first-try correct answer adds 0.1,
                // so ten fill the group. Once the group is at 1.0, every further one raises
                // overall progress by globalDifficultyAdvanceMul and extends the streak.
                currentGroup.DifficultyProgress += 1.0f / currentGroup.NumHints * difficultyAdvanceMul;
                if (currentGroup.DifficultyProgress >= 1.0f)
                {
                    PlayerDifficultyProgress += 1.0f * globalDifficultyAdvanceMul;
                    ++correctAnswersInRowForFullDifficulty;
                }
            }else if (trialResult == TrialResult.Wrong)
            {
                correctAnswersInRowForFullDifficulty = 0;// reset count of luck differences

                // The penalty grows with wrong clicks: one gives 0.25 + 0.2 = 0.45 and two give
                // 0.65, each times difficultyReduceMul.
                float difficultyReduced = (0.25f + wrongSelectionsMadeInTrial * 0.2f) * difficultyReduceMul;
                // Keeps the unclamped result before the setter below clamps the group's progress
                // at 0.
                float progressDelta = currentGroup.DifficultyProgress - difficultyReduced;
                currentGroup.DifficultyProgress -= difficultyReduced;
                // Example: progress 0.3 and a penalty of 0.45 drop the group to 0 and lower
                // overall progress by globalDifficultyReduceMul. The next easier group then gets
                // -0.15 added, pushing it down by the overshoot. Results other than
                // CorrectOnFirst, Wrong and Canceled change no progress.
                if (currentGroup.DifficultyProgress <= 0)
                {
                    PlayerDifficultyProgress -= 1.0f * globalDifficultyReduceMul;

                    if (trialDifficulty > 0)
                    {
                        groupedHints[trialDifficulty - 1].DifficultyProgress += progressDelta;
                    }
                }
            }

            // Update trial counter
            if (trialsLeft > 0)
            {
                // With this setting, only first-try correct trials count toward the level's end;
                // otherwise every non-canceled trial does. The counter stops at 0.
                if (this.levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (trialResult == TrialResult.CorrectOnFirst)
                    {
                        trialsLeft--;
                    }
                }else
                {
                    trialsLeft--;
                }
            }
        }

        /// <summary>
        /// Chooses a hint from the current group whose distractor slots fit numDistractors. The
        /// choice is biased toward a difficulty window set by group progress and avoids the last
        /// few sentence formats, and null means no hint is left.
        /// </summary>
        private Hint PickNextHintText(int numDistractors)
        {
            // Fill the list of candidates
            List<Hint>[] pools = groupedHints[trialDifficulty].HintTextPools;
            potentialHints.Clear();

            // Takes pools 0 to numDistractors, capped at the last pool.
            for (int i = 0; i <= Mathf.Min(numDistractors, pools.Length - 1); ++i)
            {
                potentialHints.AddRange(pools[i]);
            }

            if (!canReuseHints)
            {
                // remove hints that have already been used
                potentialHints.RemoveAll(h => h.UsedCount > 0);
                // With reuse off, an empty list after dropping used hints ends the search.
                if (potentialHints.Count <= 0)
                {
                    return null;// no hints available
                }
            }

            // Sorting hints into categories.
            potentialHints.Sort((a, b)=>
            {
                // Sorts easiest first by normalized difficulty, breaking ties with SortingFudge.
                if (Mathf.Approximately(a.DifficultyNormalized, b.DifficultyNormalized))
                {
                    return a.SortingFudge.CompareTo(b.SortingFudge);
                }else
                {
                    return a.DifficultyNormalized.CompareTo(b.DifficultyNormalized);
                }
            });

            if (potentialHints.Count <= 0)
            {
                Debug.LogError("No suitable hint texts found, distractors: " + numDistractors + ", group: " + this.groupedHints[this.trialDifficulty].GroupName);
                return null;
            }

            // Pick text from a range dictated by group difficulty progress

            float progress = groupedHints[this.trialDifficulty].DifficultyProgress;
            // Each sorted hint covers a 1/count slice of 0-1. Example with 10 hints: progress 0.45
            // gives the window 0.25-1.0, which is indices 2 to 9; progress 0.05 gives 0-0.65,
            // which is indices 0 to 6.
            float categoryDist = 1.0f / potentialHints.Count;
            float hintRangeBottom = Mathf.Clamp01(progress - 0.2f);// bottom of range from which to pick a hint - progress - puffer
            // The window reaches 0.2 below progress and 0.6 above, so picks lean toward hints
            // harder than the current progress.
            float hintRangeTop = Mathf.Clamp01(progress + 0.6f);// top of range from which to pick a hint - always start on the higher difficulty side
            int rangeBottomIdx = 0;
            int rangeTopIdx = potentialHints.Count;

            // if group == hardest group and group progress == 100% and player got many correct in a row -> leave current hint as is, don't restrict hints!
            if (this.trialDifficulty >= (this.groupedHints.Count - 1) && progress >= 1.0f && this.correctAnswersInRowForFullDifficulty > 2)
            {
                //reset values so that the hint selection is not restricted at all
                rangeBottomIdx = 0;
                // Three or more first-try correct answers in a row at full progress in the hardest
                // group open the whole list.
                rangeTopIdx = potentialHints.Count;
            }else
            {
                for (int i = 0; i < potentialHints.Count; ++i)
                {
                    // First index whose slice ends above the window bottom.
                    if (hintRangeBottom < (i + 1) * categoryDist)
                    {
                        rangeBottomIdx = i;
                        break;
                    }
                }
                for (int i = potentialHints.Count; i > 0; --i)
                {
                    // Last index, exclusive, whose slice starts at or below the window top.
                    if (hintRangeTop >= (i - 1) * categoryDist)
                    {
                        rangeTopIdx = i;
                        break;
                    }
                }
            }

            // Finally, pick from the range
            Hint pickedHint = potentialHints[UnityEngine.Random.Range(rangeBottomIdx, rangeTopIdx)];

            // Avoid getting too recently used sentence formats (the sort order previously chosen may not have the same items in the same order as the current hint text)
            int tries = 0;
            // Allows up to 99 attempts. The first 10 redraw from the window when it holds more
            // than one hint, and later ones draw from all candidates. If every draw hits a recent
            // format, the last one is kept.
            while ((++tries) < DISTRACTOR_COUNT_POINTS)
            {
                if (!lastHintTextFormats.Contains(pickedHint.Text))
                {
                    break;// success, no need to repeat
                }

                if (tries <= 10 && rangeTopIdx - rangeBottomIdx > 1)
                {
                    // First, try to pick another hint from the range selected
                    pickedHint = potentialHints[UnityEngine.Random.Range(rangeBottomIdx, rangeTopIdx)];
                }else
                {
                    // Finally, try entirely random
                    pickedHint = potentialHints[UnityEngine.Random.Range(0, potentialHints.Count)];
                }
            }

            return pickedHint;
        }

        /// <summary>
        /// Fills the current hint's slots for the given target and distractors, where slot digit k
        /// takes distractors[k-1]. It also records the format as recently used and clears the
        /// temporary lists.
        /// </summary>
        public string GetCurrentHintText(TrialItem target, List<TrialItem> distractors)
        {
            // Without a hint, the target's nominative is returned as the whole text.
            if (currentHint == null)
            {
                // No hint defined for this round, use item name instead -> should never happen
                return GetItemWordForms(target.name)[WordForm.Nominative];
            }

            string text = currentHint.Text;

            hintBuf.Length = 0;
            hintBuf.Append(text);

            substitutions.Clear();
            substitutions.Add(target);
            // Substitution index equals the slot digit: 0 is the target, 1 the first distractor,
            // and so on.
            substitutions.AddRange(distractors);

            // Replace formatting slots with word forms.
            foreach (Match match in GetSlotMatches(text))
            {
                if (match.Success)
                {
                    // The character after '{' is the form letter and the next one the digit, so
                    // "{G1}" becomes the genitive of the first distractor.
                    WordForm form = ParseWordForm(text[match.Index + 1]);
                    if (form == WordForm.Unknown)
                    {
                        Debug.LogWarning("Unknown word form in " + match.Value);
                        continue;
                    }

                    int itemIndex = text[match.Index + 2] - 48;
                    TrialItem item = substitutions[itemIndex];
                    // Each slot draws a definition allowed in the current group, so different
                    // slots for one item may use different definitions.
                    ItemWithWordForms itemForms = GetItemWordForms(item.name, this.trialDifficulty);
                    if (itemForms == null)
                    {
                        Debug.LogError("Didn't find content for " + item.name);
                        continue;
                    }

                    wordBuf.Length = 0;
                    wordBuf.Append(itemForms.GetForm(form));

                    if (levelSettings.itemSettings.allowChangeItemCase)
                    {
                        // Capitalizes the first letter only when the slot opens the text or
                        // follows ., !, ? or ; past any whitespace, and only if the level allows
                        // case changes.
                        if (match.Index == 0 || IsFirstWordInSentence(text, match.Index))
                        {
                            wordBuf[0] = char.ToUpperInvariant(wordBuf[0]);
                        }
                    }

                    // Replaces every copy of the slot text at once, so "{N0}" used twice gets the
                    // same word and later matches of it find nothing left to replace.
                    hintBuf.Replace(match.Value, wordBuf.ToString());
                }
            }

            // Store text for avoidance of repeat patterns (just our best effort, no guarantees)
            while (lastHintTextFormats.Count > 3)
            {
                // Together with the add below, this keeps at most four recent formats.
                lastHintTextFormats.RemoveAt(0);
            }
            // Stores the unfilled template, which is what PickNextHintText compares against
            // Hint.Text.
            lastHintTextFormats.Add(text);

            // clear all temp containers
            potentialHints.Clear();
            substitutions.Clear();

            return hintBuf.ToString();
        }

        /// <summary>
        /// Picks a definition for a symbol name, or returns null for an unknown name. Definitions
        /// restricted to groups above difficultyGroupIndex are dropped first, so the default 0
        /// keeps only unrestricted ones. If none remain, any definition may be picked, and a lone
        /// definition is returned regardless of its restriction.
        /// </summary>
        public ItemWithWordForms GetItemWordForms(string item, int difficultyGroupIndex = 0)
        {
            List<ItemWithWordForms> forms = null;
            if (itemDefs.TryGetValue(item, out forms))
            {
                if (forms.Count > 1)
                {
                    // Multiple options, choose one at random. Restrict by difficulty first, if so defined.

                    var restrictedForms = new List<ItemWithWordForms>(forms);
                    restrictedForms.RemoveAll(w => w.DifficultyRestriction > difficultyGroupIndex);
                    if (restrictedForms.Count > 0)
                    {
                        return restrictedForms[UnityEngine.Random.Range(0, restrictedForms.Count)];
                    }
                    else
                    {
                        // no restricted forms remain, return at random
                        return forms[UnityEngine.Random.Range(0, forms.Count)];
                    }
                }else
                {
                    // Just one, no point on randomizing
                    return forms[UnityEngine.Random.Range(0, forms.Count)];
                }
            }
            return null;
        }

        [Conditional("UNITY_EDITOR")]
        [Conditional("DEBUG")]
        private static void Log(string msg, UnityEngine.Object context = null)
        {
        }

        public override void SetupAdaptation()
        {
            // Reset so the first group gets 1000 again however many times setup runs.
            HintGroup.nextDifficultyIndex = 0;
            minNumberOfItems = levelSettings.adaptationSettings.minItems;
            maxNumberOfItems = levelSettings.adaptationSettings.maxItems;
            trialsLeft = levelSettings.adaptationSettings.trialCount;

            // Parse adaptation params
            this.groupedHints = new List<HintGroup>();

            // Each param keeps its current value as the default when the level does not set it.
            difficultyAdvanceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.difficultyAdvanceMul, difficultyAdvanceMul);
            difficultyReduceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.difficultyReduceMul, difficultyReduceMul);
            globalDifficultyAdvanceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.globalDifficultyAdvanceMul, globalDifficultyAdvanceMul);
            globalDifficultyReduceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.globalDifficultyReduceMul, globalDifficultyReduceMul);
            canReuseHints = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.canReuseHints, canReuseHints);
            contentFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.contentFile, contentFile);

            // A missing or empty file leaves no groups and no definitions, and setup stops there.
            string contentText = QuateVia.ResourceList.Instance.GetText(contentFile);

            if (string.IsNullOrEmpty(contentText))
            {
                Debug.LogError("Failed to load TempleGame text content from " + contentFile + "!");
                return;
            }

            using (StringReader reader = new StringReader(contentText))
            {
                string line;
                // Hint lines before any [tag] go to the "default" group.
                string currentGroupName = DEFAULT_GROUP;

                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Blank lines and lines starting with ';' or '#' are ignored.
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    {
                        continue;
                    }

                    // The routing order matters. Braces, or a '|' together with '=', make a hint
                    // line; a '[' with a final ']' makes a group line; any other '=' makes a
                    // symbol set; everything else is a symbol definition. Sets need their symbols
                    // defined and item group tags need their group to exist, so the file's line
                    // order counts.
                    if ((line.IndexOf('{') >= 0 && line.IndexOf('}') > 0) || (line.IndexOf('|') > 0 && line.IndexOf('=') > 0))// Handles both hints (with or without key-value parameters) and symbol sets
                    {
                        ParseHintLine(line, currentGroupName);
                    }else if (line.IndexOf('[') >= 0 && line.IndexOf(']') == line.Length - 1)// group tags, e.g. [numbers], de-facto separators between levels
                    {
                        ParseGroupLine(line, ref currentGroupName);
                    }else if (line.IndexOf('=') > 0)
                    {
                        ParseSymbolSetLine(line);
                    }else
                    {
                        ParseSymbolLine(line);
                    }
                }
            }

            // Parse through layers and prepare structures for picking random items
            foreach (HintGroup layer in groupedHints)
            {
                // Runs after all hints are in, so DifficultyNormalized sees each group's full
                // range.
                layer.NormalizeHintDifficulty();
            }

            // Only warns. Overall progress is read after this point, once groupedHints is
            // complete, because its setter clamps against the group count.
            VerifySymbolDefinitions();

            // Read current progress
            PlayerDifficultyProgress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.TempleGameDifficultyProgress, 0.0f);

            // in Mode Test user is not selected, so PlayerDifficultyProgress will always be 0 because GetSetting always returns 0
            bool isPlayerSelected = PlayerHandler.IsPlayerSelected;
        }

        // Save progress
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            // Only the overall progress is stored; group progress starts from zero in the next
            // SetupAdaptation.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.TempleGameDifficultyProgress, PlayerDifficultyProgress, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        /// <summary>
        /// Takes the text between the first '[' and the last ']' as the group for the hint lines
        /// that follow, so "[numbers]" gives "numbers". The group object itself is created only
        /// when a hint line appears under the tag.
        /// </summary>
        private void ParseGroupLine(string line, ref string currentGroup)
        {
            int firstBracket = line.IndexOf('[');
            int lastBracket = line.LastIndexOf(']');
            if (firstBracket < 0 || lastBracket <= firstBracket)
            {
                Debug.LogError("Invalid group line: " + line);
                return;
            }

            string groupTag = line.Substring(firstBracket + 1, lastBracket - firstBracket - 1);
            currentGroup = groupTag;
        }

        // Parse hint text lines in format:
        // [key=value, key=value ...][key=value, key = value ...] | This is the hint text format with {N0} for target and {N1} -> for distractors. 
        // Optional key-value -parts limit the group of symbols used (e.g. target=N) etc..
        private void ParseHintLine(string line, string currentGroup)
        {
            // Creates the group when the first hint under a tag arrives.
            HintGroup hintGroup = GetHintTextGroup(currentGroup);
            List<Hint>[] pools = hintGroup.HintTextPools;
            List<KeyValuePair<string, string>> paramsList = null;

            // A '|' after the first character splits parameters from the sentence, so
            // "set=animals|The {N0}..." gives the parameter set=animals.
            int firstTrialItemIdx = line.IndexOf('|');
            if (firstTrialItemIdx > 0)
            {
                paramsList = ParseLineParameters(line.Substring(0, firstTrialItemIdx).Trim(), false);
                line = line.Substring(firstTrialItemIdx + 1).Trim();
            }

            // A target= parameter skips the slot count and target-slot checks, since such a hint
            // may have no {x0} slot.
            bool useDeclarativeSlotDetection = true;

            if (paramsList != null)
            {
                foreach (var param in paramsList)
                {
                    if (param.Key.EqualsIgnoreCase(Hint.PARAM_TARGET))// possible to also check target until first trial item index.. but simpler to just check entire phrase, there probably aren't any trial item indices in live format sentences.. ?
                    {
                        // We have a target defined - there may be pools left out. We can't and won't check validity of the slot count and target slot.
                        useDeclarativeSlotDetection = false;
                        break;
                    }
                }
            }

            // CAUTION: counts unique slots, not slots in total - target included.
            int distractorCount = CountUniqueFormatSlots(line);

            // Requires 1 to 4 distinct slots, so "{N0} and {G1}" with 2 passes, and a "0}"
            // somewhere after the first character.
            if (useDeclarativeSlotDetection)
            {
                // Check line validity
                if (distractorCount <= 0 || distractorCount > pools.Length)
                {
                    Debug.LogError("Invalid number of format slots in hint text line: " + line);
                    return;
                }

                if (line.IndexOf("0}") <= 0)
                {
                    Debug.LogError("Hint text line didn't contain target slot, skipping: " + line);
                    return;
                }
            }

            bool slotError = false;
            foreach (Match match in GetSlotMatches(line))
            {
                if (match.Success)
                {
                    // Uses the same letter and digit reading as the fill-in step; an unknown
                    // letter or a digit outside 0-3 rejects the whole line.
                    WordForm form = ParseWordForm(line[match.Index + 1]);
                    if (form == WordForm.Unknown)
                    {
                        Debug.LogError("Unknown word form " + match.Value + " in line " + line);
                        slotError = true;
                        continue;
                    }

                    int itemIndex = line[match.Index + 2] - 48;
                    if (itemIndex < 0 || itemIndex > 3)
                    {
                        Debug.LogError("Invalid slot index " + itemIndex + " (should be 0-" + 3 + ") in " + match.Value + ", line: " + line);
                        slotError = true;
                        continue;
                    }
                }
            }

            if (slotError)
            {
                Debug.LogError("Line " + line + " had errors, skipping..");
                return;
            }

            // A literal "\n" in the file becomes a real line break.
            Hint hint = new Hint(line.Replace("\\n", "\n"), hintGroup, paramsList);
            // The pool index is distinct slots minus 1, which equals the distractor slots; a
            // target-forced hint without slots lands in pool 0.
            pools[Mathf.Max(0, distractorCount - 1)].Add(hint);// Add to right pool immediately while parsing the text.
        }

        /// <summary>
        /// Turns "a=1, b = 2" into the trimmed pairs (a, 1) and (b, 2). Entries with no '=' after
        /// at least one character are logged and skipped, and with supportQuotes, commas inside
        /// double quotes do not split.
        /// </summary>
        public static List<KeyValuePair<string, string>> ParseLineParameters(string paramsLine, bool supportQuotes = false)
        {
            List<KeyValuePair<string, string>> paramsList = new List<KeyValuePair<string, string>>();

            string[] parts = null;
            if (!supportQuotes)
            {
                parts = paramsLine.Split(COMMA_SEPARATED, StringSplitOptions.RemoveEmptyEntries);
            }else
            {
                parts = SplitWithQuotes(COMMA_SEPARATED, paramsLine);
            }

            foreach (var param in parts)
            {
                int paramSeparator = param.IndexOf('=');
                if (paramSeparator <= 0)
                {
                    Debug.LogError("Invalid parameter syntax: " + param);
                    continue;
                }

                string key = param.Substring(0, paramSeparator).Trim();
                string value = param.Substring(paramSeparator + 1).Trim();

                var pair = new KeyValuePair<string, string>(key, value);
                paramsList.Add(pair);
            }

            return paramsList;
        }

        /// <summary>
        /// Parses a symbol definition: the name comes first, then word forms either by position or
        /// with a letter prefix such as "G:word". A "[tag]" suffix on the name, as in "cat[hard]",
        /// sets the restriction to that group's index if the group already exists.
        /// </summary>
        private void ParseSymbolLine(string line)
        {
            ItemWithWordForms item = new ItemWithWordForms();

            // Quoted words keep their spaces, commas and '|' characters.
            string[] parts = SplitWithQuotes(SYMBOL_SEPARATORS, line);
            if (parts == null || parts.Length < 2)
            {
                Debug.LogError("Invalid symbol line: " + line);
                return;
            }

            string itemName = parts[0];

            // read hint group tag if any
            int groupStart = itemName.IndexOf('[');
            // The tag must follow at least one name character. An unknown or not-yet-created group
            // leaves the restriction at 0.
            if (groupStart > 0)
            {
                int groupEnd = itemName.IndexOf(']');
                if (groupEnd > groupStart)
                {
                    string groupName = itemName.Substring(groupStart + 1, groupEnd - groupStart - 1);
                    itemName = itemName.Substring(0, groupStart);
                    for(int i = 0; i < groupedHints.Count; ++i)
                    {
                        if (groupedHints[i].GroupName.EqualsIgnoreCase(groupName))
                        {
                            item.DifficultyRestriction = i;
                            break; // found tag
                        }
                    }
                }
            }

            // parse rest of wordforms
            for (int i = 1; i < parts.Length; i++)
            {
                string curPart = parts[i];
                int colon = curPart.IndexOf(':');
                if (colon > 0)
                {
                    // The letter right before ':' picks the form.
                    char prefix = curPart[colon - 1];
                    string word = curPart.Substring(colon + 1);

                    WordForm form = ParseWordForm(prefix);
                    if (form == WordForm.Unknown)
                    {
                        Debug.LogWarning("Unknown item prefix " + prefix + " in " + curPart + "!");
                    }else
                    {
                        item[form] = word;
                    }
                }else
                {
                    // Position counts every part, prefixed ones included: the first word after the
                    // name is WordForm 0, the next WordForm 1, and so on. Reaching NUM_FORMS stops
                    // with a warning.
                    WordForm form = (WordForm)(i - 1);
                    if (form == WordForm.NUM_FORMS)
                    {
                        Debug.LogWarning("Too many word forms given in line " + line + ", word: " + curPart);
                        break;
                    }else
                    {
                        item[form] = curPart;
                    }
                }
            }

           List<ItemWithWordForms> itemList;
            if (!itemDefs.TryGetValue(itemName, out itemList))
            {
                itemList = new List<ItemWithWordForms>();
            }
            
            // A repeated name adds another definition instead of replacing the first.
            itemList.Add(item);
            itemDefs[itemName] = itemList;
        }

        private void ParseSymbolSetLine(string line)
        {
            int setSeparator = line.IndexOf('=');
            string symbolSetName = line.Substring(0, setSeparator).Trim();
            // Example: "animals = cat dog, cow" gives the set "animals" with cat, dog and cow.
            string[] symbols = line.Substring(setSeparator + 1).Split(SYMBOL_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            SymbolSet symbolSet = new SymbolSet(symbolSetName);

            // Names without a definition at this point are dropped with an error, so a set line
            // must follow the definitions it lists.
            foreach (var symbol in symbols)
            {
                // assumes symbol set declared below symbol definitions!
                if (GetItemWordForms(symbol) == null)
                {
                    Debug.LogError("Undefined symbol: " + symbol + " in symbol set " + symbolSetName);
                    continue;
                }
                else
                {
                    symbolSet.Symbols.Add(symbol);
                }
            }

            symbolSets[symbolSetName] = symbolSet;
        }

        /// <summary>
        /// Looks up a group by exact, case-sensitive name, or appends a new one. The order in which
        /// tags first receive hints therefore sets the difficulty order.
        /// </summary>
        private HintGroup GetHintTextGroup(string groupName)
        {
            foreach (var layer in this.groupedHints)
            {
                if (layer.GroupName.Equals(groupName))
                {
                    return layer;
                }
            }

            HintGroup newLayer = new HintGroup(groupName);
            this.groupedHints.Add(newLayer);

            return newLayer;
        }

        /// <summary>
        /// Warns when every definition of a symbol carries a group restriction. GetItemWordForms at
        /// group 0 would then fall back to a restricted definition.
        /// </summary>
        private void VerifySymbolDefinitions()
        {
            HashSet<string> nominativeSymbols = new HashSet<string>();

            // Collect symbols that have at least one unrestricted form
            foreach (var kvp in this.itemDefs)
            {
                foreach (var form in kvp.Value)
                {
                    // A definition restricted to index 0, the first group, counts as unrestricted
                    // here.
                    if (form.DifficultyRestriction == 0)
                    {
                        nominativeSymbols.Add(kvp.Key);
                        break;
                    }
                }
            }

            // Check that all restricted symbols have at least one unrestricted form
            foreach (var kvp in this.itemDefs)
            {
                if (!nominativeSymbols.Contains(kvp.Key))
                {
                    Debug.LogWarning("Symbol " + kvp.Key + " has only difficulty restricted description(s)!");
                }
            }
        }

        /// <summary>
        /// Maps slot and prefix letters to forms, case-sensitively: 'E' is elative and 'e' elative
        /// plural. Any other letter gives Unknown.
        /// </summary>
        internal static WordForm ParseWordForm(char prefix)
        {
            switch (prefix)
            {
                case 'N':
                    return WordForm.Nominative;

                case 'G':
                    return WordForm.Genitive;

                case 'P':
                    return WordForm.Partitive;

                case 'E':
                    return WordForm.Elative;

                case 'e':
                    return WordForm.ElativePlural;

                case 'A':
                    return WordForm.Accusative;

                case 'D':
                    return WordForm.Dative;

                case 'C':
                    return WordForm.Compound;
            }

            return WordForm.Unknown;
        }

        /// <summary>
        /// Reports the countdown kept by TrialFinished.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return this.trialsLeft;
        }

        /// <summary>
        /// Replaces the item list; null content leaves it empty.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            this.trialItems.Clear();
            if (content != null)
            {
                this.trialItems = new List<TrialItem>(this.ParseItemList(content));
            }
        }
        
        /// <summary>
        /// Generate a list of trial items from a strings
        /// </summary>
        /// <param name="content">Content from a level file.</param>
        /// <returns></returns>
        protected internal override IList<TrialItem> ParseItemList(IList<string> content)
        {
            if (content == null)
                return null;

            List<TrialItem> items = new List<TrialItem>(content.Count);

            // Create trial items from the text lines
            for (int i = 0; i < content.Count; ++i)
            {
                TrialItem item = this.ParseTempleItem(content[i]);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            // An empty list is still returned after the error, which makes GetNextTrialInternal
            // return null.
            if (items.Count <= 0)
            {
                Debug.LogError("No valid temple game items found! Missing translations on all symbols?");
            }

            return items;
        }

        /// <summary>
        /// Reads a level item line, where the name is the quoted text or the text up to the first
        /// space or tab. It returns null for comments, empty lines and names missing from itemDefs,
        /// which only SetupAdaptation fills.
        /// </summary>
        private TrialItem ParseTempleItem(string s)
        {
            s = s.Trim();

            // comments
            if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0)
                return null;

            // item text
            int itemStart = 0;
            int end = -1;
            if (s.StartsWith("\""))
            {
                itemStart = 1;
                end = s.IndexOf('"', 1);
            }
            else
            {
                end = s.IndexOf(' ');
                int tab = s.IndexOf('\t');
                // When both a space and a tab occur, whichever comes first ends the name.
                if (tab < end && tab >= 0) end = tab;
            }

            // With no end found, the rest of the line is the name.
            if (end < 0)
                end = s.Length;

            string itemName = s.Substring(itemStart, end - itemStart);

            if (!itemDefs.ContainsKey(itemName))
            {
                Debug.LogWarning("Didn't find translations for symbol named '" + itemName + "'!");
                return null;
            }

            string image;

            // The image defaults to the item name unless an "image=" tag is given.
            if (s.Contains("image="))
            {
                image = GetTag("image", ref s);
            }else
            {
                image = itemName;
            }
            
            var item = new TrialItem(itemName, itemName, image) { presetSoundName = null };// Note: overriding sound name with null so it will places in correct i18n folder when searching for the sound

            // find item image
            item.FindImage(levelSettings.trialSettings.imageFolder);

            return item;
        }

        /// <summary>
        /// Counts distinct slot digits after each '{', so "{N0} text {G0} {P1}" gives 2. The digit
        /// is read two characters past the '{'.
        /// </summary>
        private static int CountUniqueFormatSlots(string text)
        {
            var used = new bool[10];
            // Count {L} patterns - not that there could be something like {LL} and {LLN5}
            int idx = -1;
            while (true)
            {
                int lastIdx = idx;
                idx = text.IndexOf('{', idx + 1);
                if (idx > lastIdx)
                {
                    // Subtracting 48, the code of '0', turns the digit character into 0-9 for
                    // indexing used.
                    int index = text[idx + 2] - 48;
                    used[index] = true;
                }else
                {
                    break;
                }
            }

            int count = 0;
            for (int i = 0; i < used.Length; ++i)
            {
                if (used[i])
                {
                    ++count;
                }
            }

            return count;
        }

        private static MatchCollection GetSlotMatches(string text)
        {
            // A slot is '{', one word character, one digit and '}', such as {N0}, matched ignoring
            // case.
            return Regex.Matches(text, @"(\{\w\d\})", RegexOptions.IgnoreCase);
        }

        // Detect items at the beginning of sentences - warning: does not detect commas etc!
        private static bool IsFirstWordInSentence(string text, int index)
        {
            // Scans back over whitespace; the first other character decides the result, and
            // reaching the start gives false.
            for (int i = index - 1; i >= 0; i--)
            {
                char c = text[i];
                if (!char.IsWhiteSpace(c))
                {
                    if (c == '.' || c == '!' || c == '?' || c == ';')
                    {
                        return true;
                    }else
                    {
                        break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Token pairs built on each quoted split and emptied when it ends.
        /// </summary>
        private static List<QuateVia.Tuple<string, string>> splitEscapes;

        /// <summary>
        /// Splits on separators while keeping double-quoted parts whole and dropping the quotes.
        /// Example with space, comma and '|': a "b c",d becomes "a b¤0¤c,d", splits into a, b¤0¤c
        /// and d, and is restored to a, "b c" and d.
        /// </summary>
        public static string[] SplitWithQuotes(char[] separators, string input)
        {
            // Without quotes a plain split is enough.
            if (!input.Contains("\""))
            {
                return input.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            }

            // Borrows the shared static buffers, which is why this must not run while
            // GetCurrentHintText is building a hint.
            StringBuilder splitter = wordBuf;
            StringBuilder tokeneer = hintBuf;

            if (splitEscapes == null)
            {
                splitEscapes = new List<QuateVia.Tuple<string, string>>(separators.Length);
            }

            // Overwrite separator characters if contained inside quotes, with an unique token.
            for (int i = 0; i < separators.Length; i++)
            {
                splitter.Length = 0;
                splitter.Append("¤");
                splitter.Append(i);
                splitter.Append("¤");
                splitEscapes.Add(new QuateVia.Tuple<string, string>(splitter.ToString(), separators[i].ToString()));
            }

            splitter.Length = 0;

            for (int i = 0; i < input.Length;)
            {
                int quotStart = input.IndexOf('"', i);
                int quotEnd = input.IndexOf('"', quotStart + 1);

                // With an unmatched quote, the rest of the input is appended as is, quote
                // character included.
                if (quotStart < 0 || quotEnd < 0)
                {
                    // Append the rest as is - quotes are broken, we'll probably fail soon...
                    splitter.Append(input, i, input.Length - i);
                    break;
                }

                // Append until quote start
                splitter.Append(input, i, quotStart - i);

                // Copies the quoted text without its quotes and masks the separators inside it.
                tokeneer.Length = 0;
                tokeneer.Append(input, quotStart + 1, quotEnd - quotStart - 1);

                // Replace separator characters with unique tokens
                for (int s = 0; s < separators.Length; ++s)
                {
                    QuateVia.Tuple<string, string> escape = splitEscapes[s];
                    tokeneer.Replace(escape.Second, escape.First);
                }

                splitter.Append(tokeneer);

                // Goto next
                i = quotEnd + 1;
            }

            // Split with tokenized string
            string[] splits = splitter.ToString().Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // Buffer cleared now that the split strings are out, ready for reuse.
            splitter.Length = 0;

            // Restore quoted separator characters
            for (int s = 0; s < splits.Length; ++s)
            {
                // Swaps each token back to its separator in every piece.
                tokeneer.Length = 0;
                tokeneer.Append(splits[s]);

                // Replace unique tokens back with separator characters
                for (int e = 0; e < splitEscapes.Count; ++e)
                {
                    QuateVia.Tuple<string, string> escape = splitEscapes[e];
                    tokeneer.Replace(escape.First, escape.Second);
                }

                splits[s] = tokeneer.ToString();
            }

            tokeneer.Length = 0;
            // Emptied so the next call's tokens start at index 0 again, matching separator
            // positions.
            splitEscapes.Clear();

            return splits;
        }
    }
}
