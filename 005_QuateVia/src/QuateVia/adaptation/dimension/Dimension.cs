/*
 * Runs one adaptive content dimension. It parses a content list, picks each trial's target from
 * items the player already knows (easy) or does not yet know (hard), and builds a trial from that
 * target plus generated distractors. Knowledge comes from PlayerKnowledge, and an item counts as
 * known once its score reaches CORRECT_LIMIT. TrialFinished keeps a rolling answer history that
 * drives the easy or hard choice. PlayerSelectedSomething updates knowledge of the last target and
 * moves known items to the front. Both rely on previousContent, which only GetNextTrial sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public class Dimension
    {
        public string DimensionName { get; private set; }
        public ContentType ContentType { get; private set; }

        /// <summary>
        /// Size of the answer window; the percentage getters trim previousTrialAnswers to this many
        /// entries before reading it.
        /// </summary>
        private const int CORRECT_PERCENTAGE_FROM_N_TRIALS = 10;
        /// <summary>
        /// Knowledge score at or above which IsKnown treats an item as known.
        /// </summary>
        private const int CORRECT_LIMIT = 3;
        /// <summary>
        /// In DEFAULT difficulty, a recent correct rate below this gives an easy trial.
        /// </summary>
        private float targetCorrectPercentage = 0.75f;
        private RequirementType requirementType;
        private DistractorGenerator distractorGenerator;

        /// <summary>
        /// Upper bound on how many unknown candidates GetHardTarget collects before weighting them.
        /// </summary>
        private int howManyTargetsForHard;
        /// <summary>
        /// Stops the DEFAULT path from choosing easy targets. EASY difficulty, and the fallback
        /// when no hard target is found, still give easy ones.
        /// </summary>
        private bool onlyHard;

        /// <summary>
        /// Each entry is 0 for a trial not right on the first try, or 1 - 1/itemsCount for one that
        /// was.
        /// </summary>
        private List<float> previousTrialAnswers = new List<float>();
        /// <summary>
        /// Content of the last target that GetNextTrial returned; TrialFinished and
        /// PlayerSelectedSomething read it.
        /// </summary>
        private ContentData previousContent;
        private TargetSelector targetSelector;
        private DimensionAdaptation adaptation;
        /// <summary>
        /// Holds all parsed items in file order at first; PlayerSelectedSomething later moves known
        /// items to the front.
        /// </summary>
        private List<ContentData> difficultyAdjustedContent = new List<ContentData>();
        public List<ContentData> DifficultyAdjustedContent
        {
            get { return difficultyAdjustedContent; }
        }


        System.Random rand = new MersenneTwister();

        public Dimension(DimensionAdaptation adaptation, ContentType type, string dimensionName, string contents, RequirementType requirementType,
            DistractorGenerator distractorGenerator,
            int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector)
        {
            this.adaptation = adaptation;
            ContentType = type;
            DimensionName = dimensionName;
            this.requirementType = requirementType;
            this.distractorGenerator = distractorGenerator;
            this.howManyTargetsForHard = howManyTargetsForHard;
            this.onlyHard = onlyHard;
            this.targetSelector = targetSelector;
            // Each non-empty line not starting with # is split on spaces. The first token is the
            // content and any further tokens are its instances, so "ka ka kä" gives content "ka"
            // with instances "ka" and "kä".
            using (StringReader r = new StringReader(contents))
            {
                string l = null;
                while ((l = r.ReadLine()) != null)
                {
                    l = l.Trim();
                    if (l.Length > 0 && !l.StartsWith("#"))
                    {
                        ContentData data = new ContentData();

                        string[] parts = l.Split(' ');
                        data.content = parts[0];
                        if (parts.Length > 1)
                        {
                            for (int i = 1; i < parts.Length; i++)
                            {
                                data.instances.Add(parts[i]);
                            }
                        }
                        difficultyAdjustedContent.Add(data);
                    }
                }
            }

            // Debug builds check the parsed items for missing sounds.
            if (Game.IsDebugBuild)
            {
                GeneralDimension.CheckForMissingSounds(difficultyAdjustedContent);
            }
        }

        public Trial GetNextTrial()
        {
            ContentData target = null;
            string nextSyllable = null;

            if (Game.IsDebugBuild)
                Debug.Log("Giving " + adaptation.PreferredTrialDifficulty + " trial.");
            bool giveEasyTarget = false;
            // EASY and HARD force the choice. DEFAULT and any other value pick easy only when the
            // recent correct rate is under 0.75 and onlyHard is off. With an empty history the
            // rate is 0/0, which is NaN in float, so the comparison is false and a hard target is
            // chosen.
            switch (adaptation.PreferredTrialDifficulty)
            {
                case TrialDifficulty.DEFAULT:
                    giveEasyTarget = GetCorrectPercentage() < targetCorrectPercentage && !onlyHard;
                    break;
                case TrialDifficulty.EASY:
                    giveEasyTarget = true;
                    break;
                case TrialDifficulty.HARD:
                    giveEasyTarget = false;
                    break;
                default:
                    giveEasyTarget = GetCorrectPercentage() < targetCorrectPercentage && !onlyHard;
                    break;
            }
            // If the preferred kind yields no playable string, the other kind is tried before
            // giving up.
            if (giveEasyTarget)
            {
                target = GetEasyTarget();
                nextSyllable = GetTarget(target);
                if (nextSyllable == null)
                {
                    target = GetHardTarget();
                    nextSyllable = GetTarget(target);
                }

            }
            else
            {
                target = GetHardTarget();
                nextSyllable = GetTarget(target);

                if (nextSyllable != null)
                {
                    // A successful hard pick resets the item's shown count before the increment
                    // below.
                    PlayerKnowledge.ResetShownCount(target.content);
                }

                if (nextSyllable == null)
                {
                    target = GetEasyTarget();
                    nextSyllable = GetTarget(target);
                }
            }

            // Returns null when neither kind has a playable target; previousContent then keeps its
            // earlier value.
            if (nextSyllable == null)
            {
                return null;
            }

            PlayerKnowledge.IncreaseShownCount(target.content, 1);

            Trial t = new Trial();

            TrialItem targetItem = new TrialItem(nextSyllable, nextSyllable, string.Empty);
            targetItem.SoundFolder = adaptation.levelSettings.trialSettings.soundFolder;
            targetItem.isTarget = true;
            t.AddItem(targetItem);
            // Distractors are generated from the whole content list, the target item and the
            // target's content data.
            t.AddItems(distractorGenerator.GetDistractors(difficultyAdjustedContent, targetItem, target));
            previousContent = target;
            return t;
        }

        /// <summary>
        /// Averages the stored values, so a first-try correct answer among 4 items counts 0.75 and
        /// a miss counts 0. For example, a history of 0.75, 0, 0.75, 0.75 gives 0.5625. Trimming
        /// keeps only the last 10 entries.
        /// </summary>
        public float GetCorrectPercentageValuedByGuessChance()
        {
            while (previousTrialAnswers.Count > CORRECT_PERCENTAGE_FROM_N_TRIALS)
            {
                previousTrialAnswers.RemoveAt(0);
            }
            float p = 0;
            for (int i = 0; i < previousTrialAnswers.Count; i++)
            {
                p += previousTrialAnswers[i];
            }
            return (float)p / previousTrialAnswers.Count;
        }

        /// <summary>
        /// Counts entries above zero as correct: a history of 0.75, 0, 0.75, 0.75 gives 3 of 4, or
        /// 0.75. An empty history divides 0 by 0 and returns NaN.
        /// </summary>
        public float GetCorrectPercentage()
        {
            while (previousTrialAnswers.Count > CORRECT_PERCENTAGE_FROM_N_TRIALS)
            {
                previousTrialAnswers.RemoveAt(0);
            }
            float p = 0;
            for (int i = 0; i < previousTrialAnswers.Count; i++)
            {
                if (previousTrialAnswers[i] > 0)
                {
                    p++;
                }
            }
            return (float)p / previousTrialAnswers.Count;
        }

        /// <summary>
        /// Scans from the front of the list, where known items sit first, and collects up to
        /// howManyTargetsForHard unknown items that CanAsk accepts. If none are askable, a second
        /// pass drops that check. Returns null when nothing is unknown.
        /// </summary>
        ContentData GetHardTarget()
        {
            List<int> indices = new List<int>();
            for (int i = 0; i < difficultyAdjustedContent.Count; i++)
            {
                if (!IsKnown(difficultyAdjustedContent[i].content) && CanAsk(difficultyAdjustedContent[i]))
                {
                    indices.Add(i);
                    if (indices.Count >= howManyTargetsForHard)
                    {
                        break;
                    }
                }
            }

            if (indices.Count == 0)
            {
                for (int i = 0; i < difficultyAdjustedContent.Count; i++)
                {
                    if (!IsKnown(difficultyAdjustedContent[i].content))
                    {
                        indices.Add(i);
                        if (indices.Count >= howManyTargetsForHard)
                        {
                            break;
                        }
                    }
                }
            }
            if (indices.Count == 0)
            {
                return null;
            }
            // Weights the earlier candidates: indices 5, 7, 9 become 5, 7, 9, 7, 5, 5, so the
            // first appears three times and the second twice in the list given to targetSelector.
            if (indices.Count > 1)
            {
                indices.Add(indices[1]);
            }

            if (indices.Count > 0)
            {
                indices.Add(indices[0]);
                indices.Add(indices[0]);
            }

            int targetIndex = targetSelector.GetTarget(indices, rand);
            return difficultyAdjustedContent[targetIndex];
        }

        /// <summary>
        /// Gathers every known item and adds the least-shown one twice more, with the first such
        /// item winning ties. Known items 0, 2, 4 with shown counts 3, 1, 1 give 0, 2, 4, 2, 2.
        /// Returns null when nothing is known.
        /// </summary>
        ContentData GetEasyTarget()
        {
            List<int> knownIndices = new List<int>();
            for (int i = 0; i < difficultyAdjustedContent.Count; i++)
            {
                if (IsKnown(difficultyAdjustedContent[i].content))
                {
                    knownIndices.Add(i);
                }
            }

            if (knownIndices.Count > 0)
            {
                int c = knownIndices[0];
                int shownCount = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[c].content);
                for (int i = 0; i < knownIndices.Count; i++)
                {
                    int sc = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[knownIndices[i]].content);
                    if (sc < shownCount)
                    {
                        shownCount = sc;
                        c = knownIndices[i];
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    knownIndices.Add(c);
                }
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Known items:");
                    string knownsStr = "";
                    for (int i = 0; i < knownIndices.Count; i++)
                    {
                        knownsStr += difficultyAdjustedContent[knownIndices[i]].content + ",";
                    }
                    Debug.Log(knownsStr);
                }
                int targetIndex = targetSelector.GetTarget(knownIndices, rand);
                return difficultyAdjustedContent[targetIndex];
            }

            return null;
        }
        /// <summary>
        /// Chooses the string shown for an item: the content itself when it has no instances,
        /// otherwise one instance picked by targetSelector. Returns null, after logging the
        /// content, when no instance qualifies.
        /// </summary>
        string GetTarget(ContentData targetData)
        {
            if (targetData == null)
            {
                return null;
            }
            if (targetData.instances.Count == 0)
            {
                return targetData.content;
            }
            List<string> instanceCandidates = new List<string>();

            for (int i = 0; i < targetData.instances.Count; i++)
            {
                string target = targetData.instances[i];
                // && binds tighter than ||, so an instance passes when the requirement is neither
                // alphabet type, or when all its letters are known.
                if (requirementType != RequirementType.knowsCharacters && requirementType != RequirementType.knowsAlphabetAndSyllableStructure
                    || KnowsAlphabet(target))
                {
                    instanceCandidates.Add(target);
                }
            }
            if (instanceCandidates.Count == 0)
            {
                Debug.Log("NF " + targetData.content);
                return null;
            }
            return targetSelector.GetTarget(instanceCandidates, rand);
        }

        public void TrialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount)
        {
            // With 2 items a first-try correct answer stores 0.5, and with 4 items it stores 0.75,
            // so a pick from fewer tiles adds less to the guess-weighted average.
            if (trialResult == TrialResult.CorrectOnFirst)
                previousTrialAnswers.Add(1 - 1f / itemsCount);
            else
                previousTrialAnswers.Add(0);
            // Only results marked for recording on a first attempt reach the distractor generator.
            if (recordResult && repeatCount == 0)
                distractorGenerator.TrialFinished(previousContent.content, trialResult);
        }

        public void PlayerSelectedSomething(string answer, float knowledgeChange)
        {
            // Knowledge changes for the last target's content, not for the answer string.
            PlayerKnowledge.ChangeKnowledge(previousContent.content, knowledgeChange);
            // A single-letter answer that is known and whose learned date IsUnixZeroOrLess gets
            // the current time as its learned date.
            if (answer.Length == 1 && Char.IsLetter(answer[0]) && IsKnown(answer) && PlayerKnowledge.GetLearnedDate(PlayerHandler.CurrentPlayer, answer).IsUnixZeroOrLess())
            {
                PlayerKnowledge.SetLearnedDate(PlayerHandler.CurrentPlayer, answer, DateTime.Now);
            }
            // Order the content so that known items come first
            List<ContentData> knowns = new List<ContentData>();
            // Both passes keep the previous relative order, so unknown items stay in their parsed
            // order and GetHardTarget meets them in that order.
            for (int i = 0; i < difficultyAdjustedContent.Count; i++)
            {
                ContentData item = difficultyAdjustedContent[i];
                if (IsKnown(item.content))
                {
                    knowns.Add(item);
                }
            }
            for (int i = 0; i < difficultyAdjustedContent.Count; i++)
            {
                ContentData item = difficultyAdjustedContent[i];
                if (!IsKnown(item.content))
                {
                    knowns.Add(item);
                }

            }
            difficultyAdjustedContent = knowns;
        }

        /// <summary>
        /// True when every letter character of the content is known as a single-letter item.
        /// Non-letter characters are skipped, and an empty string passes.
        /// </summary>
        protected bool KnowsAlphabet(string content)
        {
            for (int i = 0; i < content.Length; i++)
            {
                if (Char.IsLetter(content[i]) && !IsKnown(char.ToString(content[i])))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits on the hyphen and requires every part to pass: part "CLL" passes if either "CLL"
        /// or "CVV" is known.
        /// </summary>
        protected bool KnowsStructure(string structure)
        {
            string[] parts = structure.Split('-');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                // if part is neither known nor an equivalent of a known part
                if (!IsKnown(part) && !IsKnown(part.Replace("LL", "VV")))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With requirement none, every item is askable. The two alphabet requirements need at
        /// least one instance whose letters are all known, so an item with no instances fails.
        /// knowsAlphabetAndSyllableStructure also needs KnowsStructure on the content. Any other
        /// requirement type leaves knowsContent false and returns false.
        /// </summary>
        protected bool CanAsk(ContentData contentData)
        {
            if (requirementType == RequirementType.none)
            {
                return true;
            }
            bool knowsContent = false;

            if (requirementType == RequirementType.knowsCharacters || requirementType == RequirementType.knowsAlphabetAndSyllableStructure)
            {
                for (int i = 0; i < contentData.instances.Count; i++)
                {
                    string instance = contentData.instances[i];
                    if (KnowsAlphabet(instance))
                    {
                        knowsContent = true;
                        break;
                    }
                }
            }

            if (!knowsContent)
            {
                return false;
            }

            if (requirementType == RequirementType.knowsAlphabetAndSyllableStructure)
            {
                if (KnowsStructure(contentData.content))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        protected bool IsKnown(string content)
        {
            if (PlayerKnowledge.GetItemKnowledge(content) >= CORRECT_LIMIT)
            {
                return true;
            }
            return false;
        }

        public int GetKnownCount()
        {
            int knownCount = 0;
            for (int i = 0; i < difficultyAdjustedContent.Count; i++)
            {
                ContentData item = difficultyAdjustedContent[i];
                if (IsKnown(item.content))
                {
                    knownCount++;
                }
            }
            return knownCount;
        }
        /// <summary>
        /// Share of items known; an empty list gives 0/0, which is NaN in float.
        /// </summary>
        public float GetPercentageKnown()
        {
            return GetKnownCount() / (float)difficultyAdjustedContent.Count;
        }

        /// <summary>
        /// Empties the answer history, so the next DEFAULT choice sees NaN and picks a hard target.
        /// </summary>
        public void ClearPreviousTrialKnowledge()
        {
            previousTrialAnswers.Clear();
        }
        /// <summary>
        /// Calls GetNextTrial up to 50 times to collect three distinct target strings, joined with
        /// ", ". Picks follow the current difficulty and history, and each call acts as a real
        /// pick: it raises shown counts, may reset them, and moves previousContent. Returns null as
        /// soon as one call gives no trial.
        /// </summary>
        public string PreviewNextHardItem(int count)
        {
            List<string> hardItems = new List<string>();
            int c = 0;
            while (hardItems.Count < 3 && c++ < 50)
            {
                var nt = GetNextTrial();
                if (nt == null)
                {
                    return null;
                }
                string target = nt.firstTarget.RichText;
                bool exists = false;
                for (int i = 0; i < hardItems.Count; i++)
                {
                    if (hardItems[i].Equals(target))
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    hardItems.Add(target);
                }
            }
            if (hardItems.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hardItems.Count; i++)
            {
                string hardItem = hardItems[i];
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(hardItem);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds "percent, known items|unknown items" in the current list order; 2 known of 5
        /// gives "40% a,b|c,d,e".
        /// </summary>
        public string PrintState()
        {
            StringBuilder sb = new StringBuilder();
            List<string> learnt = new List<string>();
            List<string> unLearnt = new List<string>();
            for (int i = 0; i < difficultyAdjustedContent.Count; i++)
            {
                if (IsKnown(difficultyAdjustedContent[i].content))
                {
                    learnt.Add(difficultyAdjustedContent[i].content);
                }
                else
                {
                    unLearnt.Add(difficultyAdjustedContent[i].content);
                }
            }

            try
            {
                sb.Append((int)(learnt.Count / (float)(learnt.Count + unLearnt.Count) * 100f) + "% ");
            }
            catch (Exception)
            {
            }
            for (int i = 0; i < learnt.Count; i++)
            {
                if (i >= 1)
                {
                    sb.Append(",");
                }
                sb.Append(learnt[i]);
            }
            sb.Append("|");
            for (int i = 0; i < unLearnt.Count; i++)
            {
                if (i >= 1)
                {
                    sb.Append(",");
                }
                sb.Append(unLearnt[i]);
            }

            return sb.ToString();


        }

    }
}
