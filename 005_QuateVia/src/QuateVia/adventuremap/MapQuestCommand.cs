/*
 * Holds one step of a quest script: a command kind plus every parameter that any kind may use,
 * with ToString giving a short label. ClearUnusedParams exists only in editor builds and resets
 * the fields that the given command kind does not use.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Timeline;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Commands in a quest script.
    /// </summary>
    [Serializable]
    public class MapQuestCommand
    {
        public QuestCommand command;
        public string param;
        public bool boolParam;

        public UnityEvent conditionalHandler;
        public GameObject goParam;
        public Transform transformParam;

        public GameObject leftSpeaker;
        public GameObject rightSpeaker;

        public TimelineAsset timelineAsset;

        /// <summary>
        /// The label is the command name, a space and param, e.g. WAIT with param 2 gives "WAIT 2";
        /// a null param leaves a trailing space.
        /// </summary>
        public override string ToString()
        {
            return command.ToString() + " " + param;
        }

        /// <summary>
        /// Calls to this method are dropped wherever UNITY_EDITOR is not defined, so it only tidies
        /// data in the editor.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        internal void ClearUnusedParams(QuestCommand command)
        {
            // Switches on the argument, which shadows the field of the same name, so fields are
            // cleared for the kind passed in even if the field holds another kind; unlisted kinds
            // keep all their fields.
            switch (command)
            {
                // These keep only param.
                case QuestCommand.SET:
                case QuestCommand.ADD:
                case QuestCommand.ROUND:
                case QuestCommand.WAIT:
                    conditionalHandler = null;
                    goParam = leftSpeaker = rightSpeaker = null;
                    // An unused bool param is reset to true, not false.
                    boolParam = true;
                    transformParam = null;
                    timelineAsset = null;
                    break;

                // ACTIVATE and DEACTIVATE keep only goParam.
                case QuestCommand.ACTIVATE:
                case QuestCommand.DEACTIVATE:
                    conditionalHandler = null;
                    leftSpeaker = rightSpeaker = null;
                    param = null;
                    boolParam = true;
                    transformParam = null;
                    timelineAsset = null;
                    break;

                // IF and ELSE keep param and conditionalHandler.
                case QuestCommand.IF:
                case QuestCommand.ELSE:
                    leftSpeaker = rightSpeaker = null;
                    goParam = null;
                    boolParam = true;
                    transformParam = null;
                    timelineAsset = null;
                    break;

                // CONVERSATION keeps param and both speakers.
                case QuestCommand.CONVERSATION:
                    goParam = null;
                    conditionalHandler = null;
                    boolParam = true;
                    transformParam = null;
                    timelineAsset = null;
                    break;

                // RUN_COMMANDS keeps goParam and boolParam.
                case QuestCommand.RUN_COMMANDS:
                    conditionalHandler = null;
                    leftSpeaker = rightSpeaker = null;
                    transformParam = null;
                    param = null;
                    timelineAsset = null;
                    break;

                // TIMELINE keeps goParam, boolParam and timelineAsset.
                case QuestCommand.TIMELINE:
                    conditionalHandler = null;
                    leftSpeaker = rightSpeaker = null;
                    transformParam = null;
                    param = null;
                    break;

                // EVENT keeps only conditionalHandler.
                case QuestCommand.EVENT:
                    goParam = null;
                    leftSpeaker = rightSpeaker = null;
                    param = null;
                    boolParam = true;
                    transformParam = null;
                    timelineAsset = null;
                    break;

                // MOVE_AVATAR keeps transformParam and boolParam.
                case QuestCommand.MOVE_AVATAR:
                    goParam = null;
                    conditionalHandler = null;
                    leftSpeaker = rightSpeaker = null;
                    param = null;
                    timelineAsset = null;
                    break;

                // These keep goParam, transformParam and boolParam.
                case QuestCommand.MOVE_NPC:
                case QuestCommand.TURN_TOWARDS:
                case QuestCommand.WARP_OBJECT:
                    conditionalHandler = null;
                    leftSpeaker = rightSpeaker = null;
                    param = null;
                    timelineAsset = null;
                    break;
            }
        }
    }
}
