/*
 * Builds non-clickable demonstration trials that show the parts of a word followed by the joined
 * word. SetContent turns each word of each content line into one trial: every kept part becomes a
 * sound-bearing item, and a final model item holds the joined text. Trials are served from the
 * front of the list. The same trial keeps coming back until TrialFinished reports it correct on
 * first try, which removes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.stringutils;

namespace QuateVia.adaptation
{
    public class JoinDemoAdaptation : AdaptationBase
    {

        /// <summary>
        /// Prepared trials; index 0 is always the one being served.
        /// </summary>
        private List<Trial> demoTrials;

        public override void SetupAdaptation()
        {
            demoTrials = new List<Trial>();
        }

        public override void SetContent(IList<string> content)
        {
            foreach (string line in content)
            {
                string[] wordCharacters;
                // Words on a line are separated by '|' when the line contains one, otherwise by
                // spaces, so "ka|la" and "ka la" both give two words.
                if (line.Contains('|'))
                {
                    wordCharacters = line.Trim().Split('|');
                }
                else
                {
                    wordCharacters = line.Trim().Split(' ');
                }

                

                foreach (string word in wordCharacters)
                {
                    string finalWord = word.Trim();

                    if (finalWord.Length > 0)
                    {
                        Trial trial = new Trial();
                        string completeRichText = null;

                        TrialItem item;
                        // A word lists its parts with commas, so "k,a" gives "k" and "a"; without
                        // commas each character is a part, so "ka" gives the same two parts.
                        var eventNames = finalWord.Contains(",") 
                                        ? finalWord.Split(',') 
                                        : finalWord.ToCharArray().Select(c => c.ToString()).ToArray();

                        StringBuilder newText = new StringBuilder();

                        for (int i = 0; i < eventNames.Length; i++)
                        {
                            string newItemText = eventNames[i].Trim();

                            if (newItemText.Length > 0)
                            {
                                // A part starting with '$' adds only a sound instruction to the
                                // trial, with no item and no text in the joined word.
                                if (newItemText.StartsWith("$"))
                                {
                                    // In a comma-separated word the marker takes the rest of the
                                    // word, so "$a,b" lists "a" and "b" as alternative sounds.
                                    if (finalWord.Contains(","))
                                    {
                                        newItemText = string.Join(",", eventNames, i, eventNames.Length - i).Trim();
                                        i = eventNames.Length;
                                    }
                                    newItemText = newItemText.Substring(1); // "$a" -> "a"


                                    RandomSound randomSound;
                                    if (newItemText.Contains(','))
                                    {
                                        randomSound = new RandomSound(newItemText.Split(','));
                                    }
                                    else
                                    {
                                        randomSound = new RandomSound(new string[] { newItemText });
                                    }

                                    trial.AddSoundInstruction(randomSound);
                                    continue;
                                }

                                int ind1 = newItemText.IndexOf('[');
                                int ind2 = newItemText.IndexOf(']');

                                string soundText = null;

                                // A part such as "ka[ka_long]" keeps "ka" as its text and
                                // "ka_long" as its preset sound name. A bracket in first position
                                // is not taken, since ind1 must be above zero.
                                if (ind1 > 0 && ind2 > 0)
                                {
                                    soundText = newItemText.Substring(ind1 + 1, ind2 - ind1 - 1);
                                    newItemText = newItemText.Substring(0, ind1) + newItemText.Substring(ind2 + 1);
                                }

                                ind1 = newItemText.IndexOf('{');
                                ind2 = newItemText.IndexOf('}');

								// Text inside braces that follow other text, as in "a{kala}", is
								// cut off the part and kept as the preset sound name of the whole
								// word's model item. If several parts carry braces, the last one
								// wins.
								if (ind1>0 && ind2 > ind1)
                                {
                                    completeRichText = newItemText.Substring(ind1 + 1, ind2 - ind1 - 1);
                                    newItemText = newItemText.Substring(0, ind1);
                                }

                                // Each part item gets a prepared sound from the level's sound
                                // folder but cannot be clicked.
                                item = new TrialItem(newItemText, newItemText);
								item.presetSoundName = soundText;
								item.SoundFolder = level.settings.trialSettings.soundFolder;
                                item.InitItemSound(true);
                                item.canClick = false;

                                trial.AddItem(item);
                                newText.Append(newItemText);
                            }
                        }
                        // For the Finnish locale every joined character after the first is
                        // lowercased, so parts "K" and "A" show as "Ka".
                        if (LaunchConfig.Instance.Locale == LanguageCode.fi)
                        {
                            for (int i = 1; i < newText.Length; i++)
                            {
                                newText[i] = char.ToLowerInvariant(newText[i]);
                            }
                        }
                        string t = newText.ToString();
                        // The model item shows the joined text of all kept parts and carries the
                        // brace sound name, or null when no part had one.
                        item = new TrialItem(t, t);
                        item.presetSoundName = completeRichText;

						item.SoundFolder = level.settings.trialSettings.soundFolder;
                        item.InitItemSound(true);
                        item.itemType = ItemType.MODEL;
                        item.canClick = false;

                        trial.AddItem(item);

                        demoTrials.Add(trial);
                    }
                }
            }
        }

        /// <summary>
        /// Counts trials not yet passed, including the one currently shown.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return demoTrials.Count;
        }

        public override Trial GetNextTrialInternal()
        {
            if (demoTrials.Count <= 0)
            {
                return null;
            }

            return demoTrials[0];
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Any other result leaves the trial at the front, so it is served again.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                demoTrials.RemoveAt(0);
            }
        }

        
    }
}
