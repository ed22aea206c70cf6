/*
 * The game server's commands of the stand-in: groups, players, game states, mini logs, player
 * tokens, shares and PINs, each checked against the rights of the user whose auth token came with
 * the request. A user may reach a player it registered or one in a group it has rights to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.connection;
using R = QuateVia.connection.GraphoResponsePacket;
using S = QuateVia.connection.GraphoStatusCode;

namespace StandIn.Server
{
	public partial class ServerData
	{
		private IEnumerable<Group> GroupsOf(Account user)
		{
			return groups.Values.Where(g => g.rights.ContainsKey(user.id));
		}

		private Group OwnGroup(Account user, string name)
		{
			var group = new Group { id = nextID++, owner = user.id, name = name };
			group.rights[user.id] = 1;
			groups[group.id] = group;
			return group;
		}

		/// <summary>
		/// -1 and -2 name the user's own default and archived groups.
		/// </summary>
		private Group FindGroup(Account user, long id)
		{
			Group group;
			if (id == -1 || id == -2)
				return id == -1 ? user.defaultGroup : user.archivedGroup;
			return groups.TryGetValue(id, out group) ? group : null;
		}

		private static long WireID(Account user, Group group)
		{
			return group == user.defaultGroup ? -1 : group == user.archivedGroup ? -2 : group.id;
		}

		private PlayerRecord Reachable(Account user, long playerID)
		{
			PlayerRecord player;
			if (!players.TryGetValue(playerID, out player))
				return null;
			return player.owner == user.id || GroupsOf(user).Any(g => g.players.Contains(playerID)) ? player : null;
		}

		private S RunGame(GraphoServerCommands command, Account user, R req, List<object> reply)
		{
			Group group;
			PlayerRecord player;
			switch (command)
			{
			case GraphoServerCommands.VALIDATE_CODE:
				string code = req.GetNextParameter<string>();
				if (string.IsNullOrEmpty(code) || !code.All(char.IsLetterOrDigit))
					return S.INVALID_REQUEST;
				return code.Length > 32 ? S.ResearchCodeSizeOverLimit : S.OK;
			case GraphoServerCommands.ADD_GROUP:
				string groupName = req.GetNextParameter<string>();
				if (string.IsNullOrWhiteSpace(groupName))
					return S.ERR_INVALID_NAME;
				reply.Add(OwnGroup(user, groupName).id);
				return S.OK;
			case GraphoServerCommands.UPDATE_GROUP:
			case GraphoServerCommands.CHANGE_GROUP_NAME:
			case GraphoServerCommands.REMOVE_GROUP:
				group = FindGroup(user, req.GetNextParameter<long>());
				if (group == null)
					return S.NotFound;
				if (!group.rights.ContainsKey(user.id))
					return S.NotAuthorized;
				return ChangeGroup(command, user, group, req);
			case GraphoServerCommands.REGISTER_PLAYER: return RegisterPlayer(user, req, reply);
			case GraphoServerCommands.CHANGE_PLAYER_NAME:
			case GraphoServerCommands.SET_PLAYER_PIN:
				player = Reachable(user, req.GetNextParameter<long>());
				if (player == null)
					return command == GraphoServerCommands.SET_PLAYER_PIN ? S.NotFound : S.NotAuthorized;
				if (command == GraphoServerCommands.SET_PLAYER_PIN)
					player.passCode = req.GetNextParameter<string>();
				else
					player.name = req.GetNextParameter<string>();
				return S.OK;
			case GraphoServerCommands.GET_GROUPS_AND_PLAYERS:
				List<Group> mine = GroupsOf(user).OrderBy(g => g.id).ToList();
				reply.Add((byte)0);
				reply.Add(mine.Count);
				foreach (Group g in mine)
				{
					reply.Add(WireID(user, g));
					reply.Add(g.name);
					reply.Add(g.rights[user.id]);
					if (version >= 9)
						reply.Add(g.shared);
					reply.Add(g.players.Count);
					reply.AddRange(g.players.Cast<object>());
				}
				return S.OK;
			case GraphoServerCommands.GET_PLAYERS:
				groupName = req.GetNextParameter<string>();
				bool stamps = req.GetNextParameter<bool>();
				group = GroupsOf(user).FirstOrDefault(g => g.name == groupName);
				if (group == null)
					return S.NotFound;
				foreach (long id in group.players)
				{
					reply.Add(id);
					if (stamps)
						reply.Add(players[id].state != null ? players[id].state.modified : Epoch);
				}
				return S.OK;
			case GraphoServerCommands.GET_RESEARCH_CODES:
				while (req.HasMoreParameters)
				{
					player = Reachable(user, req.GetNextParameter<long>());
					if (player == null)
					{
						reply.Clear();
						reply.Add("No rights to a player");
						return S.NotAuthorized;
					}
					reply.Add(player.researchCode ?? "");
				}
				return S.OK;
			case GraphoServerCommands.GET_PLAYER_PROFILES:
				while (req.HasMoreParameters)
				{
					player = Reachable(user, req.GetNextParameter<long>());
					req.GetNextParameter<DateTime>();
					if (player != null)
						AddProfile(user, player, reply);
				}
				return S.OK;
			case GraphoServerCommands.SEND_MINILOGS:
			case GraphoServerCommands.GET_MINILOGS:
				player = Reachable(user, req.GetNextParameter<long>());
				if (player == null)
					return S.NO_ACCESS;
				return command == GraphoServerCommands.SEND_MINILOGS ? StoreLogs(player.miniLogs, req, reply) : ListLogs(player.miniLogs, req, reply);
			case GraphoServerCommands.SET_GAMESTATE: return SetGameState(user, req, reply);
			case GraphoServerCommands.GET_GAMESTATE:
				player = Reachable(user, req.GetNextParameter<long>());
				if (player == null)
					return S.NotAuthorized;
				if (player.state != null)
				{
					reply.Add(player.state.version);
					reply.Add(player.state.modified);
					reply.Add(player.state.points);
					reply.Add(player.state.progress);
					reply.Add(player.state.analysis);
					reply.Add(player.avatar);
					reply.Add(player.overview);
				}
				return S.OK;
			case GraphoServerCommands.GET_PLAYER_TOKEN:
				var granted = new HashSet<long>();
				while (req.HasMoreParameters)
				{
					long id = req.GetNextParameter<long>();
					if (Reachable(user, id) != null)
						granted.Add(id);
				}
				if (granted.Count == 0)
					return S.NO_ACCESS;
				string token = NewToken();
				playerTokens[token] = new PlayerToken { user = user.id, players = granted };
				reply.Add(token);
				reply.AddRange(granted.Cast<object>());
				return S.OK;
			case GraphoServerCommands.GET_PLAYERIDS_RESEARCH:
				// The stand-in has no research accounts.
				return S.NotAuthorized;
			case GraphoServerCommands.SHARE_PLAYER_GROUP:
			case GraphoServerCommands.SHARE_PLAYER:
				return CreateShare(command, user, req, reply);
			case GraphoServerCommands.LIST_PENDING_SHARES:
				string authCode = req.GetNextParameter<string>();
				List<Share> pending = shares.Where(s => string.IsNullOrEmpty(authCode) ? string.Equals(s.target, user.email, StringComparison.OrdinalIgnoreCase) : SameCode(s.code, authCode)).ToList();
				// A code that names no share is answered as the client's code dialog expects.
				if (!string.IsNullOrEmpty(authCode) && pending.Count == 0)
					return S.ERR_NO_RELATIONSHIP;
				return ListShares(user, pending, reply);
			case GraphoServerCommands.LIST_CREATED_SHARES:
				return ListShares(user, shares.Where(s => s.sharer == user.id), reply);
			case GraphoServerCommands.CONFIRM_SHARE: return ConfirmShare(user, req);
			default: return S.INVALID_REQUEST;
			}
		}

		private S ChangeGroup(GraphoServerCommands command, Account user, Group group, R req)
		{
			if (command == GraphoServerCommands.CHANGE_GROUP_NAME)
			{
				string name = req.GetNextParameter<string>();
				if (string.IsNullOrWhiteSpace(name))
					return S.ERR_INVALID_NAME;
				group.name = name;
			}
			else if (command == GraphoServerCommands.REMOVE_GROUP)
			{
				// The owner removes the group; a user it was shared with only drops its rights.
				if (group.owner == user.id)
					groups.Remove(group.id);
				else
					group.rights.Remove(user.id);
			}
			else
			{
				var ids = new List<long>();
				int count = req.GetNextParameter<int>();
				for (int i = 0; i < count; i++)
					ids.Add(req.GetNextParameter<long>());
				if (ids.Any(id => Reachable(user, id) == null))
					return S.NotAuthorized;
				group.players = ids;
			}
			return S.OK;
		}

		private S RegisterPlayer(Account user, R req, List<object> reply)
		{
			var player = new PlayerRecord { owner = user.id, name = req.GetNextParameter<string>(), gender = req.GetNextParameter<byte>() };
			req.GetNextParameter<long>(); // the client's local ID
			req.GetNextParameter<bool>(); // excluded from analysis
			player.researchCode = req.GetNextParameter<string>();
			player.avatar = req.GetNextParameter<byte[]>();
			req.GetNextParameter<long>();
			DateTime created = req.GetNextParameter<DateTime>();
			player.createdTicks = version >= 11 ? req.GetNextParameter<long>() : created.Ticks;
			player.passCode = req.GetNextParameter<string>();
			var toGroups = new List<Group>();
			int count = req.GetNextParameter<byte>();
			for (int i = 0; i < count; i++)
			{
				Group group = FindGroup(user, req.GetNextParameter<long>());
				if (group == null || !group.rights.ContainsKey(user.id))
					return S.NotAuthorized;
				toGroups.Add(group);
			}
			if (string.IsNullOrWhiteSpace(player.name))
				return S.ERR_INVALID_NAME;
			player.id = nextID++;
			players[player.id] = player;
			// The player is in its user's default group too, as the client keeps it.
			foreach (Group group in toGroups.Append(user.defaultGroup).Distinct())
				group.players.Add(player.id);
			reply.Add(player.id);
			return S.OK;
		}

		private void AddProfile(Account user, PlayerRecord player, List<object> reply)
		{
			reply.Add(player.id);
			reply.Add(player.researchCode ?? "");
			reply.Add(player.name);
			reply.Add(player.gender);
			reply.Add(player.state != null ? player.state.modified : Epoch);
			reply.Add(player.avatar ?? new byte[0]);
			reply.Add(player.overview ?? new byte[0]);
			reply.Add(player.miniLogs.Count > 0 ? player.miniLogs.Max(l => l.stamp) : Epoch);
			if (version >= 11)
				reply.Add(player.createdTicks);
			else
				reply.Add(new DateTime(player.createdTicks, DateTimeKind.Utc));
			reply.Add(player.passCode ?? "");
			reply.Add(player.owner != user.id);
			if (version >= 10)
				reply.Add(player.state != null ? player.state.version : 0);
		}

		/// <summary>
		/// Unless forced, a state based on an older server state, or with fewer points than the
		/// server's, is refused with the server's version, time and points.
		/// </summary>
		private S SetGameState(Account user, R req, List<object> reply)
		{
			PlayerRecord player = Reachable(user, req.GetNextParameter<long>());
			if (player == null)
				return S.NotAuthorized;
			var state = new GameState { version = req.GetNextParameter<int>() };
			DateTime basedOn = req.GetNextParameter<DateTime>();
			state.progress = req.GetNextParameter<byte[]>();
			state.analysis = req.GetNextParameter<byte[]>();
			state.points = req.GetNextParameter<long>();
			byte[] avatar = req.GetNextParameter<byte[]>();
			byte[] overview = req.GetNextParameter<byte[]>();
			bool force = req.GetNextParameter<bool>();
			GameState old = player.state;
			if (old != null && !force && (old.modified > basedOn || state.points < old.points))
			{
				reply.Add(old.version);
				reply.Add(old.modified);
				reply.Add(old.points);
				return old.modified > basedOn ? S.DataClaimedOlderThanServerData : S.DataClaimedLocalGraphoPointsLessThanServerGraphoPoints;
			}
			state.modified = Now();
			player.state = state;
			player.avatar = avatar;
			player.overview = overview;
			reply.Add(state.modified);
			return S.OK;
		}

		private S CreateShare(GraphoServerCommands command, Account user, R req, List<object> reply)
		{
			var share = new Share { sharer = user.id, sharerName = req.GetNextParameter<string>(), target = req.GetNextParameter<string>() };
			req.GetNextParameter<string>(); // locale of the mail a real server would send
			share.type = command == GraphoServerCommands.SHARE_PLAYER_GROUP ? (byte)1 : (byte)2;
			int count = req.GetNextParameter<int>();
			for (int i = 0; i < count; i++)
			{
				long id = req.GetNextParameter<long>();
				Group group;
				if (share.type == 1)
				{
					share.rights.Add(req.GetNextParameter<int>());
					if (!groups.TryGetValue(id, out group) || group.owner != user.id)
						return S.NotAuthorized;
				}
				else if (Reachable(user, id) == null)
					return S.NotAuthorized;
				share.ids.Add(id);
			}
			if (!string.IsNullOrEmpty(share.target) && share.target.IndexOf('@') <= 0)
				return S.InvalidEmail;
			// Three groups of four, as the client's code dialog takes them (with or without the dashes).
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			do
				share.code = string.Join("-", Enumerable.Range(0, 3).Select(_ => new string(Enumerable.Range(0, 4).Select(__ => letters[random.Next(letters.Length)]).ToArray())));
			while (shares.Any(s => s.code == share.code));
			shares.Add(share);
			reply.Add(share.code);
			return S.OK;
		}

		/// <summary>
		/// A code as the user typed it, with or without its dashes.
		/// </summary>
		private static bool SameCode(string code, string typed)
		{
			return typed != null && code.Replace("-", "") == typed.Trim().Replace("-", "");
		}

		private S ListShares(Account user, IEnumerable<Share> found, List<object> reply)
		{
			List<Share> list = found.ToList();
			reply.Add(list.Count);
			foreach (Share share in list)
			{
				reply.Add(share.sharerName ?? "");
				reply.Add(share.target ?? "");
				reply.Add(share.code);
				reply.Add(share.type);
				reply.Add(share.ids.Count);
				foreach (long id in share.ids)
					reply.Add(share.type == 1 ? (groups.ContainsKey(id) ? groups[id].name : "") : (players.ContainsKey(id) ? players[id].name : ""));
			}
			return S.OK;
		}

		/// <summary>
		/// An accepted group share gives the user the rights the sharer chose; accepted players
		/// come in a new shared group named after the sharer. Either way the share is used up.
		/// </summary>
		private S ConfirmShare(Account user, R req)
		{
			string code = req.GetNextParameter<string>();
			Share share = shares.FirstOrDefault(s => SameCode(s.code, code));
			if (share == null)
				return S.NotFound;
			if (share.sharer == user.id || (!string.IsNullOrEmpty(share.target) && !string.Equals(share.target, user.email, StringComparison.OrdinalIgnoreCase)))
				return S.PossibleHackingAttempt;
			shares.Remove(share);
			if (!req.GetNextParameter<bool>())
				return S.OK;
			if (share.type == 1)
			{
				for (int i = 0; i < share.ids.Count; i++)
				{
					Group group;
					if (groups.TryGetValue(share.ids[i], out group))
					{
						group.rights[user.id] = share.rights[i];
						group.shared = true;
					}
				}
			}
			else
			{
				Group group = OwnGroup(user, share.sharerName);
				group.shared = true;
				group.players = share.ids.ToList();
			}
			return S.OK;
		}
	}
}
