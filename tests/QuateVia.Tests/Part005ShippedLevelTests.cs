// Part 005, the shipped levels (005_QuateVia/Resources/levels) that the edition's selector starts:
// each started through GameHandler as the selector starts it, in its trial scene in the plainest
// form, and played to its end on the shipped content, sounds and pictures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuateVia.adaptation;
using QuateVia.adventuremap.conversation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.demo;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.karaoke;
using QuateVia.ingame.laddergame;
using QuateVia.ingame.soundassembly;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005ShippedLevelTests
	{
		private static void Set(object target, string field, object value) => Part005PlayersTests.SetField(target, field, value);

		private static GameObject Child(string name, GameObject parent, params Type[] components)
		{
			var child = new GameObject(name, components);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		// Boots the game with T's trial scene (set up as given), plays the shipped level (or the one
		// levelText gives) from GameHandler.StartLevel to its end (Part005IngameTests.PlayLevel) and
		// gives its result; no exception may be logged meanwhile. heard collects the clips played, by
		// resource path; a screen queued after the level (speed feedback, learned letters) is left
		// as the player leaves it and noted in screens.
		private static LevelResult? PlayShipped<T>(string levelName, SceneName scene, Action<T> setup, Func<T, BaseTrialObject> answer,
			Action everyFrame = null, ISet<string> heard = null, ISet<string> screens = null, string levelText = null) where T : BaseTrialGame
		{
			GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene(scene, setup), levelText ?? "", levelText == null ? null : levelName) ?? GameLevels.Instance.GetLevel(levelName);
			using var exceptions = new LoggedMessages(LogType.Exception);
			try
			{
				return Part005IngameTests.PlayLevel(level, scene, answer, () =>
				{
					foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null))
						heard?.Add(Path.ChangeExtension(source.clip.name, null));
					string active = SceneManager.GetActiveScene().name;
					if (active == SceneName.SpeedRewardScreen.ToString() || active == SceneName.LearnedLettersScreen.ToString())
					{
						screens?.Add(active);
						GameHandler.Instance.StartNextModule();
					}
					everyFrame?.Invoke();
				});
			}
			finally
			{
				Assert.Empty(exceptions.messages);
			}
		}

		// Answers a distractor first, then the targets, among the items the player can click.
		private static Func<BaseTrialGame, BaseTrialObject> OneWrongFirst(Action beforeClick = null)
		{
			bool wrong = false;
			return game =>
			{
				BaseTrialObject pick = game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o.Item != null && o.Item.canClick && o.gameObject.IsClickable() && o.Item.isTarget == wrong);
				wrong |= pick != null;
				if (pick != null)
					beforeClick?.Invoke();
				return pick;
			};
		}

		// The player's avatar as a scene holds it: tagged Player, with its expressions; children as given.
		private static GameObject PlayerAvatarObject(Action<GameObject> children = null)
		{
			var avatar = new GameObject("Avatar") { tag = "Player" };
			avatar.SetActive(false);
			avatar.AddComponent<PlayerAvatar>().itemsToWear = new List<GameObject>();
			avatar.AddComponent<AvatarExpressions>();
			children?.Invoke(avatar);
			avatar.SetActive(true);
			return avatar;
		}

		// A UI answer button of the scenes whose factory makes buttons: its text, its button.
		private static T AnswerButton<T>() where T : UITrialObject
		{
			var answer = new GameObject("Answer", typeof(RectTransform), typeof(CanvasGroup));
			answer.SetActive(false);
			T button = answer.AddComponent<T>();
			button.selectable = answer.AddComponent<Button>();
			button.text = Child("Text", answer, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
			return button;
		}

		private static void UIFactory(BaseTrialGame game, UITrialObject answer)
		{
			UIItemFactory factory = game.gameObject.AddComponent<UIItemFactory>();
			Part005IngameTests.SetItemPrefab(factory, answer);
			Set(factory, "itemsGroup", new GameObject("Answers", typeof(RectTransform)).AddComponent<CanvasGroup>());
		}

		private static QuateVia.Protobuf.Player.ProtoPlayedLevelResult Played(string levelName) => PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(levelName, true);

		[Fact]
		public void LadderLevel_EachFloorLeavesALadderForADistractor_OneWrongAnswerThenItPlaysToItsEnd()
		{
			// The scene: the tower's pieces, the floor, the ghost with its eyes and the bell.
			LevelResult? result = PlayShipped<LadderGame>("Practice:ladder", SceneName.TrialScene_Ladder, game =>
			{
				Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
				GameObject Piece(string name) => Child(name, game.gameObject, typeof(SpriteRenderer), typeof(GameObjectResolutionChangeListener));
				game.trialResources = game.gameObject.AddComponent<TrialResources>();
				game.trialResources.floorResources = new FloorResources { ladderResource = Piece("Ladder"), floorResource = Piece("Floor"), wallLeftResource = Piece("WallLeft"),
					wallRightResource = Piece("WallRight"), wallTopLeftResource = Piece("WallTopLeft"), wallTopRightResource = Piece("WallTopRight") };
				game.floorPrefab = Child("FloorPrefab", game.gameObject, typeof(Floor));
				game.bellPrefab = Child("Bell", game.gameObject, typeof(SpriteRenderer));
				game.ghost = new GameObject("Ghost").AddComponent<Ghost>();
				game.ghost.game = game;
				game.ghost.eyes = Child("Eyes", game.ghost.gameObject).AddComponent<GhostEyes>();
				game.ghost.eyes.gameObject.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
			}, OneWrongFirst());

			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(1, Played("Practice:ladder").wrong);
		}

		[Fact]
		public void BalloonLevel_ItsBalloonsFillTheirRows_OneWrongAnswerThenItPlaysToItsEnd()
		{
			// The scene: the player's avatar hanging from its hinge, the ground, the bird and the balloon.
			LevelResult? result = PlayShipped<BalloonGame>("Practice:balloon", SceneName.TrialScene_Balloon, game =>
			{
				Sprite blank = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
				Camera.main.transform.position = new Vector3(0f, 0f, -10f);
				Set(game, "sceneCam", Camera.main);
				game.gameObject.AddComponent<BalloonGameItemBehaviour>();
				game.gameObject.AddComponent<BalloonGameTrialBehaviour>();
				game.characterHanger = PlayerAvatarObject(avatar => game.characterAnchor = Child("Anchor", avatar, typeof(CharacterHangerHinge)));
				game.groundLevelTarget = new GameObject("Ground") { transform = { position = new Vector3(0f, -3f, 0f) } };
				game.explosionPrefab = new GameObject("Explosion");
				var bird = new GameObject("Bird", typeof(Interpolation));
				bird.SetActive(false);
				Child("Sprite", bird, typeof(SpriteRenderer));
				game.aidingBird = bird.AddComponent<BirdScript>();
				game.aidingBird.face = Child("Face", bird);
				game.aidingBird.birdAnimation = new[] { blank };
				game.aidingBird.chirps = new[] { AudioClip.Create("chirp", 44100, 1, 44100, false) };
				bird.SetActive(true);
				var balloon = new GameObject("Balloon", typeof(Rigidbody2D), typeof(CircleCollider2D)) { tag = "TAG_INGAME" };
				balloon.SetActive(false);
				Balloon look = balloon.AddComponent<Balloon>();
				look.hilighter = Child("Sprite", balloon, typeof(SpriteRenderer)).AddComponent<SpriteColorHighlighter>();
				look.stubColor = Child("Stub", balloon, typeof(SpriteRenderer)).AddComponent<SpriteColorHighlighter>();
				BalloonTrialObject trialObject = balloon.AddComponent<BalloonTrialObject>();
				trialObject.text = Child("Text", balloon).AddComponent<TextMeshPro>();
				Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), trialObject);
			}, OneWrongFirst(), Part005MiniGameTests.StartTrialsWithoutBackground<BalloonGame>());

			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(1, Played("Practice:balloon").wrong);
		}

		[Fact]
		public void SoundAssemblyLevel_TheTargetsSoundPlays_OneWrongAnswerThenItPlaysToItsEnd()
		{
			// The scene: the speaker and the answer panel with its layout, the factory making buttons.
			var heard = new HashSet<string>();
			Func<BaseTrialGame, BaseTrialObject> pick = OneWrongFirst();
			LevelResult? result = PlayShipped<SoundAssemblyGame>("Practice:sound assembly", SceneName.TrialSceneSoundAssemblyGame, game =>
			{
				UIFactory(game, AnswerButton<UITrialObject>());
				var panel = new GameObject("AnswerPanel", typeof(RectTransform));
				Child("Layout", panel, typeof(RectTransform), typeof(HorizontalLayoutGroup));
				Set(game, "answerPanel", panel.transform);
				Set(game, "speakerPanel", new GameObject("Speaker"));
				Set(game, "speakerAnim", game.gameObject.AddComponent<Animator>());
			}, game =>
			{
				pick(game)?.GetComponent<Button>().onClick.Invoke();
				return null;
			}, Part005MiniGameTests.StartTrialsWithoutBackground<SoundAssemblyGame>(), heard);

			// The target's sound, ka-la, played as a whole word (the player's first phase).
			Assert.Contains("sound/kirjainaanet/kala", heard);
			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(1, Played("Practice:sound assembly").wrong);
		}

		[Fact]
		public void KaraokeLevel_TheSentenceShowsWhileItsSoundPlays_ThenTheQuestionsWrongAnswerEndsTheLevel()
		{
			// The scene: the sentence's panel and text, the dialog with the question, the factory
			// making numbered answer buttons.
			var heard = new HashSet<string>();
			TMP_Text sentence = null;
			string shownWhilePlaying = null;
			Action startTrials = Part005MiniGameTests.StartTrialsWithoutBackground<Karaoke>();
			LevelResult? result = PlayShipped<Karaoke>("Practice:karaoke", SceneName.TrialScene_Karaoke, game =>
			{
				DialogueTrialObject answer = AnswerButton<DialogueTrialObject>();
				answer.rectTrans = (RectTransform)answer.transform;
				answer.answerNumberText = answer.gameObject.AddComponent<TextMeshProUGUI>();
				UIFactory(game, answer);
				Set(game, "dialogTrials", game.GetComponent<UIItemFactory>());
				Set(game, "trialText", sentence = new GameObject("TrialText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
				Set(game, "dialogueText", new GameObject("DialogueText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
				Set(game, "trialPanel", new GameObject("TrialPanel"));
				Set(game, "dialogContainer", new GameObject("Dialog"));
			}, game =>
			{
				game.trialItemFactory.activeTrialObjects.OfType<DialogueTrialObject>().FirstOrDefault(o => !o.Item.isTarget && o.selectable.interactable)?.Answered();
				return null;
			}, () =>
			{
				startTrials();
				if (heard.Contains("sound/kissa_lause") && shownWhilePlaying == null)
					shownWhilePlaying = sentence.gameObject.activeInHierarchy ? sentence.text : "";
			}, heard);

			Assert.Equal("Kissa istuu puussa", shownWhilePlaying);
			Assert.Equal(LevelResult.Failed, result);
			Assert.Equal(1, Played("Practice:karaoke").wrong);
		}

		[Fact]
		public void FluencyLevel_FourRightAnswersToItsWordAfterThePlayerReadIt_ShowTheSpeedFeedback()
		{
			// Each answer given a quarter of a second after the items could be picked (the answer
			// times are the wall clock's); the speed feedback screen left as the player leaves it.
			var screens = new HashSet<string>();
			LevelResult? result = PlayShipped<ClassicGame>("Fluency:kala", SceneName.TrialScene_Classic, null, OneWrongFirst(() => Thread.Sleep(250)), screens: screens);

			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(1, Played("Fluency:kala").wrong);
			Assert.Equal(new[] { SceneName.SpeedRewardScreen.ToString() }, screens);
		}

		[Fact]
		public void LetterLevel_ALetterLearnedInTheLevel_TheSummarySaysSoAloud()
		{
			// No shipped level of the edition runs the letter adaptation: a level of the shipped
			// letter sounds does, every answer right; the learned letters screen follows the summary.
			var heard = new HashSet<string>();
			var screens = new HashSet<string>();
			LevelResult? result = PlayShipped<ClassicGame>("Letters:1", SceneName.TrialScene_Classic, null, game =>
				game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o.Item != null && o.Item.canClick && o.gameObject.IsClickable() && o.Item.isTarget),
				heard: heard, screens: screens, levelText: "#Letters:1\ntemplate: ClassicGame-Grouped\nadaptation: LetterAdaptation\ncontent:\na\no\ne\nu\n");

			Assert.Equal(LevelResult.Passed, result);
			// The learned letters screen was queued with the letters to show (left unopened here, so
			// its list is emptied as the screen empties it).
			Assert.Equal(new[] { SceneName.LearnedLettersScreen.ToString() }, screens);
			Assert.NotEmpty(LearnedLettersScreen.newLetters);
			LearnedLettersScreen.newLetters.Clear();
			// The summary's voice: a praise, then that a letter (or letters) was learned.
			Assert.Contains(heard, h => h.StartsWith("sound/levelsummaryfeedback/praise"));
			Assert.Contains(heard, h => h.StartsWith("sound/levelsummaryfeedback/learned_letter_"));
		}

		[Fact]
		public void StoryLevel_ReadsEachWordWithItsSoundFromTheLevelsFolder()
		{
			// The scene: the row of words with its highlight, the picture, the word prefab, the skip
			// button (pressed once the pass is over) and the replay button.
			var heard = new HashSet<string>();
			LevelResult? result = PlayShipped<StoryGame>("Practice:story", SceneName.TrialScene_Story, game =>
			{
				game.textPrefab = new GameObject("Word", typeof(RectTransform), typeof(LayoutElement));
				game.textPrefab.AddComponent<TextMeshProUGUI>();
				game.itemTextPanel = (RectTransform)new GameObject("Row", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(Image)).transform;
				game.highlightPanel = (RectTransform)Child("Highlight", game.itemTextPanel.gameObject, typeof(RectTransform)).transform;
				game.image = new GameObject("Picture", typeof(RectTransform)).AddComponent<Image>();
				game.skipButton = new GameObject("Skip", typeof(RectTransform));
				game.StoryReplayButton = new GameObject("ReplayButton", typeof(RectTransform), typeof(Button));
			}, game =>
			{
				if (game.skipButton.activeSelf && game.StoryReplayButton.activeSelf && !game.highlightPanel.gameObject.activeSelf)
					typeof(BaseTrialGame).GetMethod("SkipTrial", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);
				return null;
			}, heard: heard);

			Assert.Equal(LevelResult.Passed, result);
			Assert.Subset(heard, new HashSet<string> { "sound/tarinat/kissa/Lause1/0", "sound/tarinat/kissa/Lause1/1", "sound/tarinat/kissa/Lause2/0" });
		}

		[Fact]
		public void MinimalPairDemoLevel_SoundsBothWordsOfThePair()
		{
			// The scene: the factory making word buttons with a text and a picture, the forward button.
			var heard = new HashSet<string>();
			GameObject forward = null;
			PlayShipped<MinimalPairDemo>("Practice:minimal pair demo", SceneName.TrialScene_MinimalPairDemo, game =>
			{
				UITrialObject word = AnswerButton<UITrialObject>();
				word.itemImage = Child("Image", word.gameObject, typeof(RectTransform)).AddComponent<Image>();
				UIFactory(game, word);
				game.forwardButton = forward = new GameObject("Forward");
				forward.SetActive(false);
			}, game =>
			{
				if (forward.activeSelf)
					game.ForwardClick();
				return null;
			}, heard: heard);

			Assert.Subset(heard, new HashSet<string> { "sound/kirjainaanet/tuli", "sound/kirjainaanet/tulli" });
		}

		[Fact]
		public void BlendingDemoLevel_SoundsTheWordAndItsFirstBlend()
		{
			// The scene: the word, the blend so far and the new part in a row, and the buttons.
			var heard = new HashSet<string>();
			GameObject buttons = null;
			PlayShipped<BlendingDemo>("Practice:blending demo", SceneName.TrialScene_BlendingDemo, game =>
			{
				Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
				var row = new GameObject("Row", typeof(RectTransform)).AddComponent<HorizontalLayoutGroup>();
				Set(game, "itemLayout", row);
				Set(game, "buttons", buttons = new GameObject("Buttons"));
				foreach (var (part, text) in new[] { ("model", "modelText"), ("wordPart1", "wordText1"), ("wordPart2", "wordText2") })
				{
					GameObject shown = Child(part, row.gameObject, typeof(RectTransform), typeof(Image));
					Set(game, part, shown);
					Set(game, text, Child("Text", shown, typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
				}
			}, game =>
			{
				if (buttons.activeSelf)
					game.NextButtonClicked();
				return null;
			}, heard: heard);

			Assert.Subset(heard, new HashSet<string> { "sound/kirjainaanet/susi", "sound/kirjainaanet/su" });
		}

		[Fact]
		public void CutsceneLevel_EachSegmentItNamesStandsInTheShippedConversation()
		{
			// The cutscene scene names the conversation file; the level, its segments in turn.
			Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<AnimationCutsceneDemo>(SceneName.TrialScene_AnimationCutsceneDemo), "", null);
			GameLevel level = GameLevels.Instance.GetLevel("Practice:cutscene");
			Conversation conversation = new ConversationCache().GetConversation("conversations/cutscene");

			Assert.Equal(new[] { "forest", "lake" }, level.contentRawData);
			Assert.All(level.contentRawData, segment => Assert.NotNull(conversation.GetConversationSegment(segment)));
		}

		[Fact]
		public void FlashingWordsLevel_EachAnswerShowsItsCategorysIcon_OneWrongAnswerThenItPlaysToItsEnd()
		{
			// The scene: the word panel, the answer panel, the countdown, the record panel with its
			// two meters and badge, the factory making answer buttons with an icon, the avatar.
			var icons = new HashSet<string>();
			Func<BaseTrialGame, BaseTrialObject> pick = OneWrongFirst();
			LevelResult? result = PlayShipped<FlashingWordsGame>("Practice:flashing words", SceneName.TrialScene_FlashingWordsGame, game =>
			{
				UITrialObject answer = AnswerButton<UITrialObject>();
				answer.itemImage = Child("Icon", answer.gameObject, typeof(RectTransform)).AddComponent<Image>();
				UIFactory(game, answer);
				PlayerAvatarObject();
				Set(game, "wordPanel", new GameObject("WordPanel"));
				Set(game, "wordText", new GameObject("Word", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
				Set(game, "answerPanel", new GameObject("AnswerPanel", typeof(RectTransform)).transform);
				Set(game, "recordPanel", new GameObject("RecordPanel"));
				foreach (string meter in new[] { "newRecordMeter", "oldRecordMeter" })
				{
					Speedometer speedometer = Child(meter, game.gameObject, typeof(RectTransform)).AddComponent<Speedometer>();
					GameObject needle = Child("Needle", speedometer.gameObject, typeof(RectTransform));
					Set(speedometer, "needle", needle.transform);
					Set(speedometer, "needleImage", needle.AddComponent<Image>());
					Set(speedometer, "needleGradient", new Gradient());
					Set(game, meter, speedometer);
				}
				GameObject badge = new GameObject("Badge", typeof(RectTransform), typeof(Image), typeof(PulseAnimation));
				Child("Particles", badge, typeof(ParticleSystem));
				Set(game, "newRecordBadge", badge);
				var countdown = new GameObject("Countdown", typeof(RectTransform));
				Countdown counter = countdown.AddComponent<Countdown>();
				Set(counter, "countdownImage", countdown.AddComponent<Image>());
				Set(counter, "countdownText", Child("Text", countdown, typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
				Set(game, "countdown", counter);
			}, game =>
			{
				foreach (UITrialObject shown in game.trialItemFactory.activeTrialObjects.OfType<UITrialObject>().Where(o => o.Item != null))
					icons.Add(shown.Item.name + ":" + shown.itemImage.sprite?.name);
				pick(game)?.GetComponent<Button>().onClick.Invoke();
				return null;
			}, Part005MiniGameTests.StartTrialsWithoutBackground<FlashingWordsGame>());

			// Each category's answer with its icon.
			Assert.Equal(new[] { "animals:animals", "things:things" }, icons.OrderBy(i => i));
			Assert.Equal(LevelResult.Passed, result);
			Assert.Equal(1, Played("Practice:flashing words").wrong);
		}
	}
}
