/*
 * Builds the reading stats and alerts shown in an adult's learner overview. Begin counts known
 * letters from stored item knowledge and resets the accumulators. Each trial with a target of
 * three or more characters feeds the reading-level and reading-speed accumulators until both are
 * full and more than 700 trials are counted. End stores level, speed and the stats version on
 * progressOverview and replaces the low-reading-level alert. GetBasicStatRows and GetAlertRows
 * read these stored values and alerts back to build the rows, graphs and sorted alert list.
 */
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.adaptation;
using UnityEngine;
using QuateVia.player.alerts;
using Prime31.GoKitLite;
using System.Linq;

namespace QuateVia.player.stats
{
	public class EkapeliAlkuPlayerStatsProvider : DefaultPlayerStatsProvider
	{
		public const string KEY_KNOWN_LETTERS = "knownLetters";
		public const string KEY_READING_LEVEL = "readingLevel";
		public const string KEY_READING_SPEED = "readingSpeed";
		
		private const string ALERT_LOW_READING_LEVEL = "lowReadingLevel";

		private const string PREFAB_LETTER_GRAPH = "LetterLearningGraph"; // right now showing the reading level graph also reuse

		/// <summary>
		/// The base class reprocesses a player whose stored stats version is below this value, so
		/// raising it forces every player's stats to be recomputed.
		/// </summary>
		private const int VERSION = 5;

		protected override int CurrentStatsVersion { get { return VERSION; } }

		public EkapeliAlkuPlayerStatsProvider(string[] letters)
		{
			this.letters = letters;
		}
        
		public override void OnPlayerDataProcessBegin(Player player)
		{
			ProgressOverview progressOverview = player.progressOverview;
			
			int knownLetters = 0;
			for (int i=0; i<letters.Length; i++)
			{
				float lowCase = PlayerKnowledge.GetItemKnowledge(player, letters[i].ToLowerInvariant());
				float upperCase = PlayerKnowledge.GetItemKnowledge(player, letters[i].ToUpperInvariant());
				// A letter counts as known when either case reaches knowledge 4; lower 3.5 with
				// upper 4 still counts.
				if (Mathf.Max(lowCase, upperCase) >= 4f)
					knownLetters++;
			}
			progressOverview.SetVaryingInt(KEY_KNOWN_LETTERS, knownLetters);

			// Fresh structs reset every counter and done flag, so nothing carries over from an
			// earlier pass.
			readingLevelInfo = new ReadingLevelInfo();
			readingSpeedInfo = new ReadingSpeedInfo();
			lowReadingLevelAlertTrialsProcessed = 0;
		}

        private ReadingLevelInfo readingLevelInfo;
        private ReadingSpeedInfo readingSpeedInfo;
        private const int LOW_READING_LEVEL_ALERT_NUM_SAMPLES = 700; // even this is a bit low
        private int lowReadingLevelAlertTrialsProcessed;

        private string[] letters;

		public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
		{
			// Processed counts only rise on counted trials, so stopping needs at least 701 of them
			// and both accumulators full.
			if (readingLevelInfo.done && readingSpeedInfo.done && lowReadingLevelAlertTrialsProcessed > LOW_READING_LEVEL_ALERT_NUM_SAMPLES)
				return false; // processed everything

            // Short targets such as single letters or pairs are skipped and count toward none of
            // the samples.
            if (trial.target == null || trial.target.Length < 3)
				return true; // this trial is not interesting, continue to next

			readingLevelInfo.Update(trial);
			readingSpeedInfo.Update(trial);
			
			lowReadingLevelAlertTrialsProcessed++;
			
			return true;
		}

