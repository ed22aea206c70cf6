/*
 * Holds one step of a conversation, with its ID, its text and the player's replies, each of which
 * names the segment it leads to. Replies are added one at a time and duplicate IDs are rejected.
 * Voice-clip paths for lines and replies are built from the parent conversation's sound folder and
 * the segment ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.adventuremap.conversation
{
    public class ConversationSegment
    {
        public string segmentID;
        public string text;
        public List<ConversationReply> replies;

        /// <summary>
        /// Must be set before sound paths are requested, because its SoundFolder prefixes every
        /// clip path.
        /// </summary>
        public Conversation parentConversation;

        public bool HasReplies { get { return replies != null && replies.Count > 0; } }

        /// <summary>
        /// Replies are matched by ID through EqualsIgnoreCase, and a null list counts as having no
        /// replies.
        /// </summary>
        public bool HasReply(string replyID)
        {
            if (replies == null) return false;

            foreach (ConversationReply reply in replies)
            {
                if (reply.replyID.EqualsIgnoreCase(replyID))
                    return true;
            }

            return false;
        }

        public void AddReply(ConversationReply reply)
        {
            // A reply whose ID is already present is logged and dropped, so the first reply added
            // under an ID wins.
            if (HasReply(reply.replyID))
            {
                Debug.LogError("Conversation " + segmentID + " already has reply ID " + reply.replyID);
                return;
            }

            if (replies == null) replies = new List<ConversationReply>();
            replies.Add(reply);
        }

        /// <summary>
        /// Writes '@' and the ID, then the text, then a '---' line and one line per reply, but only
        /// if there are replies.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('@');
            sb.AppendLine(segmentID);
            sb.AppendLine(text);
            if (replies != null && replies.Count > 0)
            {
                sb.AppendLine("---");
                foreach (ConversationReply r in replies)
                    sb.AppendLine(r.ToString());
            }
            return sb.ToString();
        }

        internal string GetSoundForReply(int replyIndex)
        {
            try
            {
                string soundidx = string.Empty;

                if (!string.IsNullOrEmpty(parentConversation.SoundFolder))
                    soundidx = parentConversation.SoundFolder + "/";
                // Indices are zero-based but clip numbers start at 1: with folder "Intro", segment
                // "S2" and index 0 the path is "Intro/S2_R1.wav", and with no folder it is
                // "S2_R1.wav".
                soundidx = soundidx + segmentID + "_R" + (replyIndex + 1) + ".wav";

                return soundidx;
            }
            catch (Exception)
            {
                Debug.LogWarning("Failed to get sound for reply " + replies[replyIndex]);
                return null;
            }
        }

        internal string GetSoundForReply(ConversationReply reply)
        {
            // IndexOf gives -1 for a reply not in the list, which yields clip number 0.
            return GetSoundForReply(replies.IndexOf(reply));
        }

        internal string GetSoundForLine(int lineIndex)
        {
            try
            {
                string soundidx = string.Empty;

                if (!string.IsNullOrEmpty(parentConversation.SoundFolder))
                    soundidx = parentConversation.SoundFolder + "/";
                // Uses the same scheme with an _L tag, so index 1 of segment S2 maps to S2_L2.wav.
                soundidx = soundidx + segmentID + "_L" + (lineIndex + 1) + ".wav";

                return soundidx;
            }
            catch (Exception)
            {
                Debug.LogWarning("Failed to get sound for conversation line index " + lineIndex);
                return null;
            }
        }
    }

    public class ConversationReply
    {
        public string replyID;
        public string replyText;
        public string nextSegmentID;

        public override string ToString()
        {
            return string.Format("{0}: {1} [{2}]", replyID, replyText, nextSegmentID);
        }
    }
}
