// Part 005, the rule of the karaoke game (the sentence's words lit in time with its sound, then the
// question) and of the dialogue game (the text shown, the other items its answers, tinted when
// picked), through the game's own components on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.karaoke;
using QuateVia.sound;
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
		public void Karaoke_EachWordLightsWhenTheSoundPassesItsTime_ThenTheQuestionTakesTheSentencesPlace()
		{
			// The sentence's sound, a file the stand-in reads as one second long, in a folder of its own.
			string sounds = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quatevia-karaoke-" + Environment.ProcessId)).FullName;
			File.WriteAllBytes(Path.Combine(sounds, "kissa_lause.wav"), new byte[0]);
			string resources = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources + Path.PathSeparator + sounds);
			EngineLoop.Reset();
			EkapeliInitializer.Initialize();
			bool fullLogs = GameSettings.logging.fullLogs;
			try
			{
				// Without full logs, the sound's end takes the sentence away all the same.
				GameSettings.logging.fullLogs = false;
				// The game with its panels and a trial behaviour, kept inactive; the sound engine runs.
				const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
				var level = new GameObject("Karaoke");
				level.SetActive(false);
				Karaoke game = level.AddComponent<Karaoke>();
				TMP_Text sentence = new GameObject("TrialText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				TMP_Text question = new GameObject("DialogueText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				GameObject panel = new GameObject("TrialPanel"), dialog = new GameObject("Dialog");
				foreach (var (name, value) in new (string, object)[] { ("trialText", sentence), ("trialPanel", panel), ("dialogContainer", dialog), ("dialogueText", question) })
					typeof(Karaoke).GetField(name, member).SetValue(game, value);
				typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, level.AddComponent<BaseTrialBehaviour>());
				typeof(BaseTrialGame).GetProperty("trialSoundEngine").SetValue(game, new GameObject("TrialSoundEngine").AddComponent<SoundEngine>());
				// The sentence with the times its words hand on the light, and the question.
				game.activeTrial = new Trial();
				game.activeTrial.AddItem(new TrialItem("lause", "Kissa istuu puussa|0.3,0.6") { itemType = ItemType.PREVIEW, presetSoundName = "kissa_lause" });
				game.activeTrial.AddItem(new TrialItem("kysymys", "Missä kissa istuu?") { itemType = ItemType.MODEL });
				Call(game, "GenerateTrial");
				Assert.Equal("Kissa istuu puussa", sentence.text);
				Assert.True(panel.activeSelf && game.trialBehaviour.trialAnimPlaying);

				// Frame by frame: the lit word, and how far the sound had played when it lit.
				var lit = new List<(int word, float at)>();
				var queued = (List<QueuedSound>)typeof(BaseSoundEngine).GetField("queue", member).GetValue(game.trialSoundEngine);
				QueuedSound playing = queued.Single();
				for (int frame = 0; frame < 120 && game.trialBehaviour.trialAnimPlaying; frame++)
				{
					EngineLoop.Step();
					Call(game, "Update");
					TMP_TextInfo info = sentence.textInfo;
					int[] words = Enumerable.Range(0, info.wordCount).Where(w =>
						info.meshInfo[0].colors32[info.characterInfo[info.wordInfo[w].firstCharacterIndex].vertexIndex].Equals((Color32)game.highlightColor)).ToArray();
					if (words.Length > 0 && (lit.Count == 0 || lit[^1].word != words.Single()))
						lit.Add((words.Single(), (float)playing.playingSound.position));
				}
				// The first word lights as the sound starts, each next one once its time has passed.
				Assert.Equal(new[] { 0, 1, 2 }, lit.Select(l => l.word));
				Assert.Equal(0f, lit[0].at);
				Assert.InRange(lit[1].at, 0.3f, 0.34f);
				Assert.InRange(lit[2].at, 0.6f, 0.64f);
				// At the sound's end the sentence gives way to the question, to be answered.
				Assert.False(game.trialBehaviour.trialAnimPlaying);
				Assert.False(panel.activeSelf || sentence.gameObject.activeSelf);
				Assert.True(dialog.activeSelf);
				Assert.Equal("Missä kissa istuu?", question.text);
			}
			finally
			{
				GameSettings.logging.fullLogs = fullLogs;
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
			}
		}

		[Fact]
		public void DialogueGame_TheModelIsTheText_APickedAnswerTurnsRedOrGreen()
		{
			// Two texts, each with its answers, the right one marked.
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<DialogueGame>(SceneName.TrialScene_DialogueGame, game =>
			{
				// The scene: the dialogue panel with its text, the game's item behaviour, and a UI
				// item factory making numbered answer buttons.
				game.gameObject.AddComponent<DialogueItemBehaviour>();
				game.dialogue = new GameObject("Dialogue", typeof(RectTransform));
				game.dialogueText = new GameObject("DialogueText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				var answer = new GameObject("Answer", typeof(RectTransform));
				answer.SetActive(false);
				answer.AddComponent<CanvasGroup>();
				DialogueTrialObject answerObject = answer.AddComponent<DialogueTrialObject>();
				answerObject.rectTrans = (RectTransform)answer.transform;
				answerObject.itemBackground = answer.AddComponent<Image>();
				answerObject.selectable = answer.AddComponent<Button>();
				answerObject.text = answerObject.answerText = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				answerObject.answerNumberText = new GameObject("Number", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				answerObject.text.transform.SetParent(answer.transform, false);
				answerObject.answerNumberText.transform.SetParent(answer.transform, false);
				UIItemFactory factory = game.gameObject.AddComponent<UIItemFactory>();
				Part005IngameTests.SetItemPrefab(factory, answerObject);
				typeof(UIItemFactory).GetField("itemsGroup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(factory, new GameObject("Answers", typeof(RectTransform)).AddComponent<CanvasGroup>());
			}), "#Dialogue:1\ntemplate: DialogueGame\ncontent:\ngroup:\n\"Kissa istuu puussa.\" itemType=\"MODEL\"\n\"Koira\"\n\"Kissa\" target=\"true\"\n" +
				"group:\n\"Mitä sanot?\" itemType=\"MODEL\"\n\"Väärin\"\n\"Oikein\" target=\"true\"\n", "Dialogue:1");

			// The first text is answered wrong first, then right; the other right at once.
			var seen = new List<string>();
			var tints = new List<Color>();
			bool triedWrong = false;
			LevelResult? result = Part005IngameTests.PlayLevel<DialogueGame>(level, SceneName.TrialScene_DialogueGame, game =>
			{
				List<DialogueTrialObject> answers = game.trialItemFactory.activeTrialObjects.OfType<DialogueTrialObject>()
					.Where(o => o.Item != null && o.gameObject.activeInHierarchy && o.selectable.interactable).ToList();
				if (!answers.Any(o => o.Item.isTarget))
					return null;
				Assert.True(game.dialogue.activeSelf);
				seen.Add(game.dialogueText.text + ": " + string.Join(" ", answers.Select(o => o.answerText.text).OrderBy(t => t)));
				DialogueTrialObject picked = answers.First(o => o.Item.isTarget == triedWrong);
				triedWrong = true;
				picked.Answered();
				tints.Add(picked.itemBackground.color);
				return null;
			}, StartTrialsWithoutBackground<DialogueGame>());

			// The text never becomes an answer; a wrong pick turns red and leaves the rest to pick.
			Assert.Equal(new[] { "Kissa istuu puussa.: Kissa Koira", "Kissa istuu puussa.: Kissa", "Mitä sanot?: Oikein Väärin" }, seen);
			Assert.Equal(new[] { Color.red, Color.green, Color.green }, tints);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);
			Assert.Equal(1, played.wrong);
			// One mistake is one too many for this level.
			Assert.Equal(LevelResult.Failed, result);
		}
	}
}
