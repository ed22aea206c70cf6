/*
 * Builds the letters-learned graph. For each play day it records answer counts and time spent on
 * single-letter trials. For letters with high knowledge but no learned date, it recovers that date
 * from the logs. OnPlayerDataProcessBegin picks the letters to look for, and
 * OnPlayerDataProcessTrial updates the day totals and sets learned dates. OnPlayerDataProcessEnd
 * groups learned letters by day and saves a cumulative graph under graphName, which
 * GetGraphDataFromPlayer reads back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats {
public class LetterLearnedGraph : LearningGraphBase, IProcessPlayerData {
    private static string graphName = "lettergraph";

    // As an example, if it is the first time that the player sees an L,
    // that L is considered learned when the left hand side value of the fraction is 4 or more.
    // In other words, when the player has done the whole 4-image exercise with no mistakes.
    internal class LetterToResearch {
        public string letter;
        /// <summary>
        /// Count of correct answers in a row for this letter; reaching 4 sets its learned date.
        /// </summary>
        public int knowledge;

        public LetterToResearch(string letter) {
            this.letter = letter;
            this.knowledge = 0;
        }
    }

    /// <summary>
    /// Each letter is tracked in both its lowercase and uppercase form.
    /// </summary>
    public string[] letters;
    private Dictionary<string, LetterToResearch> LettersToResearch;

    public LetterLearnedGraph(string[] letters) {
        this.letters = letters;
    }

    public void OnPlayerDataProcessBegin(Player player) {
        var progressOverview = player.progressOverview; // Access to getter will make sure it's loaded

        // Clear states
        playDates = new SortedDictionary<DateTime, PlayedDate>();
        // Both collections are rebuilt, so a new run starts with no play dates and no pending
        // letters.
        LettersToResearch = new Dictionary<string, LetterToResearch>();


        foreach (var letter in letters) {
            AddLetterToResearch(player, letter.ToLowerInvariant());
            AddLetterToResearch(player, letter.ToUpperInvariant());
        }
    }

    /// <summary>
    /// A letter is tracked only if it has no learned date yet but a knowledge of at least 4, so its
    /// learned date has to be recovered from the logs.
    /// </summary>
    private void AddLetterToResearch(Player player, string letter) {
        if (PlayerKnowledge.GetLearnedDate(player, letter).IsUnixZeroOrLess() &&
            PlayerKnowledge.GetItemKnowledge(player, letter) >= 4.0) {
            this.LettersToResearch.Add(letter, new LetterToResearch(letter));
        }
    }

    /// <summary>
    /// Returning false means the end-of-log callback is needed at most once.
    /// </summary>
    public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log) {
        return false;
    }

    /// <summary>
    /// Always returns true, so every log is visited.
    /// </summary>
    public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log) {
        GetPlayDate(log);
        return true;
    }

    /// <summary>
    /// Null targets and targets longer than one character, such as ab, are skipped.
    /// </summary>
    public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log) {
        // Check which letters are trained
        if (trial.target == null || trial.target.Length > 1) {
            return true;
        }

        var playDate = GetPlayDate(log);
        // Add the time that the trial took to the total time spent playing on this day.
        playDate.playTimeLetters += trial.trialTime;
        playDate.totalAnswers++;
        if (trial.answerWasCorrect) {
            playDate.correctAnswers++;
        }

        // Check when letters were learned
        if (LettersToResearch.Count > 0) {
            // The lookup uses the given answer, not the target, and matches case exactly because
            // both cases were added separately.
            var currentLetter = trial.answer;
            if (currentLetter != null) {
                LetterToResearch toResearch = null;
                if (LettersToResearch.TryGetValue(currentLetter, out toResearch)) {
                    if (trial.answerWasCorrect) {
                        // If the player finished the letter training,
                        // the time that it was done is saved as the date that the letter was learned.
                        toResearch.knowledge++;
                        // Example: correct, correct, wrong, then four correct answers. The wrong
                        // answer resets the count, and the fourth correct answer after it sets the
                        // learned date to that log's start date and stops tracking the letter.
                        if (toResearch.knowledge >= 4.0) {
                            PlayerKnowledge.SetLearnedDate(player, currentLetter,
                                DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(log.startDate));
                            LettersToResearch.Remove(currentLetter);
                        }
                    }
                    else {
                        // If the player makes a mistake during the letter training,
                        // the count for the left hand side of the fraction is reset to 0.
                        toResearch.knowledge = 0;
                    }
                }
            }
        }
        return true;
    }

    public void OnPlayerDataProcessEnd(Player player) {
// For each letter that the player has learned, the number of letters that the player knows is incremented by one.
// This is done for each day on which a letter has been learned.

        foreach (var letter in letters) {
            AddToDay(player, letter.ToLowerInvariant());
            AddToDay(player, letter.ToUpperInvariant());
        }

        GraphData graphData = new GraphData();
        // Two case forms per letter, so ten letters give a maximum of 20.
        graphData.yMax = letters.Length * 2;

        int lettersLearnedInTotal = 0;
        // Dates come in ascending order from the sorted dictionary, so y is a running total.
        // Example: 2 letters learned on day one, none on day two and 1 on day three give y values
        // 2, 2 and 3. A day with no letter answers gets no point, and any letters learned on it
        // are left out of the total.
        foreach (KeyValuePair<DateTime, PlayedDate> pair in playDates) {
            graphData.feedDate(pair.Key);

            // Play dates are only added to graphPoints if there were lessons played on that date
            if (pair.Value.totalAnswers > 0) {
                GraphData.GraphPoint graphPoint = new GraphData.GraphPoint();

                lettersLearnedInTotal += pair.Value.lettersLearned.Count;

                graphPoint.date = pair.Key;
                graphPoint.y = lettersLearnedInTotal;
                graphPoint.z = pair.Value.playTimeLetters;    // seconds
                graphPoint.extraInfo = pair.Value.GetCorrectAnswersString();// Optional information in the format of "32/46" that is displayed when tapped

                // Example tap text: 32/46, then a new line and a, A.
                if (pair.Value.lettersLearned.Count > 0) {
                    graphPoint.extraInfo += "\n";
                    for (int ii = 0; ii < pair.Value.lettersLearned.Count; ii++) {
                        graphPoint.extraInfo += pair.Value.lettersLearned[ii];
                        if (ii < pair.Value.lettersLearned.Count - 1) {
                            graphPoint.extraInfo += ", ";
                        }
                    }
                }

                graphData.graphPoints.Add(graphPoint);
            }
        }

        // serialize
        byte[] graphDataRaw = graphData.Serialize();
        player.progressOverview.SetVaryingData(graphName, graphDataRaw);
    }

    private string LettersLearnedString(int lettersLearned, float yMax) {
        return lettersLearned + "/" + (int) yMax + " " + Language.Get("playerManager_lettersLearned");
    }

    public static GraphData GetGraphDataFromPlayer(Player player) {
        var data = player.progressOverview.GetVaryingData(graphName);
        if (data != null) {
            return GraphData.Deserialize(data);
        }
        return null;
    }

    /// <summary>
    /// A letter whose learned day has no play date entry is not counted in the graph.
    /// </summary>
    private void AddToDay(Player player, string letter) {
        var date = PlayerKnowledge.GetLearnedDate(player, letter);
        if (!date.IsUnixZeroOrLess()) {
            date = date.Date;
            LearningGraphBase.PlayedDate playedDate;
            if (playDates.TryGetValue(date, out playedDate)) {
                playedDate.lettersLearned.Add(letter);
            }
        }
    }
}
}
