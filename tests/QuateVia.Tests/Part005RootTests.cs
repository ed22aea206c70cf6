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
using QuateVia.adventuremap;
using QuateVia.connection;
using QuateVia.Protobuf.Logging;
using QuateVia.files;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.ui.menus;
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
		// Records the modules the game is asked to open.
		internal sealed class ModuleGame : Game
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
		[Fact]
		public void LevelPickerMenu_HandsThePickedLevelOn_AndReopensWithNoneChosen()
		{
			EngineLoop.Reset();
			EkapeliInitializer.Initialize();
			GameLevel picked = null;
			GameObject menu = MenuManager.Instance.SwitchMenu(MenuManager.LEVEL_PICKER_MENU, m => m.GetComponent<LevelPickerMenu>().OnLevelSelected = l => picked = l);
			EngineLoop.Step(); // its Start lists the first stream's levels
			Toggle level = menu.transform.Find("Levels").GetComponentsInChildren<Toggle>()[0];
			Button apply = menu.transform.Find("Apply").GetComponent<Button>();
			Assert.False(apply.interactable);

			level.isOn = true;
			Assert.True(apply.interactable);
			apply.onClick.Invoke();
			Assert.Equal(GameLevels.Instance.GetStreamsReference()[0].streamLevels[0].FullName, picked.FullName);
			Assert.False(MenuManager.Instance.InMenus());

			Assert.Same(menu, MenuManager.Instance.SwitchMenu(MenuManager.LEVEL_PICKER_MENU));
			Assert.False(level.isOn);
			Assert.False(apply.interactable);
		}
		[Fact]
		public void JukeboxMenu_PlaysTheClickedSong_ASecondClickStopsIt_ClosingStopsItAndGivesTheMapItsInputs()
		{
			EngineLoop.Reset();
			EkapeliInitializer.Initialize();
			// The adventure map as the jukebox reads it, its menu button and buttons holder (its Awake would load a whole map).
			var map = new GameObject("map");
			map.SetActive(false);
			var selector = map.AddComponent<AdventureMapLevelSelector>();
			SetField(selector, "menuButton", new GameObject("menu button", typeof(OpenMenu), typeof(ClickOnEsc)));
			SetField(selector, "buttonsHolder", new GameObject("buttons", typeof(CanvasGroup)));
			typeof(AdventureMapLevelSelector).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, selector);

			GameObject menu = MenuManager.Instance.SwitchMenu(MenuManager.JUKEBOX_MENU);
			Assert.False(selector.EnableInputs);
			EngineLoop.Step(); // its Start lists the songs
			Button song = menu.GetComponentsInChildren<Button>().Single();
			AudioSource player = menu.GetComponent<AudioSource>();
			song.onClick.Invoke();
			Assert.True(player.isPlaying);
			song.onClick.Invoke();
			Assert.False(player.isPlaying);

			song.onClick.Invoke();
			MenuManager.Instance.BackToPreviousMenu();
			Assert.False(player.isPlaying);
			Assert.True(selector.EnableInputs);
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
		private static T Child<T>(GameObject parent, string name) where T : Component => Part005LevelChoiceTests.Child(parent, name, typeof(T)).GetComponent<T>();

		private static void SetField(object target, string field, object value) => Part005PlayersTests.SetField(target, field, value);

		[Fact]
		public void LearnedLettersScreen_MarksKnownLettersAndWarnsOfLettersAnsweredWrongInTheMiniLogs()
		{
			EngineLoop.Reset();
			EkapeliInitializer.Initialize(); // the letters' sounds are looked up in the game's resource list
			GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT); // the forced edition's letters and sound folder
			var player = new Player(9502);
			PlayerHandler.CurrentPlayer = player;
			player.progress.SetSetting(ProgressID.letterCase, ItemCase.UPPERCASE);
			List<ProtoMiniLog> logs = player.MiniLogs.miniLogs;
			logs.Clear();
			var aTrials = new List<(string, bool, float)>();
			for (int i = 0; i < 10; i++) aTrials.Add(("A", i % 2 == 0, 1f)); // half of the A's wrong
			logs.Add(MiniLog("Letters1", aTrials.ToArray()));
			logs.Add(MiniLog("Letters2", ("E", true, 1f), ("E", true, 1f), ("E", true, 1f), ("E", true, 1f), ("E", false, 1f),
				("S", true, 1f), ("S", true, 1f), ("s", false, 1f), ("s", false, 1f), ("talo", false, 1f)));
			foreach (var t in logs[0].trials) if (!t.answerWasCorrect) t.answer = "O";
			logs[1].trials[4].answer = "I";
			// K is known; A only in lowercase, which doesn't count on the uppercase screen.
			PlayerKnowledge.IncreaseItemKnowledge("K", LearnedLettersScreen.LETTER_KNOWN_THRESHOLD + 0.5f);
			PlayerKnowledge.IncreaseItemKnowledge("a", LearnedLettersScreen.LETTER_KNOWN_THRESHOLD + 0.5f);

			// The letter prefab: its button, label, highlight, warning sign and potion.
			var prefab = new GameObject("letter");
			prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
			prefab.AddComponent<Button>();
			Child<TextMeshProUGUI>(prefab, "label");
			var letterPrefab = prefab.AddComponent<LearnedLetter>();
			letterPrefab.background = prefab.AddComponent<Image>();
			letterPrefab.knownHighlight = Child<Image>(prefab, "known");
			letterPrefab.warningSign = Child<Transform>(prefab, "warning").gameObject;
			letterPrefab.potion = Child<Transform>(prefab, "potion").gameObject;

			var screenObject = new GameObject("screen");
			screenObject.SetActive(false);
			var screen = screenObject.AddComponent<LearnedLettersScreen>();
			screen.letterPrefab = prefab;
			screen.LettersList = Rect("letters", null, 600, 400).gameObject;
			screen.backgroundButton = new GameObject("background").AddComponent<Button>().gameObject;
			screenObject.SetActive(true);
			EngineLoop.Step();

			var shown = new Dictionary<string, LearnedLetter>();
			foreach (Transform child in screen.LettersList.transform) { var l = child.GetComponent<LearnedLetter>(); shown[l.item.RichText] = l; }
			Assert.Equal(GameSettings.generalSettings.letterScreenLetters.Length, shown.Count);
			// A: 5 of 10 wrong, the worst letter, with full confidence; E: 1 of 5 wrong; S: the lowercase s's
			// don't count in uppercase, so no warning; a letter without trials has none either.
			Assert.True(shown["A"].warningSign.activeSelf);
			Assert.Equal((1f + 0.3f) * 0.8f, shown["A"].warningSign.transform.localScale.x, 3);
			Assert.True(shown["E"].warningSign.activeSelf);
			Assert.Equal((0.5f * 0.4f + 0.3f) * 0.8f, shown["E"].warningSign.transform.localScale.x, 3);
			Assert.False(shown["S"].warningSign.activeSelf);
			Assert.False(shown["D"].warningSign.activeSelf);
			Assert.Equal(new[] { "K" }, shown.Where(l => l.Value.knownHighlight.gameObject.activeSelf).Select(l => l.Key));
			// Each letter sounds from the edition's letter sound folder.
			Assert.All(shown, l => Assert.Equal("sound/kirjainaanet/" + l.Key.ToLowerInvariant() + ".ogg", l.Value.item.FirstItemSound.GetRandomSound()));

			// Clicking A tints the letter it was mistaken for (O) full red, and leaves the others grey.
			screen.LetterClicked(shown["A"]);
			Assert.True(LearnedLetter.warningColor == shown["O"].targetColor);
			Assert.True(LearnedLetter.normalColor == shown["I"].targetColor);
			screen.BackgroundClicked();
			Assert.True(LearnedLetter.highlightedColorStatic == shown["O"].targetColor);
		}
		// A learner of the forced edition with 750 word trials, `correct` of the latest 50 read right, run through
		// the edition's own data processors and saved with its overview.
		private static Player Learner(long id, string name, int correct)
		{
			var player = new Player(id) { playerName = name };
			var log = new ProtoMiniLog { levelName = "Words1" };
			for (int i = 0; i < 750; i++)
			{
				bool right = i < 700 || i - 700 < correct;
				log.trials.Add(new ProtoMiniLogTrial { target = "talo", answer = right ? "talo" : "xyz", answerWasCorrect = right, trialSelectableTime = 2f });
			}
			player.MiniLogs.miniLogs.Clear();
			player.MiniLogs.miniLogs.Add(log);
			GameSettings.PlayerDataProcessor.ProcessPlayerData(player);
			player.progressOverview.SaveToDisk(player.playerID);
			PlayerHandler.SavePlayerToDisk(player);
			return player;
		}

		private static PlayerManagerSort Sorter(PlayerManager manager, PlayerManagerSort.SortField field, int direction)
		{
			var sorter = new GameObject(field + " sort").AddComponent<PlayerManagerSort>();
			sorter.sortField = field;
			sorter.defaultSortDirection = direction;
			sorter.manager = manager;
			sorter.up = Child<Image>(sorter.gameObject, "up");
			sorter.down = Child<Image>(sorter.gameObject, "down");
			sorter.buttonText = Child<TextMeshProUGUI>(sorter.gameObject, "label");
			return sorter;
		}

		/// <summary>
		/// The Player Manager scene in its plainest form, its object inactive for the caller to start:
		/// the card prefab of players and groups (its texts, selection toggle, progress bar, stats
		/// button and alert icon), the list, panels, tabs, buttons, group dropdown and a name sorter.
		/// </summary>
		internal static PlayerManager PlayerManagerScene()
		{
			Ekapeli.CreateInstance();
			var card = new GameObject("card");
			card.AddComponent<Button>();
			var element = card.AddComponent<PlayerManagerElement>();
			element.icon = Child<RawImage>(card, "icon");
			element.nameText = Child<TextMeshProUGUI>(card, "name");
			element.idText = Child<TextMeshProUGUI>(card, "id");
			element.levelPlayTime = Child<TextMeshProUGUI>(card, "time");
			element.lastPlayedTime = Child<TextMeshProUGUI>(card, "last");
			element.contentLanguageText = Child<TextMeshProUGUI>(card, "language");
			element.selectionToggle = Child<Toggle>(card, "toggle");
			element.dynamicFieldValue = Child<TextMeshProUGUI>(card, "count");
			SetField(element, "progressBar", Child<Slider>(card, "progress"));
			SetField(element, "statsButton", Child<Button>(card, "stats"));
			SetField(element, "alertIcon", Child<Image>(card, "alert"));
			var icons = new AlertIconsCollection();
			icons.mediumAlert.color = Color.yellow;
			icons.highAlert.color = Color.red;
			SetField(element, "alertIcons", icons);

			var managerObject = new GameObject("PlayerManager");
			managerObject.SetActive(false);
			var manager = managerObject.AddComponent<PlayerManager>();
			GameObject plain(string name) => new GameObject(name);
			GameObject button(string name) => new GameObject(name).AddComponent<Button>().gameObject;
			manager.playerCardPrefab = manager.groupCardPrefab = card;
			manager.PlayersList = Rect("list", null, 800, 600);
			manager.sortingPanel = plain("sorting");
			manager.actionPanel = plain("actions");
			manager.archiveViewActionPanel = plain("archive actions");
			manager.groupActionPanel = plain("group actions");
			manager.archiveViewActionButtons = plain("archive buttons").transform;
			manager.sortingButton = plain("sort");
			manager.selectAllButton = plain("select all");
			manager.archiveButton = button("archive");
			manager.unarchiveButton = button("unarchive");
			manager.groupSelectorButton = button("groups");
			manager.playersTabHighlight = plain("players tab");
			manager.groupsTabHighlight = plain("groups tab");
			manager.archiveTabHighlight = plain("archive tab");
			manager.playersTabObjects = manager.groupsTabObjects = manager.archiveTabObjects = new GameObject[0];
			manager.mainCamera = plain("camera").AddComponent<Camera>();
			manager.scrollRect = plain("scroll").AddComponent<ScrollRect>();
			SetField(manager, "alertLevelSortButton", plain("alert sort button"));
			SetField(manager, "correctPercentageSortButton", plain("percentage sort button"));
			SetField(manager, "progressIndicator", plain("progress"));
			var info = plain("info card");
			Child<TextMeshProUGUI>(info, "text");
			SetField(manager, "infoCardPrefab", info);
			manager.firstSort = Sorter(manager, PlayerManagerSort.SortField.PlayerName, 1);
			// The sort an earlier screen stored for the user is dropped (its sorters' Start unsorts them before it is left).
			foreach (string key in new[] { "playerManagerSorting", "playerManagerSortingDir" })
				PlayerPrefs.DeleteKey(PlayerManager.GetUserSettingsKey(key));
			manager.playerGroupList = Child<QuateVia.playerselector.PlayerGroupList>(managerObject, "groups");
			manager.playerGroupList.groupsDropdown = Child<TMP_Dropdown>(managerObject, "dropdown");
			manager.playerGroupList.groupsDropdown.captionText = Child<TextMeshProUGUI>(managerObject, "caption");
			return manager;
		}

		[Fact]
		public void PlayerManager_ShowsEachPlayersAlertAndSortsByAlertLevel()
		{
			EngineLoop.Reset();
			EkapeliInitializer.Initialize();
			GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT); // the forced edition, with a stats provider of its own
			long id = 7200000 + Environment.ProcessId % 100000 * 3;
			Player high = Learner(id, "Cecilia", 20), medium = Learner(id + 1, "Aada", 30), none = Learner(id + 2, "Bertta", 50);
			PlayerGroup group = UserHandler.Instance.CurrentUser.CurrentGroup;
			foreach (Player p in new[] { high, medium, none }) group.AddPlayer(p);
			try
			{
				PlayerManager manager = PlayerManagerScene();
				GameObject managerObject = manager.gameObject, alertSortButton = GameObject.Find("alert sort button");
				PlayerManagerSort alertSort = Sorter(manager, PlayerManagerSort.SortField.AlertLevel, -1);
				managerObject.SetActive(true);
				EngineLoop.Step();

				// The provider supports alerts, so their sort button shows; each card shows its player's alert.
				Assert.True(alertSortButton.activeSelf);
				var cards = new Dictionary<long, PlayerManagerElement>();
				foreach (Transform child in manager.PlayersList) { var e = child.GetComponent<PlayerManagerElement>(); if (e != null) cards[e.playerID] = e; }
				PlayerManagerElement highCard = cards[high.playerID], mediumCard = cards[medium.playerID], noneCard = cards[none.playerID];
				Assert.Equal(PlayerAlertLevel.HighAlert, highCard.AlertLevel);
				Assert.Equal(PlayerAlertLevel.MediumAlert, mediumCard.AlertLevel);
				Assert.Equal(PlayerAlertLevel.NoAlert, noneCard.AlertLevel);
				Image alertIcon(PlayerManagerElement e) => e.transform.Find("alert").GetComponent<Image>();
				Assert.True(alertIcon(highCard).gameObject.activeSelf);
				Assert.Equal(Color.red, alertIcon(highCard).color);
				Assert.Equal(Color.yellow, alertIcon(mediumCard).color);
				Assert.False(alertIcon(noneCard).gameObject.activeSelf);
				Assert.Equal("Cecilia", highCard.nameText.text);

				int at(PlayerManagerElement e) => e.transform.GetSiblingIndex();
				// First by name, then by alert level, highest first, and the other way round on a second click.
				Assert.True(at(mediumCard) < at(noneCard) && at(noneCard) < at(highCard));
				alertSort.Clicked();
				Assert.True(at(highCard) < at(mediumCard) && at(mediumCard) < at(noneCard));
				alertSort.Clicked();
				Assert.True(at(noneCard) < at(mediumCard) && at(mediumCard) < at(highCard));
			}
			finally
			{
				// The group is the run's shared default group: other tests count its players.
				foreach (Player p in new[] { high, medium, none }) group.RemovePlayer(p.playerID);
			}
		}
		[Fact]
		public void ShopContents_ListsTheCardsForSaleWithTheirPricesAndRecoloursThemWhenCoinsChange()
		{
			EngineLoop.Reset();
			EkapeliInitializer.Initialize();
			var player = new Player(9503);
			PlayerHandler.CurrentPlayer = player;
			var inventory = new GameObject("TestShop").AddComponent<ShopInventory>();
			inventory.categories = CardCategory.ALL;
			inventory.features = CardFeature.ALL;
			List<CardInfo> forSale = inventory.FilteredCards;
			Assert.Contains(forSale, c => c.cardCategory == CardCategory.COLORS); // the edition's combo colours

			// The tile prefab: its button, picture and price tag.
			var tile = new GameObject("tile");
			var shopCard = tile.AddComponent<ShopCard>();
			shopCard.button = Child<Button>(tile, "button");
			SetField(shopCard, "picture", Child<Image>(tile, "picture"));
			var priceTag = Child<PriceTag>(tile, "price");
			priceTag.priceText = Child<TextMeshProUGUI>(priceTag.gameObject, "text");
			SetField(shopCard, "priceTag", priceTag);

			// The scrolling strip the avatar follows (its objects kept still).
			var still = new GameObject("still");
			still.SetActive(false);
			var gui = new GameObject("gui camera") { tag = "GUICamera" }.AddComponent<Camera>();
			gui.orthographic = true;
			var sync = Child<AvatarSyncWithScrollBar>(still, "sync");
			sync.avatar = Child<AvatarAnimationAdjuster>(still, "avatar");
			sync.perspectiveCamera = Child<Camera>(still, "camera");
			RectTransform viewport = Rect("viewport", null, 800, 300);
			RectTransform strip = Rect("strip", viewport, 800, 300);
			sync.itemsPanel = strip;
			sync.scrollRect = viewport.gameObject.AddComponent<ScrollRect>();
			sync.scrollRect.content = strip;
			sync.scrollButtons = Child<ShopButtonScroll>(still, "buttons");
			sync.scrollButtons.avatarSync = sync;
			sync.scrollButtons.scrollRect = sync.scrollRect;
			sync.scrollButtons.leftButton = new GameObject("left");
			sync.scrollButtons.rightButton = new GameObject("right");

			strip.gameObject.SetActive(false);
			strip.gameObject.AddComponent<GridLayoutGroup>();
			strip.gameObject.AddComponent<ContentSizeFitter>();
			var contents = strip.gameObject.AddComponent<ShopContents>();
			SetField(contents, "m_cardPrefab", shopCard);
			GameObject loading = new GameObject("loading");
			SetField(contents, "loadingAnim", loading);
			contents.avatarSync = sync;
			contents.nonVisibleCardsParent = new GameObject("hidden");
			contents.inventoryPrefab = inventory;
			List<ShopCard> announced = null;
			contents.ShopCardsChangedListeners += cards => announced = new List<ShopCard>(cards);
			strip.gameObject.SetActive(true);

			contents.Reload();
			StepUntil(() => announced != null);

			// One tile per card for sale, in shop order, with the card, its price (the edition's adaptive price, kept
			// for the player once seen) and, with no coins, a too-expensive tag.
			Assert.False(loading.activeSelf);
			Assert.Equal(forSale.Select(c => c.name), announced.Select(c => c.name));
			Assert.Equal(forSale.Select(c => c.prefabID), announced.Select(c => c.Card.prefabID));
			Assert.Equal(forSale.Select(c => ShopContents.ConvertCardPrice(c.price, "card_" + c.prefabID, c.priceCategory, true)), announced.Select(c => c.Price));
			Assert.All(announced, c => Assert.Same(strip.transform, c.transform.parent));
			Assert.All(announced, c => Assert.True(c.TooExpensive));
			player.progress.ChangeCoinCount(announced.Max(c => c.Price));
			Assert.All(announced, c => Assert.False(c.TooExpensive));
		}
		[Fact]
		public void Start_LoadsTheForcedEditionsSettings_ItsMapSelectorChooserLettersAndCoinReward()
		{
			EngineLoop.Reset();
			// The start as the player program plays it: the first scene, then the game's own module.
			SceneManager.buildScenes.AddRange(Enum.GetNames(typeof(SceneName)));
			SceneManager.sceneBuilder = scene =>
			{
				var root = new GameObject(scene.name);
				if (scene.name == "SponsorScreen") root.AddComponent<SponsorScreen>();
				root.AddComponent<EkapeliInitializer>();
			};
			SceneManager.LoadScene("SponsorScreen");
			StepUntil(() => SceneManager.GetActiveScene().name == SceneName.PlayerSelector.ToString());

			Assert.Equal(SceneName.PlayerSelector.ToString(), SceneManager.GetActiveScene().name);
			Assert.Equal(LevelSelectorType.MAP, GameSettings.levelSelection.levelSelector);
			Assert.Equal("EkapeliAlkuLevelChooser", GameSettings.levelSelection.levelChooser.GetType().Name);
			Assert.Equal(23, GameSettings.generalSettings.letterScreenLetters.Length);
			Assert.Equal(QuateVia.game.Reward.RewardType.CollectCoins, GameSettings.rewardSettings.defaultReward);
		}
		[Fact]
		public void CollectCoins_TheEditionsLevelPaysACoinForAFirstTryAnswer()
		{
			// Two letter trials under the forced edition's own reward (CollectCoins) and summary (right and wrong).
			QuateVia.levels.GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<QuateVia.ingame.ClassicGame>(SceneName.TrialScene_Classic),
				"#Letters:a_o\ntemplate: ClassicGame-Grouped\ncontent:\na | e u\no | e u\n", "Letters:a_o");
			string layout = null, collected = null, right = null, wrong = null, counted = null;
			bool answeredWrong = false, replayShown = false;
			// The first trial is answered wrong first, then right; the second right at once.
			Part005IngameTests.PlayLevel<QuateVia.ingame.ClassicGame>(level, SceneName.TrialScene_Classic, game =>
			{
				bool wrongFirst = !answeredWrong;
				BaseTrialObject pick = game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o.Item != null && o.Item.isTarget != wrongFirst && o.gameObject.IsClickable());
				answeredWrong |= pick != null;
				return pick;
			}, () =>
			{
				// The collector's place and count, and what the summary counts, read each frame; the summary's
				// close button is clicked once it shows.
				var collector = UnityEngine.Object.FindObjectOfType<CoinCollector>();
				if (collector != null)
					(layout, collected) = (collector.transform.parent.name, collector.GetComponentInChildren<TMP_Text>().text);
				var summary = UnityEngine.Object.FindObjectOfType<QuateVia.ingame.levelsummary.LevelSummaryCorrectAndWrong>();
				if (summary == null)
					return;
				Transform shown(string path) => summary.transform.Find(path);
				(right, wrong, counted) = (shown("Correct/Count").GetComponent<TMP_Text>().text, shown("Wrong/Count").GetComponent<TMP_Text>().text, shown("CoinsHolder/Count").GetComponent<TMP_Text>().text);
				replayShown |= shown("Replay").gameObject.activeSelf;
				if (shown("End").gameObject.activeInHierarchy)
					shown("End").GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
			});

			// The shipped collector sat in the level's right layout; one coin, for the only first-try answer, flew
			// in to its count and was paid at the level's end.
			Assert.Equal("rightlayout", layout);
			Assert.Equal("1", collected);
			Assert.Equal(1, PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0));
			// The summary counted one right and one wrong trial and the coin, and offered its feedback's replay
			// once the feedback was read out.
			Assert.Equal(("1", "1", "1"), (right, wrong, counted));
			Assert.True(replayShown);
		}
		[Fact]
		public void SessionPlayTimes_AnHourOfLevelPlayCompletesNoBlockInTheForcedEdition_WhichHasNone()
		{
			GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT);
			var times = new SessionPlayTimes();
			times.IncreaseSessionLevelPlayTime(3600000);
			Assert.Equal(0, times.timesFinished);
		}

		[Fact]
		public void AnalyseMinilogs_RunLogsAnalysesEachPlayerOfTheLoggedInUserAndWritesAHistogramForEachWordAlert()
		{
			ServerTests.Connect(ServerTests.server.Port);
			string workingDirectory = Directory.GetCurrentDirectory();
			LogType filter = Debug.unityLogger.filterLogType;
			try
			{
				User user = ServerTests.NewUser();
				// The user's two players, their profiles kept on the device as the player selector takes them after the login.
				List<Player> players = null;
				GameServer.Instance.UpdatePlayerProfiles(new List<Player> { ServerTests.NewPlayer(user), ServerTests.NewPlayer(user) }, (r, list) => players = list);
				ServerTests.StepUntil(() => players != null);
				// Both have played a word level: of 20 wrong answers, 10 and 5 read the word backwards.
				for (int p = 0; p < 2; p++)
				{
					PlayerHandler.CurrentPlayer = players[p];
					var log = new ProtoMiniLog { levelName = "Words1", startDate = 1000, levelTime = 60f };
					for (int i = 0; i < 20; i++)
						log.trials.Add(new ProtoMiniLogTrial { target = "talo", answer = i < 10 / (p + 1) ? "olat" : "xyz" });
					players[p].MiniLogs.SaveMiniLog(log);
					players[p].UpdateProgressOverviewTimes(); // as a finished level does: a minute of level time
				}
				// The tool writes to c:/temp, here a folder under the working directory.
				Directory.SetCurrentDirectory(Application.temporaryCachePath);
				Directory.CreateDirectory("c:/temp");

				// The AnalysisTools scene's tool and its two labels.
				var tool = new GameObject("AnalysisTools").AddComponent<AnalyseMinilogs>();
				tool.label = new GameObject("label").AddComponent<Text>();
				tool.label2 = new GameObject("label2").AddComponent<Text>();
				tool.RunLogs();
				Dictionary<long, float> shares = null;
				ServerTests.StepUntil(() => BaseWordAlertProcessor.stats.TryGetValue(ReverseReadingAlertProcessor.ALERT_REVERSE_READING, out shares)
					&& players.All(p => shares.ContainsKey(p.playerID)));
				EngineLoop.Step();

				Assert.Equal(new[] { 0.5f, 0.25f }, players.Select(p => shares[p.playerID]));
				foreach (string alert in BaseWordAlertProcessor.stats.Keys)
					Assert.Equal(101, File.ReadAllLines("c:/temp/" + alert + ".txt").Length);
				string[] bins = File.ReadAllLines("c:/temp/" + ReverseReadingAlertProcessor.ALERT_REVERSE_READING + ".txt");
				Assert.NotEqual("25,0", bins[25]);
				Assert.NotEqual("50,0", bins[50]);
			}
			finally
			{
				Directory.SetCurrentDirectory(workingDirectory);
				Debug.unityLogger.filterLogType = filter;
				ServerTests.Disconnect();
			}
		}

		[Fact]
		public void BezierCurve_StartsWithNoPoints_AndACopyKeepsItsWholeLinkedChain()
		{
			EngineLoop.Reset();
			var curve = new GameObject("path").AddComponent<BezierCurve>();
			Assert.Empty(curve.Points);

			var points = Enumerable.Range(0, 15).Select(i => new Vector3(i, i % 2, 0)).ToList();
			curve.Points = points;
			var copy = UnityEngine.Object.Instantiate(curve);
			Assert.Equal(points, copy.Points);
			var segment = (BezierCurve.CubicSegment)typeof(BezierCurve).GetField("m_segmentRoot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(copy);
			for (; segment.Next != null; segment = segment.Next)
				Assert.Same(segment, segment.Next.Previous);
		}

		sealed class CallCounter { public int calls; public void Hit() { calls++; } }

		// Passes a method group, as a caller that keeps no delegate of its own does.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void ScheduleWeakHit(EventScheduler scheduler, CallCounter counter, float delay)
		{
			typeof(EventScheduler).GetMethod("ScheduleWeakEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(scheduler, new object[] { new ScheduledEventMethod(counter.Hit), delay });
		}

		[Fact]
		public void EventScheduler_FiresAWeakEventGivenAsAMethodGroup_WhileItsTargetLives()
		{
			EngineLoop.Reset();
			var scheduler = new GameObject("EventScheduler").AddComponent<EventScheduler>();
			var counter = new CallCounter();
			ScheduleWeakHit(scheduler, counter, 0.05f);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			for (int i = 0; i < 10; i++)
				EngineLoop.Step();
			Assert.Equal(1, counter.calls);
		}
	}

	// A menu prefab's script, named in the test's prefab files.
	public class RootTestMenu : QuateVia.ui.menus.BaseMenu { }
}
