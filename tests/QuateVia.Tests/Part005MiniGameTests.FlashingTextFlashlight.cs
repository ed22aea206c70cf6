// Part 005, the rule of the flashing-text game (the text shown after the countdown for the player's
// reading time, then the question; each trial's result adapting the next showing) and of the
// flashlight game (the light sweeping the wall text, then the question), through the game's own
// components on the engine stand-in.
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashlight;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		[Fact]
		public void FlashingTextGame_TheTextShowsHalfASecondAfterTheCountdownForTheReadingTime_ThenTheQuestion_ARightFirstTryShortensTheNext()
		{
			FlashingTextWithoutFullLogs(() =>
			{
				PlayerHandler.CurrentPlayer = new Player(PlayerHandler.GetUniqueTempPlayerID());
				// The game with its panels, countdown and a trial behaviour, kept inactive.
				const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
				var level = new GameObject("FlashingTextGame");
				level.SetActive(false);
				FlashingTextGame game = level.AddComponent<FlashingTextGame>();
				TMP_Text text = new GameObject("TrialText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				TMP_Text question = new GameObject("DialogueText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				GameObject panel = new GameObject("TrialPanel"), dialog = new GameObject("Dialog"), countdownObject = new GameObject("Countdown");
				dialog.SetActive(false);
				countdownObject.SetActive(false);
				Countdown countdown = countdownObject.AddComponent<Countdown>();
				typeof(Countdown).GetField("countdownImage", member).SetValue(countdown, new GameObject("Fill", typeof(RectTransform)).AddComponent<Image>());
				typeof(Countdown).GetField("countdownText", member).SetValue(countdown, new GameObject("Digit", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
				foreach (var (name, value) in new (string, object)[] { ("trialText", text), ("trialPanel", panel), ("countdown", countdown), ("dialogContainer", dialog), ("dialogueText", question), ("speedAdjuster", new ReadingSpeedAjuster()) })
					typeof(FlashingTextGame).GetField(name, member).SetValue(game, value);
				typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, level.AddComponent<BaseTrialBehaviour>());
				game.activeTrial = FlashingTextTrial();
				float ShowTime()
				{
					Call(game, "GenerateTrial");
					return (float)typeof(FlashingTextGame).GetField("textShowTime", member).GetValue(game);
				}

				// The text's 19 characters and 3 words at the new player's reading speed.
				float showTime = ShowTime();
				Assert.Equal(new ReadingSpeedAjuster().GetValue(19, 3), showTime);
				Assert.True(panel.activeSelf && countdownObject.activeSelf && game.trialBehaviour.trialAnimPlaying);
				Assert.False(text.gameObject.activeSelf);
				// Frame by frame: the text shows half a second after the 1.5 s countdown, for the show time.
				float start = Time.time, shownAt = -1f;
				for (int frame = 0; frame < 600 && game.trialBehaviour.trialAnimPlaying; frame++)
				{
					EngineLoop.Step();
					if (shownAt < 0f && text.gameObject.activeSelf)
						shownAt = Time.time - start;
				}
				// (Within the frames that the scheduler's rounded clock may lose.)
				float frameTime = EngineLoop.FrameTime * 3f;
				Assert.InRange(shownAt, 2f, 2f + frameTime);
				Assert.InRange(Time.time - start - shownAt, showTime - frameTime, showTime + frameTime);
				// Then the text and its panel go, and the question is to be answered.
				Assert.False(panel.activeSelf || text.gameObject.activeSelf || countdownObject.activeSelf);
				Assert.True(dialog.activeSelf);
				Assert.Equal("Missä kissa istuu?", question.text);

				// A right first try shortens the next showing; a wrong answer lengthens it, twice as much.
				game.trialResult = TrialResult.CorrectOnFirst;
				Call(game, "UpdateTrialSpeed");
				float faster = ShowTime();
				Assert.True(faster < showTime);
				game.trialResult = TrialResult.Wrong;
				Call(game, "UpdateTrialSpeed");
				Assert.True(ShowTime() > showTime);
			});
		}

		[Fact]
		public void FlashlightGame_TheLightSweepsFromBeforeTheTextToPastItAtTheLevelsSpeed_ThenTheTextGoesOutAndTheQuestionOpens()
		{
			FlashingTextWithoutFullLogs(() =>
			{
				// The game and its scene, kept inactive; what the sweep lights, in a holder kept asleep.
				const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
				var level = new GameObject("FlashlightGame");
				level.SetActive(false);
				FlashlightGame game = level.AddComponent<FlashlightGame>();
				new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
				TextMeshPro wall = new GameObject("WallText", typeof(RectTransform), typeof(MeshRenderer)).AddComponent<TextMeshPro>();
				wall.fontSize = 1f;
				wall.transform.position = new Vector3(3f, 1.5f, 0f);
				var asleep = new GameObject("Asleep");
				asleep.SetActive(false);
				GameObject Asleep(string name, params System.Type[] components) { var o = new GameObject(name, components); o.transform.SetParent(asleep.transform); return o; }
				GameObject halo = Asleep("Halo"), mask = Asleep("SpotLightMask", typeof(SpriteRenderer), typeof(ZoomFill)), dialog = new GameObject("Dialog");
				dialog.SetActive(false);
				MoveLightTarget light = new GameObject("LightTarget").AddComponent<MoveLightTarget>();
				light.enabled = false;
				// As the scene wires it: the light's arrival ends the sweep.
				light.finishedListener.AddListener(game.MovementFinished);
				foreach (var (name, value) in new (string, object)[] { ("wallText", wall), ("lightTarget", light), ("spotLightMask", mask.GetComponent<ZoomFill>()), ("flashlightHalo", halo),
					("dialogContainer", dialog), ("dialogueText", new GameObject("DialogueText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>()), ("imageText", new GameObject("ImageText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>()),
					("ground", new GameObject("Ground").transform), ("groundTileSize", 4f), ("spotlightFollow", Asleep("Spotlight", typeof(FollowTransform)).GetComponent<FollowTransform>()),
					("playerFollow", Asleep("Player", typeof(FollowTransform)).GetComponent<FollowTransform>()), ("cameraFollow", Asleep("Camera", typeof(FollowTransform)).GetComponent<FollowTransform>()) })
					typeof(FlashlightGame).GetField(name, member).SetValue(game, value);
				typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, level.AddComponent<BaseTrialBehaviour>());
				// A level whose light moves at a constant 2.5 units a second.
				var gameLevel = new GameLevel("FlashlightGameDialog");
				gameLevel.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.ConstantLightSpeed, 2.5f);
				typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, gameLevel);
				game.activeTrial = FlashingTextTrial();
				Call(game, "GenerateTrial");

				// The text fits the view: centred. The light starts 2.2 units before its line and
				// makes for 3.3 past it, in the time the level's speed gives.
				Assert.Equal(TextAlignmentOptions.Center, wall.alignment);
				Extents line = wall.textInfo.lineInfo[0].lineExtents;
				Assert.Equal(new Vector3(line.min.x - 2.2f, 1.5f, 0f), light.start);
				Assert.Equal(new Vector3(line.max.x + 3.3f, 1.5f, 0f), light.end);
				float sweep = (light.end.x - light.start.x) / 2.5f;
				Assert.Equal(sweep, light.moveTime, 4);
				Assert.Equal(light.start, light.transform.position);
				Assert.True(halo.activeSelf && mask.activeSelf && game.trialBehaviour.trialAnimPlaying);
				// Frame by frame until the light arrives.
				float start = Time.time;
				for (int frame = 0; frame < 1200 && game.trialBehaviour.trialAnimPlaying; frame++)
					EngineLoop.Step();
				Assert.InRange(Time.time - start, sweep, sweep + EngineLoop.FrameTime * 1.5f);
				Assert.Equal(light.end.x, light.transform.position.x, 1);
				// The text, light and halo go out; the question opens 0.3 s later.
				Assert.False(wall.GetComponent<Renderer>().enabled || light.enabled || halo.activeSelf || mask.activeSelf);
				Assert.False(dialog.activeSelf);
				EngineLoop.Run(15);
				Assert.False(dialog.activeSelf);
				EngineLoop.Run(5);
				Assert.True(dialog.activeSelf);
			});
		}

		// The trial both games show: a sentence to read, then its question.
		private static Trial FlashingTextTrial()
		{
			var trial = new Trial();
			trial.AddItem(new TrialItem("lause", "Kissa istuu puussa.") { itemType = ItemType.PREVIEW });
			trial.AddItem(new TrialItem("kysymys", "Missä kissa istuu?") { itemType = ItemType.MODEL });
			return trial;
		}

		// A fresh engine and game, without full logs (no logger is up), the setting put back after.
		private static void FlashingTextWithoutFullLogs(System.Action test)
		{
			EngineLoop.Reset();
			EkapeliInitializer.Initialize();
			bool fullLogs = GameSettings.logging.fullLogs;
			try
			{
				GameSettings.logging.fullLogs = false;
				test();
			}
			finally
			{
				GameSettings.logging.fullLogs = fullLogs;
			}
		}
	}
}
