/*
 * Research tool driven by Update, one step per frame while the game server is idle. Analyse queues
 * research player IDs; each frame then loads or creates local profiles, sends stale ones to the
 * server in batches and queues players with server data for a full state download. RunLogs queues
 * every local player ID and analyses one per frame through the stats provider. When none are left,
 * it writes the collected values as 101-bin histogram text files.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using QuateVia;
using System.Linq;
using QuateVia.player;
using QuateVia.connection;
using QuateVia.game;
using System.IO;
using QuateVia.player.alerts;

public class AnalyseMinilogs : MonoBehaviour {
    public UnityEngine.UI.Text label;
    public UnityEngine.UI.Text label2;
    Queue<long> PlayerIDsToUpdate = new Queue<long>();
    List<Player> players = new List<Player>();
    Queue<Player> playersToUpdate = new Queue<Player>();

    public void Update() {
        if (GameServer.Instance.IsProcessing) return;
        if (PlayerIDsToUpdate.Count > 0) {
            // Profiles fetched within the last two days skip a new profile request. If the server
            // stamp matches the loaded one, the player is ready. If the server has newer data, the
            // player is queued for download. If the server has no data, the player is skipped.
            var minLastLogin = DateTime.UtcNow - new TimeSpan(2, 0, 0, 0);
            var tempList = new List<Player>();
            while (PlayerIDsToUpdate.Count > 0) {
                var id = PlayerIDsToUpdate.Dequeue();
                var p = PlayerHandler.LoadPlayer(id);
                if (p == null) {
                    // An unknown ID gets a new profile saved to disk, and that profile then joins
                    // the batch.
                    p = new Player(id);
                    PlayerHandler.SavePlayerToDisk(p);
                } else {
                    if (p.ProfileLoadedFromServerTimeStamp > minLastLogin) {
                        if (p.CurrentKnownServerDataTimeStamp == p.LoadedServerDataTimeStamp) {
                            players.Add(p);
                            continue;
                        }
                        if (!p.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess()) {
                            playersToUpdate.Enqueue(p);
                            continue;
                        } else {
                            Debug.Log("No data on server for player");
                            continue;
                        }
                    }
                }
                tempList.Add(p);
                // Stops after 41 players, and the remaining IDs wait for later frames.
                if (tempList.Count > 40) {
                    label.text = "profiles left: " + PlayerIDsToUpdate.Count;
                    break;
                }

            }
            UpdatePlayerData(tempList);
        } else if (playersToUpdate.Count > 0) {
            label.text = "players left: " + playersToUpdate.Count;
            var player = playersToUpdate.Dequeue();
            Debug.Log("Updating player data " + player.playerID);
            // The download is asynchronous, and the player goes into the list without waiting for
            // the callback.
            PlayerHandler.LoadGameStateFromServer(player, null, (res) => {
                Debug.Log("Loaded player data from server" + player.playerID);
            });
            players.Add(player);
        }

        if (playerIDsToAnalyse != null) {
            if (playerIDsToAnalyse.Count > 0) {
                label2.text = "players left: " + playerIDsToAnalyse.Count;
                var id = playerIDsToAnalyse[playerIDsToAnalyse.Count - 1];
                playerIDsToAnalyse.RemoveAt(playerIDsToAnalyse.Count - 1);
                var player = PlayerHandler.LoadPlayer(id);
                if (player != null) {
                    player.LoadLocalProgressOverview(true);
                    // Only players whose total level time is above 1200 are passed to the stats
                    // provider.
                    if (player.progressOverview.totalLevelTime > 1200) {
                        GameSettings.PlayerStatsProvider.UpdatePlayerStatsIfRequired(player, (success) => {
                            if (success) {
                                Debug.Log("Analysed " + id);
                            }
                        }, true);
                    }
                }
            }
            if (playerIDsToAnalyse.Count == 0) {
                label2.text = "writing";
                // Each key in BaseWordAlertProcessor.stats produces one file named after it.
                // Values are scaled by 100 and truncated into bins 0 to 100, so 0.374 lands in bin
                // 37. Values must stay within that range to fit the list.
                foreach (var player in BaseWordAlertProcessor.stats) {
                    var result = new List<int>();
                    for (var i = 0; i <= 100; ++i) {
                        result.Add(0);
                    }
                    Debug.Log(player.Key);
                    foreach (var item in player.Value) {
                        var scaled = (int)(item.Value *100);
                        result[scaled] += 1;
                    }
                  
                    using (var w = new StreamWriter(File.Create("c:/temp/" + player.Key +".txt"))) {
                        for (var i = 0; i <= 100; ++i) {
                            w.WriteLine(i + "," + result[i]);
                        }
                    }
                }
            }
        }
    }

    public void Analyse() {
        Application.runInBackground = true;

        // Only a result of OK queues IDs; any other result is just logged.
        GameServer.Instance.getPlayerIDsResearch((result, ids, _) => {
            if (result == GraphoStatusCode.OK) {
                Debug.Log("Got ids: " + ids.Count);
                foreach (long item in ids) {
                    PlayerIDsToUpdate.Enqueue(item);
                }
            } else {
                Debug.Log("Error loading playerids");
            }
        }, null);

    }

    void UpdatePlayerData(List<Player> playerBatch) {
        // The request is asynchronous, and the callback queues for download each returned player
        // whose server stamp shows stored data.
        GameServer.Instance.UpdatePlayerProfiles(playerBatch, (result, players) => {
            foreach (var player in players) {
                if (!player.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess()) {
                    playersToUpdate.Enqueue(player);
                }
            }
        });
        playerBatch.Clear();
    }



    IList<long> playerIDsToAnalyse;

    public void RunLogs() {
        Application.runInBackground = true;
        // Raising the log filter to Error hides the per-player Debug.Log lines during the run.
        Debug.unityLogger.filterLogType = LogType.Error;
        playerIDsToAnalyse = PlayerHandler.GetAllPlayerIDs(false);
        // Starts an empty stats dictionary, mapping string keys to maps of long to float, which
        // the per-player analysis fills for the histogram step.
        BaseWordAlertProcessor.stats = new Dictionary<string, Dictionary<long, float>>();
    }
}
