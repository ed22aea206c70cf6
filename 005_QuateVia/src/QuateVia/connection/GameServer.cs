/*
 * Client-side request layer that turns game actions into protocol requests for the game server and
 * applies the answers to local player, group and user data. Each public method builds a
 * GraphoRequestPacket whose first parameter is an auth token and hands it to Send with a response
 * delegate. That delegate reads the response parameters strictly in the order the server writes
 * them, then saves any changed state to disk. One static instance, made by CreateNewInstance, is
 * shared through Instance, and ProtocolVersion decides which optional fields are written and read.
 * Game-state calls work together through each player's LoadedServerDataTimeStamp and
 * CurrentKnownServerDataTimeStamp, which profile and state replies update so that later calls can
 * skip requests.
 */
using QuateVia.GraphoTools;
using QuateVia.avatar;
using QuateVia.compression;
using QuateVia.files;
using QuateVia.player;
using QuateVia.user;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using QuateVia.Analysis;
using QuateVia.Protobuf;
using QuateVia.Protobuf.User;

namespace QuateVia.connection
{
	/// <summary>
	/// Derives from GraphoServerConnection.ILogServer and overrides its GetLogs, ShutDown and
	/// ProtocolVersion; every other member is a request method of its own that shares the inherited
	/// Send and connection state.
	/// </summary>
	public class GameServer : GraphoServerConnection.ILogServer
	{
		/// <summary>
		/// Returns the shared instance, which is null until CreateNewInstance runs and again after
		/// ShutDown; code that may run earlier should test hasInstance first.
		/// </summary>
		public static GameServer Instance
		{
			get { return connection; }
		}

		public static bool hasInstance
		{
			get { return connection != null; }
		}

		/// <summary>
		/// True only when an instance exists and its inherited ServerConnectionAvailable flag is
		/// set, so before creation it reports false instead of throwing.
		/// </summary>
		public static bool ConnectionAvailable
		{
			get { return connection != null && connection.ServerConnectionAvailable; }
		}

		public static bool InstanceProcessing
		{
			get { return connection != null && connection.IsProcessing; }
		}

		/// <summary>
		/// Replaces the shared instance. An existing one is first passed to
		/// ShutDownAndWaitToFinish. The new instance gets config and its GameServerSettings before
		/// GraphoServerConnection.SetupConnection sees it, so those fields are already set when the
		/// connection code takes it over.
		/// </summary>
		public static void CreateNewInstance(LaunchConfig config)
		{
			if (connection != null)
			{
				connection.ShutDownAndWaitToFinish();
			}
			Debug.Log("Creating game server instance to " + config.GameServerSettings.ServerURL + ", server game ID " + config.gameID);
			connection = new GameServer();
			connection.config = config;
			connection.serverSettings = config.GameServerSettings;
			GraphoServerConnection.SetupConnection(connection);
		}

		/// <summary>
		/// Clears the static reference, so afterwards Instance returns null and hasInstance,
		/// ConnectionAvailable and InstanceProcessing all report false.
		/// </summary>
		public override void ShutDown()
		{
			connection = null;
		}

		internal AnalysisData GetPlayerAnalysisData(long playerID, bool fetchFromServer)
		{
			return AnalysisData.LoadFromFile(playerID);
		}

		internal void SendPlayerAnalysisData(AnalysisData analysisData, bool sendToServer)
		{
			if (analysisData == null || analysisData.GetPlayer().readOnly)
			{
				return;
			}
		}

