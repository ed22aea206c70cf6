// Stand-in for the Unity player: plays Unity's part in starting the game and no more. It points the
// engine stand-in at the game's Resources folder, lists a scene per SceneName as the build's
// scenes, builds each loaded scene as one object carrying that scene's scripts (SponsorScreen and
// the initializer in the first scene, the initializer alone in the others, whose own objects are
// not written), loads SponsorScreen and runs the frame loop, a frame each 1/60 s, until Application.Quit or the number
// of frames given as the first argument (the exit code is the one given to Application.Quit).
// The engine stand-in prints the Debug log.
using System;
using System.IO;
using QuateVia;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public const string FIRST_SCENE = "SponsorScreen";

	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;

		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES")))
		{
			string resources = FindResources(Directory.GetCurrentDirectory());
			if (resources == null)
			{
				Console.Error.WriteLine("005_QuateVia/Resources not found from " + Directory.GetCurrentDirectory() + "; set UNITY_STANDIN_RESOURCES");
				return 2;
			}
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
		}
		// The game keeps its common data in the user's configuration folder: here, one inside the
		// data folder (the folder must exist, or the game falls back to the working directory).
		string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		if (string.IsNullOrEmpty(config))
		{
			config = Path.Combine(Application.DataRoot, "config");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
		}
		Directory.CreateDirectory(config);
		Console.WriteLine("Data folder: " + Application.DataRoot);

		SceneManager.buildScenes.AddRange(Enum.GetNames(typeof(SceneName)));
		SceneManager.sceneBuilder = BuildScene;
		SceneManager.LoadScene(FIRST_SCENE);

		// As in Unity's player, a frame lasts its time, so that what servers send arrives in the frames it would.
		var clock = System.Diagnostics.Stopwatch.StartNew();
		int run = 0;
		while (run < frames && !EngineLoop.QuitRequested)
		{
			EngineLoop.Step();
			run++;
			int ahead = (int)(run * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) System.Threading.Thread.Sleep(ahead);
		}
		Console.WriteLine((EngineLoop.QuitRequested ? "Quit after " : "Stopped after ") + run + " frames, in scene " + SceneManager.GetActiveScene().name);
		// The game's connection threads would keep the process alive: the player ends with its loop.
		Environment.Exit(EngineLoop.QuitRequested ? EngineLoop.ExitCode : 0);
		return 0;
	}

	private static void BuildScene(Scene scene)
	{
		GameObject root = new GameObject(scene.name);
		if (scene.name == FIRST_SCENE)
		{
			root.AddComponent<SponsorScreen>();
		}
		root.AddComponent<EkapeliInitializer>();
	}

	private static string FindResources(string dir)
	{
		for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
		{
			string candidate = Path.Combine(d.FullName, "005_QuateVia", "Resources");
			if (Directory.Exists(candidate))
			{
				return candidate;
			}
		}
		return null;
	}
}
