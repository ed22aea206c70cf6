// Stand-in for Unity's UnityEngine.Debug and LogType: prints to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// This is fixed at true here, whereas Unity gives false in release player builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            // Unlike Write, this ignores unityLogger.logEnabled, which Unity honours for
            // exceptions too.
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, context); }

        /// <summary>
        /// These draw nothing here, whereas Unity draws the line in the Scene view; Break likewise
        /// does nothing, where Unity pauses the Editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void Break() { }

        public static ILogger unityLogger { get; } = new Logger();

        static void Write(LogType type, object message, Object context)
        {
            // filterLogType is never checked here, whereas Unity's logger drops messages below it.
            if (!unityLogger.logEnabled) return;
            string text = message == null ? "Null" : message is string s ? s : message.ToString();
            Application.RaiseLog(text, null, type);
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(object message);
        void Log(LogType logType, object message);
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(object message) => Debug.Log(message);
        public void Log(LogType logType, object message)
        {
            switch (logType)
            {
                case LogType.Warning: Debug.LogWarning(message); break;
                case LogType.Error: case LogType.Exception: case LogType.Assert: Debug.LogError(message); break;
                default: Debug.Log(message); break;
            }
        }
    }
}
