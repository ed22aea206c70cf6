/*
 * Plain holder for one level's outcome: pass flag, answer counts, fail reason, coin reward, earned
 * feedback, timing figures and the collected log. It is filled and read by other code. HasFeedback
 * tells whether any feedback entry has a given id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuateVia.Protobuf.Logging;

namespace QuateVia.ingame
{
    /// <summary>
    /// Level result statistics class mostly used alongside <see cref="LeveSummaryModule"/>
    /// </summary>
    public class LevelResultStats
    {
        public bool levelPassed;
        public int answersCorrect;
        public int answersWrong;
        public string failReason;
        
        public int rewardCoins;


        /// <summary>
        /// List of earned rewards. Eg. feedback 
        /// </summary>
        public List<levelsummary.LevelFeedback> feedback = new List<levelsummary.LevelFeedback>();

        /// <summary>
        /// Linear scan of feedback; returns false for an empty list.
        /// </summary>
        internal bool HasFeedback(levelsummary.LevelFeedback.LevelFeedbackID type)
        {
            foreach(levelsummary.LevelFeedback lf in feedback)
            {
                if(lf.id == type)
                {
                    return true;
                }
            }
            return false;
        }

        // internal variables, probably not needed elsewhere, so no need for proper measurement objects nor autoproperties

        internal int speedClickedCount;
        internal float medianAnswerTime;

        /// <summary>
        /// The precollected log file
        /// </summary>
        public ProtoMiniLog log;
    }

}
