// Part 005, the start and the core: boot, player and user records, levels, mini logs and game logs,
// each through the game's own code on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.files;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.GraphoTools.serialization;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.User;
using QuateVia.user;
using QuateVia.ZalnenorTools.serialization;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Shares the Engine collection with the adaptation tests, so the two classes do not run at the
    /// same time while each resets the static engine.
    /// </summary>
    [Collection("Engine")]
    public class CoreTests
    {
        /// <summary>
        /// Each process gets its own temporary folder, kept apart from the adaptation tests'
        /// folder.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "quatevia-core-" + Environment.ProcessId);

        /// <summary>
        /// Resolved from this source file's compile-time path, two folders up and into
        /// 005_QuateVia/Resources, as in the adaptation tests.
        /// </summary>
        static string ResourcesFolder([CallerFilePath] string here = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "005_QuateVia", "Resources"));

        // What the first scene does: a fresh engine, the game's resources, and the initializer.
        static void Boot()
        {
            // The variables are set on every boot, not only when unset, so values left by an
            // earlier test or class are replaced with this class's folders; the config folder is
            // created before it is named.
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Root, "unity"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", ResourcesFolder());
            EngineLoop.Reset();
            // Initialize runs on the freshly reset engine, and the first test checks that a second
            // call keeps the existing instances.
            EkapeliInitializer.Initialize();
        }

        /// <summary>
        /// This is level text as GameLevels.Load reads it: a # line names a level as stream:name,
        /// key: value lines follow, and lines after content: are its raw content. Both levels fall
        /// in the Letters stream.
        /// </summary>
        const string LevelsText = @"
