/*
 * Groups logged play sessions by calendar day and gathers reading figures for each day.
 * ReadingLevelInfo tallies trials: every trial counts toward the total, but time and letters come
 * only from correct ones. GetPlayDate finds or creates the entry for a log's start day. playDates
 * is never created here and must be set before GetPlayDate is called.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.Protobuf.Logging;
using QuateVia.player;
using UnityEngine;

public class LearningGraphBase
{
	internal class ReadingLevelInfo
	{
		public int correctAnswers; 

		public int totalCount; 

		private float totalTime;

		private int totalLetters;

		internal void Update(QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial)
		{
			if (trial.answerWasCorrect)
			{
				correctAnswers++;
				totalTime += trial.trialSelectableTime;
				totalLetters += trial.target.Length;
			}
			totalCount++;
		}

		internal float ComputeReadingLevel()
		{
			if (totalCount == 0)
			{
				return 0;
			}
			// Share of correct trials: 7 correct of 10 gives 0.7.
			return Mathf.Clamp01(correctAnswers / (float)totalCount);
		}

		internal float ComputeReadingSpeed()
		{
			if (totalTime > 0.0f)
			{
				// Letters per unit of selection time over correct trials, so 20 letters in 10
				// gives 2.
				return totalLetters / totalTime;
			}
			return 0;
		}
	}

	internal class PlayedDate
	{ 
		public float playTime;

		public float readingLevel;

		internal int correctAnswers;

		internal int totalAnswers;

		internal float readingSpeed;

		public List<string> lettersLearned = new List<string>();

		internal float playTimeLetters;

		internal float playTimeWords;

		internal ReadingLevelInfo readingLevelInfo = new ReadingLevelInfo();

		internal string GetCorrectAnswersString()
		{
			float pctg = (correctAnswers / (float)totalAnswers);
			return correctAnswers + "/" + totalAnswers + " (" + String.Format(Language.Get ("playerManager_knowledgeReadingLevelUnit"), pctg) + ")";
		}
	}

	internal SortedDictionary<DateTime, PlayedDate> playDates;

	internal PlayedDate GetPlayDate(ProtoMiniLog log)
	{
		// Dropping the time of day makes all logs from one day share an entry.
		DateTime date = DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(log.startDate).Date;
		PlayedDate playedDate;
		if (!playDates.TryGetValue(date, out playedDate))
		{
			playedDate = new PlayedDate();
			playDates[date] = playedDate;
		}
		return playedDate;
	}
}
