/*
 * Keeps per-player recognition statistics for reading items and ranks items and distractors by
 * them. addItemKnowledge is the only writer. After each trial it updates the target's record, a
 * pair record under the target for every distractor shown, and each distractor's own record, then
 * stores them back through the current player's analysis data. getItemsKnowledge and
 * getKnowledgeOrderedItems turn those counts into a score from 0 to 1 per item, and the distractor
 * methods rank the confusions stored under one target. All state lives in
 * PlayerHandler.CurrentPlayer, so a current player must be set before any call.
 */
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;

namespace QuateVia.adaptation.generaldimension
{
    public class LetterKnowledge
    {
        /// <summary>
        /// Throws even when called from inside the class, so the class is only used through its
        /// static members.
        /// </summary>
        private LetterKnowledge()
        {
            throw new System.InvalidOperationException("Cannot instantiate LetterKnowledge");
        }


        /// <summary>
        /// Call once per finished trial with the target, the option the player chose and the
        /// distractors shown. A choice that matches the target ignoring case counts as correct. For
        /// each distractor, the pair record under the target counts every appearance. A selection
        /// equal to that distractor counts as a wrong selection on both the pair record and the
        /// distractor's own record, while a correct trial counts as a correct-trial appearance on
        /// both. If the player chose some other distractor, this one only gains the all-trials
        /// count. A distractor listed twice is counted twice.
        /// </summary>
        public static void addItemKnowledge(string target, string selected, List<string> distractors)
        {
            ProtoItemDistractorKnowledge targetData =
                PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target);

            targetData.timesAppearedAsTarget++;

            bool answeredCorrectly = false;

            if (target.EqualsIgnoreCase(selected))
            {
                answeredCorrectly = true;
                targetData.timesCorrectAsTarget++;
            }

            for (int i = 0; i < distractors.Count; i++)
            {
                var distractor = distractors[i];

                // The first time a distractor is shown with this target, an empty pair record is
                // created so the increments below always have somewhere to go.
                if (!targetData.distractorData.ContainsKey(distractor))
                {
                    targetData.distractorData[distractor] = new ProtoDistractorData();
                }

                ProtoDistractorData distractorData = targetData.distractorData[distractor];


                distractorData.timesAppearedInAllTrials++;


                ProtoItemDistractorKnowledge distractorItemData =
                    PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(distractor);

                distractorItemData.timesAppearedAsDistractorInAllTrials++;

                if (selected.Equals(distractor))
                {
                    //this means wrongly selected

                    distractorData.timesWronglySelected++;

                    distractorItemData.timesWronglySelectedAsDistractor++;
                }
                else if (answeredCorrectly)
                {
                    //this means trial is correct
                    distractorData.timesAppearedInCorrectTrial++;
                    distractorItemData.timesAppearedAsDistractorInCorrectTrial++;
                }

                //update distractor data

                PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(distractorItemData);
            }

            // The target is written back only after the loop, because its record also holds the
            // pair records updated above.
            PlayerHandler.CurrentPlayer.analysisData.SetItemDistractorKnowledge(targetData);
        }


        /// <summary>
        /// Returns a map from item to score for items that have recorded data. Items without data
        /// are absent rather than scored 0, and a repeated item just overwrites its entry.
        /// </summary>
        public static Dictionary<string, ProtoKnowledgeData> getItemsKnowledge(string[] items)
        {
            Dictionary<string, ProtoKnowledgeData> itemKnowledgeData = new Dictionary<string, ProtoKnowledgeData>();
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i];

