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

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public partial class Part005MiniGameTests
	{
		// The game's own Resources folder, as the ingame tests set it.
		static Part005MiniGameTests() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Part005IngameTests).TypeHandle);

		private static object Call(object target, string method, params object[] args) =>
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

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
		private static Action StartTrialsWithoutBackground<T>() where T : BaseTrialGame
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
	}
}
