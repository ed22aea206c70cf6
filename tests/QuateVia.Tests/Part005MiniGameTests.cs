// Part 005, the rule each mini-game adds (005_QuateVia/src/QuateVia/ingame/*), through the game's
// own components on the engine stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.laddergame;
using QuateVia.ingame.scorebar;
using QuateVia.sound;
using QuateVia.ingame.memorygame;
using QuateVia.ingame.pictureidentification;
using QuateVia.ingame.sectionpicking;
using QuateVia.ingame.soundassembly;
using QuateVia.ingame.traingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using QuateVia.ingame.segmentation;
using QuateVia.ingame.sentenceforming;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using QuateVia;
using QuateVia.avatar;
using QuateVia.ingame.climbinggame;
using QuateVia.ingame.hurdling;
using System.IO;
using QuateVia.adventuremap.conversation;
using QuateVia.ingame.demo;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.flowgame;
using QuateVia.ingame.froggame;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.karaoke;
using QuateVia.ingame.memorytaskcolours;
using System.Globalization;
using System.Text.RegularExpressions;
using QuateVia.game.Logging;
using QuateVia.ingame.rocketgame;
using QuateVia.ingame.shootingrangegame;
using QuateVia.ingame.phonologytask;
using UnityEngine.EventSystems;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005MiniGameTests
	{
		// The game's own Resources folder, as the ingame tests set it.
		static Part005MiniGameTests() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Part005IngameTests).TypeHandle);

		private static object Call(object target, string method, params object[] args) =>
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

		// What the level's start gives a game whose own loading (Awake) is left out: the level's
		// sounds, the level with its adaptation, and a trial counter on the game's object.
		private static void LoadLevel(BaseTrialGame game, GameLevel gameLevel)
		{
			game.levelSounds = new LevelSounds();
			typeof(BaseTrialGame).GetField("currentLevel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, gameLevel);
			typeof(BaseTrialGame).GetProperty("adaptation").SetValue(game, AdaptationBase.CreateAdaptationInstance(gameLevel));
			typeof(BaseTrialGame).GetProperty("trialCountBehaviour").SetValue(game, game.gameObject.AddComponent<TrialCountBehaviour>());
		}

		[Fact]
		public void Segmentation_PinsInTheGapsSplitTheSentence_APinInAWordSplitsTheWord()
		{
			EngineLoop.Reset();
			// The task and its text as the scene holds them, kept inactive: only the pin rules run.
			var holder = new GameObject("SegmentationTask");
			holder.SetActive(false);
			SegmentationTask task = holder.AddComponent<SegmentationTask>();
			task.trialText = new GameObject("TrialText").AddComponent<TextMeshProUGUI>();
			task.trialText.text = "Kissa istuu puussa";
			typeof(SegmentationTask).GetField("pins", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(task, new List<Pin>());
			var pins = (List<Pin>)typeof(SegmentationTask).GetField("pins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(task);

			// A pin dropped at the left edge of a gap snaps into it: the index of the character before the gap.
			TMP_TextInfo info = task.trialText.textInfo;
			float lineMiddle = (info.lineInfo[0].lineExtents.min.y + info.lineInfo[0].lineExtents.max.y) * 0.5f;
			int PinAt(int gap)
			{
				Assert.True(task.HandlePinPosition(new Vector3(info.characterInfo[gap].bottomLeft.x + 0.01f, lineMiddle), -1, out int index, out _));
				var pin = new GameObject("Pin");
				pin.SetActive(false);
				Pin p = pin.AddComponent<Pin>();
				p.pinIndex = index;
				task.AddUsedPin(p);
				return index;
			}
			string Formed()
			{
				pins.Sort();
				return (string)Call(task, "GetFormedSentence");
			}

			Assert.Equal(11, PinAt(11));
			Assert.Equal("Kissaistuu puussa", Formed());
			// Both gaps pinned: the sentence as written.
			Assert.Equal(5, PinAt(5));
			Assert.Equal("Kissa istuu puussa", Formed());
			// A taken gap takes no second pin.
			Assert.False(task.HandlePinPosition(new Vector3(info.characterInfo[5].bottomLeft.x + 0.01f, lineMiddle), -1, out _, out _));
			// A pin between two letters splits the word there.
			task.RemoveUsedPin(pins.Find(p => p.pinIndex == 11));
			Assert.Equal(2, PinAt(3));
			Assert.Equal("Kis sa istuupuussa", Formed());
		}

		// The sentence line with its slots, each with its placeholder image, and the panel, kept
		// inactive: only its slot rules run. The word tiles wait in the items holder.
		private static SentencePanel SentenceLine(int slots, Dictionary<string, SentenceTrialObject> tiles, params string[] words)
		{
			EngineLoop.Reset();
			var layout = new GameObject("SentenceLayout", typeof(RectTransform)).AddComponent<FlowLayoutGroup>();
			var itemsHolder = (RectTransform)new GameObject("Items", typeof(RectTransform)).transform;
			var panelObject = new GameObject("SentencePanel");
			panelObject.SetActive(false);
			SentencePanel panel = panelObject.AddComponent<SentencePanel>();
			panel.sentenceLayout = layout;
			for (int i = 0; i < slots; i++)
			{
				var slot = new GameObject("WordHolder", typeof(RectTransform));
				slot.SetActive(false);
				WordPosition position = slot.AddComponent<WordPosition>();
				Image placeholder = new GameObject("Placeholder", typeof(RectTransform)).AddComponent<Image>();
				placeholder.transform.SetParent(slot.transform, false);
				typeof(WordPosition).GetField("tempHolderImage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(position, placeholder);
				slot.transform.SetParent(layout.transform, false);
				slot.SetActive(true);
			}
			panel.SetupWordHolders();
			foreach (string word in words)
			{
				var tile = new GameObject(word, typeof(RectTransform));
				tile.transform.SetParent(itemsHolder, false);
				tile.AddComponent<DraggableText>();
				SentenceTrialObject trialObject = tile.AddComponent<SentenceTrialObject>();
				trialObject.Item = new TrialItem(word, word);
				trialObject.draggableText.Init(panel, itemsHolder, null);
				tiles[word] = trialObject;
			}
			return panel;
		}

		// The panel's internal calls, as the word tiles and the game make them.
		private static string Sentence(SentencePanel panel, out bool filled)
		{
			var args = new object[] { false };
			string sentence = (string)Call(panel, "GetCurrentSentence", args);
			filled = (bool)args[0];
			return sentence;
		}

		[Fact]
		public void SentenceForming_TappedWordsFillTheFirstFreeSlots_CheckingTakesOutTheWrongOnes()
		{
			var tiles = new Dictionary<string, SentenceTrialObject>();
			SentencePanel panel = SentenceLine(3, tiles, "Kissa", "istuu", "puussa");
			Transform itemsHolder = tiles["Kissa"].transform.parent;
			const string model = "Kissa|istuu|puussa";
			void Tap(string word) => Call(panel, "ToggleObject", tiles[word]);

			// Tapped words go into the first free slot, in tapping order.
			Tap("istuu");
			Tap("Kissa");
			Assert.False(panel.SentenceReady());
			Tap("puussa");
			Assert.True(panel.SentenceReady());
			Assert.Equal("istuu|Kissa|puussa", Sentence(panel, out bool full));
			Assert.True(full);

			// Checking against the model takes the misplaced words out and leaves the right one.
			bool done = false;
			var check = (System.Collections.IEnumerator)Call(panel, "RemoveIncorrect", model, (DefaultDelegate)(() => done = true));
			while (check.MoveNext()) { }
			Assert.True(done);
			// (Empty leading slots leave no separator.)
			Assert.Equal("puussa", Sentence(panel, out full));
			Assert.False(full);
			Assert.Same(itemsHolder, tiles["Kissa"].transform.parent);

			// Tapped again in the right order, the words form the model.
			Tap("Kissa");
			Tap("istuu");
			Assert.Equal(model, Sentence(panel, out full));
			// A placed word tapped leaves its slot free for the next one.
			Tap("Kissa");
			Assert.Equal(WordPosition.WordPositionStatus.Free, panel.wordHolders[0].status);
			Assert.Equal(0, panel.GetFirstFreePosIndex());
		}

		// The memory game's scene: its trial and item behaviours, a UI item factory making face-down
		// cards (a background image with the button, and the text), the grid, canvas and done button.
		private static void MemoryScene(MemoryGame game)
		{
			GameObject level = game.gameObject;
			level.AddComponent<MemoryGameTrialBehaviour>();
			level.AddComponent<MemoryGameItemBehaviour>();
			var card = new GameObject("MemoryCard", typeof(RectTransform));
			card.SetActive(false);
			var visuals = new GameObject("Visuals", typeof(RectTransform));
			visuals.transform.SetParent(card.transform, false);
			MemoryGameItemObject cardObject = card.AddComponent<MemoryGameItemObject>();
			cardObject.itemBackground = visuals.AddComponent<Image>();
			cardObject.selectable = visuals.AddComponent<Button>();
			cardObject.text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
			cardObject.text.transform.SetParent(visuals.transform, false);
			typeof(MemoryGameItemObject).GetField("flipAnimCurve", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cardObject, AnimationCurve.Linear(0f, 1f, 1f, 1f));
			Part005IngameTests.SetItemPrefab(level.AddComponent<UIItemFactory>(), cardObject);
			game.contentGrid = (RectTransform)new GameObject("ContentGrid", typeof(RectTransform)).transform;
			typeof(MemoryGame).GetField("levelCanvas", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, new GameObject("LevelCanvas"));
			typeof(MemoryGame).GetField("doneButton", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, new GameObject("DoneButton"));
		}

		[Fact]
		public void MemoryGame_AWordCardMatchesThePictureOfItsWord_OtherPairsTurnBack()
		{
			// One trial of two pairs: the pictures of kala and susi and their word cards.
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<MemoryGame>(SceneName.TrialSceneMemoryGame, MemoryScene),
				"#Memory:1\ntemplate: MemoryGame\ncontent:\nkala\nsusi\n", "Memory:1");
			level.settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.lastTrialPairs, 2);

			// The two pictures are turned first (no pair), then, once they are face down again, each
			// picture with its word.
			List<MemoryGameItemObject> cards = null;
			MemoryGameItemObject Card(string name) => cards.Single(c => c.Item.name == name);
			var clicks = new Queue<string>(new[] { "kala", "susi", "kala", "txt_kala", "susi", "txt_susi" });
			bool turnedBack = false, matchedStayed = false;
			LevelResult? result = Part005IngameTests.PlayLevel<MemoryGame>(level, SceneName.TrialSceneMemoryGame, game =>
			{
				cards ??= game.trialItemFactory.activeTrialObjects.Cast<MemoryGameItemObject>().ToList();
				if (clicks.Count == 4 && Card("kala").Exposed)
					return null;
				turnedBack |= clicks.Count == 4 && !Card("susi").Exposed;
				if (clicks.Count == 2)
					matchedStayed = Card("kala").Exposed && Card("txt_kala").Exposed && !Card("kala").selectable.interactable;
				if (clicks.Count > 0)
					Card(clicks.Dequeue()).GetComponentInChildren<Button>().onClick.Invoke();
				return null;
			});

			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(4, cards.Count);
			Assert.Empty(clicks);
			Assert.True(turnedBack);
			Assert.True(matchedStayed);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);

			// The two words with the default pair counts: the second trial's three pairs take the two words there are.
			var twoWords = new GameLevel("MemoryGame");
			twoWords.contentRawData.AddRange(new[] { "kala", "susi" });
			AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(twoWords);
			adaptation.GetNextTrial();
			adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
			Assert.Equal(4, adaptation.GetNextTrial().Items.Count);
		}

		[Fact]
		public void PictureIdentification_TheModelIsThePicture_TheOtherItemsAreTheAnswers()
		{
			// Two trials: a picture of a worm with the answers worm, bee and bird; a tree with tree and true.
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<PictureIdentificationGame>(SceneName.TrialScene_PictureIdentification, game =>
			{
				// The scene: a UI item factory making answer buttons, the picture panel and the answer
				// panel with its layout.
				var answer = new GameObject("Answer", typeof(RectTransform));
				answer.SetActive(false);
				answer.AddComponent<CanvasGroup>();
				UITrialObject answerObject = answer.AddComponent<UITrialObject>();
				answerObject.selectable = answer.AddComponent<Button>();
				answerObject.text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				answerObject.text.transform.SetParent(answer.transform, false);
				UIItemFactory factory = game.gameObject.AddComponent<UIItemFactory>();
				Part005IngameTests.SetItemPrefab(factory, answerObject);
				var picturePanel = new GameObject("PicturePanel", typeof(RectTransform));
				var answerPanel = new GameObject("AnswerPanel", typeof(RectTransform));
				typeof(UIItemFactory).GetField("itemsGroup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(factory, answerPanel.AddComponent<CanvasGroup>());
				new GameObject("Layout", typeof(RectTransform)).AddComponent<HorizontalLayoutGroup>().transform.SetParent(answerPanel.transform, false);
				typeof(PictureIdentificationGame).GetField("picturePanel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, picturePanel);
				typeof(PictureIdentificationGame).GetField("picture", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, picturePanel.AddComponent<Image>());
				typeof(PictureIdentificationGame).GetField("answerPanel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, answerPanel.transform);
			}), "#Pictures:1\ntemplate: PictureIdentification\ncontent:\ngroup:\nmodel image=\"worm\" itemType=\"MODEL\"\nworm target=\"true\"\nbee\nbird\n" +
				"group:\nmodel image=\"tree\" itemType=\"MODEL\"\ntree target=\"true\"\ntrue\n", "Pictures:1");

			// The first trial is answered wrong first, then right; the other right at once.
			var answers = new List<string>();
			bool pictureShown = true;
			bool triedWrong = false;
			LevelResult? result = Part005IngameTests.PlayLevel<PictureIdentificationGame>(level, SceneName.TrialScene_PictureIdentification, game =>
			{
				List<BaseTrialObject> laidOut = game.trialItemFactory.activeTrialObjects.Where(o => o.Item != null && o.gameObject.activeInHierarchy).ToList();
				if (!laidOut.Any(o => o.Item.isTarget && o.GetComponent<Button>().interactable))
					return null;
				answers.Add(string.Join(" ", laidOut.Select(o => o.Item.PlainText).OrderBy(t => t)));
				pictureShown &= GameObject.Find("PicturePanel") != null;
				bool wrong = !triedWrong;
				triedWrong = true;
				laidOut.First(o => o.Item.isTarget != wrong).GetComponent<Button>().onClick.Invoke();
				return null;
			}, StartTrialsWithoutBackground<PictureIdentificationGame>());

			Assert.Equal(LevelResult.Passed, result);
			// The model never becomes an answer button; after the wrong answer (in the trial that came
			// first) only the right one is left to tap.
			Assert.Equal(3, answers.Count);
			Assert.Equal(new[] { "bee bird worm", "tree true" }, new[] { answers[0], answers[2] }.OrderBy(a => a));
			Assert.Equal(answers[0] == "tree true" ? "tree" : "worm", answers[1]);
			Assert.True(pictureShown);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);
			Assert.Equal(1, played.wrong);
		}

		// For games whose first trial starts when their background scene has loaded: a scene without
		// one has the game start it once the level runs.
		internal static Action StartTrialsWithoutBackground<T>() where T : BaseTrialGame
		{
			bool started = false;
			return () =>
			{
				var game = UnityEngine.Object.FindObjectOfType<T>();
				if (!started && game != null && game.enabled)
					started = Call(game, "BackgroundSceneLoaded") == null;
			};
		}

		[Fact]
		public void SectionPicking_OnlyTheStarredWordsRemoved_AnswerTheTrial()
		{
			// One sentence, its extra word starred.
			Button continueButton = null;
			SectionPickHandler handler = null;
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<SectionPicking>(SceneName.TrialScene_SectionPicking, game =>
			{
				// The scene: the GUI camera, the level canvas with the sentence, the buttons, the
				// particles, the word tap handler and the cross image.
				Camera guiCamera = new GameObject("GUI Camera") { tag = "GUICamera" }.AddComponent<Camera>();
				guiCamera.orthographic = true;
				guiCamera.transform.position = new Vector3(0f, 0f, -10f);
				game.gameObject.AddComponent<SentenceItemBehaviour>();
				Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
				game.levelCanvas = new GameObject("LevelCanvas", typeof(RectTransform)).AddComponent<Canvas>();
				game.trialText = new GameObject("TrialText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
				game.trialText.transform.SetParent(game.levelCanvas.transform, false);
				game.applyButton = new GameObject("ApplyButton", typeof(RectTransform)).AddComponent<Button>();
				continueButton = new GameObject("ContinueButton", typeof(RectTransform)).AddComponent<Button>();
				handler = game.levelCanvas.gameObject.AddComponent<SectionPickHandler>();
				handler.clickEvent.AddListener(game.OnClick);
				game.highlightParticles = new GameObject("Highlight").AddComponent<ParticleSystem>();
				var cross = new GameObject("Cross", typeof(RectTransform));
				cross.SetActive(false);
				game.wordCrossPrefab = cross.AddComponent<Image>();
				foreach (var (field, value) in new (string, object)[] { ("smoke", new GameObject("Smoke").AddComponent<ParticleSystem>()), ("continueFinishingButton", continueButton), ("sectionPickHandler", handler) })
					typeof(SectionPicking).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, value);
			}), "#Sections:1\ntemplate: SectionPicking\ncontent:\nKissa istuu* puussa.\n", "Sections:1");

			// The first answer picks a wrong word, the second the starred one.
			void Tap(SectionPicking game, string word)
			{
				TMP_TextInfo info = game.trialText.textInfo;
				TMP_WordInfo w = info.wordInfo.First(i => i.GetWord() == word);
				Vector3 middle = (info.characterInfo[w.firstCharacterIndex].bottomLeft + info.characterInfo[w.lastCharacterIndex].topRight) * 0.5f;
				handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { position = Game.GetGUICamera().WorldToScreenPoint(game.trialText.transform.TransformPoint(middle)) });
			}
			var shown = new List<string>();
			string corrected = null;
			bool applyAfterTap = false;
			Action start = StartTrialsWithoutBackground<SectionPicking>();
			LevelResult? result = Part005IngameTests.PlayLevel<SectionPicking>(level, SceneName.TrialScene_SectionPicking, game =>
			{
				shown.Add(game.trialText.text);
				Tap(game, shown.Count == 1 ? "Kissa" : "istuu");
				applyAfterTap = game.applyButton.interactable;
				game.ApplySentence();
				return null;
			}, () =>
			{
				start();
				// The corrected sentence shows until the continue button is pressed.
				if (continueButton != null && continueButton.gameObject.activeSelf)
				{
					corrected = UnityEngine.Object.FindObjectOfType<SectionPicking>().trialText.text;
					UnityEngine.Object.FindObjectOfType<SectionPicking>().ContinueFinishingTrial();
				}
			});

			// The sentence shows without its stars; the wrong pick left the trial on, the right one ended it.
			Assert.Equal(new[] { "Kissa istuu puussa.", "Kissa istuu puussa." }, shown);
			Assert.True(applyAfterTap);
			Assert.Equal("Kissa puussa.", corrected);
			// No mistakes allowed: the wrong first answer fails the level.
			Assert.Equal(LevelResult.Failed, result);
		}

		// The game's settings and resource list, and a fresh player for an adaptation's progress.
		private static void NewPlayer(long id)
		{
			EngineLoop.Reset();
			string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "quatevia-minigames-" + Environment.ProcessId);
			foreach (var (name, folder) in new[] { ("UNITY_STANDIN_DATA", "unity"), ("XDG_CONFIG_HOME", "config") })
				if (Environment.GetEnvironmentVariable(name) == null)
					Environment.SetEnvironmentVariable(name, System.IO.Path.Combine(root, folder));
			GameSettings.LoadSettings(GameID.Ekapeli_alku);
			ResourceList.ForceInit();
			PlayerHandler.CurrentPlayer = new Player(id);
		}

		[Fact]
		public void SoundAssembly_FiveRightInARowInALevelSplitWordsIntoSyllables_ThenEveryThreeLengthenThePause()
		{
			NewPlayer(9901);
			var level = new GameLevel("SoundAssembly");
			level.contentRawData.Add("ka-la | ka-ru");
			SoundAssemblyProgress Saved(LevelResult result, params TrialResult[] trials)
			{
				// A level of the game: the player's progress read at its start, each trial's result
				// handed on, the progress stored at its end.
				var adaptation = (SoundAssemblyAdaptation)AdaptationBase.CreateAdaptationInstance(level);
				foreach (TrialResult trial in trials)
					adaptation.TrialFinished(trial, 1);
				adaptation.EndAdaptation(null, result);
				var progress = new SoundAssemblyProgress();
				progress.DeserializeFromBytes(PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.SoundAssemblyProgress, null));
				return progress;
			}
			TrialResult right = TrialResult.CorrectOnFirst, wrong = TrialResult.Wrong;

			// Four right, a wrong one, four right: still whole words; nor do four more in the next
			// level, whose streak starts anew.
			SoundAssemblyProgress progress = Saved(LevelResult.Passed, right, right, right, right, wrong, right, right, right, right);
			Assert.Equal(SoundAssemblyAdaptation.AdaptationPhase.WholeWords, progress.currentPhase);
			progress = Saved(LevelResult.Passed, right, right, right, right);
			Assert.Equal(SoundAssemblyAdaptation.AdaptationPhase.WholeWords, progress.currentPhase);
			// Five in a row move on to syllables, played 100 ms apart.
			progress = Saved(LevelResult.Passed, right, right, right, right, right);
			Assert.Equal(SoundAssemblyAdaptation.AdaptationPhase.Syllables, progress.currentPhase);
			Assert.Equal(100, progress.pauseMilliseconds);
			// Three right in a row add 100 ms; two more do not.
			progress = Saved(LevelResult.Passed, right, right, right, right, right);
			Assert.Equal(200, progress.pauseMilliseconds);
			Assert.Equal(SoundAssemblyAdaptation.AdaptationPhase.Syllables, progress.currentPhase);
		}

		[Fact]
		public void FlashingWords_TheWordFlashesShorterAfterTwoRightAnswers_LongerAfterTwoWrong()
		{
			NewPlayer(9902);
			var level = new GameLevel("FlashingWords");
			level.settings.adaptationSettings.AddAdaptationParam(FlashingWordsAdaptation.AdaptationParams.forceInitialPresentationTime, 400f);
			var adaptation = (FlashingWordsAdaptation)AdaptationBase.CreateAdaptationInstance(level);
			void Play(params TrialResult[] results)
			{
				foreach (TrialResult result in results)
				{
					Trial trial = adaptation.GetNextTrial();
					// The shortest words of the shipped content first; the word flashes, and the
					// answers are the categories, the word's own the right one.
					TrialItem word = trial.Items[0];
					Assert.Equal(ItemType.MODEL, word.itemType);
					Assert.Contains(word.PlainText, new[] { "talo", "auto" });
					Assert.Equal(new[] { "animals", "things" }, trial.Items.Skip(1).Select(i => i.name));
					Assert.Equal("things", trial.Items.Single(i => i.isTarget).name);
					adaptation.TrialFinished(result, 1);
				}
			}
			TrialResult right = TrialResult.CorrectOnFirst, wrong = TrialResult.Wrong;

			Play();
			Assert.Equal(0.4f, adaptation.WordPresentationTimeSeconds, 4);
			// Two right: a tenth shorter.
			Play(right, right);
			Assert.Equal(0.36f, adaptation.WordPresentationTimeSeconds, 4);
			// One of two right keeps the pace; two wrong add 25 ms.
			Play(right, wrong);
			Assert.Equal(0.36f, adaptation.WordPresentationTimeSeconds, 4);
			Play(wrong, wrong);
			Assert.Equal(0.385f, adaptation.WordPresentationTimeSeconds, 4);
		}

		[Fact]
		public void FreestyleForming_TwoWordsMakeASentence_ATakenOutWordsSlotMovesToTheEnd()
		{
			var tiles = new Dictionary<string, SentenceTrialObject>();
			SentencePanel panel = SentenceLine(4, tiles, "Kissa", "istuu", "puussa");
			typeof(SentencePanel).GetField("freestyle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, true);
			void Tap(string word) => Call(panel, "ToggleObject", tiles[word]);

			// One word is not yet a sentence; two are, though slots are left.
			Tap("Kissa");
			Assert.False(panel.SentenceReady());
			Tap("istuu");
			Assert.True(panel.SentenceReady());
			// The first word taken out, the rest close up at the front and the next word follows them.
			Tap("Kissa");
			Assert.Equal("istuu|||", Sentence(panel, out _));
			Assert.False(panel.SentenceReady());
			Tap("puussa");
			Assert.Equal("istuu|puussa||", Sentence(panel, out _));
			Assert.True(panel.SentenceReady());

			// The thought bubbles fade in one after another, then the sentence line; the trial goes on
			// once they have finished.
			new GameObject("Game").AddComponent<GameHost>();
			GameObject[] bubbles = { new GameObject("Bubble", typeof(Image)), new GameObject("Bubble", typeof(Image)) };
			typeof(SentencePanel).GetField("thoughtBubbles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, bubbles);
			bool finished = false;
			panel.ShowThoughtBubbles(() => finished = true);
			EngineLoop.Run(Mathf.CeilToInt(0.9f / EngineLoop.FrameTime));
			Assert.Equal(Color.white, bubbles[1].GetComponent<Image>().color);
			Assert.False(finished);
			EngineLoop.Run(Mathf.CeilToInt(0.2f / EngineLoop.FrameTime));
			Assert.True(finished);
			Assert.Equal(1f, panel.sentenceLayout.GetComponent<CanvasGroup>().alpha);
			// A later fade of the line with no callback does not call the earlier one again.
			finished = false;
			((RectTransform)panel.sentenceLayout.transform).UIFade(0.1f, 0f, 1f);
			EngineLoop.Run(Mathf.CeilToInt(0.2f / EngineLoop.FrameTime));
			Assert.False(finished);
		}
			[Fact]
		public void BalloonGame_APickedMatchingBalloonTurnsGreen_AnotherGoesBackToABlankBalloon()
		{
			EngineLoop.Reset();
			// The game with its item factory and the balloons' item behaviour, kept inactive: only the
			// marking rule runs.
			var level = new GameObject("BalloonGame");
			level.SetActive(false);
			BalloonGame game = level.AddComponent<BalloonGame>();
			game.trialItemFactory = level.AddComponent<SpriteItemFactory>();
			BalloonGameItemBehaviour behaviour = level.AddComponent<BalloonGameItemBehaviour>();
			typeof(BaseBehaviour).GetField("baseModule", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(behaviour, game);
			BalloonTrialObject Balloon(string word, bool target)
			{
				// The balloon's sprite with its highlighter, awake; the balloon itself kept inactive.
				SpriteRenderer sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
				var balloonObject = new GameObject(word);
				balloonObject.SetActive(false);
				Balloon balloon = balloonObject.AddComponent<Balloon>();
				balloon.hilighter = sprite.gameObject.AddComponent<SpriteColorHighlighter>();
				BalloonTrialObject trialObject = balloonObject.AddComponent<BalloonTrialObject>();
				trialObject.text = new GameObject("Text").AddComponent<TextMeshPro>();
				trialObject.Item = new TrialItem(word, word) { isTarget = target };
				return trialObject;
			}
			BalloonTrialObject match = Balloon("talo", true), other = Balloon("auto", false);
			// Both in the trial, as the game lays them out.
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			game.trialItemFactory.SetTrialItemParent(match.transform, true, true);
			game.trialItemFactory.SetTrialItemParent(other.transform, true, true);

			// The matching balloon is tinted green and keeps its word.
			Call(behaviour, "MarkSelectedItem", match);
			Assert.Equal(Color.green, match.Balloon.hilighter.GetComponent<SpriteRenderer>().color);
			Assert.Equal("talo", match.Item.name);
			// Another goes back to the pool as a blank balloon of its own colour, its word hidden.
			Call(behaviour, "MarkSelectedItem", other);
			Assert.Null(other.Item);
			Assert.Equal("Balloon", other.name);
			Assert.Equal(other.Balloon.OriginalColor, other.Balloon.hilighter.GetComponent<SpriteRenderer>().color);
			Assert.NotEqual(Color.green, other.Balloon.OriginalColor);
			Assert.False(other.TextEnabled);
			Assert.Equal(((ItemFactory)game.trialItemFactory).ItemsPoolHolder, other.transform.parent);
			Assert.Equal(new BaseTrialObject[] { match }, game.trialItemFactory.activeTrialObjects);
		}
			[Fact]
		public void BubbleGame_SeventyPercentOfClicksAndMissedTargetsRightPassTheTrial_AndSpeedUpTheFlowATenth()
		{
			EngineLoop.Reset();
			// The game with its trial and item behaviours, score bar and sound engine, kept inactive:
			// only the trial's scoring runs, with no trial of the base class to end.
			LaunchConfig.Instance ??= new LaunchConfig(GameID.UnitTestGame);
			var level = new GameObject("BubbleGame");
			level.SetActive(false);
			BubbleGame game = level.AddComponent<BubbleGame>();
			BubbleGameItemBehaviour clicks = level.AddComponent<BubbleGameItemBehaviour>();
			BubbleGameTrialBehaviour trials = level.AddComponent<BubbleGameTrialBehaviour>();
			FieldInfo baseModule = typeof(BaseBehaviour).GetField("baseModule", BindingFlags.Instance | BindingFlags.NonPublic);
			baseModule.SetValue(clicks, game);
			baseModule.SetValue(trials, game);
			typeof(BubbleGameTrialBehaviour).GetField("bubbleItemBehaviour", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(trials, clicks);
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			typeof(BaseTrialGame).GetField("currentLevel", member).SetValue(game, new GameLevel("BubbleGame"));
			ScoreBarRadial bar = level.AddComponent<ScoreBarRadial>();
			bar.starAnimator = level.AddComponent<Animator>();
			bar.radialAnimator = level.AddComponent<Animator>();
			typeof(BaseTrialGame).GetField("scoreBar", member).SetValue(game, bar);
			typeof(BaseTrialGame).GetProperty("trialSoundEngine").SetValue(game, level.AddComponent<SoundEngine>());
			PropertyInfo lastTrialGravity = typeof(BubbleGameTrialBehaviour).GetProperty("LastTrialGravity", member);
			float LastTrialGravity() => ((Vector2)lastTrialGravity.GetValue(trials)).y;
			Vector2 gravity = Physics2D.gravity;
			Physics2D.gravity = new Vector2(0f, 0.2f);
			lastTrialGravity.SetValue(trials, Physics2D.gravity);
			TrialResult Scored(int correct, int wrong, int missed)
			{
				clicks.CorrectClicks = correct;
				clicks.WrongClicks = wrong;
				clicks.MissedTargets = missed;
				Call(trials, "EndTrial");
				Assert.Equal(0, clicks.CorrectClicks + clicks.WrongClicks + clicks.MissedTargets);
				return game.trialResult;
			}
			try
			{
				// Seven right of ten, a missed target counting as an attempt: passed, the bubbles
				// rise a tenth faster.
				Assert.Equal(TrialResult.CorrectOnFirst, Scored(7, 2, 1));
				Assert.Equal(0.22f, Physics2D.gravity.y, 4);
				Assert.Equal(0.22f, LastTrialGravity(), 4);
				// Six of ten, or no clicks at all: failed, the flow kept.
				Assert.Equal(TrialResult.Wrong, Scored(6, 3, 1));
				Assert.Equal(TrialResult.Wrong, Scored(0, 0, 0));
				Assert.Equal(0.22f, LastTrialGravity(), 4);
				// The speed-up stops at the top speed.
				lastTrialGravity.SetValue(trials, new Vector2(0f, 0.39f));
				Assert.Equal(TrialResult.CorrectOnFirst, Scored(1, 0, 0));
				Assert.Equal(0.4f, LastTrialGravity(), 4);
			}
			finally
			{
				Physics2D.gravity = gravity;
			}
		}
			[Fact]
		public void LadderGame_TheGhostMakesForTheLadderNearestTheClickedItemOnItsOwnFloor_AtItsOwnHeight()
		{
			EngineLoop.Reset();
			// The game with two floors and the ghost, kept inactive: only the way to the ladder is found.
			var level = new GameObject("LadderGame");
			level.SetActive(false);
			LadderGame game = level.AddComponent<LadderGame>();
			var floors = new List<Floor>();
			typeof(LadderGame).GetField("floors", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, floors);
			void AddFloor(int id, params float[] ladderXs)
			{
				var floorObject = new GameObject("Floor" + id);
				floorObject.SetActive(false);
				Floor floor = floorObject.AddComponent<Floor>();
				floor.FloorId = id;
				floor.ladders = ladderXs.Select(x => new GameObject("Ladder") { transform = { position = new Vector3(x, id * 3f, 0f) } }).ToList();
				floors.Add(floor);
			}
			AddFloor(0, -3f, 2f);
			AddFloor(1, -1f);
			var ghostObject = new GameObject("Ghost");
			ghostObject.SetActive(false);
			ghostObject.transform.position = new Vector3(0f, 1.5f, -1f);
			game.ghost = ghostObject.AddComponent<Ghost>();

			// The ladder nearest the item along the floor, reached at the ghost's own height.
			Assert.Equal(new Vector3(2f, 1.5f, -1f), game.FindClosestLadder(new Vector3(1f, 5f, 0f)));
			Assert.Equal(new Vector3(-3f, 1.5f, -1f), game.FindClosestLadder(new Vector3(-0.6f, 0f, 0f)));
			// One floor up, only that floor's ladders count.
			typeof(LadderGame).GetProperty("CurrentFloorId").SetValue(game, 1);
			Assert.Equal(new Vector3(-1f, 1.5f, -1f), game.FindClosestLadder(new Vector3(1f, 5f, 0f)));
		}
			[Fact]
		public void TrainGame_AWrongCartEmptiesAFilledMarker_AFullRowEndsTheTrial_FirstTryDespiteOneWrongCart()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			Sprite filled = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), empty = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			// The game, its trial behaviour and the row of three answer markers, kept inactive: only the
			// carts' answers are counted, with no feedback, no sound repeated and no trial of the base
			// class to end.
			LaunchConfig.Instance ??= new LaunchConfig(GameID.UnitTestGame);
			NewPlayer(9903);
			TrainGame Game(out Transform markers)
			{
				var level = new GameObject("TrainGame");
				level.SetActive(false);
				TrainGame game = level.AddComponent<TrainGame>();
				game.levelSounds = new LevelSounds();
				var gameLevel = new GameLevel("TrainGame-Grouped");
				gameLevel.contentRawData.Add("a | e u");
				typeof(BaseTrialGame).GetProperty("adaptation").SetValue(game, AdaptationBase.CreateAdaptationInstance(gameLevel));
				BaseTrialBehaviour trials = level.AddComponent<BaseTrialBehaviour>();
				typeof(BaseBehaviour).GetField("baseModule", member).SetValue(trials, game);
				typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.None, correct = TrialCorrectFeedback.None });
				typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
				markers = new GameObject("Markers").transform;
				for (int i = 0; i <= 3; i++)
					new GameObject("Marker", typeof(RectTransform)).AddComponent<Image>().transform.SetParent(markers, false);
				typeof(TrainGame).GetField("correctAnswerMarkersLayout", member).SetValue(game, markers);
				typeof(TrainGame).GetField("filledSprite", member).SetValue(game, filled);
				typeof(TrainGame).GetField("emptySprite", member).SetValue(game, empty);
				typeof(TrainGame).GetField("correctAnswersRequired", member).SetValue(game, 3);
				typeof(TrainGame).GetField("repeatTargetSoundAfterWrong", member).SetValue(game, false);
				return game;
			}
			var cart = new GameObject("TrainCart");
			void Answer(TrainGame game, params bool[] answers)
			{
				foreach (bool correct in answers)
					Call(game, "ItemClicked", cart, correct);
			}

			// Two right carts fill two markers; a wrong one empties the second again.
			TrainGame train = Game(out Transform row);
			Answer(train, true, true);
			Assert.Equal(filled, row.GetChild(2).GetComponent<Image>().sprite);
			Answer(train, false);
			Assert.Equal(empty, row.GetChild(2).GetComponent<Image>().sprite);
			Assert.Equal(TrialResult.Wrong, train.trialResult);
			Assert.False(train.trialBehaviour.trialAnimPlaying);
			// Two more fill the row of three: the trial ends, first try all the same after one wrong cart.
			Answer(train, true, true);
			Assert.Equal(filled, row.GetChild(3).GetComponent<Image>().sprite);
			Assert.True(train.trialBehaviour.trialAnimPlaying);
			Assert.Equal(TrialResult.CorrectOnFirst, train.trialResult);
			// After two wrong carts, a full row stays wrong.
			train = Game(out _);
			Answer(train, false, true, false, true, true, true);
			Assert.True(train.trialBehaviour.trialAnimPlaying);
			Assert.Equal(TrialResult.Wrong, train.trialResult);
		}

		// Part 005, the rule of the two-choice listening game (ingame/AuditoryDetection*) and of the
		// true-or-false questionnaire (ingame/QuestionnaireGame, the FluencyTest module), through the
		// game's own components on the engine stand-in.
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

		// Part 005, the rule of the climbing game (ingame/climbinggame) and of the hurdle race
		// (ingame/hurdling), through the game's own components on the engine stand-in.
		// The climbing game without the level start of its Awake, and disabled, so that Start and
		// Update never run while its coroutines (the climb) do.
		private sealed class ClimbingGameAtRest : ClimbingGame
		{
			protected override void Awake() => enabled = false;
		}

		[Fact]
		public void ClimbingGame_AWrongStoneIsLetGoAfterAFifthOfASecond_OnlyARightFirstTryMakesTheRobotClimb()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			void Set(object target, string field, object value) => target.GetType().GetField(field, member).SetValue(target, value);
			var level = new GameObject("ClimbingGame");
			ClimbingGame game = level.AddComponent<ClimbingGameAtRest>();
			var avatar = new GameObject("Player");
			avatar.SetActive(false);
			typeof(BaseAvatar).GetField("animator", member).SetValue(avatar.AddComponent<PlayerAvatar>(), avatar.AddComponent<Animator>());
			avatar.AddComponent<EyeFollower>();
			typeof(BaseTrialGame).GetField("currentPlayerAvatar", member).SetValue(game, avatar.GetComponent<PlayerAvatar>());
			typeof(BaseTrialGame).GetField("lookedForPlayer", member).SetValue(game, true);
			var factory = new GameObject("Factory");
			factory.SetActive(false);
			game.trialItemFactory = factory.AddComponent<SpriteItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			// The robot at the origin with its four limbs and wires; rocks around it.
			var robotObject = new GameObject("Robot");
			robotObject.SetActive(false);
			Climber robot = robotObject.AddComponent<Climber>();
			robotObject.AddComponent<Rigidbody>();
			Set(robot, "body", new GameObject("Body").transform);
			foreach (string limb in new[] { "monkeyLeftHand", "monkeyRightHand", "monkeyLeftLeg", "monkeyRightLeg" })
				Set(robot, limb, new GameObject(limb).transform);
			Set(robot, "wireModel", new GameObject("Wire", typeof(LineRenderer)));
			Set(robot, "shadowWireModel", new GameObject("Shadow", typeof(LineRenderer)));
			robot.GameModule = game;
			game.monkeyRobot = robot;
			robotObject.SetActive(true);
			var rocks = new List<GameObject>();
			typeof(ClimbingGame).GetField("rocks", member).SetValue(game, rocks);
			Transform Rock(float x, float y)
			{
				rocks.Add(new GameObject("Rock1") { transform = { position = new Vector3(x, y, 0f) } });
				return rocks[rocks.Count - 1].transform;
			}
			Transform held = Rock(-1f, 2f);
			Call(robot, "GrabClimbTarget", held, -1);
			Transform Hand(int quadrant) => (Transform)Call(robot, "GetLimbTarget", quadrant);
			ClimbTrialObject Stone(Transform rock, bool target)
			{
				// A stone of the trial on its rock, with the pieces it breaks into; with no game running
				// and no event dispatcher it counts as not clickable, so each target is the last left.
				var stoneObject = new GameObject("Stone");
				stoneObject.SetActive(false);
				stoneObject.transform.position = rock.position;
				ClimbTrialObject stone = stoneObject.AddComponent<ClimbTrialObject>();
				stone.m_backSpriteRenderer = stoneObject.GetComponent<SpriteRenderer>();
				Set(stone, "hilighter", stoneObject.AddComponent<SpriteItemHighlighter>());
				foreach (string part in new[] { "crackedPart1", "crackedPart2" })
					Set(stone, part, new GameObject(part, typeof(Rigidbody2D)).AddComponent<SpriteRenderer>());
				Set(stone, "breakEffect", new GameObject("Break").AddComponent<ParticleSystem>());
				stone.Item = new TrialItem("a", "a") { isTarget = target };
				stone.GameModule = game;
				stoneObject.AddComponent<ClimbTarget>().AttachedRock = rock;
				game.trialItemFactory.activeTrialObjects.Add(stone);
				return stone;
			}
			void Steps(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));

			// A wrong stone: the hand reaches for its rock, the stone breaks, and a fifth of a second
			// later the hand is back on the rock it held.
			game.trialResult = TrialResult.Wrong;
			ClimbTrialObject wrong = Stone(Rock(-2f, 4f), false);
			game.ItemSelected(wrong, false);
			Assert.Equal(wrong.GetComponent<ClimbTarget>().AttachedRock, Hand(0));
			Assert.True(wrong.Falling);
			Steps(0.25f);
			Assert.Same(held, Hand(0));
			// The right stone after it is kept, but the robot climbs no higher.
			Transform right = Rock(2f, 3f);
			game.ItemSelected(Stone(right, true), true);
			Steps(0.25f);
			Assert.Same(right, Hand(1));
			Assert.False(robot.IsClimbing());
			// Right at the first try: the robot climbs three steps, the level waiting on it; the left
			// hand moves up from its rock.
			game.trialResult = TrialResult.CorrectOnFirst;
			game.ItemSelected(Stone(Rock(-2f, -1f), true), true);
			Assert.True(robot.IsClimbing());
			Assert.True((bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game));
			Steps(5f);
			Assert.False((bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game));
			Assert.True(Hand(0).position.y > held.position.y);
		}

		[Fact]
		public void HurdlingGame_AfterAWrongAnswerTheRunnerKnocksTheHurdleDown_AfterARightFirstTryItJumps()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The race, its player runner in lane 0 and two hurdles of that lane, kept inactive: the
			// runner is moved frame by frame as the race moves it.
			var level = new GameObject("HurdlingGame");
			level.SetActive(false);
			HurdlingGame game = level.AddComponent<HurdlingGame>();
			typeof(HurdlingGame).GetField("raceState", member).SetValue(game, HurdlingGame.RaceState.Running);
			var runnerObject = new GameObject("Runner");
			runnerObject.SetActive(false);
			Runner runner = runnerObject.AddComponent<Runner>();
			typeof(Runner).GetProperty("Animator").SetValue(runner, runnerObject.AddComponent<Animator>());
			typeof(Runner).GetField("facialExpressions", member).SetValue(runner, runnerObject.AddComponent<NewAvatarExpressions>());
			typeof(Runner).GetField("shadowTransform", member).SetValue(runner, new GameObject("Shadow").transform);
			runner.GameModule = game;
			runner.Index = 0;
			runner.Speed = 1f;
			runner.SpeedMul = 1.8f;
			runner.State = Runner.RunnerState.Running;
			Hurdle Hurdle(float x)
			{
				var hurdleObject = new GameObject("Hurdle");
				hurdleObject.SetActive(false);
				hurdleObject.transform.position = new Vector3(x, 0f, 0f);
				Hurdle hurdle = hurdleObject.AddComponent<Hurdle>();
				Rigidbody body = hurdleObject.AddComponent<Rigidbody>();
				body.isKinematic = true;
				typeof(Hurdle).GetField("body", member).SetValue(hurdle, body);
				typeof(Hurdle).GetField("ownCollider", member).SetValue(hurdle, hurdleObject.AddComponent<BoxCollider>());
				typeof(Hurdle).GetField("hitParticles", member).SetValue(hurdle, hurdleObject.AddComponent<ParticleSystem>());
				return hurdle;
			}
			Hurdle first = Hurdle(1f), second = Hurdle(6f);
			var hurdles = new List<Hurdle> { first, second };
			float RunWhile(Runner.RunnerState state)
			{
				for (int frame = 0; frame < 500 && runner.State == state; frame++)
					runner.UpdateRunner(0.02f, hurdles, 1f);
				return runner.transform.position.x;
			}

			// A wrong answer: no jump; 0.4 ahead the hurdle falls and the runner stumbles.
			game.trialResult = TrialResult.Wrong;
			Assert.InRange(1f - RunWhile(Runner.RunnerState.Running), 0f, 0.4f + 0.036f);
			Assert.Equal(Runner.RunnerState.HittingHurdle, runner.State);
			Assert.True(first.FallenDown);
			Assert.False(first.GetComponent<Rigidbody>().isKinematic);
			RunWhile(Runner.RunnerState.HittingHurdle);
			Assert.Equal(1f, runner.Speed);
			// Right at the first try: the runner jumps between 1.25 and 0.6 before the hurdle, which
			// stays standing.
			game.trialResult = TrialResult.CorrectOnFirst;
			Assert.InRange(6f - RunWhile(Runner.RunnerState.Running), 0.6f, 1.25f + 0.036f);
			Assert.Equal(Runner.RunnerState.Jumping, runner.State);
			Assert.True(second.Ignore);
			Assert.False(second.FallenDown);
		}

		// Part 005, the rule of the demos (JoinDemo, BlendingDemo, MinimalPairDemo,
		// AnimationCutsceneDemo: what each shows and plays in which order, and when it lets the level go
		// on), through the game's own components on the engine stand-in.
		// Sound files the stand-in reads as one second long, in a resource list of their own read
		// before the game's; gives the folder to put back afterwards.
		private static string DemosSounds(string name, params string[] sounds)
		{
			string dir = Path.Combine(Path.GetTempPath(), "quatevia-" + name + "-" + Environment.ProcessId);
			Directory.CreateDirectory(Path.Combine(dir, "sound"));
			File.WriteAllLines(Path.Combine(dir, "resources.txt"), sounds.Select(s => "sound/" + s + ".wav"));
			foreach (string sound in sounds)
				File.WriteAllBytes(Path.Combine(dir, "sound", sound + ".wav"), new byte[0]);
			string resources = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", dir + Path.PathSeparator + resources);
			ResourceList.ForceInit();
			return resources;
		}

		// The sounds the engine starts, each once, by name: a source that starts playing, or plays
		// another clip or the same one from the start again.
		private static void DemosHeard(BaseSoundEngine engine, List<string> heard, Dictionary<AudioSource, (AudioClip, float)> playing)
		{
			foreach (AudioSource source in engine.GetComponents<AudioSource>())
			{
				bool known = playing.TryGetValue(source, out var before);
				if (source.isPlaying && (!known || before.Item1 != source.clip || before.Item2 > source.time))
					heard.Add(Path.GetFileNameWithoutExtension(source.clip.name));
				if (source.isPlaying)
					playing[source] = (source.clip, source.time);
				else
					playing.Remove(source);
			}
		}

		[Fact]
		public void JoinDemo_ThePartsAppearAndSoundOneByOne_ThenJoinIntoTheWord_ReplayShowsItAgain_NextGoesOnToTheBalloonDemo()
		{
			string resources = DemosSounds("joindemo", "ka", "la", "kala");
			try
			{
				// One word of two parts; the scene's buttons start hidden, the effect is a plain object.
				GameObject buttons = null;
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<JoinDemo>(SceneName.TrialScene_Demo, game =>
				{
					Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
					game.appearEffect = new GameObject("Effect");
					game.buttons = buttons = new GameObject("Buttons");
					buttons.SetActive(false);
				}), "#Join:1\ntemplate: JoinDemo\nsoundFolder: sound\ncontent:\nka,la\n", "Join:1");
				Assert.True(GameHandler.Instance.StartLevel(level));

				// Each time the buttons show: first Replay, then Next.
				var heard = new List<string>();
				var seen = new Dictionary<AudioSource, (AudioClip, float)>();
				var active = new Dictionary<BaseTrialObject, bool>();
				int clicks = 0;
				for (int frame = 0; frame < 5000 && SceneManager.GetActiveScene().name != SceneName.DemoBalloonGameScene1.ToString(); frame++)
				{
					EngineLoop.Step();
					JoinDemo game = UnityEngine.Object.FindObjectOfType<JoinDemo>();
					if (game == null || game.trialSoundEngine == null)
						continue;
					DemosHeard(game.trialSoundEngine, heard, seen);
					// Each item as it comes into sight.
					foreach (BaseTrialObject item in game.trialItemFactory.activeTrialObjects)
					{
						if (item.gameObject.activeSelf && !active.GetValueOrDefault(item))
							heard.Add("+" + item.Item.name);
						active[item] = item.gameObject.activeSelf;
					}
					if (buttons.activeSelf)
					{
						heard.Add("buttons");
						if (clicks++ == 0)
							game.ReplayTrial();
						else
							game.NextTrial();
					}
				}

				// The parts come into sight and sound one at a time, then sound again as they move in;
				// the word grows out of them and sounds twice before the buttons show. Replay is the
				// same join again.
				string[] join = { "+ka", "ka", "+la", "la", "ka", "la", "+kala", "kala", "kala", "buttons" };
				Assert.Equal(join.Concat(join), heard);
				// Next ends the level, which goes on to the balloon demo.
				Assert.Equal(2, clicks);
				Assert.Equal(SceneName.DemoBalloonGameScene1.ToString(), SceneManager.GetActiveScene().name);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void BlendingDemo_TheWordSoundsFirst_EachPartIsMarkedInItsPlaceAndBlendedIn_NextEndsTheLevel()
		{
			// Sounds for the parts, the first blend and the word; none for "sus".
			string resources = DemosSounds("blendingdemo", "s", "u", "i", "su", "susi");
			try
			{
				// The scene: the word, the blend so far and the new part, in a row, and the buttons.
				TMP_Text modelText = null, blend = null;
				GameObject buttons = null;
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<BlendingDemo>(SceneName.TrialScene_BlendingDemo, game =>
				{
					Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
					var row = new GameObject("Row", typeof(RectTransform)).AddComponent<HorizontalLayoutGroup>();
					GameObject Part(string name, out TMP_Text text)
					{
						var part = new GameObject(name, typeof(RectTransform), typeof(Image));
						part.transform.SetParent(row.transform, false);
						text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
						text.transform.SetParent(part.transform, false);
						return part;
					}
					var fields = new Dictionary<string, object> { ["itemLayout"] = row, ["buttons"] = buttons = new GameObject("Buttons") };
					fields["model"] = Part("Model", out modelText);
					fields["wordPart1"] = Part("WordPart1", out blend);
					fields["wordPart2"] = Part("WordPart2", out TMP_Text part);
					(fields["modelText"], fields["wordText1"], fields["wordText2"]) = (modelText, blend, part);
					foreach (var field in fields)
						typeof(BlendingDemo).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, field.Value);
				}), "#Blend:1\ntemplate: BlendingDemo\nsoundFolder: sound\ncontent:\ns,u,s,i = susi\n", "Blend:1");

				// What sounds, where the word is marked, and when the buttons show, to press Next.
				var heard = new List<string>();
				var seen = new Dictionary<AudioSource, (AudioClip, float)>();
				string marked = null, blended = null;
				Part005IngameTests.PlayLevel<BlendingDemo>(level, SceneName.TrialScene_BlendingDemo, game => null, () =>
				{
					BlendingDemo game = UnityEngine.Object.FindObjectOfType<BlendingDemo>();
					if (game == null || game.trialSoundEngine == null)
						return;
					DemosHeard(game.trialSoundEngine, heard, seen);
					if (modelText.text.Contains("<mark") && modelText.text != marked)
						heard.Add("[" + modelText.text.IndexOf("<mark") + "]");
					marked = modelText.text;
					if (buttons.activeSelf && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
					{
						heard.Add("buttons");
						blended = blend.text;
						game.NextButtonClicked();
					}
				});

				// The word sounds, then each part is marked where it stands in the word (the second s
				// after the first) and sounds; from the second on, the blend so far and the part
				// sound in turn, then the new blend where it has a sound, the last time the word.
				Assert.Equal(new[] { "susi", "[0]", "s", "[1]", "u", "s", "u", "su", "[2]", "s", "su", "s", "[3]", "i", "i", "susi", "buttons" }, heard);
				Assert.Equal("susi", blended);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void MinimalPairDemo_EachWordAloneThenBothWithTheSilentOneDimmed_ThenForwardEndsTheTrial()
		{
			string resources = DemosSounds("minimalpairdemo", "tuli", "tulli");
			try
			{
				// The scene: a UI item factory making word buttons with a text and a picture, and
				// the forward button.
				GameObject forward = null;
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<MinimalPairDemo>(SceneName.TrialScene_MinimalPairDemo, game =>
				{
					var word = new GameObject("Word", typeof(RectTransform));
					word.SetActive(false);
					UITrialObject wordObject = word.AddComponent<UITrialObject>();
					wordObject.text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
					wordObject.itemImage = new GameObject("Image", typeof(RectTransform)).AddComponent<Image>();
					wordObject.text.transform.SetParent(word.transform, false);
					wordObject.itemImage.transform.SetParent(word.transform, false);
					UIItemFactory factory = game.gameObject.AddComponent<UIItemFactory>();
					Part005IngameTests.SetItemPrefab(factory, wordObject);
					typeof(UIItemFactory).GetField("itemsGroup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(factory, new GameObject("Words", typeof(RectTransform)).AddComponent<CanvasGroup>());
					game.forwardButton = forward = new GameObject("Forward");
					forward.SetActive(false);
				}), "#Pair:1\ntemplate: MinimalPairDemo\nsoundFolder: sound\ncontent:\ntuli tulli\n", "Pair:1");

				// Each sound and the forward button, with how the two words look then: lit, dimmed or
				// hidden (text and picture alike).
				var shown = new List<string>();
				var seen = new Dictionary<AudioSource, (AudioClip, float)>();
				Part005IngameTests.PlayLevel<MinimalPairDemo>(level, SceneName.TrialScene_MinimalPairDemo, game => null, () =>
				{
					MinimalPairDemo game = UnityEngine.Object.FindObjectOfType<MinimalPairDemo>();
					if (game == null || game.trialSoundEngine == null)
						return;
					string Look(UITrialObject word) => word.text.color.a != (word.itemImage.enabled ? word.itemImage.color.a : 0f) ? "?"
						: word.text.color.a == 1f ? "lit" : word.text.color.a == 0f ? "hidden" : "dimmed";
					string Looks() => string.Join(" ", game.trialItemFactory.activeTrialObjects.Cast<UITrialObject>().Select(w => w.Item.name + ":" + Look(w)));
					var heard = new List<string>();
					DemosHeard(game.trialSoundEngine, heard, seen);
					shown.AddRange(heard.Select(sound => sound + " with " + Looks()));
					if (forward.activeSelf)
					{
						shown.Add("forward with " + Looks());
						game.ForwardClick();
					}
				});

				// The one pair's trial, and with it the level, ends at the forward button.
				Assert.Equal(new[]
				{
					"tuli with tuli:lit tulli:hidden",
					"tulli with tuli:hidden tulli:lit",
					"tuli with tuli:lit tulli:dimmed",
					"tulli with tuli:dimmed tulli:lit",
					"forward with tuli:lit tulli:lit",
				}, shown);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void AnimationCutsceneDemo_TheFirstSegmentsBackgroundLoadsBeside_EachClipStartsStepsOrClosesTheConversation_TheTimelinesEndEndsTheLevel()
		{
			// The conversation of two segments, and the map's conversation view with portraits.
			string resources = DemosSounds("cutscenedemo");
			try
			{
				string dir = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES").Split(Path.PathSeparator)[0];
				File.WriteAllText(Path.Combine(dir, "cutscene.txt"), "@forest\n[R]The forest is dark.\n[L]Let us go on.\n.\n@lake\n[R]The lake is still.\n.\n");
				string view = (string)typeof(Part005LevelChoiceTests).GetField("ConversationView", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				File.WriteAllText(Path.Combine(dir, "CutsceneConversationView.prefab"), view.Replace("LeftPortrait/\nRightPortrait/\n", "LeftPortrait/RawImage\nRightPortrait/RawImage\n"));
				// The cutscene scene: the controller with its backgrounds by segment and the view;
				// each background scene holds the timeline, which plays as it wakes, 2 s long.
				PlayableDirector director = null;
				float played = 0f, ended = 0f;
				ConversationSystem conversation = null;
				Action<Scene> cutscene = Part005IngameTests.TrialScene<AnimationCutsceneDemo>(SceneName.TrialScene_AnimationCutsceneDemo, game =>
				{
					game.name = "AnimationCutsceneController";
					conversation = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CutsceneConversationView")).GetComponent<ConversationSystem>();
					conversation.name = "ConversationView";
					var fields = new Dictionary<string, object> { ["conversationSystem"] = conversation, ["conversationFile"] = "cutscene", ["backgrounds"] = new[]
					{
						new GarravoAnimationBackgroundScene { segment = "forest", sceneName = "CutsceneForest" },
						new GarravoAnimationBackgroundScene { segment = "lake", sceneName = "CutsceneLake" },
					} };
					foreach (var field in fields)
						typeof(AnimationCutsceneDemo).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, field.Value);
				});
				var loaded = new List<string>();
				GameLevel level = Part005IngameTests.BootWithLevel(scene =>
				{
					if (!scene.name.StartsWith("Cutscene"))
					{
						cutscene(scene);
						return;
					}
					loaded.Add(scene.name + (SceneManager.sceneCount > 1 ? " beside" : ""));
					var timeline = new GameObject("Timeline");
					timeline.SetActive(false);
					director = timeline.AddComponent<PlayableDirector>();
					director.playableAsset = ScriptableObject.CreateInstance<TimelineAsset>();
					((TimelineAsset)director.playableAsset).fixedDuration = 2.0;
					director.extrapolationMode = DirectorWrapMode.None;
					timeline.AddComponent<GarravoTimeLineController>();
					timeline.SetActive(true);
					director.Play();
					played = Time.time;
				}, "#Cutscene:1\ntemplate: AnimationCutsceneDemo\ncontent:\nforest\nlake\n", "Cutscene:1");

				// A continue clip of the timeline starts every 0.25 s; after each, what the view shows.
				var shown = new List<string>();
				using var errors = new LoggedMessages(LogType.Error);
				var clip = ScriptableObject.CreateInstance<TimeLineContinueConversationControl>();
				Part005IngameTests.PlayLevel<AnimationCutsceneDemo>(level, SceneName.TrialScene_AnimationCutsceneDemo, game => null, () =>
				{
					if (ended == 0f && UnityEngine.Object.FindObjectOfType<AnimationCutsceneDemo>()?.levelEnded == true)
						ended = Time.time;
					if (director == null || Time.frameCount % 15 != 0 || shown.Count == 5)
						return;
					var started = (ScriptPlayable<TimeLineContinueConversationControlBehaviour>)clip.CreatePlayable(director.playableGraph, director.gameObject);
					started.GetBehaviour().OnBehaviourPlay(started, default);
					shown.Add(conversation.enabled ? Part005LevelChoiceTests.LaidOut(conversation.GetComponentInChildren<TextWithImages>(true)) : "closed");
				});

				// The first segment's background came beside the cutscene. The first clip opens the
				// conversation at the first segment, the next steps on, the one at its end closes
				// it, the next opens the second segment.
				Assert.Equal(new[] { "CutsceneForest beside" }, loaded);
				Assert.Equal(new[] { "The forest is dark.", "Let us go on.", "closed", "The lake is still.", "closed" }, shown);
				// The level ended as the timeline did, and went on to the level selector.
				Assert.InRange(ended - played, 1.99f, 2.05f);
				Assert.Empty(errors.messages);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		// Part 005, the rule of the flashing-text game (the text shown after the countdown for the
		// player's reading time, then the question; each trial's result adapting the next showing) and of
		// the flashlight game (the light sweeping the wall text, then the question), through the game's
		// own components on the engine stand-in.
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

		// Part 005, the rule of the flow game (FlowGame, FlowTrialBehaviour, the worm it feeds) and of
		// the picture matching game (PictureMatchingGame, PictureMatchingItemBehaviour), through the
		// game's own components on the engine stand-in.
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
				LoadLevel(game, gameLevel);
				typeof(BaseTrialGame).GetField("highlightPool", member).SetValue(game, UnityEngine.Object.Instantiate(Resources.Load<GameObject>("highlight/HighlightPool")).GetComponent<HighlightPool>());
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
			string Burst() => Assert.Single(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name is "Bubbles(Clone)" or "Murk(Clone)").name;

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
			// A picked word far off that is gone before the worm gets there counts as eaten: the
			// worm digests and goes back to idle.
			(game, worm) = NewTrial(out items);
			items["kala"].transform.position = new Vector3(50f, 0f, 0f);
			Pick(game, items, "kala");
			Wait(0.05f);
			Assert.Equal(Worm.WormState.EATING, worm.State);
			UnityEngine.Object.Destroy(items["kala"]);
			Wait(1.5f);
			Assert.Equal(Worm.WormState.IDLE, worm.State);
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
			// word), the trial and item behaviours, the trial sound engine (the word's sound ships), the
			// game disabled as its loading leaves it; a wrong pick takes out only that cell, a right one
			// is shown.
			var level = new GameObject("PictureMatchingGame");
			level.SetActive(false);
			PictureMatchingGame game = level.AddComponent<PictureMatchingGameLoaded>();
			game.enabled = false;
			LoadLevel(game, gameLevel);
			typeof(BaseTrialGame).GetField("highlightPool", member).SetValue(game, UnityEngine.Object.Instantiate(Resources.Load<GameObject>("highlight/HighlightPool")).GetComponent<HighlightPool>());
			game.itemParticles = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ItemParticles")).GetComponent<ItemParticles>();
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
			typeof(BaseTrialGame).GetProperty("trialSoundEngine").SetValue(game, level.AddComponent<SoundEngine>());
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

		// Part 005, the rule of the frog game (FrogGame, FrogGameItemBehaviour), through the game's own
		// components on the engine stand-in.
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
			LoadLevel(game, gameLevel);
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

		// Part 005, the rule of the karaoke game (the sentence's words lit in time with its sound, then
		// the question) and of the dialogue game (the text shown, the other items its answers, tinted
		// when picked), through the game's own components on the engine stand-in.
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

		// Part 005, the rule of the colour memory task (MemoryTaskColours) and of
		// GarravoCustomClassicGame, through the game's own components on the engine stand-in.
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

		// Part 005, the picture location game (PictureLocationGame, PictureLocationGameItem) and the rule
		// of the microphone recorder game (MicrophoneRecorderGame), through the game's own components
		// on the engine stand-in.
		[Fact]
		public void PictureLocationGame_EachTrialsPictureIsDraggedOntoItsPlace_OneDroppedOnAnotherPlaceLocksThePicturesForTwoSeconds()
		{
			// The shipped level in its scene's plainest form: the level canvas filling the screen, with
			// the exit button, the grid of places (two rows of two: the three places and a filler), the
			// dragging layer and the instruction; the place and picture templates, the intro, the arrow
			// and the host avatar.
			Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<PictureLocationGame>(SceneName.TrialScene_PictureLocationGame, game =>
			{
				var screen = (RectTransform)new GameObject("LevelCanvas", typeof(Canvas)).transform;
				(screen.sizeDelta, screen.position) = (new Vector2(Screen.width, Screen.height), new Vector3(Screen.width / 2f, Screen.height / 2f));
				GameObject UI(string name, Transform parent, params System.Type[] components)
				{
					var o = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
					o.transform.SetParent(parent, false);
					return o;
				}
				game.levelCanvas = screen.GetComponent<Canvas>();
				UI("LevelExitButton", screen);
				UI("DraggingLayer", screen);
				game.contentGrid = (RectTransform)UI("Places", screen, typeof(PictureLocationContents)).transform;
				game.contentGrid.sizeDelta = new Vector2(800f, 600f);
				game.contentFitter = game.contentGrid.GetComponent<PictureLocationContents>();
				typeof(PictureLocationContents).GetField("grid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game.contentFitter, game.contentGrid.GetComponent<GridLayoutGroup>());
				game.trialInstructionBack = UI("InstructionBack", screen);
				game.trialInstruction = UI("Instruction", game.trialInstructionBack.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				game.intro = UI("Intro", screen);
				game.introText = UI("IntroText", game.intro.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				game.BackgroundElement = UI("Place", screen);
				UI("Picture", game.BackgroundElement.transform, typeof(Image));
				game.ItemElement = UI("Item", screen, typeof(Animator), typeof(PictureLocationGameItem));
				var item = game.ItemElement.GetComponent<PictureLocationGameItem>();
				(item.gameModule, item.itemImage, item.shadowImage) = (game, UI("Picture", item.transform, typeof(Image)).GetComponent<Image>(), UI("Shadow", item.transform, typeof(Image)).GetComponent<Image>());
				(game.tutorialArrow, game.SpeechBubble, game.blueCircle) = (new GameObject("Arrow"), new GameObject("SpeechBubble"), UI("BlueCircle", screen));
				game.hostAvatar = UI("Host", screen, typeof(AvatarExpressions));
				new GameObject("Body", typeof(Animator)).transform.SetParent(game.hostAvatar.transform, false);
				new GameObject("HeadModel", typeof(SkinnedMeshRenderer)).transform.SetParent(game.hostAvatar.transform, false);
				var eyes = new GameObject("Eyes");
				eyes.SetActive(false);
				game.eyes = eyes.AddComponent<QuateVia.avatar.EyeFollower>();
			}), "", null);
			GameLevel level = GameLevels.Instance.GetLevel("Practice:picture location");

			// Continue once the intro shows; then each trial's picture, shown with its own picture, is
			// dragged onto its place, the first one first clicked up and put down on another place.
			var instructions = new List<string>();
			float? lockedSince = null, lockedFor = null;
			LevelResult? result = Part005IngameTests.PlayLevel<PictureLocationGame>(level, SceneName.TrialScene_PictureLocationGame, game =>
			{
				// The press of a frame before is let go: the picked-up picture drops where the mouse is.
				if (Input.GetMouseButton(0))
				{
					Input.SetMouseButton(0, false);
					return null;
				}
				List<string> targets = game.activeTrial.Items.Where(i => i.isTarget).Select(i => i.name).ToList();
				PictureLocationGameItem picture = UnityEngine.Object.FindObjectsOfType<PictureLocationGameItem>().Single(p => targets.Contains(p.itemModel.name));
				PictureLocationGame.PictureLocationGameBackground place = game.backs.Single(b => targets.Contains(b.model.name));
				if (!picture.movable)
				{
					lockedSince ??= Time.time;
					return null;
				}
				var pointer = new PointerEventData(EventSystem.current);
				Input.mousePosition = picture.transform.position;
				picture.OnPointerDown(pointer);
				if (lockedSince == null)
				{
					picture.OnPointerUp(pointer);
					picture.OnPointerClick(pointer);
					Input.mousePosition = game.backs.First(b => b != place && b != picture.slot).o.transform.position;
					Input.SetMouseButton(0, true);
					return null;
				}
				lockedFor ??= Time.time - lockedSince;
				Assert.Equal(picture.itemModel.name, picture.itemImage.sprite.name);
				instructions.Add(game.trialInstruction.text);
				((IBeginDragHandler)picture).OnBeginDrag(pointer);
				pointer.dragging = true;
				Input.mousePosition = place.o.transform.position;
				((IDragHandler)picture).OnDrag(pointer);
				((IEndDragHandler)picture).OnEndDrag(pointer);
				return null;
			}, () =>
			{
				var game = UnityEngine.Object.FindObjectOfType<PictureLocationGame>();
				if (game != null && game.intro.activeSelf && game.introText.text.Length > 0)
					game.ContinueClicked();
			});

			// Two trials, each the easy hint of a place for the picture; the wrong drop locked the
			// pictures for two seconds and made its trial wrong.
			Assert.Equal(2, instructions.Count);
			Assert.All(instructions, i => Assert.StartsWith("Vie k", i));
			Assert.InRange(lockedFor.Value, 1.9f, 2.1f);
			ProtoPlayedLevelResult played = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, true);
			Assert.Equal(1, played.correct);
			Assert.Equal(1, played.wrong);

			// Started again, past its first play, the intro shows the shipped START's one line.
			Assert.Equal(1f, PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.PictureLocationGameIndex, 0f));
			Assert.True(GameHandler.Instance.StartLevel(level));
			PictureLocationGame again = null;
			for (int frame = 0; frame < 600 && (again == null || again.introText.text.Length == 0); frame++)
			{
				EngineLoop.Step();
				again = UnityEngine.Object.FindObjectOfType<PictureLocationGame>();
			}
			Assert.Equal("Vie eläimet paikoilleen.", again.introText.text);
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

		// Part 005, the rule of the rocket game (the boost a first-try answer pumps in, draining while a
		// trial runs) and of the shooting range game (the throw at a clicked item), through the game's
		// own components on the engine stand-in.
		// The running game, whose state the trial games' Update and the UI fades read.
		private sealed class GameHost : Game
		{
			public override void ActivateModule(SceneName moduleType, bool force = false) { }
			void Awake() { _instance = this; }
		}

		[Fact]
		public void RocketGame_AFirstTryAnswerStopsTheDrainAndPumpsInAFifth_UpToTwoBars_OtherAnswersLeaveItDraining()
		{
			EngineLoop.Reset();
			new GameObject("Game").AddComponent<GameHost>();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The game with its two boost bars and their patterns, kept inactive, its level marked as
			// ending so that only the game's own frame work runs, the pump animation left out; the
			// boost as Start sets it, a fifth a right answer and 0.3 to begin with, and a drain rate
			// (Start's comes from the trials left) of 0.1 a second.
			var level = new GameObject("RocketGame");
			level.SetActive(false);
			RocketGame game = level.AddComponent<RocketGame>();
			FieldInfo levelState = typeof(BaseTrialGame).GetField("_levelState", member);
			levelState.SetValue(game, Enum.Parse(levelState.FieldType, "Ending"));
			typeof(RocketGame).GetField("isPumping", member).SetValue(game, false);
			Image main = level.AddComponent<Image>(), extra = new GameObject("Extra").AddComponent<Image>();
			typeof(RocketGame).GetField("boostMeterFill", member).SetValue(game, main);
			typeof(RocketGame).GetField("boostMeterFillExtra", member).SetValue(game, extra);
			foreach (string pattern in new[] { "fillPattern", "fillPattern2", "fillPatternExtra", "fillPatternExtra2" })
				typeof(RocketGame).GetField(pattern, member).SetValue(game, new GameObject(pattern).AddComponent<RawImage>());
			typeof(RocketGame).GetField("boostPerCorrectAnswer", member).SetValue(game, 0.2f);
			typeof(RocketGame).GetField("boostDecaySpeed", member).SetValue(game, 0.1f);
			game.SetBoostValue(0.3f);
			void Seconds(float seconds)
			{
				for (int frame = 0; frame < Mathf.RoundToInt(seconds / EngineLoop.FrameTime); frame++)
				{
					EngineLoop.Step();
					Call(game, "Update");
				}
			}
			float Boost() => (float)typeof(RocketGame).GetField("boostAmount", member).GetValue(game);
			void TrialEnds(TrialResult result)
			{
				game.trialResult = result;
				Call(game, "OnTrialEnding");
			}

			// While a trial is active the boost drains.
			Call(game, "OnTrialActive");
			Seconds(0.5f);
			Assert.Equal(0.25f, Boost(), 4);
			// A wrong trial adds nothing and the drain goes on.
			TrialEnds(TrialResult.Wrong);
			Seconds(0.5f);
			Assert.Equal(0.2f, Boost(), 4);
			// Right on the first try: a fifth more, and the drain stops until the next trial.
			TrialEnds(TrialResult.CorrectOnFirst);
			Seconds(0.5f);
			Assert.Equal(0.4f, Boost(), 4);
			Assert.Equal(0.4f, main.fillAmount, 4);
			Assert.Equal(0f, extra.fillAmount);
			// Above one bar the extra bar fills; the boost stops at two full bars.
			game.SetBoostValue(1.9f);
			TrialEnds(TrialResult.CorrectOnFirst);
			Seconds(0.1f);
			Assert.Equal(2f, Boost(), 4);
			Assert.Equal(1f, main.fillAmount);
			Assert.Equal(1f, extra.fillAmount);
			// The next trial drains it again, down to nothing and no further.
			Call(game, "OnTrialActive");
			game.SetBoostValue(0.05f);
			Seconds(1f);
			Assert.Equal(0f, Boost());
		}
		// The game with no level to set up on waking: only its own throw and fade rules run.
		private sealed class ShootingRangeGameWithoutLevel : ShootingRangeGame
		{
			protected override void Awake() { }
		}

		[Fact]
		public void ShootingRange_TheThrowAtAClickedWordMissesADistractor_ThenItsPlateTurnsAwayBeforeTheNextTrial_ATargetIsHit()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The avatar, kept inactive, with its hand, animator and pool of balls, each ball's model
			// with its collider.
			var avatarObject = new GameObject("Avatar");
			avatarObject.SetActive(false);
			PlayerAvatar avatar = avatarObject.AddComponent<PlayerAvatar>();
			typeof(BaseAvatar).GetField("rightHandBone", member).SetValue(avatar, new GameObject("Hand"));
			ShootingAvatar thrower = avatarObject.AddComponent<ShootingAvatar>();
			typeof(ShootingAvatar).GetField("avatar", member).SetValue(thrower, avatar);
			typeof(ShootingAvatar).GetField("animator", member).SetValue(thrower, avatarObject.AddComponent<Animator>());
			var ball = new GameObject("Ball");
			ball.SetActive(false);
			ball.AddComponent<Rigidbody>();
			ball.AddComponent<ThrownObject>().hitParticles = new GameObject("Sparks");
			new GameObject("Model", typeof(SphereCollider), typeof(MeshRenderer)).transform.SetParent(ball.transform);
			thrower.throwedItemPrefab = ball;
			ObjectPool.CreatePool(ball, 4);
			// The game, disabled so that no level starts, its item factory and behaviours kept
			// inactive; the level gives wrong-answer feedback.
			var items = new GameObject("Items");
			items.SetActive(false);
			var level = new GameObject("ShootingRangeGame");
			level.SetActive(false);
			ShootingRangeGame game = level.AddComponent<ShootingRangeGameWithoutLevel>();
			game.enabled = false;
			game.shootingAvatar = thrower;
			game.trialItemFactory = items.AddComponent<ShootingRangeItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			ShootingRangeItemBehaviour clicks = items.AddComponent<ShootingRangeItemBehaviour>();
			BaseTrialBehaviour trials = items.AddComponent<BaseTrialBehaviour>();
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.DisableAnswer, correct = TrialCorrectFeedback.None });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, clicks);
			level.SetActive(true);
			// Two words on plates turned into view.
			ShootingTrialObject Plate(string word, bool target)
			{
				var plateObject = new GameObject(word);
				plateObject.SetActive(false);
				RotatingItem rotating = plateObject.AddComponent<RotatingItem>();
				rotating.plate = new GameObject("Plate", typeof(Rigidbody));
				rotating.plate.transform.SetParent(plateObject.transform);
				new GameObject("Target", typeof(WispTarget)).transform.SetParent(plateObject.transform);
				ShootingTrialObject trialObject = rotating.trialObject = plateObject.AddComponent<ShootingTrialObject>();
				trialObject.rotatingItem = rotating;
				trialObject.Item = new TrialItem(word, word) { isTarget = target };
				game.trialItemFactory.SetTrialItemParent(plateObject.transform, true, true);
				plateObject.SetActive(true);
				plateObject.transform.rotation = Quaternion.identity;
				return trialObject;
			}
			ShootingTrialObject talo = Plate("talo", true), auto = Plate("auto", false);
			PropertyInfo levelAnimPlaying = typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member);
			void Seconds(float seconds)
			{
				for (int frame = 0; frame < Mathf.RoundToInt(seconds / EngineLoop.FrameTime); frame++)
					EngineLoop.Step();
			}
			// A click on a word: the game fades the clicked item, throwing a ball at it first.
			ThrownObject Click(ShootingTrialObject plate)
			{
				List<GameObject> before = ball.GetSpawned();
				typeof(ShootingRangeItemBehaviour).GetProperty("LastClickedTrialObject").SetValue(clicks, plate);
				Call(game, "FadeAndResetTrialItem", plate.gameObject, false, 0.6f, 0f);
				typeof(ShootingRangeItemBehaviour).GetProperty("LastClickedTrialObject").SetValue(clicks, null);
				Seconds(0.3f);
				return ball.GetSpawned().Except(before).Single().GetComponent<ThrownObject>();
			}

			// The ball thrown at the distractor is let go unable to hit.
			levelAnimPlaying.SetValue(game, true);
			ThrownObject miss = Click(auto);
			Assert.False(miss.expectingHit);
			Assert.False(miss.transform.Find("Model").GetComponent<Collider>().enabled);
			// No new trial while the throw and the plate's turn last.
			var refused = Assert.Throws<TargetInvocationException>(() => Call(game, "GenerateTrial"));
			Assert.IsType<InvalidOperationException>(refused.InnerException);
			// Then the plate turns away and goes back to the pool, and the level goes on.
			Seconds(1.5f);
			Assert.Equal(RotatingItem.RotationPosition.HIDDEN, auto.rotatingItem.CurrentRotation);
			Assert.Equal(((ItemFactory)game.trialItemFactory).ItemsPoolHolder, auto.transform.parent);
			Assert.Equal(new BaseTrialObject[] { talo }, game.trialItemFactory.activeTrialObjects);
			Assert.False((bool)levelAnimPlaying.GetValue(game));
			// The ball thrown at the target is let go to hit it.
			ThrownObject hit = Click(talo);
			Assert.True(hit.expectingHit);
			Assert.True(hit.transform.Find("Model").GetComponent<Collider>().enabled);
		}

		[Fact]
		public void ShootingRange_APlateTiltedByAHit_IsLevelledAsItTurnsIntoView()
		{
			EngineLoop.Reset();
			var plateObject = new GameObject("talo");
			plateObject.SetActive(false);
			RotatingItem rotating = plateObject.AddComponent<RotatingItem>();
			rotating.plate = new GameObject("Plate", typeof(Rigidbody));
			rotating.plate.transform.SetParent(plateObject.transform);
			plateObject.SetActive(true);
			rotating.plate.transform.localRotation = Quaternion.Euler(0f, 0f, 30f);

			rotating.Rotate(RotatingItem.RotationPosition.VISIBLE);
			for (int frame = 0; frame < 60; frame++)
				EngineLoop.Step();
			Assert.Equal(RotatingItem.RotationPosition.VISIBLE, rotating.CurrentRotation);
			Assert.True(Quaternion.Angle(rotating.plate.transform.localRotation, Quaternion.identity) < 0.01f);
		}

		// Part 005, the rule of the story game (StoryGame: the words read in turn, each lit while its
		// sound and pause last, taps and skip only after the whole pass) and of the phonology task
		// (PhonologyTaskUI: in the odd-one-out task a picked word is only the choice, the done button
		// answers with it), through the game's own components on the engine stand-in.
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

		// Part 005, the rule of the temple game (ingame/TempleGame) and of the pirate game (PirateGame),
		// through the game's own components on the engine stand-in.
		// The temple game without the level start of its Awake, and disabled, so that Start and
		// Update never run while its coroutines (the answer animations) do.
		private sealed class TempleGameAtRest : TempleGame
		{
			protected override void Awake() => enabled = false;
		}

		// The player's avatar without its model: only its eyes are turned.
		private sealed class TempleGamePlayer : PlayerAvatar
		{
			protected override void Awake() { }
		}

		[Fact]
		public void TempleGame_ARightSymbolTakesThePlayerToItsTile_JumpingBeyondADiagonalStep_AWrongOnesTileFalls()
		{
			EngineLoop.Reset();
			// The wait after a wrong answer is a game setting.
			if (GameSettings.generalSettings == null)
				GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT);
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			var level = new GameObject("TempleGame");
			level.SetActive(false);
			TempleGame game = level.AddComponent<TempleGameAtRest>();
			void Set(string field, object value) => typeof(TempleGame).GetField(field, member).SetValue(game, value);
			int Get(string field) => (int)typeof(TempleGame).GetField(field, member).GetValue(game);
			// A floor of 5 x 5 tiles built by the game itself; the player on the middle one.
			var tilePrefab = new GameObject("Tile");
			tilePrefab.SetActive(false);
			Transform mesh = new GameObject("Mesh", typeof(MeshRenderer)).transform;
			mesh.SetParent(tilePrefab.transform, false);
			tilePrefab.AddComponent<TempleTile>().tileMesh = mesh;
			Set("tilePrefabs", new[] { tilePrefab });
			Set("tileHolder", new GameObject("Tiles").transform);
			Set("mapSizeInTiles", 5);
			typeof(TempleGame).GetMethod("GenerateTileMap", member).Invoke(game, null);
			var tiles = (List<TempleTile>)typeof(TempleGame).GetField("tiles", member).GetValue(game);
			Set("currentPlayerX", 2); Set("currentPlayerY", 2); Set("lastPlayerX", 2); Set("lastPlayerY", 2);
			Set("newGoalTimer", 9);
			Set("unusableTilesSpread", AnimationCurve.Constant(0f, 1f, 0f));
			Set("playerJumpCurve", AnimationCurve.Linear(0f, 0f, 1f, 0f));
			Transform wrapper = new GameObject("PlayerWrapper").transform;
			wrapper.position = tiles[12].OriginalPos;
			Set("playerWrapper", wrapper);
			var adjusterObject = new GameObject("Avatar");
			adjusterObject.SetActive(false);
			AvatarAnimationAdjuster adjuster = adjusterObject.AddComponent<AvatarAnimationAdjuster>();
			adjuster.facingTarget = new GameObject("Facing").transform;
			Set("avatarAdjuster", adjuster);
			Animator animator = adjusterObject.AddComponent<Animator>();
			Set("avatarAnimator", animator);
			Light light = new GameObject("Light").AddComponent<Light>();
			Set("dynamicLight", light);
			var player = new GameObject("Player");
			player.SetActive(false);
			player.AddComponent<TempleGamePlayer>().enabled = false;
			player.AddComponent<EyeFollower>().enabled = false;
			player.SetActive(true);
			typeof(BaseTrialGame).GetField("currentPlayerAvatar", member).SetValue(game, player.GetComponent<PlayerAvatar>());
			typeof(BaseTrialGame).GetField("lookedForPlayer", member).SetValue(game, true);
			var trialsObject = new GameObject("Trials");
			trialsObject.SetActive(false);
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trialsObject.AddComponent<BaseTrialBehaviour>());
			level.SetActive(true);
			bool LevelAnim() => (bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game);
			void Steps(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));
			int jump = Animator.StringToHash("JumpTrigger");

			// A right symbol a diagonal step away: the light flashes green, the player walks there.
			game.PlayCorrectAnswerAnim(null, tiles[18].transform.position);
			Assert.True(LevelAnim());
			Assert.Equal(Color.green, light.color);
			Steps(0.9f);
			Assert.Equal((3, 3, 2, 2), (Get("currentPlayerX"), Get("currentPlayerY"), Get("lastPlayerX"), Get("lastPlayerY")));
			Assert.Equal(new Vector3(1f, wrapper.position.y, 1f), adjuster.targetPosition);
			Assert.False(animator.GetBool(jump));
			Steps(2.5f);
			Assert.False(LevelAnim());
			// Two tiles sideways: the player jumps, the wrapper carried onto the tile.
			game.PlayCorrectAnswerAnim(null, tiles[16].transform.position);
			Steps(0.9f);
			Assert.True(animator.GetBool(jump));
			Assert.False(adjuster.enabled);
			Steps(1.1f);
			Assert.Equal(new Vector3(-1f, tiles[12].OriginalPos.y, 1f), wrapper.position);
			Assert.True(adjuster.enabled);
			Steps(1.5f);
			Assert.False(LevelAnim());
			Assert.Equal((1, 3, 3, 3), (Get("currentPlayerX"), Get("currentPlayerY"), Get("lastPlayerX"), Get("lastPlayerY")));

			// A wrong symbol: a red flash, the avatar steps toward it, its tile falls and the avatar
			// backs to its own tile, the trial waiting on it.
			TempleTile wrongTile = tiles[12];
			game.PlayWrongAnswerAnim(null, wrongTile.transform.position, wrongTile);
			Assert.True(game.trialBehaviour.trialAnimPlaying);
			Assert.Equal(Color.red, light.color);
			Steps(0.6f);
			Assert.Equal(new Vector3(0f, wrapper.position.y, 0f), adjuster.targetPosition);
			Steps(0.3f);
			Assert.False(wrongTile.Usable);
			Assert.True(wrongTile.TargetY <= wrongTile.TileHeight - 3f);
			Assert.Equal(new Vector3(-1f, wrapper.position.y, 1f), adjuster.targetPosition);
			Assert.Equal((1, 3), (Get("currentPlayerX"), Get("currentPlayerY")));
			Steps(GameSettings.generalSettings.defaultWaitAfterWrong + 1.1f);
			Assert.False(game.trialBehaviour.trialAnimPlaying);
		}

		// The pirate game without the level start of its Awake, and disabled, so that Start and
		// Update never run while its coroutines (the cinematics) do.
		private sealed class PirateGameAtRest : PirateGame
		{
			protected override void Awake() => enabled = false;
		}

		[Fact]
		public void PirateGame_ARightBalloonIsShotDown_AtAWrongOneTheCannonMisfiresAndTheBalloonShootsBack()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			Transform Part(Transform parent, string name, params System.Type[] components)
			{
				var part = new GameObject(name, components);
				part.transform.SetParent(parent, false);
				return part.transform;
			}
			var level = new GameObject("PirateGame");
			level.SetActive(false);
			PirateGame game = level.AddComponent<PirateGameAtRest>();
			game.activeTrial = new Trial();
			var parts = new GameObject("Parts");
			parts.SetActive(false);
			BaseTrialBehaviour trials = parts.AddComponent<BaseTrialBehaviour>();
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.DisableAnswer });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			game.trialItemFactory = parts.AddComponent<PirateGameItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			PirateGameItemBehaviour items = parts.AddComponent<PirateGameItemBehaviour>();
			typeof(BaseBehaviour).GetField("baseModule", member).SetValue(items, game);
			typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, items);

			// The cannon with its carriage, tube, wheels and effects, its rope in the avatar's hand,
			// shooting cannonballs that land in half a second.
			var cannonObject = new GameObject("Cannon", typeof(Animation));
			cannonObject.SetActive(false);
			Transform cannonParts = cannonObject.transform;
			Transform tube = Part(Part(cannonParts, "Carriage"), "Cannon Tube");
			foreach (string effect in new[] { "Smoke Ring Effect", "Fire Effect" })
				Part(tube, effect, typeof(ParticleSystem));
			foreach (string effect in new[] { "Drag Effect Right Wheel", "Drag Effect Left Wheel", "Dust Puff Effect", "Fail Effect" })
				Part(cannonParts, effect, typeof(ParticleSystem));
			Part(Part(cannonParts, "Drag Effect Tail", typeof(ParticleSystem)), "Drag Dust Cloud", typeof(ParticleSystem));
			Part(cannonParts, "Right Wheel");
			Part(cannonParts, "Left Wheel");
			Shooter gun = Part(cannonParts, "Gun", typeof(Shooter)).GetComponent<Shooter>();
			gun.projectile = new GameObject("Cannonball", typeof(ExplodingProjectile));
			typeof(Shooter).GetField("projectileFlightDuration", member).SetValue(gun, 0.5f);
			game.cannon = cannonObject.AddComponent<Cannon>();
			game.cannon.firingFailParticleEffect = cannonParts.Find("Fail Effect").GetComponent<ParticleSystem>();
			game.cannon.rope = parts.AddComponent<CannonFiringRope>();
			Animator avatar = parts.AddComponent<Animator>();
			typeof(CannonFiringRope).GetField("avatarAnimator", member).SetValue(game.cannon.rope, avatar);
			cannonObject.SetActive(true);

			// A balloon up in the sky with its word, the part that explodes, and a bow that shoots
			// arrows back at the cannon.
			var arrow = new GameObject("Arrow", typeof(Animation));
			Part(arrow.transform, "Fire Effect", typeof(ParticleSystem));
			arrow.AddComponent<Arrow>();
			HotAirBalloon Balloon(float x, bool target)
			{
				var balloonObject = new GameObject("HotAirBalloon", typeof(BoxCollider));
				balloonObject.SetActive(false);
				balloonObject.transform.position = new Vector3(x, 10f, 20f);
				Part(balloonObject.transform, "Text", typeof(TMPro.TextMeshPro));
				BalloonExploder exploder = Part(balloonObject.transform, "Balloon", typeof(MeshRenderer), typeof(BalloonExploder)).GetComponent<BalloonExploder>();
				exploder.balloonRenderer = exploder.GetComponent<MeshRenderer>();
				exploder.explosionEffectPrefab = new GameObject("Explosion").AddComponent<ParticleSystem>();
				Shooter bow = Part(balloonObject.transform, "Bow", typeof(Shooter)).GetComponent<Shooter>();
				bow.projectile = arrow;
				bow.targetAreas = new[] { new Shooter.ShootingArea(Vector3.zero, 0f, 0f) };
				HotAirBalloon balloon = balloonObject.AddComponent<HotAirBalloon>();
				balloon.exploder = exploder;
				balloonObject.AddComponent<PirateTrialObject>();
				balloonObject.SetActive(true);
				balloon.Item = new TrialItem("kala", "kala") { isTarget = target };
				game.trialItemFactory.activeTrialObjects.Add(balloonObject.GetComponent<TrialObject>());
				return balloon;
			}
			HotAirBalloon right = Balloon(-3f, true), wrong = Balloon(3f, false);
			level.SetActive(true);
			bool LevelAnim() => (bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game);
			void Click(HotAirBalloon balloon, bool correct) => typeof(PirateGame).GetMethod("HandleBalloonClicked", member).Invoke(game, new object[] { balloon, correct });
			void Steps(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));

			// A wrong balloon in the running trial: the avatar pulls the rope but the cannon
			// misfires; after the taunt an arrow flies from the balloon to the cannon.
			void TrialState(BaseTrialBehaviour.TrialState state) => typeof(BaseTrialBehaviour).GetField("_trialState", member).SetValue(trials, state);
			TrialState(BaseTrialBehaviour.TrialState.Active);
			Click(wrong, false);
			Assert.True(LevelAnim());
			Steps(0.9f);
			Assert.True(avatar.GetBool(Animator.StringToHash("Fire")));
			Assert.True(game.cannon.firingFailParticleEffect.isPlaying);
			Steps(1.2f);
			Assert.False(LevelAnim());
			Arrow shot = Assert.Single(UnityEngine.Object.FindObjectsOfType<Arrow>(), a => a.IsFlying);
			Steps(3.2f);
			Assert.False(shot.IsFlying);
			Assert.Equal(Vector3.zero, shot.transform.position);
			Assert.False(wrong.isHit);
			Assert.Contains(wrong.GetComponent<TrialObject>(), game.trialItemFactory.activeTrialObjects);

			// Had the level ended on that wrong answer (no more right answers than wrong), its losing
			// scene: the balloon shoots again, the barrel nearest where the arrow lands burns its fuse,
			// the rope comes off the avatar and the avatar loses.
			Barrel Barrel(float x)
			{
				var barrelObject = new GameObject("Barrel", typeof(Animation));
				barrelObject.SetActive(false);
				barrelObject.transform.position = new Vector3(x, 0f, 0f);
				Part(barrelObject.transform, "Spark Effect", typeof(ParticleSystem));
				barrelObject.GetComponent<Animation>().clip = new AnimationClip { length = 1f };
				Barrel barrel = barrelObject.AddComponent<Barrel>();
				barrelObject.SetActive(true);
				return barrel;
			}
			Barrel near = Barrel(1f), far = Barrel(6f);
			typeof(CannonFiringRope).GetField("ropeJointToAvatar", member).SetValue(game.cannon.rope, parts.AddComponent<FixedJoint>());
			Animator loser = new GameObject("Avatar", typeof(Animator)).GetComponent<Animator>();
			(game.rope, game.avatar, game.pirateCaptain) = (game.cannon.rope, loser.transform, new GameObject("Pirate Captain", typeof(HotAirBalloon)).GetComponent<HotAirBalloon>());
			game.fuseBurningSound = AudioClip.Create("Fuse", 44100, 1, 44100, false);
			game.StartCoroutine((System.Collections.IEnumerator)Call(game, "PlayEndingAnimationRoutine"));
			Steps(2.2f);
			Assert.True(LevelAnim());
			Assert.True(near.sparkEffect.isPlaying && near.GetComponent<Animation>().isPlaying);
			Assert.False(far.sparkEffect.isPlaying);
			Steps(1f);
			Assert.False(near.sparkEffect.isPlaying);
			Assert.Null(game.cannon.rope.GetComponent<Joint>());
			Steps(3f);
			Assert.True(loser.GetBool(Animator.StringToHash("Lose")));
			Assert.False(LevelAnim());

			// The right balloon, which ended the trial: the other balloons leave it at once, the
			// cannon fires and its ball brings the balloon down.
			TrialState(BaseTrialBehaviour.TrialState.Ending);
			Click(right, true);
			Assert.True(LevelAnim());
			Assert.DoesNotContain(wrong.GetComponent<TrialObject>(), game.trialItemFactory.activeTrialObjects);
			Steps(1.5f);
			Assert.True(tube.Find("Fire Effect").GetComponent<ParticleSystem>().isPlaying);
			Assert.True(right.isHit);
			Steps(0.3f);
			Assert.False(LevelAnim());
			Assert.True(right.transform.position.y < 0f);
		}
	}
}
