// Part 005, the scripts directly in 005_QuateVia/src: each job through the game's own code on the
// engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.Protobuf.Logging;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005RootTests
	{
		static Part005RootTests()
		{
			if (Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") == null)
				Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "quatevia-tests-" + Environment.ProcessId));
			// The game's own Resources folder (version files, level contents) beside any the run already has.
			string resources = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourcePath()), "..", "..", "005_QuateVia", "Resources"));
			string extra = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			if (extra == null || !extra.Split(Path.PathSeparator).Contains(resources))
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", string.IsNullOrEmpty(extra) ? resources : extra + Path.PathSeparator + resources);
		}

		static string SourcePath([System.Runtime.CompilerServices.CallerFilePath] string path = null) => path;

		// Records the modules the game is asked to open.
		private sealed class ModuleGame : Game
		{
			public readonly List<SceneName> opened = new List<SceneName>();
			public override void ActivateModule(SceneName moduleType, bool force = false) { opened.Add(moduleType); }
			void Awake() { _instance = this; }
		}

		// Serves one body for every GET on a free port of this machine; returns the URL.
		private static HttpListener Serve(string body, out string url)
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port + "/notices.xml";
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			System.Threading.Tasks.Task.Run(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
			});
			return listener;
		}

		private static void StepUntil(Func<bool> done)
		{
			for (int i = 0; i < 1000 && !done(); i++)
			{
				EngineLoop.Step();
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void InfoScreen_ShowsTheFirstNoticeInDate()
		{
			EngineLoop.Reset();
			SceneManager.LoadScene("SponsorScreen");
			var game = new GameObject("game").AddComponent<ModuleGame>();
			string day(int offset) => DateTime.UtcNow.AddDays(offset).ToString("dd.MM.yyyy");
			string xml = "<notices>"
				+ "<entry><startDate>" + day(-30) + "</startDate><endDate>" + day(-10) + "</endDate><content>Old news</content><link>http://old</link></entry>"
				+ "<entry><startDate>" + day(-1) + "</startDate><endDate>" + day(5) + "</endDate><content> Servers down on Friday </content><nextModule>PlayerSelector</nextModule></entry>"
				+ "<entry><startDate>" + day(-2) + "</startDate><endDate>" + day(2) + "</endDate><content>Second in date</content></entry>"
				+ "</notices>";
			LaunchConfig previous = LaunchConfig.Instance;
			using HttpListener server = Serve(xml, out string url);
			try
			{
				LaunchConfig.Instance = new LaunchConfig(GameID.UnitTestGame) { infoURL = url };
				InfoLookup.lookup = null;
				InfoLookup.FindInfo();
				StepUntil(() => game.opened.Count > 0);

				// The expired notice is skipped, the first one in date is kept (trimmed), and the info screen opens.
				Assert.Equal("Servers down on Friday", InfoLookup.lookup.TextToShow);
				Assert.Null(InfoLookup.lookup.link);
				Assert.Equal(SceneName.PlayerSelector, InfoLookup.lookup.NextModule);
				Assert.Equal(new[] { SceneName.INFO_SCREEN }, game.opened);

				// The screen shows the text, hides "read more" without a link and continues to the notice's module.
				var screenObject = new GameObject("info");
				screenObject.SetActive(false);
				var screen = screenObject.AddComponent<InfoScreen>();
				screen.readMoreButton = new GameObject("more");
				screen.text = new GameObject("text").AddComponent<TextMeshProUGUI>();
				screenObject.SetActive(true);
				EngineLoop.Step();
				Assert.Equal("Servers down on Friday", screen.text.text);
				Assert.False(screen.readMoreButton.activeSelf);
				screen.StartNextModule();
				Assert.Equal(SceneName.PlayerSelector, game.opened[^1]);
			}
			finally
			{
				LaunchConfig.Instance = previous;
				InfoLookup.lookup = null;
			}
		}
		[Fact]
		public void VersionCheck_ShowsTheFirstNewerBuildForThisPlatform()
		{
			EngineLoop.Reset();
			GameSettings.LoadSettings(GameID.UnitTestGame);
			DateTime built = VersionInfo.Instance.buildDate;
			string entry(string game, string device, int days, string text) => "<version><gameid>" + game + "</gameid><device>" + device
				+ "</device><versionDate>" + built.AddDays(days).ToString("dd.MM.yyyy") + "</versionDate><link> http://downloads.test/" + text.Length + " </link><buttontext>" + text + "</buttontext></version>";
			string xml = "<versions>"
				+ entry("GoZenochi", "windows", 30, "For another platform")
				+ entry("GoZenochi", "linux", -30, "Older than this build")
				+ entry("NoSuchGame", "linux", 30, "Unknown game, skipped")
				+ entry("GoZenochi", "linux", 30, "Update available")
				+ entry("GoZenochi", "linux", 60, "Later match, not used")
				+ "</versions>";
			using HttpListener server = Serve(xml, out string url);
			typeof(OnlineSettings).GetProperty("updateInfoURL").SetValue(GameSettings.onlineSettings, url);

			var button = new GameObject("update");
			var label = new GameObject("label").AddComponent<TextMeshProUGUI>();
			label.transform.SetParent(button.transform);
			new GameObject("check").AddComponent<VersionCheck>().button = button;
			EngineLoop.Step();
			Assert.False(button.activeSelf);
			StepUntil(() => button.activeSelf);

			Assert.True(button.activeSelf);
			Assert.Equal("Update available", label.text);
		}

		[Fact]
		public void ProfileExporter_ZipsTheDataFolderWithoutSettingsAndArchivedPlayers()
		{
			EngineLoop.Reset();
			GameSettings.LoadSettings(GameID.UnitTestGame);
			DataStorage.CreateInstance(LaunchConfig.Instance);
			DirectoryInfo common = DataStorage.Instance.GetCommonDir();
			void write(string path) { string f = Path.Combine(common.FullName, path); Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, path); }
			// Player folders of their own, as the data folder may hold other runs' players too.
			long kept = 7000000 + Environment.ProcessId % 100000, archivedID = kept + 500000;
			write("players/" + kept + "/progress.bin");
			write("players/" + kept + "/logs/1.log");
			write("players/" + archivedID + "/progress.bin");
			write("players/" + archivedID + "/logs/1.log");
			write("settings.ini");
			write("users/settings.ini");
			write("users/users.bin");
			PlayerGroup archived = UserHandler.Instance.CurrentUser.LoadArchivedGroup();
			archived.AddPlayer(new Player(archivedID));

			var target = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "quatevia-export-" + Guid.NewGuid().ToString("N")));
			ProfileExporter.DirectorySelected(target, silentExport: true);

			FileInfo zip = Assert.Single(target.GetFiles("profiles_*.zip"));
			Assert.Equal(zip.FullName, PlayerPrefs.GetString("latestAutoExportFile"));
			using var archive = System.IO.Compression.ZipFile.OpenRead(zip.FullName);
			var names = new List<string>();
			foreach (var e in archive.Entries) names.Add(e.FullName.Replace('\\', '/'));
			Assert.Contains(names, n => n.EndsWith("players/" + kept + "/progress.bin"));
			Assert.Contains(names, n => n.EndsWith("players/" + kept + "/logs/1.log"));
			Assert.Contains(names, n => n.EndsWith("users/users.bin"));
			Assert.DoesNotContain(names, n => n.Contains("players/" + archivedID + "/"));
			Assert.DoesNotContain(names, n => n.EndsWith("settings.ini"));
		}
		// The factory as a scene sets it up: its item prefab assigned.
		private sealed class PrefabFactory : SimpleItemFactory
		{
			public BaseTrialObject Prefab { set { itemPrefab = value; } }
		}

		[Fact]
		public void SimpleItemFactory_GeneratesOneObjectPerTrialItemAndReusesThePool()
		{
			EngineLoop.Reset();
			new GameObject("game").AddComponent<ModuleGame>();
			var prefab = new GameObject("item prefab");
			new GameObject("Text").AddComponent<TextMeshPro>().transform.SetParent(prefab.transform);
			var prefabObject = prefab.AddComponent<SimpleTrialObject>();
			prefab.SetActive(false);
			var factory = new GameObject("factory").AddComponent<PrefabFactory>();
			factory.Prefab = prefabObject;
			EngineLoop.Step();

			var trial = new Trial();
			trial.AddItem(new TrialItem("ka", "ka") { isTarget = true });
			trial.AddItem(new TrialItem("ku", "ku"));
			trial.AddItem(new TrialItem("ko", "ko") { canClick = false });
			IList<BaseTrialObject> objects = factory.GenerateTrial(trial, e => { });

			Assert.Equal(3, objects.Count);
			for (int i = 0; i < 3; i++)
			{
				Assert.Same(trial.Items[i], objects[i].Item);
				Assert.Equal(BaseTrialObject.TrialItemState.ACTIVE, objects[i].ItemState);
				Assert.True(objects[i].gameObject.activeSelf);
				Assert.Same(factory.ActiveTrialItemsHolder, objects[i].transform.parent);
				Assert.Equal(trial.Items[i].RichText, objects[i].GetComponentInChildren<TextMeshPro>(true).text);
			}
			Assert.Equal(objects, factory.activeTrialObjects);

			// After a reset the next trial takes its objects from the pool instead of making new ones.
			factory.ResetTrialItems();
			Assert.Empty(factory.activeTrialObjects);
			Assert.All(objects, o => Assert.False(o.gameObject.activeSelf));
			var next = new Trial();
			next.AddItem(new TrialItem("ki", "ki"));
			next.AddItem(new TrialItem("ke", "ke"));
			IList<BaseTrialObject> reused = factory.GenerateTrial(next, e => { });
			Assert.All(reused, o => Assert.Contains(o, objects));
			Assert.Equal(new[] { "ki", "ke" }, reused.Select(o => o.Item.RichText));
		}
		[Fact]
		public void MenuManager_OpensMenusFromTheirPrefabPathAndGoesBack()
		{
			EngineLoop.Reset();
			new GameObject("game").AddComponent<ModuleGame>();
			string prefabs = Path.Combine(Application.DataRoot, "Resources", "GUI", "MenuPrefabs");
			Directory.CreateDirectory(prefabs);
			File.WriteAllText(Path.Combine(prefabs, "RootTestMenuA.prefab"), "RootTestMenu useGlobalBackButton=false\n");
			File.WriteAllText(Path.Combine(prefabs, "RootTestMenuB.prefab"), "RootTestMenu useGlobalBackButton=false\n");
			MenuManager menus = MenuManager.Instance;
			var left = new List<GameObject>();
			menus.OnLeavingMenusListener += m => left.Add(m);

			GameObject a = menus.SwitchMenu("RootTestMenuA");
			Assert.NotNull(a.GetComponent<RootTestMenu>());
			Assert.True(a.activeSelf);
			GameObject b = menus.SwitchMenu("RootTestMenuB");
			Assert.Same(b, menus.GetTopmostMenu());
			Assert.False(a.activeSelf);
			Assert.True(b.activeSelf);
			// A menu already in the stack is not opened twice.
			Assert.Same(a, menus.SwitchMenu("RootTestMenuA"));
			Assert.Same(b, menus.GetTopmostMenu());
			Assert.Throws<IOException>(() => menus.SwitchMenu("NoSuchMenu"));

			Assert.True(menus.BackToPreviousMenu());
			Assert.Same(a, menus.GetTopmostMenu());
			Assert.True(a.activeSelf);
			Assert.False(b.activeSelf);
			Assert.Empty(left);
			Assert.False(menus.BackToPreviousMenu());
			Assert.False(menus.InMenus());
			Assert.False(a.activeSelf);
			Assert.Equal(new[] { a }, left);
		}
		private static ProtoMiniLog MiniLog(string level, params (string target, bool correct, float time)[] trials)
		{
			var log = new ProtoMiniLog { levelName = level };
			foreach (var (target, correct, time) in trials)
				log.trials.Add(new ProtoMiniLogTrial { target = target, answer = correct ? target : "x", answerWasCorrect = correct, trialSelectableTime = time });
			return log;
		}

		private static RectTransform Rect(string name, Transform parent, float width, float height)
		{
			var rect = new GameObject(name).AddComponent<RectTransform>();
			rect.sizeDelta = new Vector2(width, height);
			if (parent != null) rect.SetParent(parent, false);
			return rect;
		}

		[Fact]
		public void SpeedFeedbackScreen_GraphsEachSyllablesReadingSpeeds()
		{
			EngineLoop.Reset();
			new GameObject("game").AddComponent<ModuleGame>();
			GameSettings.LoadSettings(GameID.UnitTestGame);
			DataStorage.CreateInstance(LaunchConfig.Instance);
			var player = new Player(9501);
			PlayerHandler.CurrentPlayer = player;
			List<ProtoMiniLog> logs = player.MiniLogs.miniLogs;
			logs.Clear();
			logs.Add(MiniLog("Fluency1", ("ka", true, 0.5f), ("ka", true, 1f), ("ka", false, 0.1f), ("ko", true, 0.1f), ("ko", true, 2f)));
			logs.Add(MiniLog("Classic", ("ku", true, 1f), ("ku", true, 1f), ("ku", true, 1f), ("ku", true, 1f)));
			Assert.False(SpeedFeedbackScreen.CanShow()); // ka has only two speeds so far
			logs.Add(MiniLog("Fluency2", ("KA", true, 0.25f), ("ka", true, 4f), ("ko", true, 0.5f)));
			Assert.True(SpeedFeedbackScreen.CanShow());

			// A graph panel: its label, and the line drawn inside a 200 x 100 area.
			RectTransform panel = Rect("panel", null, 100, 100);
			panel.gameObject.AddComponent<LayoutElement>();
			panel.gameObject.AddComponent<SpeedFeedbackGraph>();
			new GameObject("label").AddComponent<TextMeshProUGUI>().transform.SetParent(panel, false);
			Rect("Line", Rect("area", panel, 200, 100), 200, 100).gameObject.AddComponent<UnityEngine.UI.Extensions.UILineRenderer>();

			var screenObject = new GameObject("screen");
			screenObject.SetActive(false);
			var screen = screenObject.AddComponent<SpeedFeedbackScreen>();
			screen.panelPrefab = panel.gameObject;
			RectTransform graphs = Rect("graphs", Rect("viewport", null, 700, 400), 700, 400);
			graphs.gameObject.AddComponent<GridLayoutGroup>();
			screen.graphs = graphs.gameObject;
			screen.scrollRect = new GameObject("scroll").AddComponent<ScrollRect>();
			screen.scrollRect.horizontalScrollbar = new GameObject("bar").AddComponent<Scrollbar>();
			screenObject.SetActive(true);
			EngineLoop.Step();
			EngineLoop.Step();

			// One panel per syllable with two or more speeds (the too fast and the wrong answers are left out),
			// all on the scale of the fastest reading (1 / 0.25 s).
			var drawn = new Dictionary<string, SpeedFeedbackGraph>();
			foreach (Transform child in graphs) { var g = child.GetComponent<SpeedFeedbackGraph>(); drawn[g.word] = g; }
			Assert.Equal(new[] { "ka", "ko" }, drawn.Keys.OrderBy(k => k));
			Assert.All(drawn.Values, g => Assert.Equal(4f, g.maxValue));
			Assert.False(screen.scrollRect.enabled); // six panels or fewer need no scrolling

			// The line runs from the oldest speed to the newest: x over 30 slots of a 180 wide area, y over 90 high.
			Vector2[] points = drawn["ka"].transform.Find("area/Line").GetComponent<UnityEngine.UI.Extensions.UILineRenderer>().Points;
			float[] speeds = { 2f, 1f, 4f, 0.25f };
			Assert.Equal(speeds.Length, points.Length);
			for (int i = 0; i < speeds.Length; i++)
			{
				Assert.Equal(i / 29f * 180f, points[i].x, 3);
				Assert.Equal(speeds[i] / 4f * 90f, points[i].y, 3);
			}
		}
		[Fact]
		public void ShopInventory_OffersTheCardsOfItsFiltersInShopOrder()
		{
			CardInfo card(int id, CardCategory category, CardFeature features, string sorting, int price, bool locked = false) =>
				new CardInfo(id, "card" + id, category, features, CardPermanentType.NOT_PERMANENT, sorting, price, CardPriceCategory.NONE) { locked = locked };
			var cards = new List<CardInfo>
			{
				card(1, CardCategory.WEARABLE, CardFeature.AvatarClothingHead, "hats", 50),
				card(2, CardCategory.WEARABLE, CardFeature.AvatarClothingHead, "hats", 20),
				card(3, CardCategory.WEARABLE, CardFeature.AvatarClothingHead | CardFeature.NotForSale, "hats", 10),
				card(4, CardCategory.PETS, CardFeature.CosmeticFluff, "pets", 5),
				card(5, CardCategory.WEARABLE, 0, "hats", 5),
				card(6, CardCategory.WEARABLE, CardFeature.AvatarClothingFeet, "shoes", 1, locked: true),
				card(7, CardCategory.MAP, CardFeature.CosmeticFluff, "map", 30),
			};

			// Wearables of any feature: the not-for-sale card and the card with no features are left out.
			List<CardInfo> wearables = ShopInventory.ApplyCardFilters(cards, CardCategory.WEARABLE, (CardFeature)~0);
			Assert.Equal(new[] { 1, 2, 6 }, wearables.Select(c => c.prefabID));
			// Two categories, one feature.
			Assert.Equal(new[] { 4, 7 }, ShopInventory.ApplyCardFilters(cards, CardCategory.PETS | CardCategory.MAP, CardFeature.CosmeticFluff).Select(c => c.prefabID));

			// Shop order: unlocked before locked, then category, sorting category and price.
			wearables.Sort(ShopInventory.CARD_COMPARER);
			Assert.Equal(new[] { 2, 1, 6 }, wearables.Select(c => c.prefabID));
			var mixed = ShopInventory.ApplyCardFilters(cards, (CardCategory)~0, (CardFeature)~0);
			mixed.Sort(ShopInventory.CARD_COMPARER);
			Assert.Equal(new[] { 7, 2, 1, 4, 6 }, mixed.Select(c => c.prefabID));
		}
	}

	// A menu prefab's script, named in the test's prefab files.
	public class RootTestMenu : QuateVia.ui.menus.BaseMenu { }
}