		public override void OnPlayerDataProcessEnd(Player player)
		{
			ProgressOverview progressOverview = player.progressOverview;
			
			progressOverview.PlayerStatsVersion = VERSION;

			float readingLevel = readingLevelInfo.ComputeReadingLevel();
			progressOverview.SetVaryingFloat(KEY_READING_LEVEL, readingLevel);
			
			float readingSpeed = readingSpeedInfo.ComputeReadingSpeed();
			progressOverview.SetVaryingFloat(KEY_READING_SPEED, readingSpeed);
			
			// low reading level alert
			player.Alerts.RemoveAlert(ALERT_LOW_READING_LEVEL);
			// The old alert is removed first, so it disappears even when this pass had too few
			// trials to judge.
			if (lowReadingLevelAlertTrialsProcessed >= LOW_READING_LEVEL_ALERT_NUM_SAMPLES) // do create alert only if we've actually had stuff to process
			{
				PlayerAlertLevel alertLevel = PlayerAlertLevel.NoAlert;
                // Bands: 0.5 gives high, 0.6 gives medium, 0.65 and above gives no alert.
                if (readingLevel < 0.55f)
                    alertLevel = PlayerAlertLevel.HighAlert;
                else if (readingLevel < 0.65f)
                    alertLevel = PlayerAlertLevel.MediumAlert;

				if (alertLevel != PlayerAlertLevel.NoAlert)
                {
                    DetailedAlert alert = new DetailedAlert();
					alert.AlertLevel = alertLevel;
                    // Formats the level as a whole percentage, e.g. 0.62 as 62 %.
                    alert.AdditionalInfo = string.Format("{0:P0}", readingLevel);
                    player.Alerts.SetAlert(ALERT_LOW_READING_LEVEL, alert);
                }
			}
		}

		/// <summary>
		/// A mutable struct updated in place through the field; copying it to a local would update
		/// only the copy.
		/// </summary>
		private struct ReadingLevelInfo
		{
			const int NUM_SAMPLES = 50; // previous experimentation showd that this is little bit unreliable metric for few first trials, so we use only N last.

			int correctAnswers;
			int trialsProcessed;

            public bool done;

			internal void Update(ProtoMiniLogTrial trial)
			{
				if (done)
					return;

				// ReadingLevel - percentage of correctly read words in last 50 word trials
                if (trial.answerWasCorrect)
	                correctAnswers++;

                // Done after 50 trials, but the level divides by 50 regardless, so 20 correct out
                // of only 20 trials gives 0.4.
                if (++trialsProcessed >= NUM_SAMPLES)
                    done = true;
			}

			internal float ComputeReadingLevel()
			{
				// Percentage of correctly read words
				return Mathf.Clamp01((float)correctAnswers / NUM_SAMPLES);
			}
		}
		
		private struct ReadingSpeedInfo
		{
			const int NUM_SAMPLES = 100; // 'last 100' seems to be good compromise, with practice even that seems able to be outdated easily

			float totalTime; // the unit is in seconds
			int totalLetters;
			int trialsProcessed;
			
			public bool done;

			internal void Update(ProtoMiniLogTrial trial)
			{
				if (done)
					return;
				
				// Only correct answers feed speed, and wrong ones do not count toward the 100
				// samples.
				if (!trial.answerWasCorrect)
					return;
				
				totalLetters += trial.target.Length;
				// the time is considered raw
				float t = trial.trialSelectableTime;
				totalTime += t;

                // Example: 100 correct trials with 500 letters in 250 seconds give 2 letters per
                // second, shown later as 120 per minute.
                if (++trialsProcessed >= NUM_SAMPLES)
                    done = true;
			}

			internal float ComputeReadingSpeed()
			{
				// Letters per second.
				// To compute more relevant readingSpeed for adaptation, so as it would ignore the possibility
				// of random fast guessings of short words (double-tapping), we do not accept too small sample.
				// Experimentation has neatly shown that 'more than 10 trials' is good compromise with real reading speed and sufficient sample rate
				if (trialsProcessed <= 10)
					return 0f;
				return totalLetters / totalTime;
			}
		}

