/*
 * Runs the flashing-text reading trial: after a countdown a text appears for an adaptive time,
 * then disappears and the player answers in a dialog or image panel. GenerateTrial fills the texts
 * and answers, computes the show time and starts the countdown. ShowText, scheduled for the end of
 * the countdown, shows the text after a further 0.5 s and schedules HideText, which opens the
 * answer UI. Each finished trial's result updates the speed adjuster used by the next
 * GenerateTrial.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using QuateVia.game.Logging; 
using QuateVia.levels;
using QuateVia.game;
using QuateVia.adaptation;

namespace QuateVia.ingame.flashingtext
{
	public class FlashingTextGame : BaseTrialGame
	{
		public enum ModuleParams
		{
			[Template(typeof(flashlight.TrialType))]
			TrialType,
			[Template(typeof(float))]
			ReadingSpeedValue,
		}


    [Header("FlashingTextGame")]
    [SerializeField]
    TMP_Text trialText = null;
    [SerializeField]
    GameObject trialPanel = null;
    [SerializeField]
    Countdown countdown = null;
    [SerializeField]
    GameObject dialogContainer = null;
    [SerializeField]
    TMP_Text dialogueText = null;
    [SerializeField]
    GameObject imageSelection = null;
    [SerializeField]
    TMP_Text imageText = null;


			
    ReadingSpeedAjuster speedAdjuster;

    [Header("Trial type")]
    [SerializeField]
		ItemFactory dialogTrials = null;
		[SerializeField]
		ItemFactory imageTrials = null;


		flashlight.TrialType trialType;

		/// <summary>
		/// Test level: a known level for the image or pretest launch IDs; otherwise a built-in
		/// two-group dialog level.
		/// </summary>
		override public GameLevel GetLevelForTesting()
		{
			GameLevel level = null;
			if (LaunchConfig.Instance.gameID == GameID.FlashlightImages)
			{
				level = GameLevels.Instance.GetLevel("Testing:FlashingTextImages");
			}
			else if (LaunchConfig.Instance.gameID == GameID.FlashingPretest)
			{
				level = GameLevels.Instance.GetLevel("Pretest:InitialLetter_pretest");
			}
			if (level == null)
			{
				// use this as a dummy
				level = new GameLevel("FlashingTextGameDialog");
				level.AddContentRawData("group:");
				level.AddContentRawData("\"Kuningas.\" itemType=\"PREVIEW\"");
				level.AddContentRawData("Valitse lukemasi sanan kategoria.\" itemType=\"MODEL\"");
				level.AddContentRawData("Hallitsijat. target=\"true\" sound=\"\"");
				level.AddContentRawData("Hedelmät.");
				level.AddContentRawData("Maat.");
				level.AddContentRawData("group:");
				level.AddContentRawData("\"Maitoa voi juoda.\" itemType=\"PREVIEW\"");
				level.AddContentRawData("Valitse <color=#004906FF>'Oikein'</color>, jos väite oli totta.\n\n" +
							"Valitse <color=#490000FF>'Väärin'</color>, jos väite oli väärin." +
							"\" itemType=\"MODEL\"");
				level.AddContentRawData("<color=#004906FF>Oikein.</color> " +
						"target=\"true\" sound=\"\"");
				level.AddContentRawData("<color=#490000FF>Väärin.</color>");
			}
			ApplyFeedbackTestSettings(level);
			return level;
		}

		/// <summary>
		/// Any TrialType other than Dialog uses the image factory and its behaviours.
		/// </summary>
		protected override void InitItemFactory()
		{
			trialType = GetModuleParam(ModuleParams.TrialType, flashlight.TrialType.Dialog);

			if (trialType == flashlight.TrialType.Dialog)
			{
				dialogTrials.gameObject.SetActive(true);
				trialItemFactory = dialogTrials;
				_trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
				_itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
			}
			else
			{
				imageTrials.gameObject.SetActive(true);
				trialItemFactory = imageTrials;
				_trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
				_itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
			}
		}

		protected override void Start()
    {
			base.Start();

			// Each finished trial's result adjusts the show time computed for the next one.
			trialBehaviour.trialEvents.TrialFinishedEvent += UpdateTrialSpeed;

			speedAdjuster = new ReadingSpeedAjuster();

		  // A default of -1 means unset; a value of 0 or more becomes the adjuster's FixedValue.
		  float fixedSpeed = GetModuleParam(ModuleParams.ReadingSpeedValue, -1f);
		  if (fixedSpeed >= 0)
		  {
			  speedAdjuster.FixedValue = fixedSpeed;
		  }
		}

		void UpdateTrialSpeed()
		{
			speedAdjuster.UpdateValue(trialResult);
		}

		/// <summary>
		/// Seconds the text stays visible, computed in GenerateTrial and read when ShowText
		/// schedules HideText.
		/// </summary>
		float textShowTime;
    /// <summary>
    /// Sets the trial up and starts the countdown. The text becomes visible countdownTime + 0.5 s
    /// later and hides after textShowTime more, e.g. a 3 s countdown and a 2 s show time hide it
    /// 5.5 s after this call.
    /// </summary>
    protected internal override System.Collections.Generic.List<TrialItem> GenerateTrial()
    {
			var items = activeTrial.Items;

			bool trialInstructionFound = false;

			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				if (item.itemType == ItemType.PREVIEW)
				{
					trialText.text = item.RichText;
				}
				else if (item.itemType == ItemType.MODEL)
				{
					if (trialType == flashlight.TrialType.Dialog)
						dialogueText.text = item.RichText;
					else
					{
						imageText.text = item.RichText;
						
					}
				}
				else
				{
					var trialItem = trialItemFactory.CreateItem(item);
				}

				// Records whether any item carries its own sound, which decides whether a trial
				// instruction is played.
				if (!trialInstructionFound && item.HasItemSound)
				{
					trialInstructionFound = true;
				}
			}

			// Counts every char of the preview text as assigned, and its whitespace-separated
			// words via GetWordCount.
			var charCountInTrial = trialText.text.Length;
			var wordCountInTrial = GetWordCount(trialText.text);
			textShowTime = speedAdjuster.GetValue(charCountInTrial, wordCountInTrial);

      if (GameSettings.logging.fullLogs)
      {
        var adaptationValues = new System.Collections.Generic.List<LogEventParameter>();
        adaptationValues.Add(new LogEventParameter("rawSpeedValue", speedAdjuster.GetRawSpeedValue(charCountInTrial, wordCountInTrial)));
        adaptationValues.Add(new LogEventParameter("textShowTime", textShowTime));
        GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, adaptationValues);
      }

			// The text object starts hidden under the countdown, and trialAnimPlaying stays true
			// until HideText.
			this.trialBehaviour.trialAnimPlaying = true;
			trialPanel.SetActive(true);
			countdown.Activate(true);
			trialText.gameObject.SetActive(false);
			EventScheduler.Instance.ScheduleEvent(ShowText, countdown.countdownTime);

			if (trialInstructionFound)
			{
				SetTrialInstruction();
				PlayTrialInstruction(countdown.countdownTime);
			}

			return items;
		}

		/// <summary>
		/// Counts runs of non-whitespace: "  a  bc " trims to "a  bc" and gives 2. An empty or
		/// all-whitespace string gives 0, since the loop never runs.
		/// </summary>
		public int GetWordCount(string s)
		{
			string trimmed = s.Trim();
			int len = trimmed.Length;
			int count = 0, i = 0;

			while (i < len)
			{
				while (i < len && !char.IsWhiteSpace(trimmed[i])) i++;
				count++;

				while (i < len && char.IsWhiteSpace(trimmed[i])) i++;
			}

			return count;
		}

		/// <summary>
		/// Hides the countdown, waits 0.5 s, shows the text and schedules HideText after
		/// textShowTime.
		/// </summary>
		void ShowText()
    {
      countdown.gameObject.SetActive(false);

      EventScheduler.Instance.ScheduleEvent(() =>
      {
        // START SHOWING TEXT
        if (GameSettings.logging.fullLogs)
        {
          GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);
        }
        trialText.gameObject.SetActive(true);

        EventScheduler.Instance.ScheduleEvent(() =>
          {
            HideText();
          }, textShowTime);
      }, 0.5f);
    }

		/// <summary>
		/// Hides the panel and text, clears trialAnimPlaying and opens the answer UI for the trial
		/// type.
		/// </summary>
		void HideText()
		{
      // END SHOWING TEXT
      if (GameSettings.logging.fullLogs)
      {
        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
      }
      trialPanel.SetActive(false);
			trialText.gameObject.SetActive(false);

			this.trialBehaviour.trialAnimPlaying = false;

			if (trialType == flashlight.TrialType.Dialog)
			{
				dialogContainer.SetActive(true);
			}
			else
			{
				imageSelection.SetActive(true);
			}
		}

		/// <summary>
		/// Waits delay plus 1 s (1.66 s by default), then resets the answer items and hides both
		/// panels.
		/// </summary>
		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
		{
			yield return new WaitForSeconds(delay + 1f);
			trialItemFactory.ResetTrialItems();
			dialogContainer.SetActive(false);
			imageSelection.SetActive(false);
		}
	}
}
