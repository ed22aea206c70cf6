// Part 005, the rule of the picture location game (PictureLocationGame, PictureLocationGameItem) and
// of the microphone recorder game (MicrophoneRecorderGame), through the game's own components on
// the engine stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static QuateVia.adaptation.PictureLocationGameAdaptation;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// The picture location game without the level start of its Awake, and disabled, so that its
		// Start never runs while its coroutines (the locks after a drop) do.
		private sealed class PictureLocationGameAtRest : PictureLocationGame
		{
			protected override void Awake() => enabled = false;
		}

		[Fact]
		public void PictureLocationGame_AWrongDropLocksThePicturesForTwoSeconds_ASwapThatBringsTheTargetPictureOntoItsBackgroundEndsTheTrial()
		{
			// A booted game with a player, who has never tried the level.
			GameLevel gameLevel = Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(),
				"#Paikat:kala_meri\ntemplate: PictureLocationGame\nadaptation: GroupedSetsAdaptation\ncontent:\nkala | meri\n", "Paikat:kala_meri");
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			var level = new GameObject("PictureLocationGame");
			PictureLocationGame game = level.AddComponent<PictureLocationGameAtRest>();
			game.levelSounds = new LevelSounds();
			typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, gameLevel);
			typeof(BaseTrialGame).GetProperty("adaptation").SetValue(game, AdaptationBase.CreateAdaptationInstance(gameLevel));
			typeof(BaseTrialGame).GetProperty("trialCountBehaviour").SetValue(game, level.AddComponent<TrialCountBehaviour>());
			typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, level.AddComponent<BaseItemBehaviour>());
			BaseTrialBehaviour trials = level.AddComponent<BaseTrialBehaviour>();
			typeof(BaseBehaviour).GetField("baseModule", member).SetValue(trials, game);
			typeof(BaseTrialBehaviour).GetProperty("trialEvents").SetValue(trials, new TrialEvents());
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.None, correct = TrialCorrectFeedback.None });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			typeof(BaseTrialBehaviour).GetField("_trialState", member).SetValue(trials, BaseTrialBehaviour.TrialState.Active);
			game.hostAvatar = new GameObject("Host");
			game.hostAvatar.SetActive(false);
			new GameObject("Body", typeof(Animator)).transform.SetParent(game.hostAvatar.transform, false);
			typeof(PictureLocationGame).GetField("expressions", member).SetValue(game, game.hostAvatar.AddComponent<AvatarExpressions>());
			game.tutorialArrow = new GameObject("Arrow");
			// Three tiles, each with a picture, placed as the level start places them (unscored).
			PictureLocationGame.PictureLocationGameBackground Back(string name)
			{
				game.backs.Add(new() { model = new LocationBackground(name), o = new GameObject(name) });
				return game.backs[^1];
			}
			PictureLocationGameItem Picture(string name, PictureLocationGame.PictureLocationGameBackground back)
			{
				var o = new GameObject(name, typeof(RectTransform), typeof(Animator));
				PictureLocationGameItem item = o.AddComponent<PictureLocationGameItem>();
				item.enabled = false;
				(item.itemImage, item.shadowImage) = (new GameObject("Image").AddComponent<Image>(), new GameObject("Shadow").AddComponent<Image>());
				(item.gameModule, item.itemModel, item.movable) = (game, new LocationItem(name), true);
				game.LocateItem(back, o, false);
				return item;
			}
			var (forest, sea, house) = (Back("metsä"), Back("meri"), Back("talo"));
			PictureLocationGameItem bear = Picture("karhu", forest), fish = Picture("kala", house), dog = Picture("koira", sea);
			// The trial: the fish to the sea.
			game.activeTrial = new Trial();
			game.activeTrial.Items.AddRange(new[] { new TrialItem("kala", "kala") { isTarget = true }, new TrialItem("meri", "meri") { isTarget = true } });
			game.trialResult = TrialResult.Undetermined;

			// The bear onto the house swaps it with the fish: a mistake, every picture greyed and
			// locked, and on the level's first trial the arrow shows the way.
			game.LocateItem(house, bear.gameObject, true);
			Assert.Same(forest, fish.slot);
			Assert.Same(bear, house.itemInSlot);
			Assert.Equal(TrialResult.Wrong, game.trialResult);
			Assert.All(new[] { bear, fish, dog }, p => Assert.False(p.movable));
			Assert.True(game.tutorialArrow.activeSelf);
			EngineLoop.Run(Mathf.CeilToInt(1.9f / EngineLoop.FrameTime));
			Assert.False(dog.movable);
			EngineLoop.Run(Mathf.CeilToInt(0.2f / EngineLoop.FrameTime));
			Assert.All(new[] { bear, fish, dog }, p => Assert.True(p.movable));
			// The dog taken from the sea onto the fish's tile puts the fish on the sea: the trial ends,
			// not right on the first try; the sea, not the dog's new tile, is used up, and the fish locked for
			// good.
			game.LocateItem(forest, dog.gameObject, true);
			Assert.Same(sea, fish.slot);
			Assert.False(game.tutorialArrow.activeSelf);
			Assert.Equal(BaseTrialBehaviour.TrialState.Ending, trials.trialState);
			Assert.Equal(TrialResult.Wrong, game.trialResult);
			FieldInfo usedUp = typeof(LocationBackground).GetField("usedUp", member);
			Assert.True((bool)usedUp.GetValue(sea.model));
			Assert.False((bool)usedUp.GetValue(forest.model));
			EngineLoop.Run(Mathf.CeilToInt(1.1f / EngineLoop.FrameTime));
			Assert.True(dog.movable);
			Assert.False(fish.movable);
			Assert.False(fish.shadowImage.gameObject.activeSelf);
		}

		[Fact]
		public void MicrophoneRecorderGame_ATakeIsLoggedAsCodeLevelTrialAndTime_WithNoMicrophoneStartStaysUpAndDoneLocked()
		{
			// A booted game with a player of research code AB1, and the level's log open.
			Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(),
				"#Lue:kala\ntemplate: MicrophoneRecorderGame\nadaptation: GroupedSetsAdaptation\ncontent:\nkala | kuu\n", "Lue:kala");
			PlayerHandler.CurrentPlayer.ResearchCode = "AB1";
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			GameLogger.CreateInstance();
			FieldInfo levelLog = typeof(GameLogger).GetField("levelLog", member);
			object openLog = levelLog.GetValue(GameLogger.instance);
			GameLog log = GameLog.StartLog(GameLogType.Level, default, 0, 0, "AB1");
			levelLog.SetValue(GameLogger.instance, log);
			// The game on the third trial of its level, with its buttons, kept inactive.
			var level = new GameObject("MicrophoneRecorderGame");
			level.SetActive(false);
			MicrophoneRecorderGame game = level.AddComponent<MicrophoneRecorderGame>();
			typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, new GameLevel("MicrophoneRecorderGame") { LevelName = "Lue ääneen 1/2" });
			typeof(MicrophoneRecorderGame).GetField("micTrialNumber", member).SetValue(game, 3);
			(game.startButton, game.stopButton) = (new GameObject("Start"), new GameObject("Stop"));
			game.stopButton.SetActive(false);
			game.doneButton = new GameObject("Done").AddComponent<Button>();
			game.compressionText = new GameObject("Compression").AddComponent<TextMeshProUGUI>();
			try
			{
				// The take is named from the code, the level (its file-name characters dropped, its
				// spaces made dashes), the trial and the time, and goes into the level log first.
				DateTime before = DateTime.Now.AddSeconds(-1);
				game.StartPressed();
				FileInfo take = Assert.Single((List<FileInfo>)typeof(GameLog).GetField("extraFiles", member).GetValue(log));
				Match name = Regex.Match(take.Name, @"^AB1_Lue-ääneen-12_3_(.*)\.ogg$");
				Assert.True(name.Success, take.Name);
				Assert.InRange(DateTime.ParseExact(name.Groups[1].Value, "dd-MM-yyyy-HH-mm-ss", CultureInfo.InvariantCulture), before, DateTime.Now);
				Assert.Equal(Path.GetFullPath(Path.Combine(Application.persistentDataPath, "record")), take.DirectoryName);
				// With no microphone the recording is refused: Start stays up, and though nothing is
				// left to compress, Done stays locked with no take recorded.
				Assert.True(game.startButton.activeSelf);
				Assert.False(game.stopButton.activeSelf);
				game.doneButton.interactable = true;
				game.FixedUpdate();
				Assert.False(game.doneButton.interactable);
				Assert.False(game.compressionText.gameObject.activeSelf);
			}
			finally
			{
				levelLog.SetValue(GameLogger.instance, openLog);
			}
		}
	}
}
