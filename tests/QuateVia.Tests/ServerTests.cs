// The accounts, sync and log jobs against the stand-in servers of stubs/Server, started here on a
// free port of 127.0.0.1 and reached through dev_settings.ini's localServerPort and LaunchConfig's
// server settings. Requests go as the client's connections send them: 004's packets posted by the
// client's HTTPRequest, replies read by 004's GraphoResponsePacket in the order the client reads
// them (AuthServer, GameServer and LogServer are not in 005's build yet).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QuateVia.connection;
using QuateVia.http;
using StandIn.Server;
using UnityEngine;
using Xunit;
using S = QuateVia.connection.GraphoStatusCode;
using C = QuateVia.connection.GraphoServerCommands;

namespace QuateVia.Tests
{
	// In the engine's collection: the dev_settings.ini written for a moment must not reach the
	// launch configurations of other tests.
	[Collection("Engine")]
	public class ServerTests
	{
		private static readonly StandInServer server;
		private static readonly LaunchConfig config;
		private static int counter;

		static ServerTests()
		{
			if (Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") == null)
				Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "quatevia-tests-" + Environment.ProcessId));
			server = new StandInServer(FreePort());
			server.Start();
			config = Configure(server.Port);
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
		/// The launch configuration of the game's forced edition (which has no servers of its own)
		/// with dev_settings.ini pointing at the port; the file is removed again for other tests.
		/// </summary>
		private static LaunchConfig Configure(int port)
		{
			string ini = Path.Combine(Application.dataPath, "dev_settings.ini");
			Directory.CreateDirectory(Application.dataPath);
			File.WriteAllText(ini, "[DevSettings]\nlocalServerPort=" + port + "\n");
			try { return new LaunchConfig(GameID.Ekapeli_NEWADVENT); }
			finally { File.Delete(ini); }
		}

		private static HTTPResponse Request(string method, string url, byte[] body)
		{
			var req = new HTTPRequest(method, url, body, "test");
			req.Send(10, false);
			Assert.Null(req.exception);
			return req.response;
		}

		/// <summary>
		/// One request as the client sends it, with the protocol version of the client's
		/// connection to that server (auth 4, game 11, log 2).
		/// </summary>
		private static GraphoResponsePacket Send(ServerSettings to, C command, params object[] parameters)
		{
			int version = to == config.AuthServerSettings ? 4 : to == config.GameServerSettings ? 11 : 2;
			var packet = new GraphoRequestPacket(command);
			StandInServer.AddParameters(packet, parameters);
			HTTPResponse response = Request("post", to.ServerURL, packet.GetPacket(version));
			Assert.Equal(200, response.status);
			var reply = new GraphoResponsePacket(response.bytes, command, version);
			Assert.True(reply.IsValid);
			return reply;
		}

		/// <summary>
		/// Registers a new account and logs it in as AuthServer does; returns the auth token and
		/// the refresh token.
		/// </summary>
		private static string[] NewUser()
		{
			string email = "parent" + Interlocked.Increment(ref counter) + "@test.invalid";
			Assert.Equal(S.Success, Send(config.AuthServerSettings, C.registeruser, email, "secret-1", "salt", "English_UK").serverResult);
			GraphoResponsePacket login = Send(config.AuthServerSettings, C.login, email, "secret-1", "test device", true, (long)GameID.Ekapeli_NEWADVENT);
			Assert.Equal(S.Success, login.serverResult);
			Assert.True(login.GetNextParameter<long>() > 0);
			string refresh = login.GetNextParameter<string>();
			return new[] { login.GetNextParameter<string>(), refresh };
		}

		/// <summary>
		/// A group and a player registered into it as GameServer sends them; returns the player's
		/// server ID.
		/// </summary>
		private static long NewPlayer(string auth)
		{
			long group = Send(config.GameServerSettings, C.ADD_GROUP, auth, "Class").GetNextParameter<long>();
			GraphoResponsePacket registered = Send(config.GameServerSettings, C.REGISTER_PLAYER, auth, "Anna", (byte)1, -1L, false, "", new byte[] { 7 },
				0L, DateTime.UtcNow, DateTime.UtcNow.Ticks, "", (byte)1, group);
			Assert.Equal(S.Succeeded, registered.serverResult);
			return registered.GetNextParameter<long>();
		}

		[Fact]
		public void ServerSettingsPointAtThisMachine()
		{
			foreach (ServerSettings s in new[] { config.AuthServerSettings, config.GameServerSettings, config.LogServerSettings })
				Assert.StartsWith("http://127.0.0.1:" + server.Port + "/", s.ServerURL);
			Assert.Null(new LaunchConfig(GameID.Ekapeli_NEWADVENT).AuthServerSettings);
		}

