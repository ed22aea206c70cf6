/*
 * Runs registered listeners over a player's mini logs. Listeners added backwards see logs and
 * trials from newest to oldest, the others from oldest to newest, and the backwards group runs
 * first. In each group every listener gets a begin call, then for each log a start callback, its
 * trials and an end callback, and finally an end call. A listener that returns false from a log or
 * trial callback gets no more callbacks of that kind. Processing stops early once no listener
 * wants more logs or trials. Alerts are saved to the progress overview after both groups finish.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player.stats {
public class PlayerDataProcessor {

    /// <summary>
    /// Per-listener flags, indexed like the listener list, that mark which listeners have asked for
    /// no more trials, log starts or log ends.
    /// </summary>
    private bool[] trialListenersDone;
	private bool[] LogListenersDone;
	private bool[] LogEndedListenersDone;

    // Careful not to add wrong type!
    private List<IProcessPlayerData> listenersBackWards = new List<IProcessPlayerData>();

    // Careful not to add wrong type!
    private List<IProcessPlayerData> listenersForwards = new List<IProcessPlayerData>();

    /// <summary>
    /// A listener already in either list is rejected with a warning, so each is called at most once
    /// per run.
    /// </summary>
    public void AddListener(IProcessPlayerData listener, bool backwards = true) {
        if (listenersBackWards.Contains(listener) || listenersForwards.Contains(listener)) {
            Debug.LogWarning("Trying to add already existing data processing listener: " + listener.GetType());
            return;
        }

        if (backwards) {
            // Processed from the latest log backwards
            listenersBackWards.Add(listener);
        }
        else {
            listenersForwards.Add(listener);
        }


    }

    public void RemoveListener(IProcessPlayerData listener) {
        // Attempt remove from both lists
        listenersBackWards.Remove(listener);
        listenersForwards.Remove(listener);
    }

    public void ProcessPlayerData(Player player) {
        // Any exception is logged and ends the run; the steps after it, including remaining end
        // calls and saving alerts, are then skipped.
        try {
            ProcessDataForListeners(player, listenersBackWards, true); // Backwards
            ProcessDataForListeners(player, listenersForwards, false);
            player.Alerts.SerializeTo(player.progressOverview); // Save alerts also
        } catch (Exception e) {
            Debug.LogWarning("Failed to run player data processors!");
            Debug.LogException(e);
        }
    }

    private void ProcessDataForListeners(Player player, List<IProcessPlayerData> listeners, bool backwards) {
        if (listeners.Count <= 0)
            return;

        List<ProtoMiniLog> miniLogs = player.MiniLogs.miniLogs;
	    if (miniLogs != null) {
		    ErrorLog.LogWithoutConsole("Started processing player data for " + player.playerID + ", " + miniLogs.Count + " logs..");
	    }

        // Begin for all
        if (player.progressOverview == null) {
            // The overview is loaded before the begin calls because listeners read and write it.
            player.LoadLocalProgressOverview(true);
        }

        for (int i = 0; i < listeners.Count; i++) {
            listeners[i].OnPlayerDataProcessBegin(player);
        }

        // Each count starts at the number of listeners and drops by one whenever a listener
        // returns false for that kind of callback.
        int checkCountTrials = listeners.Count;
        int checkCountLog = listeners.Count;
        int checkCountLogEnded = listeners.Count;
        // The flag arrays are reused across runs when they are large enough; all entries are
        // reset, so flags from a previous group or run do not carry over.
        InitializeListenersDone(ref trialListenersDone, checkCountTrials);
        InitializeListenersDone(ref LogListenersDone, checkCountLog);
        InitializeListenersDone(ref LogEndedListenersDone, checkCountLogEnded);

        if (miniLogs != null) {
		    // Process all entries
		    if (backwards) {
			    for (int j = miniLogs.Count - 1; j >= 0; j--) {
				    var log = miniLogs[j];

				    checkCountLog = ProcessLog(player, listeners, checkCountLog, log, false, LogListenersDone);

				    // Only the trial and log-start counts decide the early stop; a listener that
				    // still wants end-of-log callbacks does not keep the loop going.
				    if (checkCountTrials <= 0 && checkCountLog <= 0)
					    break; // Break if none of the listeners requested further processing

				    // Trials
				    for (int k = log.trials.Count - 1; k >= 0; k--) {
					    // In this direction the trials within a log also run newest to oldest, and
					    // the inner loop stops as soon as no listener wants trials.
					    checkCountTrials = ProcessTrial(player, listeners, checkCountTrials, log, log.trials[k]);
					    // Break, if no listeners wish to proceed
					    if (checkCountTrials <= 0)
						    break;
				    }

				    // Already processed listeners are skipped
				    checkCountLogEnded = ProcessLog(player, listeners, checkCountLogEnded, log, true, LogEndedListenersDone);
			    }

		    }
		    else {
			    for (int j = 0; j < miniLogs.Count; j++) {
				    var log = miniLogs[j];

				    checkCountLog = ProcessLog(player, listeners, checkCountLog, log, false, LogListenersDone);

				    if (checkCountTrials <= 0 && checkCountLog <= 0)
					    break; // Break if none of the listeners requested further processing

				    // Trials
				    for (int k = 0; k < log.trials.Count; k++) {
					    checkCountTrials = ProcessTrial(player, listeners, checkCountTrials, log, log.trials[k]);
					    // Break, if no listeners wish to proceed
					    if (checkCountTrials <= 0)
						    break;
				    }

				    // Already processed listeners are skipped
				    checkCountLogEnded = ProcessLog(player, listeners, checkCountLogEnded, log, true, LogEndedListenersDone);
			    }
		    }
	    }

        // End for all
        for (int i = 0; i < listeners.Count; i++) {
            listeners[i].OnPlayerDataProcessEnd(player);
        }
    }

    /// <summary>
    /// An array longer than count keeps its extra entries, which are reset but never read for this
    /// group.
    /// </summary>
    private static void InitializeListenersDone(ref bool[] listenersDone, int count) {
        // Create an array of booleans to indicate, whether each listener has finished processing
        if (listenersDone == null || listenersDone.Length < count) {
            listenersDone = new bool[count];
        }

        // And reset all values to false
        for (int i = 0; i < listenersDone.Length; i++) {
            listenersDone[i] = false;
        }
    }

    /// <summary>
    /// The flags array is passed in because log starts and log ends keep separate flags; returns
    /// the updated count of listeners still active.
    /// </summary>
    private int ProcessLog(Player player, List<IProcessPlayerData> listeners, int activeListenersCount, ProtoMiniLog log, bool ended, bool[] LogListenersDone) {
        // Logs
        for (int k = 0; k < listeners.Count; k++) {
            if (LogListenersDone[k] == false) {
                bool wishesMore = false;
                if (ended) {
                    wishesMore = listeners[k].OnPlayerDataEndProcessLog(player, log);
                }
                else {
                    wishesMore = listeners[k].OnPlayerDataProcessLog(player, log);
                }

                // Check if this method flagged us to stop processing more from this
                if (wishesMore == false) {
                    LogListenersDone[k] = true; // This listener wants no more logs
                    activeListenersCount--;
                }
            }
        }

        return activeListenersCount;
    }

    /// <summary>
    /// Uses the trialListenersDone field; a listener that returns false is marked and is not called
    /// again for trials in this run.
    /// </summary>
    private int ProcessTrial(Player player, List<IProcessPlayerData> listeners, int activeListenersCount, ProtoMiniLog log, ProtoMiniLogTrial trial) {
        for (int l = 0; l < listeners.Count; l++) {
            if (trialListenersDone[l] == false) {
                if (listeners[l].OnPlayerDataProcessTrial(player, trial, log) == false) {
                    trialListenersDone[l] = true; // This listener wants no more trials
                    activeListenersCount--;
                }
            }
        }

        return activeListenersCount;
    }

}
}