		public override List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player)
		{
			// A version of 0 or less means no processing pass has finished yet.
			if (player.progressOverview.PlayerStatsVersion <= 0)
				return null; // stats not known yet

			List<PlayerManagerExpandedElement.BasicStatRow> result = new List<PlayerManagerExpandedElement.BasicStatRow>();

			int knownLetters = player.progressOverview.GetVaryingInt(KEY_KNOWN_LETTERS, 0);
			float readingLevel = player.progressOverview.GetVaryingFloat(KEY_READING_LEVEL, 0);
			float readingSpeed = player.progressOverview.GetVaryingFloat(KEY_READING_SPEED, 0) * 60f; // convert to per-minute
			
			// The knowledge header appears only when at least one stat is positive.
			if (knownLetters > 0 || readingLevel > 0 || readingSpeed > 0)
				result.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_knowledge"), null));

            if (knownLetters > 0)
				result.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_knowledgeLetters"), string.Format("{0}/{1}", knownLetters, letters.Length)));

			// learning graph
			GraphData graphData = LetterLearnedGraph.GetGraphDataFromPlayer(player);
			string currentLetters = player.progressOverview.GetString("currLetters", null);
			if (!string.IsNullOrEmpty(currentLetters))
				result.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_learningNow"), currentLetters));
			
			// A graph needs at least two points; every graph shown gets the same z range of 1 to
			// 600.
			if (graphData != null && graphData.graphPoints.Count >= 2)
			{
				graphData.zMin = 1f;
				graphData.zMax = 600f;
				graphData.yName = Language.Get("playerManager_lettersLearned");
				result.Add (new PlayerManagerExpandedElement.GraphRow(PREFAB_LETTER_GRAPH, graphData, 1f));
			}
									
            if (readingLevel > 0)
            {
                result.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_knowledgeReadingLevel"),
                        string.Format(Language.Get("playerManager_knowledgeReadingLevelUnit"), readingLevel)));

                // The reading-level graph reuses the letter-graph prefab.
                graphData = ReadingLevelGraph.GetReadingGraphDataFromPlayer(player);
                if (graphData != null && graphData.graphPoints.Count >= 2)
                {
                    graphData.zMin = 1f;
                    graphData.zMax = 600f;
                    result.Add(new PlayerManagerExpandedElement.GraphRow(PREFAB_LETTER_GRAPH, graphData, 1f));
                }
            }
            if (readingSpeed > 0)
            {
                result.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_knowledgeReadingSpeed"),
                        string.Format(Language.Get("playerManager_readingSpeedUnit"), readingSpeed)));

				graphData = ReadingLevelGraph.GetSpeedGraphDataFromPlayer(player);
				if (graphData != null && graphData.graphPoints.Count >= 2)
				{
					graphData.zMin = 1f;
					graphData.zMax = 600f;
					graphData.yName = Language.Get("playerManager_readingSpeedUnit");
					result.Add(new PlayerManagerExpandedElement.GraphRow(PREFAB_LETTER_GRAPH, graphData, 1f));
				}
            }

			return result;
		}

		public override List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player)
		{
			// Returns null rather than an empty list when the player has no alerts.
			if (!player.Alerts.HasAlerts)
				return null;
			
			List<PlayerManagerExpandedElement.AlertRow> alertRows = new List<PlayerManagerExpandedElement.AlertRow>();

			List<KeyValuePair<string, Alert>> alerts = player.Alerts.GetAlertsAsList();
			for (int i=0; i<alerts.Count; i++)
			{
				Alert alert = alerts[i].Value;
				if (alert == null)
					continue;
                // Custom alerts are skipped here; the two letter-mistake IDs are added back as
                // custom rows below.
                if (alert.IsCustomAlert)
                    continue;

				// The text key is built from the alert ID, e.g.
				// "playerManager_alert_reverseReading".
				string alertText = alert.GetAlertText(Language.Get("playerManager_alert_" + alerts[i].Key));
				string alertTooltip = PlayerAlerts.GetAlertTooltip(alerts[i].Key, alert);

				alertRows.Add(new PlayerManagerExpandedElement.AlertRow(alertText, alert, alertTooltip));
			}

			HandleLetterMistakesAlert(alertRows, player.Alerts.GetAlert("letterMistakesLower"), "letterMistakesLower");
			HandleLetterMistakesAlert(alertRows, player.Alerts.GetAlert("letterMistakes"), "letterMistakes");
			
			SortAlertRows(alertRows);
			return alertRows;
		}

		private static void HandleLetterMistakesAlert(List<PlayerManagerExpandedElement.AlertRow> alertRows, Alert customAlert, string alertID)
		{
			if (customAlert == null)
				return;

			if (!(customAlert.IsCustomAlert))
				return;

			// A custom alert of any other type adds no row.
			LetterMistakesAlert letterMistakeAlert = customAlert as LetterMistakesAlert;
			if (letterMistakeAlert != null)
			{
				string alertTooltip = PlayerAlerts.GetAlertTooltip(alertID, customAlert);
				alertRows.Add(new PlayerManagerExpandedElement.CustomAlertRow(letterMistakeAlert, "LetterMistakesAlert", alertTooltip));
			}
		}

	}
}
