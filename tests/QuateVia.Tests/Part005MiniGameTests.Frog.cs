// Part 005, the rule of the frog game (FrogGame, FrogGameItemBehaviour), through the game's own
// components on the engine stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.froggame;
using QuateVia.levels;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// The frog game as its level leaves it once loaded: the loading in Awake (current level,
		// trial sound engine, loading screen) is left out, the rest is the game's own.
		private sealed class FrogGameLoaded : FrogGame
		{
			protected override void Awake() { }
		}

		[Fact]
		public void FrogGame_EachRightFlowersBeeIsEaten_TheLastTargetFadesTheOtherFlowers_TheAnimationEndsWithTheLastFlower()
		{
			// The game booted, with a level of two target words and one other.
			GameLevel gameLevel = Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(),
				"#Words:kala_kana\ntemplate: FrogGame\nadaptation: GroupedSetsAdaptation\ncontent:\nkala, kana | kuu\n", "Words:kala_kana");
			// The game with its trial and item behaviours, still disabled as its loading leaves it:
			// only the flowers' coroutines run, with no feedback sounds and no trial loop to go on.
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			var level = new GameObject("FrogGame");
			level.SetActive(false);
			FrogGame game = level.AddComponent<FrogGameLoaded>();
			game.enabled = false;
			game.levelSounds = new LevelSounds();
			typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, gameLevel);
			typeof(BaseTrialGame).GetProperty("adaptation").SetValue(game, AdaptationBase.CreateAdaptationInstance(gameLevel));
			typeof(BaseTrialGame).GetProperty("trialCountBehaviour").SetValue(game, level.AddComponent<TrialCountBehaviour>());
			FrogGameTrialBehaviour trials = level.AddComponent<FrogGameTrialBehaviour>();
			typeof(BaseTrialBehaviour).GetProperty("trialEvents").SetValue(trials, new TrialEvents());
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.None, correct = TrialCorrectFeedback.None });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			FrogGameItemBehaviour clicks = level.AddComponent<FrogGameItemBehaviour>();
			var factoryHolder = new GameObject("Flowers");
			factoryHolder.SetActive(false);
			game.trialItemFactory = factoryHolder.AddComponent<SpriteItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			(game.frog, game.character, game.flowerExplosionPrefab) = (new GameObject("Frog"), new GameObject("Character"), new GameObject("Explosion"));
			game.character.AddComponent<EyeFollower>().enabled = false;
			game.activeTrial = new Trial();
			// The trial's flowers as GenerateTrial leaves them: a word, a centre and a bee each.
			GameObject Flower(string word, bool target)
			{
				var flower = new GameObject(word, typeof(SpriteRenderer), typeof(CircleCollider2D));
				flower.AddComponent<ScriptFlower>().beeAnimation = new Sprite[1];
				flower.AddComponent<SimpleTrialObject>().Item = new TrialItem(word, word) { isTarget = target };
				new GameObject("Center", typeof(SpriteRenderer)).transform.SetParent(flower.transform, false);
				new GameObject("Bee", typeof(SpriteRenderer)).transform.SetParent(flower.transform, false);
				game.trialItemFactory.SetTrialItemParent(flower.transform);
				game.activeTrial.Items.Add(flower.GetComponent<BaseTrialObject>().Item);
				return flower;
			}
			GameObject kala = Flower("kala", true), kana = Flower("kana", true), kuu = Flower("kuu", false);
			typeof(BaseTrialBehaviour).GetField("_trialState", member).SetValue(trials, BaseTrialBehaviour.TrialState.Active);
			level.SetActive(true);
			var bees = (List<Transform>)typeof(FrogGame).GetField("beesBeingEaten", member).GetValue(game);
			void Pick(GameObject flower) => Call(clicks, "ItemClicked", new MouseClickedEvent { sender = flower });
			void Wait(float seconds) => EngineLoop.Run(Mathf.RoundToInt(seconds / EngineLoop.FrameTime));

			// A right flower: the frog eats, its bee is drawn to the tongue, the flower leaves the
			// trial; the other target keeps the trial going.
			Pick(kala);
			Assert.Equal("EAT", typeof(FrogGame).GetField("frogFrame", member).GetValue(game).ToString());
			Assert.Equal(new[] { kala.transform.Find("Bee") }, bees);
			Assert.Equal(new[] { kana, kuu }, game.trialItemFactory.activeTrialObjects.Select(o => o.gameObject));
			// The last target, picked while the first is still eaten: the trial ends right on the
			// first try and the word that is left goes out with it.
			Wait(0.2f);
			Pick(kana);
			Assert.Empty(game.trialItemFactory.activeTrialObjects);
			Assert.False(kuu.IsClickable());
			Assert.Equal(BaseTrialBehaviour.TrialState.Ending, trials.trialState);
			Assert.Equal(TrialResult.CorrectOnFirst, game.trialResult);
			// The first bee is swallowed 0.3 s after its pick; the trial animation, which the trial's
			// end waits for, lasts until the last flower's has ended 0.8 s after its own pick.
			Wait(0.2f);
			Assert.Equal(new[] { kana.transform.Find("Bee") }, bees);
			Assert.False(kala.transform.Find("Bee").gameObject.activeSelf);
			Wait(0.5f);
			Assert.True(trials.trialAnimPlaying);
			Wait(0.2f);
			Assert.False(trials.trialAnimPlaying);
			Assert.Empty(bees);
		}
	}
}
