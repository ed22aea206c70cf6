// The game and the engine stand-in keep static state (the frame loop, the current player,
// singletons): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuateVia.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;

	internal static class TestEnvironment
	{
		// Before any test: the stand-in's data folder and the user's config folder (where the game
		// keeps its players on Linux) are the run's own, and the game's own Resources folder is read
		// beside any the run already has. A test class may still point them elsewhere.
		[ModuleInitializer]
		internal static void Initialize()
		{
			string root = Path.Combine(Path.GetTempPath(), "quatevia-tests-" + Environment.ProcessId);
			if (Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") == null)
				Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", root);
			if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root + "-config");
			string resources = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourcePath()), "..", "..", "005_QuateVia", "Resources"));
			string extra = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			if (string.IsNullOrEmpty(extra) || !extra.Split(Path.PathSeparator).Contains(resources))
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", string.IsNullOrEmpty(extra) ? resources : extra + Path.PathSeparator + resources);
		}

		private static string SourcePath([CallerFilePath] string path = null) => path;
	}

	// The messages of one type that the engine logs from now until disposed.
	internal sealed class LoggedMessages : IDisposable
	{
		internal readonly List<string> messages = new List<string>();
		private readonly UnityEngine.Application.LogCallback listen;

		internal LoggedMessages(UnityEngine.LogType type)
		{
			listen = (message, stack, logged) => { if (logged == type) messages.Add(message); };
			UnityEngine.Application.logMessageReceived += listen;
		}

		public void Dispose() => UnityEngine.Application.logMessageReceived -= listen;
	}
}
