/*
 * Automated player for the spelling game. Every 0 to 0.5 seconds, if it clicked no random
 * clickable, it refreshes its cache of the trial's blocks and expected order, drops blocks already
 * placed, and fills free answer slots. With probability performanceChance, a slot gets the block
 * whose text matches the expected item; otherwise it gets a random block with different text.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;

public class TestRobotBaseWriting : TestRobot
{
	private Trial currentTrial;

	private List<TrialItem> currentTrialCorrectItemOrder = new List<TrialItem>();

	private List<WordFormingItem> currentTrialObjects = new List<WordFormingItem>();

	public BaseWritingGame WritingGameModule => _module as BaseWritingGame;

	private void CacheTrialItems()
	{
		// Rebuilds only when the active trial changed or no blocks are cached.
		if (WritingGameModule.activeTrial != currentTrial || currentTrialObjects.Count == 0)
		{
			currentTrial = WritingGameModule.activeTrial;
			currentTrialCorrectItemOrder.Clear();
			currentTrialObjects.Clear();
			if (currentTrial != null)
			{
				List<TrialItem> list = new List<TrialItem>();
				for (int i = 0; i < WritingGameModule.trialItemFactory.activeTrialObjects.Count; i++)
				{
					BaseTrialObject baseTrialObject = WritingGameModule.trialItemFactory.activeTrialObjects[i];
					// Distractors join the block list but not the correct order, so each slot
					// index k maps to currentTrialCorrectItemOrder[k].
					if (baseTrialObject.Item.itemType != ItemType.DISTRACTOR)
					{
						list.Add(baseTrialObject.Item);
					}
					currentTrialObjects.Add((WordFormingItem)baseTrialObject);
				}
				currentTrialCorrectItemOrder = WordFormifyTool.SortCorrectItemOrder(currentTrial.firstTarget.RichText, list, 0);
			}
		}
	}

	protected override IEnumerator TryToFindTargetAnswer()
	{
		while (true)
		{
			if (trialBehaviour != null && !ClickRandomClickable())
			{
				CacheTrialItems();
				if (currentTrial != null)
				{
					// Copy of all blocks minus those already in the answer, so a placed block is
					// not chosen again in this pass.
					List<WordFormingItem> list = new List<WordFormingItem>(currentTrialObjects);
					for (int i = 0; i < WritingGameModule.answer.Count; i++)
					{
						if (WritingGameModule.answer[i] != null)
						{
							for (int j = 0; j < list.Count; j++)
							{
								if (WritingGameModule.answer[i] == list[j])
								{
									list.RemoveAt(j);
								}
							}
						}
					}
					for (int k = 0; k < WritingGameModule.answerSlots.Count; k++)
					{
						// Only the slot GetFreeAnswerSlot reports at that moment is filled, so
						// slots fill in the order it gives.
						if (WritingGameModule.GetFreeAnswerSlot() != k)
						{
							continue;
						}
						WordFormingItem wordFormingItem = null;
						bool flag = Random.Range(0f, 1f) < performanceChance;
						if (flag)
						{
							for (int l = 0; l < list.Count; l++)
							{
								if (list[l].Item.RichText == currentTrialCorrectItemOrder[k].RichText)
								{
									wordFormingItem = list[l];
									list.RemoveAt(l);
									break;
								}
							}
							// No matching block is left, so the slot falls back to a wrong pick.
							if (wordFormingItem == null)
							{
								flag = false;
							}
						}
						if (!flag)
						{
							List<WordFormingItem> list2 = new List<WordFormingItem>();
							for (int m = 0; m < list.Count; m++)
							{
								if (list[m].Item.RichText != currentTrialCorrectItemOrder[k].RichText)
								{
									list2.Add(list[m]);
								}
							}
							// If every remaining block matches the expected text, no block is
							// chosen and the slot stays empty this pass.
							if (list2.Count > 0)
							{
								wordFormingItem = list2[RandRange.RandInt(0, list2.Count)];
								list.Remove(wordFormingItem);
							}
						}
						if (WritingGameModule.AllowInteraction && wordFormingItem != null && wordFormingItem.gameObject.IsClickable())
						{
							WritingGameModule.MoveToAnswerSlot(wordFormingItem, k, true, true);
						}
					}
				}
			}
			yield return new WaitForSeconds(Random.Range(0f, 0.5f));
		}
	}
}
