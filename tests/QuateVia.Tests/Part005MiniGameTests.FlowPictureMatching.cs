// Part 005, the rule of the flow game (FlowGame, FlowTrialBehaviour, the worm it feeds) and of the
// picture matching game (PictureMatchingGame, PictureMatchingItemBehaviour), through the game's own
// components on the engine stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.flowgame;
using QuateVia.levels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// The flow game as its level leaves it once loaded: the loading in Awake (current level,
		// trial sound engine, seabed, worm's saved progress) is left out, the rest is the game's own.
		private sealed class FlowGameLoaded : FlowGame
		{
			protected override void Awake() { }
		}

		[Fact]
		public void FlowGame_TheWormEatsEachPickInTurn_GrowsOnlyOnTheBiteThatEndsATrialRightOnTheFirstTry()
		{
			GameLevel gameLevel = Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(),
				"#Words:kala_kana\ntemplate: FlowGame\nadaptation: GroupedSetsAdaptation\ncontent:\nkala, kana | kuu\n", "Words:kala_kana");
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			Sprite sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.zero);
			// A trial of two targets and another word, its items where the worm swims; the game, its
			// behaviours and the worm awake, the game disabled as its loading leaves it, with no
			// trial loop to go on; a wrong pick takes out only that word.
			(FlowGame, Worm) NewTrial(out Dictionary<string, GameObject> items)
			{
				var level = new GameObject("FlowGame");
				level.SetActive(false);
				FlowGame game = level.AddComponent<FlowGameLoaded>();
				game.enabled = false;
				game.levelSounds = new LevelSounds();
				typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, gameLevel);
				typeof(BaseTrialGame).GetProperty("adaptation").SetValue(game, AdaptationBase.CreateAdaptationInstance(gameLevel));
				typeof(BaseTrialGame).GetField("highlightPool", member).SetValue(game, Object.Instantiate(Resources.Load<GameObject>("highlight/HighlightPool")).GetComponent<HighlightPool>());
				typeof(BaseTrialGame).GetProperty("trialCountBehaviour").SetValue(game, level.AddComponent<TrialCountBehaviour>());
				var factoryHolder = new GameObject("Items");
				factoryHolder.SetActive(false);
				game.trialItemFactory = factoryHolder.AddComponent<SpriteItemFactory>();
				typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
				typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, level.AddComponent<FlowItemBehaviour>());
				FlowTrialBehaviour trials = level.AddComponent<FlowTrialBehaviour>();
				typeof(BaseTrialBehaviour).GetProperty("trialEvents").SetValue(trials, new TrialEvents());
				typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.DisableAnswer, correct = TrialCorrectFeedback.None });
				typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
				(trials.bubbleBurstPrefab, trials.murkyCloudBurstPrefab) = (new GameObject("Bubbles"), new GameObject("Murk"));
				foreach (GameObject burst in new[] { trials.bubbleBurstPrefab, trials.murkyCloudBurstPrefab })
				{
					ParticleSystem.MainModule main = burst.AddComponent<ParticleSystem>().main;
					main.startLifetime = 0.1f;
				}
				// The worm: a head a unit wide with its fins, and a face.
				var wormObject = new GameObject("Worm");
				wormObject.SetActive(false);
				Worm worm = game.worm = trials.worm = wormObject.AddComponent<Worm>();
				var head = new GameObject("Head", typeof(SpriteRenderer));
				head.SetActive(false);
				head.transform.SetParent(wormObject.transform, false);
				worm.head = head.AddComponent<WormPart>();
				(worm.head.worm, worm.head.fins, worm.head.tailSprites) = (worm, new GameObject("Fins", typeof(SpriteRenderer)), new[] { sprite });
				worm.face = new GameObject("Face", typeof(SpriteRenderer));
				head.SetActive(true);
				wormObject.SetActive(true);
				game.activeTrial = new Trial();
				items = new Dictionary<string, GameObject>();
				foreach ((string word, bool target) in new[] { ("kala", true), ("kana", true), ("kuu", false) })
				{
					var item = new GameObject(word, typeof(SpriteRenderer), typeof(CircleCollider2D));
					item.AddComponent<SimpleTrialObject>().Item = new TrialItem(word, word) { isTarget = target };
					game.trialItemFactory.SetTrialItemParent(item.transform);
					game.activeTrial.Items.Add(item.GetComponent<BaseTrialObject>().Item);
					items[word] = item;
				}
				typeof(BaseTrialBehaviour).GetField("_trialState", member).SetValue(trials, BaseTrialBehaviour.TrialState.Active);
				level.SetActive(true);
				return (game, worm);
			}
			void Pick(FlowGame game, Dictionary<string, GameObject> items, params string[] words)
			{
				foreach (string word in words)
					Call(game.itemBehaviour, "ItemClicked", new MouseClickedEvent { sender = items[word] });
			}
			bool Eating(FlowGame game) => (bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game);
			void Wait(float seconds) => EngineLoop.Run(Mathf.RoundToInt(seconds / EngineLoop.FrameTime));

			// The burst of the worm's last bite (each lasts a tenth of a second).
			string Burst() => Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name is "Bubbles(Clone)" or "Murk(Clone)").name;

			// Both targets picked right away: the worm takes them in turn, each with a bubble burst,
			// and grows by one only on the bite that ends the trial.
			(FlowGame game, Worm worm) = NewTrial(out var items);
			Pick(game, items, "kala", "kana");
			Assert.Equal(TrialResult.CorrectOnFirst, game.trialResult);
			Assert.True(Eating(game));
			Wait(0.05f);
			Assert.Equal((Worm.WormState.EATEN, "kala", "Bubbles(Clone)"), (worm.State, worm.EatingTarget.name, Burst()));
			Wait(0.75f);
			Assert.Equal((Worm.WormState.EATEN, "kana", "Bubbles(Clone)", 0), (worm.State, worm.EatingTarget.name, Burst(), worm.Progress));
			Wait(0.75f);
			Assert.Equal((Worm.WormState.IDLE, 1), (worm.State, worm.Progress));
			Assert.False(Eating(game));
			// A wrong word first: the worm eats it with a murky cloud, and the trial, wrong, leaves
			// it as it was.
			(game, worm) = NewTrial(out items);
			Pick(game, items, "kuu", "kala", "kana");
			Assert.Equal(TrialResult.Wrong, game.trialResult);
			Wait(0.05f);
			Assert.Equal(("kuu", "Murk(Clone)"), (worm.EatingTarget.name, Burst()));
			Wait(2.4f);
			Assert.Equal((Worm.WormState.IDLE, 0), (worm.State, worm.Progress));
			Assert.False(Eating(game));
		}

		// The picture matching game as its level leaves it once loaded: the loading in Awake is left
		// out, the rest is the game's own.
		private sealed class PictureMatchingGameLoaded : PictureMatchingGame
		{
			protected override void Awake() { }
		}

		[Fact]
		public void PictureMatching_APickedCellTurnsGreenForTheWordsPictureRedForAnother_AndStopsTheGrid_TheNextTrialSetsThemBack()
		{
			GameLevel gameLevel = Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(),
				"#Words:kala\ntemplate: PictureMatchingGame\nadaptation: GroupedSetsAdaptation\ncontent:\nkala | kuu kana\n", "Words:kala");
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The game with its grid, the UI item factory and its cell (a button with a picture and a
			// word), the trial and item behaviours, the game disabled as its loading leaves it; a
			// wrong pick takes out only that cell, a right one is shown.
			var level = new GameObject("PictureMatchingGame");
			level.SetActive(false);
			PictureMatchingGame game = level.AddComponent<PictureMatchingGameLoaded>();
			game.enabled = false;
			game.levelSounds = new LevelSounds();
			typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, gameLevel);
			typeof(BaseTrialGame).GetProperty("adaptation").SetValue(game, AdaptationBase.CreateAdaptationInstance(gameLevel));
			typeof(BaseTrialGame).GetField("highlightPool", member).SetValue(game, Object.Instantiate(Resources.Load<GameObject>("highlight/HighlightPool")).GetComponent<HighlightPool>());
			game.itemParticles = Object.Instantiate(Resources.Load<GameObject>("ItemParticles")).GetComponent<ItemParticles>();
			typeof(BaseTrialGame).GetProperty("trialCountBehaviour").SetValue(game, level.AddComponent<TrialCountBehaviour>());
			game.contentGrid = new GameObject("Grid", typeof(RectTransform)).GetComponent<RectTransform>();
			GridLayoutGroup grid = game.contentGrid.gameObject.AddComponent<GridLayoutGroup>();
			(grid.constraintCount, grid.cellSize) = (2, new Vector2(300f, 300f));
			typeof(PictureMatchingGame).GetField("levelCanvas", member).SetValue(game, new GameObject("Canvas"));
			var cell = new GameObject("Cell", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Button), typeof(ItemHolder));
			cell.SetActive(false);
			UITrialObject cellObject = cell.AddComponent<UITrialObject>();
			cellObject.itemImage = new GameObject("Picture", typeof(RectTransform)).AddComponent<Image>();
			cellObject.text = new GameObject("Word", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
			cellObject.itemImage.transform.SetParent(cell.transform, false);
			cellObject.text.transform.SetParent(cell.transform, false);
			var factoryHolder = new GameObject("Cells");
			factoryHolder.SetActive(false);
			UIItemFactory factory = factoryHolder.AddComponent<UIItemFactory>();
			Part005IngameTests.SetItemPrefab(factory, cellObject);
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(factory, new List<BaseTrialObject>());
			typeof(ItemFactory).GetField("trialItemPool", member).SetValue(factory, new List<BaseTrialObject>());
			game.trialItemFactory = factory;
			BaseTrialBehaviour trials = level.AddComponent<BaseTrialBehaviour>();
			typeof(BaseTrialBehaviour).GetProperty("trialEvents").SetValue(trials, new TrialEvents());
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.DisableAnswer, correct = TrialCorrectFeedback.ShowCorrect });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			PictureMatchingItemBehaviour clicks = level.AddComponent<PictureMatchingItemBehaviour>();
			typeof(PictureMatchingItemBehaviour).GetField("itemGrid", member).SetValue(clicks, grid);
			typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, clicks);
			level.SetActive(true);
			// A trial laid out: the word's picture and two others.
			Dictionary<string, UITrialObject> NewTrial()
			{
				game.activeTrial = new Trial();
				foreach (string word in new[] { "kala", "kuu", "kana" })
					game.activeTrial.Items.Add(new TrialItem(word, word) { isTarget = word == "kala" });
				Call(game, "GenerateTrial");
				typeof(BaseTrialBehaviour).GetField("_trialState", member).SetValue(trials, BaseTrialBehaviour.TrialState.Active);
				return game.trialItemFactory.activeTrialObjects.ToDictionary(o => o.Item.name, o => (UITrialObject)o);
			}
			Color Colour(UITrialObject cell) => cell.GetComponent<Image>().color;

			// A wrong picture turns red and the grid stops arranging the cells; the word's own
			// picture turns green and ends the trial.
			Dictionary<string, UITrialObject> cells = NewTrial();
			cells["kuu"].GetComponent<Button>().onClick.Invoke();
			Assert.Equal(Color.red, Colour(cells["kuu"]));
			Assert.False(grid.enabled);
			cells["kala"].GetComponent<Button>().onClick.Invoke();
			Assert.Equal(Color.green, Colour(cells["kala"]));
			Assert.Equal(Color.white, Colour(cells["kana"]));
			Assert.Equal((BaseTrialBehaviour.TrialState.Ending, TrialResult.Wrong), (trials.trialState, game.trialResult));
			// The next trial takes the same cells back white, under the grid again.
			factory.ResetTrialItems();
			Dictionary<string, UITrialObject> next = NewTrial();
			Assert.Equal(cells.Values.OrderBy(c => c.GetInstanceID()), next.Values.OrderBy(c => c.GetInstanceID()));
			Assert.All(next.Values, c => Assert.Equal(Color.white, Colour(c)));
			Assert.True(grid.enabled);
		}
	}
}
