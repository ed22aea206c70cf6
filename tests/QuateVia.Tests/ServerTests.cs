// The accounts, sync and log jobs through the client's own connection classes (AuthServer,
// GameServer, LogServer) against the stand-in servers of stubs/Server, started here on a free port
// of 127.0.0.1 and reached through dev_settings.ini's localServerPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.login;
using QuateVia.player;
using QuateVia.ui.menus;
using QuateVia.user;
using StandIn.Server;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class ServerTests : IDisposable
	{
		internal static readonly StandInServer server;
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
		internal static void Connect(int port)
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
		public void Dispose() => Disconnect();

		internal static void Disconnect()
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
		internal static void StepUntil(Func<bool> done)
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
		internal static User NewUser()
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
		/// The user's groups and their players fetched from the server, as the player selector does
		/// after the login; returns the players.
		/// </summary>
		internal static List<Player> FetchGroups()
		{
			List<Player> players = null;
			GameServer.Instance.GetGroupsAndPlayers((r, b, list, rights) => players = list ?? new List<Player>());
			StepUntil(() => players != null);
			return players;
		}

		/// <summary>
		/// A group and a player in it on the server, then the user's groups fetched back so the
		/// local group lists the player; returns the player under its server ID.
		/// </summary>
		internal static Player NewPlayer(User user)
		{
			long groupID = 0;
			GameServer.Instance.AddPlayerGroup("Class", (r, n, id) => groupID = id);
			StepUntil(() => groupID != 0);
			long newID = 0;
			GameServer.Instance.RegisterPlayer(new Player(-1) { playerName = "Anna" }, new List<long> { groupID }, (r, p, oldID, id) => newID = id);
			StepUntil(() => newID != 0);
			Assert.True(newID > 0);
			Assert.Contains(FetchGroups(), p => p.playerID == newID);
			// No files of an earlier run's player under the same ID.
			DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(newID);
			if (dir.Exists)
				dir.Delete(true);
			return new Player(newID);
		}

		[Fact]
		public void RegisteredUserLogsInAndCannotRegisterTwice()
		{
			Connect(server.Port);
			User user = NewUser();
			Assert.False(string.IsNullOrEmpty(user.AuthToken));
			Assert.False(string.IsNullOrEmpty(user.RefreshToken));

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

			// Another parent's upload of it is refused, and told once.
			NewUser();
			var refused = new List<GraphoStatusCode>();
			GameServer.Instance.SetGameState(player, (r, p, lv, lt, lp, sv, st, sp) => refused.Add(r));
			StepUntil(() => refused.Count > 0);
			EngineLoop.Step();
			Assert.Equal(new[] { GraphoStatusCode.NotAuthorized }, refused);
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

			// Shutting down while a queued call runs waits for that call and then returns.
			var running = new ManualResetEventSlim();
			GameServer.Instance.QueueNetworkCall(() => { running.Set(); Thread.Sleep(200); });
			running.Wait();
			var shutDown = new Thread(GameServer.Instance.ShutDownAndWaitToFinish) { IsBackground = true };
			shutDown.Start();
			Assert.True(shutDown.Join(5000), "shutdown hangs");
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

		[Fact]
		public void WrongPasswordOpensTheLoginErrorDialog()
		{
			Connect(server.Port);
			User user = NewUser();
			InputField Field(string text)
			{
				var field = new GameObject("field").AddComponent<InputField>();
				field.gameObject.AddComponent<InputFieldValidator>();
				field.text = text;
				return field;
			}
			var form = new GameObject("login").AddComponent<UserLogin>();
			form.loginEmailInput = Field(user.UserName);
			form.loginPasswordInput = Field("not-the-password");
			form.stayLoggedToggle = new GameObject("stay").AddComponent<Toggle>();
			form.LoginButtonPressed();

			LoginFailDialog dialog = null;
			StepUntil(() => (dialog = MenuManager.Instance.GetTopmostMenu()?.GetComponent<LoginFailDialog>()) != null);
			Assert.Equal(Language.Get("loginscreen_usernameOrPasswordFailed", "Servers"), dialog.message.text);
			Assert.NotNull(dialog.forgotPasswordListener);
		}

		/// <summary>
		/// A file of the run's own for the stand-in to serve.
		/// </summary>
		private static string ServedFile(string name, string content)
		{
			string file = Path.Combine(Path.GetTempPath(), "quatevia-" + Environment.ProcessId + "-" + name);
			File.WriteAllText(file, content);
			return file;
		}

		[Fact]
		public void NoticeInDateIsShownByInfoScreenAndOneOutOfDateIsNot()
		{
			string Day(int offset) => DateTime.UtcNow.AddDays(offset).ToString("dd.MM.yyyy");
			string Entry(int from, int to, string text) => "<entry><startDate>" + Day(from) + "</startDate><endDate>" + Day(to) + "</endDate><content>" + text + "</content></entry>";
			server.NoticesFile = ServedFile("notices.xml", "<notices>" + Entry(-9, -2, "Old news") + Entry(-1, 1, "Servers down on Friday") + "</notices>");
			Connect(server.Port);
			SceneManager.LoadScene("SponsorScreen");
			Ekapeli.CreateInstance();
			InfoLookup.lookup = null;
			InfoLookup.FindInfo();
			StepUntil(() => Game.Instance.CurrentSceneName == SceneName.INFO_SCREEN);

			// The info screen scene's script.
			var screen = new GameObject("info screen").AddComponent<InfoScreen>();
			screen.readMoreButton = new GameObject("read more");
			screen.text = new GameObject("text").AddComponent<TextMeshProUGUI>();
			EngineLoop.Step();
			Assert.Equal("Servers down on Friday", screen.text.text);
		}

		[Fact]
		public void VersionCheckOffersANewerVersionAndNotTheSameOne()
		{
			Connect(server.Port);
			DateTime built = VersionInfo.Instance.buildDate;
			string Version(int days, string text) => "<version><gameid>GoZenochi</gameid><device>linux</device><versionDate>" + built.AddDays(days).ToString("dd.MM.yyyy")
				+ "</versionDate><link>http://downloads.test/</link><buttontext>" + text + "</buttontext></version>";
			server.UpdateInfoFile = ServedFile("updateinfo.xml", "<versions>" + Version(0, "This version") + Version(30, "Newer version") + "</versions>");
			// VersionCheck looks once a run.
			FieldInfo searched = typeof(VersionCheck).GetField("searched", BindingFlags.NonPublic | BindingFlags.Static);
			searched.SetValue(null, false);
			try
			{
				var button = new GameObject("update");
				var label = new GameObject("label").AddComponent<TextMeshProUGUI>();
				label.transform.SetParent(button.transform);
				new GameObject("check").AddComponent<VersionCheck>().button = button;
				EngineLoop.Step();
				StepUntil(() => button.activeSelf);
				Assert.Equal("Newer version", label.text);
			}
			finally
			{
				searched.SetValue(null, false);
			}
		}

		[Fact]
		public void FeedbackSentFromTheFeedbackFormReachesTheServer()
		{
			Connect(server.Port);
			Ekapeli.CreateInstance();
			var form = MenuManager.Instance.SwitchMenu("Feedback Form").GetComponent<FeedbackScreen>();
			string text = "The frog game is fun " + Interlocked.Increment(ref counter);
			form.feedbackInput.text = text;
			form.submitButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

			StepUntil(() => MenuManager.Instance.GetTopmostMenu()?.GetComponent<MessageDialogUI>() != null);
			Assert.Contains(server.Feedback, f => System.Text.Encoding.UTF8.GetString(f["feedback"]) == text);
			// Sent: the form stays locked under the success message.
			Assert.False(form.feedbackInput.interactable);
		}

		[Fact]
		public void PlayerSharedByCodeIsTakenByThatCodeInTheSharedCodeDialog()
		{
			Connect(server.Port);
			User sharer = NewUser();
			long shared = NewPlayer(sharer).playerID;
			string code = null;
			GameServer.Instance.SharePlayers(sharer, "Mrs Smith", new List<long> { shared }, null, (r, c) => code = c ?? r.ToString());
			StepUntil(() => code != null);

			// Another parent types the code, without its dashes, into the shipped dialog over the Player Manager's groups tab.
			NewUser();
			FetchGroups();
			PlayerManager manager = Part005RootTests.PlayerManagerScene();
			manager.gameObject.SetActive(true);
			EngineLoop.Step();
			manager.SwitchToGroupsTab();
			GameObject dialog = MenuManager.Instance.SwitchMenu(MenuManager.ENTER_SHARED_CODE_DIALOG);
			var accept = dialog.transform.Find("Accept").GetComponent<Button>();
			dialog.transform.Find("Code").GetComponent<TMP_InputField>().text = code.Replace("-", "");
			Assert.True(accept.interactable);
			accept.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

			ConfirmShareDialog confirm = null;
			StepUntil(() => (confirm = MenuManager.Instance.GetTopmostMenu()?.GetComponent<ConfirmShareDialog>()) != null);
			Assert.Equal("Anna", confirm.transform.Find("Names").GetComponent<TMP_Text>().text);
			confirm.transform.Find("Accept").GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
			// The Player Manager fetches the groups and profiles again: the player comes in a group named after the sharer.
			StepUntil(() => manager.PlayersList.GetComponentsInChildren<PlayerManagerElement>().Any(card => card.groupRef.groupName == "Mrs Smith" && card.groupRef.ContainsPlayerID(shared)));
		}
	}
}
