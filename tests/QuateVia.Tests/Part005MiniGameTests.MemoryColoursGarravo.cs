// Part 005, the rule of the colour memory task (MemoryTaskColours) and of GarravoCustomClassicGame,
// through the game's own components on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.memorytaskcolours;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		[Fact]
		public void MemoryTaskColours_AColourIsRightOnlyInItsPlaceInThePlayedOrder_TheFlowerEndsTheTrial()
		{
			// The scene: the sprite item factory, the task's item and trial behaviours and the flower.
			GameObject flower = null;
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<MemoryTaskColours>(SceneName.TrialScene_MemoryTaskColours, game =>
			{
				Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
				game.gameObject.AddComponent<MemoryTaskItemBehaviour>();
				// The flower fades the colours left before it looks for one still due, and a faded
				// colour can't be clicked: the scene's trial behaviour must not ask for a clickable one.
				game.gameObject.AddComponent<MemoryTaskTrialBehaviour>().getTargetAnswerRequiresClickable = false;
				game.flowerButton = flower = new GameObject("Flower");
			}), "#Colours:1\ntemplate: MemoryTaskColours\ncontent:\nred\ngreen\nblue\nyellow\nblack\nwhite\nbrown\n", "Colours:1");

			// Each trial the colours of the sequence are tapped in the order played (a colour's place
			// in it is its correctOrder), then the flower, with colours left that were not played; in
			// the first trial the second colour is tapped first, in the third the last is left out.
			int trial = 0;
			Trial current = null;
			LevelResult? result = Part005IngameTests.PlayLevel<MemoryTaskColours>(level, SceneName.TrialScene_MemoryTaskColours, game =>
			{
				if (((MemoryTaskTrialBehaviour)game.trialBehaviour).IsPlayingInstruction)
					return null;
				var sequence = game.trialItemFactory.activeTrialObjects.Where(o => o.gameObject.IsClickable() && ((TrialItemWithOrder)o.Item).correctOrder >= 0)
					.OrderBy(o => ((TrialItemWithOrder)o.Item).correctOrder).ToList();
				if (game.activeTrial != current)
				{
					current = game.activeTrial;
					trial++;
				}
				if (sequence.Count > (trial == 3 ? 1 : 0))
					return sequence[trial == 1 && sequence.Count > 1 ? 1 : 0];
				flower.GetComponent<EventDispatcher>().OnMouseUpAsButton();
				return null;
			});

			// Those two trials are wrong, the rest right: the level passes with more than half right
			// after all ten trials (two wrong in a pair of trials would end it).
			Assert.Equal(10, trial);
			Assert.Equal(LevelResult.Passed, result);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(8, played.correct);
			Assert.Equal(2, played.wrong);
		}

		[Fact]
		public void GarravoCustomClassicGame_TheModelItemLeavesTheLineUp_TheReplayButtonPlaysItsSound()
		{
			// Two model sounds, listed in a resource list of their own, read before the game's.
			string dir = Path.Combine(Path.GetTempPath(), "quatevia-garravo-" + Environment.ProcessId);
			Directory.CreateDirectory(Path.Combine(dir, "sound", "words"));
			File.WriteAllText(Path.Combine(dir, "resources.txt"), "sound/words/malli.wav\nsound/words/toinen.wav\n");
			foreach (string sound in new[] { "malli", "toinen" })
				File.WriteAllBytes(Path.Combine(dir, "sound", "words", sound + ".wav"), new byte[0]);
			string resources = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", dir + Path.PathSeparator + resources);
			try
			{
				// The game's settings (its sound folder) and that resource list.
				NewPlayer(9941);
				// The main camera, and the game with its sprite item factory, item behaviour, replay
				// button and sound engine, kept inactive: only the trial is laid out.
				new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
				const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
				var level = new GameObject("GarravoCustomClassicGame");
				level.SetActive(false);
				GarravoCustomClassicGame game = level.AddComponent<GarravoCustomClassicGame>();
				SpriteItemFactory factory = level.AddComponent<SpriteItemFactory>();
				Part005IngameTests.SetItemPrefab(factory, Resources.Load<SpriteTrialObject>("ItemObject"));
				game.trialItemFactory = factory;
				// Its lists, as it makes them when it wakes.
				typeof(ItemFactory).GetField("trialItemPool", member).SetValue(factory, new List<BaseTrialObject>());
				typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(factory, new List<BaseTrialObject>());
				typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, level.AddComponent<BaseItemBehaviour>());
				game.replayButton = new GameObject("ReplayButton");
				Button replay = game.replayButton.AddComponent<Button>();
				typeof(BaseTrialGame).GetProperty("trialSoundEngine").SetValue(game, new GameObject("TrialSoundEngine").AddComponent<SoundEngine>());
				var queue = (List<QueuedSound>)typeof(BaseSoundEngine).GetField("queue", member).GetValue(game.trialSoundEngine);
				List<TrialItem> Trial(string modelSound, params string[] answers)
				{
					game.activeTrial = new Trial();
					game.activeTrial.AddItem(new TrialItem("model", "model") { presetSoundName = modelSound, SoundFolder = "sound/words" });
					foreach (string answer in answers)
						game.activeTrial.AddItem(new TrialItem(answer, answer) { isTarget = answer == answers[0] });
					return (List<TrialItem>)Call(game, "GenerateTrial");
				}

				// The model is taken out of the trial's items and laid out as none; the answers are.
				List<TrialItem> items = Trial("malli", "a", "e", "u");
				Assert.Equal(new[] { "a", "e", "u" }, items.Select(i => i.name));
				Assert.Equal(new[] { "a", "e", "u" }, factory.activeTrialObjects.Select(o => o.Item.name).OrderBy(n => n));
				// Its sound is the model sound, which the replay button plays.
				replay.onClick.Invoke();
				Assert.Equal("sound/words/malli.wav", queue.Single().clip.name);
				// The next trial's model: the button plays only the new one.
				queue.Clear();
				Trial("toinen", "o", "i");
				replay.onClick.Invoke();
				Assert.Equal("sound/words/toinen.wav", queue.Single().clip.name);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}
	}
}
