/*
 * Tracks the selected learner profile and moves profile data between player folders on disk, an
 * in-memory cache and the game and log servers. Profiles are read from "<id>.player" files into a
 * weak-reference cache, written back by SavePlayerToDisk, and listed by scanning the player
 * folders, where broken folders are renamed aside to backup names. Negative IDs mark profiles kept
 * only on this device, and registration swaps them for server IDs and moves them into the user's
 * player groups. Every server request in this class goes through a server's network queue, and
 * results come back through callbacks, several of them posted to the main thread with Loom.
 * Changing the current player resets the session play times and raises PlayerChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using QuateVia.user;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levelselector.map;
using QuateVia.files;
using QuateVia.adaptation;
using QuateVia.playerselector;
using QuateVia.ui.menus;
using QuateVia.stringutils;

using UnityEngine;
using System.Linq;
using static QuateVia.connection.GameServer;

namespace QuateVia.player
{
    /// <summary>
    /// All state here is static, so the current player, the test player and the profile cache are
    /// shared by every caller in the process.
    /// </summary>
    public class PlayerHandler
    {
        /// <summary>
        /// ID 0 belongs to the test player: IsPlayerSelected ignores it, SavePlayerToDisk never
        /// writes a file under it, and GetAllPlayerIDs treats a folder name that parses to 0 as
        /// invalid.
        /// </summary>
        public const int TEST_PLAYER_ID = 0;

        /// <summary>
        /// On success it receives true and the research code that passed validation; on cancel or
        /// rejection it receives false and a null code.
        /// </summary>
        public delegate void LocalCodeValidationResult(bool result, Player player, string newResearchCode);
        
        /// <summary>
        /// Holds weak references, so a cached profile can still be collected once nothing else uses
        /// it; LoadPlayer drops entries whose target has been collected and reads the file again.
        /// </summary>
        private static Dictionary<long, WeakReference> loadedPlayers = new Dictionary<long, WeakReference>();

        private static Player _currentPlayer = null;
        public static Player CurrentPlayer
        {
            get { return _currentPlayer; }
            set
            {
                // Assigning the player that is already current does nothing, so it creates no new
                // session times and raises no event.
                if (value != _currentPlayer)
                {
                    _currentPlayer = value;
                    ErrorLog.currentPlayerID = value.playerID;
                    // Analytics setup is posted to the main thread because it reads Unity time and
                    // PlayerPrefs, and the setter may run elsewhere.
                    Loom.QueueOnMainThread(() => SetAnalyticsPlayer(value));
                    // The field is assigned first so OnPlayerChanged creates session times for the
                    // new player and event handlers already see it as CurrentPlayer.
                    OnPlayerChanged();
                }
            }
        }

        public delegate void SendPlayerDataCallback(Player player);

        /// <summary>
        /// Starts the analytics time interval for the given player and writes the firstInstall key
        /// into PlayerPrefs the first time any player is set.
        /// </summary>
        public static void SetAnalyticsPlayer(Player player)
        {
            CurrentPlayerAnalyticsStartTime = Time.realtimeSinceStartup;

            //checks to see if the firstInstall event has only been reported once.

            string key = "firstInstall";
            // The key is written only while it is missing, so after the first player is set on a
            // device it stays at 1 and is never written again.
            if (!PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.SetInt(key, 1);
            }
        }

        /// <summary>
        /// Measures the time since the interval started and restarts the interval from now, so
        /// consecutive reports never count the same seconds twice.
        /// </summary>
        public static void ReportAnalyticsGameTime()
        {
            float elapsedSeconds = Time.realtimeSinceStartup - CurrentPlayerAnalyticsStartTime;

            // Set new timestampt for beginning of next interval
            CurrentPlayerAnalyticsStartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Null while no player is selected; OnPlayerChanged replaces it with a fresh instance each
        /// time a player becomes current.
        /// </summary>
        public static SessionPlayTimes CurrentPlayerSessionTimes
        {
            get { return _currentPlayerSessionTimes; }
        }

        public static void SetTestPlayer()
        {
            CurrentPlayer = GetTestPlayer();
        }

        private static Player testPlayer = null;
        /// <summary>
        /// Built lazily once and then reused for the rest of the run, so any change made to it
        /// lasts until the app exits; it is read-only and excluded from analysis.
        /// </summary>
        public static Player GetTestPlayer()
        {
            if (testPlayer == null)
            {
                testPlayer = new Player(TEST_PLAYER_ID);
                testPlayer.playerName = "test";
                testPlayer.readOnly = true;
                testPlayer.excludedFromAnalysis = true;
            }
            return testPlayer;
        }

        private static SessionPlayTimes _currentPlayerSessionTimes = null;
        public static DefaultDelegate PlayerChangedEvent;
        public static PlayerDeletedListener PlayerDeletedEvent;
        /// <summary>
        /// Value of Time.realtimeSinceStartup when the current analytics interval began; set by
        /// SetAnalyticsPlayer and reset by ReportAnalyticsGameTime.
        /// </summary>
        public static float CurrentPlayerAnalyticsStartTime;

        /// <summary>
        /// Does nothing when no player is selected. Otherwise it closes the analytics interval,
        /// saves pending data to disk, clears the current player, tells listeners and the map
        /// screen, and only then sends the departing player's data.
        /// </summary>
        public static void ExitPlayer()
        {
            if (_currentPlayer == null)
                return;
            ReportAnalyticsGameTime();
            // Saving happens before the player is cleared and before the upload, so the data sent
            // to the server includes everything played up to this moment.
            PlayerDataSaver.Instance.SaveToDisk();
            Player playerToSendToServer = _currentPlayer;
            if (_currentPlayer != null)
            {
                _currentPlayer = null;
            }
            OnPlayerChanged();
            MapScreen.PlayerChanged();
            // Uses the reference captured before the field was cleared; the field is null by now.
            SendPlayerDataToServer(playerToSendToServer);
        }

        /// <summary>
        /// Sends only for a real, registered player of an online user while servers are enabled.
        /// Game state goes out only when the game server is reachable, and logs are sent separately
        /// when log sending is enabled and the log server is reachable.
        /// </summary>
        public static void SendPlayerDataToServer(Player player)
        {
            if (player != null && !player.IsTestPlayer && UserHandler.Instance.CurrentUser != null 
                && !UserHandler.Instance.CurrentUser.isLocal && player.IsRegistered && QuateVia.game.GameSettings.onlineSettings.useServers)
            {
                bool closeSession = false;
                if (GameServer.ConnectionAvailable)
                {
                    SendPlayerData(player, false, null);
                }
                if (GameSettings.logging.sendLogs && LogServer.ConnectionAvailable && !UserHandler.Instance.CurrentUser.isLocal)
                {
                    LogServer.Instance.QueueNetworkCall(() =>
                    {
                        // Worked out inside the queued call, so it reflects whether the log
                        // session is still active when the call actually runs, not when it was
                        // queued.
                        closeSession = !GameLogger.instance.IsSessionActive();
                        LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, null, closeSession);
                    }, GraphoConstants.LOW_PRIORITY_TIMEOUT_SECONDS);
                }
            }
        }

        /// <summary>
        /// Returns without calling the callback when there is no user or the user is local.
        /// Otherwise it queues one call that uploads the game state, with PlayerGameStateUpdated
        /// handling the reply, and then the minilogs.
        /// </summary>
        public static void SendPlayerData(Player player, bool forceUpdate = false, SendPlayerDataCallback callback = null)
        {
            if (UserHandler.Instance.CurrentUser == null || UserHandler.Instance.CurrentUser.isLocal)
                return;

            GameServer.Instance.QueueNetworkCall(() =>
            {
                try
                {
                    GameServer.Instance.SetGameState(player, new SetGameStateCallback(PlayerGameStateUpdated), forceUpdate);
                    GameServer.Instance.SendMinilogs(player, (result, user, sentPlayer) => { });
                    // The callback is invoked on both the success and the exception path, so once
                    // the queued call runs the caller always hears back exactly once.
                    if (callback != null)
                        callback.Invoke(player);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (callback != null)
                        callback.Invoke(player);
                }
            }, GraphoConstants.SAVE_TIMEOUT_SECONDS);


        }

        /// <summary>
        /// Handles the server's reply to a game state upload; only STATE_CONFLICT causes further
        /// work, other results are only logged. The conflict goes to whichever side has more
        /// GraphoPoints.
        /// </summary>
        private static void PlayerGameStateUpdated(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp,
                                                    long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            Debug.Log("Set game state " + player.playerID + " result: " + result);

            if (result == GraphoStatusCode.STATE_CONFLICT)
            {
                // A tie counts as a local win: local 120 vs server 100 pushes local data again
                // with the force flag, while local 80 vs server 100 falls through and downloads
                // the server state.
                if (localGraphoPoints >= serverGraphopoints)
                {
                    Debug.Log("Local data is better, send it to server.");
                    player.LoadLocalData();
                    // If the reloaded local progress is empty there is nothing worth forcing onto
                    // the server, so it falls through to the download instead.
                    if (!player.progress.isEmpty())
                    {
                        GameServer.Instance.QueueNetworkCall(() =>
                        {
                            GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, true);
                        }, GraphoConstants.SAVE_TIMEOUT_SECONDS);
                        return;
                    }
                }

                Debug.Log("Server data is better, load it from server.");
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.GetGameState(player, (GraphoStatusCode gameStateResult, Player updatedPlayer) =>
                    {
                    });
                }, GraphoConstants.SAVE_TIMEOUT_SECONDS);
                // Blocks until the queued calls, including the download, have finished, so the
                // check below runs after the newer server data is in place.
                GameServer.Instance.WaitUntilAllCallsFinish();

                // Only the current player in a running game, outside the player selector, is sent
                // back to the selector to start over with the downloaded data; other players just
                // get the new data.
                if (Application.isPlaying && PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.playerID == player.playerID
                    && Game.Instance.CurrentSceneName != SceneName.PlayerSelector)
                {
                    Debug.Log("We've found out that there's newer data for this player on the server, we're quitting and letting the player start over");

                    PlayerSelector.StartPlayerSelector();
                }
            }
        }

        /// <summary>
        /// Gives each newly selected player fresh session play times and clears them when no player
        /// is selected, then raises PlayerChangedEvent.
        /// </summary>
        static void OnPlayerChanged()
        {
            if (_currentPlayer != null)
                _currentPlayerSessionTimes = new SessionPlayTimes();
            else
                _currentPlayerSessionTimes = null;
            if (PlayerChangedEvent != null)
                PlayerChangedEvent.Invoke();
        }

        public static bool IsPlayerSelected
        {
            get
            {
                // The test player counts as a selection only for IsTestPlayerSelected, never here.
                return _currentPlayer != null && _currentPlayer.playerID != TEST_PLAYER_ID;
            }
        }

        public static bool IsTestPlayerSelected
        {
            get
            {
                return _currentPlayer != null && _currentPlayer.playerID == TEST_PLAYER_ID;
            }
        }

        /// <summary>
        /// Returns null when the players folder is missing, otherwise a list that may be empty.
        /// Folders that cannot be used are renamed to backup names while scanning, so a later scan
        /// skips them instead of failing on them again.
        /// </summary>
        public static IList<long> GetAllPlayerIDs(bool Onlylocal)
        {
            DirectoryInfo playersDir = DataStorage.Instance.GetPlayersDir();
            if (playersDir == null || !playersDir.Exists)
                return null;
            DirectoryInfo[] playerDirs = playersDir.GetDirectories();

            List<long> playerIDs = new List<long>();
            for (int i = 0; playerDirs != null && i < playerDirs.Length; i++)
            {
                DirectoryInfo playerDir = playerDirs[i];

                //Ignore player directories that has .bak at the end, they have been recovered and will cause problems when scanning.
                if (playerDir.Name.EndsWith(".bak")) continue;

                // A result of 0 means the folder name did not parse as an ID; ID 0 is also
                // reserved for the test player, which has no folder.
                long playerId = StringParser.GetLong(playerDir.Name);
                if (playerId == 0)
                {
                    //Invalid player directory, cannot parse ID. Rename it so it won't cause more errors. 
                    try
                    {
                        string bakFileName = FileOperations.GetBakFileName(playerDir.FullName);
                        Debug.LogError(string.Format("Invalid player directory name, renaming player directory {0} to {1}", 
                            playerDir.FullName, bakFileName));
                        playerDir.MoveTo(bakFileName);
                        playerDir.Refresh();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                } else
                {
                    // Each valid folder must contain its "<id>.player" file; a folder without it
                    // cannot be loaded.
                    FileInfo playerFile = GetPlayerFile(playerId);

                    // Ensure that the file still exists (it may not if this is the second time the function has run)
                    if (!playerFile.Exists)
                    {
                        // Waits 200 ms once and checks again before treating the file as missing,
                        // which allows for a file that another scan is still writing or moving.
                        Thread.Sleep(200);
                        playerFile.Refresh();
                    }

                    if (!playerFile.Exists)
                    {
                        // Missing player file!
                        try
                        {
                            string bakFileName = FileOperations.GetBakFileName(playerDir.FullName);
                            Debug.LogWarning(string.Format("Could not find player file {0} in player directory {1}, renaming to {2}", 
                                playerFile.Name, playerDir.FullName, bakFileName));
                            // A rename failure is logged and the scan continues, so one bad folder
                            // never stops the remaining IDs from being listed.
                            playerDir.MoveTo(bakFileName);
                            playerDir.Refresh();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    else if ((!Onlylocal) || (playerId < 0)) {
                        playerIDs.Add(playerId);
                    }
                }
            }

            return playerIDs;

        }

        //Added specifically for "Local Backup Avalible" scripting and does not request server connection
        public static IList<long> GetAllLocalPlayerIDs()
        {
            return GetAllPlayerIDs(true);
        }


        /// <summary>
        /// Derives a negative ID from the current tick count, so ticks 1000 give -1000, and repeats
        /// while a file already exists for that ID. It throws once 51 candidates have all been
        /// taken.
        /// </summary>
        public static long GetUniqueTempPlayerID()
        {
            long playerID = 0;
            FileInfo playerFile;
            int tryCount = 0;
            do
            {
                playerID = -DateTime.Now.Ticks;
                playerFile = DataStorage.Instance.GetPlayerFile(playerID, playerID.ToString());
                if (tryCount++ > 50)
                    throw new Exception("Could not get temp ID");
            } while (playerFile.Exists);
            return playerID;
        }

        /// <summary>
        /// After clearing, every LoadPlayer call reads the profile file again instead of returning
        /// a cached instance.
        /// </summary>
        public static void ClearLoadedPlayerCache()
        {
            loadedPlayers.Clear();
        }

        /// <summary>
        /// Returns the cached instance if it is still alive, otherwise reads and deserializes the
        /// file and caches the result. A missing or empty file gives null at once; an exception is
        /// retried with tryCount 0, 1 and 2, so up to four attempts with 100 ms pauses before it
        /// logs and returns null.
        /// </summary>
        internal static Player LoadPlayer(long playerID, int tryCount = 0)
        {
            WeakReference playerReference = null;
            if (loadedPlayers.TryGetValue(playerID, out playerReference))
            {
                if (playerReference.IsAlive)
                {
                    return (Player)playerReference.Target;
                } else
                {
                    loadedPlayers.Remove(playerID);
                }
            }

            FileInfo playerFile = GetPlayerFile(playerID);
            try
            {
                if (playerFile.Exists && playerFile.Length > 0)
                {
                    byte[] data = FileOperations.ReadBinaryFileBytesAuto(playerFile);
                    Player player = new Player();
                    player.Deserialize(data);
                    CachePlayer(player);
                    return player;
                }
                if (Game.IsDebugBuild)
                    Debug.LogWarning(playerFile.FullName + " not found");

                return null;
            }
            catch (Exception e)
            {
                if (tryCount < 3)
                {
                    Debug.Log("Error loading " + playerFile.FullName + ". Retry " + tryCount);
                    Thread.Sleep(100);
                    return LoadPlayer(playerID, tryCount + 1);
                } else
                {
                    Debug.LogException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Replaces any earlier entry for the same ID, so the newest instance wins.
        /// </summary>
        public static void CachePlayer(Player player)
        {
            loadedPlayers[player.playerID] = new WeakReference(player);
        }

        /// <summary>
        /// Acts only when the player's folder exists: it deletes the folder, removes the player
        /// from every group of the current user, drops it from the cache and raises
        /// PlayerDeletedEvent. Without a folder nothing happens and no event fires.
        /// </summary>
        internal static void DeletePlayer(Player player)
        {
            if (player == null)
                return;

            DirectoryInfo playerDir = DataStorage.Instance.GetPlayerDir(player.playerID);

            if (playerDir.Exists)
            {
                FileOperations.DelTree(true, playerDir);

                User u = UserHandler.Instance.CurrentUser;

                if (u != null)
                {
                    Debug.Log("Deleting player " + player.playerName +" from user " + u.UserName);
                    // Each group, including the default and archived groups loaded below, is saved
                    // only when it actually held the player.
                    foreach (PlayerGroup g in u.GetAllPlayerGroups())
                    {
                        if (g.RemovePlayer(player.playerID))
                        {
                            g.SaveToFile();
                        }
                    }

                    PlayerGroup g2 = u.LoadDefaultGroup();
                    if (g2 != null && g2.RemovePlayer(player.playerID))
                    {
                        g2.SaveToFile();
                    }

                    g2 = u.LoadArchivedGroup();
                    if (g2 != null && g2.RemovePlayer(player.playerID))
                    {
                        g2.SaveToFile();
                    }
                }

                // Removed from the cache so a later LoadPlayer cannot hand back the deleted
                // profile.
                loadedPlayers.Remove(player.playerID);

                if (PlayerDeletedEvent != null)
                    PlayerDeletedEvent(player);

            }
        }

        /// <summary>
        /// Read-only and test players are refused with INVALID_REQUEST. Without an online user or
        /// with servers disabled, the name is changed and saved locally. Otherwise the rename and
        /// its callback are left to the game server.
        /// </summary>
        public static void RenamePlayer(Player player, string newName, RenamePlayerCallback callback)
        {
            if (player == null || player.readOnly || player.IsTestPlayer)
            {
                // Even the refusal is posted to the main thread, so the callback always runs after
                // this method has returned.
                Loom.QueueOnMainThread(() =>
                {
                    callback(GraphoStatusCode.INVALID_REQUEST, player);
                });
                return;
            }

            if (Game.IsDebugBuild)
                Debug.Log("Renaming player (" + player.playerID + ") " + player.playerName + " to " + newName);

            if ((UserHandler.Instance.CurrentUser == null) || UserHandler.Instance.CurrentUser.isLocal || (!GameSettings.onlineSettings.useServers))
            {
                //User not registered, save only locally
                player.playerName = newName;
                PlayerHandler.SavePlayerToDisk(player);

                Loom.QueueOnMainThread(() =>
                {
                    callback(GraphoStatusCode.SUCCESSFUL_RESPONSE, player);
                });
            } else
            {
                // In this branch the name on the player is not changed here;
                // GameServer.RenamePlayer is responsible for that and for calling the callback.
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RenamePlayer(player, newName, callback);
                }, GraphoConstants.LOW_PRIORITY_TIMEOUT_SECONDS);
            }
        }

        /// <summary>
        /// Player 42 gives "42.player", and a temp player -1000 gives "-1000.player".
        /// </summary>
        public static string GetPlayerFileName(long playerID)
        {
            return playerID + ".player";
        }

        public static FileInfo GetPlayerFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerFile(playerID, GetPlayerFileName(playerID));
        }

        /// <summary>
        /// Without a usable online connection the player is created locally in the current group
        /// and saved at once. Otherwise it is registered on the server under a progress dialog, and
        /// on success its ID is changed to the server's and it is added to the requested groups and
        /// the default group.
        /// </summary>
        public static void RegisterNewPlayer(Player player, 
            List<long> playerGroupsToAddTo, RegisterPlayerCallback callback)
        {
            player.readOnly = false;

            //User not registered yet, save only locally
            if (UserHandler.Instance.CurrentUser.isLocal 
                || !GameSettings.onlineSettings.useServers 
                || !AuthServer.ConnectionAvailable
                || !GameServer.ConnectionAvailable)
            {
                Debug.Log("Creating local player");

                UserHandler.Instance.CurrentUser.CurrentGroup.AddPlayer(player);
                UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();

                SavePlayerToDisk(player);

                // The setting defaults to Lower when absent, so only profiles still on lowercase
                // get the game's configured letter case; any other stored case is kept.
                if (player.progress.GetSetting(ProgressID.letterCase, ItemCase.Lower) == ItemCase.Lower)
                    player.progress.SetSetting(ProgressID.letterCase, GameSettings.textSettings.letterCase, DataChangeImportance.Normal);

                //Make sure that the player is saved immediately (in player progress and Avatar)
                player.progress.SaveToDisk(player.progress.Serialize());
                player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());

                Loom.QueueOnMainThread(() =>
                {
                    // A local player keeps its ID, so the callback gets the same value as both old
                    // and new ID.
                    callback(GraphoStatusCode.SUCCESSFUL_RESPONSE, player, player.playerID, player.playerID);
                });

            }
            //Player not on server yet, register it
            else
            {
                // The dialog is closed in the result handler on both success and failure, before
                // the callback runs.
                ProgressDialogUI.ShowProgressDialog(Language.Get("playerCreationWait", "Servers"), true);

                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RegisterPlayer(player, playerGroupsToAddTo, (GraphoStatusCode result, Player registeredPlayer, long oldPlayerID, long newPlayerID) =>
                    {
                        if (result == GraphoStatusCode.SUCCESSFUL_RESPONSE)
                        {
                            Debug.Log("Registered online player");

                            // Moves the profile from its current ID to the server-assigned one; no
                            // research code change is passed.
                            player.ChangePlayerID(player.playerID, newPlayerID, null, null);

                            // Each requested group ID is matched against the user's groups; IDs
                            // with no matching group are ignored.
                            if (playerGroupsToAddTo != null)
                            {
                                List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
                                foreach (long gid in playerGroupsToAddTo)
                                {
                                    foreach (PlayerGroup g in groups)
                                    {
                                        if (g.groupID == gid)
                                        {
                                            g.AddPlayer(registeredPlayer);
                                            g.SaveToFile();
                                        }
                                    }
                                }
                            }

                            // The default group always ends up containing the player, added only
                            // if it is not there yet so it is never listed twice.
                            PlayerGroup pg = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
                            if (!pg.ContainsPlayerID(registeredPlayer.playerID))
                            {
                                pg.AddPlayer(registeredPlayer);
                                pg.SaveToFile();
                            }

                            if (player.progress.GetSetting(ProgressID.letterCase, ItemCase.Lower) == ItemCase.Lower) //Only fix setting if it says lowercase, since the new setting is planned to replace the old one
                                player.progress.SetSetting(ProgressID.letterCase, GameSettings.textSettings.letterCase, DataChangeImportance.Normal);

                            //Make sure that the player is saved immediately (in player progress and Avatar)
                            player.progress.SaveToDisk(player.progress.Serialize());
                            player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());
                        }
                        else
                        {
                            Debug.LogWarning("Failed to register online player");

                            // A failed registration removes the profile's folder and group
                            // entries, so no half-created player is left on disk.
                            DeletePlayer(registeredPlayer);
                        }
                        ProgressDialogUI.CloseProgressDialog();
                        callback(result, registeredPlayer, oldPlayerID, newPlayerID);
                    });

                }, GraphoConstants.LOW_PRIORITY_TIMEOUT_SECONDS);
            }
        }

        /// <summary>
        /// Asks the server to validate a research code. Success reports true with that code; a
        /// connection error lets the user type a code to try again or cancel; any other result
        /// reports false.
        /// </summary>
        public static void ValidateLocalPlayerCode(User user, Player player, string oldResearchCode, LocalCodeValidationResult callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Validating local player code: " + oldResearchCode + "..");
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.ValidatePlayerCode(user, oldResearchCode, (GraphoStatusCode validationResult) =>
                {
                    if (Game.IsDebugBuild)
                        Debug.Log("Player code validation: " + validationResult);

                    if (validationResult == GraphoStatusCode.SUCCESSFUL_RESPONSE)
                    {
                        Loom.QueueOnMainThread(() =>
                        {
                            callback(true, player, oldResearchCode);
                        });
                        
                    } else if (validationResult == GraphoStatusCode.CONNECTION_RESPONSE_ERROR)
                    {
                        // The progress dialog is hidden while the text field is shown and restored
                        // afterwards, so it does not cover the prompt.
                        bool progressVisible = ProgressDialogUI.progressDialogVisible;
                        if (progressVisible)
                            ProgressDialogUI.HideDialog();

                        MenuManager.Instance.ShowTextFieldDialog("Failed to verify player research code '" + oldResearchCode + "' for player <b>" + player.playerName + "</b>.",
                            "Research code", delegate (bool canceled, string newResearchCode)
                            {
                                if (progressVisible)
                                    ProgressDialogUI.RestoreDialog();

                                if (canceled)
                                {
                                    Loom.QueueOnMainThread(() =>
                                    {
                                        callback(false, player, null);
                                    });
                                }
                                else
                                {
                                    // Each retry queues a fresh validation with the typed code, so
                                    // the prompt repeats until a code passes, the user cancels, or
                                    // the server rejects it.
                                    ValidateLocalPlayerCode(user, player, newResearchCode, callback);
                                }
                            }, "");

                    }
                    else
                    {
                        Debug.LogWarning("Player code validation failed: " + validationResult);

                        Loom.QueueOnMainThread(() =>
                        {
                            callback(false, player, null);
                        });
                        
                    }
                });
            }, GraphoConstants.LOW_PRIORITY_TIMEOUT_SECONDS);            
        }
        /// <summary>
        /// Turns a local profile into a registered one. An already registered player is refused
        /// with INVALID_REQUEST and an unreachable server gives UNAVAILABLE; in both cases nothing
        /// on disk changes.
        /// </summary>
        public static void RegisterLocalPlayer(Player player, long oldPlayerID, string oldResearchCode, RegisterPlayerCallback callback, List<long> playerGroupsToAddTo = null)
        {
            if (player.IsRegistered)
            {
                Debug.LogError("Player " + player.playerID + " is not local");
                Loom.QueueOnMainThread(() =>
                {
                    callback(GraphoStatusCode.INVALID_REQUEST, player, oldPlayerID, player.playerID);
                });
                return;
            }

            if (UserHandler.Instance.CurrentUser.isLocal
                || !GameSettings.onlineSettings.useServers
                || !AuthServer.ConnectionAvailable
                || !GameServer.ConnectionAvailable)
            {

                Debug.LogWarning("Cannot register player - no server connection");
                Loom.QueueOnMainThread(() =>
                {
                    callback(GraphoStatusCode.UNAVAILABLE, player, oldPlayerID, player.playerID);
                });
            }
            else
            {
                player.readOnly = false;

                GameServer.Instance.QueueNetworkCall(() =>
                {
                    // A null group list is sent as an empty list; the local group handling below
                    // still checks the original argument.
                    GameServer.Instance.RegisterPlayer(player, playerGroupsToAddTo != null ? playerGroupsToAddTo : new List<long>(), (GraphoStatusCode registrationResult, Player registeredPlayer, long resultOldPlayerID, long resultNewPlayerID) =>
                    {
                        if (registrationResult == GraphoStatusCode.SUCCESSFUL_RESPONSE)
                        {
                            Debug.Log("Registered online player");

                            // Research codes are passed on only when the player now has a
                            // different code from the one validated, so the change carries both
                            // the old and the new code.
                            if (player.ResearchCode != null && player.ResearchCode != oldResearchCode)
                            {
                                player.ChangePlayerID(oldPlayerID, resultNewPlayerID, oldResearchCode, player.ResearchCode);
                            } else {
                                player.ChangePlayerID(oldPlayerID, resultNewPlayerID, null, null);
                            }

                            // The player leaves the local user's group, and that user's current
                            // group selection is reset so it no longer points at the moved
                            // profile. A cached group still lists the old ID, while one read
                            // from its file, which ChangePlayerID rewrote, lists the new one.
                            PlayerGroup g2 = User.LoadLocalUserPlayerGroup();
                            if (g2.RemovePlayer(oldPlayerID) | g2.RemovePlayer(player.playerID))
                            {
                                g2.SaveToFile();
                                User u = UserHandler.Instance.GetUser(0);
                                if (u != null)
                                {
                                    u.ResetCurrentPlayerGroup();
                                }
                            }

                            // Loaded again by the new ID, so the groups and the callback get the
                            // profile as stored under its server ID.
                            Player playerToSend = LoadPlayer(resultNewPlayerID);
                            
                            if (playerGroupsToAddTo != null)
                            {
                                List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
                                foreach (long gid in playerGroupsToAddTo)
                                {
                                    foreach (PlayerGroup g in groups)
                                    {
                                        if (g.groupID == gid)
                                        {
                                            g.AddPlayer(playerToSend);
                                            g.SaveToFile();
                                        }
                                    }
                                }
                            }

                            PlayerGroup pg = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
                            if (!pg.ContainsPlayerID(playerToSend.playerID))
                            {
                                pg.AddPlayer(playerToSend);
                                pg.SaveToFile();
                            }

                            // On this path the callback is invoked directly from the result
                            // handler, not posted to the main thread.
                            callback(registrationResult, playerToSend, oldPlayerID, resultNewPlayerID);

                        }
                        else
                        {
                            Debug.LogWarning("Failed to register online player");

                            // On failure the progress dialog is closed and an error is shown; the
                            // callback runs only after the user dismisses it.
                            ProgressDialogUI.CloseProgressDialog();
                            MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerCreationFailed", "Servers") + registrationResult, delegate () {
                                callback(registrationResult, registeredPlayer, oldPlayerID, resultNewPlayerID);
                            });
                        }
                        
                    });

                }, GraphoConstants.LOW_PRIORITY_TIMEOUT_SECONDS);
            }
        }

        /// <summary>
        /// A player still holding the test ID is moved to a fresh negative temp ID first, so no
        /// file is ever written under ID 0.
        /// </summary>
        public static void SavePlayerToDisk(Player player)
        {
            if (player.playerID == TEST_PLAYER_ID)
            {
                Debug.LogWarning("Trying to save a  player with ID 0 - changing to a temp ID.");
                player.ChangePlayerID(player.playerID, GetUniqueTempPlayerID(), null, null);
            }
            FileInfo playerFile = GetPlayerFile(player.playerID);
            FileOperations.WriteBinaryFileAuto(player.Serialize(), playerFile, FileFlags.FILE_FLAGS_ALL);
        }

        /// <summary>
        /// An unregistered player, disabled servers or an unreachable game server count as success,
        /// so callers can continue with local data.
        /// </summary>
        public static void LoadPlayerLogsFromServer(Player player, BoolDelegate logDownloadUpdate, BoolDelegate callback)
        {
            if (!player.IsRegistered || !GameSettings.onlineSettings.useServers || !GameServer.ConnectionAvailable)
            {
                callback(true);
                return;
            }
            UpdateLogs(player, logDownloadUpdate, callback, LogServer.Instance, "logscursor");
        }

        
        /// <summary>
        /// Downloads logs after the cursor stored in the player's cursor file and stores the cursor
        /// the server returns. Each file name keeps its own cursor, so the log server and game
        /// server downloads never overwrite each other's position.
        /// </summary>
        private static void UpdateLogs(Player player, BoolDelegate logDownloadUpdate, BoolDelegate callback, GraphoServerConnection.ILogServer server, string cursorFileName)
        {
            string oldCursor = null;
            FileInfo cursorFile = DataStorage.Instance.GetPlayerGameFile(player.playerID, cursorFileName);
            if (cursorFile.Exists)
            {
                oldCursor = FileOperations.ReadTextFile(cursorFile);
            }

            server.QueueNetworkCall(() =>
            {
                server.GetLogs(player, oldCursor, (GraphoStatusCode miniLogsResult, Player resultPlayer, string newCursor) =>
                {
                    if (miniLogsResult == GraphoStatusCode.SUCCESSFUL_RESPONSE)
                    {
                        try
                        {
                            // A non-empty cursor is saved for the next call; an empty one removes
                            // the file, so the next request starts without a cursor.
                            if (!string.IsNullOrEmpty(newCursor))
                            {
                                FileOperations.WriteTextFile(cursorFile, newCursor);
                            }
                            else if (cursorFile.Exists)
                            {
                                //Reset cursor since no minilogs have been downloaded to the player
                                cursorFile.Delete();
                            }
                        }
                        catch (Exception e) 
                        {
                            Debug.LogException(e);
                        }
                        // A failure while writing or deleting the cursor is only logged; the
                        // download itself still counts as a success.
                        callback(true);
                    }
                    else if (miniLogsResult == GraphoStatusCode.NOT_FOUND)
                    {
                        //Player had no minilogs for the specified cursor
                        callback(true);
                    }
                    else
                    {
                        Debug.Log("Failed to download minilogs: " + miniLogsResult);
                        callback(false);
                    }
                }, logDownloadUpdate);
            }, GraphoConstants.LOW_PRIORITY_TIMEOUT_SECONDS);

        }

        /// <summary>
        /// Without a usable server the local data is loaded and reported as success. Otherwise the
        /// server state is fetched with the quick timeout; on success local avatar settings and
        /// then the minilogs are loaded, and on any failure the local data is loaded and false is
        /// reported.
        /// </summary>
        public static void LoadGameStateFromServer(Player player, BoolDelegate minilogDownloadUpdate, BoolDelegate callback)
        {
            try
            {
                if (!player.IsRegistered || !GameSettings.onlineSettings.useServers || !GameServer.ConnectionAvailable)
                {
                    if (Game.IsDebugBuild)
                        Debug.Log("Loading local player data.");
                    player.LoadLocalData();
                    callback(true);
                }
                else 
                {
                    if (Game.IsDebugBuild)
                        Debug.Log("Loading player data from server.");

                    GameServer.Instance.QueueNetworkCall(() =>
                    {                   
                        GameServer.Instance.GetGameState(player, (GraphoStatusCode gameStateResult, Player updatedPlayer) =>
                        {
                            try
                            {
                                if (gameStateResult == GraphoStatusCode.SUCCESSFUL_RESPONSE)
                                {
                                    //Always load aaccount settings locally, since they may be newer than the server and syncing is not jet implemented.
                                    player.LoadLocalAvatarSettings();

                                    //Make sure to load all players minilogs from server to get them up-to-date.
                                    try
                                    {
                                        // The callback reports true even when the minilog download
                                        // fails, because the game state itself was loaded; the
                                        // failure is only logged.
                                        PlayerHandler.UpdateLogs(player, minilogDownloadUpdate, (bool success) =>
                                        {
                                            if (!success)
                                                Debug.LogError("Failed to load all minilogs of player " + player.playerID);
                                            callback(true);
                                        }, GameServer.Instance, "minilogscursor");
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogError("Failed to load minilogs of player " + player.playerID);
                                        Debug.LogException(e);
                                        callback(true);
                                    }


                                    
                                }
                                else
                                {
                                    // Falls back to the profile stored on the device, and false
                                    // tells the caller the server state was not obtained.
                                    player.LoadLocalData();
                                    callback(false);
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                                callback(false);
                            }
                        });
                    }, GraphoConstants.QUICK_TIMEOUT_SECONDS);
                }
            } catch (Exception e)
            {
                // Any exception before the network call was queued is logged and reported as
                // failure.
                Debug.LogError(e);
                callback(false);
            }

        }
    }
}