		/// <summary>
		/// Sends the code under the given user's token rather than the current user's, and passes
		/// the server's status on unchanged; only a missing response is turned into
		/// CommunicationFailedOrInvalidResponse.
		/// </summary>
		public void ValidatePlayerCode(User user, string code, ValidateCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.VALIDATE_CODE);
			request.AddParameter(user.AuthToken);
			request.AddParameter(code);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				// A null response and a CommunicationFailedOrInvalidResponse status are handled
				// alike, and nothing is read from the packet in that case; the request methods
				// below all begin their response handling with this same test.
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse);
					});
					return;
				}
				// AuthSuccess is called for every answer that arrived, whatever its status, as in
				// the other request methods.
				AuthServer.Instance.AuthSuccess();
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Asks the server to create a group. Only on Succeeded is a local group created under the
		/// server-assigned ID and recorded in the user's rights. The callback always gets
		/// groupName, with groupID 0 whenever creation failed.
		/// </summary>
		public void AddPlayerGroup(string groupName, AddPlayerGroupCallback callback)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log("Adding player group " + groupName);
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.ADD_GROUP);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(groupName);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, groupName, 0L);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult == GraphoStatusCode.Succeeded)
				{
					// The new group's ID is the only parameter read. The group and user files are
					// both written before the callback, so the caller already finds a saved group.
					long groupID = response.GetNextParameter<long>();
					PlayerGroup playerGroup = UserHandler.Instance.CurrentUser.CreatePlayerGroup(groupID, groupName);
					playerGroup.SaveToFile();
					// The creator's rights entry is added locally with rightsType 1 instead of
					// being fetched again; GetGroupsAndPlayers later replaces the whole list with
					// the server's.
					ProtoPlayerGroupRights rights = new ProtoPlayerGroupRights
					{
						groupID = groupID,
						rightsType = 1
					};
					UserHandler.Instance.CurrentUser.playerGroupRights.Add(rights);
					UserHandler.Instance.SaveToFile();
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, groupName, groupID);
					});
					return;
				}
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult, groupName, 0L);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Replaces the server's member list for the group with the local one, and changes nothing
		/// locally. The count goes as a length prefix ahead of the IDs, so group.count must equal
		/// the number of IDs enumerated from playerIDs.
		/// </summary>
		public void UpdatePlayerGroup(PlayerGroup group, UpdatePlayerGroupCallback callback)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log("Updating player group " + group.groupName);
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.UPDATE_GROUP);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(group.groupID);
			int memberCount = group.count;
			request.AddParameter(memberCount);
			foreach (long id in group.playerIDs)
			{
				request.AddParameter(id);
			}
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, group);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult, group);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// The local name changes and the group file is saved only after Succeeded, so a refused or
		/// failed rename leaves the old name in place.
		/// </summary>
		public void RenamePlayerGroup(PlayerGroup group, string newName, RenamePlayerGroupCallback callback)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log("Renaming player group " + group.groupName);
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.CHANGE_GROUP_NAME);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(group.groupID);
			request.AddParameter(newName);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, group);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult == GraphoStatusCode.Succeeded)
				{
					group.groupName = newName;
					group.SaveToFile();
				}
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult, group);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// On Succeeded, drops the user's rights entry for this group and saves the user; the
		/// callback gets the server status and the same group object.
		/// </summary>
		public void RemovePlayerGroup(PlayerGroup group, RemovePlayerGroupCallback callback)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log("Removing player group " + group.groupName);
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.REMOVE_GROUP);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(group.groupID);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, group);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult == GraphoStatusCode.Succeeded)
				{
					List<ProtoPlayerGroupRights> rights = UserHandler.Instance.CurrentUser.playerGroupRights;
					// Searches from the end and stops at the first match, so only one entry for
					// the group ID is removed even if several exist.
					for (int i = rights.Count - 1; i >= 0; i--)
					{
						if (rights[i].groupID == group.groupID)
						{
							rights.RemoveAt(i);
							break;
						}
					}
					UserHandler.Instance.SaveToFile();
				}
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult, group);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Sends a locally created player under its current ID, and the server answers with the ID
		/// it assigned. The player object itself is not changed here. The callback gets the old ID
		/// and the new one, both the old ID on failure, and it is up to the caller to move the
		/// player to the new ID.
		/// </summary>
		public void RegisterPlayer(Player player, List<long> groupsToAddTo, RegisterPlayerCallback callback)
		{
			Debug.Log("Registering player to server");
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.REGISTER_PLAYER);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(player.playerName);
			// Gender is sent as a single byte.
			request.AddParameter((byte) player.gender);
			request.AddParameter(player.playerID);
			request.AddParameter(player.excludedFromAnalysis);
			request.AddParameter(player.ResearchCode);
			request.AddParameter(player.avatarSettings.Serialize());
			request.AddParameter(0L);
			request.AddParameter(player.createdTimeStamp);
			// From protocol 11, which this class reports, the creation time is sent a second time
			// as raw ticks right after the DateTime form; UpdatePlayerProfiles reads it back from
			// ticks at the same version.
			if (ProtocolVersion >= 11)
			{
				request.AddParameter(player.createdTimeStamp.Ticks);
			}
			request.AddParameter(player.passCode);
			// The group count goes as one byte, followed by that many group IDs, so groupsToAddTo
			// is expected to hold at most 255 entries.
			request.AddParameter((byte) groupsToAddTo.Count);
			for (int i = 0; i < groupsToAddTo.Count; i++)
			{
				request.AddParameter(groupsToAddTo[i]);
			}
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, player, player.playerID, player.playerID);
					});
				}
				else
				{
					AuthServer.Instance.AuthSuccess();
					if (serverResult != GraphoStatusCode.Succeeded)
					{
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(serverResult, player, player.playerID, player.playerID);
						});
					}
					else
					{
						// On success the server-assigned ID is the only parameter read.
						long playerid = response.GetNextParameter<long>();
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(GraphoStatusCode.Succeeded, player, player.playerID, playerid);
						});
					}
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// As with groups, the local name changes and the player is saved to disk only after the
		/// server reports Succeeded.
		/// </summary>
		public void RenamePlayer(Player player, string newName, RenamePlayerCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.CHANGE_PLAYER_NAME);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(player.playerID);
			request.AddParameter(newName);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, player);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult == GraphoStatusCode.Succeeded)
				{
					player.playerName = newName;
					PlayerHandler.SavePlayerToDisk(player);
				}
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult, player);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Pulls every group the user can see, with its members, and rebuilds local state from it.
		/// Each group is loaded or created, then renamed and flagged from the server. Its players
		/// are loaded or created as blank placeholders, and the user's rights list is replaced
		/// wholesale. The callback gets the status byte, the collected players and the new rights
		/// list.
		/// </summary>
		public void GetGroupsAndPlayers(GetGroupsAndPlayersCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_GROUPS_AND_PLAYERS);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, 0, null, null);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult != GraphoStatusCode.Succeeded)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, 0, null, null);
					});
					return;
				}
				// Response layout: a status byte and a group count. Each group then brings its ID,
				// name, rightsType, an isShared flag from protocol 9, a member count and that many
				// player IDs.
				byte statusByte = response.GetNextParameter<byte>();
				List<ProtoPlayerGroupRights> rightsList = new List<ProtoPlayerGroupRights>();
				List<long> playerIDs = new List<long>();
				List<Player> allPlayers = new List<Player>();
				int groupCount = response.GetNextParameter<int>();
				for (int i = 0; i < groupCount; i++)
				{
					long groupID = response.GetNextParameter<long>();
					string groupName = response.GetNextParameter<string>();
					int rightsType = response.GetNextParameter<int>();
					bool isShared = false;
					// Older protocols send no flag, so their groups count as not shared.
					if (ProtocolVersion >= 9)
					{
						isShared = response.GetNextParameter<bool>();
					}
					// Rights entries are built from the server answer for the current user. After
					// the loop this list replaces playerGroupRights entirely, so local entries for
					// groups the server no longer lists are dropped.
					ProtoPlayerGroupRights rights = new ProtoPlayerGroupRights
					{
						userID = UserHandler.Instance.CurrentUser.UserID,
						groupID = groupID,
						rightsType = rightsType
					};
					rightsList.Add(rights);
					int memberCount = response.GetNextParameter<int>();
					// An existing group file is reused, so data already held locally for it is
					// kept; a missing group is created from the server's ID and name.
					PlayerGroup playerGroup = UserHandler.Instance.CurrentUser.LoadPlayerGroup(groupID);
					if (playerGroup == null)
					{
						playerGroup = UserHandler.Instance.CurrentUser.CreatePlayerGroup(groupID, groupName);
					}
					playerGroup.isShared = isShared;
					playerGroup.groupName = groupName;
					Dictionary<long, Player> playersMap = new Dictionary<long, Player>();
					for (int j = 0; j < memberCount; j++)
					{
						long playerID = response.GetNextParameter<long>();
						if (!playerIDs.Contains(playerID))
						{
							playerIDs.Add(playerID);
						}
						// Players not stored locally become blank Player objects under the server
						// ID. They are saved and cached at once, so a later UpdatePlayerProfiles
						// can fill in their details.
						Player player = PlayerHandler.LoadPlayer(playerID, 0);
						if (player == null)
						{
							player = new Player(playerID);
							PlayerHandler.SavePlayerToDisk(player);
							PlayerHandler.CachePlayer(player);
						}
						playersMap[playerID] = player;
						if (!allPlayers.Contains(player))
						{
							allPlayers.Add(player);
						}
					}
					// The map is passed by ref to GetUnregisteredPlayers before SetPlayers
					// replaces the group's member list with the map's contents and the group file
					// is saved.
					playerGroup.GetUnregisteredPlayers(ref playersMap);
					if (playerGroup.count == playersMap.Count)
					{
						foreach (long cachedID in playersMap.Keys)
						{
							if (!playerGroup.ContainsPlayerID(cachedID))
							{
								break;
							}
						}
					}
					playerGroup.SetPlayers(playersMap);
					playerGroup.SaveToFile();
				}
				if (Game.IsDebugBuild)
				{
					Debug.Log("Loaded " + groupCount + " player groups from server");
				}
				// ResetCurrentPlayerGroup runs once every group file has been written, before the
				// rights list is swapped and the user is saved.
				UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();
				UserHandler.Instance.CurrentUser.playerGroupRights = rightsList;
				UserHandler.Instance.SaveToFile();
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.Succeeded, statusByte, allPlayers, rightsList);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Fetches the member IDs of a named group, with each player's server update time when
		/// getTimeStamps is set. The resulting member list is applied to the user's CurrentGroup,
		/// not to a group looked up by groupName.
		/// </summary>
		public void GetPlayersOfGroup(string groupName, bool getTimeStamps, GetPlayersCallback callback)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log(string.Format("Fetching players from server (user {0}, group {1})", UserHandler.Instance.CurrentUser.UserID, groupName));
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYERS);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(groupName);
			request.AddParameter(getTimeStamps);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null, null);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult != GraphoStatusCode.Succeeded)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null, null);
					});
					return;
				}
				List<long> serverPlayerIDs = new List<long>();
				List<DateTime> serverUpdateDates = null;
				if (getTimeStamps)
				{
					serverUpdateDates = new List<DateTime>();
				}
				// The reply carries no count and is read until it is exhausted: one ID per entry,
				// each followed by a DateTime when timestamps were requested. The same flag drives
				// both the request and the reading, which keeps IDs and dates paired.
				while (response.HasMoreParameters)
				{
					serverPlayerIDs.Add(response.GetNextParameter<long>());
					if (getTimeStamps)
					{
						serverUpdateDates.Add(response.GetNextParameter<DateTime>());
					}
				}
				if (Game.IsDebugBuild)
				{
					Debug.Log("Loaded player IDs from server: " + serverPlayerIDs.ListToString<long>(","));
				}
				Dictionary<long, Player> cachedPlayers = new Dictionary<long, Player>();
				for (int i = 0; i < serverPlayerIDs.Count; i++)
				{
					long playerID = serverPlayerIDs[i];
					// Unknown players get blank local records, saved and cached, as in
					// GetGroupsAndPlayers.
					Player player = PlayerHandler.LoadPlayer(playerID, 0);
					if (player == null)
					{
						player = new Player(playerID);
						PlayerHandler.SavePlayerToDisk(player);
						PlayerHandler.CachePlayer(player);
					}
					cachedPlayers[playerID] = player;
				}
				UserHandler.Instance.CurrentUser.CurrentGroup.GetUnregisteredPlayers(ref cachedPlayers);
				if (UserHandler.Instance.CurrentUser.CurrentGroup.count == cachedPlayers.Count)
				{
					foreach (long playerID in cachedPlayers.Keys)
					{
						if (!UserHandler.Instance.CurrentUser.CurrentGroup.ContainsPlayerID(playerID))
						{
							break;
						}
					}
				}
				UserHandler.Instance.CurrentUser.CurrentGroup.SetPlayers(cachedPlayers);
				UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();
				Loom.QueueOnMainThread(delegate
				{
					// serverUpdateDates stays null when timestamps were not asked for.
					callback.Invoke(GraphoStatusCode.Succeeded, serverPlayerIDs, serverUpdateDates);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Sends the player IDs without a count and collects one research code per remaining
		/// response parameter. The list is sized for playerIDs.Count but holds however many codes
		/// arrive.
		/// </summary>
		public void GetResearchCodes(List<long> playerIDs, GetResearchCodesCallback callback)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log(string.Format("Fetching research codes from server", new object[0]));
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_RESEARCH_CODES);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			for (int i = 0; i < playerIDs.Count; i++)
			{
				request.AddParameter(playerIDs[i]);
			}
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult != GraphoStatusCode.Succeeded)
				{
					// A failure may carry an explanatory string, which is only logged; the
					// callback then gets a null list.
					if (response.HasMoreParameters)
					{
						Debug.LogError("GetResearchCodes error: " + serverResult + ", " + response.GetNextParameter<string>());
					}
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
					return;
				}
				List<string> researchCodes = new List<string>(playerIDs.Count);
				while (response.HasMoreParameters)
				{
					researchCodes.Add(response.GetNextParameter<string>());
				}
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.Succeeded, researchCodes);
				});
			}, 100f, 0, true);
		}
		internal void DeleteMiniLogs(User user, long playerID, List<string> logsToDelete)
		{
			Debug.LogWarning("DeleteMiniLogs Not implemented");
		}

		/// <summary>
		/// Refreshes the profile fields of the given players from the server. Each player goes as
		/// its ID plus its CurrentKnownServerDataTimeStamp. The reply holds one record for each
		/// profile returned and is read until the packet is empty. On success the callback gets
		/// those reloaded players rather than the input list. An empty input list answers Succeeded
		/// at once, with no request.
		/// </summary>
		public void UpdatePlayerProfiles(List<Player> playersToUpdate, GetPlayerProfilesCallback callback)
		{
			try
			{
				if (playersToUpdate.Count == 0)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, playersToUpdate);
					});
					return;
				}
				Debug.Log("Fetching player profiles from server");
				GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYER_PROFILES);
				request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
				foreach (Player player in playersToUpdate)
				{
					request.AddParameter(player.playerID);
					request.AddParameter(player.CurrentKnownServerDataTimeStamp);
				}
				Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
				{
					if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
					{
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, playersToUpdate);
						});
					}
					else
					{
						AuthServer.Instance.AuthSuccess();
						if (serverResult != GraphoStatusCode.Succeeded)
						{
							Loom.QueueOnMainThread(delegate
							{
								callback.Invoke(serverResult, playersToUpdate);
							});
						}
						else
						{
							List<Player> updatedPlayers = new List<Player>();
							int profileCount = 0;
							while (response.HasMoreParameters)
							{
								profileCount++;
								Player updatedPlayer = PlayerHandler.LoadPlayer(response.GetNextParameter<long>(), 0);
								updatedPlayer.ResearchCode = response.GetNextParameter<string>();
								updatedPlayer.playerName = response.GetNextParameter<string>();
								updatedPlayer.gender = response.GetNextParameter<Gender>();
								// Setting CurrentKnownServerDataTimeStamp here makes it differ
								// from LoadedServerDataTimeStamp when the server holds newer data,
								// which is what lets GetGameState decide to download.
								updatedPlayer.CurrentKnownServerDataTimeStamp = response.GetNextParameter<DateTime>();
								LoadAvatarAndProgressData(response, updatedPlayer);
								// LatestMinilogOnServer is later compared in GetLogs with
								// LatestDownloadedMinilog to decide whether a download is needed.
								updatedPlayer.LatestMinilogOnServer = response.GetNextParameter<DateTime>();
								// At protocol 11 the creation time arrives as ticks, matching how
								// RegisterPlayer sends it.
								if (ProtocolVersion >= 11)
								{
									updatedPlayer.createdTimeStamp = new DateTime(response.GetNextParameter<long>());
								}
								else
								{
									updatedPlayer.createdTimeStamp = response.GetNextParameter<DateTime>();
								}
								// ProfileLoadedFromServerTimeStamp records the local UTC time of
								// this refresh, not a time sent by the server.
								updatedPlayer.ProfileLoadedFromServerTimeStamp = DateTime.UtcNow;
								updatedPlayer.passCode = response.GetNextParameter<string>();
								updatedPlayer.isShared = response.GetNextParameter<bool>();
								if (ProtocolVersion >= 10)
								{
									updatedPlayer.CurrentKnownServerDataVersion = response.GetNextParameter<int>();
								}
								PlayerHandler.SavePlayerToDisk(updatedPlayer);
								updatedPlayers.Add(updatedPlayer);
							}
							// Each player is saved as it is read, and PlayerDataSaver writes once
							// after the whole packet.
							PlayerDataSaver.Instance.SaveToDisk();
							Loom.QueueOnMainThread(delegate
							{
								callback.Invoke(GraphoStatusCode.Succeeded, updatedPlayers);
							});
						}
					}
				}, 100f, 0, true);
			}
			catch (Exception e)
			{
				// Exceptions thrown while the request is built or handed to Send are logged and
				// reported as CommunicationFailedOrInvalidResponse, with the unchanged input list.
				Debug.LogException(e);
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, playersToUpdate);
				});
			}
		}

		/// <summary>
		/// Reads two byte-array parameters, avatar settings then progress overview, and applies
		/// each only when it is non-empty. Both are always read, so the packet stays aligned for
		/// the fields that follow in UpdatePlayerProfiles and GetGameState.
		/// </summary>
		private static void LoadAvatarAndProgressData(GraphoResponsePacket response, Player player)
		{
			byte[] avatarData = response.GetNextParameter<byte[]>();
			if (avatarData != null && avatarData.Length != 0)
			{
				if (player.avatarSettings == null)
				{
					player.avatarSettings = new PlayerAvatarSettings(player.playerID, player.gender);
				}
				player.avatarSettings.Deserialize(avatarData);
				// After deserializing, the stored PlayerID is forced to the player's own ID, so
				// the saved avatar belongs to this player even if the blob carried another ID.
				if (player.avatarSettings.PlayerID != player.playerID)
				{
					player.avatarSettings.PlayerID = player.playerID;
				}
				player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());
			}
			byte[] progressOverviewData = response.GetNextParameter<byte[]>();
			if (progressOverviewData != null && progressOverviewData.Length != 0)
			{
				if (player.progressOverview == null)
				{
					// A missing overview is first loaded from local storage, so the server blob is
					// deserialized into an existing object. LoadAlerts then runs on the updated
					// overview before it is saved.
					player.LoadLocalProgressOverview(false);
				}
				player.progressOverview.Deserialize(progressOverviewData);
				player.LoadAlerts();
				player.progressOverview.SaveToDisk(player.playerID);
			}
		}

		/// <summary>
		/// Gathers the player's minilog files that are not yet synchronized into a set. These go to
		/// the inherited SendLogs with the current user and the folder names minilogs and
		/// minilogs_synched.
		/// </summary>
		public void SendMinilogs(Player player, GraphoServerConnection.SendLogsCallback callback)
		{
			Debug.Log("SendMinilogs " + player.playerID);
			HashSet<FileInfo> files = new HashSet<FileInfo>();
			player.MiniLogs.GetUnsynchedMiniLogFiles(files);
			SendLogs(GraphoServerCommands.SEND_MINILOGS, files, callback, player, "minilogs", "minilogs_synched", true, UserHandler.Instance.CurrentUser, null, 27000);
		}

		/// <summary>
		/// Downloads new minilogs for the player into its minilogs_synched folder, starting from
		/// cursor. When the inherited GetLogsInternal finishes, the downloaded files go to
		/// player.MiniLogs.NewLogsLoaded first and the caller's callback runs after, directly
		/// rather than through Loom.
		/// </summary>
		public override void GetLogs(Player player, string cursor, GraphoServerConnection.ILogServer.GetLogsCallback callback, BoolDelegate minilogDownloadUpdate = null)
		{
			// Skips the request when the last downloaded log is as new as the server's latest one.
			// The Ticks test means a LatestMinilogOnServer that was never set (0 ticks) always
			// leads to a download.
			if (player.LatestDownloadedMinilog >= player.LatestMinilogOnServer && player.LatestMinilogOnServer.Ticks > 0L)
			{
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.RequestedProcessingAlreadyDone, player, null);
				});
				return;
			}
			int requiredCompletedLogCount = 100;
			DirectoryInfo folder = DataStorage.Instance.GetPlayerGameDir(player.playerID, "minilogs_synched");
			List<FileInfo> newLogs = new List<FileInfo>();
			GetLogsInternal(player, newLogs, cursor, delegate(GraphoStatusCode result, Player player_, string cursor_)
			{
				player.MiniLogs.NewLogsLoaded(newLogs);
				callback.Invoke(result, player_, cursor_);
			}, minilogDownloadUpdate, requiredCompletedLogCount, GraphoServerCommands.GET_MINILOGS, true, folder, null, 0, 500);
		}

		/// <summary>
		/// Uploads the player's full state: compressed progress and analysis, graphopoints, avatar
		/// and overview. It is tagged with data version 4 and the LoadedServerDataTimeStamp the
		/// local data was based on. Conflict answers pass the server's version, time and points to
		/// the callback, so the caller can decide whether to fetch.
		/// </summary>
		public void SetGameState(Player player, SetGameStateCallback callback, bool forceUpdate = false)
		{
			// Three local checks stop the upload before anything is sent, all reported as
			// DataClaimedReadonly with the local values: a read-only player, no points beyond the
			// last server value unless forceUpdate, and missing or empty data.
			if (player.readOnly)
			{
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.DataClaimedReadonly, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
				});
				return;
			}
			// For example, LocalGraphoPoints 120 and ServerGraphoPoints 120 without forceUpdate
			// skips the upload, while local 121 sends it.
			if (!forceUpdate && player.LocalGraphoPoints <= player.ServerGraphoPoints)
			{
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.DataClaimedReadonly, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
				});
				return;
			}
			if (player.avatarSettings == null || player.analysisData == null || player.progress == null || player.progress.isEmpty())
			{
				Debug.Log("Required data not loaded, not possible to send data to server " + player.playerID);
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.DataClaimedReadonly, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
				});
				return;
			}
			Debug.Log("Set game state of player " + player.playerID);
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SET_GAMESTATE);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(player.playerID);
			request.AddParameter(4);
			request.AddParameter(player.LoadedServerDataTimeStamp);
			// Progress and analysis are GZip-compressed while avatar and overview go raw;
			// GetGameState uncompresses the same two blobs.
			request.AddParameter(GZipTool.CompressGZip(player.progress.Serialize()));
			request.AddParameter(GZipTool.CompressGZip(player.analysisData.Serialize()));
			request.AddParameter(player.LocalGraphoPoints);
			request.AddParameter(player.avatarSettings.Serialize());
			if (player.progressOverview != null)
			{
				request.AddParameter(player.progressOverview.Serialize());
			}
			else
			{
				// A missing overview is still written, as a null array, so the forceUpdate flag
				// after it keeps its position.
				request.AddParameter((byte[]) null);
			}
			request.AddParameter(forceUpdate);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
					});
				}
				else
				{
					AuthServer.Instance.AuthSuccess();
					// Both conflict statuses carry the server's data version, modification time
					// and points. Recording that time as CurrentKnownServerDataTimeStamp makes the
					// next GetGameState see it as newer than LoadedServerDataTimeStamp and
					// download it.
					if (serverResult == GraphoStatusCode.DataClaimedOlderThanServerData)
					{
						player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();
						DateTime serverModifiedTime = response.GetNextParameter<DateTime>();
						long serverGraphoPoints = response.GetNextParameter<long>();
						player.CurrentKnownServerDataTimeStamp = serverModifiedTime;
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(serverResult, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, player.CurrentKnownServerDataVersion, serverModifiedTime, serverGraphoPoints);
						});
						return;
					}
					else if (serverResult == GraphoStatusCode.DataClaimedLocalGraphoPointsLessThanServerGraphoPoints)
					{
						player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();
						DateTime serverModifiedTime = response.GetNextParameter<DateTime>();
						long serverGraphoPoints = response.GetNextParameter<long>();
						player.CurrentKnownServerDataTimeStamp = serverModifiedTime;
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(serverResult, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, player.CurrentKnownServerDataVersion, serverModifiedTime, serverGraphoPoints);
						});
						return;
					}
					else if (serverResult == GraphoStatusCode.NotAuthorized)
					{
						// The player is marked read-only, so later SetGameState calls stop at the
						// first local check without contacting the server.
						player.readOnly = true;
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(serverResult, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
						});
						return;
					}
					if (serverResult != GraphoStatusCode.Succeeded)
					{
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(serverResult, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
						});
					}
					else
					{
						// On success the server now holds the local points. Its new timestamp is
						// stored as both the loaded and the current one, so GetGameState finds
						// them equal and does not download what was just uploaded.
						player.ServerGraphoPoints = player.LocalGraphoPoints;
						DateTime newServerTimeStamp = response.GetNextParameter<DateTime>();
						player.LoadedServerDataTimeStamp = newServerTimeStamp;
						player.CurrentKnownServerDataTimeStamp = newServerTimeStamp;
						PlayerHandler.SavePlayerToDisk(player);
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(GraphoStatusCode.Succeeded, player, 4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints, 4, newServerTimeStamp, player.ServerGraphoPoints);
						});
					}
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Brings local progress and analysis up to date from the server when the server holds
		/// newer data. Both are loaded from disk first, because server blobs are deserialized into
		/// those objects.
		/// </summary>
		public void GetGameState(Player player, GetGameStateCallback callback)
		{
			if (player.progress == null)
			{
				player.LoadLocalPlayerProgress();
			}
			if (player.analysisData == null)
			{
				player.LoadLocalAnalysisData();
			}
			// No request is sent when the loaded and the latest known server timestamps match, for
			// example after a successful SetGameState or when UpdatePlayerProfiles reported no
			// newer time.
			if (player.LoadedServerDataTimeStamp == player.CurrentKnownServerDataTimeStamp)
			{
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.Succeeded, player);
				});
				return;
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_GAMESTATE);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(player.playerID);
			Send(UserHandler.Instance.CurrentUser, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, player);
					});
					return;
				}
				AuthServer.Instance.AuthSuccess();
				if (serverResult != GraphoStatusCode.Succeeded)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, player);
					});
					return;
				}
				// An empty success reply means the server holds no state for the player; otherwise
				// it starts with the data version, modification time and points.
				if (response.HasMoreParameters)
				{
					player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();
					// Data versions above 4, the version SetGameState uploads, are refused as
					// DataClaimedOlderThanServerData without reading further.
					if (player.CurrentKnownServerDataVersion > 4)
					{
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(GraphoStatusCode.DataClaimedOlderThanServerData, player);
						});
						return;
					}
					DateTime dataModified = response.GetNextParameter<DateTime>();
					long serverGraphoPoints = response.GetNextParameter<long>();
					if (serverGraphoPoints != player.ServerGraphoPoints)
					{
						player.ServerGraphoPoints = serverGraphoPoints;
					}
					// Local data is kept when the server has no more points and either the server
					// copy is older than what was loaded or the points differ. For example, local
					// 120 and server 100 is kept, while server 150 and local 120 downloads. Both
					// at 120 with a server time not older than the loaded one fails both inner
					// tests, so that case downloads. In the kept case the timestamps stay
					// unchanged, so the next call asks again.
					if (serverGraphoPoints <= player.LocalGraphoPoints && (dataModified < player.LoadedServerDataTimeStamp || serverGraphoPoints != player.LocalGraphoPoints))
					{
						if (Game.IsDebugBuild)
						{
							Debug.Log("Player " + player.playerID + " has newer local data than server data.");
						}
					}
					else
					{
						if (Game.IsDebugBuild)
						{
							Debug.Log("Player " + player.playerID + " data updated from server.");
						}
						// Each state blob is optional, and a null one leaves that part of the
						// local data untouched. PlayerID is forced to the player's own ID, as with
						// the avatar.
						byte[] progressBytes = response.GetNextParameter<byte[]>();
						if (progressBytes != null)
						{
							player.progress.Deserialize(GZipTool.UncompressBytesGZip(progressBytes));
							if (player.progress.PlayerID != player.playerID)
							{
								player.progress.PlayerID = player.playerID;
							}
							player.progress.SaveToDisk(player.progress.Serialize());
						}
						byte[] analysisBytes = response.GetNextParameter<byte[]>();
						if (analysisBytes != null)
						{
							player.analysisData.Deserialize(GZipTool.UncompressBytesGZip(analysisBytes));
							if (player.analysisData.PlayerID != player.playerID)
							{
								player.analysisData.PlayerID = player.playerID;
							}
							player.analysisData.SaveToDisk(player.analysisData.Serialize());
						}
						// Avatar and overview follow the two state blobs in the same reply.
						LoadAvatarAndProgressData(response, player);
						// The loaded and current timestamps are set to the server time, and the
						// local points to the server's, so the next GetGameState skips the
						// request.
						player.LoadedServerDataTimeStamp = dataModified;
						player.CurrentKnownServerDataTimeStamp = dataModified;
						player.LocalGraphoPoints = serverGraphoPoints;
						PlayerHandler.SavePlayerToDisk(player);
						PlayerDataSaver.Instance.SaveToDisk();
					}
				}
				else
				{
					/* We didn't get any results */
					if (Game.IsDebugBuild)
					{
						Debug.Log("Player " + player.playerID + " has no state on server.");
					}
					// With nothing on the server, marking the known time as loaded stops repeated
					// requests for this player.
					player.LoadedServerDataTimeStamp = player.CurrentKnownServerDataTimeStamp;
				}
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(GraphoStatusCode.Succeeded, player);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Asks for a token covering every positive player ID in all of the user's groups. The
		/// token is stored in user.playerToken together with the ID list the server returns.
		/// Callbacks here are invoked directly, not through Loom.
		/// </summary>
		public void GetPlayerToken(User user, GetPlayerTokenCallback callback)
		{
			// After more than three refused answers in a row, when playerTokenRetries reaches 4,
			// the call returns NotAuthenticated without contacting the server. One success resets
			// the counter to 0, and communication failures are not counted.
			if (playerTokenRetries > 3)
			{
				callback.Invoke(GraphoStatusCode.NotAuthenticated, user);
				return;
			}
			if (!ServerConnectionAvailable)
			{
				callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, user);
				return;
			}
			if (Game.IsDebugBuild)
			{
				Debug.Log("Get player token");
			}
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYER_TOKEN);
			request.AddParameter(user.AuthToken);
			HashSet<long> playerIDs = new HashSet<long>();
			List<PlayerGroup> playerGroups = user.GetAllPlayerGroups();
			for (int i = 0; i < playerGroups.Count; i++)
			{
				PlayerGroup playerGroup = playerGroups[i];
				if (playerGroup != null)
				{
					foreach (long id in playerGroup.playerIDs)
					{
						// IDs of 0 or below are skipped, and the set drops repeats of players who
						// belong to several groups.
						if (id > 0L && !playerIDs.Contains(id))
						{
							playerIDs.Add(id);
						}
					}
				}
			}
			// With no IDs to ask for, the group contents are logged for diagnosis and
			// NotAuthenticated is returned, with no request sent and no retry counted.
			if (playerIDs.Count <= 0)
			{
				Debug.LogError("GetPlayerToken: Not requesting any players IDs!");
				Debug.Log("Group count: " + playerGroups.Count);
				for (int i = 0; i < playerGroups.Count; i++)
				{
					PlayerGroup playerGroup = playerGroups[i];
					if (playerGroup != null)
					{
						Debug.Log("group: " + playerGroup.groupName);
						foreach (long id in playerGroup.playerIDs)
						{
							Debug.Log("player id: " + id);
						}
					}
				}
				callback.Invoke(GraphoStatusCode.NotAuthenticated, user);
				return;
			}
			foreach (long id2 in playerIDs)
			{
				request.AddParameter(id2);
			}
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, user);
					return;
				}
				if (serverResult != GraphoStatusCode.Succeeded)
				{
					playerTokenRetries++;
					callback.Invoke(serverResult, user);
					return;
				}
				// Reply layout: the token string, then the player IDs it covers, read until the
				// packet ends.
				string token = response.GetNextParameter<string>();
				List<long> tokenPlayerIDs = new List<long>();
				while (response.HasMoreParameters)
				{
					tokenPlayerIDs.Add(response.GetNextParameter<long>());
				}
				user.playerToken = new User.PlayerToken(token, tokenPlayerIDs.ToArray());
				Debug.Log("Player token fetched");
				playerTokenRetries = 0;
				callback.Invoke(GraphoStatusCode.Succeeded, user);
			}, 100f, 0, true);
		}

		/// <summary>
		/// Collects research player IDs page by page, resuming from a local file. Its first line is
		/// the last cursor and its remaining lines are IDs already known. Without a file argument,
		/// a fixed path built from the game ID is used.
		/// </summary>
		public void getPlayerIDsResearch(getPlayerIDsResearchCallback callback, FileInfo playerIDDataFile = null)
		{
			if (playerIDDataFile == null)
			{
				playerIDDataFile = new FileInfo("C:/temp/playerids_" + LaunchConfig.Instance.gameID + ".txt");
			}
			string cursor = null;
			HashSet<long> ids = new HashSet<long>();
			if (playerIDDataFile.Exists)
			{
				try
				{
					// The first line is always taken as the cursor, and later lines that do not
					// parse as a long are skipped.
					using (StreamReader streamReader = new StreamReader(playerIDDataFile.OpenRead(), System.Text.Encoding.UTF8))
					{
						cursor = streamReader.ReadLine();
						while (!streamReader.EndOfStream)
						{
							long res = 0L;
							if (long.TryParse(streamReader.ReadLine(), out res))
							{
								ids.Add(res);
							}
						}
					}
					Debug.Log("Read " + ids.Count + " known IDs");
				}
				catch (FileNotFoundException)
				{
				}
				catch (Exception e)
				{
					// A read error other than a missing file drops the cursor, so paging restarts
					// from the beginning, while IDs parsed before the error are kept.
					cursor = null;
					Debug.LogException(e);
				}
			}
			getPlayerIDsResearch2(cursor, ids, playerIDDataFile, callback);
		}

		/// <summary>
		/// Requests one page after cursor, adds its IDs to knownIDs and calls itself with the new
		/// cursor while pages are non-empty. The file is written only once paging ends, so an
		/// interrupted run resumes from the cursor saved by the last completed run.
		/// </summary>
		private void getPlayerIDsResearch2(string cursor, HashSet<long> knownIDs, FileInfo playerIDDataFile, getPlayerIDsResearchCallback callback)
		{
			int count = 0;
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_PLAYERIDS_RESEARCH);
			request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
			request.AddParameter(cursor);
			Send(UserHandler.Instance.CurrentUser, request, delegate (GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (serverResult == GraphoStatusCode.Succeeded)
				{
					count = response.GetNextParameter<int>();
					for (int i = 0; i < count; i++)
					{
						long item = response.GetNextParameter<long>();
						knownIDs.Add(item);
					}
					// Every successful page ends with the cursor for the next request.
					cursor = response.GetNextParameter<string>();
					// cancelCurrent ends paging after the current page: the flag is cleared, the
					// count forced to 0 and Far_KO reported, and the IDs gathered so far are still
					// written to the file.
					if (cancelCurrent)
					{
						cancelCurrent = false;
						Debug.Log("Canceled getPlayerIDsResearch2");
						count = 0;
						serverResult = GraphoStatusCode.Far_KO;
					}
					if (count > 0)
					{
						Debug.Log("Got " + count + " IDs");
						getPlayerIDsResearch2(cursor, knownIDs, playerIDDataFile, callback);
					}
					else
					{
						WritePlayerKnownIDsFile(cursor, knownIDs, playerIDDataFile);
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(serverResult, knownIDs, false);
						});
					}
				}
				else if (serverResult == GraphoStatusCode.NotAuthorized)
				{
					// When the research listing is refused, the user's own players are collected
					// instead, which sets fetchedUserOwnPlayersOnly in the callback.
					Debug.Log("Trying to fetch own players..");
					ProcessUserOwnedPlayerIDs(knownIDs, cursor, playerIDDataFile, UserHandler.Instance.CurrentUser, callback);
				}
				else
				{
					Debug.LogError("Could not fetch player ids: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, knownIDs, false);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Rewrites the file in full, since FileMode.Create truncates it, and creates its folder if
		/// needed. The cursor line comes first, then one ID per line, the layout
		/// getPlayerIDsResearch reads back. Refresh updates the cached FileInfo so Exists and
		/// Length reflect the new file.
		/// </summary>
		private static void WritePlayerKnownIDsFile(string cursor, HashSet<long> knownIDs, FileInfo playerIDDataFile)
		{
			if (playerIDDataFile != null)
			{
				if (!playerIDDataFile.Directory.Exists)
				{
					playerIDDataFile.Directory.Create();
				}
				using (StreamWriter streamWriter = new StreamWriter(playerIDDataFile.Open(FileMode.Create, FileAccess.Write), System.Text.Encoding.UTF8))
				{
					streamWriter.WriteLine(cursor);
					foreach (long id in knownIDs)
					{
						streamWriter.WriteLine(id);
					}
				}
				playerIDDataFile.Refresh();
				Debug.Log("playerIDDataFile written to " + playerIDDataFile.FullName);
			}
		}

		/// <summary>
		/// Fetches the user's own groups through GetGroupsAndPlayers, adds their player IDs to
		/// knownIDs and saves the file. It then makes sure the user has a player token with player
		/// IDs before reporting. Every outcome passes true as fetchedUserOwnPlayersOnly.
		/// </summary>
		private void ProcessUserOwnedPlayerIDs(HashSet<long> knownIDs, string cursor, FileInfo playerIDDataFile, User user, getPlayerIDsResearchCallback callback)
		{
			GetGroupsAndPlayers(delegate(GraphoStatusCode result, byte statusByte, List<Player> players, List <ProtoPlayerGroupRights > rights)
			{
				if (result != GraphoStatusCode.Succeeded)
				{
					Debug.LogError("Failed to fetch players: " + result);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(result, knownIDs, true);
					});
				}
				else
				{
					foreach (Player player in players)
					{
						knownIDs.Add(player.playerID);
						Debug.Log(" - got player ID " + player.playerID + " / " + player.playerName);
					}
					WritePlayerKnownIDsFile(cursor, knownIDs, playerIDDataFile);
					if (user.playerToken == null || !user.playerToken.HasPlayerIDs)
					{
						Debug.Log("Need to fetch player token..");
						GetPlayerToken(user, delegate(GraphoStatusCode serverResult, User theUser)
						{
							if (serverResult != GraphoStatusCode.Succeeded)
							{
								Debug.LogError("Could not get user token, cannot get the logs: " + serverResult);
								Loom.QueueOnMainThread(delegate
								{
									callback.Invoke(serverResult, knownIDs, true);
								});
							}
							else
							{
								Debug.Log("Player token fetched.");
								Loom.QueueOnMainThread(delegate
								{
									callback.Invoke(GraphoStatusCode.Succeeded, knownIDs, true);
								});
							}
						});
					}
					else
					{
						Loom.QueueOnMainThread(delegate
						{
							callback.Invoke(GraphoStatusCode.Succeeded, knownIDs, true);
						});
					}
				}
			});
		}

		/// <summary>
		/// Returns the stored settings blob as raw bytes; any failure gives a null array.
		/// </summary>
		public void getUserSettings(User user, getUserSettingsCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GET_USER_SETTINGS);
			request.AddParameter(user.AuthToken);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null);
					});
					return;
				}
				if (serverResult == GraphoStatusCode.Succeeded)
				{
					byte[] data = response.GetNextParameter<byte[]>();
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, data);
					});
					return;
				}
				Debug.LogWarning("Could not fetch user settings: " + serverResult);
				Loom.QueueOnMainThread(delegate
				{
					callback.Invoke(serverResult, null);
				});
			}, 100f, 0, true);
		}

		/// <summary>
		/// Uploads the settings blob. An answer of ResearchCodeSizeOverLimit is logged as too much
		/// data, with its byte count. The callback is invoked directly, not through Loom.
		/// </summary>
		public void setUserSettings(User user, byte[] data, setUserSettingsCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SET_USER_SETTINGS);
			request.AddParameter(user.AuthToken);
			request.AddParameter(data);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse);
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					callback.Invoke(GraphoStatusCode.Succeeded);
				}
				else if (serverResult == GraphoStatusCode.ResearchCodeSizeOverLimit)
				{
					Debug.LogError("Too much user settings data! " + data.Length);
					callback.Invoke(serverResult);
				}
				else
				{
					Debug.LogWarning("Could not send user settings: " + serverResult);
					callback.Invoke(serverResult);
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Creates a share of several groups, each with its own rights type, for a target address,
		/// or for an empty one when targetEmail is null. The locale goes along as a string. On
		/// success the server returns an auth code for the share.
		/// </summary>
		public void SharePlayerGroup(User user, string sharerName, List<long> groupIDs, List<GroupRightsType> rightsTypes, string targetEmail, SharePlayersCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SHARE_PLAYER_GROUP);
			request.AddParameter(user.AuthToken);
			request.AddParameter(sharerName);
			if (targetEmail == null)
			{
				request.AddParameter(string.Empty);
			}
			else
			{
				request.AddParameter(targetEmail);
			}
			request.AddParameter(LaunchConfig.Instance.Locale.ToString());
			// The count is followed by ID and rights-type pairs, and rightsTypes is read at the
			// same index as groupIDs, so it needs at least as many entries.
			request.AddParameter(groupIDs.Count);
			for (int i = 0; i < groupIDs.Count; i++)
			{
				request.AddParameter(groupIDs[i]);
				request.AddParameter((int) rightsTypes[i]);
			}
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null);
					});
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					string authCode = response.GetNextParameter<string>();
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, authCode);
					});
				}
				else if (serverResult == GraphoStatusCode.NotAuthorized)
				{
					Debug.LogError("No rights to group!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
				else if (serverResult == GraphoStatusCode.InvalidEmail)
				{
					Debug.LogError("Invalid email address!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
				else
				{
					Debug.LogWarning("Could not share player group: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Same request shape as SharePlayerGroup, but with plain player IDs and no rights types. A
		/// failure other than NotAuthorized or InvalidEmail may carry a reason string, which is
		/// only logged.
		/// </summary>
		public void SharePlayers(User user, string sharerName, List<long> playerIDs, string targetEmail, SharePlayersCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SHARE_PLAYER);
			request.AddParameter(user.AuthToken);
			request.AddParameter(sharerName);
			if (targetEmail == null)
			{
				request.AddParameter(string.Empty);
			}
			else
			{
				request.AddParameter(targetEmail);
			}
			request.AddParameter(LaunchConfig.Instance.Locale.ToString());
			request.AddParameter(playerIDs.Count);
			foreach (long id in playerIDs)
			{
				request.AddParameter(id);
			}
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null);
					});
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					string authCode = response.GetNextParameter<string>();
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, authCode);
					});
				}
				else if (serverResult == GraphoStatusCode.NotAuthorized)
				{
					Debug.LogError("No rights to player");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
				else if (serverResult == GraphoStatusCode.InvalidEmail)
				{
					Debug.LogError("Invalid email address!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
				else
				{
					string reason = null;
					if (response.HasMoreParameters)
					{
						reason = response.GetNextParameter<string>();
					}
					Debug.LogWarning("Could not share players: " + serverResult + ", " + reason);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Lists the shares matching authCode. Each share is read as sharer name, target address,
		/// auth code and a type byte. Type 1 is followed by a count and that many group names, and
		/// type 2 by a count and that many player names.
		/// </summary>
		public void ListPendingShares(User user, string authCode, ListPendingSharesCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.LIST_PENDING_SHARES);
			request.AddParameter(user.AuthToken);
			request.AddParameter(authCode);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null);
					});
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					int shareCount = response.GetNextParameter<int>();
					List<PendingShare> shares = new List<PendingShare>(shareCount);
					for (int i = 0; i < shareCount; i++)
					{
						PendingShare pendingShare = new PendingShare();
						pendingShare.sharerName = response.GetNextParameter<string>();
						pendingShare.targetEmail = response.GetNextParameter<string>();
						pendingShare.authCode = response.GetNextParameter<string>();
						byte shareKind = response.GetNextParameter<byte>();
						if (shareKind == 1)
						{
							int groupNameCount = response.GetNextParameter<int>();
							pendingShare.groupNames = new List<string>(groupNameCount);
							for (int j = 0; j < groupNameCount; j++)
							{
								pendingShare.groupNames.Add(response.GetNextParameter<string>());
							}
						}
						else
						{
							if (shareKind != 2)
							{
								continue;
							}
							int playerNameCount = response.GetNextParameter<int>();
							pendingShare.playerNames = new List<string>(playerNameCount);
							for (int j = 0; j < playerNameCount; j++)
							{
								pendingShare.playerNames.Add(response.GetNextParameter<string>());
							}
						}
						shares.Add(pendingShare);
					}
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, shares);
					});
				}
				else if (serverResult == GraphoStatusCode.PossibleHackingAttempt)
				{
					Debug.LogError("User ID mismatch!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
				else
				{
					Debug.LogWarning("Could not fetch pending shares: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Lists the shares this user created, using the same record layout and callback type as
		/// ListPendingShares.
		/// </summary>
		public void ListCreatedShares(User user, ListPendingSharesCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.LIST_CREATED_SHARES);
			request.AddParameter(user.AuthToken);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, null);
					});
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					int shareCount = response.GetNextParameter<int>();
					List<PendingShare> shares = new List<PendingShare>(shareCount);
					for (int i = 0; i < shareCount; i++)
					{
						PendingShare pendingShare = new PendingShare();
						pendingShare.sharerName = response.GetNextParameter<string>();
						pendingShare.targetEmail = response.GetNextParameter<string>();
						pendingShare.authCode = response.GetNextParameter<string>();
						byte shareKind = response.GetNextParameter<byte>();
						if (shareKind == 1)
						{
							int groupNameCount = response.GetNextParameter<int>();
							pendingShare.groupNames = new List<string>(groupNameCount);
							for (int j = 0; j < groupNameCount; j++)
							{
								pendingShare.groupNames.Add(response.GetNextParameter<string>());
							}
						}
						else
						{
							if (shareKind != 2)
							{
								continue;
							}
							int playerNameCount = response.GetNextParameter<int>();
							pendingShare.playerNames = new List<string>(playerNameCount);
							for (int j = 0; j < playerNameCount; j++)
							{
								pendingShare.playerNames.Add(response.GetNextParameter<string>());
							}
						}
						shares.Add(pendingShare);
					}
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, shares);
					});
				}
				else if (serverResult == GraphoStatusCode.PossibleHackingAttempt)
				{
					Debug.LogError("User ID mismatch!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
				else
				{
					Debug.LogWarning("Could not fetch pending shares: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, null);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Accepts or declines the share named by authCode. On success the callback echoes accept,
		/// and every failure reports false.
		/// </summary>
		public void ConfirmShare(User user, string authCode, bool accept, ConfirmShareCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.CONFIRM_SHARE);
			request.AddParameter(user.AuthToken);
			request.AddParameter(authCode);
			request.AddParameter(accept);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse, false);
					});
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded, accept);
					});
				}
				else if (serverResult == GraphoStatusCode.NotFound)
				{
					Debug.LogError("Invalid auth code!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, false);
					});
				}
				else if (serverResult == GraphoStatusCode.PossibleHackingAttempt)
				{
					Debug.LogError("Invalid user ID!");
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, false);
					});
				}
				else
				{
					Debug.LogWarning("Could not confirm share: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult, false);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Sends a new PIN for the player. Success, NotFound and communication failure are passed
		/// on to the callback.
		/// </summary>
		public void SetPlayerPIN(User user, long playerID, string playerPIN, SetPINCallback callback)
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SET_PLAYER_PIN);
			request.AddParameter(user.AuthToken);
			request.AddParameter(playerID);
			request.AddParameter(playerPIN);
			Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
			{
				if (response == null || serverResult == GraphoStatusCode.CommunicationFailedOrInvalidResponse)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.CommunicationFailedOrInvalidResponse);
					});
				}
				else if (serverResult == GraphoStatusCode.Succeeded)
				{
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(GraphoStatusCode.Succeeded);
					});
				}
				else if (serverResult == GraphoStatusCode.NotFound)
				{
					Debug.LogWarning("Could not change player PIN: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult);
					});
				}
				else
				{
					Debug.LogWarning("Could not change player PIN: " + serverResult);
					Loom.QueueOnMainThread(delegate
					{
						callback.Invoke(serverResult);
					});
				}
			}, 100f, 0, true);
		}

		/// <summary>
		/// Fixed at 11 here, so every version test above is taken with that value: 9 for the shared
		/// flag, 10 for the data version and 11 for tick timestamps.
		/// </summary>
		protected override int ProtocolVersion
		{
			get { return 11; }
		}

		public enum GetGameStateResult
		{
			succeeded,
			connectiondown,
			otherfailure
		}

		public delegate void AddPlayerGroupCallback(GraphoStatusCode result, string groupName, long groupID);

		public delegate void SharePlayersCallback(GraphoStatusCode result, string authCode);

		public delegate void UpdatePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);
		public delegate void RenamePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);
		public delegate void RemovePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);
		/// <summary>
		/// oldID is the player's ID as sent, and newPlayerID is the server's, equal to oldID on
		/// failure.
		/// </summary>
		public delegate void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID);
		public delegate void RenamePlayerCallback(GraphoStatusCode result, Player player);
		public delegate void GetGroupsAndPlayersCallback(GraphoStatusCode result, byte statusByte, List<Player> players, List<ProtoPlayerGroupRights> rights);
		public delegate void GetPlayersCallback(GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps);
		public delegate void GetResearchCodesCallback(GraphoStatusCode result, List<string> researchCodes);
		public delegate void GetPlayerProfilesCallback(GraphoStatusCode result, List<Player> updatedPlayers);
		/// <summary>
		/// The local values are always the player's. The server version, time and points are filled
		/// only for conflicts and success, and are otherwise 0, DateTime.MinValue and 0.
		/// </summary>
		public delegate void SetGameStateCallback(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints);
		public delegate void GetGameStateCallback(GraphoStatusCode result, Player player);
		/// <summary>
		/// fetchedUserOwnPlayersOnly is true when the IDs came from the user's own groups instead
		/// of the research listing.
		/// </summary>
		public delegate void getPlayerIDsResearchCallback(GraphoStatusCode result, HashSet<long> players, bool fetchedUserOwnPlayersOnly);
		public delegate void ValidateCallback(GraphoStatusCode result);
		public delegate void getUserSettingsCallback(GraphoStatusCode result, byte[] data);
		public delegate void setUserSettingsCallback(GraphoStatusCode result);
		public delegate void GetPlayerTokenCallback(GraphoStatusCode result, User user);
		public delegate void ListPendingSharesCallback(GraphoStatusCode result, List<PendingShare> shares);
		public delegate void ConfirmShareCallback(GraphoStatusCode result, bool accepted);
		public delegate void SetPINCallback(GraphoStatusCode result);

		public const byte PENDING_SHARES = 1;
		/// <summary>
		/// The one shared instance behind Instance, replaced by CreateNewInstance and cleared by
		/// ShutDown.
		/// </summary>
		private static GameServer connection;
		/// <summary>
		/// Counts consecutive refused token answers on this instance; GetPlayerToken stops asking
		/// once it passes 3 and resets it on success.
		/// </summary>
		private int playerTokenRetries;
	}
}
