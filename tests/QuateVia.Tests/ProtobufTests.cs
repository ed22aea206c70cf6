/*
 * Save records of 001 written and read back through 003's SaveDataSerializer: a player's save, the
 * users file, the analysis record with mini logs, and the reader's handling of unknown fields and
 * of a truncated stream.
 */
using System.Collections.Generic;
using System.IO;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Each test builds records, sends them through RoundTrip and then checks chosen fields on what
    /// comes back, so a test fails either on a byte mismatch or on a wrong field value.
    /// </summary>
    public class ProtobufTests
    {
        /// <summary>
        /// A single serializer is shared by every test through these helpers, so every record type
        /// here must be known to it.
        /// </summary>
        static readonly SaveDataSerializer model = new SaveDataSerializer();

        /// <summary>
        /// Writes one record into a fresh MemoryStream; ToArray copies the written bytes out before
        /// the using block disposes the stream.
        /// </summary>
        static byte[] Save(object obj)
        {
            using (var stream = new MemoryStream())
            {
                model.Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        static T Load<T>(byte[] bytes)
        {
            // Deserialize is passed null as the existing value, so it builds a new object of T;
            // the cast fails if the reader gives back another type.
            using (var stream = new MemoryStream(bytes))
                return (T)model.Deserialize(stream, null, typeof(T));
        }

        /// <summary>
        /// Reads bytes back and checks that writing the result gives the same bytes, so no field
        /// written is lost on reading.
        /// </summary>
        static T RoundTrip<T>(T obj)
        {
            byte[] bytes = Save(obj);
            T read = Load<T>(bytes);
            // Comparing bytes rather than objects needs the writer to be deterministic: the same
            // field values must always give the same field order and encoding, dictionaries
            // included.
            Assert.Equal(bytes, Save(read));
            return read;
        }

        [Fact]
        public void PlayerSaveReadsBackEqual()
        {
            var player = new ProtoPlayer { playerID = 42, playerName = "Aino", gender = 1, timeStamp = 1700000000000, isShared = true };
            // The repeated 7 and the negative -3 show that the list keeps duplicates, order and
            // signed values.
            var avatar = new ProtoAvatarSettings { playerID = 42, gender = 1, equippedItems = new List<int> { 7, 7, -3 }, newAvatarHeadModel = 2 };
            var level = new ProtoPlayedLevel { levelName = "Letters_1", timesTried = 3, timesPassedOrSkipped = 1 };
            // Percentage is only asserted after reading, so whatever it is derived from must
            // survive the round trip.
            level.levelResults.Add(new ProtoPlayedLevelResult(8, 2, 1700000000001));
            level.levelResults.Add(new ProtoPlayedLevelResult(10, 0, 1700000000002));
            var progress = new ProtoPlayerProgress
            {
                playerID = 42, coinCount = 15, timeStamp = 1700000000003, graphoPoints = 99,
                progressData = new List<ProtoPlayerProgressData> { new ProtoPlayerProgressData { progressID = 5, dataType = 2, bytes = new byte[] { 1, 0, 255 } } },
                playedLevels = new ProtoPlayedLevels { levels = new Dictionary<string, ProtoPlayedLevel> { { "Letters_1", level } } },
            };

            Assert.Equal("Aino", RoundTrip(player).playerName);
            Assert.Equal(new List<int> { 7, 7, -3 }, RoundTrip(avatar).equippedItems);
            ProtoPlayerProgress read = RoundTrip(progress);
            // The zero and the 255 check that bytes are kept as raw data, not cut short or
            // changed.
            Assert.Equal(new byte[] { 1, 0, 255 }, read.progressData[0].bytes);
            // The level is found again under its dictionary key, so keys are read back as well as
            // values.
            ProtoPlayedLevel readLevel = read.playedLevels.levels["Letters_1"];
            Assert.Equal(3, readLevel.timesTried);
            Assert.Equal(0.8f, readLevel.levelResults[0].Percentage);
            Assert.Equal(1700000000002, readLevel.levelResults[1].timeStamp);
        }

        [Fact]
        public void UsersFileReadsBackEqual()
        {
            var user = new ProtoUser
            {
                userID = 9, userName = "teacher", refreshToken = "token", userType = 2, timeStamp = 5,
                gameIDs = new List<long> { 1, 2 }, currentPlayerGroupID = 77,
                playerGroupRights = new List<ProtoPlayerGroupRights> { new ProtoPlayerGroupRights { userID = 9, groupID = 77, rightsType = 3 } },
            };
            // The second user's empty name must come back as "" and not null, as the last
            // assertion requires.
            var save = new ProtoUsersSave { users = new List<ProtoUser> { user, new ProtoUser { userID = 10, userName = "" } } };

            ProtoUsersSave read = RoundTrip(save);
            Assert.Equal(2, read.users.Count);
            Assert.Equal("teacher", read.users[0].userName);
            Assert.Equal(77, read.users[0].playerGroupRights[0].groupID);
            Assert.Equal("", read.users[1].userName);
        }

        [Fact]
        public void AnalysisWithMiniLogsReadsBackEqual()
        {
            var log = new ProtoMiniLog { startDate = 1700000000000, levelName = "Fluency_2", levelTime = 31.5f };
            log.trials.Add(new ProtoMiniLogTrial { target = "a|o", answer = "a", answerWasCorrect = true, trialTime = 2.5f, trialSelectableTime = 1.5f });
            // answerWasCorrect is left at its default here, so only the first trial counts as
            // correct; the total trial time 2.5 + 4 = 6.5 shows that selectable and pause times
            // are not added to it.
            log.trials.Add(new ProtoMiniLogTrial { target = "e", answer = "i|e", trialTime = 4f, pauseTime = 1f });
            var distractor = new ProtoItemDistractorKnowledge("a") { timesAppearedAsTarget = 4, timesCorrectAsTarget = 3 };
            distractor.distractorData["o"] = new ProtoDistractorData { timesAppearedInAllTrials = 4, timesWronglySelected = 1 };
            // The "Menu" entry holds 0, which checks that a zero value still keeps its key after
            // reading.
            var data = new ProtoAnalysisData
            {
                playerID = 42, totalGameTime = 60000,
                moduleTimes = new Dictionary<string, ProtoModuleTime> { { "Map", (ProtoModuleTime)60000L }, { "Menu", (ProtoModuleTime)0L } },
                itemKnowledge = new Dictionary<string, ProtoItemKnowledge> { { "a", new ProtoItemKnowledge("a") { itemKnowledge = 0.75f, shownCount = 4 } } },
                itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge> { { "a", distractor } },
                dimensionAdaptationStates = new List<ProtoDimensionAdaptationState> { new ProtoDimensionAdaptationState { date = 638000000000000000, totalPlayTime = 60000, dimensions = new short[] { 3, 0, -1 } } },
                miniLogs = new List<ProtoMiniLog> { log },
            };

            ProtoAnalysisData read = RoundTrip(data);
            Assert.Equal(60000L, (long)read.moduleTimes["Map"]);
            Assert.Equal(0L, (long)read.moduleTimes["Menu"]);
            Assert.Equal(1, read.itemDistractorKnowledge["a"].distractorData["o"].timesWronglySelected);
            Assert.Equal(new short[] { 3, 0, -1 }, read.dimensionAdaptationStates[0].dimensions);
            ProtoMiniLog readLog = read.miniLogs[0];
            Assert.Equal(1, readLog.GetCorrectTrialCount());
            Assert.Equal(6.5f, readLog.GetTotalTrialTime());
            Assert.Equal("i|e", readLog.trials[1].answer);

            // The same log object is written a second time inside an archive, so a mini log must
            // read back the same whatever record holds it.
            var archive = RoundTrip(new ProtoMiniLogArchive { playerID = 42, miniLogs = new List<ProtoMiniLog> { log } });
            Assert.Equal(31.5f, archive.miniLogs[0].GetLevelTime());
        }

        [Fact]
        public void UnknownFieldIsSkipped()
        {
            // Only gameID and userID are set, and both must still be read correctly after the
            // unknown field.
            byte[] bytes = Save(new ProtoUserAutoLogin { gameID = 3, userID = 9 });
            // Field 9 as a length-delimited string "new", as a later version might add it.
            byte[] extended = new byte[bytes.Length + 5];
            // The tag 9 << 3 | 2 is 74, which is field 9 with wire type 2. It is followed by the
            // length 3 and then three bytes, five bytes in all, and that is why the array is grown
            // by 5.
            new byte[] { 9 << 3 | 2, 3, (byte)'n', (byte)'e', (byte)'w' }.CopyTo(extended, 0);
            // The known fields come after the unknown one, so the reader must skip it and keep
            // going rather than stop.
            bytes.CopyTo(extended, 5);

            ProtoUserAutoLogin read = Load<ProtoUserAutoLogin>(extended);
            Assert.Equal(3, read.gameID);
            Assert.Equal(9, read.userID);
        }

        [Fact]
        public void TruncatedStreamThrows()
        {
            // The name's length prefix promises 4 bytes, of which only 2 are left.
            byte[] bytes = Save(new ProtoPlayer { playerID = 42, playerName = "Aino" });
            // bytes[..^4] drops the last four bytes. ThrowsAny also accepts a type derived from
            // EndOfStreamException.
            Assert.ThrowsAny<EndOfStreamException>(() => Load<ProtoPlayer>(bytes[..^4]));
        }
    }
}
