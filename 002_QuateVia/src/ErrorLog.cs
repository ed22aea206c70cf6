/*
 * Collects log entries in memory and uploads them as a JSON array to the error server named in
 * LaunchConfig. Entries arrive in two ways. LogHandler filters, drops repeats and schedules
 * uploads, while the static Log methods append directly to the logger Game.Instance returns and
 * never start an upload themselves. The first unsent error starts a coroutine that waits two
 * seconds and then posts the latest 500 entries, and pause or quit posts synchronously. After a
 * post, every stored entry is marked sent, so the same error is not uploaded again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using QuateVia;
using System.Collections;
using System;
using UnityEngine.Networking;
using StackTrace = System.Diagnostics.StackTrace;

/// <summary>
/// Tracks log messages and periodically sends the output to a server.
/// </summary>
public class ErrorLog : MonoBehaviour
{
    public static bool sendInEditor = false;
    public static long currentPlayerID = -1;

    /// <summary>
    /// One stored entry, where stacktrace is filled only for errors and exceptions.
    /// </summary>
    public struct Log
    {
        public string logString;
        public string stacktrace;
        public LogType type;
        public bool sent;
        public DateTime time;
        
        internal JSONObject ToJSON()
        {
            JSONObject logObject = new JSONObject(JSONObject.Type.OBJECT);
            // Errors from an earlier upload are relabelled as warnings in later uploads, so only
            // new errors arrive as errors.
            if (sent && (type == LogType.Error || type == LogType.Exception))
                logObject.AddField("type", LogType.Warning.ToString());
            else
                logObject.AddField("type", type.ToString());

            logObject.AddField("time", time.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            logObject.AddField("log", logString);
            if (stacktrace != null)
                logObject.AddField("trace", stacktrace);
            return logObject;
        }
    }

    private HashSet<string> filterList = new HashSet<string>();
    private List<Log> logs = new List<Log>(200);

    /// <summary>
    /// Set while an error that has not been uploaded is waiting. Its change from false to true is
    /// what schedules the single pending upload.
    /// </summary>
    private bool mustSendToServer;
    private int errorsSentCount = 0;

    public static bool notifyDevelopersOfErrors = false;

    /// <summary>
    /// The request started by the delayed coroutine, kept so that pause or quit can wait for it. It
    /// is null when no request is in flight.
    /// </summary>
    private UnityWebRequestAsyncOperation sendingToServerRightNow = null;

    public void Start()
    {
        // Any message that contains one of these strings, ignoring case, is dropped by Filter.
        filterList.Add("Asynchronous Background loading is only supported in Unity Pro.\nPlease use Application.LoadLevel or Application.LoadLevelAdditive instead.");
        filterList.Add("Failed to get preparsed data.");
        filterList.Add("Failed to get device caps");
        filterList.Add("The loaded level has a different lightmaps mode than the current one.");
    }

    public void LogHandler(string logString, string stacktrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Warning)
        {
            if (Filter(logString))
                return;
        }

        // A repeat of the previous entry's text is dropped whatever its type, so an error logged
        // every frame is stored once.
        if (logs.Count > 0 && logs[logs.Count-1].logString == logString)
    		return;

        //if we're trying to log something where the game has either exited or no longer exists, we just ignore it.
        if (Game.Exited || this == null)
            return;

        Log log = new Log();
        log.logString = logString;

        if (type == LogType.Error || type == LogType.Exception)
        {
            // A supplied trace is kept, but an empty or one-character trace is replaced by one
            // captured here.
            if (stacktrace == null || stacktrace.Length <= 1)
                stacktrace = new StackTrace(4, true).ToString(); //start trace at the caller that called this function (skipping LogHandler) - that's the person who wants us to log
            log.stacktrace = stacktrace;
        }

        log.type = type;
        log.time = DateTime.Now;

        logs.Add(log);

        if (type == LogType.Error || type == LogType.Exception)
        {
            // The new entry is not yet marked sent, so it cannot match itself. Only an identical
            // message and trace from an earlier upload suppress a new one.
            if (!HasBeenSent(logString, stacktrace))
            {
                if (!mustSendToServer) //first log
                {
                    // StartCoroutine runs inside a callback queued with Loom.QueueOnMainThread
                    // rather than directly in the handler.
                    Loom.QueueOnMainThread(() => 
                    {
                        StartCoroutine(SendErrorsAfterWait(2));
                    });
                }
                mustSendToServer = true;
            }
        }
    }
    
    /// <summary>
    /// A null message passes through and blank text is dropped. Otherwise, any case-insensitive
    /// substring match with filterList drops the message.
    /// </summary>
    private bool Filter(string logString)
    {
        if (logString == null)
            return false;

        logString = logString.Trim();
        if (logString.Length == 0)
            return true;

        foreach (string filterString in filterList)
        {
            if (logString.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
                return true;
        }

        return false;
    }

    private bool HasBeenSent(string logString, string stacktrace)
    {
        for (int i = 0; i < logs.Count; i++)
        {
            Log log = logs[i];
            if (log.sent && log.logString == logString && log.stacktrace == stacktrace)
                return true;
        }
        return false;
    }

    public static void LogError(string message)
    {
        LogActual(message, LogType.Error);
    }

    /// <summary>
    /// In the editor the message goes to the Unity console instead of straight into the stored
    /// list.
    /// </summary>
    public static void LogInfo(string message) {
        if (Application.isEditor) {
            UnityEngine.Debug.Log(message);
        } else {
            LogActual(message, LogType.Log);
        }
    }

    public static void LogWithoutConsole(string message, UnityEngine.Object context)
    {
        LogActual(message, LogType.Log);
    }
    public static void LogWithoutConsole(string message)
    {
        LogActual(message, LogType.Log);
    }
    /// <summary>
    /// Uses string.Format, so the placeholders must match args or a FormatException is thrown.
    /// </summary>
    public static void LogWithoutConsole(string message, params object[] args)
    {
        LogActual(string.Format(message, args), LogType.Log);
    }

    /// <summary>
    /// Skips filtering, the repeat check and the upload trigger. These entries are included
    /// whenever an error next causes an upload, and nothing is stored after the game exits.
    /// </summary>
    private static void LogActual(string message, LogType type = LogType.Log)
    {
        //if game is exited, we don't need a logger anymore
        if (Game.Exited || Game.Instance == null)
            return;

        Log log = new Log();
        log.logString = message;
        log.type = type;
        log.time = DateTime.Now;
        Game.Instance.GetErrorLogger().logs.Add(log);
    }

    public string GetErrorLog(int limitToLastCount)
    {
        // Adds the player ID as an entry first, so it appears in this output when this component
        // is the logger Game.Instance returns.
        LogActual("Current player: " + currentPlayerID);
        JSONObject logArray = new JSONObject(JSONObject.Type.ARRAY);
        int start = 0;
        // Zero or less means all entries. With 700 entries and a limit of 500, output starts at
        // index 200.
        if (limitToLastCount > 0)
        {
            start = Math.Max(0, logs.Count - limitToLastCount);
        }
        for (int i = start; i < logs.Count; i++)
        {
            Log log = logs[i];
            logArray.Add(log.ToJSON());
        }
        return logArray.ToString(true);
    }

    public void OnApplicationQuit()
    {
        SendErrorsWithoutWaiting();
    }

    public void OnApplicationPause()
    {
        SendErrorsWithoutWaiting();
    }

    /// <summary>
    /// Pause and quit may not get another frame, so this blocks the calling thread and polls every
    /// millisecond until its own request finishes. It then waits up to ten seconds for a request
    /// the coroutine already started, and stops waiting at once if the game exits.
    /// </summary>
    private void SendErrorsWithoutWaiting()
    {
        UnityWebRequestAsyncOperation www = SendErrors(LaunchConfig.Instance);
        if (www != null)
        {
            while (!www.isDone)
            {
                if (Game.Exited) return;
                Thread.Sleep(1);
            }
            www.webRequest.Dispose();
            UnityEngine.Debug.Log("Error log sent");
        }

        if (sendingToServerRightNow != null)
        {
            UnityEngine.Debug.Log("Waiting for error log to be sent");
            float timeoutTime = Time.realtimeSinceStartup + 10;
            while (sendingToServerRightNow != null && !sendingToServerRightNow.isDone && Time.realtimeSinceStartup < timeoutTime)
            {
                if (Game.Exited) return;
                Thread.Sleep(1);
            }
        }
    }

    private IEnumerator SendErrorsAfterWait(float timeToWait)
    {
        // Uses real time since startup, so the wait is unaffected by Time.timeScale.
        float timeoutTime = Time.realtimeSinceStartup + timeToWait;
        while (Time.realtimeSinceStartup < timeoutTime)
        {
            yield return null;
        }
        UnityWebRequestAsyncOperation www = SendErrors(LaunchConfig.Instance);
        sendingToServerRightNow = www;
        // Waits for the request to finish, or for one frame if SendErrors returned null.
        yield return www;
        if (www != null)
            www.webRequest.Dispose();
        sendingToServerRightNow = null;
    }
    
    private UnityWebRequestAsyncOperation SendErrors(LaunchConfig launchConfig)
    {
        if (mustSendToServer)
        {
            // Cleared before posting, so an error logged during this upload schedules a fresh one.
            mustSendToServer = false;
            errorsSentCount++;

            // Built before entries are marked sent, so this upload keeps their original types.
            string log = GetErrorLog(500);

            //set them as being sent so the regular Debug.LogError/Exception doesn't get repeated
            for (int i=0; i<logs.Count; i++)
            {
                Log logPart = logs[i];
                logPart.sent = true;
                logs[i] = logPart;
            }

            // Entries are already marked sent at this point, so in the editor without sendInEditor
            // they also drop out of future uploads.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                //we still want to generate logs, but no sense sending it to the server
                if (!sendInEditor) return null;
            }

            // The log travels as UTF-8 binary form data, and version carries the build date as
            // Unix milliseconds.
            WWWForm errorForm = new WWWForm();
            errorForm.AddBinaryData("log", System.Text.Encoding.UTF8.GetBytes(log));
            errorForm.AddField("version", VersionInfo.Instance.buildDate.UnixTimeStampMilliSeconds().ToString());
            errorForm.AddField("game", launchConfig.GameName + "/" + (int)LaunchConfig.Instance.gameID);
            if (notifyDevelopersOfErrors)
                errorForm.AddField("notifyDevelopersOfErrors", "true");
            errorForm.AddField("device", SystemInfo.operatingSystem + "/" + SystemInfo.deviceType + "/" + SystemInfo.deviceModel);
            
            return UnityWebRequest.Post(launchConfig.ErrorServerSettings.ServerURL, errorForm).SendWebRequest();
        }
        return null;
    }
}
