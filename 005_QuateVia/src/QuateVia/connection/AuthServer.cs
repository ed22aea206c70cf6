/*
 * Talks to the authentication server through one process-wide connection. It registers accounts,
 * logs in with a password, turns a stored refresh token into an auth token, and changes, verifies,
 * resets or deletes passwords and accounts. Each request builds a packet of positional parameters,
 * hands it to Send, and maps the returned status onto a small result enum or status code. Public
 * callbacks are queued onto the main thread through Loom, while the internal AuthListener is
 * called on whatever thread the reply arrives. CheckAuth, GetAuthToken and HandleRelog form a
 * chain: a missing auth token is fetched with the refresh token, and a missing or rejected refresh
 * token leads to a password prompt that calls LoginWithPassword again.
 */
using QuateVia.connection;
using QuateVia.Protobuf.User;
using QuateVia.ui.menus;
using QuateVia.user;
using System;

namespace QuateVia.connection
{
    public class AuthServer : GraphoServerConnection
    {
        /// <summary>
        /// The single shared instance. CreateNewInstance replaces it and ShutDown clears it.
        /// </summary>
        private static AuthServer connection;
        /// <summary>
        /// Counts CheckAuth calls since the last reset. AuthSuccess resets it, and so does a token
        /// refresh that finds no server.
        /// </summary>
        int authCheckCount = 0;

        /// <summary>
        /// Called by InvokeLogoutListener after the stored auto-login has been removed.
        /// </summary>
        public DefaultDelegate logoutListener;
        public enum RegisterUserResult
        {
            succeeded = 0,
            connectiondown = 1,
            userexists = 2,
            passwordbad = 3,
            usernamebad = 4,
            bruteforced = 5,
            otherfailure = 6
        };

        public delegate void RegisterUserCallback(RegisterUserResult result);

        /// <summary>
        /// secondsLeftToLoginAgain is nonzero only for WrongUserNMB, where it comes from the reply;
        /// every other result passes 0.
        /// </summary>
        public delegate void LoginCallback(GraphoStatusCode result, long secondsLeftToLoginAgain);

        internal delegate void AuthListener(GraphoStatusCode result);

        public enum RequestPasswordResult
        {
            succeeded = 0,
            connectiondown = 1,
            otherfailure = 2
        };

        public delegate void RequestPasswordCallback(RequestPasswordResult result);

        protected override int ProtocolVersion
        {
            get
            {
                return 4;
            }
        }

        public enum ChangePasswordResult
        {
            succeeded = 0,
            connectiondown = 1,
            passwordNotComplexEnough = 2,
            otherfailure = 3,
            oldPasswordFailure = 4
        }

        public delegate void ChangePasswordCallback(ChangePasswordResult result);

        public enum DeleteUserAccountResult
        {
            succeeded = 0,
            connectiondown = 1,
            invalidinfo = 2,
            otherfailure = 3
        };

        public delegate void DeleteUserAccountCallback(DeleteUserAccountResult result);

        /// <summary>
        /// VerifyPassword reports every failure except a wrong password as connectiondown.
        /// </summary>
        public enum VerifyPasswordResult
        {
            passwordok = 0,
            passwordwrong = 1,
            connectiondown = 2,
        }

        public delegate void VerifyPasswordCallback(VerifyPasswordResult result);

        public delegate void RemoveRefreshTokenCallback(User user, GraphoStatusCode result);

        public static AuthServer Instance
        {
            get
            {
                return connection;
            }
        }

        public static bool hasInstance
        {
            get
            {
                return connection != null;
            }
        }

        /// <summary>
        /// True only when an instance exists and its base connection reports the server as
        /// available.
        /// </summary>
        public static bool ConnectionAvailable
        {
            get
            {
                return connection != null && connection.ServerConnectionAvailable;
            }
        }

        /// <summary>
        /// The old instance is shut down and its calls are waited on before the static reference
        /// moves to the new one. Config and server settings must be set before SetupConnection
        /// receives the instance.
        /// </summary>
        public static void CreateNewInstance(LaunchConfig config)
        {
            if (connection != null)
            {
                connection.ShutDownAndWaitToFinish();
            }
            UnityEngine.Debug.Log("Creating auth server instance to " + config.AuthServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new AuthServer();

            connection.config = config;
            connection.serverSettings = config.AuthServerSettings;

            SetupConnection(connection);
        }

        /// <summary>
        /// A null reply means connectiondown, and known failure statuses map to specific results,
        /// with anything unlisted becoming otherfailure. On success, the reply's first parameter is
        /// the new user ID.
        /// </summary>
        public void RegisterUser(String email, String password, RegisterUserCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.registeruser);
            request.AddParameter(email);
            request.AddParameter(password);
            request.AddParameter("YOUR_CLIENT_SALT");//clear salt, for checking for browser typos
            request.AddParameter(config.Locale.ToString());

            Send(null, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(RegisterUserResult.connectiondown);
                    });
                    return;
                }