                var itemData = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);

                if (itemData.HasData())
                {
                    float knowledge = getItemKnowledge(itemData);
                    ProtoKnowledgeData data = new ProtoKnowledgeData();
                    data.itemName = item;
                    data.knowledgePercent = knowledge;

                    itemKnowledgeData[item] = data;
                }
            }

            return itemKnowledgeData;
        }

        /// <summary>
        /// Insertion sort into ascending knowledge, so the least known item comes first. The strict
        /// comparison places a new item after existing items with the same score, which keeps input
        /// order among ties. Items without data are left out. Example: scores 0.6, 0.2, 0.6 in
        /// input order come out as 0.2, 0.6 (first), 0.6 (second).
        /// </summary>
        public static List<ProtoKnowledgeData> getKnowledgeOrderedItems(string[] items)
        {
            var orderedItems = new List<ProtoKnowledgeData>();
            for (int i = 0; i < items.Length; i++)
            {
                bool added = false;
                string item = items[i];

                var itemData = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item);

                if (itemData.HasData())
                {
                    float knowledge = getItemKnowledge(itemData);
                    ProtoKnowledgeData data = new ProtoKnowledgeData();
                    data.itemName = item;
                    data.knowledgePercent = knowledge;

                    int j = 0;
                    while (j < orderedItems.Count)
                    {
                        if (knowledge < orderedItems[j].knowledgePercent)
                        {
                            //this data shows know the item better
                            //than the current item in comparison 

                            orderedItems.Insert(j, data);
                            //inserted in the correct order

                            added = true; //set flag to true so we dont dupliate the addition

                            break; //exit the loop
                        }

                        j++;
                    }

                    if (!added) // there was no item to compare with or item new item is least known
                    {
                        orderedItems.Add(data);
                    }
                }
            }

            return orderedItems;
        }

        /// <summary>
        /// Weighted mean of two rates, each from 0 to 1. The correct rate as target counts three
        /// times, and the rate of not being wrongly picked as a distractor counts once. Example: 3
        /// of 4 correct as target gives 0.75 × 3 = 2.25, and being picked wrongly 2 of 10 times as
        /// a distractor adds 0.8, so the score is 3.05 / 4 = 0.7625. A missing part adds 0 but the
        /// divisor stays 4, so an item never shown as a distractor tops out at 0.75.
        /// </summary>
        private static float getItemKnowledge(ProtoItemDistractorKnowledge itemData)
        {
            int importanceOfTrueKnowledge = 3; //times more important compared to number distractors

            float itemKnowledge = 0;

            if (itemData.timesAppearedAsTarget > 0)
            {
                itemKnowledge = (float) itemData.timesCorrectAsTarget / itemData.timesAppearedAsTarget;

                itemKnowledge *= importanceOfTrueKnowledge; //multiply true knowledge knowledge score 
            }

            if (itemData.timesAppearedAsDistractorInAllTrials > 0)
            {
                itemKnowledge += (float) (itemData.timesAppearedAsDistractorInAllTrials -
                                          itemData.timesWronglySelectedAsDistractor) /
                                 itemData.timesAppearedAsDistractorInAllTrials;
            }

            itemKnowledge /= importanceOfTrueKnowledge + 1; //true knowledge * importance + total distractor number

            return itemKnowledge;
        }


        /*Distractor knowledge*/


        public static List<ProtoKnowledgeData> getKnowledgeOrderedDistractors(string item)
        {
            // Ranks the distractors recorded under this target by ascending distractor knowledge,
            // so the one wrongly chosen most often relative to its appearances comes first. Only
            // distractors that have appeared with this target are included, and ties keep the
            // dictionary's enumeration order.
            var distractorDataDict =
                PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(item).distractorData;

            var orderedDistractors = new List<ProtoKnowledgeData>();

            foreach (var entry in distractorDataDict)
            {
                bool added = false;
                string distractor = entry.Key;
                ProtoDistractorData distractorKnowledgeData = entry.Value;

                //convert to proto knowledge data
                ProtoKnowledgeData data = new ProtoKnowledgeData();
                data.itemName = distractor;
                data.knowledgePercent = getDistractorKnowledge(distractorKnowledgeData);

                for (int i = 0; i < orderedDistractors.Count; i++)
                {
                    if (data.knowledgePercent < orderedDistractors[i].knowledgePercent)
                    {
                        //this data shows wrongly selected more
                        //than the current item in comparison 

                        orderedDistractors.Insert(i, data);
                        //inserted in the correct order

                        added = true; //set flag to true so we dont dupliate the addition

                        break; //exit the loop
                    }
                }

                if (!added) // there was no item to compare with or item new item is most difficult
                {
                    orderedDistractors.Add(data);
                }
            }

            return orderedDistractors;
        }


        /// <summary>
        /// Returns the share of this target's trials in which the distractor was not wrongly
        /// picked. Shown 5 times and picked twice gives 1 − 2/5 = 0.6. A record with no appearances
        /// scores 0, which ranks it as hardest.
        /// </summary>
        private static float getDistractorKnowledge(ProtoDistractorData distractorData)
        {
            // 0 not known at all (selected in most tried)

            if (distractorData.timesAppearedInAllTrials > 0)
            {
                return 1.0f - ((float) distractorData.timesWronglySelected /
                               distractorData.timesAppearedInAllTrials);
            }

            return 0;
        }

        /// <summary>
        /// Keeps the first numberOfDistractors entries of the hardest-first ranking. If fewer are
        /// recorded, all are returned, and a count of zero or less yields an empty list.
        /// </summary>
        public static List<ProtoKnowledgeData> getHardDistractors(string item, int numberOfDistractors)
        {
            var orderedDistractors =
                getKnowledgeOrderedDistractors(item); //ordered hardest to easiest (target is not included)

            while (orderedDistractors.Count > numberOfDistractors)
            {
                orderedDistractors.RemoveAt(orderedDistractors.Count - 1);
                //reduce size down to number of distractors needed ( last items is the easiest)
            }

            return orderedDistractors;
        }

        /// <summary>
        /// Works like getHardDistractors, but the ranking is reversed first so the easiest
        /// distractors are kept. Reversing also reverses the order among ties.
        /// </summary>
        public static List<ProtoKnowledgeData> getEasyDistractors(string item, int numberOfDistractors)
        {
            var orderedDistractors =
                getKnowledgeOrderedDistractors(item); //ordered hardest to easiest (target is not included)

            orderedDistractors.Reverse(); //should be easiest to hardest 

            while (orderedDistractors.Count > numberOfDistractors)
            {
                orderedDistractors.RemoveAt(orderedDistractors.Count - 1);
                //reduce size down to number of distractors needed ( last items is the hardest)
            }

            return orderedDistractors;
        }
    }
}
