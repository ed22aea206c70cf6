/*
 * Makes word distractors by changing one letter of the target. It replaces a vowel that has no
 * vowel neighbor with another vowel, or a consonant that has vowels or word edges on both sides
 * with another consonant. The count per target follows the same scheme as the letter generator: it
 * is stored in PlayerKnowledge, clamped in getDistractors and stepped by one in trialFinished. A
 * candidate is rejected when it equals the target, an earlier candidate or an entry of blackList.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using System;
using System.Text;
using UnityEngine;

/**
 * A class that generates distractors for the Dortalix dimensions
 */


public class DortaLixWordDistractorGenerator : DortaLixDistractorGenerator {
    /// <summary>
    /// isVowel compares exactly, so uppercase vowels are treated as non-vowels.
    /// </summary>
    static string[] voc   = new string[] { "a", "e", "i", "o", "u", "y", "å", "ä", "ö" };
    static string[] con   = new string[] { "b", "d", "f", "g", "j", "k", "l", "m", "n", "p", "r", "s", "t", "v" };
    /// <summary>
    /// IsOKDist rejects any candidate matching one of these ignoring case.
    /// </summary>
    static string[] blackList = new string[] { "kuk", "kuka", "kluk", "fis", "kåt", "fes", "pitt", "fitt", "röv",
        "ball", "balle", "pippa", "piss", "pissa", "runk", "runka", "flata", "svär", "pung", "punga", "pugn" };

    private int maxDistractors;
    private int maxDistractorToKnow;
    private int minDistractors;
    private int forceDistractors;

    public DortaLixWordDistractorGenerator(int maxNumberOfDistractors, int maxDistractorToKnow, int minDistractors,
            int forceDistractors) {
        this.forceDistractors = forceDistractors;
        if (forceDistractors >= 0) {
            minDistractors = forceDistractors;
            maxNumberOfDistractors = forceDistractors;
            maxDistractorToKnow = forceDistractors;
        }
        this.minDistractors = minDistractors;
        this.maxDistractors = maxNumberOfDistractors;
        if (this.minDistractors > maxDistractors) {
            Debug.LogError("WARNING: Min distractors (" + this.minDistractors + ") is larger than max (" + maxDistractors + ")!");
            int temp = this.minDistractors;
            this.minDistractors = maxDistractors;
            maxDistractors = temp;
        }

        this.maxDistractorToKnow = maxDistractorToKnow;
    }

    private static bool isVowel(string character) {
        // Null stands for the word edge. Treating it as a vowel lets a word-initial or word-final
        // consonant next to a vowel qualify for swapping, e.g. the final consonant in "ok".
        if (character == null) return true;
        for (int i = 0; i < voc.Length; i++) {
            if (voc[i].Equals(character)) return true;
        }
        return false;
    }

    private static string swapVowel(string word, int index) {
        // The old letter is read lowercased, and the replacement is a different random vowel;
        // every other character keeps its case and position.
        string lower = word.ToLowerInvariant();
        StringBuilder bui = new StringBuilder(word);
        string c = lower[index].ToString();
        string old = c;
        do {
            c = voc[RandRange.RandInt(0, voc.Length)];
        } while (c.Equals(old));
        bui[index] = c[0];
        return bui.ToString();
    }

    private static string swapConsonant(string word, int index) {
        // Same as swapVowel but draws from con; any non-vowel character at index may be replaced.
        string lower = word.ToLowerInvariant();
        StringBuilder bui = new StringBuilder(word);
        string c = lower[index].ToString();
        string old = c;
        do {
            c = con[RandRange.RandInt(0, con.Length)];
        } while (c.Equals(old));
        bui[index] = c[0];
        return bui.ToString();
    }

    private static string[] getRandomDistractors(String target, int distCount) {
        // Finds the first swappable vowel (vix) and the first swappable consonant (cix). Example
        // "katt": "a" at 1 has non-vowel neighbors, so vix = 1; "k" at 0 has an edge and "a", so
        // cix = 0. "aa" matches neither rule and returns null. Each distractor picks a vowel or
        // consonant swap at random, falling back to whichever position exists. It tries up to 100
        // times; after that the last attempt is kept even if rejected.
        int vix = -1;
        int cix = -1;

        int len = target.Length;
        for (int i = 0; i < len; i++) {
            if (vix >= 0 && cix >= 0) break;

            string last = (i > 0) ? target[i - 1].ToString() : null;
            string current = target[i].ToString();
            string next = (i < len - 1) ? target[i + 1].ToString() : null;

            if (vix < 0 && isVowel(current) && (last == null || !isVowel(last)) && (next == null || !isVowel(next))) {
                vix = i;
            }
            if (cix < 0 && !isVowel(current) && isVowel(last) && isVowel(next)) {
                cix = i;
            }
        }

        if (vix < 0 && cix < 0) {
            Debug.LogError("ERROR generating distractors for \"" + target + "\"! No matching rules to generate from.");
            return null;
        }

        string[] dists = new string[distCount];
        for (int i = 0; i < distCount; i++) {
            int indexType = RandRange.RandInt(0, 2);
            if (indexType == 0 && vix < 0) {
                indexType = 1;
            }
            if (indexType == 1 && cix < 0) {
                indexType = 0;
            }
            int retries = 0;
            string newDist = "";
            while (retries < 100) {
                retries++;
                if (indexType == 0) {
                    newDist = swapVowel(target, vix);
                } else {
                    newDist = swapConsonant(target, cix);
                }
                if (IsOKDist(newDist, target, dists, i)) {
                    break;
                }
            }
            dists[i] = newDist;
        }

        return dists;
    }

