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
					List<WordFormingItem> freeItems = new List<WordFormingItem>(currentTrialObjects);
					for (int i = 0; i < WritingGameModule.answer.Count; i++)
					{
						if (WritingGameModule.answer[i] != null)
						{
							for (int j = 0; j < freeItems.Count; j++)
							{
								if (WritingGameModule.answer[i] == freeItems[j])
								{
									freeItems.RemoveAt(j);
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
						bool pickCorrect = Random.Range(0f, 1f) < performanceChance;
						if (pickCorrect)
						{
							for (int l = 0; l < freeItems.Count; l++)
							{
								if (freeItems[l].Item.RichText == currentTrialCorrectItemOrder[k].RichText)
								{
									wordFormingItem = freeItems[l];
									freeItems.RemoveAt(l);
									break;
								}
							}
							// No matching block is left, so the slot falls back to a wrong pick.
							if (wordFormingItem == null)
							{
								pickCorrect = false;
							}
						}
						if (!pickCorrect)
						{
							List<WordFormingItem> wrongItems = new List<WordFormingItem>();
							for (int m = 0; m < freeItems.Count; m++)
							{
								if (freeItems[m].Item.RichText != currentTrialCorrectItemOrder[k].RichText)
								{
									wrongItems.Add(freeItems[m]);
								}
							}
							// If every remaining block matches the expected text, no block is
							// chosen and the slot stays empty this pass.
							if (wrongItems.Count > 0)
							{
								wordFormingItem = wrongItems[RandRange.RandInt(0, wrongItems.Count)];
								freeItems.Remove(wordFormingItem);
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
