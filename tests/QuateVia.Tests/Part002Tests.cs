// Part 002 (shared utilities): save files, settings, sound, error reports, compression and encryption,
// each through 002's own code on the engine stand-in.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using QuateVia;
using QuateVia.compression;
using QuateVia.encryption;
using QuateVia.files;
using QuateVia.http;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Shares xUnit's "Engine" collection with other test classes, so none of them run in parallel
    /// while they change static state such as EngineLoop, the registered Game and
    /// LaunchConfig.Instance.
    /// </summary>
    [Collection("Engine")]
    public class Part002Tests
    {
        /// <summary>
        /// Per-process folder under the temp path that holds every file and data folder these tests
        /// create; the process id keeps two simultaneous runs on one machine apart.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "quatevia-part002-" + Environment.ProcessId);

        /// <summary>
        /// Runs once, before this class is first used; the variables are set before
        /// LaunchConfig.Instance is replaced and handed to DataStorage.CreateInstance, so anything
        /// those read from the environment already points under Root.
        /// </summary>
        static Part002Tests()
        {
            // The stand-in's data folders and, for DataStorage on Linux, the user's config folder.
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Root, "unity"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            LaunchConfig.Instance = new LaunchConfig(GameID.UnitTestGame);
            DataStorage.CreateInstance(LaunchConfig.Instance);
        }

        /// <summary>
        /// Smallest concrete Game: ActivateModule does nothing, and Awake registers the object as
        /// the game instance and takes errorLogger from an ErrorLog on the same GameObject, which
        /// is why tests needing a log add ErrorLog before TestGame.
        /// </summary>
        sealed class TestGame : Game
        {
            public override void ActivateModule(SceneName moduleType, bool force = false) { }

            void Awake()
            {
                _instance = this;
                errorLogger = GetComponent<ErrorLog>();
            }

            /// <summary>
            /// Public entry to OnApplicationPause, so a test can act out the app being suspended
            /// (true) and resumed (false).
            /// </summary>
            public void AppPause(bool pauseStatus) => OnApplicationPause(pauseStatus);
        }

        /// <summary>
        /// Each call makes a fresh GUID-named folder under Root and returns a FileInfo for name
        /// inside it without creating the file, so a name can be reused, as the flag loop does,
        /// without meeting an older file.
        /// </summary>
        static FileInfo NewFile(string name) =>
            new FileInfo(Path.Combine(Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName, name));

        [Fact]
        public void FileOperations_ReadsBackWhatItWrote_WithEachFlag()
        {
            // One 17-character phrase repeated 50 times gives 850 highly repetitive bytes, which
            // gzip must shrink for the Compression check below.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(System.Linq.Enumerable.Repeat("player progress; ", 50)));
            foreach (FileFlags flags in new[] { FileFlags.None, FileFlags.Compression, FileFlags.Encryption, FileFlags.CompressionAndEncryption })
            {
                FileInfo file = NewFile("save.dat");
                FileOperations.WriteBinaryFileAuto(data, file, flags);

                // The first stored byte is the flags value itself and the payload starts at index
                // 1, which is why the checks below slice from 1.
                byte[] raw = File.ReadAllBytes(file.FullName);
                Assert.Equal((byte)flags, raw[0]);
                Assert.Equal(data, FileOperations.ReadBinaryFileBytesAuto(file));
                if (flags == FileFlags.Compression)
                {
                    Assert.True(raw.Length < data.Length);
                    Assert.Equal(new byte[] { 0x1f, 0x8b }, raw[1..3]); // gzip magic
                }
                if (flags != FileFlags.None)
                    Assert.NotEqual(data, raw[1..]);
            }
        }

        [Fact]
        public void FileOperations_RefusesDamagedAndEmptyFiles()
        {
            byte[] data = Encoding.UTF8.GetBytes("stickers=12;coins=340");

            FileInfo encrypted = NewFile("encrypted.dat");
            FileOperations.WriteBinaryFileAuto(data, encrypted, FileFlags.Encryption);
            byte[] raw = File.ReadAllBytes(encrypted.FullName);
            File.WriteAllBytes(encrypted.FullName, raw[..^5]); // cut inside the last cipher block
            // A truncated ciphertext must surface as EncryptionTool.DecryptionException rather
            // than as wrong data.
            Assert.Throws<EncryptionTool.DecryptionException>(() => FileOperations.ReadBinaryFileBytesAuto(encrypted));

            FileInfo compressed = NewFile("compressed.dat");
            // A Compression flag byte followed by ten bytes that form no gzip stream; any
            // exception type is accepted here.
            File.WriteAllBytes(compressed.FullName, new byte[] { (byte)FileFlags.Compression, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
            Assert.ThrowsAny<Exception>(() => FileOperations.ReadBinaryFileBytesAuto(compressed));

            FileInfo empty = NewFile("empty.dat");
            File.WriteAllBytes(empty.FullName, new byte[0]);
            // A zero-length file has not even a flag byte and must be refused with exactly
            // IOException.
            Assert.Throws<IOException>(() => FileOperations.ReadBinaryFileBytesAuto(empty));

            // Data of zeroes only is taken for a broken save and not written (except in the Test edition).
            FileInfo zeroes = NewFile("zeroes.dat");
            // WriteBinaryFileRaw takes the file first and the bytes second, the reverse of
            // WriteBinaryFileAuto; sixteen zero bytes are the refused case.
            Assert.ThrowsAny<Exception>(() => FileOperations.WriteBinaryFileRaw(zeroes, new byte[16]));
            Assert.False(File.Exists(zeroes.FullName));
        }

        [Fact]
        public void LocalSettingsManager_SettingsSurviveARestart()
        {
            // A manager of this data folder (the common one may have moved since Instance was made).
            var settings = (LocalSettingsManager)Activator.CreateInstance(typeof(LocalSettingsManager), true);
            settings.MusicVolume = 0.25f;
            settings.EffectsVolume = 3f; // clamped to 1
            settings.UseOptimalResolution = true;

            // A second manager reads settings.ini anew, as the next start of the game does.
            var restarted = (LocalSettingsManager)Activator.CreateInstance(typeof(LocalSettingsManager), true);
            // The second manager has only settings.ini to go on, so these values show they were
            // written to disk when the properties were set.
            Assert.Equal(0.25f, restarted.MusicVolume);
            Assert.Equal(1f, restarted.EffectsVolume);
            Assert.True(restarted.UseOptimalResolution);
            // The raw text is checked as well, fixing the section and key names; musicVolume=0.25
            // also requires a dot as the decimal separator.
            string ini = File.ReadAllText(DataStorage.Instance.GetCommonFile("settings.ini").FullName);
            Assert.Contains("[VolumeSettings]", ini);
            Assert.Contains("musicVolume=0.25", ini);
        }

        [Fact]
        public void BaseSoundEngine_PlaysClipOnAnAudioSource_AndFreesTheChannelWhenItEnds()
        {
            EngineLoop.Reset();
            // Registers a TestGame as the game instance before the sound engine is created; no
            // ErrorLog is added here, so its errorLogger stays null.
            new GameObject("game").AddComponent<TestGame>();
            var mixer = new AudioMixer();
            // Set before the first Step, which runs Start and copies this volume into the mixer's
            // masterGain.
            LocalSettingsManager.Instance.MasterVolume = 0.5f;

            var go = new GameObject("sound");
            var engine = go.AddComponent<BaseSoundEngine>();
            engine.defaultAudioMixerGroup = mixer.FindMatchingGroups("Master")[0];
            EngineLoop.Step(); // Start: master gain from the settings, first channel

            Assert.True(mixer.GetFloat("masterGain", out float gain));
            Assert.Equal(BaseSoundEngine.VolumeToGain(0.5f), gain, 3);

            AudioClip bell = AudioClip.Create("bell", 4410, 1, 44100, false); // 0.1 s
            PlayingSound playing = engine.Play(bell, 0.4f, 1.5f);

            // Exactly one source after the first Play: the channel made in Start is used rather
            // than a new one being added.
            AudioSource source = Assert.Single(go.GetComponents<AudioSource>());
            Assert.Same(bell, source.clip);
            Assert.Equal(0.4f, source.volume);
            Assert.Equal(1.5f, source.pitch);
            Assert.Same(engine.defaultAudioMixerGroup, source.outputAudioMixerGroup);
            Assert.True(source.isPlaying);
            Assert.True(engine.IsPlaying());

            // A second sound while the first plays gets a channel of its own.
            engine.Play(AudioClip.Create("drum", 44100, 1, 44100, false));
            Assert.Equal(2, go.GetComponents<AudioSource>().Length);

            EngineLoop.Run(20); // past the bell's end: its channel is free again and is reused
            // A freed channel keeps its AudioSource but has its clip cleared.
            Assert.Null(source.clip);
            engine.Play(bell);
            // Still two sources: the bell goes onto the freed first source rather than a third
            // being added.
            Assert.Equal(2, go.GetComponents<AudioSource>().Length);
            Assert.Same(bell, source.clip);
        }

        [Fact]
        public void ErrorLog_FormatsAReportFromALoggedError()
        {
            EngineLoop.Reset();
            var go = new GameObject("game");
            var log = go.AddComponent<ErrorLog>();
            var game = go.AddComponent<TestGame>();
            EngineLoop.Step();

            // Called directly with the (message, stack trace, type) arguments of Unity's log
            // callback.
            log.LogHandler("Level file missing: level_12", "at LevelLoader.Load()", LogType.Error);
            log.LogHandler("Level file missing: level_12", "at LevelLoader.Load()", LogType.Error); // a repeat is kept once
            log.LogHandler("Failed to get device caps", "", LogType.Warning); // filtered out
            log.LogHandler("Player 7 selected", "", LogType.Log);

            using JsonDocument report = JsonDocument.Parse(game.GetErrorLog(0));
            JsonElement[] entries = System.Linq.Enumerable.ToArray(report.RootElement.EnumerateArray());
            // Three entries: the error once, the log line, and a Current player line the test
            // never logged, so the report appends it itself; the warning is absent.
            Assert.Equal(3, entries.Length);
            Assert.Equal("Error", entries[0].GetProperty("type").GetString());
            Assert.Equal("Level file missing: level_12", entries[0].GetProperty("log").GetString());
            Assert.Equal("at LevelLoader.Load()", entries[0].GetProperty("trace").GetString());
            Assert.Equal("Log", entries[1].GetProperty("type").GetString());
            // An empty stack trace leaves the trace property out instead of writing an empty
            // string.
            Assert.False(entries[1].TryGetProperty("trace", out _));
            Assert.Equal("Current player: " + ErrorLog.currentPlayerID, entries[2].GetProperty("log").GetString());

            // Only the last entries when limited.
            using JsonDocument last = JsonDocument.Parse(game.GetErrorLog(1));
            Assert.Equal(1, last.RootElement.GetArrayLength());
            UnityEngine.Object.DestroyImmediate(go); // the upload the error scheduled has nothing left to run on
        }

        [Fact]
        public void Game_PauseStopsTime_AndTheAppComingBackLiftsOnlyASystemPause()
        {
            EngineLoop.Reset();
            var go = new GameObject("game");
            go.AddComponent<ErrorLog>();
            var game = go.AddComponent<TestGame>();
            var seen = new System.Collections.Generic.List<(bool, PauseCause)>();
            game.PauseEvent += (paused, cause) => seen.Add((paused, cause));

            Game.SetPaused(true, PauseCause.MENU);
            Assert.True(Game.Paused);
            Assert.Equal(0f, Time.timeScale);
            game.AppPause(false); // back to the app: the menu's pause stays
            Assert.True(Game.Paused);
            Game.SetPaused(false, PauseCause.MENU);
            Assert.Equal(1f, Time.timeScale);

            game.AppPause(true);
            // Suspending the app pauses with cause system, which is what lets the resume below
            // lift the pause.
            Assert.Equal(PauseCause.system, game.pauseCause);
            game.AppPause(false);
            Assert.False(Game.Paused);
            // Exactly four events: the resume while the menu held the pause raised none.
            Assert.Equal(new[] { (true, PauseCause.MENU), (false, PauseCause.MENU), (true, PauseCause.system), (false, PauseCause.system) }, seen);
        }

        // A file server on this machine for the downloader: HEAD gives the size, GET the body or, with a Range, its tail.
        static HttpListener Serve(byte[] body, System.Collections.Generic.List<string> requests, out string url)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/levels.pack";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Answers requests on a background task until the listener stops, at which point
            // GetContext throws and the loop returns.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    string range = ctx.Request.Headers["Range"];
                    // Each request is recorded as its method plus any Range header, such as GET
                    // bytes=8000-, for the test to inspect.
                    lock (requests) requests.Add(ctx.Request.HttpMethod + (range != null ? " " + range : ""));
                    // Only the open-ended bytes=N- form is parsed: bytes=8000- gives from 8000,
                    // status 206 and a length of 12000 for the 20000-byte body.
                    int from = range != null ? int.Parse(range.Substring("bytes=".Length).TrimEnd('-')) : 0;
                    ctx.Response.StatusCode = from > 0 ? 206 : 200;
                    ctx.Response.ContentLength64 = body.Length - from;
                    // HEAD gets the same status and length with no body, which lets a client learn
                    // the size.
                    if (ctx.Request.HttpMethod == "GET") ctx.Response.OutputStream.Write(body, from, body.Length - from);
                    ctx.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void FileDownloader_DownloadsChecksAndResumes()
        {
            byte[] body = new byte[20000];
            new System.Random(7).NextBytes(body);
            // A seeded generator makes the body the same on every run; its MD5 is passed as
            // lowercase hex.
            string md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(body)).ToLowerInvariant();
            var requests = new System.Collections.Generic.List<string>();
            using HttpListener server = Serve(body, requests, out string url);

            FileInfo target = NewFile("levels.pack");
            var download = new FileDownload(url, target.FullName, body.Length, md5);
            Assert.Equal(target.FullName, new FileDownloader().DownloadFile(null, download).FullName);
            Assert.Equal(body, File.ReadAllBytes(target.FullName));

            // A partial file is completed with a ranged request.
            File.WriteAllBytes(target.FullName, body[..8000]);
            requests.Clear();
            new FileDownloader().DownloadFile(null, download);
            Assert.Equal(body, File.ReadAllBytes(target.FullName));
            Assert.Contains("GET bytes=8000-", requests);

            // A complete, valid file is not fetched again.
            requests.Clear();
            new FileDownloader().DownloadFile(null, download);
            // Not even a HEAD request is made: a complete file whose checksum matches is kept as
            // it is.
            Assert.Empty(requests);

            // A file of the full size but corrupt is fetched anew, not resumed past its end.
            File.WriteAllBytes(target.FullName, new byte[body.Length]);
            requests.Clear();
            new FileDownloader().DownloadFile(null, download);
            Assert.Equal(body, File.ReadAllBytes(target.FullName));
            // Exactly HEAD then a GET with no Range: the full-size file fails its checksum and is
            // fetched from the start.
            Assert.Equal(new[] { "HEAD", "GET" }, requests);

            // A checksum that never matches: retried, then given up.
            FileInfo other = NewFile("other.pack");
            // Size 0 and a four-character hash that no 32-character MD5 hex string can equal.
            var wrong = new FileDownload(url, other.FullName, 0, "0000");
            // Assert.Throws demands exactly System.Exception here, not a subclass.
            Assert.Throws<Exception>(() => new FileDownloader().DownloadFile(null, wrong));
            Assert.False(File.Exists(other.FullName));
        }

        [Fact]
        public void CompressionAndEncryptionHelpers_GiveBackWhatTheyWereGiven()
        {
            const string text = "Äiti ja isä lukevat: koira, kissa, kala. ";
            byte[] packed = GZipTool.CompressGZip(text);
            Assert.Equal(text, GZipTool.UncompressStringGZip(packed));

            string cipher = EncryptionTool.EncryptInsecure(text, 1234);
            Assert.DoesNotContain("koira", cipher);
            Assert.Equal(text, EncryptionTool.DecryptInsecure(cipher, 1234));
            // A fresh IV each time: the same text encrypts differently.
            Assert.NotEqual(cipher, EncryptionTool.EncryptInsecure(text, 1234));

            FileInfo zip = NewFile("words.zip");
            // CreateZip takes the archive, the text and the entry name; ReadZipAsString finds the
            // entry by that same name.
            ZipFileCreator.CreateZip(zip, text, "words.txt");
            Assert.Equal(text, ZipFileExtractor.ReadZipAsString(zip, "words.txt"));

            // Two folders into one archive: both folders' files are in it, and progress ends at 1.
            DirectoryInfo first = NewFile("a").Directory.CreateSubdirectory("a"), second = NewFile("b").Directory.CreateSubdirectory("b");
            File.WriteAllText(Path.Combine(first.FullName, "koira.txt"), "koira");
            File.WriteAllText(Path.Combine(second.CreateSubdirectory("sub").FullName, "kissa.txt"), "kissa");
            FileInfo both = NewFile("both.zip");
            float progress = 0;
            // Source folders are passed as one string joined by |; the callback receives progress
            // as a float, and the last value it reports must be 1.
            new ZipFileCreator().CompressFiles(p => progress = p, new ArchiveInfo { destinationArchivePath = both.FullName, sourceFolderPaths = first.FullName + "|" + second.FullName });
            Assert.Equal("koira", ZipFileExtractor.ReadZipAsString(both, "koira.txt"));
            // Entries are named relative to their own source folder with / between parts, so
            // second/sub/kissa.txt is stored as sub/kissa.txt.
            Assert.Equal("kissa", ZipFileExtractor.ReadZipAsString(both, "sub/kissa.txt"));
            Assert.Equal(1f, progress);
        }
    }
}
