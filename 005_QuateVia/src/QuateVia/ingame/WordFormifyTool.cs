/*
 * Turns a trial into a word-building task. It first picks a model item: the first MODEL item, else
 * the first target, else the longest text. It then either checks that the TARGET items can be
 * joined in some order to begin the model text, or splits the model itself into new pieces at
 * dashes or per character. SortCorrectItemOrder later recovers the order in which the
 * non-distractor items spell a word. It asks FindCandidates what fits at each position and
 * recurses with backtracking when several pieces fit. The string lists come from a shared static
 * pool, which ClearPools empties.
 */
using QuateVia.adaptation;
using QuateVia.GraphoTools;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.ingame
{
    public class WordFormifyTool
    {
        /// <summary>
        /// Shared by every call; created on first use and reset to length zero before
        /// WordFormifyTrial returns.
        /// </summary>
        static StringBuilder buf;

        /// <summary>
        /// Changes and returns the same trial object. Requires trial.Items to be non-empty, since
        /// otherwise main stays null when it is promoted below.
        /// </summary>
        public static Trial WordFormifyTrial(Trial trial, System.Random random = null)
        {
            if (buf == null)
            {
                buf = new StringBuilder();
            }
            TrialItem main = null;
            // try to pick model trial item
            foreach (TrialItem ti in trial.Items)
            {
                if (ti.itemType == ItemType.MODEL)
                {
                    main = ti;
                    break;
                }
            }


            // or first target item
            if (main == null)
            {
                foreach (TrialItem ti in trial.Items)
                {
                    if (ti.isTarget)
                    {
                        main = ti;
                        break;
                    }
                }
            }

            // or just widest item if all else fails
            if (main == null)
            {
                TrialItem widest = null;
                foreach (TrialItem ti in trial.Items)
                {
                    // Strict less-than keeps the first of equally long texts; for example, texts
                    // "ab", "cd" and "x" choose "ab".
                    if (widest == null || widest.PlainText.Length < ti.PlainText.Length)
                    {
                        widest = ti;
                    }
                }
                main = widest;
            }


            // Done before the scan below, so the chosen item no longer has type TARGET there and
            // is not counted as a piece.
            main.itemType = ItemType.MODEL; // promote to model
            List<String> contents = ListPool<String>.Get();
            bool fullyDivided = false;
            for (int i = 0; i < trial.Items.Count; i++)
            {
                TrialItem item = trial.Items[i];
                // Any PREVIEW item means the trial is returned as it is, apart from the promotion
                // above; the pooled list is released first so it is not lost.
                if (item.itemType == ItemType.PREVIEW)
                {
                    fullyDivided = true;
                    ListPool<String>.Release(contents);
                    return trial; // skip!!!!
                }
                else if (item.itemType == ItemType.TARGET)
                {
                    contents.Add(item.PlainText);
                }

            }

            // test if we have possible permutations
            if (!fullyDivided && contents.Count > 0 && contents.Count < 9)
            {

                string modelText = main.PlainText;
                // Each ordering returned by the generator is joined in the shared buffer and
                // compared with the model text.
                List<List<string>> res = new PermutationGenerator().Generate(contents);
                StringBuilder b = buf;
                bool found = false;
                foreach (List<string> l in res)
                {
                    b.Length = 0;
                    foreach (string s in l)
                    {
                        b.Append(s);
                    }
                    // A match only needs the joined pieces to begin with the model text; for
                    // example, targets "lo" and "ta" in the order "ta", "lo" form "talo" for model
                    // "talo".
                    if (b.StartsWith(modelText))
                    {
                        found = true;
                        break;
                    }
                }

                // When no ordering works, contents is cleared and every TARGET item is dropped, so
                // the block below splits the model instead.
                if (!found)
                {
                    // impossible to form, make distractors out of these
                    contents.Clear();
                    for (int i = 0; i < trial.Items.Count; i++)
                    {
                        TrialItem item = trial.Items[i];
                        if (item.itemType == ItemType.TARGET)
                        {
                            // remove!!!
                            trial.Items.RemoveAt(i);
                            // Step back after RemoveAt so the item shifted into slot i is still
                            // checked.
                            i--;
                        }
                    }
                }
            }

            // Reached with an empty list either when the trial had no TARGET items or when no
            // ordering matched.
            if (contents.Count == 0) // not forming a bigger word
            {
                // Dash-separated text gives one new item per part; for example, "ta-lo" adds "ta"
                // and "lo".
                if (main.PlainText.Contains("-"))
                {
                    string[] parts = main.PlainText.Split('-');
                    foreach (string s in parts)
                    {
                        TrialItem ti = new TrialItem(s, s, null);
                        trial.AddItem(ti);
                    }
                }
                else
                {
                    // One new item per character; for example, "kala" adds k, a, l, a, and
                    // repeated letters become separate items.
                    foreach (char c in main.PlainText)
                    {
                        TrialItem ti = null;

                        if (c.Equals('-'))
                        {
                            ti = new TrialItem(c.ToString(), c.ToString(), null);
                            ti.itemType = ItemType.PREVIEW;
                        }
                        else
                        {
                            ti = new TrialItem(c.ToString(), c.ToString(), null);
                        }

                        trial.AddItem(ti);
                    }
                }
            }
            // clean up and divide model into "illusion items"

            main.RichText = main.PlainText.Replace("-", "");

            // The list goes back to the pool and the buffer is emptied, so no text carries over to
            // the next call.
            ListPool<String>.Release(contents);
            buf.Length = 0;

            return trial;
        }


        /// <summary>
        /// Empties the static pools of string lists and of lists of string lists.
        /// </summary>
        public static void ClearPools()
        {
            ListPool<string>.GetObjPool().ClearPool();
            ListPool<List<string>>.GetObjPool().ClearPool();
        }








        /**
         * 
         * 
         * Sort the correct order of the items forming a word for locating in test trials
         * 
         * 
         * */

        public static List<TrialItem> SortCorrectItemOrder(string targetWord, List<TrialItem> itemList, int startIndex = 0)
        {
            // Returns the non-distractor items in spelling order, or null when they cannot spell
            // targetWord from startIndex. startIndex is a character offset into the full word,
            // matched against each item's indexInWordFormingTarget. The caller's list is copied,
            // so only the copy shrinks.
            string currentWord = targetWord;
            List<TrialItem> candidates = null;

            List<TrialItem> items = new List<TrialItem>(itemList);
            List<TrialItem> sortedItems = new List<TrialItem>();

            // we have a word we try to solve by scanning through
            // possible combinations (using prefixes of this word
            // until we have solved it). If we have several possibilities
            // we try recursively until one of them works. Backtracking
            // is done by means of returned null values at each depth.

            // remove distractors and instructions from available items
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];

                if (item.itemType == ItemType.DISTRACTOR || item.itemType == ItemType.INSTRUCTION)
                {
                    // i-- makes the loop re-check the slot filled by the removal.
                    items.RemoveAt(i--);
                }

            }

            // loop while solving word
            while (items.Count > 0)
            {
                // The loop ends when every item has been placed. Once currentWord is empty,
                // leftover items normally find no candidate, so the result is null.
                candidates = FindCandidates(currentWord, items, startIndex);
                if (candidates.Count == 0)
                {
                    Debug.Log("no candidates for " + currentWord);
                    return null; // impossible to find by backtracking
                }

                // A single candidate is taken without recursion; for example, word "talo" and item
                // "ta" leave "lo" with startIndex 2.
                if (candidates.Count == 1)
                {
                    // solved
                    TrialItem item = candidates[0];
                    string foundItemContent = item.PlainText;
                    items.Remove(item);
                    sortedItems.Add(item);
                    // Substring requires the item text to be no longer than currentWord. An item
                    // picked by its index is not checked against the word.
                    currentWord = currentWord.Substring(foundItemContent.Length);
                    startIndex += foundItemContent.Length;

                } else
                {
                    // Each candidate is tried on a copy of the list, and the first whose recursive
                    // call solves the rest is kept. For example, with word "aba", items "a" and
                    // "ab", and no index matches: "a" leaves "ba", which "ab" cannot start, so
                    // that branch gives null. "ab" leaves "a" and succeeds, giving "ab", "a". The
                    // recursion's own result is discarded, and the remainder is solved again by
                    // the outer loop.
                    bool success = false;

                    // unsolved, attempt backtracking
                    foreach (TrialItem item in candidates)
                    {
                        string foundItemContent = item.PlainText;

                        List<TrialItem> itemsHere = new List<TrialItem>(items);
                        itemsHere.Remove(item);

                        // descend first
                        if (SortCorrectItemOrder(currentWord.Substring(foundItemContent.Length), itemsHere, startIndex) != null)
                        {
                            // all ok.. pick this item as the solution and go on
                            items.Remove(item);
                            sortedItems.Add(item);
                            currentWord = currentWord.Substring(foundItemContent.Length);
                            startIndex += foundItemContent.Length;
                            success = true;
                            break;

                        }


                    }

                    if (!success)
                    {
                        // The null makes the calling level try its next candidate, or fails the
                        // whole search at the top level.
                        return null;
                    }

                }
                candidates.Clear();

            }


            if (currentWord.Length > 0)
            {
                return null; // items ran out before the word was spelled
            }

            return sortedItems;

        }

        /// <summary>
        /// An item whose indexInWordFormingTarget equals index is returned alone, without checking
        /// its text against word. Only when no item claims the index are all prefix matches
        /// collected.
        /// </summary>
        private static List<TrialItem> FindCandidates(string word, List<TrialItem> items, int index)
        {


            List<TrialItem> candidates = new List<TrialItem>(); // list of candidates to match

            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];

                if (item.indexInWordFormingTarget == index)
                {


                    string text = item.PlainText;
                    candidates.Add(item);
                    return candidates;
                }
            }

            // mandatory check failed, look for any items
            // that are prefixes of the word

            List<string> contents = ListPool<String>.Get();

            // Only one item per distinct text is kept, so two identical "a" pieces do not spawn
            // identical backtracking branches.
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];
                string text = item.PlainText;

                if (word.StartsWith(text)
                    && !contents.Contains(text)
                    )
                {
                    candidates.Add(item);
                    contents.Add(text);

                }

            }

            ListPool<String>.Release(contents);
            return candidates;

        }


    }


}
