// Part 005, the trial loop and the mini-games (005_QuateVia/src/QuateVia/ingame): each job through
// the game's own code on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using UnityEngine.SceneManagement;
using Scene = UnityEngine.SceneManagement.Scene;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.cookinggame;
using QuateVia.ingame.demo;
using QuateVia.ingame.lettertracing;
using QuateVia.ingame.quizgame;
using QuateVia.ingame.stargame;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005IngameTests
	{
		[Fact]
		public void IngameModuleFinder_GivesEachModuleItsSceneAndGameClass()
		{
			foreach (IngameModule module in Enum.GetValues(typeof(IngameModule)))
			{
				if (module == IngameModule.Generic)
				{
					Assert.Throws<InvalidOperationException>(() => module.GetGameModuleScene());
					Assert.Throws<InvalidOperationException>(() => module.GetGameModuleType());
					continue;
				}
				SceneName scene = module.GetGameModuleScene();
				Type type = module.GetGameModuleType();
				if (module == IngameModule.AdventureMapLevelSelector)
					continue;
				Assert.True(typeof(BaseTrialGame).IsAssignableFrom(type), module + " runs " + type);
				Assert.StartsWith("TrialScene", scene.ToString());
			}
			Assert.Equal(SceneName.TrialScene_PlainClassic, IngameModule.PlainClassicGame.GetGameModuleScene());
			Assert.Equal(typeof(ClassicGame), IngameModule.PlainClassicGame.GetGameModuleType());
			Assert.Equal(typeof(SelectionDemo), IngameModule.SelectionDemo.GetGameModuleType());
			Assert.Equal(typeof(global::WordJoining), IngameModule.WordJoining.GetGameModuleType());
			Assert.Equal(SceneName.TrialSceneWordJoining, IngameModule.WordJoining.GetGameModuleScene());
			Assert.Equal(typeof(BlendingDemo), IngameModule.AnimationCutsceneDemo.GetGameModuleType());
			Assert.Throws<NotImplementedException>(() => ((IngameModule)999).GetGameModuleScene());
		}

		[Fact]
		public void WordForming_PiecesThatFormTheModelStay_OthersGiveWayToItsLetters()
		{
			var formed = new Trial();
			var model = new TrialItem("talo", "talo") { itemType = ItemType.MODEL, isTarget = true };
			formed.AddItem(model);
			formed.AddItem(new TrialItem("lo", "lo"));
			formed.AddItem(new TrialItem("ta", "ta"));
			WordFormifyTool.WordFormifyTrial(formed);
			Assert.Equal(new[] { "talo", "lo", "ta" }, formed.Items.Select(i => i.PlainText));

			var unformed = new Trial();
			unformed.AddItem(new TrialItem("talo", "talo") { itemType = ItemType.MODEL, isTarget = true });
			unformed.AddItem(new TrialItem("ki", "ki"));
			unformed.AddItem(new TrialItem("vi", "vi"));
			WordFormifyTool.WordFormifyTrial(unformed);
			Assert.Equal(new[] { "talo", "t", "a", "l", "o" }, unformed.Items.Select(i => i.PlainText));
		}

		[Fact]
		public void WordForming_DashedModelSplitsAtItsDashes()
		{
			var trial = new Trial();
			var model = new TrialItem("talo", "ta-lo") { isTarget = true };
			trial.AddItem(model);
			WordFormifyTool.WordFormifyTrial(trial);
			Assert.Equal(ItemType.MODEL, model.itemType);
			Assert.Equal("talo", model.RichText);
			Assert.Equal(new[] { "talo", "ta", "lo" }, trial.Items.Select(i => i.PlainText));
		}

		[Fact]
		public void StarGame_PatternAssetGivesAClosedConstellation()
		{
			TextAsset asset = Resources.Load<TextAsset>("stargame/triangle");
			Assert.NotNull(asset);
			var factory = new StarPatternPointFactory(new List<TextAsset> { asset });
			StarPatternPoints pattern = factory.GetRandom();

			Assert.Equal("triangle", pattern.Name);
			List<StarPatternPoints.Point> roots = pattern.GetPatterns();
			StarPatternPoints.Point root = Assert.Single(roots);
			Assert.Equal(3, root.PatternSize);
			Assert.Equal(new Vector2(0f, 1f), root.Position);
			// Closed: the last point leads back to the root.
			Assert.Same(root, root.Previous.Next);
			Assert.Same(root, root.Next.Next.Next);
		}

		// Records the modules the game is asked to open.
		private sealed class ModuleGame : Game
		{
			public readonly List<SceneName> opened = new List<SceneName>();
			public override void ActivateModule(SceneName moduleType, bool force = false) { opened.Add(moduleType); }
			void Awake() { _instance = this; }
		}

		[Fact]
		public void GameHandler_StartsALevelInTheSceneOfItsModule()
		{
			EngineLoop.Reset();
			ModuleGame game = new GameObject("game").AddComponent<ModuleGame>();
			var level = new GameLevel("JoinDemo");
			level.settings.SetBaseSettings(IngameModule.JoinDemo);
			var handler = new GameHandler();

			Assert.True(handler.StartLevelInternal(level));
			Assert.Same(level, handler.CurrentLevel);
			Assert.Equal(IngameModule.JoinDemo, handler.adaptation.GetLevelModule());
			Assert.Equal(SceneName.TrialScene_Demo, game.opened.Last());
		}

		private static void Drag(TraceableObject letter, Camera cam, Vector3 from, Vector3 to)
		{
			var data = new PointerEventData(null) { position = cam.WorldToScreenPoint(from) };
			letter.OnBeginDrag(data);
			data.position = cam.WorldToScreenPoint(to);
			letter.OnEndDrag(data);
		}

		[Fact]
		public void LetterTracing_TracingAlongTheLetterCompletesIt_AShortStrokeDoesNot()
		{
			EngineLoop.Reset();
			var cameraObject = new GameObject("camera") { tag = "MainCamera" };
			Camera cam = cameraObject.AddComponent<Camera>();
			cam.orthographic = true;
			cameraObject.transform.position = new Vector3(0f, 0f, -10f);
			LetterTracingGame game = new GameObject("game").AddComponent<LetterTracingGame>();
			var letterObject = new GameObject("letter");
			TextMeshPro text = new GameObject("text").AddComponent<TextMeshPro>();
			text.fontSharedMaterial = new Material((Shader)null);
			text.transform.SetParent(letterObject.transform);
			TraceableObject letter = letterObject.AddComponent<TraceableObject>();
			letter.Game = game;
			letter.IsClickable = true;
			letter.Points = new List<TracePoint>();
			for (int i = 0; i < 5; i++)
			{
				var pointObject = new GameObject("point" + i);
				pointObject.AddComponent<MeshRenderer>();
				TracePoint point = pointObject.AddComponent<TracePoint>();
				point.transform.position = new Vector3(i * 1.5f - 3f, 0f, 0f);
				point.Radius = 1f;
				letter.Points.Add(point);
			}
			TraceableObject completed = null;
			letter.OnTraceCompleted = traced => completed = traced;
			EngineLoop.Step();

			// The first stroke covers two of the five points: not yet the letter.
			Drag(letter, cam, new Vector3(-3f, 0f, 0f), new Vector3(-1.5f, 0f, 0f));
			Assert.Equal(2, letter.Points.Count(p => p.Traced));
			Assert.False(letter.FullyTraced);

			// The rest of the line traces it; the fill runs and then the game hears of it.
			Drag(letter, cam, new Vector3(-1.5f, 0f, 0f), new Vector3(3f, 0f, 0f));
			Assert.True(letter.FullyTraced);
			for (int frame = 0; frame < 60 && completed == null; frame++)
				EngineLoop.Step();
			Assert.Same(letter, completed);

			// A letter traced and then reset for the next trial while its fill runs reports nothing.
			letter.ResetTrace();
			letter.Points.Add(new GameObject("point", typeof(MeshRenderer)).AddComponent<TracePoint>());
			completed = null;
			Drag(letter, cam, Vector3.zero, Vector3.zero);
			Assert.True(letter.FullyTraced);
			letter.ResetTrace();
			for (int frame = 0; frame < 60; frame++)
				EngineLoop.Step();
			Assert.Null(completed);
		}

		[Fact]
		public void CookingGame_TheShippedRecipeIsCookedAStepATrial_EachStepsIngredientsAndToolChosen()
		{
			// The kitchen in its plainest form: the step dots, the ingredient and tool panels (the tools in one
			// toggle group) with their button models, the banner, the Done button, the pot, the chef, the
			// player's avatar with its director, the scene's tool set (the shipped tools' ids) and empty timelines.
			UnityEngine.UI.Button done = null;
			Sprite whisk = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
			BootWithLevel(TrialScene<CookingGame>(SceneName.TrialSceneCooking, game =>
			{
				void SetIn(object target, Type type, string field, object value) => type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
				void Set(string field, object value) => SetIn(game, typeof(CookingGame), field, value);
				GameObject Part(string name, params Type[] components)
				{
					var part = new GameObject(name, components);
					part.transform.SetParent(game.transform);
					return part;
				}
				GameObject models = Part("models");
				models.SetActive(false);
				GameObject ButtonModel(string name)
				{
					GameObject model = Part(name, typeof(PulseAnimation));
					model.transform.SetParent(models.transform);
					var button = model.AddComponent<CookingTrialObject>();
					SetIn(button, typeof(CookingTrialObject), "icon", model.AddComponent<UnityEngine.UI.Image>());
					button.toggle = model.AddComponent<UnityEngine.UI.Toggle>();
					button.text = Part("Text").AddComponent<TextMeshPro>();
					button.text.transform.SetParent(model.transform);
					return model;
				}
				Set("levelCanvasGroup", game.gameObject.AddComponent<CanvasGroup>());
				Set("banner", Part("banner", typeof(CanvasGroup)));
				Set("bannerText", Part("text").AddComponent<TextMeshProUGUI>());
				foreach (string panel in new[] { "itemsPanel", "ingredientsPanel", "thoughtBubblesPanel", "ingredientPlaceholder", "chefAvatar" })
					Set(panel, Part(panel));
				Set("toolsPanel", Part("tools", typeof(UnityEngine.UI.ToggleGroup)));
				Set("doneButton", done = Part("done").AddComponent<UnityEngine.UI.Button>());
				Set("recipeStepDotModel", Part("dot", typeof(UnityEngine.UI.Image)));
				Set("recipeSteps", Part("steps").transform);
				Part("dot").transform.SetParent(game.transform.Find("steps"));
				Set("ingredientButtonPrefab", ButtonModel("ingredient"));
				Set("toolButtonPrefab", ButtonModel("tool"));
				var toolSet = ScriptableObject.CreateInstance<CookingTools>();
				toolSet.tools = new[] { "bowl", "whisk", "pan" }.Select(id => new CookingTool { id = id, buttonSprite = id == "whisk" ? whisk : null }).ToList();
				Set("cookingTools", toolSet);
				Set("stirThePotPlayable", ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>());
				Set("correctAnimations", new[] { ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>() });
				Set("endingAnimations", Enumerable.Range(0, 3).Select(i => ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>()).ToArray());
				Set("wrongEffects", new UnityEngine.Playables.PlayableDirector[0]);
				Set("spoonItem", Part("spoon").AddComponent<QuateVia.avatar.items.WearableItem>());
				Set("soupLevelTransform", Part("soup").transform);
				var splat = Part("splat").AddComponent<Projector>();
				splat.material = new Material((Shader)null);
				Set("splatProjector", splat);
				var avatar = new GameObject("avatar") { tag = "Player" };
				avatar.SetActive(false);
				var playerAvatar = avatar.AddComponent<QuateVia.avatar.PlayerAvatar>();
				playerAvatar.itemsToWear = new List<GameObject>();
				SetIn(playerAvatar, typeof(QuateVia.avatar.BaseAvatar), "avatarModelType", QuateVia.avatar.BaseAvatar.AvatarModelType.NewAvatar);
				avatar.AddComponent<QuateVia.avatar.NewAvatarExpressions>();
				new GameObject("director", typeof(UnityEngine.Playables.PlayableDirector)).transform.SetParent(avatar.transform);
				avatar.SetActive(true);
			}), "", null);
			GameLevel level = GameLevels.Instance.GetLevel("Practice:cooking");

			// Each step: its target ingredients and tool toggled on, then Done.
			var chosenTools = new List<string>();
			var whiskShown = new List<bool>();
			bool summaryShown = false;
			LevelResult? result = PlayLevel<CookingGame>(level, SceneName.TrialSceneCooking, game =>
			{
				foreach (CookingTrialObject button in UnityEngine.Object.FindObjectsOfType<CookingTrialObject>().Where(b => b.Item != null && b.Item.isTarget))
					button.toggle.OnPointerClick(new PointerEventData(null));
				chosenTools.Add(string.Join(",", UnityEngine.Object.FindObjectsOfType<CookingTrialObject>().Where(b => b.IsSelected && b.Item.itemType == ItemType.MODEL).Select(b => b.name)));
				whiskShown.Add(UnityEngine.Object.FindObjectsOfType<CookingTrialObject>().Single(b => b.name == "vispilä").GetIcon() == whisk);
				done.OnPointerClick(new PointerEventData(null));
				return null;
			}, () => summaryShown |= UnityEngine.Object.FindObjectOfType<QuateVia.ingame.levelsummary.LevelSummaryCorrectAndWrong>() != null);

			// The five steps of the recipe, each right, the tools chosen where a step names one, each tool with
			// its icon from the scene's tool set; the summary showed.
			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(new[] { "kulho", "", "", "vispilä", "paistinpannu" }, chosenTools);
			Assert.All(whiskShown, Assert.True);
			Assert.Equal(5, PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true).correct);
			Assert.True(summaryShown);
		}

		[Fact]
		public void QuizGame_ShowsOneExtraCameraAtATime()
		{
			EngineLoop.Reset();
			var cameras = new GameObject("extra cameras").AddComponent<ExtraCameras>();
			Animator animator = cameras.gameObject.AddComponent<Animator>();
			cameras.playerCamera = new GameObject("player");
			cameras.hostCamera = new GameObject("host");
			cameras.audienceCamera = new GameObject("audience");
			cameras.audienceCameraPath = new GameObject("audience path").AddComponent<CameraPathAnimator>();

			cameras.ShowCamera("host");
			Assert.True(cameras.hostCamera.activeSelf);
			Assert.False(cameras.playerCamera.activeSelf || cameras.audienceCamera.activeSelf);
			Assert.True(animator.GetBool("CamVisible"));

			cameras.ShowCamera(ExtraCamName.audience);
			Assert.True(cameras.audienceCamera.activeSelf && cameras.audienceCameraPath.gameObject.activeSelf);
			Assert.False(cameras.hostCamera.activeSelf);

			cameras.ShowCamera("");
			Assert.False(cameras.playerCamera.activeSelf || cameras.hostCamera.activeSelf || cameras.audienceCamera.activeSelf);
			Assert.False(animator.GetBool("CamVisible"));
			Assert.Throws<ArgumentException>(() => cameras.ShowCamera("judge"));
		}

		[Fact]
		public void Digging_BlockMaskTurnsWithTheDigAndTheDugBlockHides()
		{
			EngineLoop.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "quatevia-ingame-" + Environment.ProcessId);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "DirtBlock.prefab"),
				"QuateVia.ingame.digging.DiggableBlock mask=mask/SpriteRenderer\nmask/SpriteRenderer\n");
			string extra = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", extra + Path.PathSeparator + dir);
			try
			{
				GameObject prefab = Resources.Load<GameObject>("DirtBlock");
				var block = UnityEngine.Object.Instantiate(prefab).GetComponent<QuateVia.ingame.digging.DiggableBlock>();
				SpriteRenderer mask = block.transform.Find("mask").GetComponent<SpriteRenderer>();

				block.ResetBlock();
				Assert.Equal(DigStep.Down, block.DiggingDirection);
				Assert.Equal(90f, mask.transform.eulerAngles.z, 3);
				block.DiggingDirection = DigStep.Right;
				Assert.Equal(180f, mask.transform.eulerAngles.z, 3);

				block.DiggingProgress = 0.25f;
				Assert.Equal(0.75f, mask.color.a, 3);
				Assert.True(block.CurrentRenderer.enabled);
				block.DiggingProgress = 1.3f;
				Assert.Equal(1f, block.DiggingProgress);
				Assert.False(block.CurrentRenderer.enabled || mask.enabled);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", extra);
			}
		}

		// A trial scene in its plainest form: a main camera, the level GUI holder with its right
		// layout, and the game object with its sprite item factory, whose item prefab the scene sets
		// (or what setup adds and sets, as the scene would before the game object wakes).
		internal static Action<Scene> TrialScene<T>(SceneName sceneName, Action<T> setup = null) where T : BaseTrialGame => scene =>
		{
			new GameObject(scene.name).AddComponent<EkapeliInitializer>();
			if (scene.name != sceneName.ToString())
				return;
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			var canvas = new GameObject("Canvas");
			canvas.AddComponent<Canvas>();
			canvas.transform.SetParent(new GameObject("Level uGUI Holder").transform, false);
			new GameObject("rightlayout").transform.SetParent(canvas.transform, false);
			var level = new GameObject(typeof(T).Name) { tag = "GameController" };
			if (setup != null)
				level.SetActive(false);
			else
				SetItemPrefab(level.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
			T game = level.AddComponent<T>();
			// Serialized in the scene: the level's own sounds and card settings, left empty.
			game.levelSounds = new LevelSounds();
			game.levelCards = new BaseTrialGame.LevelCards();
			if (setup != null)
			{
				setup(game);
				level.SetActive(true);
			}
		};

		internal static void SetItemPrefab(ItemFactory factory, BaseTrialObject prefab) =>
			typeof(ItemFactory).GetField("itemPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(factory, prefab);

		// Boots the game with the scene builder, makes a player and reads the level from its text.
		internal static GameLevel BootWithLevel(Action<Scene> sceneBuilder, string levelText, string levelName)
		{
			string root = Path.Combine(Path.GetTempPath(), "quatevia-ingame-level-" + Environment.ProcessId);
			Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(root, "unity"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
			EngineLoop.Reset();
			GameObjectExtensions.alwaysVisibleToPlayer = true;
			SceneManager.buildScenes.AddRange(Enum.GetNames(typeof(SceneName)));
			SceneManager.sceneBuilder = sceneBuilder;
			EkapeliInitializer.Initialize();
			// The stand-in's clicks bypass Input, so the idle pause is put beyond the level's length.
			GameSettings.generalSettings.autoPauseSeconds = 3600f;
			PlayerHandler.CurrentPlayer = new Player(PlayerHandler.GetUniqueTempPlayerID());
			var levels = new GameLevels();
			levels.Load(levelText, "test levels");
			return levels.GetLevel(levelName);
		}

		// Starts the level through GameHandler and steps frames until its scene is left; while a trial
		// is active and still, answer picks an item to click (null: none this frame). Gives the result.
		internal static LevelResult? PlayLevel<T>(GameLevel level, SceneName sceneName, Func<T, BaseTrialObject> answer, Action everyFrame = null) where T : BaseTrialGame
		{
			Assert.True(GameHandler.Instance.StartLevel(level));
			T game = null;
			LevelResult? result = null;
			for (int frame = 0; frame < 20000 && (game == null || SceneManager.GetActiveScene().name == sceneName.ToString()); frame++)
			{
				EngineLoop.Step();
				everyFrame?.Invoke();
				// The edition's summary waits for its close button, which the player clicks once it shows.
				UnityEngine.Object.FindObjectOfType<QuateVia.ingame.levelsummary.LevelSummaryCorrectAndWrong>()?.ClosePressed();
				if (game == null && (game = UnityEngine.Object.FindObjectOfType<T>()) != null)
					game.LevelResultEvent += (levelResult, parameters) => result = levelResult;
				if (game == null || game.levelEnded || game.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active || game.trialBehaviour.trialAnimPlaying)
					continue;
				answer(game)?.GetComponent<EventDispatcher>().OnMouseUpAsButton();
			}
			// The level handed on to the game's level selector.
			Assert.Equal(QuateVia.levelselector.BaseLevelSelector.DefaultLevelSelectorType.ToString(), SceneManager.GetActiveScene().name);
			return result;
		}

		private static BaseTrialObject Clickable(BaseTrialGame game, Func<TrialItem, bool> which) =>
			game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o.Item != null && o.Item.canClick && o.gameObject.IsClickable() && which(o.Item));

		[Fact]
		public void ClassicGame_RunsItsTrialsToTheSummary_CountingRightAndWrongAnswers()
		{
			// Three letter trials, each a target among two distractors.
			GameLevel level = BootWithLevel(TrialScene<ClassicGame>(SceneName.TrialScene_Classic),
				"#Letters:a_o_e\ntemplate: ClassicGame-Grouped\ncontent:\na | e u\no | e u\ne | a o\n", "Letters:a_o_e");
			// The level pays coins for answers right on the first try, and the game ends levels with
			// the summary with stars (set as the game's settings would).
			level.settings.rewardSettings.rewardType = QuateVia.game.Reward.RewardType.Coins;
			var levelSummary = typeof(QuateVia.game.Reward.RewardSettings).GetProperty("levelSummary");
			object summaryBefore = levelSummary.GetValue(GameSettings.rewardSettings);
			levelSummary.SetValue(GameSettings.rewardSettings, QuateVia.game.Reward.LevelSummaryType.Stars);
			bool summaryShown = false;
			string percentage = null, coins = null;
			float chimePitch = 0f;

			// The first trial is answered wrong first, then right; the others right at once.
			var trials = new HashSet<List<TrialItem>>();
			bool answeredWrong = false;
			LevelResult? result = PlayLevel<ClassicGame>(level, SceneName.TrialScene_Classic, game =>
			{
				trials.Add(game.trialBehaviour.activeTrialItems);
				bool wrongFirst = !answeredWrong;
				BaseTrialObject pick = Clickable(game, item => item.isTarget != wrongFirst);
				answeredWrong |= pick != null;
				return pick;
			}, () =>
			{
				// What the summary shows, read each frame until it closes.
				var summary = UnityEngine.Object.FindObjectOfType<QuateVia.ingame.levelsummary.LevelSummary>();
				if (summary == null)
					return;
				summaryShown = true;
				percentage = summary.transform.Find("Percentage").GetComponent<TMP_Text>().text;
				coins = summary.transform.Find("CoinsHolder/Count").GetComponent<TMP_Text>().text;
				chimePitch = summary.transform.Find("StarsHolder").GetComponent<AudioSource>().pitch;
			});
			levelSummary.SetValue(GameSettings.rewardSettings, summaryBefore);

			Assert.Equal(3, trials.Count);
			Assert.Equal(LevelResult.Passed, result);
			// A wrong first answer makes its trial wrong though it was then answered right.
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(2, played.correct);
			Assert.Equal(1, played.wrong);
			Assert.Equal(1, PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(level.FullName));
			// A coin for each first-try answer; the summary's stars: two of three for one wrong of three.
			Assert.Equal(2, PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0));
			Assert.Equal(2, PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, true, played).stars);
			// The summary showed them: 2 of 3 right, the coins counted up to 2, two stars chimed
			// (the second at pitch 1.1).
			Assert.True(summaryShown);
			Assert.Equal("67%", percentage);
			Assert.Equal("2", coins);
			Assert.Equal(1.1f, chimePitch, 3);
			// The game's mini logger kept the level for the player: its three trials, two right.
			var miniLog = Assert.Single(new QuateVia.Analysis.MiniLogs(PlayerHandler.CurrentPlayer.playerID).miniLogs, l => l.levelName == level.FullName);
			Assert.Equal(3, miniLog.trials.Count);
			Assert.Equal(2, miniLog.GetCorrectTrialCount());
		}

		[Fact]
		public void WordJoining_ARightPairIsJoined_AWrongSecondWordMakesTheTrialWrong_ARightTrialPaysItsCoin()
		{
			// The shipped level: two trials, each of the two word pairs.
			BootWithLevel(TrialScene<global::WordJoining>(SceneName.TrialSceneWordJoining), "", null);
			GameLevel level = GameLevels.Instance.GetLevel("Practice:synonyms");
			var pairs = new Dictionary<string, string> { ["iso"] = "suuri", ["suuri"] = "iso", ["pieni"] = "vähäinen", ["vähäinen"] = "pieni" };

			// In the first trial "iso" is first joined with "pieni" (wrong), then each word with its pair.
			var joinedWords = new List<string>();
			string first = null, collected = null, counted = null;
			bool triedWrong = false;
			LevelResult? result = PlayLevel<global::WordJoining>(level, SceneName.TrialSceneWordJoining, game =>
			{
				if (first == null)
				{
					BaseTrialObject pick = Clickable(game, item => triedWrong || item.PlainText == "iso");
					first = pick?.Item.PlainText;
					return pick;
				}
				string want = !triedWrong ? "pieni" : pairs[first];
				triedWrong = true;
				BaseTrialObject second = Clickable(game, item => item.PlainText == want);
				if (want == pairs[first])
					joinedWords.Add(first + "-" + want);
				first = null;
				return second;
			}, () =>
			{
				// The edition's coin collector and summary, read each frame.
				collected = UnityEngine.Object.FindObjectOfType<CoinCollector>()?.GetComponentInChildren<TMP_Text>().text ?? collected;
				counted = UnityEngine.Object.FindObjectOfType<QuateVia.ingame.levelsummary.LevelSummaryCorrectAndWrong>()?.transform.Find("CoinsHolder/Count").GetComponent<TMP_Text>().text ?? counted;
			});

			Assert.Equal(LevelResult.Passed, result);
			// Joined words fade out of play: every pair is joined once a trial, and both trials ran.
			Assert.Equal(4, joinedWords.Count);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);
			Assert.Equal(1, played.wrong);
			// The trial of right pairs paid a coin: the collector, the summary and the player's pending coins agree.
			Assert.Equal(("1", "1"), (collected, counted));
			Assert.Equal(1, PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0));
		}

		[Fact]
		public void LetterSoundTest_LaysTheItemsOutInTheTemplatesGrid()
		{
			// One trial: the letter a among three others; the template asks for one row of four, at half size.
			GameLevel level = BootWithLevel(TrialScene<LetterSoundTest>(SceneName.TrialScene_Basic),
				"#Recognition:1\ntemplate: RecognitionTest_Monilukutaito\ncontent:\na | e u o\n", "Recognition:1");

			var rows = new List<float>();
			SpriteItemFactory factory = null;
			LevelResult? result = PlayLevel<LetterSoundTest>(level, SceneName.TrialScene_Basic, game =>
			{
				factory = (SpriteItemFactory)game.trialItemFactory;
				rows.AddRange(game.trialItemFactory.activeTrialObjects.Select(o => o.Item.logicalPosition.y));
				return Clickable(game, item => item.isTarget);
			});

			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(4, factory.overridingColumnCount);
			Assert.Equal(1, factory.overridingRowCount);
			Assert.Equal(0.5f, factory.overridingItemSize);
			Assert.Equal(4, rows.Count);
			Assert.Single(rows.Distinct());
		}

		[Fact]
		public void TrialSkipButton_ShowsAfterItsTime_AndSkipsTheTrialAsWrong()
		{
			// Two trials; the level shows a skip button 3 s into an unanswered trial.
			GameLevel level = BootWithLevel(TrialScene<ClassicGame>(SceneName.TrialScene_Classic),
				"#Letters:a_o\ntemplate: ClassicGame-Grouped\ncontent:\na | e u\no | e u\n", "Letters:a_o");
			level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 3);

			// The first trial is left unanswered until the skip button is pressed; the second is answered.
			List<TrialItem> firstTrial = null;
			float firstActive = -1f, shown = -1f;
			LevelResult? result = PlayLevel<ClassicGame>(level, SceneName.TrialScene_Classic, game =>
			{
				firstTrial ??= game.trialBehaviour.activeTrialItems;
				if (firstActive < 0f)
					firstActive = Time.time;
				return firstTrial == game.trialBehaviour.activeTrialItems ? null : Clickable(game, item => item.isTarget);
			}, () =>
			{
				UnityEngine.UI.Button skip = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => b.name.StartsWith("SkipButton"));
				if (skip == null || shown >= 0f)
					return;
				shown = Time.time;
				skip.onClick.Invoke();
			});

			Assert.Equal(LevelResult.Passed, result);
			Assert.InRange(shown - firstActive, 3f, 3.5f);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);
			Assert.Equal(1, played.wrong);
		}

		[Fact]
		public void PhonologyTest_TakesTheModelOutOfTheItemsItLaysOut()
		{
			// One trial: the target a with a model sound, among e and u.
			GameLevel level = BootWithLevel(TrialScene<PhonologyTest>(SceneName.TrialScene_PhonologyTest),
				"#Phonology:1\ntemplate: PhonologyTest\ncontent:\na, model | e u\n", "Phonology:1");
			level.settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;

			var laidOut = new List<string>();
			LevelResult? result = PlayLevel<PhonologyTest>(level, SceneName.TrialScene_PhonologyTest, game =>
			{
				if (laidOut.Count == 0)
					laidOut.AddRange(game.trialItemFactory.activeTrialObjects.Select(o => o.Item.PlainText).OrderBy(t => t));
				return Clickable(game, item => item.isTarget);
			});

			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(new[] { "a", "e", "u" }, laidOut);
		}

		[Fact]
		public void ReadingTime_FollowsTheShippedSpeedCurve()
		{
			var adjuster = new ReadingSpeedAjuster { FixedValue = 0.5f };
			// Half speed: 900 characters a minute, so 30 characters take 2 s, and 5 words add 0.1 s each.
			Assert.Equal(2.5f, adjuster.GetValue(30, 5), 3);
			adjuster.FixedValue = 1f;
			// Full speed, 1600 a minute, no word overhead; a short text still gets half a second.
			Assert.Equal(0.5f, adjuster.GetValue(5, 1), 3);
		}
	}
}
