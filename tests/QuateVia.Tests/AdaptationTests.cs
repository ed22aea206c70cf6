// Adaptation (005 QuateVia.adaptation): the adaptation a level gets, letter, syllable and word
// trials built from content, the psi threshold model, distractors, through the game's own code on
// the engine stand-in, with the content files of 005_QuateVia/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Tests in the xUnit collection named Engine do not run in parallel with one another, which
    /// matters because these tests share static engine and player state, and most of them reset it
    /// through NewPlayer.
    /// </summary>
    [Collection("Engine")]
    public class AdaptationTests
    {
        /// <summary>
        /// The process id keeps the folders of two test runs at the same time apart, and the folder
        /// is used only for variables not already set from outside.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "quatevia-adaptation-" + Environment.ProcessId);

        /// <summary>
        /// A static constructor runs once, before the first test of this class, so the variables
        /// are in place before any engine call here; data and config keep a value set from outside,
        /// while resources always point at the game's content.
        /// </summary>
        static AdaptationTests()
        {
            if (Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") == null)
                Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Root, "unity"));
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", ContentFolder());
        }

        /// <summary>
        /// Incremented by each NewPlayer, so every test gets a player id of its own: 9301, then
        /// 9302 and so on, in the order the tests run.
        /// </summary>
        static long playerID = 9301;

        /// <summary>
        /// The game's content files, 005_QuateVia/Resources beside this folder's tests.
        /// </summary>
        static string ContentFolder([CallerFilePath] string here = null)
        {
            // CallerFilePath fills in this source file's path at compile time, so the folder is
            // found in the source tree rather than beside the built assembly: for
            // /src/tests/QuateVia.Tests/AdaptationTests.cs the two steps up give
            // /src/005_QuateVia/Resources.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "005_QuateVia", "Resources"));
        }

        /// <summary>
        /// A fresh player, so knowledge set by one test does not reach another.
        /// </summary>
        static Player NewPlayer(params string[] knownItems)
        {
            // Each call starts from a reset engine with the settings of GameID.Ekapeli_alku,
            // allows both letter cases, and gives every named item knowledge 10, which the tests
            // below treat as known.
            EngineLoop.Reset();
            GameSettings.LoadSettings(GameID.Ekapeli_alku);
            ResourceList.ForceInit();
            Player player = new Player(playerID++);
            PlayerHandler.CurrentPlayer = player;
            player.progress.SetSetting(ProgressID.letterCase, ItemCase.Both);
            foreach (string item in knownItems)
                PlayerKnowledge.ChangeKnowledge(item, 10);
            return player;
        }

        static GameLevel Level(string template, params string[] content)
        {
            // The strings are appended to contentRawData as given, unparsed, and a single string
            // may hold several items, as in the DortaLix test.
            GameLevel level = new GameLevel(template);
            level.contentRawData.AddRange(content);
            return level;
        }

        [Fact]
        public void LevelGetsTheAdaptationOfItsTypeAndUndefinedIsRefused()
        {
            NewPlayer();
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(Level("AuditoryDetectionTest", "plain", "tone1", "tone2"));
            Assert.IsType<AuditoryDetectionAdaptation>(adaptation);
            // An auditory detection level is expected to run 33 trials, and the psi test below
            // counts down from the same number.
            Assert.Equal(33, adaptation.GetTrialsLeft());
            Assert.Equal(typeof(LetterAdaptation), AdaptationType.LetterAdaptation.GetAdaptationClass());
            // UNDEFINED has no class behind it, so asking for one must throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => AdaptationType.UNDEFINED.GetAdaptationClass());
        }

        [Fact]
        public void LetterTrialHasTargetAndDistractorsAndFollowsTheRecentResults()
        {
            NewPlayer("A", "I", "S");
            foreach (string learning in new[] { "U", "L", "O" })
                PlayerKnowledge.ChangeKnowledge(learning, 2);
            var adaptation = (LetterAdaptation)AdaptationBase.CreateAdaptationInstance(Level("DortaLixLetters", "a", "i", "s", "u", "l", "o"));
            string[] known = { "A", "I", "S" };

            // Four first answers right: the next target is a letter still being learned.
            for (int i = 0; i < 4; i++)
                Answer(adaptation, TrialResult.CorrectOnFirst);
            Trial hard = adaptation.GetNextTrial();
            Assert.DoesNotContain(hard.firstTarget.RichText, known);
            Assert.Single(hard.GetTargets());
            Assert.NotEmpty(hard.GetDistractors());
            Assert.DoesNotContain(hard.GetDistractors(), d => d.RichText == hard.firstTarget.RichText);
            // The hard trial is finished before more are asked for, because each GetNextTrial is
            // paired with one TrialFinished, the same pairing Answer keeps.
            adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);

            // Four first answers wrong (each wrong trial comes back once and is then answered):
            // the next target is a known letter.
            for (int i = 0; i < 4; i++)
            {
                Answer(adaptation, TrialResult.Wrong);
                Answer(adaptation, TrialResult.CorrectOnFirst);
            }
            Trial easy = adaptation.GetNextTrial();
            Assert.Contains(easy.firstTarget.RichText, known);
        }

        static void Answer(AdaptationBase adaptation, TrialResult result)
        {
            // Takes the next trial and finishes it at once with the given result; the trial itself
            // is not inspected, only its effect on what comes after.
            adaptation.GetNextTrial();
            adaptation.TrialFinished(result, 1);
        }

        [Fact]
        public void PsiThresholdFallsWithRightAnswersAndRisesWithWrongOnes()
        {
            NewPlayer();
            // There are eleven content lines: the plain sound, then tone1 to tone10. A trial's
            // target is the tone named by stimulusLevel, e.g. tone4 when stimulusLevel is 4.
            string[] content = new[] { "plain" }.Concat(Enumerable.Range(1, 10).Select(i => "tone" + i)).ToArray();
            var right = (AuditoryDetectionAdaptation)AdaptationBase.CreateAdaptationInstance(Level("AuditoryDetectionTest", content));
            // Two adaptations on the same content are used, one fed only right answers and one
            // only wrong ones, so their thresholds can be compared after eight results each.
            var wrong = (AuditoryDetectionAdaptation)AdaptationBase.CreateAdaptationInstance(Level("AuditoryDetectionTest", content));

            Trial first = right.GetNextTrial();
            // The trial must hold two items, of which exactly one is a target.
            Assert.Equal(2, first.Items.Count);
            Assert.Equal("tone" + right.stimulusLevel, first.GetTargets().Single().name);
            // This is read right after GetNextTrial, and the final readings are taken at the same
            // point, after a ninth GetNextTrial, so the values are comparable.
            double startThreshold = Threshold(right);
            right.TrialFinished(TrialResult.CorrectOnFirst, 1);
            wrong.GetNextTrial();
            wrong.TrialFinished(TrialResult.Wrong, 1);
            for (int i = 0; i < 7; i++)
            {
                right.GetNextTrial();
                right.TrialFinished(TrialResult.CorrectOnFirst, 1);
                wrong.GetNextTrial();
                wrong.TrialFinished(TrialResult.Wrong, 1);
            }
            right.GetNextTrial();
            wrong.GetNextTrial();

            Assert.True(Threshold(right) < startThreshold);
            Assert.True(Threshold(wrong) > startThreshold);
            Assert.True(right.stimulusLevel < wrong.stimulusLevel);
            // Nine trials were requested but only eight finished, and 33 - 8 = 25 left shows that
            // only finished trials are counted.
            Assert.Equal(33 - 8, right.GetTrialsLeft());
        }

        static double Threshold(AuditoryDetectionAdaptation adaptation)
        {
            // Single throws unless exactly one threshold entry is present, and the invariant
            // culture parses a decimal point the same under any locale.
            string value = adaptation.GetTrialAdaptationParams(TrialResult.CorrectOnFirst).Single(p => p.key == "threshold").value;
            return double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void SyllableAndWordDistractorsNeverRepeatTheTarget()
        {
            // The generators draw at random, so each is drawn 200 times; a single draw could match
            // the expectation by chance.
            for (int i = 0; i < 200; i++)
            {
                Assert.NotEqual("sa", FinnishSyllableDistractorGenerator.GetRandomDistractor("sa", "CV", false, null));
                Assert.DoesNotContain("ta-lo", FinnishWordDistractorGenerator.GetRandomDistractorWords("ta-lo", "CV-CV", 3, 1));
            }
        }

        [Fact]
        public void SyllableAndWordLevelsBuildTrialsFromTheirContentFiles()
        {
            NewPlayer("s", "a", "i", "u", "o", "e", "l", "t", "k", "CV", "V", "CVC");
            foreach (int dimension in new[] { 1, 2 })
            {
                GameLevel level = Level("Classic-Dimension");
                // The onlyDimension setting confines the level to one dimension: 1 is expected to
                // give a syllable trial and 2 a word trial, matched below against syllables.txt
                // and words.txt.
                level.settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyDimension, dimension);
                AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(level);
                Trial trial = adaptation.GetNextTrial();
                string target = trial.firstTarget.RichText;
                string file = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES"), "levels", dimension == 1 ? "syllables.txt" : "words.txt"));
                // Hyphens are removed so a split entry matches its joined target: if the file
                // holds " ta-lo", the searched text holds " talo". The leading space makes the
                // target match from the start of an entry.
                Assert.Contains(" " + target, file.Replace("-", ""));
                Assert.NotEmpty(trial.GetDistractors());
            }
        }

        [Fact]
        public void WordFormingGivesAWrongWordItsSecondTryThenMovesOn()
        {
            NewPlayer();
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(Level("WordForming", "ta lo", "ka la"));
            Assert.IsType<WordFormingAdaptation>(adaptation);

            // The parts are joined into the word to form, and the words come in content order.
            Assert.Equal("talo", adaptation.GetNextTrial().firstTarget.name);
            // This is read after the first trial is handed out, so only the second word is left;
            // the wrong answer below adds a retry, raising the count to 2.
            Assert.Equal(1, adaptation.GetTrialsLeft());
            adaptation.TrialFinished(TrialResult.Wrong, 1);
            Assert.Equal(2, adaptation.GetTrialsLeft());
            Trial again = adaptation.GetNextTrial();
            Assert.Equal("talo", again.firstTarget.name);
            // A tryCount of 1 marks the repeated trial; after its second wrong answer the word is
            // not asked again and the next content word follows.
            Assert.Equal(1, again.tryCount);
            adaptation.TrialFinished(TrialResult.Wrong, 1);
            Assert.Equal("kala", adaptation.GetNextTrial().firstTarget.name);
        }

        [Fact]
        public void DortaLixLevelAsksItsOwnLettersUntilTheGameEndsIt()
        {
            NewPlayer();
            // One content line holds five letters separated by spaces, and every target and
            // distractor must come from them.
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(Level("DortaLixDimension", "a b c d e"));
            Assert.IsType<DortaLixAdaptation>(adaptation);
            for (int i = 0; i < 5; i++)
            {
                Trial trial = adaptation.GetNextTrial();
                Assert.Contains(trial.firstTarget.name, new[] { "a", "b", "c", "d", "e" });
                Assert.DoesNotContain(trial.GetDistractors(), d => d.name == trial.firstTarget.name);
                // The pick is reported as right, with the target as the only answer and the
                // trial's own distractors, before the trial is finished.
                adaptation.PlayerSelectedAnswer(trial.firstTarget.name, true, 1, new List<string> { trial.firstTarget.name }, trial.GetDistractors().Select(d => d.name).ToList(), 1);
                adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
            }
            // A count of int.MaxValue shows that the adaptation sets no limit of its own.
            Assert.Equal(int.MaxValue, adaptation.GetTrialsLeft());

            // Two letters give one distractor, however many the right answers have earned.
            adaptation = AdaptationBase.CreateAdaptationInstance(Level("DortaLixDimension", "f g"));
            for (int i = 0; i < 4; i++)
            {
                Trial trial = adaptation.GetNextTrial();
                Assert.Equal(new[] { trial.firstTarget.name == "f" ? "g" : "f" }, trial.GetDistractors().Select(d => d.name));
                adaptation.PlayerSelectedAnswer(trial.firstTarget.name, true, 1, new List<string> { trial.firstTarget.name }, trial.GetDistractors().Select(d => d.name).ToList(), 1);
                adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
            }
        }

        [Fact]
        public void EmptyDimensionContentIsRefused()
        {
            NewPlayer();
            var letters = new LetterContents("a A\ni I", null, 4, -1, new TargetSelector());
            // Only SyllableContents is expected to throw: the letter contents built first from two
            // valid lines are accepted, so the exception comes from the empty syllable text.
            Assert.Throws<ArgumentException>(() => new SyllableContents("", null, letters, new TargetSelector()));
        }
    }
}
