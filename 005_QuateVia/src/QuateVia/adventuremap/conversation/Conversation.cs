/*
 * Parses a plain-text dialogue script into segments keyed by ID, each holding its text and the
 * replies that can lead to other segments. The parser works line by line as a state machine: an
 * "@id" line opens a segment, its text lines follow until a line holding a single dot, then reply
 * lines follow until a blank line closes the segment. Lines starting with "#" or ";" are skipped,
 * and a "$SOUNDFOLDER = path" line outside segments sets SoundFolder. After parsing, reply targets
 * that name no segment are logged, but the parse still succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace QuateVia.adventuremap.conversation
{
    /// <summary>
    /// This is a whole conversation, comprised of segments, which in turn have possible tree-like replies.
    /// </summary>
    public class Conversation
    {
        private const string SOUNDFOLDER_TAG = "$SOUNDFOLDER"; // Line format: "$SOUNDFOLDER = sound/folder/path"
        // Simple reply tree parses
        private const string REPLY_PATTERN = @"^(?<id>.*?):\s*(?<text>.*?)\s*(\[(?<target>.*?)\])?$";
        public string SoundFolder { get; private set; }
        private Dictionary<string, ConversationSegment> segments;
        /// <summary>
        /// Returns null before any parse or when the ID is unknown.
        /// </summary>
        public ConversationSegment GetConversationSegment(string id)
        {
            ConversationSegment segment = null;
            if (segments == null)
                return segment;
            segments.TryGetValue(id, out segment);
            return segment;
        }

        public bool ParseConversation(string text)
        {
            // Each parse starts from an empty set, so earlier segments and the earlier sound
            // folder are dropped.
            segments = new Dictionary<string, ConversationSegment>();
            SoundFolder = null;
            using (var reader = new StringReader(text))
            {
                string line = null;
                int lineNumber = 0;

                ConversationSegment currentSegment = null;
                StringBuilder segmentText = new StringBuilder();
                bool parseReplies = false; // We are parsing replies
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        lineNumber++;
                        // A blank line after replies closes the segment. A blank line inside
                        // segment text falls through and is appended, keeping an empty line in the
                        // text.
                        if (line.Length == 0)
                        {
                            if (parseReplies)
                            {
                                currentSegment = null;
                                parseReplies = false;
                            }
                            else if (currentSegment == null)
                                continue; // Not inside segment, ignore empty lines..
                        }
                        // Skip comments..
                        if (line.StartsWith("#") || line.StartsWith(";"))
                            continue;

                        // Save the global conversation attributes
                        // Currently only sound folder
                        if (currentSegment == null && line.StartsWith(SOUNDFOLDER_TAG))
                        {
                            // Only the part after the first '=' is used, trimmed, so "$SOUNDFOLDER
                            // = voice/intro" yields "voice/intro" before normalizing. Without '='
                            // the whole line is passed, since IndexOf returns -1.
                            SoundFolder = ResourceListHelper.NormalizeDirectory(line.Substring(line.IndexOf('=') + 1).Trim());
                        }

                        // Figure out what we are doing
                        if (line.StartsWith("@"))
                        {
                            // New segment, previous one was finished?
                            if (currentSegment != null && !parseReplies)
                            {
                                // A segment whose text was never ended with a dot is dropped
                                // entirely. A new "@" line straight after replies needs no blank
                                // line and is accepted.
                                LogError("Previous conversation segment " + currentSegment.segmentID + " not finished correctly, missing DOT-line?", line, lineNumber);
                                segments.Remove(currentSegment.segmentID);
                            }

                            currentSegment = new ConversationSegment();
                            parseReplies = false;
                            segmentText.Length = 0; // Reset
                            
                            // Everything after "@" is the ID, including inner spaces, as the line
                            // was only trimmed at both ends.
                            currentSegment.segmentID = line.Substring(1);
                            // Added at once, so a duplicate ID throws here, and the catch below
                            // turns that into a failed parse.
                            AddConversationSegment(currentSegment);
                        }
                        else if (currentSegment != null) // Inside segment
                        {
                            if (!parseReplies)
                            {
                                // The dot line must be exactly "." after trimming. The collected
                                // text is trimmed, so leading or trailing blank lines vanish.
                                if (line.Equals("."))
                                {
                                    // End of text (start of replies in tree format)
                                    currentSegment.text = segmentText.ToString().Trim();
                                    segmentText.Length = 0;
                                    parseReplies = true;
                                }
                                else
                                {
                                    segmentText.AppendLine(line);
                                }
                            }
                            else
                            {
                                // Example: "2: Let's go [forest]" gives reply ID "2", text "Let's
                                // go" and next segment "forest". "a: No" has no target, so
                                // nextSegmentID is left unset. The ID ends at the first colon.
                                Match match = Regex.Match(line, REPLY_PATTERN, RegexOptions.IgnoreCase);
                                if (match.Success)
                                {
                                    ConversationReply reply = new ConversationReply();
                                    var groups = match.Groups;
                                    reply.replyID = groups["id"].Value.Trim();
                                    reply.replyText = groups["text"].Value.Trim();
                                    string target = groups["target"].Value.Trim();
                                    if (!string.IsNullOrEmpty(target))
                                    {
                                        reply.nextSegmentID = target;
                                    }
                                    currentSegment.AddReply(reply);
                                }
                                else
                                {
                                    LogError("Invalid reply line!", line, lineNumber);
                                }
                            }
                        }
                    }

                    // A file ending inside segment text keeps that text with a warning. A segment
                    // that never got any text is left without it.
                    if (currentSegment != null && segmentText.Length > 0 && !parseReplies)
                    {
                        // Final segment has no replies..
                        currentSegment.text = segmentText.ToString().Trim();
                        segmentText.Length = 0;
                        Debug.LogWarning("Last segment (" + currentSegment.segmentID + ") should be closed properly with DOT-line! Line number: " + lineNumber);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    LogError("Failed to parse conversation", line, lineNumber);
                    // Segments parsed before the failing line stay in the dictionary, but false is
                    // returned.
                    return false;
                }
            }

            // Post process, check that conversation is valid!
            HashSet<string> nextSegmentIDs = new HashSet<string>();
            // Collects every reply target into a set so each missing one is reported once.
            foreach (var kvp in segments)
            {
                ConversationSegment segment = kvp.Value;
                if (segment.replies != null)
                {
                    foreach (var reply in segment.replies)
                    {
                        if (!string.IsNullOrEmpty(reply.nextSegmentID))
                        {
                            nextSegmentIDs.Add(reply.nextSegmentID);
                        }
                    }
                }
            }

            // Check that all next segments are covered
            foreach (string nextSegment in nextSegmentIDs)
            {
                if (!segments.ContainsKey(nextSegment))
                {
                    Debug.LogError("Missing conversation segment " + nextSegment + ", referenced from replies!");
                }
            }

            // Missing targets are only logged, so callers get true even with dangling replies.
            return true;
        }

        private static void LogError(string message, string line, int lineNumber)
        {
            Debug.LogError(message + "\nParse error on line " + lineNumber + ": " + line);
        }

        public void AddConversationSegment(ConversationSegment segment)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(nameof(segment));
            }
            // Creates the dictionary when a segment is added before any parse.
            if (segments == null)
            {
                segments = new Dictionary<string, ConversationSegment>();
            }
            else if (segments.ContainsKey(segment.segmentID))
            {
                throw new InvalidOperationException("Conversation already contains segment '" + segment.segmentID + "'!");
            }
            segments[segment.segmentID] = segment;
            segment.parentConversation = this;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Sound folder: ");
            sb.AppendLine(SoundFolder);
            foreach (var kvp in segments ?? new Dictionary<string, ConversationSegment>())
            {
                sb.Append(" - ");
                sb.AppendLine(kvp.Value.ToString());
            }
            return sb.ToString();
        }
    }
}
