/*
 * Automated player for trial games, running three coroutines: answering trials, using power cards
 * at random intervals, and closing level instruction menus. Start draws the robot's success rate
 * from performanceDistribution and finds the trial behaviour. That sets initialized, and only then
 * do the coroutines start. OnEnable restarts them after a re-enable and OnDisable stops them all.
 * Each answer round first tries a tagged clickable. Failing that, it may press replay with 25%
 * chance on non-demo levels. Otherwise it asks the trial behaviour for a right or wrong answer, as
 * chosen by DetermineCorrectness.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

public class TestRobot : Robot
{
	private const float TARGET_SEARCH_INTERVAL = 0.5f;
	[SerializeField]
	protected float performanceChance = 0.8f;
	protected BaseTrialBehaviour trialBehaviour;
	/// <summary>
	/// Maps a uniform draw to a success rate from 0.65 to 1; the curve is flatter between 0.15 and
	/// 0.8, so rates between 0.8 and 0.95 are the most common.
	/// </summary>
	public AnimationCurve performanceDistribution = new AnimationCurve(new Keyframe(0f, 0.65f), new Keyframe(0.15f, 0.8f), new Keyframe(0.8f, 0.95f), new Keyframe(1f, 1f));
	protected BaseTrialGame _module;
	private PlayerInventory _playerInventory;
	private bool initialized;

	protected BaseTrialGame Module
	{
		get
		{
			if (_module == null)
			{
				_module = GameModule.FindModule<BaseTrialGame>();
			}
			return _module;
		}
	}

	protected PlayerInventory Inventory
	{
		get
		{
			if (_playerInventory == null)
			{
				_playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
			}
			return _playerInventory;
		}
	}

	void OnEnable()
	{
		StartRobot();
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}

	protected virtual void Start()
	{
		// The first OnEnable runs before Start while initialized is still false, so the coroutines
		// actually start here.
		performanceChance = GetWeighedRandomVal();
		FindTrialBehaviour();
		StartRobot();
	}

	public float GetWeighedRandomVal()
	{
		if (performanceDistribution == null || performanceDistribution.length <= 0)
		{
			return performanceChance;
		}
		// The draw is scaled to the last key's time. With the default curve, rand 0.15 evaluates
		// to 0.8.
		float rand = UnityEngine.Random.value * performanceDistribution.keys[performanceDistribution.length - 1].time;
		return performanceDistribution.Evaluate(rand);
	}

	void StartRobot()
	{
		if (initialized)
		{
			StartCoroutine(TryToFindTargetAnswer());
			StartCoroutine(TryToUseCards());
			StartCoroutine(TryToCloseLevelInstructions());
		}
	}

	BaseTrialBehaviour FindTrialBehaviour()
	{
		// If no module exists at Start, initialized stays false, and the robot never starts
		// coroutines, even on a later OnEnable.
		if (!initialized && Module != null)
		{
			trialBehaviour = Module.GetComponent<BaseTrialBehaviour>();
			initialized = true;
		}
		return trialBehaviour;
	}

	IEnumerator TryToCloseLevelInstructions()
	{
		WaitForSeconds wait = new WaitForSeconds(3f);
		// Checks every three seconds whether the topmost menu is a LevelInstructions menu and
		// backs out of it.
		while (QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
		{
			if (MenuManager.Instance.InMenus() && MenuManager.Instance.GetTopmostMenu().GetComponent<LevelInstructions>() != null)
			{
				MenuManager.Instance.BackToPreviousMenu();
			}
			yield return wait;
		}
	}

	IEnumerator TryToUseCards()
	{
		// Without a card holder panel, this coroutine ends at once.
		if (Module.levelCards.cardHolderPanel != null)
		{
			while (true)
			{
				float time = RandRange.RandFloat(5f, 10f);
				yield return new WaitForSeconds(time);
				List<CardIconHolder> usableCards = Module.levelCards.cardHolderPanel.GetUsableCards();
				if (usableCards.Count > 0)
				{
					int cardIndex = RandRange.RandInt(0, usableCards.Count);
					CardIconHolder card = usableCards[cardIndex];
					Module.levelCards.cardHolderPanel.UseCard(card);
				}
			}
		}
	}

	protected virtual IEnumerator TryToFindTargetAnswer()
	{
		while (QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
		{
			if (trialBehaviour != null)
			{
				// Tagged clickables take priority; answers and replay are tried only when none of
				// them could be clicked.
				if (!ClickRandomClickable())
				{
					bool replayed = false;

					// If not a demo level, chance to click a replay button
					if (Module.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO
						&& Module.replayButton != null && Module.replayButton.activeInHierarchy
						&& Module.replayButton.IsClickable() && UnityEngine.Random.Range(0f, 1f) < 0.25f)
					{
						ClickObject(Module.replayButton);
						replayed = true;
					}

					// chance to pick the right answer
					if (!replayed)
					{
						bool trueChoice = DetermineCorrectness();

						BaseTrialObject targetAnswer = trialBehaviour.GetTargetAnswerObject(trueChoice);
						
						if (targetAnswer != null && targetAnswer.gameObject.activeInHierarchy)
						{
							GameObject answerAttachment = targetAnswer.gameObject;
							ClickObject(answerAttachment);
						}
					}
				}
			}
			// Each round waits a random 0 to 0.5 seconds.
			yield return new WaitForSeconds(UnityEngine.Random.Range(0f, TARGET_SEARCH_INTERVAL));
		}
	}

	private bool DetermineCorrectness()
	{
		// For example, a performanceChance of 0.9 gives a correct answer 90% of the time.
		bool chanceRightChoice = UnityEngine.Random.Range(0f, 1f) < performanceChance;
		if (!chanceRightChoice)
		{
			// if there were earlier mistakes with the same item, don't make robot continue making mistakes
			if (performanceChance >= 0.8f)
			{
				int itemMistakes = 0;
				string itemName = null;

				foreach (TrialItem item in trialBehaviour.activeTrialItems)
				{
					if (item.isTarget)
					{
						itemName = item.name;
						break;
					}
				}

				if (itemName != null)
				{
					Module.itemMistakes.TryGetValue(itemName, out itemMistakes);

					if (itemMistakes > 0)
					{
						chanceRightChoice = true;
					}
				}
			}
		}

		return chanceRightChoice;
	}
}
