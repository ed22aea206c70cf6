/*
 * Builds the letter list for a dimension from text. Each non-empty, non-# line holds letters
 * separated by whitespace, optionally followed by "|" and forbidden distractors. Parsed lists are
 * cached by content name in the shared difficultyAdjustedContents map, so the same file is parsed
 * once and its list is shared by later dimensions. Debug builds also check that each letter has a
 * sound.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation.generaldimension
{
    /// <summary>
    /// Letters and their distractors.
    /// </summary>
    public class LetterDimension : GeneralDimension
    {
        public LetterDimension (ContentType contentType, string dimensionName, string contentData, string contentName, RequirementType requirementType, DistractorGenerator distractorGenerator, int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector) : base(contentType, dimensionName, requirementType, null, distractorGenerator, howManyTargetsForHard, onlyHard, targetSelector) {
            // Null or empty text throws, so a dimension never starts with no letters.
            if (string.IsNullOrEmpty(contentData)) {
                throw new ArgumentException("Invalid letter contents");
            }
            difficultyAdjustedContent = loadContent(contentData, contentName);
        }

        /// <summary>
        /// Returns the cached list for a named content when it is non-empty; otherwise it parses
        /// the text and, when a name is given, stores the result under it.
        /// </summary>
        public static List<ContentData> loadContent(string contentData, string contentName) {
            List<ContentData> content = new List<ContentData>();
            using (TextReader reader = new StringReader(contentData)) {
                // A null name never reads the cache, so the text is always parsed.
                if (contentName != null && difficultyAdjustedContents.ContainsKey(contentName)) {
                    content = difficultyAdjustedContents[contentName];
                } else {
                    content = new List<ContentData>();
                }
                
                // A cached empty list is not returned; the text is parsed again and the result is
                // added to that same list.
                if (content.Count > 0) {
                    return content;
                }
                
                string line;
                List<string> items = new List<string>();
    
                while ((line = reader.ReadLine()) != null) {
                    line = line.Trim();
                    // Skip empty lines / comments
                    if (line.Length == 0 || line.StartsWith("#")) {
                        continue;
                    }
                                
                    List<string> forbiddenDistractors = null;
                    // For "a b | c d", letters a and b are each given the forbidden list ["c",
                    // "d"], lowercased; both share that one list object. Anything after a second
                    // "|" is ignored.
                    if (line.Contains("|")) {
                        string[] contentsAndDistractors = line.Split('|');
                        line = contentsAndDistractors[0].Trim();
                        string[] distractors = contentsAndDistractors[1].Trim().Split(' ');//distractors are separated by space
                        forbiddenDistractors = new List<string>(distractors.Length);
                        foreach (string distractor in distractors) {
                            if (distractor.Trim().Length > 0) {
                                forbiddenDistractors.Add(distractor.Trim().ToLower());
                            }
                        }
                    }

                    // Runs of whitespace collapse to single spaces before splitting, so tabs and
                    // double spaces never produce empty items.
                    line = Regex.Replace(line, "\\s+", " ");
                    String[] newItems = line.Split(' ');
                    for (int i = 0; i < newItems.Length; i++) {
                        // Duplicate checks cover the whole text, not only the current line; a
                        // repeat is logged and dropped, keeping its first occurrence.
                        if (items.Contains(newItems[i])) {
                            Debug.Log("Duplicate item " + newItems[i]);
                            continue;
                        }

                        items.Add(newItems[i]);
                        ContentData data = new ContentData();
                        data.content = newItems[i];
                        data.forbiddenDistractors = forbiddenDistractors;
                        content.Add(data);
                    }
                }
                // Debug builds log every instance or letter with no sound. When instances are
                // missing sounds, they also log the letter followed by only the instances that
                // have one.
                if (Game.IsDebugBuild) {
                    foreach (ContentData data in content) {
                        List<string> actualValidInstances = new List<string>();
                        bool missingSounds = false;
                        if (data.instances.Count > 0) {
                            for (int i = 0; i < data.instances.Count; i++) {
                                string instance = data.instances[i];
                                if (TrialItem.FindItemSound(instance, null) == null) {
                                    Debug.Log(instance + " is missing sound.");
                                    missingSounds = true;
                                } else {
                                    actualValidInstances.Add(instance);
                                }
                            }
                        } else {
                            if (TrialItem.FindItemSound(data.content, null) == null) {
                                Debug.Log(data.content + " is missing sound.");
                            }
                        }

                        if (missingSounds) {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Here's a replacement for you:");
                            sb.Append(data.content);
                            for (int i = 0; i < actualValidInstances.Count; i++) {
                                sb.Append(" ");
                                sb.Append(actualValidInstances[i]);
                            }
                            Debug.Log(sb);
                        }
                    }
                }
                // Unnamed contents are never stored, so each call with a null name parses again.
                if (contentName != null) {
                    difficultyAdjustedContents[contentName] = content;
                }
            }

            return content;
        }
    }
}
