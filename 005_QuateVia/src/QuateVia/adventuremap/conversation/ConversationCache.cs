/*
 * Loads conversations by resource name and keeps each parsed result so later requests reuse it.
 * The dictionary is created on the first lookup. On a miss, the text is read from ResourceList,
 * parsed and stored under the same name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap.conversation
{
    public class ConversationCache
    {
        private Dictionary<string, Conversation> cachedConversations;

        public void ClearCache()
        {
            // Dropping the dictionary makes every later request re-read and re-parse its file.
            cachedConversations = null;
        }

        public Conversation GetConversation(string conversationFile)
        {
            Conversation conversation = null;
            try
            {
                if (cachedConversations == null) cachedConversations = new Dictionary<string, Conversation>();
                if (!cachedConversations.TryGetValue(conversationFile, out conversation))
                {
                    conversation = new Conversation();
                    conversation.ParseConversation(ResourceList.Instance.GetText(conversationFile));
                    Debug.Log("<color=cyan>PARSED CONVERSATION:</color>\n" + conversation);
                    // The entry is stored only after parsing finishes, so a file whose parse
                    // throws is never cached and is tried again next time.
                    cachedConversations[conversationFile] = conversation;
                }
                else
                {
                    Debug.Log("<color=cyan>Using cached converation for " + conversationFile + "</color>");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Failed to load conversation texts from " + conversationFile);
                // A failure while reading or parsing is logged and returned as null instead of
                // thrown.
                conversation = null;
            }
            return conversation;
        }
    }
}