                if (serverResult != GraphoStatusCode.Success)
                {
                    if (serverResult == GraphoStatusCode.DBObjectAlreadyExists)
                    {
                        Loom.QueueOnMainThread(delegate () {
                            callback.Invoke(RegisterUserResult.userexists);
                        });
                    }else if(serverResult == GraphoStatusCode.PasswordNotComplexEnough)
                    {
                        Loom.QueueOnMainThread(delegate () {
                            callback.Invoke(RegisterUserResult.passwordbad);
                        });
                    }else if (serverResult == GraphoStatusCode.InvalidEmailAddress)
                    {
                        Loom.QueueOnMainThread(delegate () {
                            callback.Invoke(RegisterUserResult.usernamebad);
                        });
                    }else if(serverResult == GraphoStatusCode.TooManySignupsFromMachine || serverResult == GraphoStatusCode.TooManyCreatedPlayersForApp)
                    {
                        Loom.QueueOnMainThread(delegate () {
                            callback.Invoke(RegisterUserResult.bruteforced);
                        });
                    }
                    else
                    {
                        Loom.QueueOnMainThread(delegate () {
                            callback.Invoke(RegisterUserResult.otherfailure);
                        });
                    }

                    return;
                }

                long ID;
                ID = response.GetNextParameter<long>();