		[Fact]
		public void RegisteredUserLogsInAndAWrongPasswordIsRefused()
		{
			string email = "parent" + Interlocked.Increment(ref counter) + "@test.invalid";
			Assert.Equal(S.BadAuthentication, Send(config.AuthServerSettings, C.login, email, "secret-1", "d", false, 44L).serverResult);
			Assert.Equal(S.PasswordNotComplexEnough, Send(config.AuthServerSettings, C.registeruser, email, "abc", "salt", "English_UK").serverResult);
			Assert.Equal(S.Success, Send(config.AuthServerSettings, C.registeruser, email, "secret-1", "salt", "English_UK").serverResult);
			Assert.Equal(S.DBObjectAlreadyExists, Send(config.AuthServerSettings, C.registeruser, email, "secret-2", "salt", "English_UK").serverResult);
			Assert.Equal(S.BadAuthentication, Send(config.AuthServerSettings, C.login, email, "secret-2", "d", false, 44L).serverResult);
			Assert.Equal(S.Success, Send(config.AuthServerSettings, C.login, email, "secret-1", "d", false, 44L).serverResult);
		}

		[Fact]
		public void RefreshTokenIsTurnedIntoAnAuthToken()
		{
			string[] tokens = NewUser();
			Assert.Equal(S.INVALIDAUTHTOKEN, Send(config.GameServerSettings, C.ADD_GROUP, "expired", "Class").serverResult);
			Assert.Equal(S.BadAuthentication, Send(config.AuthServerSettings, C.refresh, "unknown", 44).serverResult);
			GraphoResponsePacket refreshed = Send(config.AuthServerSettings, C.refresh, tokens[1], 44);
			Assert.Equal(S.Success, refreshed.serverResult);
			string auth = refreshed.GetNextParameter<string>();
			Assert.NotEqual(tokens[0], auth);
			Assert.Equal(S.Succeeded, Send(config.GameServerSettings, C.ADD_GROUP, auth, "Class").serverResult);
			// A removed refresh token gives no more auth tokens.
			Assert.Equal(S.Succeeded, Send(config.AuthServerSettings, C.removerefresh, auth, tokens[1]).serverResult);
			Assert.Equal(S.BadAuthentication, Send(config.AuthServerSettings, C.refresh, tokens[1], 44).serverResult);
		}

		[Fact]
		public void GameStateSetIsTheOneReadBack()
		{
			string auth = NewUser()[0];
			long player = NewPlayer(auth);
			Assert.False(Send(config.GameServerSettings, C.GET_GAMESTATE, auth, player).HasMoreParameters);
			byte[] progress = { 1, 2, 3 }, analysis = { 4, 5 };
			GraphoResponsePacket set = Send(config.GameServerSettings, C.SET_GAMESTATE, auth, player, 4, DateTime.MinValue, progress, analysis, 12L, new byte[] { 7 }, new byte[] { 8 }, false);
			Assert.Equal(S.Succeeded, set.serverResult);
			DateTime stamp = set.GetNextParameter<DateTime>();

			GraphoResponsePacket got = Send(config.GameServerSettings, C.GET_GAMESTATE, auth, player);
			Assert.Equal(4, got.GetNextParameter<int>());
			Assert.Equal(stamp, got.GetNextParameter<DateTime>());
			Assert.Equal(12L, got.GetNextParameter<long>());
			Assert.Equal(progress, got.GetNextParameter<byte[]>());
			Assert.Equal(analysis, got.GetNextParameter<byte[]>());

			// A state based on an older server state, or with fewer points, is refused unless forced.
			Assert.Equal(S.DataClaimedOlderThanServerData, Send(config.GameServerSettings, C.SET_GAMESTATE, auth, player, 4, DateTime.MinValue, progress, analysis, 13L, new byte[0], new byte[0], false).serverResult);
			Assert.Equal(S.DataClaimedLocalGraphoPointsLessThanServerGraphoPoints, Send(config.GameServerSettings, C.SET_GAMESTATE, auth, player, 4, stamp, progress, analysis, 11L, new byte[0], new byte[0], false).serverResult);
			Assert.Equal(S.Succeeded, Send(config.GameServerSettings, C.SET_GAMESTATE, auth, player, 4, DateTime.MinValue, progress, analysis, 11L, new byte[0], new byte[0], true).serverResult);
			// Another user reaches neither the player nor its state.
			Assert.Equal(S.NotAuthorized, Send(config.GameServerSettings, C.GET_GAMESTATE, NewUser()[0], player).serverResult);
		}

