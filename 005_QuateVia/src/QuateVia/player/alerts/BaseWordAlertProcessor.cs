/*
 * Shared base for alerts about whole-word answers. It feeds incorrect trials with a target of two
 * or more characters into a DataGathering supplied by the subclass. At the end it compares the
 * share of problematic answers with the subclass's threshold. When the share is above it, the
 * problem words are copied into a list sorted by frequency and CreateAlert is called. The subclass
 * must assign data and AlertName and decide what counts as problematic; the gathering and the list
 * are cleared after every run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts
{
    public abstract class BaseWordAlertProcessor : IProcessPlayerData
    {
        protected const string DASH_ESCAPE = "%DASH%";

        public static Dictionary<string, Dictionary<long, float>> stats = new Dictionary<string, Dictionary<long, float>>();

        /// <summary>
        /// Counts problematic answers per target word and stops after NumSamples incorrect trials.
        /// </summary>
        protected abstract class DataGathering
        {
            internal int problems;
            internal int trialsProcessed;

            public Dictionary<string, int> problemWords = new Dictionary<string, int>();

            public bool done;

            protected abstract bool IsProblematicAnswer(string target, string answer);
            protected virtual int NumSamples { get { return 100; } }

            internal virtual void Clear()
            {
                problemWords.Clear();
                problems = 0;
                trialsProcessed = 0;

                done = false;
            }

            /// <summary>
            /// By default a first sighting stores a counter of 1; Update increments it on later
            /// sightings.
            /// </summary>
            protected virtual void AddProblemWord(string target, string answer)
            {
                problemWords[target] = 1;
            }

            public void Update(ProtoMiniLogTrial trial)
            {
                if (done)
                {
                    return;
                }

                string target = trial.target;
                string answer = trial.answer;

                // Correct answers return before the sample counter. So trialsProcessed counts only
                // incorrect trials, and problems is measured against those.
                if (trial.answerWasCorrect)
                {
                    return;
                }

                if (IsProblematicAnswer(target, answer))
                {
                    int counter = 0;
                    if (problemWords.TryGetValue(target, out counter))
                    {
                        problemWords[target] = counter + 1;
                    }
                    else
                    {
                        AddProblemWord(target, answer);
                    }
                    problems += 1;
                }

                // With the default of 100 samples, the hundredth incorrect trial sets done and
                // later trials are ignored.
                if(++trialsProcessed >= NumSamples)
                {
                    done = true;
                }
            }

            /// <summary>
            /// Returns 0 until more than ten incorrect trials have been seen. Example: 4
            /// problematic answers out of 20 gives 0.2.
            /// </summary>
            internal float GetMistakePercentage()
            {
                if (trialsProcessed <= 10)
                {
                    return 0.0f;
                }
                else
                {
                    return problems / (float)trialsProcessed;
                }
            }
        }

        protected abstract float MistakePercentageThreshold { get; }
        protected abstract void CreateAlert(Player player, float mistakePercentage);
        protected string AlertName { get; set; }

        protected BaseWordAlertProcessor()
        {
        }

        public void OnPlayerDataProcessBegin(Player player)
        {
            data.Clear();
        }

        /// <summary>
        /// Returns false once enough samples are gathered. Trials with no answer, or with a target
        /// shorter than two characters, are skipped and still return true.
        /// </summary>
        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            if (data.done)
            {
                return false;
            }

            if(trial.target == null || trial.target.Length < 2 || trial.answer == null)
            {
                return true;
            }

            data.Update(trial);

            return true;
        }

        public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        /// <summary>
        /// Never assigned in this class. A subclass must set it before OnPlayerDataProcessBegin
        /// runs, because every callback dereferences it.
        /// </summary>
        protected DataGathering data;
        protected List<KeyValuePair<string, int>> mistakes = new List<KeyValuePair<string, int>>();

        public void OnPlayerDataProcessEnd(Player player)
        {
            // Removes the old alert first, so a player below the threshold ends with none.
            player.Alerts.RemoveAlert(AlertName);
            // This local shadows the mistakes list field, which is why the field is reached
            // through this.
            float mistakes = data.GetMistakePercentage();
            if (!stats.ContainsKey(AlertName))
                stats[AlertName] = new Dictionary<long, float>();
            stats[AlertName][player.playerID] = mistakes;

            if (mistakes > MistakePercentageThreshold)
            {
                foreach (var pair in data.problemWords)
                {
                    this.mistakes.Add(pair);
                }

                // Orders by count descending, then by key using string.CompareTo. Example: sun 5,
                // cat 3, dog 3 sorts as sun, cat, dog.
                this.mistakes.Sort(delegate (KeyValuePair<string, int> a, KeyValuePair<string, int> b)
                {
                    if (a.Value != b.Value)
                    {
                        return b.Value - a.Value;
                    }
                    else
                    {
                        // Order same ones by alphabetical order
                        return a.Key.CompareTo(b.Key);
                    }
                });

                // The sorted list stays in the mistakes field while CreateAlert runs; CreateAlert
                // itself receives only the percentage.
                if (this.mistakes.Count > 0)
                {
                    CreateAlert(player, mistakes);
                }
            }

            // Both are cleared so the next run starts empty.
            data.Clear();
            this.mistakes.Clear();
        }
    }
}
