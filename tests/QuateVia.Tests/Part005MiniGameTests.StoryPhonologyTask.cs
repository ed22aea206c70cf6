// Part 005, the rule of the story game (StoryGame: the words read in turn, each lit while its
// sound and pause last, taps and skip only after the whole pass) and of the phonology task
// (PhonologyTaskUI: in the odd-one-out task a picked word is only the choice, the done button
// answers with it), through the game's own components on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.phonologytask;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		[Fact]
		public void StoryGame_ReadsTheWordsInTurn_TapsAndSkipOnlyAfterTheWholePass()
		{
			// The story's sounds, one a word, files the stand-in reads as one second long, listed in a
			// resource list of their own.
			string dir = Path.Combine(Path.GetTempPath(), "quatevia-story-" + Environment.ProcessId);
			var sounds = new[] { "Lause1/0", "Lause1/1", "Lause2/0" };
			foreach (string sound in sounds)
				File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "tarinat", "Kissa", Path.GetDirectoryName(sound))).FullName, Path.GetFileName(sound) + ".wav"), new byte[0]);
			File.WriteAllText(Path.Combine(dir, "resources.txt"), string.Concat(sounds.Select(s => "tarinat/Kissa/" + s + ".wav\n")));
			string resources = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", dir + Path.PathSeparator + resources);
			try
			{
				// The scene: the row of words with its highlight, the picture, the word prefab, the
				// skip button (which skips the trial) and the replay button.
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<StoryGame>(SceneName.TrialScene_Story, game =>
				{
					game.textPrefab = new GameObject("Word", typeof(RectTransform), typeof(LayoutElement));
					game.textPrefab.AddComponent<TextMeshProUGUI>();
					game.itemTextPanel = (RectTransform)new GameObject("Row", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(Image)).transform;
					game.highlightPanel = (RectTransform)new GameObject("Highlight", typeof(RectTransform)).transform;
					game.highlightPanel.SetParent(game.itemTextPanel, false);
					game.image = new GameObject("Picture", typeof(RectTransform)).AddComponent<Image>();
					game.skipButton = new GameObject("Skip", typeof(RectTransform));
					game.skipButton.AddComponent<Button>().onClick.AddListener(() => Call(game, "SkipTrial"));
					game.StoryReplayButton = new GameObject("ReplayButton", typeof(RectTransform), typeof(Button));
				}), "#Story:1\ntemplate: StoryGame\nsoundFolder: tarinat/Kissa\ncontent:\ngroup:\nKis-sa\nis-tuu.\ngroup:\nLop-pu.\n", "Story:1");
				ResourceList.ForceInit();

				// Each frame: the lit word and when it lit. While the pass runs, the second word is tapped
				// as the first is lit; once the pass is over (skip and replay up, nothing lit), the first
				// word is tapped, and the next time the skip button.
				var lit = new List<(string word, float at)>();
				var passOver = new List<float>();
				void Tap(TextMeshProUGUI word) => word.GetComponent<StoryGame.StoryItemObject>().OnPointerDown(new PointerEventData(EventSystem.current));
				LevelResult? result = Part005IngameTests.PlayLevel<StoryGame>(level, SceneName.TrialScene_Story, game =>
				{
					TextMeshProUGUI[] words = game.itemTextPanel.GetComponentsInChildren<TextMeshProUGUI>();
					TextMeshProUGUI on = words.SingleOrDefault(w => w.overrideColorTags && game.highlightPanel.gameObject.activeSelf);
					if (on != null && (lit.Count == 0 || lit[^1].word != on.text))
						lit.Add((on.text, Time.time));
					if (!game.skipButton.activeSelf || !game.StoryReplayButton.activeSelf)
					{
						if (words.Length > 1 && on == words[0])
							Tap(words[1]);
					}
					else if (on == null)
					{
						passOver.Add(Time.time);
						if (passOver.Count == 1)
							Tap(words[0]);
						else
							game.skipButton.GetComponent<Button>().onClick.Invoke();
					}
					return null;
				});

				// The words in turn, their hyphens gone, each lit for its sound (a second) and a pause of
				// 0.6 s and 0.06 s a letter, 1.3 s after a full stop: the tap during the pass lit nothing.
				Assert.Equal(new[] { "Kissa", "istuu.", "Kissa", "Loppu." }, lit.Select(l => l.word.Replace("<#000000>", "")));
				float frame = EngineLoop.FrameTime;
				Assert.InRange(lit[1].at - lit[0].at, 1.96f, 1.96f + 3 * frame);
				Assert.InRange(passOver[0] - lit[1].at, 2.3f, 2.3f + 3 * frame);
				// Only then did skip and replay come up and a tap read its word again, alone.
				Assert.InRange(lit[2].at - passOver[0], 0f, 1.5f * frame);
				Assert.InRange(passOver[1] - lit[2].at, 1.96f - frame, 1.96f + 3 * frame);
				// The skip button ended the trial: the next sentence was read; a story always passes.
				Assert.True(lit[3].at > passOver[1]);
				Assert.Equal(LevelResult.Passed, result);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void PhonologyTaskUI_APickedWordIsOnlyTheChoice_TheDoneButtonAnswersWithIt()
		{
			// The scene: the word panel (the factory's active holder) and the answer panel with the
			// done button, under the items' canvas group, the selection frame, and a word prefab.
			UIItemFactory factory = null;
			RectTransform selection = null;
			Button done = null;
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<PhonologyTaskUI>(SceneName.TrialScene_PhonologyTaskUI, game =>
			{
				const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
				var items = new GameObject("Items", typeof(RectTransform), typeof(CanvasGroup));
				RectTransform Panel(string name, params Type[] types)
				{
					var panel = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
					panel.transform.SetParent(items.transform, false);
					typeof(PhonologyTaskUI).GetField(name, member).SetValue(game, panel.transform);
					return (RectTransform)panel.transform;
				}
				RectTransform words = Panel("itemPanel", typeof(FlowLayoutGroup)), answers = Panel("answerPanel");
				selection = Panel("selectionRect");
				done = new GameObject("Done", typeof(RectTransform)).AddComponent<Button>();
				done.transform.SetParent(answers, false);
				done.onClick.AddListener(game.DoneButtonClicked);
				typeof(PhonologyTaskUI).GetField("doneButton", member).SetValue(game, done.gameObject);
				var word = new GameObject("Word", typeof(RectTransform), typeof(CanvasGroup), typeof(HorizontalLayoutGroup), typeof(Button));
				word.SetActive(false);
				UITrialObject wordObject = word.AddComponent<UITrialObject>();
				wordObject.itemImage = new GameObject("Image", typeof(RectTransform)).AddComponent<Image>();
				wordObject.text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				wordObject.itemImage.transform.SetParent(word.transform, false);
				wordObject.text.transform.SetParent(word.transform, false);
				game.trialItemFactory = factory = game.gameObject.AddComponent<UIItemFactory>();
				Part005IngameTests.SetItemPrefab(factory, wordObject);
				typeof(UIItemFactory).GetField("itemsGroup", member).SetValue(factory, items.GetComponent<CanvasGroup>());
				typeof(ItemFactory).GetField("activeTrialItemsHolder", member).SetValue(factory, words);
			}), "#OddOneOut:1\ntemplate: SelectOddOneOut\ncontent:\ngroup:\nkissa itemType=\"PREVIEW\"\nkissa itemType=\"PREVIEW\"\nkoira itemType=\"PREVIEW\" target=\"true\"\n" +
				"group:\nauto itemType=\"PREVIEW\"\ntalo itemType=\"PREVIEW\" target=\"true\"\nauto itemType=\"PREVIEW\"\n", "OddOneOut:1");

			// While the words are read, before the trial is active, the word having its turn (the one
			// that can be clicked) is clicked once. In the active trial, one step a frame: in the first
			// trial another word, the odd one, done; in the second another word, done, the odd one, done.
			var log = new List<string>();
			var steps = new Queue<string>();
			Trial current = null;
			string State(BaseTrialGame game, string step) => $"{step}: {(selection.gameObject.activeSelf ? "framed" : "-")} {(done.interactable ? "done" : "-")} {game.trialResult}";
			Action startTrials = StartTrialsWithoutBackground<PhonologyTaskUI>();
			LevelResult? result = Part005IngameTests.PlayLevel<PhonologyTaskUI>(level, SceneName.TrialScene_PhonologyTaskUI, game =>
			{
				// Not while a wrong word is being taken out.
				if (!factory.ItemsGroup.interactable)
					return null;
				if (game.activeTrial != current)
				{
					foreach (string step in current == null ? new[] { "other", "odd", "done" } : new[] { "other", "done", "odd", "done" })
						steps.Enqueue(step);
					current = game.activeTrial;
				}
				if (steps.Count == 0)
					return null;
				List<BaseTrialObject> words = factory.activeTrialObjects;
				string next = steps.Dequeue();
				(next == "done" ? done : words.First(w => w.Item.isTarget == (next == "odd")).GetComponent<Button>()).onClick.Invoke();
				log.Add(State(game, next));
				return null;
			}, () =>
			{
				startTrials();
				var game = UnityEngine.Object.FindObjectOfType<PhonologyTaskUI>();
				if (log.Count == 0 && game?.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Starting
					&& factory.activeTrialObjects.Select(w => w.GetComponent<Button>()).Where(w => w.IsInteractable()).ToList() is [Button lit])
				{
					lit.onClick.Invoke();
					log.Add(State(game, "read"));
				}
			});
			// A click on the word being read selects nothing; afterwards a click frames the word and
			// lets done be pressed, and done answers with the last word framed, then clears the frame.
			Assert.Equal(new[]
			{
				"read: - - Undetermined",
				"other: framed done Undetermined", "odd: framed done Undetermined", "done: - - CorrectOnFirst",
				"other: framed done Undetermined", "done: - - Wrong", "odd: framed done Wrong", "done: - - Wrong",
			}, log);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);
			Assert.Equal(1, played.wrong);
		}
	}
}