		/// <summary>
		/// Reads one downloaded log file as GraphoServerConnection unpacks it: big-endian name
		/// length, name, big-endian content length, content.
		/// </summary>
		private static string Unpack(byte[] file, out byte[] content)
		{
			using (var reader = new BinaryReader(new MemoryStream(file)))
			{
				string name = Encoding.UTF8.GetString(reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32())));
				content = reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32()));
				Assert.Equal(file.Length, reader.BaseStream.Position);
				return name;
			}
		}

		/// <summary>
		/// Reads a listing of GET_MINILOGS or GetPlayerLogs: cursor, rows, a length and link each,
		/// last stamp, more-available flag; returns the links.
		/// </summary>
		private static string[] Links(GraphoResponsePacket listed, string cursor, bool more)
		{
			Assert.Equal(S.Succeeded, listed.serverResult);
			Assert.Equal(cursor, listed.GetNextParameter<string>());
			var links = new string[listed.GetNextParameter<int>()];
			for (int i = 0; i < links.Length; i++)
			{
				long length = listed.GetNextParameter<long>();
				links[i] = listed.GetNextParameter<string>();
				Assert.Equal(length, Request("get", links[i], null).bytes.Length);
			}
			listed.GetNextParameter<DateTime>();
			Assert.Equal(more, listed.GetNextParameter<bool>());
			return links;
		}

		[Fact]
		public void MiniLogsAreSentAndListedBack()
		{
			string auth = NewUser()[0];
			long player = NewPlayer(auth);
			GraphoResponsePacket sent = Send(config.GameServerSettings, C.SEND_MINILOGS, auth, player, 2, "a.minilog", new byte[] { 1 }, "b.minilog", new byte[] { 2, 2 });
			Assert.Equal(S.Succeeded, sent.serverResult);
			Assert.Equal(GraphoResponsePacket.ConvertJavaMilliSecondToDateTime(0), sent.GetNextParameter<DateTime>());
			Assert.True(sent.GetNextParameter<DateTime>() > DateTime.UnixEpoch);

			byte[] content;
			string[] first = Links(Send(config.GameServerSettings, C.GET_MINILOGS, auth, player, "", 1), "1", true);
			Assert.Equal("a.minilog", Unpack(Request("get", first[0], null).bytes, out content));
			Assert.Equal(new byte[] { 1 }, content);
			string[] rest = Links(Send(config.GameServerSettings, C.GET_MINILOGS, auth, player, "1", 100), "2", false);
			Assert.Equal("b.minilog", Unpack(Request("get", rest[0], null).bytes, out content));
			Assert.Equal(new byte[] { 2, 2 }, content);
			Assert.Equal(S.NO_ACCESS, Send(config.GameServerSettings, C.SEND_MINILOGS, NewUser()[0], player, 0).serverResult);
		}

		[Fact]
		public void LogUploadedIsDownloadedBack()
		{
			string auth = NewUser()[0];
			long player = NewPlayer(auth);
			GraphoResponsePacket token = Send(config.GameServerSettings, C.GET_PLAYER_TOKEN, auth, player, 999999L);
			Assert.Equal(S.Succeeded, token.serverResult);
			string playerToken = token.GetNextParameter<string>();
			Assert.Equal(player, token.GetNextParameter<long>());
			Assert.False(token.HasMoreParameters);

			byte[] log = Encoding.UTF8.GetBytes("{\"level\":1,\"answers\":[3,1,2]}");
			Assert.Equal(S.INVALIDTOKEN, Send(config.LogServerSettings, C.StreamPlayerLogs, auth, player, "forged", 1, "Level_1.json", log).serverResult);
			Assert.Equal(S.Succeeded, Send(config.LogServerSettings, C.StreamPlayerLogs, auth, player, playerToken, 1, "Level_1.json", log).serverResult);

			string[] links = Links(Send(config.LogServerSettings, C.GetPlayerLogs, auth, player, playerToken, "", 400), "1", false);
			byte[] content;
			Assert.Equal("Level_1.json", Unpack(Request("get", links[0], null).bytes, out content));
			Assert.Equal(log, content);
		}

		[Fact]
		public void NoAnswerOnceTheServerIsDown()
		{
			var own = new StandInServer(FreePort());
			own.Start();
			ServerSettings game = Configure(own.Port).GameServerSettings;
			byte[] beacon = new GraphoRequestPacket(C.BEACONGETTIME).GetPacket(11);
			var reply = new GraphoResponsePacket(Request("post", game.ServerURL, beacon).bytes, C.BEACONGETTIME, 11);
			Assert.True(reply.GetNextParameter<DateTime>() > DateTime.UnixEpoch);

			own.Dispose();
			var req = new HTTPRequest("post", game.ServerURL, beacon, "test");
			req.Send(10, false);
			Assert.NotNull(req.exception);
			Assert.Null(req.response);
		}
	}
}
