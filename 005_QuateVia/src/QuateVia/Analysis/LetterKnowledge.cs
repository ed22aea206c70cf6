/*
 * Records each letter-choice trial of the current player into per-letter tables held in
 * PlayerHandler.CurrentPlayer.analysisData, then reads those tables back to rank letters and
 * distractors. addItemKnowledge is called once per answered trial. It updates the target's own
 * counters, a per-target table for each distractor shown with it, and each distractor's global
 * counters, then writes all of them back. The ranking methods turn these counters into scores from
 * 0 to 1. They build lists sorted by ascending score through the shared ShouldInsert helper, so
 * the least known letters or the most confusing distractors come first.
 */
using System.Collections.Generic;
using QuateVia.Protobuf.Analysis;
using QuateVia.player;

namespace QuateVia.Analysis
{
    /// <summary>
    /// Keeps track of letter target selections and letter distractor choice history on a current user and building a data base about knowledge about letters & distractors.
    /// Builds a letter knowledge mapping about which letters have the highest average percent of being correct answers (having appeared as a target) and 
    /// which letters appear to be best distractors (having the lowest average percent of appearing as an incorrect answers (wrong distractor choice))
    /// </summary>
    public class LetterKnowledge
    {
        /// <summary>
        /// The private constructor throws, so even reflection cannot create an instance; all
        /// members are static and work on the current player's data.
        /// </summary>
        private LetterKnowledge()
        {
            throw new System.NotImplementedException("Cannot instantiate LetterKnowledge");
        }

        /// <summary>
        /// Returns the raw counters for one letter straight from the current player's analysis
        /// data; it does no scoring, unlike the private overload with the same name.
        /// </summary>
        public static ProtoItemDistractorKnowledge GetItemKnowledge(string target)
        {
            return PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target);
        }

        public static void addItemKnowledge(string target, string selected, List<string> distractors)
        {
            //Fetch the target's current knowledge tables
            ProtoItemDistractorKnowledge targetItemKnowledge = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target);
            // Every call counts one appearance as target, right answer or not, so
            // timesCorrectAsTarget / timesAppearedAsTarget is the hit rate used by the score.
            targetItemKnowledge.timesAppearedAsTarget++;
            bool targetIsCorrect = false;
            // The comparison ignores case, so target "A" with selection "a" counts as correct.
            if (target.EqualsIgnoreCase(selected))
            {
                targetIsCorrect = true;
                targetItemKnowledge.timesCorrectAsTarget++;
            }

            //Update distractor knowledge
            foreach (string distractor in distractors)
            {
                // Creates the pairing entry on first use; for example, after the first trial with
                // target "b" and distractors "d" and "p", b's table holds two entries with one
                // appearance each.
                if (!targetItemKnowledge.distractorData.ContainsKey(distractor))
                {
                    targetItemKnowledge.distractorData[distractor] = new ProtoDistractorData();
                }

                ProtoDistractorData distractorData = targetItemKnowledge.distractorData[distractor];
                distractorData.timesAppearedInAllTrials++;

                // Besides the per-target pairing table, each distractor keeps global counters
                // across every target it was shown with; these feed the distractor part of the
                // private score.
                ProtoItemDistractorKnowledge distractorKnowledge = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(distractor);
                distractorKnowledge.timesAppearedAsDistractorInAllTrials++;
                // A wrong answer counts only against the distractor that was picked; the other
                // distractors in that trial get neither a wrong selection nor a correct-trial
                // count. If the selection matches neither the target nor any distractor, only the
                // appearance counts rise.
                if (selected.EqualsIgnoreCase(distractor))
                {
                    distractorData.timesWronglySelected++;
                    distractorKnowledge.timesWronglySelectedAsDistractor++;
                }
                else if (targetIsCorrect)
                {
                    distractorData.timesAppearedInCorrectTrial++;
                    distractorKnowledge.timesAppearedAsDistractorInCorrectTrial++;
                }

                // Each distractor's record is written back inside the loop and the target's record
                // after it, so the target's counters and pairing table are stored last.
                PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(distractorKnowledge);
            }

            PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(targetItemKnowledge);
        }

        public static List<ProtoKnowledgeData> getKnowledgeOrderedItems(string[] items)
        {
            List<ProtoKnowledgeData> orderedItems = new List<ProtoKnowledgeData>();

            foreach (string item in items)
            {
                ProtoItemDistractorKnowledge itemKnowledge = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);
                // Letters with no recorded data are left out of the result instead of being ranked
                // as unknown.
                if (itemKnowledge.HasData())
                {
                    float knowledgePercent = GetItemKnowledge(itemKnowledge);

                    ProtoKnowledgeData itemKnowledgeData = new ProtoKnowledgeData();
                    itemKnowledgeData.itemName = item;
                    itemKnowledgeData.knowledgePercent = knowledgePercent;

                    // ShouldInsert places the item itself when some ranked item has a higher
                    // score; false means none does, so the item goes to the end. The list stays
                    // ascending, least known first, and equal scores keep input order.
                    if (!ShouldInsert(itemKnowledgeData, orderedItems))
                    {
                        orderedItems.Add(itemKnowledgeData);
                    }
                }
            }

            return orderedItems;
        }

        /// <summary>
        /// Attempts to insert a knowledge item to the ordered list, and returns true if was inserted, false otherwise
        /// </summary>
        /// <param name="knowledge"></param>
        /// <param name="orderedItems">list to which the item should be inserted at correct order location - least known items are first</param>
        /// <returns>True if succesfully inserted, false otherwise</returns>
        private static bool ShouldInsert(ProtoKnowledgeData knowledge, List<ProtoKnowledgeData> orderedItems)
        {
            // Linear scan for the first entry with a strictly higher score; inserting before it
            // keeps ties in arrival order.
            for (int i = 0; i < orderedItems.Count; i++)
            {
                if (knowledge.knowledgePercent < orderedItems[i].knowledgePercent)
                {
                    orderedItems.Insert(i, knowledge);

                    return true;
                }
            }

            return false;
        }

        private static float GetItemKnowledge(ProtoItemDistractorKnowledge itemData)
        {
            // Target accuracy weighs three times as much as resistance to being picked as a wrong
            // distractor, and the sum is divided by four to scale it to 0..1.
            int targetMultiplier = 3;
            float knowledge = 0;

            if (itemData.timesAppearedAsTarget > 0)
            {
                knowledge = itemData.timesCorrectAsTarget / (float)itemData.timesAppearedAsTarget;
                knowledge *= targetMultiplier;
            }

            if (itemData.timesAppearedAsDistractorInAllTrials > 0)
            {
                // Example: 6 correct of 8 as target gives 0.75 * 3 = 2.25, and 10 appearances as
                // distractor with 2 wrong picks gives 8 / 10 = 0.8, so the score is (2.25 + 0.8) /
                // 4 = 0.7625. A letter never shown as a distractor can reach at most 3 / 4 = 0.75.
                knowledge += (float)(itemData.timesAppearedAsDistractorInAllTrials - itemData.timesWronglySelectedAsDistractor) / itemData.timesAppearedAsDistractorInAllTrials;
            }

            knowledge /= targetMultiplier + 1;

            return knowledge;
        }

        public static List<ProtoKnowledgeData> getKnowledgeOrderedDistractors(string item)
        {
            List<ProtoKnowledgeData> orderedDistractors = new List<ProtoKnowledgeData>();
            foreach (KeyValuePair<string, ProtoDistractorData> pair in PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item).distractorData)
            {
                string distractor = pair.Key;
                ProtoDistractorData distractorData = pair.Value;
                ProtoKnowledgeData distractorKnowledgeData = new ProtoKnowledgeData();
                distractorKnowledgeData.itemName = distractor;
                distractorKnowledgeData.knowledgePercent = getDistractorKnowledge(distractorData);
                
                if (!ShouldInsert(distractorKnowledgeData, orderedDistractors))
                {
                    orderedDistractors.Add(distractorKnowledgeData);
                }
            }

            return orderedDistractors;
        }

        private static float getDistractorKnowledge(ProtoDistractorData distractorData)
        {
            // A pairing with no appearances scores 0, so it ranks as the hardest distractor.
            if (distractorData.timesAppearedInAllTrials <= 0)
            {
                return 0;
            }

            // The score is the share of trials in which this distractor was not picked for this
            // target: 3 picks in 12 appearances gives 1 - 0.25 = 0.75. Lower means more confusing.
            return 1 - (float)distractorData.timesWronglySelected / distractorData.timesAppearedInAllTrials;
        }

        public static List<ProtoKnowledgeData> getHardDistractors(string item, int numberOfDistractors)
        {
            List<ProtoKnowledgeData> distractors = getKnowledgeOrderedDistractors(item);

            // The list is ascending, so trimming from the end keeps the lowest scoring, most often
            // wrongly chosen distractors; if fewer exist than requested, all are returned.
            while (distractors.Count > numberOfDistractors)
            {
                distractors.RemoveAt(distractors.Count - 1);
            }

            return distractors;
        }

        public static List<ProtoKnowledgeData> getEasyDistractors(string item, int numberOfDistractors)
        {
            List<ProtoKnowledgeData> distractors = getKnowledgeOrderedDistractors(item);

            // Reversing puts the highest scoring, rarely chosen distractors first before the same
            // trim; tied scores come out in reverse insertion order.
            distractors.Reverse();

            while (distractors.Count > numberOfDistractors)
            {
                distractors.RemoveAt(distractors.Count - 1);
            }

            return distractors;
        }
    }
}