                // The user is added, written to file and then selected, so the selected ID already
                // exists in UserHandler when the callback runs.
                User newUser = new User(ID, email);
                UserHandler.Instance.AddUser(newUser);
                UserHandler.Instance.SaveToFile();
                UserHandler.Instance.SelectUser(ID);

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(RegisterUserResult.succeeded);
                });
                return;
            }
            );
        }

        /// <summary>
        /// Sends the user name, password, device ID, permanent flag and game ID. The reply is read
        /// in order as user ID, refresh token and auth token, so the reads below must keep that
        /// order. DebugServer is treated like Success when storing the tokens, but it is passed to
        /// the callback unchanged.
        /// </summary>
        public void LoginWithPassword(String userName, String password, String deviceID, Boolean permanentLogin, LoginCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.login);
            request.AddParameter(userName);
            request.AddParameter(password);
            request.AddParameter(deviceID);
            request.AddParameter(permanentLogin);
            request.AddParameter((long)(int)config.gameID);

            Send(null, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                // A missing reply is reported as ServerNotFound with a wait time of zero.
                if (response == null || serverResult == GraphoStatusCode.ServerNotFound)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(GraphoStatusCode.ServerNotFound, 0L);
                    });
                    return;
                }

                // For WrongUserNMB the reply carries the seconds left before another attempt is
                // allowed, and that value, for example 30, is passed straight to the callback.
                if (serverResult == GraphoStatusCode.WrongUserNMB)
                {
                    long secondsLeft = response.GetNextParameter<long>();

                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(serverResult, secondsLeft);
                    });
                    return;
                }

                // Every other non-success status ends here, so past this point the status is
                // Success or DebugServer.
                if (serverResult != GraphoStatusCode.Success && serverResult != GraphoStatusCode.DebugServer)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(serverResult, 0L);
                    });
                    return;
                }

                long userID = -1;

                if (serverResult == GraphoStatusCode.Success || serverResult == GraphoStatusCode.DebugServer)
                {
                    userID = response.GetNextParameter<long>();
                }

                // The user is looked up by ID first, then by name. Example: a stored user with ID
                // 7 and name A logs in as B and the server returns 7, so the user is found by ID
                // and renamed to B. Example: a stored user with ID 7 and name A logs in as A and
                // the server returns 9, so the user is found by name, dropped for the ID mismatch,
                // and a new user 9 is created.
                User user = UserHandler.Instance.GetUser(userID);
                if (user == null)
                {
                    user = UserHandler.Instance.FindUser(userName); //find with email if userID not found
                }

                if (user != null) //if user already exists, override authToken and stuff
                {
                    if (user.UserName != userName)
                    {
                        UnityEngine.Debug.LogWarning("Found user with same ID but different email");
                        user.UserName = userName;
                    }
                    if (user.UserID != userID)
                    {
                        UnityEngine.Debug.LogWarning("Found user with same email address but different ID");
                        user = null;
                    }
                }

                if (user == null) //create new user if none found
                {
                    user = new User(userID, userName);
                    UserHandler.Instance.AddUser(user);
                    UserHandler.Instance.SaveToFile();
                }

                String refreshToken = response.GetNextParameter<String>();
                user.RefreshToken = refreshToken;
                user.deviceName = deviceID;

                // For permanent logins the auto-login is saved after the refresh token and device
                // name are set on the user.
                if (permanentLogin)
                {
                    UserHandler.Instance.SaveAutoLogin(user);
                    UserHandler.Instance.SaveToFile();
                }


                user.AuthToken = response.GetNextParameter<String>();

                // The user is selected only after both tokens are stored and before the callback
                // is queued.
                UserHandler.Instance.SelectUser(userID);

                if (serverResult == GraphoStatusCode.DebugServer)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(serverResult, 0L);
                    });
                    return;
                }

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(GraphoStatusCode.Success, 0L);
                });
                return;
            }
            );
        }

        /// <summary>
        /// Removes the stored auto-login first, then notifies the logout listener if one is set.
        /// </summary>
        internal void InvokeLogoutListener()
        {
            UserHandler.Instance.RemoveAutoLogin(false);

            if (logoutListener != null)
            {
                logoutListener();
            }
        }

        /// <summary>
        /// Every call counts toward a limit: the eleventh call without a reset throws
        /// InvalidOperationException. An auth token of length 0 or 1 counts as missing. With no
        /// refresh token, the listener gets BadAuthentication at once; otherwise GetAuthToken
        /// fetches a new auth token. A token already present reports Success without contacting the
        /// server.
        /// </summary>
        internal void CheckAuth(User user, AuthListener listener)
        {
            authCheckCount += 1;
            if (authCheckCount > 10)
            {
                throw new InvalidOperationException("Too many auth retries!");
            }

            if (user.AuthToken == null || user.AuthToken.Length <= 1)
            {
                if (user.RefreshToken == null)
                {
                    listener.Invoke(GraphoStatusCode.BadAuthentication);
                    return;
                }
                GetAuthToken(user, listener);
            }
            else
            {
                listener.Invoke(GraphoStatusCode.Success);
            }
        }

        /// <summary>
        /// Exchanges the refresh token for a new auth token, calling the listener directly from the
        /// reply handler rather than on the main thread. An absent refresh token, or one rejected
        /// with BadAuthentication, goes to HandleRelog. Other failures go straight to the listener.
        /// </summary>
        internal void GetAuthToken(User user, AuthListener listener)
        {
            if (!ServerConnectionAvailable)
            {
                listener.Invoke(GraphoStatusCode.ServerNotFound);
                return;
            }

            if (Game.IsDebugBuild) { UnityEngine.Debug.Log("Get auth token"); }

            if (user.RefreshToken == null || user.RefreshToken.Length <= 0)
            {
                UnityEngine.Debug.LogWarning("No refresh token");
                HandleRelog(user, listener);
                return;
            }

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.refresh);
            request.AddParameter(user.RefreshToken);
            // The game ID is sent as an int here, while LoginWithPassword sends it as a long.
            request.AddParameter((int)config.gameID);


            Send(null, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null || serverResult == GraphoStatusCode.ServerNotFound)
                {
                    // No reply resets the retry counter, so CheckAuth can try again later without
                    // reaching the limit.
                    authCheckCount = 0;
                    listener.Invoke(GraphoStatusCode.ServerNotFound);
                    return;
                }

                if (serverResult != GraphoStatusCode.Success)
                {
                    UnityEngine.Debug.Log("Could not get auth token " + serverResult);
                    if (serverResult == GraphoStatusCode.BadAuthentication)
                    {
                        UnityEngine.Debug.LogWarning("Invalid refresh token");
                        HandleRelog(user, listener);
                        return;
                    }

                    listener.Invoke(serverResult);
                    return;
                }

                // The new token is stored on the user before Success is reported. It is logged in
                // full only in debug builds.
                user.AuthToken = response.GetNextParameter<String>();
                UnityEngine.Debug.Log("Auth token fetched\n" + (Game.IsDebugBuild ? user.AuthToken : string.Empty));
                listener.Invoke(GraphoStatusCode.Success);
            }
            );
        }

        /// <summary>
        /// Prompts for the password and logs in again, reporting Success or BadAuthentication to
        /// the listener. Local users are never prompted.
        /// </summary>
        private void HandleRelog(User user, AuthListener listener)
        {
            if (user.isLocal) { listener.Invoke(GraphoStatusCode.BadAuthentication); return; }

            UnityEngine.Debug.Log("User " + user.UserName + " needs to relog with password");

            ProtoUserAutoLogin autoLogin = UserHandler.Instance.autoLoginManager.GetAutoLogin();
            // Whether the auto-login belonged to this user is read before it is removed, so a
            // successful relogin recreates it through LoginWithPassword's permanent flag.
            bool permanent = (autoLogin != null && autoLogin.userID == user.UserID);

            UserHandler.Instance.RemoveAutoLogin(false); //remove auto login in this relogin failed. Otherwise user would be trapped in auto login failure

            Loom.QueueOnMainThread(delegate ()
            {
                // If a player selector is already in the scene, that module is activated instead
                // of showing the prompt.
                if (UnityEngine.GameObject.FindObjectOfType<playerselector.PlayerSelector>() != null)
                {
                    Game.Instance.ActivateModule(global::SceneName.PlayerSelector, false);
                    return;
                }

                ProgressDialogUI.HideDialog(); //request for password dialog is separate dialog. Progress dialog is full screen transparent overlay, it cannot be active when asking password as password request dialog is not visible then and user might light-fingered some clicks
                MenuManager.Instance.ShowTextFieldDialog(Language.Get("general_enter_password"), Language.Get("loginscreen_passfield", "Servers"), delegate (bool canceled, string password)
                {
                    ProgressDialogUI.RestoreDialog(); //password request dialog closed, restore progress dialog

                    if (canceled)
                    {
                        UnityEngine.Debug.LogWarning("Relogging canceled");
                        listener.Invoke(GraphoStatusCode.BadAuthentication);
                        return;
                    }

                    UnityEngine.Debug.Log("Attempting to relog");

                    // Remembers whether a progress dialog was already showing, so that only a
                    // dialog opened here is closed afterwards.
                    bool existingDialog = ProgressDialogUI.progressDialogVisible;
                    if (!existingDialog) { ProgressDialogUI.ShowProgressDialog(null, true, false); }
                    QueueNetworkCall(delegate ()
                    {
                        LoginWithPassword(user.UserName, password, Ekapeli.deviceName, permanent, delegate (GraphoStatusCode result, long secondsLeftToLoginAgain)
                        {
                            if (!existingDialog) { ProgressDialogUI.CloseProgressDialog(); }

                            // DebugServer logins count as success. Every other outcome, including
                            // WrongUserNMB with its wait time, is reported as BadAuthentication.
                            if (result == GraphoStatusCode.Success || result == GraphoStatusCode.DebugServer)
                            {
                                UnityEngine.Debug.Log("Relogging succeeded");
                                listener.Invoke(GraphoStatusCode.Success);
                                return;
                            }

                            UnityEngine.Debug.LogWarning("Relogging failed " + result);
                            listener.Invoke(GraphoStatusCode.BadAuthentication);
                            return;
                        }
                        );
                    }, 10);
                }).IsPassword = true;
            });
        }

        /// <summary>
        /// Asks the server to drop the user's refresh token, throwing ArgumentException before
        /// sending if the token is empty. Any reply, whatever its status, resets the auth retry
        /// counter, and the status is passed back together with the user.
        /// </summary>
        internal void RemoveRefreshToken(User user, RemoveRefreshTokenCallback callback)
        {
            if (string.IsNullOrEmpty(user.RefreshToken))
            {
                throw new ArgumentException("No refresh token on user " + user.UserID);
            }

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.removerefresh);
            request.AddParameter(user.AuthToken);
            request.AddParameter(user.RefreshToken);

            Send(user, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null || serverResult == GraphoStatusCode.ServerNotFound)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(user, GraphoStatusCode.ServerNotFound);
                    });
                    return;
                }

                AuthSuccess();

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(user, serverResult);
                });
            }
            );
        }

        /// <summary>
        /// Parameters are sent in the order auth token, new password, current password, logout
        /// flag. InvalidEmailAddress is reported as oldPasswordFailure, and statuses other than
        /// Success and the two handled ones become otherfailure.
        /// </summary>
        public void ChangePassword(User user, string currentPassword, string newPassword, bool logOutDevices, ChangePasswordCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.changepassword);
            request.AddParameter(user.AuthToken);
            request.AddParameter(newPassword);
            request.AddParameter(currentPassword);
            request.AddParameter(logOutDevices);

            Send(user, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(ChangePasswordResult.connectiondown);
                    });
                    return;
                }

                if (serverResult == GraphoStatusCode.InvalidEmailAddress)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(ChangePasswordResult.oldPasswordFailure);
                    });
                    return;
                }

                if (serverResult == GraphoStatusCode.PasswordNotComplexEnough)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(ChangePasswordResult.passwordNotComplexEnough);
                    });
                    return;
                }

                if (serverResult != GraphoStatusCode.Success)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(ChangePasswordResult.otherfailure);
                    });
                    return;
                }

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(ChangePasswordResult.succeeded);
                });
                return;
            }
            );
        }

        /// <summary>
        /// Sends the auth token, user name and password, and InvalidEmailAddress becomes
        /// invalidinfo. Only the server result is reported; no local user data is changed here.
        /// </summary>
        public void DeleteUserAccount(User user, string userPassword, DeleteUserAccountCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.deleteuser);
            request.AddParameter(user.AuthToken);
            request.AddParameter(user.UserName);
            request.AddParameter(userPassword);

            Send(user, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(DeleteUserAccountResult.connectiondown);
                    });
                    return;
                }

                if (serverResult == GraphoStatusCode.InvalidEmailAddress)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(DeleteUserAccountResult.invalidinfo);
                    });
                    return;
                }

                if (serverResult != GraphoStatusCode.Success)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(DeleteUserAccountResult.otherfailure);
                    });
                    return;
                }

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(DeleteUserAccountResult.succeeded);
                });
                return;
            }
            );
        }

        /// <summary>
        /// Needs no logged-in user. It sends the email and locale and reports only connectiondown,
        /// otherfailure or succeeded.
        /// </summary>
        public void RequestNewPasswordToEmail(String email, RequestPasswordCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.passwordrequest);
            request.AddParameter(email);
            request.AddParameter(config.Locale.ToString());

            Send(null, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(RequestPasswordResult.connectiondown);
                    });
                    return;
                }

                if (serverResult != GraphoStatusCode.Success)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(RequestPasswordResult.otherfailure);
                    });
                    return;
                }

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(RequestPasswordResult.succeeded);
                });
                return;
            }
            );
        }

        /// <summary>
        /// InvalidEmailAddress is reported as passwordwrong. Any other failure status is reported
        /// as connectiondown, the same as a missing reply.
        /// </summary>
        public void VerifyPassword(User user, String password, VerifyPasswordCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.verifypassword);
            request.AddParameter(user.AuthToken);
            request.AddParameter(password);

            Send(user, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(VerifyPasswordResult.connectiondown);
                    });
                    return;
                }

                if (serverResult == GraphoStatusCode.InvalidEmailAddress)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(VerifyPasswordResult.passwordwrong);
                    });
                    return;
                }

                if (serverResult != GraphoStatusCode.Success)
                {
                    Loom.QueueOnMainThread(delegate () {
                        callback.Invoke(VerifyPasswordResult.connectiondown);
                    });
                    return;
                }

                Loom.QueueOnMainThread(delegate () {
                    callback.Invoke(VerifyPasswordResult.passwordok);
                });
                return;
            }
            );
        }

        /// <summary>
        /// Resets the CheckAuth retry counter. RemoveRefreshToken calls it once a reply arrives.
        /// </summary>
        public void AuthSuccess()
        {
            authCheckCount = 0;
        }

        /// <summary>
        /// True while an instance exists and its base connection reports work in progress.
        /// </summary>
        public static bool InstanceProcessing
        {
            get
            {
                return connection != null && connection.IsProcessing;
            }
        }

        /// <summary>
        /// Only drops the static reference, so Instance returns null and hasInstance and
        /// ConnectionAvailable report false.
        /// </summary>
        public override void ShutDown()
        {
            connection = null;
        }
    }
}