    private static bool IsOKDist(string newDist, string target, string[] distractors, int i) {
        // Compares against dists[0..i) only, since later slots are still empty.
        if (newDist.EqualsIgnoreCase(target)) return false;
        for (int j = 0; j < i; j++) {
            if (newDist.EqualsIgnoreCase(distractors[j])) return false;
        }
        for (int j = 0; j < blackList.Length; j++) {
            if (newDist.EqualsIgnoreCase(blackList[j])) return false;
        }
        return true;
    }

    // Requirements:
    // 1. Start from letters known, to letters unknown
    // 2. If the player has entered a correct answer on first attempt, next trial has one more distractor.
    // 3. If the players correct answer was incorrect, next trial has one less distractor.
    // 4. Ideally, next trial distractors should be made of letters not previously seen.
    
    /*
     * Provide distractors to be displayed along with target in next trial, based on letters already seen and successfully
     * read.
     */
    public List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content) {
        List<TrialItem> distractors = new List<TrialItem>();

        // The stored count is clamped into [min, max]. A non-negative forceDistractors overrides
        // it, and 0 returns no distractors.
        int distractorsCount = PlayerKnowledge.GetDistractorsCount(content.content);

        distractorsCount = Mathf.Min(getMaxDistractors(), Mathf.Max(getMinDistractors(), distractorsCount));
        if (forceDistractors >= 0) {
            distractorsCount = forceDistractors;
            if (forceDistractors == 0) return distractors;
        }

        // End of rule 1.
        if (distractorsCount < 1) {  // distractorsCount can actually be negative if the above rule is applied
            // At least one distractor is always shown and stored; a count raised by the clamp is
            // saved too.
            distractorsCount = 1;
            PlayerKnowledge.SetDistractorsCount(content.content, 1);
        } else if (distractorsCount > PlayerKnowledge.GetDistractorsCount(content.content)) {
            PlayerKnowledge.SetDistractorsCount(content.content, distractorsCount);
        }

        if (content.instances.Count > 0) {
            int instancesAdded = 0;
            foreach (string instance in content.instances) {
                // Unlike the letter generator, this comparison is case-sensitive.
                if (instance.Equals(target.RichText)) continue;
                TrialItem trialItem = new TrialItem(instance, instance);
                distractors.Add(trialItem);
                instancesAdded++;
                if (distractors.Count >= distractorsCount) {
                    return distractors;
                }
            }
            distractorsCount -= instancesAdded;
            if (distractorsCount < 0) distractorsCount = 0;
        }

        if (distractorsCount > 0) {
            // The remaining slots are filled with single-letter alterations of the displayed text.
            foreach (string word in getRandomDistractors(target.RichText, distractorsCount)) {
                TrialItem trialItem = new TrialItem(word, word);
                distractors.Add(trialItem);
            }
        }

        return distractors;
    }

    public void trialFinished(string content, TrialResult trialResult) {
        // Arrange distractors, as per rules #2 and #3.
        int distractorsCount = PlayerKnowledge.GetDistractorsCount(content);
        distractorsCount = Mathf.Max(getMinDistractors(), distractorsCount);
        if (distractorsCount < 1) distractorsCount = 1;

        if (trialResult == TrialResult.CorrectOnFirst) {
            // #2
            if (distractorsCount < getMaxDistractors()) {
                PlayerKnowledge.IncreaseDistractorsCount(content, 1);
            }
        } else {
            if (distractorsCount > 1) {
                PlayerKnowledge.IncreaseDistractorsCount(content, -1);
            }
        }
    }

    public int getMaxDistractorsToKnow() {
        return maxDistractorToKnow;
    }

    public int getMaxDistractors() {
        return maxDistractors;
    }

    public int getMinDistractors() {
        return minDistractors;
    }

    public static void main(string[] args) {
    }

    private static string printArray(String[] args) {
        // Joins the entries, each followed by a space, including the last.
        StringBuilder bui = new StringBuilder();
        for (int i = 0; i < args.Length; i++) {
            bui.Append(args[i] + " ");
        }
        return bui.ToString();
    }
}
