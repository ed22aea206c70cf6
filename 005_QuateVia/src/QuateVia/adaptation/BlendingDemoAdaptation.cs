/*
 * Plays scripted, non-clickable blending demos, one trial per 'start=end' segment of a content
 * line. SetContent splits each line on '|'. Segments beginning with '$' attach sound instructions
 * to the pending trial, and a segment containing '=' turns its right side into a MODEL item and
 * its left parts into further items, then closes the trial. GetNextTrialInternal keeps returning
 * the head of the queue and TrialFinished always removes it, so demos play once each in file
 * order.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation {

    // Example to write into adaptation file to show an example:
    // $|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_1|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_2|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_3|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_4=FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN[$$]
    // FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_1[$$]|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_2[$$]|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_3[$$]|FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN_4[$$]=FOOTSTEP_WALKING_DRY_GRAVEL_WOMAN[transition_0_random+$$]
    // $|f1|f2|f3|f4=f[$$]
    // f1[$$]|f2[$$]|f3[$$]|f4[$$]=f[transition_0_random+$$]
    // $|a1|a2|a3|a4|a5=a[$$]
    // a1[$$]|a2[$$]|a3[$$]|a4[$$]|a5[$$]=a[transition_0_random+$$]
    // $|l1|l2|l3|l4|l5|l6=l[$$]
    // l1[$$]|l2[$$]|l3[$$]|l4[$$]|l5[$$]|l6[$$]=l[transition_0_random+$$]
    // $=$

    public class BlendingDemoAdaptation : AdaptationBase {
        private List<Trial> demoTrials = new List<Trial>();

        public override Trial GetNextTrialInternal() {
            // Returns null once every demo has been shown.
            if (demoTrials.Count <= 0) {
                return null;
            }

            return demoTrials[0];
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return demoTrials.Count;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            // The head is removed for any result, including canceled, so no demo is repeated.
            demoTrials.RemoveAt(0);
        }

        public override void SetContent(IList<string> content) {
            foreach(string origLine in content) { 
                string[] lines = origLine.Trim().Split('|');
                
                // The trial stays pending across the segments of one line: '$' segments add to it,
                // and only a segment with '=' stores it and starts a new one. Sound instructions
                // with no '=' segment after them on the same line are dropped.
                Trial trial = null;
                for(int i=0; i<lines.Length; ++i) {
                    // Create new Trial if line is not a part of combination
                    if (trial == null) {
                        trial = new Trial();
                    }


                    string line = lines[i];
                    if (line != null) {
                        line = line.Trim();
                    }

                    if (line.StartsWith("$")) {
                        line = line.Substring(1);

                        // After the '$', a comma-separated list gives several sound instructions
                        // with empty names skipped; without a comma the whole rest is one sound
                        // name.
                        if (line.Contains(",")) {
                            string[] parts = line.Split(',');
                            foreach (string part in parts) {
                                if (string.IsNullOrEmpty(part)) {
                                    continue;
                                }
                                trial.AddSoundInstruction(new RandomSound(part));
                            }
                        }
                        else {
                            trial.AddSoundInstruction(new RandomSound(line));
                        }
                    }
                    else if (string.IsNullOrEmpty(line) || !line.Contains("=")) { //If cannot be split, log error and skip
                        Debug.LogError($"Trial '{line}' is not in proper format!");
                        continue;
                    }
                    else {
                        // Only the first '=' splits the segment, so the end side may hold further
                        // '=' characters.
                        int ind = line.IndexOf('=');
                        string start = line.Substring(0, ind).Trim();
                        string end = (line.Substring(ind + 1)).Trim();

                        var startParts = QuateVia.stringutils.StringParser.SplitString(start);

                        // The end side is the blended result, shown as a MODEL item and added
                        // before the start parts.
                        ParseItemWithSound(end, out string endText, out string endSound);

                        var endTrialItem = new TrialItem(endText, endText, null);
                        endTrialItem.presetSoundName = endSound;
                        endTrialItem.SoundFolder = level.settings.trialSettings.soundFolder;
                        endTrialItem.InitItemSound(true);
                        endTrialItem.itemType = ItemType.MODEL;
                        endTrialItem.canClick = false;

                        trial.AddItem(endTrialItem);

                        for (int j = 0; j < startParts.Length; j++) {
                            var startPart = startParts[j].Trim();
                            if (string.IsNullOrEmpty(startPart)) {
                                continue;
                            }

                            // Each start part may carry its own preset sound, written as
                            // TEXT[SOUND].
                            ParseItemWithSound(startPart, out startPart, out string startSound);
                            
                            var startTrialItem = new TrialItem(startPart, startPart, null);
                            startTrialItem.presetSoundName = startSound;
                            startTrialItem.SoundFolder = level.settings.trialSettings.soundFolder;
                            startTrialItem.InitItemSound(true);
                            
                            // Start parts keep their default item type; like the end item, they
                            // cannot be clicked.
                            startTrialItem.canClick = false;

                            trial.AddItem(startTrialItem);
                        }

                        demoTrials.Add(trial);
                        trial = null;
                    }
                }
            }
        }

        /*
         * Input: TEXT[SOUND]   Output: TEXT, SOUND
         * Input: TEXT          Output: TEXT, null
         */
        private static void ParseItemWithSound(string input, out string itemName, out string itemSound) {
            // Example: f[transition_0_random+$$] gives name f and sound transition_0_random+$$,
            // and text after ']' is kept, so ab[s]c gives abc and s. A '[' at position 0 is not
            // read as a sound, so [x] stays the name with no sound.
            int soundStartInd = input.IndexOf('[');
            int soundEndInd = input.IndexOf(']');
            itemSound = null;
            if (soundStartInd > 0 && soundEndInd > soundStartInd) {
                itemSound = input.Substring(soundStartInd + 1, soundEndInd - soundStartInd - 1);
                itemName = input.Substring(0, soundStartInd) + input.Substring(soundEndInd + 1);
            }
            else {
                itemName = input;
            }
        }

        /// <summary>
        /// Nothing to prepare; all state comes from SetContent.
        /// </summary>
        public override void SetupAdaptation() {
            
        }
    }
}
