/*
 * Keeps the device's user accounts in a dictionary keyed by user ID, stored as one protobuf file,
 * and tracks which account is current. CreateInstance builds the single shared instance: it loads
 * the file, makes sure the local parent account exists under ID 0, then picks the current user
 * from the saved auto-login record, falling back to the local account when none is saved. Changing
 * the current user sends the previous user's settings to the server first. The auto-login record
 * is kept apart from the users file, through AutoLoginManager, and is cleared or rewritten by
 * RemoveAutoLogin and SaveAutoLogin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.connection;
using QuateVia.Protobuf.User;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using UnityEngine;

namespace QuateVia.user
{
	public sealed class UserHandler
	{
		/// <summary>
		/// Created lazily, so the first read loads the users file and chooses the current user.
		/// </summary>
		public static UserHandler Instance
		{
			get
			{
				if (UserHandler.instance == null)
				{
					UserHandler.CreateInstance();
				}
				return UserHandler.instance;
			}
			private set
			{
				UserHandler.instance = value;
			}
		}

		public User CurrentUser
		{
			get
			{
				// A null current user, for instance after RemoveAutoLogin, falls back to the local
				// account under ID 0.
				if (this.currentUser == null)
				{
					this.currentUser = this.users[0L];
				}
				return this.currentUser;
			}
			set
			{
				// Compared as object references, so only a different instance triggers the switch;
				// assigning the same user again neither sends settings nor calls UserSelected.
				if (currentUser != value)
				{
					if (this.currentUser != null)
					{
						// The outgoing user's settings are sent before the field changes, so they
						// go out under the old user.
						this.currentUser.settings.SendToServer(false);
					}
					this.currentUser = value;
					if (this.currentUser != null)
					{
						this.currentUser.UserSelected();
					}
				}
			}
		}

		public AutoLoginManager autoLoginManager { get; private set; }

		public static void CreateInstance()
		{
			// Calling again replaces the existing instance and rereads the file, discarding the
			// old instance's state.
			if (UserHandler.instance != null)
			{
				global::UnityEngine.Debug.Log("Recreating UserHandler");
			}
			UserHandler.instance = new UserHandler();
			UserHandler.instance.LoadFromFile();
			if (UserHandler.instance.users == null)
			{
				UserHandler.instance.users = new Dictionary<long, User>();
			}
			// ID 0 is reserved for the local parent account; it is created and saved when the file
			// is missing, empty or unreadable, and otherwise its isLocal flag is set again on
			// every start.
			if (!UserHandler.instance.users.ContainsKey(0L))
			{
				User user = new User(0L, UserHandler.LOCAL_USERNAME);
				user.UserType = UserType.PARENT;
				user.isLocal = true;
				UserHandler.instance.users[0L] = user;
				UserHandler.instance.SaveToFile();
			}
			else
			{
				UserHandler.instance.users[0L].isLocal = true;
			}
			UserHandler.instance.autoLoginManager = new AutoLoginManager();
			ProtoUserAutoLogin autoLogin = UserHandler.instance.autoLoginManager.GetAutoLogin();
			if (autoLogin != null)
			{
				// A saved login for an ID no longer in the dictionary, such as a deleted account,
				// clears the record and sends the player to the login scene.
				if (UserHandler.instance.HasUser(autoLogin.userID))
				{
					UserHandler.instance.CurrentUser = UserHandler.instance.users[autoLogin.userID];
					ErrorLog.LogWithoutConsole("<color=lime>Current user:</color> " + UserHandler.instance.currentUser.UserName);
				}
				else
				{
					global::UnityEngine.Debug.Log("Saved user " + autoLogin.userID.ToString() + " not found");
					UserHandler.instance.RemoveAutoLogin(false);
					UserHandler.instance.CurrentUser = null;
					Game.Instance.ActivateModule(SceneName.LOGIN, false);
				}
			}
			else
			{
				UserHandler.instance.CurrentUser = UserHandler.instance.users[0L];
			}
		}

		private UserHandler()
		{
		}

		public void AddUser(User user)
		{
			this.users[user.UserID] = user;
		}

		public bool HasUser(long userID)
		{
			return this.users.ContainsKey(userID);
		}

		public void DeleteUser(User user)
		{
			// Any exception thrown by the steps below is caught and discarded, and the steps after
			// it are skipped.
			try
			{
				bool removed = this.users.Remove(user.UserID);
				// Remove returns false for an unknown ID, in which case nothing is saved or
				// deleted.
				if (removed)
				{
					// The users file is rewritten before any per-user files are removed, so the
					// account is gone from storage even if a deletion below fails.
					this.SaveToFile();
					FileInfo fileName = user.LoadDefaultGroup().GetFileName();
					if (fileName.Exists)
					{
						fileName.Delete();
					}
					fileName = user.LoadArchivedGroup().GetFileName();
					if (fileName.Exists)
					{
						fileName.Delete();
					}
					DirectoryInfo userGameDir = DataStorage.Instance.GetUserGameDir(user.UserID);
					if (userGameDir.Exists)
					{
						FileOperations.DelTree(true, new DirectoryInfo[]
						{
							userGameDir
						});
					}
					global::UnityEngine.Debug.Log("Deleted user " + user.UserID + " / " + user.UserName);
				}
			}
			catch (Exception)
			{
			}
		}

		private bool LoadFromFile()
		{
			try
			{
				FileInfo usersFile = UserHandler.GetUsersFile();
				// A missing or zero-length file counts as no saved users and returns false,
				// leaving the dictionary as constructed.
				if (usersFile.Exists && usersFile.Length > 0L)
				{
					byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(usersFile);
					this.Deserialize(bytes);
					return true;
				}
			}
			catch (Exception exception)
			{
				global::UnityEngine.Debug.LogWarning("Failed to deserialize users file");
				global::UnityEngine.Debug.LogException(exception);
			}
			return false;
		}

		private void Deserialize(byte[] bytes)
		{
			// The dictionary is replaced before parsing, so a parse failure leaves it empty or
			// partly filled; CreateInstance then adds the local account again.
			this.users = new Dictionary<long, User>();
			ProtoUsersSave protoUsersSave = ProtoSerializer.DeserializeProtoObject<ProtoUsersSave>(bytes);
			if (protoUsersSave.users != null)
			{
				foreach (ProtoUser user in protoUsersSave.users)
				{
					// If the file holds the same userID twice, the last entry wins.
					this.users[user.userID] = new User(user);
				}
			}
		}

		private static FileInfo GetUsersFile()
		{
			return new FileInfo(Path.Combine(DataStorage.Instance.GetUsersDir().FullName, UserHandler.USERS_FILE_NAME));
		}

		internal void SaveToFile()
		{
			FileInfo usersFile = UserHandler.GetUsersFile();
			// Only a missing file triggers the directory check; Refresh updates the cached Exists
			// state after Create.
			if (!usersFile.Exists)
			{
				DirectoryInfo directory = usersFile.Directory;
				if (!directory.Exists)
				{
					directory.Create();
					directory.Refresh();
				}
			}
			ProtoUsersSave protoUsersSave = new ProtoUsersSave();
			protoUsersSave.users = new List<ProtoUser>(this.users.Count);
			// Every account, including the local one under ID 0, is written each time, so the file
			// is always a full snapshot.
			foreach (User user in this.users.Values)
			{
				protoUsersSave.users.Add((ProtoUser)user);
			}
			byte[] data = ProtoSerializer.SerializeProtoObject<ProtoUsersSave>(protoUsersSave);
			FileOperations.WriteBinaryFileAuto(data, usersFile, FileFlags.ALL);
			global::UnityEngine.Debug.Log("Users file saved to " + usersFile.FullName);
		}

		internal bool HasActualUsers()
		{
			// Greater than 1 because the local account always occupies one slot; a dictionary
			// holding only ID 0 yields false.
			return this.users.Count > 1;
		}

		internal User GetUser(long userID)
		{
			if (this.users.ContainsKey(userID))
			{
				return this.users[userID];
			}
			return null;
		}

		internal User FindUser(string userName)
		{
			// Linear scan with exact, case-sensitive comparison; returns the first match in
			// dictionary order, or null.
			foreach (KeyValuePair<long, User> entry in this.users)
			{
				User user = entry.Value;
				if (user.UserName == userName)
				{
					return user;
				}
			}
			return null;
		}

		internal void SelectUser(long userID)
		{
			User user = this.GetUser(userID);
			// An unknown ID is logged, and the result of GetUser is still assigned to CurrentUser.
			if (user == null)
			{
				global::UnityEngine.Debug.LogError("Could not find user " + userID);
			}
			else
			{
				global::UnityEngine.Debug.Log("Selected user " + user.UserName);
			}
			this.CurrentUser = user;
		}

		internal void RemoveAutoLogin(bool removeFromServer)
		{
			ProtoUserAutoLogin protoUserAutoLogin = (this.autoLoginManager != null) ? this.autoLoginManager.GetAutoLogin() : null;
			if (protoUserAutoLogin != null)
			{
				if (this.HasUser(protoUserAutoLogin.userID))
				{
					User user = this.users[protoUserAutoLogin.userID];
					// The server-side token is revoked only for non-local accounts and only when
					// the caller asks for it.
					if (!user.isLocal && removeFromServer)
					{
						this.RemoveRefreshToken(user);
					}
				}
				this.autoLoginManager.SaveAutoLogin(null);
			}
			// The field is cleared directly, bypassing the setter, so no settings are sent and the
			// next read of CurrentUser returns the local account.
			this.currentUser = null;
		}

		internal void RemoveRefreshToken(User user)
		{
			if (user.RefreshToken != null)
			{
				AuthServer.Instance.QueueNetworkCall(delegate()
				{
					AuthServer.Instance.RemoveRefreshToken(user, new AuthServer.RemoveRefreshTokenCallback(this.RemoveRefreshTokenCallback));
				}, 10.0);
			}
		}

		private void RemoveRefreshTokenCallback(User user, GraphoStatusCode result)
		{
			// Token and device name are cleared and the file saved whatever result code the server
			// returned.
			user.RefreshToken = null;
			user.deviceName = null;
			this.SaveToFile();
		}

		internal void SaveAutoLogin(User user)
		{
			ProtoUserAutoLogin protoUserAutoLogin = new ProtoUserAutoLogin();
			// The record ties the user ID to the game ID from the launch configuration.
			protoUserAutoLogin.gameID = (int)LaunchConfig.Instance.gameID;
			protoUserAutoLogin.userID = user.UserID;
			this.autoLoginManager.SaveAutoLogin(protoUserAutoLogin);
		}

		/// <summary>
		/// Matches the 0L literal used throughout as the local account's key.
		/// </summary>
		public const long LOCAL_USER_ID = 0L;

		private const short VERSION = 1;

		private static string USERS_FILE_NAME = "users.proto";

		private const string LOCAL_USERNAME = "_local_user_";

		private User currentUser;

		private Dictionary<long, User> users = new Dictionary<long, User>();

		private static UserHandler instance;
	}
}
