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
        lock(callbacks)
        {
            if(!callbacks.Contains(logCallback))
            {
                callbacks.Add(logCallback);
            }
        }
    }

    public static bool UnregisterLogCallback(Application.LogCallback logCallback)
    {
        lock(callbacks)
        {
            return callbacks.Remove(logCallback);
        }
    }

    private static void HandleLog(string condition, string stackTrace, LogType type)
    {
        Application.LogCallback[] snapshot;
        lock(callbacks)
        {
            snapshot = callbacks.ToArray();
        }
        for(int i = 0; i < snapshot.Length; ++i)
        {
            snapshot[i](condition, stackTrace, type);
        }
    }
}
