/*
 * Picks wrong-answer letters for a letter target from the list of content items. It uses listed
 * instances when the content has them, and otherwise draws items near the target's position in the
 * list, with closer items more likely. The percentage overload first takes letters from
 * LetterKnowledge.getHardDistractors, filtered by knowledge and forbiddenDistractors, and then
 * tops up from the same nearby-item pool. The count is fixed at construction, and both overloads
 * raise the stored PlayerKnowledge count to at least that value. TrialFinished does nothing, so
 * the count does not follow results.
 */
using System;
using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.Protobuf.Analysis;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
	public class LetterDistractorGenerator : DistractorGenerator
	{
        /// <summary>
        /// Overwritten by the constructor. GetMaxDistractors returns it, and both overloads aim for
        /// this many distractors.
        /// </summary>
        private int distractorsCount = 5;

		/// <summary>
		/// A positive forceDistractors replaces maxDistractors; otherwise maxDistractors is used as
		/// given.
		/// </summary>
		public LetterDistractorGenerator(int maxDistractors, int forceDistractors)
		{
            distractorsCount = maxDistractors;

            if (forceDistractors > 0)
            {
                distractorsCount = forceDistractors;
            }
		}

        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
        {
            var distractors = new List<TrialItem>();

			// Only raises the stored count, never lowers it.
			if (PlayerKnowledge.GetDistractorsCount(content.content) < distractorsCount)
			{
				PlayerKnowledge.SetDistractorsCount(content.content, distractorsCount);
			}

			// Content Dimension has specified distractors, use them instead
			if (content.instances.Count > 0)
			{
				// Instances equal to the target are skipped. Collection stops once
				// distractorsCount items are kept, and fewer are returned if the instances run
				// out.
				foreach (var distractor in content.instances)
				{
					if (distractor.EqualsIgnoreCase(target.RichText))
					{
						continue;
					}
					var t = new TrialItem(distractor, distractor, "");
					distractors.Add(t);
					if (distractors.Count >= distractorsCount)
					{
						return distractors;
					}
				}
			}
			else
			{
				// ptr is the target's index in the list, or 0 when the target is not in it.
				int ptr = 0;
				for (int i = 0; i < adjustedContentDimension.Count; i++)
				{
					if (adjustedContentDimension[i].content.EqualsIgnoreCase(target.RichText))
					{
						ptr = i;
						break;
					}
				}

				// Weighted pool of indexes. Each item without its own instances is added 4 times
				// at distance 1, twice at distance 2 and once further away, and the target itself
				// is left out. With the target at index 5, indexes 4 and 6 appear 4 times, 3 and 7
				// twice, and the rest once.
				var choosable = new List<int>();
				for (int i = 0; i < adjustedContentDimension.Count; i++)
				{
					if (adjustedContentDimension[i].instances.Count <= 0)
					{
						var dist = Math.Abs(i - ptr);
						int a = 0;
						if (dist != 0)
						{
							if (dist == 1)
							{
								a += 4;
							}
							else if (dist == 2)
							{
								a += 2;
							}
							else
							{
								a++;
							}
							for (int j = 0; j < a; j++)
							{
								choosable.Add(i);
							}
						}
					}
				}
				// Each draw removes every copy of the chosen index, so later draws pick other
				// items.
				for (int n = 0; n < distractorsCount && choosable.Count > 0; n++)
				{
					int i = choosable[RandRange.RandInt(0, choosable.Count)];
					string text = adjustedContentDimension[i].content;
					var t = new TrialItem(text, text, "");
					distractors.Add(t);
					for (int j = 0; j < choosable.Count; j++)
					{
						if (choosable[j] == i)
						{
							choosable.RemoveAt(j);
							j--;
						}
					}
				}
			}
			return distractors;
        }

        /// <summary>
        /// Does nothing, so trial results never change the count for this generator.
        /// </summary>
        public void TrialFinished(string target, TrialResult trialResult)
        {

        }

        /// <summary>
        /// percentage selects the filter on hard distractors. At 0.75 or above, letters with
        /// knowledgePercent above 0 are kept; below 0.75, letters under 1 are kept. A letter is
        /// used only if it appears in adjustedContentDimension and not in forbiddenDistractors
        /// (compared in lowercase), and each list index is used at most once.
        /// </summary>
        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
        {
            var distractors = new List<TrialItem>();
            var indexList = new List<int>();

            // Initializing distractorcount
            if (PlayerKnowledge.GetDistractorsCount(content.content) < distractorsCount)
            {
                PlayerKnowledge.SetDistractorsCount(content.content, distractorsCount);
            }

            // Filling distractornumber with the trained ones
            if (percentage >= 0.75f)
            {
                // Try to find lowest known percentages
                foreach (ProtoKnowledgeData kd in LetterKnowledge.getHardDistractors(target.RichText, distractorsCount))
                {
                    if (kd.knowledgePercent > 0)
                    {
                        if (content.forbiddenDistractors != null && content.forbiddenDistractors.Contains(kd.itemName.ToLower()))
                        {
                            if (Game.IsDebugBuild)
                            {
                                Debug.Log($"Skipped {kd.itemName} as distractor for {content.content}");
                            }
                            continue;
                        }
                        for (int i = 0; i < adjustedContentDimension.Count; i++)
                        {
                            if (adjustedContentDimension[i].content.EqualsIgnoreCase(kd.itemName) && !indexList.Contains(i))
                            {
                                distractors.Add(new TrialItem(kd.itemName, kd.itemName, ""));
                                indexList.Add(i);
                                break;
                            }
                        }   
                    }
                }
            }
            else
            {
                // try to find highest known percentages
                foreach (ProtoKnowledgeData kd in LetterKnowledge.getHardDistractors(target.RichText, distractorsCount))
                {
                    if (kd.knowledgePercent < 1)
                    {
                        if (content.forbiddenDistractors != null && content.forbiddenDistractors.Contains(kd.itemName.ToLower()))
                        {
                            if (Game.IsDebugBuild)
                            {
                                Debug.Log($"Skipped {kd.itemName} as distractor for {content.content}");
                            }
                            continue;
                        }
                        for (int i = 0; i < adjustedContentDimension.Count; i++)
                        {
                            if (adjustedContentDimension[i].content.EqualsIgnoreCase(kd.itemName) && !indexList.Contains(i))
                            {
                                distractors.Add(new TrialItem(kd.itemName, kd.itemName, ""));
                                indexList.Add(i);
                                break;
                            }
                        }
                    }
                }
            }

            // Extra hard distractors are removed at random until exactly distractorsCount remain.
            if (distractors.Count >= distractorsCount)
            {
                while (distractors.Count > distractorsCount)
                {
                    distractors.RemoveAt(RandRange.RandInt(0, distractors.Count));
                }

                return distractors;
            }

            int hardCount = indexList.Count;
            int ptr = 0;
            for (int i = 0; i < adjustedContentDimension.Count; i++)
            {
                if (adjustedContentDimension[i].content.EqualsIgnoreCase(target.RichText))
                {
                    ptr = i;
                    break;
                }
            }

            // The weighted pool is appended to indexList, which already holds the indexes taken
            // above. Those indexes and items with their own instances are not added, and forbidden
            // items are skipped.
            for (int i = 0; i < adjustedContentDimension.Count; i++)
            {
                if (!indexList.Contains(i) && adjustedContentDimension[i].instances.Count <= 0)
                {
                    int dist = Math.Abs(i - ptr);
                    int amount = 0;
                    if (dist != 0)
                    {
                        if (content.forbiddenDistractors != null)
                        {
                            if (content.forbiddenDistractors.Contains(adjustedContentDimension[i].content.ToLower()))
                            {
                                if (Game.IsDebugBuild)
                                {
                                    Debug.Log($"Skipped {adjustedContentDimension[i].content} as distractor for {content.content}");
                                }
                                continue;
                            }
                        }
                        if (dist == 1)
                        {
                            amount += 4;
                        }
                        else if (dist == 2)
                        {
                            amount += 2;
                        }
                        else
                        {
                            amount++;
                        }
                        for (int j = 0; j < amount; j++)
                        {
                            indexList.Add(i);
                        }   
                    }
                }
            }
            // Stops when enough distractors are held, when the pool is empty, or after
            // distractorsCount draws. Each draw removes every copy of its index from indexList.
            for (int n = 0; n < distractorsCount && distractors.Count < distractorsCount && indexList.Count > hardCount; n++)
            {
                int i = indexList[RandRange.RandInt(hardCount, indexList.Count)];
                string text = adjustedContentDimension[i].content;
                var t = new TrialItem(text, text, "");
                distractors.Add(t);
                for (int j = 0; j < indexList.Count; j++)
                {
                    if (indexList[j] == i)
                    {
                        indexList.RemoveAt(j);
                        j--;
                    }
                }
            }

            return distractors;
        }

        /// <summary>
        /// Returns the count set by the constructor, which nothing changes afterwards.
        /// </summary>
        public int GetMaxDistractors()
        {
            return distractorsCount;
        }
    }
}
