/*
 * What the stand-in servers keep, in memory: accounts with their tokens, groups, players with their
 * game states and logs, shares and user settings. Run answers one command: it reads the request's
 * parameters in the order the client writes them and fills the reply in the order the client reads
 * it (see AuthServer, GameServer, LogServer and GraphoServerConnection of part 005). Every command
 * but the time beacon, register, login, refresh and password request starts with an auth token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using QuateVia.connection;
using R = QuateVia.connection.GraphoResponsePacket;
using S = QuateVia.connection.GraphoStatusCode;

namespace StandIn.Server
{
	public partial class ServerData
	{
		/// <summary>
		/// Each account has its own default group (the players it registers) and archived group,
		/// named "ID_default" and "ID_archived" as the client names them; to their owner they go
		/// by the IDs -1 and -2, as the client knows them (PlayerGroup.DEFAULT_GROUP_ID and
		/// ARCHIVED_GROUP_ID).
		/// </summary>
		private class Account { public long id; public string email, password; public byte[] settings = new byte[0]; public Group defaultGroup, archivedGroup; }
		private class LogFile { public string name; public byte[] content; public DateTime stamp; }
		private class GameState { public int version; public DateTime modified; public long points; public byte[] progress, analysis; }
		private class PlayerRecord
		{
			public long id, owner, createdTicks;
			public string name, researchCode, passCode;
			public byte gender;
			public byte[] avatar, overview;
			public GameState state;
			public List<LogFile> miniLogs = new List<LogFile>(), logs = new List<LogFile>();
		}
		private class Group { public long id, owner; public string name; public bool shared; public List<long> players = new List<long>(); public Dictionary<long, int> rights = new Dictionary<long, int>(); }
		private class Share { public string code, sharerName, target; public long sharer; public byte type; public List<long> ids = new List<long>(); public List<int> rights = new List<int>(); }
		private class PlayerToken { public long user; public HashSet<long> players; }

		private readonly StandInServer host;
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Account> authTokens = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> refreshTokens = new Dictionary<string, Account>();
		/// <summary>
		/// Refresh tokens a password change logged out: the client asks for the password again
		/// (BadAuthentication), while an unknown token logs the user out (INVALIDREFRESHTOKEN).
		/// </summary>
		private readonly HashSet<string> expiredRefreshTokens = new HashSet<string>();
		private readonly Dictionary<string, PlayerToken> playerTokens = new Dictionary<string, PlayerToken>();
		private readonly Dictionary<long, PlayerRecord> players = new Dictionary<long, PlayerRecord>();
		private readonly Dictionary<long, Group> groups = new Dictionary<long, Group>();
		private readonly List<Share> shares = new List<Share>();
		private readonly Dictionary<int, byte[]> files = new Dictionary<int, byte[]>();
		private readonly Random random = new Random();
		private long nextID = 1000;
		private DateTime lastStamp;
		/// <summary>
		/// Protocol version of the request being answered; older versions lack some fields.
		/// </summary>
		private int version;

		public ServerData(StandInServer host)
		{
			this.host = host;
		}

		private static readonly DateTime Epoch = R.ConvertJavaMilliSecondToDateTime(0);

		/// <summary>
		/// The current time at the wire's millisecond precision, always later than the one before,
		/// so stamps compare alike on both sides and two uploads never share one.
		/// </summary>
		private DateTime Now()
		{
			DateTime now = R.ConvertJavaMilliSecondToDateTime(R.ConvertDateTimeToJavaMilliSecond(DateTime.UtcNow));
			if (now <= lastStamp)
				now = lastStamp.AddMilliseconds(1);
			return lastStamp = now;
		}

		private string NewToken()
		{
			return Guid.NewGuid().ToString("N");
		}

		public S Run(GraphoServerCommands command, int version, R req, List<object> reply)
		{
			this.version = version;
			switch (command)
			{
			case GraphoServerCommands.BEACONGETTIME: reply.Add(Now()); return S.OK;
			case GraphoServerCommands.registeruser: return RegisterUser(req, reply);
			case GraphoServerCommands.login: return Login(req, reply);
			case GraphoServerCommands.refresh: return Refresh(req, reply);
			case GraphoServerCommands.passwordrequest:
				return accounts.ContainsKey(req.GetNextParameter<string>()) ? S.OK : S.NotFound;
			}
			Account user;
			if (!authTokens.TryGetValue(req.GetNextParameter<string>() ?? "", out user))
				return S.INVALIDAUTHTOKEN;
			switch (command)
			{
			case GraphoServerCommands.removerefresh:
				return refreshTokens.Remove(req.GetNextParameter<string>() ?? "") ? S.OK : S.NotFound;
			case GraphoServerCommands.changepassword: return ChangePassword(user, req);
			case GraphoServerCommands.deleteuser: return DeleteUser(user, req);
			case GraphoServerCommands.verifypassword:
				return req.GetNextParameter<string>() == user.password ? S.OK : S.InvalidEmailAddress;
			case GraphoServerCommands.StreamPlayerLogs:
			case GraphoServerCommands.GetPlayerLogs:
				return PlayerLogs(command, user, req, reply);
			case GraphoServerCommands.GET_USER_SETTINGS: reply.Add(user.settings); return S.OK;
			case GraphoServerCommands.SET_USER_SETTINGS:
				byte[] settings = req.GetNextParameter<byte[]>();
				if (settings.Length > 64 * 1024)
					return S.ResearchCodeSizeOverLimit;
				user.settings = settings;
				return S.OK;
			default: return RunGame(command, user, req, reply);
			}
		}

		private S RegisterUser(R req, List<object> reply)
		{
			string email = req.GetNextParameter<string>();
			string password = req.GetNextParameter<string>();
			if (string.IsNullOrEmpty(email) || email.IndexOf('@') <= 0)
				return S.InvalidEmailAddress;
			if (accounts.ContainsKey(email))
				return S.DBObjectAlreadyExists;
			if (password == null || password.Length < 6)
				return S.PasswordNotComplexEnough;
			var account = new Account { id = nextID++, email = email, password = password };
			account.defaultGroup = OwnGroup(account, account.id + "_default");
			account.archivedGroup = OwnGroup(account, account.id + "_archived");
			accounts[email] = account;
			reply.Add(account.id);
			return S.OK;
		}

		private S Login(R req, List<object> reply)
		{
			Account account;
			string email = req.GetNextParameter<string>();
			string password = req.GetNextParameter<string>();
			if (email == null || !accounts.TryGetValue(email, out account) || account.password != password)
				return S.AUTHDENIED;
			string refresh = NewToken(), auth = NewToken();
			refreshTokens[refresh] = account;
			authTokens[auth] = account;
			reply.Add(account.id);
			reply.Add(refresh);
			reply.Add(auth);
			return S.OK;
		}

		private S Refresh(R req, List<object> reply)
		{
			Account account;
			string token = req.GetNextParameter<string>() ?? "";
			if (!refreshTokens.TryGetValue(token, out account))
				return expiredRefreshTokens.Contains(token) ? S.BadAuthentication : S.INVALIDREFRESHTOKEN;
			string auth = NewToken();
			authTokens[auth] = account;
			reply.Add(auth);
			return S.OK;
		}

		private S ChangePassword(Account user, R req)
		{
			string newPassword = req.GetNextParameter<string>();
			if (req.GetNextParameter<string>() != user.password)
				return S.InvalidEmailAddress;
			if (newPassword == null || newPassword.Length < 6)
				return S.PasswordNotComplexEnough;
			user.password = newPassword;
			if (req.GetNextParameter<bool>())
			{
				expiredRefreshTokens.UnionWith(refreshTokens.Where(t => t.Value == user).Select(t => t.Key));
				DropTokens(refreshTokens, user);
			}
			return S.OK;
		}

		private S DeleteUser(Account user, R req)
		{
			string email = req.GetNextParameter<string>();
			if (!string.Equals(email, user.email, StringComparison.OrdinalIgnoreCase) || req.GetNextParameter<string>() != user.password)
				return S.InvalidEmailAddress;
			accounts.Remove(user.email);
			DropTokens(refreshTokens, user);
			DropTokens(authTokens, user);
			return S.OK;
		}

		private static void DropTokens(Dictionary<string, Account> tokens, Account user)
		{
			foreach (string token in tokens.Where(t => t.Value == user).Select(t => t.Key).ToList())
				tokens.Remove(token);
		}

		/// <summary>
		/// Log files listed for download are served at /files/N, N being the key here.
		/// </summary>
		public byte[] GetFile(string path)
		{
			int key;
			lock (this)
			{
				byte[] content;
				if (path.StartsWith("/files/") && int.TryParse(path.Substring(7), out key) && files.TryGetValue(key, out content))
					return content;
			}
			return null;
		}

		/// <summary>
		/// Stores uploaded log files (a file of the same name is replaced) and answers the stamp of
		/// the latest log before the upload, then the new latest stamp.
		/// </summary>
		private S StoreLogs(List<LogFile> logs, R req, List<object> reply)
		{
			DateTime before = logs.Count > 0 ? logs.Max(l => l.stamp) : Epoch;
			int count = req.GetNextParameter<int>();
			for (int i = 0; i < count; i++)
			{
				var file = new LogFile { name = Path.GetFileName(req.GetNextParameter<string>()), content = req.GetNextParameter<byte[]>(), stamp = Now() };
				logs.RemoveAll(l => l.name == file.name);
				logs.Add(file);
			}
			reply.Add(before);
			reply.Add(logs.Count > 0 ? logs.Max(l => l.stamp) : Epoch);
			return S.OK;
		}

		/// <summary>
		/// Lists at most batchSize logs after the cursor (the count already listed), each packed in
		/// a file of its own as the client unpacks it: big-endian name length, UTF-8 name,
		/// big-endian content length, content.
		/// </summary>
		private S ListLogs(List<LogFile> logs, R req, List<object> reply)
		{
			int start;
			string cursor = req.GetNextParameter<string>();
			int.TryParse(cursor, out start);
			int batchSize = req.GetNextParameter<int>();
			List<LogFile> batch = logs.OrderBy(l => l.stamp).Skip(start).Take(Math.Max(batchSize, 0)).ToList();
			reply.Add((start + batch.Count).ToString());
			reply.Add(batch.Count);
			foreach (LogFile log in batch)
			{
				using (var ms = new MemoryStream())
				using (var writer = new BinaryWriter(ms))
				{
					byte[] name = Encoding.UTF8.GetBytes(log.name);
					writer.Write(IPAddress.HostToNetworkOrder(name.Length));
					writer.Write(name);
					writer.Write(IPAddress.HostToNetworkOrder(log.content.Length));
					writer.Write(log.content);
					writer.Flush();
					int key = files.Count + 1;
					files[key] = ms.ToArray();
					reply.Add((long)files[key].Length);
					reply.Add(host.BaseURL + "files/" + key);
				}
			}
			reply.Add(batch.Count > 0 ? batch[batch.Count - 1].stamp : (logs.Count > 0 ? logs.Max(l => l.stamp) : Epoch));
			reply.Add(start + batch.Count < logs.Count);
			return S.OK;
		}

		/// <summary>
		/// Full logs go with a player token from GET_PLAYER_TOKEN that must cover the player.
		/// </summary>
		private S PlayerLogs(GraphoServerCommands command, Account user, R req, List<object> reply)
		{
			long playerID = req.GetNextParameter<long>();
			PlayerToken token;
			if (!playerTokens.TryGetValue(req.GetNextParameter<string>() ?? "", out token) || token.user != user.id)
				return S.INVALIDTOKEN;
			PlayerRecord player;
			if (!token.players.Contains(playerID) || !players.TryGetValue(playerID, out player))
				return S.NO_ACCESS;
			return command == GraphoServerCommands.StreamPlayerLogs ? StoreLogs(player.logs, req, reply) : ListLogs(player.logs, req, reply);
		}
	}
}
