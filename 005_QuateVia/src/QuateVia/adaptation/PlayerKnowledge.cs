/*
 * Reads and updates the per-item knowledge record stored in a player's analysis data, keyed by the
 * item's text. Every change follows the same read–modify–write cycle: it fetches the
 * ProtoItemKnowledge for the text, changes one field, and stores the record back through
 * SetItemKnowledge. Overloads without a player act on PlayerHandler.CurrentPlayer, so they can
 * only be called once a current player exists.
 */
using UnityEngine;
using System;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.ui;

namespace QuateVia.adaptation
{
    public class PlayerKnowledge
    {
        /// <summary>
        /// The text is passed on unchanged, so any case folding is up to the caller.
        /// </summary>
        private static Protobuf.Analysis.ProtoItemKnowledge Get(string content)
        {
            return QuateVia.player.PlayerHandler.CurrentPlayer.analysisData.GetItemKnowledge(content);
        }
        private static Protobuf.Analysis.ProtoItemKnowledge Get(QuateVia.player.Player player, string content)
        {
            return player.analysisData.GetItemKnowledge(content);
        }

        /// <summary>
        /// Stores the changed record under the same text key it was read with, which completes each
        /// read–modify–write cycle below.
        /// </summary>
        private static void Set(string content, Protobuf.Analysis.ProtoItemKnowledge k)
        {
            QuateVia.player.PlayerHandler.CurrentPlayer.analysisData.SetItemKnowledge(content, k);
        }
        private static void Set(QuateVia.player.Player player, string content, Protobuf.Analysis.ProtoItemKnowledge k)
        {
            player.analysisData.SetItemKnowledge(content, k);
        }

        public static void IncreaseItemKnowledge(string content, float knowledgeChange)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            // Adds with no floor, so a negative change can take knowledge below zero;
            // ChangeKnowledge is the variant that clamps.
            knowledge.itemKnowledge += knowledgeChange;
            Set(content, knowledge);
        }

        public static void ResetItemKnowledge(string content)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            knowledge.itemKnowledge = 0;
            Set(content, knowledge);
        }

        public static float GetItemKnowledge(string content)
        {
            return Get(content).itemKnowledge;
        }
        public static float GetItemKnowledge(QuateVia.player.Player player, string content)
        {
            return Get(player, content).itemKnowledge;
        }
        public static void SetLearnedDate(QuateVia.player.Player player, string content, DateTime date)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(player, content);
            // Stored as DateTime ticks, and GetLearnedDate rebuilds the date from them; a stored
            // value of 0 ticks comes back as DateTime.MinValue.
            knowledge.learnedTimeStamp = date.Ticks;
            Set(player, content, knowledge);
        }

        public static DateTime GetLearnedDate(QuateVia.player.Player player, string content)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(player, content);
            return new DateTime(knowledge.learnedTimeStamp);
        }

        public static void IncreaseShownCount(string content, int count)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            // A negative count lowers the stored shown count.
            knowledge.shownCount += count;
            Set(content, knowledge);
        }

        public static int GetShownCount(string content)
        {
            return Get(content).shownCount;
        }

        public static void ResetShownCount(string content)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            knowledge.shownCount = 0;
            Set(content, knowledge);
        }

        public static void SetDistractorsCount(string content, int count)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            // Overwrites the stored count, whereas IncreaseDistractorsCount adds to it.
            knowledge.distractorsCount = count;
            Set(content, knowledge);
        }

        public static void IncreaseDistractorsCount(string content, int count)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            knowledge.distractorsCount += count;
            Set(content, knowledge);
        }

        public static int GetDistractorsCount(string content)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            return knowledge.distractorsCount;
        }

        public static void ChangeKnowledge(string content, float knowledgeChange)
        {
            Protobuf.Analysis.ProtoItemKnowledge knowledge = Get(content);
            knowledge.itemKnowledge += knowledgeChange;
            // Clamps at zero: for example, knowledge 0.5 with a change of -2 becomes 0, not -1.5.
            if (knowledge.itemKnowledge < 0)
                knowledge.itemKnowledge = 0;
            Set(content, knowledge);
        }
    }
}
