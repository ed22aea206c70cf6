/*
 * Checks the binary request and response packet format, the per-GameObject event dispatcher, EULA
 * acceptance and its text from the language tables, the file browser, and the feedback form post.
 * Packet tests build or read frames byte by byte: a three-byte header of protocol version low
 * byte, flag byte, and command or status, then parameters, each a one-byte type tag followed by a
 * big-endian value. Tests touching GameObjects reset EngineLoop first, and those that click
 * register a RunningGame. The feedback test points LaunchConfig's feedback server at a local
 * HttpListener and restores the previous LaunchConfig afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Assets.shared.Script.BelvoTia.Connection;
using QuateVia;
using QuateVia.connection;
using QuateVia.game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part004Tests
	{
		// Game.Paused holds while no game instance exists; clicks need a running game.
		private sealed class RunningGame : Game
		{
			public override void ActivateModule(SceneName moduleType, bool force = false) { }
			void Awake() { _instance = this; }
		}

		/// <summary>
		/// Reads four bytes starting at at as a big-endian int; for example 00 00 01 2C gives 300.
		/// </summary>
		private static int ReadInt(byte[] b, int at)
		{
			return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
		}

		[Fact]
		public void RequestPacketWritesHeaderAndTypedParameters()
		{
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.login);
			request.AddParameter(42);
			request.AddParameter("hé");
			request.AddParameter(true);
			request.AddParameter(7L);
			request.AddParameter((byte)9);
			request.AddParameter(1.5f);
			request.AddParameter(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc));
			request.AddParameter((byte[])null);

			// GetPacket takes the protocol version, keeps it in protocolVersion and writes only
			// its low byte, so 300 (0x12C) appears as 44 in the first header byte.
			byte[] p = request.GetPacket(300);

			Assert.Equal(300, request.protocolVersion);
			Assert.Equal(new byte[] { 44, 0, (byte)GraphoServerCommands.login }, p[..3]);
			int i = 3;
			// Int: tag 1 and four big-endian bytes, 5 bytes in all.
			Assert.Equal(1, p[i]); Assert.Equal(42, ReadInt(p, i + 1)); i += 5;
			// String: tag 3, a four-byte byte count, then UTF-8; "hé" is 3 bytes because é takes
			// two, so 8 in all.
			Assert.Equal(3, p[i]); Assert.Equal(3, ReadInt(p, i + 1)); Assert.Equal("hé", Encoding.UTF8.GetString(p, i + 5, 3)); i += 8;
			Assert.Equal(new byte[] { 6, 1 }, p[i..(i + 2)]); i += 2;
			// Long: tag 7 and eight bytes, high half 0 and low half 7.
			Assert.Equal(7, p[i]); Assert.Equal(0, ReadInt(p, i + 1)); Assert.Equal(7, ReadInt(p, i + 5)); i += 9;
			Assert.Equal(new byte[] { 9, 9 }, p[i..(i + 2)]); i += 2;
			// Float: tag 2 and its IEEE bits big-endian, so 1.5f is 3F C0 00 00.
			Assert.Equal(new byte[] { 2, 0x3F, 0xC0, 0, 0 }, p[i..(i + 5)]); i += 5;
			// DateTime: tag 8 and eight bytes of milliseconds since the Unix epoch, so one second
			// after it puts 1000 in the low half.
			Assert.Equal(8, p[i]); Assert.Equal(1000, ReadInt(p, i + 5)); i += 9;
			// A null byte array is written as tag 5 with length 0 and no data.
			Assert.Equal(5, p[i]); Assert.Equal(0, ReadInt(p, i + 1)); i += 5;
			Assert.Equal(p.Length, i);
		}

		[Fact]
		public void RequestPacketPastFiftyBytesIsGzippedAndReadsBack()
		{
			string text = new string('a', 60);
			GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SET_GAMESTATE);
			request.AddParameter(text);
			request.AddParameter(-5);

			byte[] p = request.GetPacket(3);

			// The flag byte becomes GZIP_FLAG, and everything after the three-byte header is a
			// single gzip stream.
			Assert.Equal(GraphoRequestPacket.GZIP_FLAG, p[1]);
			using (MemoryStream unzipped = new MemoryStream()) {
				using (GZipStream gz = new GZipStream(new MemoryStream(p, 3, p.Length - 3), CompressionMode.Decompress))
					gz.CopyTo(unzipped);
				// Unpacked body: 65 bytes for the string (tag, four-byte length, 60 characters)
				// and 5 for the int.
				Assert.Equal(65 + 5, unzipped.Length);
			}

			// The reply frame has the same layout, so the response reader decodes the request.
			GraphoResponsePacket back = new GraphoResponsePacket(p, GraphoServerCommands.SET_GAMESTATE, 3);
			// Valid because the version given to the reader, 3, is the one the request was built
			// with.
			Assert.True(back.IsValid);
			Assert.Equal(text, back.GetNextParameter<string>());
			Assert.Equal(-5, back.GetNextParameter<int>());
			Assert.False(back.HasMoreParameters);
		}

		[Fact]
		public void ResponsePacketReadsStatusAndParametersInOrder()
		{
			// Version 3 with a status in the command position, then long 30, string ok, bool sent
			// as 2, float BF 80 00 00 (which is -1), 2000 ms after the epoch, a two-byte array,
			// and byte 200.
			byte[] frame = {
				3, 0, (byte)GraphoStatusCode.WrongUserNMB,
				7, 0, 0, 0, 0, 0, 0, 0, 30,
				3, 0, 0, 0, 2, (byte)'o', (byte)'k',
				6, 2,
				2, 0xBF, 0x80, 0, 0,
				8, 0, 0, 0, 0, 0, 0, 0x07, 0xD0,
				5, 0, 0, 0, 2, 1, 2,
				9, 200,
			};

			GraphoResponsePacket response = new GraphoResponsePacket(frame, GraphoServerCommands.login, 3);

			Assert.True(response.IsValid);
			Assert.Equal(GraphoStatusCode.WrongUserNMB, response.serverResult);
			Assert.Equal(30L, response.GetNextParameter<long>());
			Assert.Equal("ok", response.GetNextParameter<string>());
			// Any non-zero bool byte, here 2, reads as true.
			Assert.True(response.GetNextParameter<bool>());
			Assert.Equal(-1f, response.GetNextParameter<float>());
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 2, DateTimeKind.Utc), response.GetNextParameter<DateTime>());
			Assert.Equal(new byte[] { 1, 2 }, response.GetNextParameter<byte[]>());
			Assert.Equal((byte)200, response.GetNextParameter<byte>());
			Assert.False(response.HasMoreParameters);
			// Reading past the last parameter gives the default, null for a string, instead of
			// throwing.
			Assert.Null(response.GetNextParameter<string>());
		}

		[Fact]
		public void ResponsePacketWithOtherVersionOrUnknownTypeIsInvalid()
		{
			// Header version 4 against an expected 3 makes the packet invalid, yet its parameters
			// can still be read.
			GraphoResponsePacket otherVersion = new GraphoResponsePacket(new byte[] { 4, 0, 0, 1, 0, 0, 0, 5 }, GraphoServerCommands.GET_PLAYERS, 3);
			Assert.False(otherVersion.IsValid);
			Assert.Equal(5, otherVersion.GetNextParameter<int>());

			// Type tag 4 is no known type, which also invalidates the packet, and so does an empty
			// frame that is too short for a header.
			Assert.False(new GraphoResponsePacket(new byte[] { 3, 0, 0, 4 }, GraphoServerCommands.GET_PLAYERS, 3).IsValid);
			Assert.False(new GraphoResponsePacket(new byte[0], GraphoServerCommands.GET_PLAYERS, 3).IsValid);
		}

		[Fact]
		public void EventReachesItsListenerUntilRemoved()
		{
			EngineLoop.Reset();
			new GameObject("game").AddComponent<RunningGame>();
			GameObject item = new GameObject("item");
			List<MouseDownEvent> received = new List<MouseDownEvent>();
			GameEventListener<MouseDownEvent> listener = e => received.Add(e);

			// Adding a listener puts an EventDispatcher component on the object, which is fetched
			// next to simulate clicks.
			EventDispatcher.AddEventListener(item, listener);
			EventDispatcher dispatcher = item.GetComponent<EventDispatcher>();
			Assert.True(EventDispatcher.ExistsEventListener<MouseDownEvent>(item));
			dispatcher.OnMouseDown();

			Assert.Single(received);
			Assert.Same(item, received[0].sender);
			Assert.True(received[0].isPressed);

			// A non-clickable dispatcher sends nothing, though the listener stays registered.
			dispatcher.SetClickable(false);
			dispatcher.OnMouseDown();
			Assert.Single(received);

			dispatcher.SetClickable(true);
			EventDispatcher.RemoveEventListener(item, listener);
			dispatcher.OnMouseDown();
			Assert.Single(received);
			Assert.False(EventDispatcher.ExistsEventListener<MouseDownEvent>(item));
		}

		[Fact]
		public void MouseEventListenerHearsEachMouseEvent()
		{
			EngineLoop.Reset();
			new GameObject("game").AddComponent<RunningGame>();
			GameObject item = new GameObject("item");
			List<MouseEvent> received = new List<MouseEvent>();

			// A listener for the MouseEvent base type receives both the down and the up event, in
			// order.
			EventDispatcher.AddEventListener<MouseEvent>(item, e => received.Add(e));
			EventDispatcher dispatcher = item.GetComponent<EventDispatcher>();
			dispatcher.OnMouseDown();
			dispatcher.OnMouseUp();

			Assert.IsType<MouseDownEvent>(received[0]);
			Assert.IsType<MouseUpEvent>(received[1]);
			// TimedEvent listeners cannot be attached this way, and Throws demands exactly
			// System.Exception.
			Assert.Throws<Exception>(() => EventDispatcher.AddEventListener<TimedEvent>(item, e => { }));
		}

		[Fact]
		public void EulaAcceptanceIsStoredAndReadBack()
		{
			EngineLoop.Reset();
			// Acceptance is kept in PlayerPrefs under eula_Accepted; deleting it gives a known
			// start, and it is deleted again at the end.
			PlayerPrefs.DeleteKey("eula_Accepted");
			Assert.False(EULAForm.IsEULAAccepted);

			EULAForm form = new GameObject("eula").AddComponent<EULAForm>();
			int accepted = 0;
			form.onEulaAccepted.AddListener(() => accepted++);
			// Declining before acceptance stores nothing and does not invoke onEulaAccepted.
			form.DeclineEULA();
			Assert.False(EULAForm.IsEULAAccepted);

			form.AcceptEULA();
			Assert.Equal(1, accepted);
			Assert.True(EULAForm.IsEULAAccepted);
			// Declining after acceptance does not revoke it.
			form.DeclineEULA();
			Assert.True(EULAForm.IsEULAAccepted);
			PlayerPrefs.DeleteKey("eula_Accepted");
		}

		[Fact]
		public void EulaTextComesFromTheLanguageTableInTheChosenLanguage()
		{
			EngineLoop.Reset();
			// Language tables are read from Resources/Language/<table>.txt under
			// Application.DataRoot; this writes the Servers table and deletes it in finally.
			string table = Path.Combine(Directory.CreateDirectory(Path.Combine(Application.DataRoot, "Resources", "Language")).FullName, "Servers.txt");
			// Tab-separated: a header row of key and language columns, then one row per key; the
			// literal backslash-n in the English cell comes back as a newline.
			File.WriteAllText(table, "key\tEnglish_UK\tFinnish\nnewuser_eula\tTerms\\nof use\tEhdot\n");
			try {
				Language.SwitchLanguage(LanguageCode.Finnish);
				Assert.Equal("Ehdot", Language.Get("newuser_eula", "Servers"));
				Language.SwitchLanguage(LanguageCode.English_UK);
				Assert.Equal("Terms\nof use", Language.Get("newuser_eula", "Servers"));
				Assert.False(Language.Has("newuser_pin", "Servers"));
				// A missing key gives an empty string rather than an exception.
				Assert.Equal("", Language.Get("newuser_pin", "Servers"));
				// HasEULAText is expected to be true once the Servers table has newuser_eula.
				Assert.True(EULAForm.HasEULAText);
			} finally {
				File.Delete(table);
				Language.SwitchLanguage(LanguageCode.English_UK);
			}
		}

		[Fact]
		public void FileBrowserListsAFolder_MakesANewFolderInIt_AndHandsItBackOnOk()
		{
			// The shipped browser, as ShowFileBrowser opens it.
			EngineLoop.Reset();
			DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "browse-" + Guid.NewGuid().ToString("N")));
			File.WriteAllText(Path.Combine(folder.FullName, "b.txt"), "b");
			File.WriteAllText(Path.Combine(folder.FullName, "a.txt"), "a");
			// A dotfile is written too and must not appear in the listing.
			File.WriteAllText(Path.Combine(folder.FullName, ".hidden"), "h");
			folder.CreateSubdirectory("sub");
			DirectoryInfo chosen = null;
			// Lists files and directories; the callback stores the folder handed back on OK, and
			// the last argument is null.
			FileBrowser.ShowFileBrowser("Export", folder, FileBrowser.FileListType.FilesAndDirectories, d => chosen = d, null);
			FileBrowser browser = UnityEngine.Object.FindObjectOfType<FileBrowser>();
			// Clicks go through the Button's pointer handler with an event that has no
			// EventSystem.
			void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

			List<string> names = new List<string>();
			foreach (Transform row in browser.contentPanel)
				if (row.gameObject.activeSelf) names.Add(row.GetComponentInChildren<TextMeshProUGUI>().text);
			names.Sort(2, names.Count - 2, null); // the up row, then folders, then files in the folder's order
			Assert.Equal(new[] { "...", "sub", "a.txt", "b.txt" }, names);
			Assert.Equal(folder.FullName, browser.currentDirText.text);

			// New folder shows its panel, whose Create button makes the folder typed.
			Click(browser.newFolderButton);
			Assert.True(browser.newFolderCanvas.activeInHierarchy);
			browser.newFolderName.text = "Aino";
			Click(browser.newFolderCanvas.transform.Find("Create").GetComponent<Button>());
			Assert.True(Directory.Exists(Path.Combine(folder.FullName, "Aino")));

			// The path panel shows a typed folder, and the same path typed again after going up shows it again.
			FileBrowserInputPath pathPanel = new GameObject("PathPanel").AddComponent<FileBrowserInputPath>();
			var hidden = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			// The panel's non-public input field and browser are filled by reflection with a new
			// InputField and the open browser.
			typeof(FileBrowserInputPath).GetField("pathInputField", hidden).SetValue(pathPanel, pathPanel.gameObject.AddComponent<InputField>());
			typeof(FileBrowserInputPath).GetField("browser", hidden).SetValue(pathPanel, browser);
			string sub = Path.Combine(folder.FullName, "sub");
			for (int i = 0; i < 2; i++) {
				pathPanel.OpenPanel();
				// Opening the panel fills it with the folder the browser shows now.
				Assert.Equal(folder.FullName, pathPanel.InputPath);
				pathPanel.InputPath = sub;
				pathPanel.ApplyPath();
				Assert.Equal(sub, browser.currentDirText.text);
				browser.GoUp();
			}

			// OK hands back the folder being shown, which after GoUp is the original one.
			Click(browser.okButton);
			Assert.Equal(folder.FullName, chosen.FullName);
			folder.Delete(true);
		}

		[Fact]
		public async Task FeedbackSenderPostsItsFormFields()
		{
			EngineLoop.Reset();
			// The current LaunchConfig is saved and restored in finally, because the feedback
			// server settings are pointed at this test.
			LaunchConfig previous = LaunchConfig.Instance;
			HttpListener listener = new HttpListener();
			int port = 0;
			// Tries random ports until one binds; once tries reaches 10 the exception is no longer
			// caught and fails the test.
			for (int tries = 0; port == 0; tries++) {
				int candidate = new System.Random().Next(20000, 60000);
				try {
					listener = new HttpListener();
					listener.Prefixes.Add("http://127.0.0.1:" + candidate + "/");
					listener.Start();
					port = candidate;
				} catch (HttpListenerException) when (tries < 10) { }
			}
			try {
				LaunchConfig.Instance = new LaunchConfig(GameID.UnitTestGame);
				ServerSettings server = LaunchConfig.Instance.FeedbackServerSettings;
				server.ServerProtocol = "http";
				server.ServerName = "127.0.0.1";
				server.ServerPort = port;

				// A version.txt resource is written only when no version resource exists, since
				// the post carries a version.
				if (Resources.Load("version") == null)
					File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Application.DataRoot, "Resources")).FullName, "version.txt"), "versionCode=7\nversionName=0.7");
				Task<HttpListenerContext> received = listener.GetContextAsync();
				FeedbackSender.SendFeedback("too hard", "me@example.org", new byte[] { 1, 2, 3 }, "the log", "Level7");
				// The twenty-second limit makes a silent sender fail the test instead of hanging
				// it.
				HttpListenerContext context = await received.WaitAsync(TimeSpan.FromSeconds(20));
				// Latin1 maps each byte to one character, so the multipart body, binary screenshot
				// included, can be searched as text.
				string body = new StreamReader(context.Request.InputStream, Encoding.Latin1).ReadToEnd();
				context.Response.Close();

				Assert.Equal("POST", context.Request.HttpMethod);
				Assert.Equal("/feedback", context.Request.Url.AbsolutePath);
				foreach (string field in new[] { "feedback", "email", "log", "version", "currentLevel", "screenshot" })
					Assert.Contains("name=\"" + field + "\"", body);
				Assert.Contains("too hard", body);
				Assert.Contains("me@example.org", body);
				Assert.Contains("the log", body);
				// The version field must hold the game id as (number)name and a space, then v and
				// the version code.
				Assert.Contains("(" + (int)GameID.UnitTestGame + ")UnitTestGame ", body);
				Assert.Contains(" v" + VersionInfo.Instance.versionCode + " ", body);
				Assert.Contains("Level7", body);
			} finally {
				listener.Stop();
				LaunchConfig.Instance = previous;
			}
		}
	}
}
