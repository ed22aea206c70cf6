// Part 005's profile export through ProfileExporter, on the engine stand-in's data folders.
using System;
using System.IO;
using System.IO.Compression;
using QuateVia;
using QuateVia.files;
using QuateVia.game;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005ExportTests
	{
		[Fact]
		public void SilentExportToThePublicFolderHoldsEveryPlayersFiles()
		{
			EngineLoop.Reset();
			GameSettings.LoadSettings(GameID.UnitTestGame);
			DirectoryInfo players = DataStorage.Instance.GetPlayersDir();
			long first = 8000000 + Environment.ProcessId % 100000;
			string[] files = { first + "/progress.bin", first + "/logs/1.log", (first + 1) + "/progress.bin" };
			foreach (string file in files)
			{
				string path = Path.Combine(players.FullName, file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, "data of " + file);
			}

			// The public folder, where the silent export writes, lies inside the data folder it zips.
			ProfileExporter.ExportProfiles(true);

			string zip = PlayerPrefs.GetString("latestAutoExportFile");
			Assert.StartsWith(DataStorage.Instance.GetCommonDir().FullName, zip);
			using ZipArchive archive = ZipFile.OpenRead(zip);
			foreach (string file in files)
			{
				using var reader = new StreamReader(archive.GetEntry("players/" + file).Open());
				Assert.Equal("data of " + file, reader.ReadToEnd());
			}
		}
	}
}
