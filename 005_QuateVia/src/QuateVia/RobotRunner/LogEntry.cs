/*
 * Holds one captured log message with its kind, time and stack trace, and LogType numbers the
 * kinds.
 */
using System;

namespace QuateVia.RobotRunner
{
    [Serializable]
    public struct LogEntry
    {
        public LogType type;
        public DateTime timeStamp;
        public string message;
        public string stackTrace;
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }
}
