// The accounts, sync and log jobs through the client's own connection classes (AuthServer,
// GameServer, LogServer) against the stand-in servers of stubs/Server, started here on a free port
// of 127.0.0.1 and reached through dev_settings.ini's localServerPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.player;
using QuateVia.user;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class ServerTests : IDisposable
	{
		private static readonly StandInServer server;
		private static int counter;

		static ServerTests()
		{
			server = new StandInServer(FreePort());
			server.Start();
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Points the client's servers at the given port through dev_settings.ini and starts its
		/// connections as the game does.
		/// </summary>
		private static void Connect(int port)
		{
			EngineLoop.Reset();
			string ini = Path.Combine(Application.dataPath, "dev_settings.ini");
			Directory.CreateDirectory(Application.dataPath);
			File.WriteAllText(ini, "[DevSettings]\nlocalServerPort=" + port + "\n");
			try
			{
				QuateVia.game.GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT);
				PlayerDataSaver.CreateInstance();
				GraphoServerConnection.InitServers(GameID.Ekapeli_NEWADVENT);
			}
			finally
			{
				// Other tests' launch configurations keep the edition's own servers.
				File.Delete(ini);
			}
			Loom.Initialize();
		}

		/// <summary>
		/// Stops the connections' worker threads, so later tests find the game offline as shipped.
		/// </summary>
		public void Dispose()
		{
			if (AuthServer.hasInstance)
				AuthServer.Instance.ShutDownAndWaitToFinish();
			if (GameServer.hasInstance)
				GameServer.Instance.ShutDownAndWaitToFinish();
			if (LogServer.hasInstance)
				LogServer.Instance.ShutDownAndWaitToFinish();
		}

		/// <summary>
		/// Runs frames (Loom hands the replies to the main thread there) until done says so.
		/// </summary>
		private static void StepUntil(Func<bool> done)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(20);
			while (!done())
			{
				Assert.True(DateTime.UtcNow < end, "no answer in time");
				EngineLoop.Step();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Registers a new account and logs it in; returns the logged-in user.
		/// </summary>
		private static User NewUser()
		{
			string email = "parent" + Interlocked.Increment(ref counter) + "-" + Environment.ProcessId + "@test.invalid";
			AuthServer.RegisterUserResult? registered = null;
			AuthServer.Instance.RegisterUser(email, "secret-1", r => registered = r);
			StepUntil(() => registered != null);
			Assert.Equal(AuthServer.RegisterUserResult.succeeded, registered);
			GraphoStatusCode? login = null;
			AuthServer.Instance.LoginWithPassword(email, "secret-1", "test device", false, (r, s) => login = r);
			StepUntil(() => login != null);
			Assert.Equal(GraphoStatusCode.Success, login);
			return UserHandler.Instance.CurrentUser;
		}

		/// <summary>
		/// A group and a player in it on the server, then the user's groups fetched back so the
		/// local group lists the player; returns the player under its server ID.
		/// </summary>
		private static Player NewPlayer(User user)
		{
			long groupID = 0;
			GameServer.Instance.AddPlayerGroup("Class", (r, n, id) => groupID = id);
			StepUntil(() => groupID != 0);
			long newID = 0;
			GameServer.Instance.RegisterPlayer(new Player(-1) { playerName = "Anna" }, new List<long> { groupID }, (r, p, oldID, id) => newID = id);
			StepUntil(() => newID != 0);
			Assert.True(newID > 0);
			List<Player> players = null;
			GameServer.Instance.GetGroupsAndPlayers((r, b, list, rights) => players = list ?? new List<Player>());
			StepUntil(() => players != null);
			Assert.Contains(players, p => p.playerID == newID);
			// No files of an earlier run's player under the same ID.
			DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(newID);
			if (dir.Exists)
				dir.Delete(true);
			return new Player(newID);
		}

		[Fact]
		public void RegisteredUserLogsInAndAWrongPasswordIsRefused()
		{
			Connect(server.Port);
			User user = NewUser();
			Assert.False(string.IsNullOrEmpty(user.AuthToken));
			Assert.False(string.IsNullOrEmpty(user.RefreshToken));

			GraphoStatusCode? wrong = null;
			AuthServer.Instance.LoginWithPassword(user.UserName, "not-the-password", "test device", false, (r, s) => wrong = r);
			StepUntil(() => wrong != null);
			Assert.Equal(GraphoStatusCode.BadAuthentication, wrong);

			AuthServer.RegisterUserResult? again = null;
			AuthServer.Instance.RegisterUser(user.UserName, "other-pass", r => again = r);
			StepUntil(() => again != null);
			Assert.Equal(AuthServer.RegisterUserResult.userexists, again);
		}

		[Fact]
		public void RefreshTokenIsTurnedIntoAnAuthToken()
		{
			Connect(server.Port);
			User user = NewUser();
			string first = user.AuthToken;
			// A missing token is fetched with the refresh token before the call goes out; an
			// unknown one is refused by the server and renewed the same way.
			foreach (string token in new[] { null, "expired" })
			{
				user.AuthToken = token;
				GraphoStatusCode? added = null;
				GameServer.Instance.AddPlayerGroup("Group " + token, (r, n, id) => added = r);
				StepUntil(() => added != null);
				Assert.Equal(GraphoStatusCode.Succeeded, added);
				Assert.False(string.IsNullOrEmpty(user.AuthToken));
				Assert.NotEqual(first, user.AuthToken);
				Assert.NotEqual("expired", user.AuthToken);
			}
		}

		[Fact]
		public void GameStateSetIsTheOneReadBack()
		{
			Connect(server.Port);
			User user = NewUser();
			Player player = NewPlayer(user);
			player.progress.SetSetting(ProgressID.pendingCoins, 42);
			Assert.True(player.LocalGraphoPoints > player.ServerGraphoPoints);
			byte[] sent = player.progress.Serialize();

			DateTime stamp = default(DateTime);
			GraphoStatusCode? set = null;
			GameServer.Instance.SetGameState(player, (r, p, lv, lt, lp, sv, st, sp) => { stamp = st; set = r; });
			StepUntil(() => set != null);
			Assert.Equal(GraphoStatusCode.Succeeded, set);

			List<Player> profiles = null;
			GameServer.Instance.UpdatePlayerProfiles(new List<Player> { player }, (r, list) => profiles = list);
			StepUntil(() => profiles != null);
			Assert.Equal("Anna", Assert.Single(profiles).playerName);
			Assert.Equal(stamp, profiles[0].CurrentKnownServerDataTimeStamp);

			// The state of a device that has not loaded it yet is replaced by the server's.
			player.progress.SetSetting(ProgressID.pendingCoins, 0);
			player.LocalGraphoPoints = 0;
			player.LoadedServerDataTimeStamp = DateTime.MinValue;
			player.CurrentKnownServerDataTimeStamp = stamp;
			GraphoStatusCode? got = null;
			GameServer.Instance.GetGameState(player, (r, p) => got = r);
			StepUntil(() => got != null);
			Assert.Equal(GraphoStatusCode.Succeeded, got);
			Assert.Equal(42, player.progress.GetSetting<int>(ProgressID.pendingCoins));
			Assert.Equal(sent, player.progress.Serialize());
			Assert.Equal(stamp, player.LoadedServerDataTimeStamp);

			// A state based on an older server state is refused.
			player.LoadedServerDataTimeStamp = DateTime.MinValue;
			player.progress.SetSetting(ProgressID.pendingCoins, 43);
			GraphoStatusCode? stale = null;
			GameServer.Instance.SetGameState(player, (r, p, lv, lt, lp, sv, st, sp) => stale = r);
			StepUntil(() => stale != null);
			Assert.Equal(GraphoStatusCode.DataClaimedOlderThanServerData, stale);
		}

		[Fact]
		public void MiniLogsAreSent()
		{
			Connect(server.Port);
			User user = NewUser();
			Player player = NewPlayer(user);
			DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(player.playerID, "minilogs");
			dir.Create();
			string file = Path.Combine(dir.FullName, "session1.minilog");
			File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });

			GraphoStatusCode? sent = null;
			GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SendMinilogs(player, (r, u, p) => sent = r));
			StepUntil(() => sent != null);
			Assert.Equal(GraphoStatusCode.Succeeded, sent);
			Assert.False(File.Exists(file));
			Assert.True(File.Exists(Path.Combine(DataStorage.Instance.GetPlayerGameDir(player.playerID, "minilogs_synched").FullName, "session1.minilog")));
			Assert.True(player.LatestMinilogOnServer > DateTime.UnixEpoch);
		}

		[Fact]
		public void LogUploadedByLogServerIsDownloadedBack()
		{
			Connect(server.Port);
			User user = NewUser();
			Player player = NewPlayer(user);
			DirectoryInfo unsynched = DataStorage.Instance.GetUnsynchedLogsDir(player.playerID);
			unsynched.Create();
			byte[] content = System.Text.Encoding.UTF8.GetBytes("{\"level\":1,\"answers\":[3,1,2]}");
			File.WriteAllBytes(Path.Combine(unsynched.FullName, "Level_1.json"), content);

			GraphoStatusCode? sent = null;
			LogServer.Instance.QueueNetworkCall(() => LogServer.Instance.SendLogs(user, player, (r, u, p) => sent = r, true));
			StepUntil(() => sent != null);
			Assert.Equal(GraphoStatusCode.Succeeded, sent);
			string synched = Path.Combine(DataStorage.Instance.GetSynchedLogsDir(player.playerID).FullName, "Level_1.json");
			Assert.True(File.Exists(synched));

			// Another device has none of it yet.
			File.Delete(synched);
			player.LatestDownloadedLog = default(DateTime);
			GraphoStatusCode? got = null;
			LogServer.Instance.QueueNetworkCall(() => LogServer.Instance.GetLogs(player, null, (r, p, cursor) => got = r));
			StepUntil(() => got != null);
			Assert.Equal(GraphoStatusCode.Succeeded, got);
			Assert.Equal(content, File.ReadAllBytes(synched));
		}

		[Fact]
		public void ConnectionCountsAsOfflineWhenTheServerIsDown()
		{
			var own = new StandInServer(FreePort());
			own.Start();
			Connect(own.Port);
			var results = new List<GraphoStatusCode>();
			GameServer.Instance.GetServerTime((r, time) => results.Add(r));
			StepUntil(() => results.Count == 1);
			Assert.Equal(GraphoStatusCode.OK, results[0]);
			Assert.False(GameServer.Instance.ServerUnReachable());

			// One answer raised the connection's score to 1: the third failure after it goes offline.
			own.Dispose();
			for (int i = 2; i <= 4; i++)
			{
				Assert.False(GameServer.Instance.ServerUnReachable());
				GameServer.Instance.GetServerTime((r, time) => results.Add(r));
				StepUntil(() => results.Count == i);
				Assert.Equal(GraphoStatusCode.ERROR, results[i - 1]);
			}
			Assert.True(GameServer.Instance.ServerUnReachable());
			Assert.True(GameServer.Instance.PoorConnection);
		}
	}
}
