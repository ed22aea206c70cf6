// Part 005, the rule of the karaoke game (the sentence's words lit in time with its sound, then the
// question) and of the dialogue game (the text shown, the other items its answers, tinted when
// picked), through the game's own components on the engine stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.ingame.dialoguegame;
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
