/*
 * Fans every Unity log message out to a list of registered callbacks, each added at most once. The
 * static constructor subscribes to Application.logMessageReceivedThreaded on first use, so
 * callbacks run on whichever thread did the logging.
 */
using UnityEngine;
using System.Collections.Generic;

public static class LogCallbackHandler
{
    private static readonly List<Application.LogCallback> callbacks;

    static LogCallbackHandler()
    {
        callbacks = new List<Application.LogCallback>();
        Application.logMessageReceivedThreaded += HandleLog;
    }
    
    public static void RegisterLogCallback(Application.LogCallback logCallback)
    {
        if(!callbacks.Contains(logCallback))
        {
            callbacks.Add(logCallback);
        }
    }

    public static bool UnregisterLogCallback(Application.LogCallback logCallback)
    {
        return callbacks.Remove(logCallback);
    }

    private static void HandleLog(string condition, string stackTrace, LogType type)
    {
        for(int i = 0; i < callbacks.Count; ++i)
        {
            callbacks[i](condition, stackTrace, type);
        }
    }
}
