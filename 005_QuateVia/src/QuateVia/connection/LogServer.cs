/*
 * Uploads a player's unsynched log files to the log server and downloads logs from it. Other code
 * reaches a single static instance through Instance and the static flags. CreateNewInstance shuts
 * down any earlier instance, stores the launch config and server settings, then registers the new
 * one with GraphoServerConnection. Upload and download both first check that the current player
 * token grants rights for the player. If it does not, they ask GameServer for a token and re-enter
 * themselves from its callback, so the transfer branch runs only after a token passes that check.
 * Failures reach the caller's callback queued onto the main thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using SystemInfo = UnityEngine.SystemInfo;
using QuateVia.user;
using QuateVia.game;
using QuateVia.player;
using QuateVia.files;

namespace QuateVia.connection
{
    public class LogServer : GraphoServerConnection.ILogServer
    {
        /// <summary>
        /// The only live instance. It is null before CreateNewInstance and after ShutDown, and that
        /// is what hasInstance, ConnectionAvailable and InstanceProcessing test.
        /// </summary>
        private static LogServer connection;
        public static LogServer Instance
        {
            get { return connection; }
        }

        public static bool hasInstance
        {
            get
            {
                return connection != null;
            }
        }

        public static bool ConnectionAvailable
        {
            get { return (connection != null && connection.ServerConnectionAvailable); }
        }

        /// <summary>
        /// Both folder names are passed to the base upload call, and downloads are saved into the
        /// synched folder through DataStorage.
        /// </summary>
        private string unsynchedFolder = "logs_unsynched";
        private string synchedFolder = "logs_synched";

        /// <summary>
        /// 200 * 1024 = 204800 bytes, passed to the streaming upload as its last argument.
        /// </summary>
        private const int LOG_BATCH_BYTES = 200 * 1024; // 200 kB per streaming file batch

        protected override int ProtocolVersion { get { return 2; } }
        private const string settingsFileName = "LogSettings.ini";

        public static void CreateNewInstance(LaunchConfig config)
        {
            // The old instance is shut down and waited on before the static slot is overwritten,
            // so its pending work is not left running beside the new one.
            if (connection != null)
            {
                connection.ShutDownAndWaitToFinish();
            }
            Debug.Log("Creating log server instance to " + config.LogServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new LogServer();
            connection.config = config;

            connection.serverSettings = config.LogServerSettings;

            // Registration comes last, after config and serverSettings are set, so the connection
            // is registered fully configured.
            GraphoServerConnection.SetupConnection(connection);
        }

        /// <summary>
        /// Returns true only when a send was queued: the player must be registered and have
        /// unsynched logs, with session logs counted only if includeSessionLogs is set. Otherwise
        /// nothing is queued and the callback is never called.
        /// </summary>
        public bool SendPlayerLogs(User user, Player player, bool includeSessionLogs, GraphoServerConnection.SendLogsCallback callback)
        {
            if (player.IsRegistered && player.HasUnSynchedLogs(includeSessionLogs))
            {
                QueueNetworkCall(() => { SendLogs(user, player, callback, includeSessionLogs); }, 10);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SendLogs(User user, Player player, GraphoServerConnection.SendLogsCallback callback, bool includeSessionLogs)
        {
            // Easier to handle track access loss as any other error,
            // so pass logs to a callback which allows handling that situation.
            GameServer.GetPlayerTokenCallback getPlayerTokenCallback = (result, callbackUser) => {
                if (result == GraphoStatusCode.SUCCESS)
                {
                    if (!user.playerToken.HasRightsForPlayer(player.playerID))
                    {
                        // Stops here without asking again, so a token that still lacks rights
                        // cannot loop back into another token request.
                        Debug.LogError("Trying to send logs for player " + player.playerID + " but token doesn't have rights for it");
                        if (callback != null)
                        {
                            Loom.QueueOnMainThread(() => {
                                callback(result, callbackUser, player);
                            });
                        }
                        return;
                    }
                    else
                    {
                        SendLogs(callbackUser, player, callback, includeSessionLogs);
                    }
                }
                else
                {
                    Debug.Log("Couldn't get player token to send logs of player " + player.playerID + ": " + result);
                    if (callback != null)
                    {
                        Loom.QueueOnMainThread(() => {
                            callback(result, callbackUser, player);
                        });
                    }
                }
            };

            // A missing token, or one without rights for this player, goes through GameServer
            // first, and the callback above continues the send.
            if (user.playerToken == null || !user.playerToken.HasRightsForPlayer(player.playerID))
            {
                GameServer.Instance.GetPlayerToken(user, getPlayerTokenCallback);
            }
            else
            {

                // A HashSet drops repeated FileInfo references. A null or empty local list still
                // goes on to the streaming call as an empty set.
                HashSet<System.IO.FileInfo> logFiles = new HashSet<FileInfo>();
                System.IO.FileInfo[] localLogFiles = player.GetLocalLogFiles(includeSessionLogs);
                if (localLogFiles != null && localLogFiles.Length > 0)
                {
                    foreach (var file in localLogFiles)
                    {
                        logFiles.Add(file);
                    }
                }
                SendLogs(GraphoServerCommands.StreamPlayerLogs, logFiles, (result, u, p) =>
                {
                    // Access or token-name errors restart the whole SendLogs, going back through
                    // the token check. Any other result, success included, goes straight to the
                    // callback.
                    if (result == GraphoStatusCode.NO_ACCESS || result == GraphoStatusCode.TOKEN_NAME_WRONG)
                    {
                        user.playerToken = null;
                        SendLogs(user, player, callback, includeSessionLogs);
                    }
                    else if (callback != null)
                    {
                        callback(result, u, p);
                    }
                }, player, unsynchedFolder, synchedFolder,
                      false, UserHandler.Instance.CurrentUser, user.playerToken, LOG_BATCH_BYTES);
            }
        }

        public static bool InstanceProcessing
        {
            get { return connection != null && connection.IsProcessing; }
        }

        public override void ShutDown()
        {
            // Only clears the static slot, so hasInstance, ConnectionAvailable and
            // InstanceProcessing turn false.
            connection = null;
        }

        public override void GetLogs(Player player, string cursor, GraphoServerConnection.ILogServer.GetLogsCallback callback, BoolDelegate logDownloadUpdate = null)
        {
            // Skips the download when nothing newer is on the server. Ticks > 0 keeps an unset
            // server time from counting: with both times at zero ticks, the download still runs.
            if ((player.LatestDownloadedLog >= player.LatestLogOnServer))
            {
                if (player.LatestLogOnServer.Ticks > 0)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        callback(GraphoStatusCode.NO_NEW_DATA, player, null);
                    });
                    return;
                }
            }

            // GetLogs takes no user argument, so the current user's token is the one checked and
            // refreshed.
            User user = UserHandler.Instance.CurrentUser;

            // Easier to handle track access loss as any other error,
            // so pass logs to a callback which allows handling that situation.
            GameServer.GetPlayerTokenCallback getPlayerTokenCallback = (result, callbackUser) => {
                if (result == GraphoStatusCode.SUCCESS)
                {
                    if (!user.playerToken.HasRightsForPlayer(player.playerID))
                    {
                        // As in SendLogs, a token without rights ends the call instead of
                        // requesting again.
                        Debug.LogError("Trying to send logs for player " + player.playerID + " but token doesn't have rights for it");
                        if (callback != null)
                        {
                            Loom.QueueOnMainThread(() => {
                                callback(result, player, null);
                            });
                        }
                        return;
                    }
                    else
                    {
                        GetLogs(player, cursor, callback, logDownloadUpdate);
                    }
                }
                else
                {
                    Debug.Log("Couldn't get player token to send logs of player " + player.playerID + ": " + result);
                    if (callback != null)
                    {
                        Loom.QueueOnMainThread(() => {
                            callback(result, player, null);
                        });
                    }
                }
            };

            if (user.playerToken == null || !user.playerToken.HasRightsForPlayer(player.playerID))
            {
                GameServer.Instance.GetPlayerToken(user, getPlayerTokenCallback);
            }
            else
            {
                // Passes 400 as the cleanup amount, no batches downloaded yet and at most 100
                // batches to the shared download routine, saving into the player's synched folder.
                int initialCleanupAmountSeconds = 400;
                DirectoryInfo downloadDir = DataStorage.Instance.GetPlayerGameDir(player.playerID, synchedFolder);
                var downloadedFiles = new List<FileInfo>();
                GetLogsInternal(player, downloadedFiles, cursor, callback, logDownloadUpdate, initialCleanupAmountSeconds,
                    GraphoServerCommands.GetPlayerLogs, false, downloadDir, UserHandler.Instance.CurrentUser.playerToken, batchesDownloaded: 0, maxBatchesToDownload: 100);
            }
        }


        /// <summary>
        /// Unlike GetLogs, this takes the target directory and token from the caller and skips both
        /// the up-to-date check and the token refresh. It passes int.MaxValue as logAmount instead
        /// of 100, and a null playerToken is passed on as is.
        /// </summary>
        public void GetLogsResearch(Player player, DirectoryInfo downloadDir, string cursor, GraphoServerConnection.ILogServer.GetLogsCallback callback, BoolDelegate logDownloadUpdate = null, User.PlayerToken playerToken = null)
        {
            int initialCleanupAmountSeconds = 400;
            var downloadedFiles = new List<FileInfo>();
            GetLogsInternal(player, downloadedFiles, cursor, callback, logDownloadUpdate, initialCleanupAmountSeconds,
                GraphoServerCommands.GetPlayerLogs, false, downloadDir, playerToken, batchesDownloaded: 0, maxBatchesToDownload: int.MaxValue);
        }
    }
}
