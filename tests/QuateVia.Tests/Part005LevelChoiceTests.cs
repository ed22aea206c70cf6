// Part 005, level choice (adventure map, level selectors, level choosers): each job through the
// game's own code on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.Analysis;
using QuateVia.adventuremap.conversation;
using QuateVia.adventuremap.serialization;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.treasure;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace QuateVia.Tests
{
	/// <summary>
	/// Tests in the Engine collection run one at a time. That matters because each test here
	/// replaces shared statics: GameLevels.Instance, PlayerHandler.CurrentPlayer, GameSettings and
	/// the static quest flags.
	/// </summary>
	[Collection("Engine")]
	public class Part005LevelChoiceTests : IDisposable
	{
		// The levels the other tests find are given back after each test here.
		private readonly GameLevels previousLevels = GameLevels.Instance;

		/// <summary>
		/// xUnit builds a fresh instance of this class for each test and disposes it afterwards.
		/// previousLevels is therefore read before the test's Setup installs its own levels, and
		/// the level set from before the test is put back here.
		/// </summary>
		public void Dispose()
		{
			GameLevels.SetInstance(previousLevels);
		}

		/// <summary>
		/// Three levels in one stream, Letters, each written as a "#stream:name" header followed by
		/// template and content lines. The tests treat all[0], all[1] and all[2] as a_o, e_u and
		/// i_y in this order.
		/// </summary>
		private const string Levels = "[DefaultSettings]\n\n"
			+ "#Letters:a_o\ntemplate: ClassicGame-Grouped\ncontent:\na, o | e u\n\n"
			+ "#Letters:e_u\ntemplate: ClassicGame-Grouped\ncontent:\ne, u | a o\n\n"
			+ "#Letters:i_y\ntemplate: ClassicGame-Grouped\ncontent:\ni, y | a o\n";

		// A selector that only hands out what its base class chooses.
		private sealed class Selector : BaseLevelSelector
		{
			/// <summary>
			/// Makes the base class's FindNextPlayLevels callable from the tests. count is only an
			/// upper bound: several tests below ask for three and get one back.
			/// </summary>
			public List<GameLevel> Next(int count) { return FindNextPlayLevels(count); }
		}

		// A fresh player with the three letter levels loaded and the default chooser set.
		// An edition other than the unit test game keeps the level chooser its settings create.
		private static List<GameLevel> Setup(long playerID, string levelsText = Levels, GameID game = GameID.UnitTestGame)
		{
			EngineLoop.Reset();
			// Settings are loaded first because loading sets levelSelection, including the
			// chooser. Replacing the chooser only after the load keeps the unit test game's
			// DefaultLevelChooser from being overwritten.
			GameSettings.LoadSettings(game);
			if (game == GameID.UnitTestGame)
				GameSettings.levelSelection.levelChooser = new DefaultLevelChooser();
			// Cleared for every edition, so no stream named by the settings narrows the choice;
			// the GeneralDimension test sets its stream back by hand.
			GameSettings.levelSelection.levelStreamName = null;
			// A new level set is parsed from the text and installed as GameLevels.Instance, which
			// is the instance Dispose later replaces with the earlier one.
			var levels = new GameLevels();
			levels.Load(levelsText, "test-levels");
			GameLevels.SetInstance(levels);
			// Each test passes an id of its own, so no two tests share a player.
			PlayerHandler.CurrentPlayer = new Player(playerID);
			var list = new List<GameLevel>();
			// GetLevelList fills the list the caller hands it.
			levels.GetLevelList(list);
			return list;
		}

		[Fact]
		public void BaseLevelSelector_ChoosesTheFirstUnpassedLevel_AndAnAdultsQueueFirst()
		{
			// In these tests AddTimes takes a level name and then counts used as tries and passes:
			// (1, 1) marks a level passed, and (5, 0) records five failed tries.
			List<GameLevel> all = Setup(9101);
			Selector selector = new GameObject("selector").AddComponent<Selector>();
			PlayerHandler.CurrentPlayer.playedLevels.AddTimes(all[0].FullName, 1, 1);

			// a_o is passed, so the first unpassed level in file order is e_u.
			Assert.Equal(all[1].FullName, selector.Next(1)[0].FullName);

			// The queue holds i_y and then a_o, which is already passed.
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, new List<string> { all[2].FullName, all[0].FullName });
			// Three are asked for, but a level taken from the queue comes back alone.
			List<GameLevel> next = selector.Next(3);

			Assert.Single(next);
			Assert.Equal(all[2].FullName, next[0].FullName);
			Assert.True(next[0].IsFromLevelQueue);
			// The level handed out from the queue is remembered under LevelToBeRemovedFromQueue
			// while it is being played.
			Assert.Equal(all[2].FullName, PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.LevelToBeRemovedFromQueue, null));
			// An unfinished queued level stays in the queue.
			BaseLevelSelector.LevelCanceled();
			// Cancelling clears that marker, so the canceled level is not removed from the queue.
			Assert.Null(PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.LevelToBeRemovedFromQueue, null));
		}

		[Fact]
		public void DefaultLevelChooser_StillGivesATrainingLevelWhenEveryLevelIsPassed()
		{
			List<GameLevel> all = Setup(9102);
			foreach (GameLevel level in all)
				PlayerHandler.CurrentPlayer.playedLevels.AddTimes(level.FullName, 1, 1);

			// Every level is passed and two are asked for. The chooser still returns exactly one
			// of the loaded levels rather than an empty list.
			List<GameLevel> next = new DefaultLevelChooser().FindNextPlayLevels(2, new DefaultGenericModuleChooser(), null);

			Assert.Single(next);
			Assert.Contains(all, l => l.FullName == next[0].FullName);
			// A non-null list of allowed level names is not supported by this chooser: the call
			// throws instead of filtering.
			Assert.Throws<NotImplementedException>(() => new DefaultLevelChooser().FindNextPlayLevels(1, new DefaultGenericModuleChooser(), new[] { all[0].FullName }));
		}

		[Fact]
		public void MonilukutaitoLevelChooser_ReplaysAPassedLevelOnlyAfterSixHoursOrAReset()
		{
			List<GameLevel> all = Setup(9106);
			// Times are Unix milliseconds, so one hour is 3600 * 1000.
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;
			results.AddTimes(all[0].FullName, 1, 1);
			// a_o was last played one hour ago and e_u seven hours ago, which puts them on either
			// side of the six hour limit.
			results.LevelPlayed(all[0].FullName, 5, 0, now - 3600 * 1000L);
			results.AddTimes(all[1].FullName, 1, 1);
			results.LevelPlayed(all[1].FullName, 5, 0, now - 7 * 3600 * 1000L);
			var chooser = new MonilukutaitoLevelChooser();

			// Only e_u is past the limit, and it is what the chooser offers.
			Assert.Equal(all[1].FullName, chooser.FindNextPlayLevels(1, new DefaultGenericModuleChooser(), null)[0].FullName);

			// After Reset, a_o can be offered again although it was played only an hour ago.
			chooser.Reset();
			Assert.Equal(all[0].FullName, chooser.FindNextPlayLevels(1, new DefaultGenericModuleChooser(), null)[0].FullName);
		}

		[Fact]
		public void GarravoLevelChooser_IntroLevelAlone_ThenTheStreamsUnpassedLevels_ThenReview()
		{
			// Stream 1 holds only the intro level; Stream 3 holds first, second and third, which
			// are all[1] to all[3].
			List<GameLevel> all = Setup(9107, "[DefaultSettings]\n\n"
				+ "#Stream 1:intro\ntemplate: ClassicGame-Grouped\ncontent:\na, o | e u\n\n"
				+ "#Stream 3:first\ntemplate: ClassicGame-Grouped\ncontent:\ne, u | a o\n\n"
				+ "#Stream 3:second\ntemplate: ClassicGame-Grouped\ncontent:\ni, y | a o\n\n"
				+ "#Stream 3:third\ntemplate: ClassicGame-Grouped\ncontent:\nu, o | a e\n");
			var chooser = new GarravoLevelChooser();
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;
			string[] Names(List<GameLevel> levels) => levels.ConvertAll(l => l.FullName).ToArray();

			// A new player gets the intro level by itself, although three are asked for.
			Assert.Equal(new[] { all[0].FullName }, Names(chooser.FindNextPlayLevels(3, null, null)));

			// With the intro and "second" passed, the remaining unpassed levels of Stream 3 come
			// back in file order.
			results.AddTimes(all[0].FullName, 1, 1);
			results.AddTimes(all[2].FullName, 1, 1);
			Assert.Equal(new[] { all[1].FullName, all[3].FullName }, Names(chooser.FindNextPlayLevels(3, null, null)));

			// Now every level is passed. Five are asked for and three come back, none of them the
			// intro, which matches the three levels of Stream 3.
			results.AddTimes(all[1].FullName, 1, 1);
			results.AddTimes(all[3].FullName, 1, 1);
			string[] review = Names(chooser.FindNextPlayLevels(5, null, null));
			Assert.Equal(3, review.Length);
			Assert.DoesNotContain(all[0].FullName, review);
		}

		/// <summary>
		/// Builds one level block; the trailing blank line lets blocks be concatenated after a
		/// "[DefaultSettings]" header.
		/// </summary>
		private static string Level(string stream, string name, string content, string template = "ClassicGame-Grouped")
		{
			return "#" + stream + ":" + name + "\ntemplate: " + template + "\ncontent:\n" + content + "\n\n";
		}

		/// <summary>
		/// FullName has the form "stream:name" (for example "Practice:a"), so the text before the
		/// first colon is the stream.
		/// </summary>
		private static string StreamOf(GameLevel level)
		{
			return level.FullName.Substring(0, level.FullName.IndexOf(':'));
		}

		[Fact]
		public void DortaLixChooser_OneLetterLevelFirst_WordLevelsOnlyOnceMostLettersAreKnown()
		{
			// The round keeps one level a game module, so every level here has a module of its own.
			Setup(9110, "[DefaultSettings]\n\n" + Level("letters", "a", "a | o") + Level("letters", "o", "o | a", "BubbleGame-Grouped")
				+ Level("letters", "i", "i | a", "TrainGame-Grouped") + Level("letters", "e", "e | a", "RocketGame-Grouped")
				+ Level("words", "talo", "talo | tuli", "HurdlingGame-Grouped") + Level("words", "kala", "kala | kuu", "ClimbingGame"), GameID.DortaLix);
			// Setup has already loaded the DortaLix settings, so this selector works through that
			// edition's chooser.
			Selector selector = Part<Selector>("selector");

			// With no letter known yet, all three levels offered come from the letters stream.
			Assert.All(selector.Next(3), l => Assert.Equal("letters", StreamOf(l)));

			// Knowledge of every letter on the letter screen is raised by 4, using the lower-case
			// form.
			foreach (string letter in GameSettings.generalSettings.letterScreenLetters)
				QuateVia.adaptation.PlayerKnowledge.IncreaseItemKnowledge(letter.ToLowerInvariant(), 4);
			List<GameLevel> next = selector.Next(3);
			// Sorting the stream names makes the check independent of the order the levels come
			// back in: one letter level and two word levels.
			Assert.Equal(new[] { "letters", "words", "words" }, next.Select(StreamOf).OrderBy(n => n));
		}

		[Fact]
		public void EkapeliAlkuChooser_LettersFirst_AWordLevelForAFluentReader_DurationLevelsAloneWhenChosen()
		{
			Setup(9111, "[DefaultSettings]\n\n" + Level("Practice", "a", "a | o") + Level("Practice", "o", "o | a")
				+ Level("Practice", "i", "i | a") + Level("Words", "talo", "talo | tuli") + Level("Fluency", "kala", "kala | kuu")
				+ Level("DurationPractice", "tuuli", "tuuli | tuli") + Level("DurationPractice", "kuusi", "kuusi | kusi"), GameID.Ekapeli_alku);
			Selector selector = Part<Selector>("selector");
			PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;

			// A new player is offered only Practice levels.
			Assert.All(selector.Next(3), l => Assert.Equal("Practice", StreamOf(l)));

			// Setting the Words entry of the word adaptation index turns the next choice into a
			// single Words level.
			progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationIndex, new Dictionary<string, int> { { "Words", 600 } });
			Assert.Equal("Words", StreamOf(Assert.Single(selector.Next(1))));
			// Restricted to one letter level, the fluent reader gets it, though no word level is left.
			Assert.Equal("Practice:a", Assert.Single(GameSettings.levelSelection.levelChooser.FindNextPlayLevels(1, null, new[] { "Practice:a" })).FullName);

			// With the auditory duration reading level, only the two DurationPractice levels come
			// back, although three are asked for.
			progress.SetSetting(ProgressID.readingLevelSetting, Graphogame.levels.ReadingLevelSetting.AuditoryDuration);
			Assert.Equal(new[] { "DurationPractice", "DurationPractice" }, selector.Next(3).Select(StreamOf));
		}

		[Fact]
		public void ReadAllChooser_SetsALevelFailedFiveTimesAside_ReturnsToItAtTheStreamsEnd_DropsItAfterTen()
		{
			// Level a passes only on its score; the others pass on any finished try.
			List<GameLevel> all = Setup(9112, "[DefaultSettings]\n\n" + Level("Stream 0", "a", "a | o", "FlashlightGameClassic")
				+ Level("Stream 0", "o", "o | a") + Level("Stream 1", "i", "i | a"), GameID.GraphoLearn_Minecraft);
			// This chooser comes from the edition's own settings, since Setup replaces the chooser
			// only for the unit test game.
			Assert.IsType<ReadAllLevelChooser>(GameSettings.levelSelection.levelChooser);
			Selector selector = Part<Selector>("selector");
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;

			// Nothing has been played yet, so the first level of Stream 0 comes first.
			Assert.Equal(all[0].FullName, Assert.Single(selector.Next(1)).FullName);
			// Five failed tries on a set it aside, and o is offered next.
			results.AddTimes(all[0].FullName, 5, 0);
			Assert.Equal(all[1].FullName, Assert.Single(selector.Next(1)).FullName);
			// With o passed, Stream 0 has reached its end, so the set-aside level a comes back.
			results.AddTimes(all[1].FullName, 1, 1);
			Assert.Equal(all[0].FullName, Assert.Single(selector.Next(1)).FullName);
			// Five more failures make ten in all; a is dropped and the search moves on to Stream
			// 1.
			results.AddTimes(all[0].FullName, 5, 0);
			Assert.Equal(all[2].FullName, Assert.Single(selector.Next(1)).FullName);
		}

		[Fact]
		public void SwissGermanChooser_OpensTheSupportLevelsAfterFiveFailedTries_AndPlaysThemAll()
		{
			List<GameLevel> all = Setup(9113, "[DefaultSettings]\n\n" + Level("Stream 0", "a", "a | o", "FlashlightGameClassic")
				+ Level("Stream 0", "a1", "a | e", "SupportLevel") + Level("Stream 0", "a2", "a | i", "SupportLevel")
				+ Level("Stream 0", "o", "o | a"), GameID.GraphogameSwissGermanEducational);
			Assert.IsType<SwissGermanLevelChooser>(GameSettings.levelSelection.levelChooser);
			Selector selector = Part<Selector>("selector");
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;

			// The first level is offered before any support level.
			Assert.Equal(all[0].FullName, Assert.Single(selector.Next(1)).FullName);
			// Five failed tries on a open its support levels a1 and a2.
			results.AddTimes(all[0].FullName, 5, 0);
			Assert.Equal(all[1].FullName, Assert.Single(selector.Next(1)).FullName);
			// A passed support level keeps the search among the support levels.
			results.AddTimes(all[1].FullName, 1, 1);
			Assert.Equal(all[2].FullName, Assert.Single(selector.Next(1)).FullName);
			// Once both support levels are passed, the search goes on to o, although a itself is
			// still unpassed.
			results.AddTimes(all[2].FullName, 1, 1);
			Assert.Equal(all[3].FullName, Assert.Single(selector.Next(1)).FullName);
		}

		[Fact]
		public void GeneralDimensionChooser_PreAssessmentLevelsOneAtATimeInOrder_ThenPracticeLevels()
		{
			List<GameLevel> all = Setup(9114, "[DefaultSettings]\n\n" + Level("Pre-Assessment", "a", "a | o") + Level("Pre-Assessment", "o", "o | a")
				+ Level("Practice", "i", "i | a") + Level("Practice", "e", "e | a", "BubbleGame-Grouped"), GameID.GraphoLearn_NoSyllable);
			Assert.IsType<GeneralDimensionLevelChooser>(GameSettings.levelSelection.levelChooser);
			// The stream the edition names, which Setup clears.
			GameSettings.levelSelection.levelStreamName = "Practice";
			Selector selector = Part<Selector>("selector");
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;

			// Three are asked for, but pre-assessment levels come one at a time, in file order.
			Assert.Equal(all[0].FullName, Assert.Single(selector.Next(3)).FullName);
			results.AddTimes(all[0].FullName, 1, 1);
			Assert.Equal(all[1].FullName, Assert.Single(selector.Next(3)).FullName);
			results.AddTimes(all[1].FullName, 1, 1);
			// The round keeps one level a game module, so the two practice levels have modules of their own.
			Assert.Equal(new[] { all[2].FullName, all[3].FullName }, selector.Next(3).Select(l => l.FullName).OrderBy(n => n == all[3].FullName));
		}

		[Fact]
		public void EkapeliMaahanmuuttajaChooser_LoadsItsOwnLevels_FirstUnpassedPracticeLevel_AStoryEveryThirdRound()
		{
			Setup(9115, game: GameID.Ekapeli_maahanmuuttaja);
			Assert.IsType<EkapeliMaahanmuuttajaLevelChooser>(GameSettings.levelSelection.levelChooser);
			// ResourceList is forced into existence only when no instance is there yet.
			if (QuateVia.ResourceList.Instance == null)
				QuateVia.ResourceList.ForceInit();
			// The levels file is written under the data root's Resources/levels folder before any
			// selector asks the chooser for levels.
			string folder = Path.Combine(Application.DataRoot, "Resources", "levels");
			Directory.CreateDirectory(folder);
			// The level set the chooser loads for itself; practice level o passes only on its score.
			File.WriteAllText(Path.Combine(folder, "levels-ru.txt"), "[DefaultSettings]\n\n" + Level("Practice", "a", "a | o")
				+ Level("Practice", "o", "o | a", "FlashlightGameClassic") + Level("StoryRewards", "story", "a, o | e"));
			Selector selector = Part<Selector>("selector");
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;
			// The finally puts the default levels path back even when an assertion fails, so later
			// tests load from levels/levels.txt.
			try
			{
				// Practice:a is the first unpassed practice level, and it comes alone.
				Assert.Equal("Practice:a", Assert.Single(selector.Next(3)).FullName);
				results.AddTimes("Practice:a", 1, 1);
				Assert.Equal("Practice:o", Assert.Single(selector.Next(3)).FullName);
				// One finished try without a pass: o depends on its score, so it is still unpassed
				// and is offered again.
				results.AddTimes("Practice:o", 1, 0);
				// This is the third round, so the story level comes alongside the practice level.
				Assert.Equal(new[] { "Practice:o", "StoryRewards:story" }, selector.Next(3).Select(l => l.FullName));
			}
			finally
			{
				GameLevels.LevelsResourcePath = "levels/levels.txt";
			}
		}

		[Fact]
		public void ShippedLevels_TheEditionsChooserOffersANewPlayerALevelOfEveryMiniGame_EachAdaptationTakesItsContent()
		{
			// The start under the forced edition loads the shipped list; a new player knows no letters.
			Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(), "", null);
			// Asking for 100 levels is far more than can come back, so the list holds everything
			// the chooser offers a new player.
			List<GameLevel> offered = Part<Selector>("selector").Next(100);

			// Each module as a template's settings hold it (the story demo and the word forming game play as
			// the story and writing games).
			foreach (IngameModule module in Enum.GetValues(typeof(IngameModule)))
			{
				// These two module values are skipped and are not required among the offered
				// levels.
				if (module == IngameModule.Generic || module == IngameModule.AdventureMapLevelSelector)
					continue;
				// Each module is compared through the gameModule its base settings produce, not
				// through the enum value itself, because some modules play as another module's
				// game.
				var settings = new LevelSettings(module.ToString());
				settings.SetBaseSettings(module);
				Assert.Contains(offered, l => l.settings.moduleSettings.gameModule == settings.moduleSettings.gameModule);
			}
			// Each adaptation takes its level's content: it counts trials to play or gives the first.
			foreach (GameLevel level in offered)
			{
				AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(level);
				// Passes when the adaptation has trials left or can give a trial. The level's name
				// is the failure message, so a failure shows which level had no content.
				Assert.True(adaptation.GetTrialsLeft() > 0 || adaptation.GetNextTrial() != null, level.FullName);
			}
		}

		[Fact]
		public void ShippedLevel_OfATemplateThatKeepsAGenericAdaptation_PlaysToItsEndOnTheAdaptationItsTextNames()
		{
			// The boot replaces the trial scene with one holding a ClassicGame.
			Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<ClassicGame>(SceneName.TrialScene_PlainClassic), "", null);
			GameLevel level = GameLevels.Instance.GetLevel("Practice:plain classic");

			// Every trial answered right at once; the edition's level summary closed once it shows.
			LevelResult? result = Part005IngameTests.PlayLevel<ClassicGame>(level, SceneName.TrialScene_PlainClassic, game =>
				game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o.Item != null && o.Item.isTarget && o.gameObject.IsClickable()),
				() => UnityEngine.Object.FindObjectOfType<QuateVia.ingame.levelsummary.LevelSummaryCorrectAndWrong>()?.ClosePressed());

			Assert.Equal(LevelResult.Passed, result);
			// One passed play has been recorded in the player's results for the level.
			Assert.Equal(1, PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(level.FullName));
		}

		[Fact]
		public void AdventureState_IsSavedToProgressAndRestored()
		{
			Setup(9103);
			// LoadState comes before Instance is read.
			AdventureState.LoadState();
			AdventureState state = AdventureState.Instance;
			state.Init();
			// Forest, Beach, Forest: the visit counts become 2 and 1, and the last entry, Forest,
			// is the current map.
			state.AddMapToHistory("Forest");
			state.AddMapToHistory("Beach");
			state.AddMapToHistory("Forest");
			state.AddPortalPair("Forest", 3, 7);
			// The override is set before saving so that the test can check it survives the reload.
			state.CurrentMapOverride = "Cave";
			state.SaveState();

			// Loading again builds a new instance from the player's progress, as the NotSame check
			// confirms.
			AdventureState.LoadState();
			AdventureState loaded = AdventureState.Instance;

			Assert.NotSame(state, loaded);
			Assert.Equal("Cave", loaded.CurrentMap);
			loaded.CurrentMapOverride = null;
			// With the override cleared, the current map falls back to the last map in the
			// history.
			Assert.Equal("Forest", loaded.CurrentMap);
			Assert.Equal(2, loaded.GetMapVisits("Forest"));
			Assert.Equal(1, loaded.GetMapVisits("Beach"));
			var pair = loaded.GetLastUsedPortalPair("Forest");
			Assert.Equal(3, pair.First);
			Assert.Equal(7, pair.Second);
		}

		[Fact]
		public void MapQuest_BeginsOnItsTriggerOnceQuestsMayStart_AndCompletes()
		{
			Setup(9104);
			AdventureState.LoadState();
			// A camera tagged MainCamera is placed in the scene together with the map and the
			// avatar.
			new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
			var map = new GameObject("map").AddComponent<QuateVia.adventuremap.AdventureMap>();
			new GameObject("avatar").AddComponent<QuateVia.adventuremap.AvatarNavigator>();
			var questObject = new GameObject("Bridge");
			// The object's name, Bridge, later appears in the global quest variable's name.
			questObject.AddComponent<SaveableMapObject>().mapObjectID = 41;
			var quest = questObject.AddComponent<QuateVia.adventuremap.MapQuest>();
			var trigger = questObject.AddComponent<QuateVia.adventuremap.MapQuestTrigger>();
			bool ended = false;
			void Ended(bool cutscene) { ended = true; }
			// OnQuestEnded is static, so the handler is removed again at the end of the test.
			QuateVia.adventuremap.MapQuest.OnQuestEnded += Ended;
			// One step lets the new objects run their first frame before the trigger is used.
			EngineLoop.Step();

			// While CanTriggerQuests is false, the requested quest does not start.
			trigger.BeginQuest(quest);
			EngineLoop.Step();
			Assert.False(quest.QuestStarted);

			// Once quests may start, the pending quest begins on the next step and its trigger
			// switches itself off.
			QuateVia.adventuremap.MapQuestTrigger.CanTriggerQuests = true;
			EngineLoop.Step();
			Assert.True(quest.QuestStarted);
			Assert.False(trigger.enabled);

			quest.EndQuest();
			Assert.True(quest.QuestCompleted);
			Assert.True(ended);
			// Ending the quest sets G_ + object name + _completed, here G_Bridge_completed, to
			// "true".
			Assert.Equal("true", QuateVia.adventuremap.GlobalQuestVariables.Instance.GetVar("G_Bridge_completed").value);
			QuateVia.adventuremap.MapQuest.OnQuestEnded -= Ended;
			// This flag is static, so it is set back to false before the test ends.
			QuateVia.adventuremap.MapQuestTrigger.CanTriggerQuests = false;
			UnityEngine.Object.Destroy(map.gameObject);
		}

		/// <summary>
		/// Makes a new object with the given name and adds one component of type T to it.
		/// </summary>
		private static T Part<T>(string name) where T : Component
		{
			return new GameObject(name).AddComponent<T>();
		}

		[Fact]
		public void StarsStreamButton_StarsFollowThePlayedLevelsResults()
		{
			List<GameLevel> all = Setup(9105);
			// Three levels at 3 stars each give 9 as the star total.
			GameSettings.rewardSettings.maxStarsForLevel = 3;
			PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;
			// a_o scores 5 and e_u scores 2 in LevelPlayed's first argument; i_y is unplayed.
			results.AddTimes(all[0].FullName, 1, 1);
			results.LevelPlayed(all[0].FullName, 5, 0, 1000);
			results.AddTimes(all[1].FullName, 1, 1);
			results.LevelPlayed(all[1].FullName, 2, 1, 2000);
			// Every field that SetStream uses gets its own object.
			var button = Part<QuateVia.levelselector.stars.StarsStreamButton>("stream");
			button.streamName = Part<TMPro.TextMeshProUGUI>("name");
			button.streamDescription = Part<TMPro.TextMeshProUGUI>("description");
			button.starsPanel = new GameObject("stars");
			button.starCount = Part<TMPro.TextMeshProUGUI>("count");
			button.progressBar = Part<UnityEngine.UI.Slider>("progress");
			button.lockImage = new GameObject("lock");
			button.button = Part<UnityEngine.UI.Button>("button");
			button.streamStatsButton = Part<QuateVia.levelselector.stars.StreamStatsButton>("statistics");
			button.perfectGlow = new GameObject("glow");
			button.passedMark = new GameObject("passed");
			button.star = Part<UnityEngine.UI.Image>("star");
			button.starGlow = new GameObject("star glow");
			GameLevelStream stream = GameLevels.Instance.GetStream("Letters");

			button.SetStream(stream, false, null, out bool passed);
			Assert.False(passed);
			// 5 = 3 + 2: a_o's 5 counts as the three-star maximum and e_u adds its 2.
			Assert.Equal("<color=#A8A8A8>5</color> / 9", button.starCount.text);
			// Two of the three levels are passed; the check is to three decimals.
			Assert.Equal(2f / 3f, button.progressBar.value, 3);
			Assert.False(button.passedMark.activeSelf);

			results.AddTimes(all[2].FullName, 1, 1);
			results.LevelPlayed(all[2].FullName, 4, 0, 3000);
			// i_y's 4 also counts as 3, so 3 + 2 + 3 = 8. With every level passed, the stream
			// counts as passed.
			button.SetStream(stream, false, null, out passed);
			Assert.True(passed);
			Assert.Equal("<color=#A8A8A8>8</color> / 9", button.starCount.text);
			Assert.True(button.passedMark.activeSelf);

			// The second argument true shows the lock and reports the stream as not passed.
			button.SetStream(stream, true, null, out passed);
			Assert.False(passed);
			Assert.True(button.lockImage.activeSelf);
		}

		// A factory that makes the given pawn for its id.
		private static MapCustomPawnFactory Factory(string id, MapPawn prefab)
		{
			// The factory's only custom pawn maps the id to the prefab.
			var factory = Part<MapCustomPawnFactory>(id + " factory");
			factory.customPawns = new List<MapCustomPawnFactory.CustomPawn> { new MapCustomPawnFactory.CustomPawn { id = id, prefab = prefab } };
			return factory;
		}

		private static MapPawnContainer Container(string name, params MapPawnFactory[] factories)
		{
			// The factories given are all the container will use to make its pawns;
			// Container("misc") gets none.
			var container = Part<MapPawnContainer>(name);
			container.factories = factories;
			return container;
		}

		private static T Pawn<T>(string name) where T : MapPawn
		{
			// Each pawn carries a SpriteRenderer and a MapPawnBounds beside its own part.
			var pawn = Part<T>(name);
			pawn.gameObject.AddComponent<SpriteRenderer>();
			pawn.gameObject.AddComponent<MapPawnBounds>();
			return pawn;
		}

		// The map scene's level creator: batches of level pawns, the shipped shop pawns (under
		// Map/Shop Pawns) and stone decorators on a grid of seven rows.
		private static MapLevelCreator Creator()
		{
			var levelFactory = Part<MapLevelPawnFactory>("level factory");
			levelFactory.pawnPrefab = Pawn<MapLevelPawn>("level pawn");
			// The shop factory has no pawns of its own and names a resource path instead. It is
			// placed in the level container and also set as the creator's shopPawnFactory.
			MapCustomPawnFactory shops = Part<MapCustomPawnFactory>("shop factory");
			shops.customPawns = new List<MapCustomPawnFactory.CustomPawn>();
			shops.customPawnResoucePath = "Map/Shop Pawns";
			var batch = Part<MapLevelBatch>("batch");
			batch.levelPawnContainerPrefab = Container("levels", levelFactory, shops);
			batch.decoratorPawnContainerPrefab = Container("decorators", Factory("Stone", Pawn<MapSpritePawn>("Stone")));
			batch.miscPawnContainerPrefab = Container("misc");
			batch.pathCreatorPrefab = Part<PathCreator>("paths");
			var creator = Part<MapLevelCreator>("creator");
			creator.grid = Part<MapScreenGrid>("grid");
			// Seven rows with zero margins; the column numbers checked in the creator test come
			// from this grid.
			creator.grid.rows = 7;
			creator.grid.margins = MapScreenGrid.MarginValues.zero;
			creator.mapLevelBatchPrefab = batch;
			creator.shopPawnFactory = shops;
			creator.positionRandomizer = Part<MapPositionRandomizer>("randomizer");
			// The randomizer and the creator refer to each other.
			creator.positionRandomizer.levelCreator = creator;
			return creator;
		}

		[Fact]
		public void MapLevelCreator_LaysTheNextPlayLevelsOutInBatchesOfTenColumns_AShopOnceALevelIsPassed()
		{
			List<GameLevel> all = Setup(9108);
			if (QuateVia.ResourceList.Instance == null)
				QuateVia.ResourceList.ForceInit();
			// The shop queue is static, so it is reset before this test lays out any batches.
			MapLevelCreator.ResetShopQueue();
			// The screen's Awake needs its coin counter: it wakes when its object is switched on.
			var screenObject = new GameObject("map screen");
			screenObject.SetActive(false);
			var screen = screenObject.AddComponent<MapScreen>();
			screen.coinCounter = Part<CoinCounterNew>("coins");
			screenObject.SetActive(true);
			// The screen's Awake has registered it as MapScreen.Instance.
			Assert.Same(screen, MapScreen.Instance);

			MapLevelCreator creator = Creator();
			Selector selector = Part<Selector>("selector");

			// The first batch is built before any level is passed; a_o is then passed before the
			// second batch is made.
			MapLevelBatch first = creator.AddNewLevel(selector.Next(3));
			PlayerHandler.CurrentPlayer.playedLevels.AddTimes(all[0].FullName, 1, 1);
			MapLevelBatch second = creator.AddNewLevel(selector.Next(3));

			List<MapLevelProgress> saved = creator.GetProgress();
			// The saved progress holds one entry per batch, indexed 0 and 1.
			Assert.Equal(new[] { 0, 1 }, saved.ConvertAll(p => p.index));
			// Each batch spans ten columns, and the first starts at column 2: 2 to 11, then 12 to
			// 21.
			Assert.Equal((2, 11), (first.firstColumn, first.lastColumn));
			Assert.Equal((12, 21), (second.firstColumn, second.lastColumn));
			Assert.Equal(new[] { all[0].FullName }, Sorted(saved[0].levelPawns));
			// Only the second batch has a shop pawn, because a level was passed only before it was
			// made.
			var shop = (MapShopPawn)second.levels.Pawns.Single(p => p is MapShopPawn);
			Assert.StartsWith("Shop Pawn - ", shop.name);
			Assert.Equal(new[] { all[1].FullName, shop.name }.OrderBy(n => n), Sorted(saved[1].levelPawns));
			// Levels keep to the middle of their batch, each on a cell of its own; decorators fill the rest.
			Assert.All(saved[1].levelPawns, p => Assert.InRange(p.column, 15, 18));
			// The three level pawns of both batches sit on three different cells.
			Assert.Equal(3, saved[0].levelPawns.Concat(saved[1].levelPawns).Select(p => (p.row, p.column)).Distinct().Count());
			Assert.InRange(second.decorators.Count, 8, 12);
			// Decorators stay within their own batch's columns.
			Assert.All(second.decorators.Pawns, p => Assert.InRange(p.Positioner.GetPosition().Column, 12, 21));

			// The shop pawn opens the shop screen with its shop's stock.
			var game = new GameObject("game").AddComponent<Part005RootTests.ModuleGame>();
			shop.Activate();
			Assert.Same(shop.shopInventoryPrefab, ShopScreen.shopInventory);
			Assert.Equal(new[] { SceneName.ShopScreen }, game.opened);
		}

		// A child of the parent carrying the parts given, added once it is in place (so that under an
		// inactive parent they wake with it).
		internal static GameObject Child(GameObject parent, string name, params Type[] parts)
		{
			var child = new GameObject(name);
			// The child is parented without keeping its world position, and the parts are added
			// only afterwards.
			child.transform.SetParent(parent.transform, false);
			foreach (Type part in parts)
				child.AddComponent(part);
			return child;
		}

		// Each named field of the part set as a scene sets it: to a child carrying the field's type (a
		// bare child for an object field).
		private static void Fill(Component part, params string[] fields)
		{
			foreach (string field in fields)
			{
				// Both public and private instance fields are found, so serialized private fields
				// can be filled too.
				FieldInfo info = part.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				GameObject child = Child(part.gameObject, field);
				// A GameObject field receives the child itself; any other field receives a
				// component of the field's type added to the child.
				info.SetValue(part, info.FieldType == typeof(GameObject) ? child : child.AddComponent(info.FieldType));
			}
		}

		[Fact]
		public void InstantLevelCard_UsedFromTheMapsInventory_IsUsedOnceByTheMap_ItsLevelFadesIn()
		{
			// The shipped edition and levels; the player has played and owns the shipped card.
			Part005IngameTests.BootWithLevel(scene => new GameObject(scene.name).AddComponent<EkapeliInitializer>(), "", null);
			// The player is marked as having played, and then the shipped card is added to their
			// inventory.
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.hasPlayed, true);
			TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(371354957));
			// Used while no map screen is there, it does nothing and stays in the inventory.
			Assert.False(CardsMap.Instance.GetCard(371354957).Use());
			Assert.Single(PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList());
			// Errors logged from here until the end of the test are collected; using disposes the
			// collector when the method returns.
			using var errors = new LoggedMessages(LogType.Error);

			// The map scene, woken once its parts are set: its buttons, the inventory the inventory
			// button opens, and the map screen with its scroll, avatar pawn and spinning card.
			var buttons = new GameObject("Buttons");
			var map = new GameObject("map screen");
			var inventoryObject = new GameObject("inventory");
			// All three objects start inactive, so their Awake runs only once their fields are set
			// and they are switched on.
			foreach (GameObject part in new[] { buttons, map, inventoryObject })
				part.SetActive(false);
			Child(buttons, "MenuButton", typeof(Button), typeof(OpenMenu), typeof(ClickOnEsc));
			Child(buttons, "AvatarButton", typeof(CanvasGroup));
			Child(buttons, "ColorsButton", typeof(CanvasGroup));
			var activator = Child(buttons, "InventoryButton", typeof(CanvasGroup), typeof(InventoryActivator)).GetComponent<InventoryActivator>();
			var exit = Child(buttons, "ExitButton", typeof(Button), typeof(ExitModule), typeof(ExitInventoryNotifier)).GetComponent<ExitInventoryNotifier>();
			var inventory = inventoryObject.AddComponent<InventoryHandler>();
			Fill(inventory, "contents", "selectedCard");
			inventory.contents.itemPrefab = Child(inventoryObject, "item", typeof(Button), typeof(InventoryItem));
			Fill(inventory.contents.itemPrefab.GetComponent<InventoryItem>(), "cardPicture", "colorableTag", "cardBackground", "cardEquippedObj");
			Fill(inventory.selectedCard, "cardPicture", "cardBackground", "_useButton", "header", "description");
			inventory.selectedCard.UseButton.AddComponent<Button>();
			(activator.inventory, activator.module, activator.exitButton) = (inventory, map, exit.gameObject);
			(exit.inventory, exit.exitButton) = (inventory, exit.GetComponent<Button>());

			var screen = map.AddComponent<MapScreen>();
			(screen.inventory, screen.levelCreator) = (inventory, Creator());
			screen.grid = screen.levelCreator.grid;
			// A pathfinder object is created in the scene before the map screen is switched on.
			new GameObject("pathfinder").AddComponent<AstarPath>();
			Fill(screen, "coinCounter", "scrollCamera", "scroll", "playerPawn", "footstepParticlePrefab", "revertAvatarScaleButton", "spinningMapCard");
			screen.revertAvatarScaleButton.AddComponent<Button>();
			Fill(screen.spinningMapCard, "cardPicture", "cardTitle", "cardDescription");
			screen.spinningMapCard.gameObject.AddComponent<Animation>().gameObject.AddComponent<CanvasGroup>();
			Fill(screen.scroll, "scrollSegmentPrefab", "scrollBarObject");
			screen.scroll.rollingSpeed = 10;
			// Both scroll segment materials get the same 2 by 1 texture.
			screen.scroll.scrollSegmentPrefab.centerMaterial = screen.scroll.scrollSegmentPrefab.leftEndMaterial = new Material((Shader)null) { mainTexture = new Texture2D(2, 1) };
			Child(screen.scroll.scrollBarObject, "Scroll Tube", typeof(MeshFilter)).GetComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 7) };
			screen.playerPawn.gameObject.AddComponent<GridPositioner>();
			var avatar = Child(screen.playerPawn.gameObject, "PlayerMapAvatar", typeof(PlayerAvatar), typeof(AvatarMovementMonitor));
			avatar.tag = "Player";
			avatar.GetComponent<PlayerAvatar>().itemsToWear = new List<GameObject>();
			// Buttons wake first, then the map screen.
			buttons.SetActive(true);
			map.SetActive(true);
			// Steps until the creator has laid out a batch and the screen accepts input.
			ServerTests.StepUntil(() => screen.levelCreator.LastLevel != null && screen.EnableInputs);

			// The inventory button opens the cards tab; the card is chosen and its use button clicked.
			activator.OpenInventory("Cards");
			// The card is the first item under the inventory contents.
			inventory.contents.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
			inventory.selectedCard.UseButton.GetComponent<Button>().onClick.Invoke();
			var alphas = new List<float>();
			// For 300 frames, the star level's alpha is recorded on each frame its pawn exists, so
			// the fade can be followed from its start.
			for (int frame = 0; frame < 300; frame++)
			{
				EngineLoop.Step();
				MapPawn star = screen.levelCreator.LastLevel.levels.Pawns.SingleOrDefault(p => p.name == "Practice:star");
				if (star != null)
					alphas.Add(star.Alpha);
			}

			// Used once, by the map: it left the inventory and its level fades in from transparent.
			Assert.Empty(PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList());
			Assert.Single(screen.levelCreator.LastLevel.levels.Pawns, p => p.name == "Practice:star");
			// The first recorded alpha is at most 0.02, and the last is fully opaque.
			Assert.InRange(alphas[0], 0f, 0.02f);
			Assert.Equal(1f, alphas[^1]);
			// Unity logs this message when a coroutine is started on an inactive object; none may
			// appear.
			Assert.DoesNotContain(errors.messages, e => e.StartsWith("Coroutine couldn't be started"));
		}

		[Fact]
		public void MapPawnContainer_AFadeOutAtOnceThatDestroys_DropsTheFadedPawnsOnly()
		{
			EngineLoop.Reset();
			MapPawnContainer container = Container("decorators");
			MapPawn stone = Pawn<MapSpritePawn>("Stone"), tree = Pawn<MapSpritePawn>("Tree");
			container.Pawns = new List<MapPawn> { stone, tree };

			// tree is kept, stone fades out, and destroyAfter removes the faded pawns.
			container.StartCoroutine(container.FadeOutExcept(new List<MapPawn> { tree }, destroyAfter: true));
			// A single step finishes the fade.
			EngineLoop.Step();
			Assert.Equal(new[] { tree }, container.Pawns);
			// Unity's == on objects reports a destroyed object as null, so this checks that stone
			// was destroyed.
			Assert.True(stone == null);
			Assert.Equal(1f, tree.Alpha);
		}

		private static string[] Sorted(MapLevelProgress.Pawn[] pawns)
		{
			// Ids are sorted so that the comparisons do not depend on the order in which pawns
			// were laid out.
			return pawns.Select(p => p.id).OrderBy(id => id).ToArray();
		}

		[Fact]
		public void Conversation_LinesKeepTheirOrderAndRepliesLeadOn()
		{
			var conversation = new Conversation();
			// "#" starts a comment line and "$" sets a variable. "@id" opens a segment whose lines
			// end at a lone ".". Replies follow as "n: text", with an optional [segment] to go to
			// next.
			bool parsed = conversation.ParseConversation(
				"# the owl greets\n$SOUNDFOLDER = voice/owl\n\n"
				+ "@start\nHello there!\nWhere shall we go?\n.\n1: To the forest [forest]\n2: Nowhere\n\n"
				+ "@forest\nThe forest is dark.\n.\n");

			Assert.True(parsed);
			ConversationSegment start = conversation.GetConversationSegment("start");
			// Split with TrimEntries removes any spaces around each line before the comparison.
			Assert.Equal(new[] { "Hello there!", "Where shall we go?" }, start.text.Split('\n', StringSplitOptions.TrimEntries));
			Assert.Equal(2, start.replies.Count);
			Assert.Equal("To the forest", start.replies[0].replyText);
			ConversationSegment next = conversation.GetConversationSegment(start.replies[0].nextSegmentID);
			Assert.Equal("The forest is dark.", next.text);
			// A reply without a bracketed target has no next segment.
			Assert.Null(start.replies[1].nextSegmentID);
		}

		// The conversation view as the map scene holds it: panel, text box with its row and word
		// models, speech bubble, portraits with arrows, reply button model and navigation buttons.
		private const string ConversationView = "EmptyBlockingGraphic\nCanvasGroup\nAudioSource\n"
			+ "Contents/Image\nContents/Bubble/Image\nTitle/TextMeshProUGUI\n"
			+ "Contents/Text/Rows/Row/FlowLayoutGroup\nContents/Text/Word/TextMeshProUGUI\nContents/Text/Img/Image\n"
			+ "Contents/Text/TextWithImages rowLayout=Contents/Text/Rows rowModel=Contents/Text/Rows/Row textModel=Contents/Text/Word spriteModel=Contents/Text/Img\n"
			+ "LeftPortrait/\nRightPortrait/\nLeftArrow/Image\nRightArrow/Image\nLeftSpacer/\nRightSpacer/\nPrevious/\nNext/\nExit/\n"
			+ "Reply/Image\nReply/Button\nReply/Text/TextMeshProUGUI\nReply/SoundButtonArea/Button\n"
			+ "QuateVia.adventuremap.conversation.ConversationSystem textBox=Contents/Text/TextWithImages contents=Contents bubbleImage=Contents/Bubble/Image "
			+ "title=Title replyButtonPrefab=Reply audioSource=AudioSource leftPortrait=LeftPortrait rightPortrait=RightPortrait leftPortraitArrow=LeftArrow "
			+ "rightPortraitArrow=RightArrow leftSpacer=LeftSpacer rightSpacer=RightSpacer previousDialogButton=Previous nextDialogButton=Next exitButton=Exit\n";

		// The words a text box shows: the text pieces of the rows cloned under its row layout (not
		// the row model, kept off, nor the reply buttons), joined by spaces.
		internal static string LaidOut(TextWithImages text) => string.Join(" ", text.GetRowLayout().Cast<Transform>()
			.Where(row => row.gameObject.activeSelf && row.GetComponent<FlowLayoutGroup>() != null)
			.SelectMany(row => row.GetComponentsInChildren<TMP_Text>(true)).Select(piece => piece.text));

		[Fact]
		public void ConversationSystem_ShowsTheLinesInOrder_ThenTheChosenRepliesSegment()
		{
			Setup(9109);
			// ResourceList is forced into existence before the view is loaded with Resources.Load.
			QuateVia.ResourceList.ForceInit();
			string resources = Path.Combine(Application.DataRoot, "Resources");
			Directory.CreateDirectory(resources);
			File.WriteAllText(Path.Combine(resources, "TestConversationView.prefab"), ConversationView);
			var system = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("TestConversationView")).GetComponent<ConversationSystem>();
			var conversation = new Conversation();
			// A [R] or [L] prefix marks which side is talking on that line.
			Assert.True(conversation.ParseConversation("@start\n[R]Hello there!\n[L]Hello, owl.\n[R]Where shall we go?\n.\n"
				+ "1: To the forest [forest]\n2: Nowhere\n\n@forest\n[R]The forest is dark.\n.\n"));
			var text = system.GetComponentInChildren<TextWithImages>(true);
			bool ended = false;
			using var errors = new LoggedMessages(LogType.Error);

			// The callback given to BeginConversation sets ended, so the test can tell when the
			// conversation's end has been reported.
			Assert.True(system.BeginConversation(conversation, "start", () => ended = true));
			var shown = new List<(ConversationSystem.TalkingSide, string)>();
			// Side and words are recorded before each step forward, until the last line, which
			// holds the replies.
			while (system.CanGoForward)
			{
				shown.Add((system.TalkingPortraitSide, LaidOut(text)));
				system.GoForward();
			}
			Assert.Equal(new[] { (ConversationSystem.TalkingSide.Right, "Hello there!"), (ConversationSystem.TalkingSide.Left, "Hello, owl."),
				(ConversationSystem.TalkingSide.Right, "Where shall we go?") }, shown);
			// The last line holds the two replies and waits for one.
			Button[] replies = text.GetRowLayout().GetComponentsInChildren<Button>(true).Where(b => b.name.StartsWith("Reply")).ToArray();
			Assert.Equal(2, replies.Length);
			replies[0].onClick.Invoke();
			// The reply's number, "1", is kept as the last reply ID.
			Assert.Equal("1", system.LastPlayerReplyID);

			// Going forward after the reply shows the first line of the segment that reply names.
			system.GoForward();
			Assert.Equal("The forest is dark.", LaidOut(text));
			Assert.False(system.CanGoForward);
			// Reaching the last line does not end the conversation; the callback runs only on
			// CloseConversation.
			Assert.False(ended);
			system.CloseConversation();
			Assert.True(ended);
			Assert.Equal(0, system.DialogueCount);
			Assert.Empty(errors.messages);
		}

		[Fact]
		public void Conversation_SegmentWithoutItsDotLineIsDropped()
		{
			var conversation = new Conversation();
			// The "@whole" line begins a new segment even though "broken" never reached its "."
			// line.
			bool parsed = conversation.ParseConversation("@broken\nNo end here\n@whole\nFine.\n.\n");

			// Parsing still reports success, although one segment is lost.
			Assert.True(parsed);
			Assert.Null(conversation.GetConversationSegment("broken"));
			Assert.Equal("Fine.", conversation.GetConversationSegment("whole").text);
		}
	}
}
