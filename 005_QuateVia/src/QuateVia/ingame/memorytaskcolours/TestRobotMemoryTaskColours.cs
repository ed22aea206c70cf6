/*
 * Plays the colour memory task automatically. Every 0 to 0.5 seconds it first tries a random
 * clickable. If that fails, it picks a correct or wrong answer by chance and clicks it. When the
 * chosen item is not a target, or there is no answer object, it clicks the flower instead.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
	public class TestRobotMemoryTaskColours : TestRobot
	{
		private GameObject flower;

		public override void Awake()
		{
			base.Awake();

			flower = GameObject.Find("Flower");
		}

		protected override IEnumerator TryToFindTargetAnswer()
		{
			while (true)
			{
				if (trialBehaviour != null && !ClickRandomClickable())
				{
					// performanceChance is the chance of asking for the correct answer; 0.8 gives
					// a correct pick on about four of five loops.
					bool correct = UnityEngine.Random.Range(0.0f, 1.0f) < performanceChance;
					BaseTrialObject target = trialBehaviour.GetTargetAnswerObject(correct);

					if (target != null)
					{
						GameObject targetObject = target.gameObject;
						EventDispatcher eventDispatcher = targetObject.GetComponentInChildrenRecursive<EventDispatcher>();

						if (eventDispatcher == null)
						{
							Debug.LogError("Wisp/Robot didn't find a way to click an item!");
						}

						else if (eventDispatcher.enabled && targetObject.activeSelf)
						{
							if (!target.GetComponent<ItemHolder>().item.isTarget)
							{
								flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
							}
							else
							{
								eventDispatcher.NotifyMouseClicked();
							}
						}
					}
					else
					{
						flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
					}
				}

				yield return new WaitForSeconds(Random.Range(0.0f, 0.5f));
			}
		}
	}
}
