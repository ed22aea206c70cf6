// Part 005, the rule of the two-choice listening game (ingame/AuditoryDetection*) and of the
// true-or-false questionnaire (ingame/QuestionnaireGame, the FluencyTest module), through the
// game's own components on the engine stand-in.
using System.Collections.Generic;
using System.Reflection;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		[Fact]
		public void AuditoryDetection_BothSoundsPlayWithTheItemsLocked_TheSpeakerReplaysThemAsOftenAsAllowed()
		{
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The scene: the two answer buttons, each with its audio icon, and the test sounds of half
			// a second that the test template plays in place of the items' own.
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<AuditoryDetection>(SceneName.TrialScene_AuditoryDetection, game =>
			{
				game.gameObject.AddComponent<UIItemFactory>();
				game.gameObject.AddComponent<AuditoryDetectionItemBehaviour>();
				AuditoryDetectionTrialBehaviour trials = game.gameObject.AddComponent<AuditoryDetectionTrialBehaviour>();
				typeof(AuditoryDetectionTrialBehaviour).GetField("correctInstructionTestSound", member).SetValue(trials, AudioClip.Create("correct", 22050, 1, 44100, false));
				typeof(AuditoryDetectionTrialBehaviour).GetField("wrongInstructionTestSound", member).SetValue(trials, AudioClip.Create("wrong", 22050, 1, 44100, false));
				AuditoryDetectionTrialObject Button(string name)
				{
					var buttonObject = new GameObject(name, typeof(RectTransform));
					buttonObject.SetActive(false);
					AuditoryDetectionTrialObject item = buttonObject.AddComponent<AuditoryDetectionTrialObject>();
					Button button = buttonObject.AddComponent<Button>();
					button.targetGraphic = buttonObject.AddComponent<Image>();
					typeof(AuditoryDetectionTrialObject).GetField("button", member).SetValue(item, button);
					typeof(AuditoryDetectionTrialObject).GetField("audioIcon", member).SetValue(item, new GameObject("AudioIcon").AddComponent<Image>());
					return item;
				}
				game.item1 = Button("Item1");
				game.item2 = Button("Item2");
			}), "#Auditory:1\ntemplate: AuditoryDetectionTest\ncontent:\nplain\ntone1\ntone2\n", "Auditory:1");
			level.settings.adaptationSettings.trialCount = 2;
			level.settings.trialSettings.allowedSoundReplays = 2;

			// In the first trial the speaker is pressed once while its sounds play, then three times
			// after; then the target is picked.
			bool lockedWhileSounding = true;
			int presses = 0;
			var replayed = new List<bool>();
			LevelResult? result = Part005IngameTests.PlayLevel<AuditoryDetection>(level, SceneName.TrialScene_AuditoryDetection, game =>
			{
				bool Open(BaseTrialObject item) => item.gameObject.IsClickable();
				if (game.trialSoundEngine.HasQueuedSounds())
				{
					lockedWhileSounding &= !Open(game.item1) && !Open(game.item2);
					if (presses++ == 0)
						Call(game, "ReplayStimuli");
					return null;
				}
				// (The stand-in resumes a coroutine one frame after the one it waits on, so the items
				// are open for a frame before the trial's sounds start.)
				if (presses == 0 || !Open(game.item1) || !Open(game.item2))
					return null;
				if (replayed.Count < 3)
				{
					Call(game, "ReplayStimuli");
					replayed.Add(game.trialSoundEngine.HasQueuedSounds());
					return null;
				}
				return game.trialBehaviour.GetTargetAnswerObject(true);
			});

			Assert.Equal(LevelResult.Passed, result);
			Assert.True(presses > 1);
			Assert.True(lockedWhileSounding);
			// The press during the sounds didn't count: two replays played, the third did not.
			Assert.Equal(new[] { true, true, false }, replayed);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(2, played.correct);
		}

		[Fact]
		public void QuestionnaireGame_TheSentenceIsAskedAndItsAnswersGoToTheTrueAndFalseButtons_AWrongButtonEndsTheTrial()
		{
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The scene: the question with its text, and the true and false buttons.
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<QuestionnaireGame>(SceneName.TrialScene_FluencyTest, game =>
			{
				game.gameObject.AddComponent<UIItemFactory>();
				game.gameObject.AddComponent<QuestionnaireItemBehaviour>();
				game.question = new GameObject("Question", typeof(RectTransform));
				var text = new GameObject("QuestionText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				text.transform.SetParent(game.question.transform, false);
				typeof(QuestionnaireGame).GetField("questionText", member).SetValue(game, text);
				GameObject Button(string name)
				{
					var buttonObject = new GameObject(name, typeof(RectTransform));
					buttonObject.SetActive(false);
					TrialQuestionnaireObject answer = buttonObject.AddComponent<TrialQuestionnaireObject>();
					answer.selectable = buttonObject.AddComponent<Button>();
					answer.itemImage = new GameObject("Image", typeof(RectTransform)).AddComponent<Image>();
					answer.text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
					answer.text.transform.SetParent(buttonObject.transform, false);
					return buttonObject;
				}
				game.trueButton = Button("TrueButton");
				game.falseButton = Button("FalseButton");
			}), "#Fluency:1\ntemplate: QuestionnaireGame\ncontent:\ngroup:\n\"Pallo on pyöreä.\" itemType=\"MODEL\"\nOikein. target=\"true\"\nVäärin.\n" +
				"group:\n\"Neliö on pyöreä.\" itemType=\"MODEL\"\nOikein.\nVäärin. target=\"true\"\ngroup:\n\"Väliaika.\" itemType=\"MODEL\"\nJatketaan... target=\"true\"\n", "Fluency:1");

			// The true button is picked in each trial; the time from the wrong pick to the trial's end
			// is taken.
			var asked = new List<string>();
			QuestionnaireGame played = null;
			float wrongAt = -1f, heldFor = -1f;
			LevelResult? result = Part005IngameTests.PlayLevel<QuestionnaireGame>(level, SceneName.TrialScene_FluencyTest, game =>
			{
				played = game;
				string Answer(GameObject button) => button.activeSelf ? button.GetComponent<TrialQuestionnaireObject>().text.text : "-";
				asked.Add(game.QuestionText + " " + Answer(game.trueButton) + " " + Answer(game.falseButton));
				if (asked.Count == 2)
					wrongAt = Time.time;
				return game.trueButton.GetComponent<TrialQuestionnaireObject>();
			}, () =>
			{
				if (wrongAt >= 0f && heldFor < 0f && !played.trialBehaviour.trialAnimPlaying)
					heldFor = Time.time - wrongAt;
			});

			Assert.Equal(LevelResult.Passed, result);
			// The true button gets the first answer, the false button the second or none; the wrong
			// pick ends its trial at once, and the game's own end of the showing waits out the base's
			// two seconds of the right answer.
			Assert.Equal(new[] { "Pallo on pyöreä. Oikein. Väärin.", "Neliö on pyöreä. Oikein. Väärin.", "Väliaika. Jatketaan... -" }, asked);
			Assert.InRange(heldFor, 2f, 2.1f);
			ProtoPlayedLevelResult results = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(2, results.correct);
			Assert.Equal(1, results.wrong);
		}
	}
}