[DefaultSettings]
#Letters:a_o
visibleName: a o
template: ClassicGame-Grouped
content:
a, o | e u
#Letters:e_u
template: ClassicGame
content:
e u
";

        [Fact]
        public void Initialize_LeavesGameSettingsAndSaver_AndASecondCallChangesNothing()
        {
            Boot();
            Game game = Game.Instance;
            PlayerDataSaver saver = PlayerDataSaver.Instance;

            Assert.IsType<Ekapeli>(game);
            // The initializer is expected to select Ekapeli_NEWADVENT, and the auto-login test
            // below also reads LaunchConfig.Instance.gameID.
            Assert.Equal(GameID.Ekapeli_NEWADVENT, LaunchConfig.Instance.gameID);
            Assert.NotNull(GameSettings.generalSettings);
            Assert.NotNull(saver);
            Assert.NotNull(GameLevels.Instance.GetLevel("Practice:classic", false));

            EkapeliInitializer.Initialize();
            Assert.Same(game, Game.Instance);
            Assert.Same(saver, PlayerDataSaver.Instance);
        }

        [Fact]
        public void Player_SavedByPlayerHandler_LoadsBackWithProgressAndCoins()
        {
            Boot();
            var player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Aino";
            player.progress.ChangeCoinCount(12);
            player.progress.SetSetting(ProgressID.LevelSetName, "Letters");
            // There are two saves: the player file gives back id and name, while coins and
            // settings are checked only after LoadLocalPlayerProgress below.
            PlayerHandler.SavePlayerToDisk(player);
            player.SaveLocalData();

            var loaded = new Player();
            // The player is read back from the raw bytes of its file through a blank Player, not
            // through PlayerHandler.
            loaded.Deserialize(FileOperations.ReadBinaryFileBytesAuto(PlayerHandler.GetPlayerFile(player.playerID)));
            Assert.Equal(player.playerID, loaded.playerID);
            Assert.Equal("Aino", loaded.playerName);
            loaded.LoadLocalPlayerProgress();
            Assert.Equal(12, loaded.progress.CoinCount);
            Assert.Equal("Letters", loaded.progress.GetSetting(ProgressID.LevelSetName, ""));
        }

        [Fact]
        public void SavedSettingValues_ReadBackEnumsAndTheGamesOwnTypes_AndRefuseAForeignTypeInTheirBytes()
        {
            object RoundTrip(DataType type, object value)
            {
                // Writes the value, rewinds to the start and reads it back with the same DataType;
                // without the rewind the reader would begin at the end of the data.
                var stream = new MemoryStream();
                ZalnenorSerializer.Write(new BinaryWriter(stream), type, value);
                stream.Position = 0;
                return ZalnenorSerializer.Read(new BinaryReader(stream), type);
            }
            Assert.Equal(TutorialKey.FirstPetAcquired, RoundTrip(DataType.ENUM, TutorialKey.FirstPetAcquired));
            // OTHER_OBJECT carries one of the game's own types, and the MapVar read back must keep
            // its value b.
            Assert.Equal("b", ((QuateVia.adventuremap.MapVar)RoundTrip(DataType.OTHER_OBJECT, new QuateVia.adventuremap.MapVar("a", "b"))).value);

            // The same layout with a framework type in the formatter's bytes, as an altered file holds it.
            var foreign = new MemoryStream();
            new BinaryFormatter().Serialize(foreign, new SortedSet<string> { "a" });
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // BinaryWriter writes the int as four little-endian bytes, giving the length prefix
            // ahead of the formatter's bytes; the stream is rewound before Read.
            writer.Write((int)foreign.Length);
            writer.Write(foreign.ToArray());
            data.Position = 0;
            Assert.Throws<SerializationException>(() => ZalnenorSerializer.Read(new BinaryReader(data), DataType.OTHER_OBJECT));
        }

        [Fact]
        public void UsersAndAutoLogin_AreSavedAndReadBack_AndAnotherGamesAutoLoginIsRefused()
        {
            Boot();
            UserHandler.CreateInstance();
            var kept = new User(7001, "parent@example.org");
            var gone = new User(7002, "other@example.org");
            UserHandler.Instance.AddUser(kept);
            UserHandler.Instance.AddUser(gone);
            UserHandler.Instance.DeleteUser(gone); // rewrites the users file

            UserHandler.CreateInstance(); // reads it back
            Assert.True(UserHandler.Instance.HasUser(7001));
            Assert.False(UserHandler.Instance.HasUser(7002));
            Assert.True(UserHandler.Instance.HasUser(0)); // the local account is always there

            // An auto-login saved under the running game's id must come back with its user.
            new AutoLoginManager().SaveAutoLogin(new ProtoUserAutoLogin { userID = 7001, gameID = (int)LaunchConfig.Instance.gameID });
            Assert.Equal(7001, new AutoLoginManager().GetAutoLogin().userID);

            // The same user saved under GameID.UnitTestGame, the id of another game, must not be
            // returned.
            new AutoLoginManager().SaveAutoLogin(new ProtoUserAutoLogin { userID = 7001, gameID = (int)GameID.UnitTestGame });
            Assert.Null(new AutoLoginManager().GetAutoLogin()); // and the file is gone
            Assert.Null(new AutoLoginManager().GetAutoLogin());
        }

        [Fact]
        public void GameLevels_ParsesTemplatesAndContent_AndRefusesAMalformedLine()
        {
            Boot();
            var levels = new GameLevels();
            levels.Load(LevelsText, "test levels");

            // The ClassicGame-Grouped template is expected to give the ClassicGame module with the
            // grouped-sets adaptation, while the content line stays exactly as written.
            GameLevel grouped = levels.GetLevel("Letters:a_o");
            Assert.Equal(IngameModule.ClassicGame, grouped.moduleSettings.gameModule);
            Assert.Equal(AdaptationType.GroupedSetsAdaptation, grouped.settings.adaptationSettings.adaptation);
            Assert.Equal(new List<string> { "a, o | e u" }, grouped.contentRawData);
            // Letters:a_o and Letters:e_u both count in stream Letters, the part before the colon.
            Assert.Equal(2, levels.GetStream("Letters").streamLevels.Count);

            // A level that references another one may add adaptation params of its own.
            var referencing = new GameLevels();
            referencing.Load(LevelsText + "#Letters:a_o_fixed\nreferenceLevel: Letters:a_o\nadaptationParams: fixedOrder=true\n", "test levels");
            // GetAdaptationParam is read with false as its default, so true can only come from the
            // added fixedOrder=true line.
            Assert.True(referencing.GetLevel("Letters:a_o_fixed").settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, false));

            // A block comment closed on its own opening line, or at the end of a text line, ends there.
            var commented = new GameLevels();
            commented.Load("/* one line */\n/* two\nlines */\n" + LevelsText, "test levels");
            // Both comment forms come before the level text, and the stream must still hold
            // exactly the two levels.
            Assert.Equal(2, commented.GetStream("Letters").streamLevels.Count);

            var broken = new GameLevels();
            // The third line has no colon, so Load must throw an IOException whose message
            // contains Unrecognized line.
            var e = Assert.Throws<IOException>(() => broken.Load("#Letters:x\ntemplate: ClassicGame\nno colon here\n", "broken levels"));
            Assert.Contains("Unrecognized line", e.Message);
        }

        [Fact]
        public void MiniLog_OfALevel_IsSavedForThePlayerAndReadBack()
        {
            Boot();
            var player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            PlayerHandler.CurrentPlayer = player;
            GameLevel level = GameLevels.Instance.GetLevel("Practice:classic");
            // cat is the only target, and dog is the item the player picks first.
            var cat = new TrialItem("cat", "cat") { isTarget = true };
            var trial = new Trial();
            trial.AddItems(new[] { cat, new TrialItem("dog", "dog") });

            var log = new MiniLog();
            // Unix time in milliseconds; the log read back must carry this exact value as
            // startDate.
            long start = DateTime.UtcNow.UnixTimeStampMilliSeconds();
            log.StartLog(level, start);
            log.StartTrial(trial, trial.Items);
            log.PlayerSelectedAnswer("dog", TrialResult.Wrong, TrialResult.Undetermined);
            log.PlayerSelectedAnswer("cat", TrialResult.Wrong, TrialResult.Wrong); // not counted after a wrong pick
            // The first of the three spans is the trial time: 3 seconds here, read back as 3f
            // below.
            log.TrialFinished(TrialResult.Wrong, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2), TimeSpan.Zero);
            log.EndLevel();

            // Assert.Single checks that there is exactly one log and returns it.
            ProtoMiniLog read = Assert.Single(new MiniLogs(player.playerID).miniLogs); // read from its file
            Assert.Equal(start, read.startDate);
            Assert.Equal(level.FullName, read.levelName);
            ProtoMiniLogTrial readTrial = Assert.Single(read.trials);
            Assert.Equal("cat", readTrial.target);
            Assert.Equal("dog", readTrial.answer);
            Assert.False(readTrial.answerWasCorrect);
            Assert.Equal(3f, readTrial.trialTime);

            // An older version's archive, met while no player is selected, stays until its log is written.
            PlayerHandler.ExitPlayer();
            FileInfo archive = DataStorage.Instance.GetPlayerGameFile(player.playerID, MiniLogs.UNSYNCHED_MINILOGS_DIR + "/old.mla");
            // Starts one minute, 60000 ms, before the first log's start.
            var older = new ProtoMiniLog { startDate = start - 60000, levelName = level.FullName };
            FileOperations.WriteBinaryFileAuto(QuateVia.GraphoTools.serialization.ProtoSerializer.SerializeProtoObject(
                new ProtoMiniLogArchive { playerID = player.playerID, miniLogs = new List<ProtoMiniLog> { older } }), archive, FileFlags.CreateDirectory);
            new MiniLogs(player.playerID);
            // FileInfo caches file state, so Refresh makes Exists reflect the disk after the
            // MiniLogs load with no player selected.
            archive.Refresh();
            Assert.True(archive.Exists);
            PlayerHandler.CurrentPlayer = player;
            // With the player current again, the archived older log is read along with the one
            // written above, giving 2.
            Assert.Equal(2, new MiniLogs(player.playerID).miniLogs.Count);
        }

        [Fact]
        public void GameLog_WritesItsZip_WithTheSessionAndLevelJson()
        {
            Boot();
            const long playerID = 7100;
            GameLog session = GameLog.StartLog(GameLogType.Session, GameID.Ekapeli_NEWADVENT, 0, playerID, null);
            session.StartScene("SponsorScreen");
            session.EndScene();
            session.EndLog();

            GameLog levelLog = GameLog.StartLog(GameLogType.Level, GameID.Ekapeli_NEWADVENT, 0, playerID, null);
            levelLog.StartLevel(GameLevels.Instance.GetLevel("Practice:classic"));
            // The level's end carries a result parameter, Passed, which must then appear in the
            // level log's JSON.
            levelLog.EndLevel(new List<LogEventParameter> { new LogEventParameter("result", LevelResult.Passed.ToString()) });
            levelLog.EndLog();

            // The session log must hold SceneStart, and the level log must hold LevelStart, the
            // level's name and the result.
            Assert.Contains("SceneStart", ReadLog(playerID, session.GetLogFileName()));
            string levelJson = ReadLog(playerID, levelLog.GetLogFileName());
            Assert.Contains("LevelStart", levelJson);
            Assert.Contains("Practice:classic", levelJson);
            Assert.Contains("Passed", levelJson);

            // The session a player's choice opens mid-scene (StartSession) saw no scene start: the scene's end
            // (as a level is started) is logged without an error.
            using var exceptions = new LoggedMessages(LogType.Exception);
            // Uses a different player, 7101, from the one whose logs were written above.
            GameLogger.instance.CreateSession(0, playerID + 1);
            GameLogger.instance.EndScene();
            Assert.Empty(exceptions.messages);
        }

        [Fact]
        public void MenuManager_OpensTheShippedConfirmDialog_AndAnswersWhenItCloses()
        {
            Boot();
            var answers = new List<bool>();
            // answers.Add is the callback, so each closing appends its answer: true for Accept,
            // false for Cancel.
            MenuManager.Instance.ShowConfirmDialog("Quit", "Quit the game?", answers.Add);
            var dialog = MenuManager.Instance.GetTopmostMenu().GetComponent<QuateVia.ui.menus.ConfirmDialog>();
            Assert.Equal("Quit the game?", dialog.question.text);
            dialog.Accept();
            Assert.False(MenuManager.Instance.InMenus());

            // The same dialog comes back for the next question; cancelling answers no.
            MenuManager.Instance.ShowConfirmDialog("Delete", "Delete the player?", answers.Add);
            // The same object as before is shown, so the dialog is reused rather than created
            // again.
            Assert.Same(dialog, MenuManager.Instance.GetTopmostMenu().GetComponent<QuateVia.ui.menus.ConfirmDialog>());
            dialog.Cancel();
            Assert.Equal(new[] { true, false }, answers);
            Assert.False(dialog.gameObject.activeSelf);
        }

        static string ReadLog(long playerID, string name)
        {
            // The zip is named after the log plus .zip, in the player's unsynched logs folder, and
            // the entry read is named after the log plus .log.
            string zip = Path.Combine(DataStorage.Instance.GetUnsynchedLogsDir(playerID).FullName, name + ".zip");
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            using (var reader = new StreamReader(archive.GetEntry(name + ".log").Open()))
                return reader.ReadToEnd();
        }
    }
}
