// Part 005, the scripts directly in 005_QuateVia/src: each job through the game's own code on the
// engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using QuateVia;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005RootTests
	{
		static Part005RootTests()
		{
			if (Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") == null)
				Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "quatevia-tests-" + Environment.ProcessId));
		}

		// Records the modules the game is asked to open.
		private sealed class ModuleGame : Game
		{
			public readonly List<SceneName> opened = new List<SceneName>();
			public override void ActivateModule(SceneName moduleType, bool force = false) { opened.Add(moduleType); }
			void Awake() { _instance = this; }
		}

		// Serves one body for every GET on a free port of this machine; returns the URL.
		private static HttpListener Serve(string body, out string url)
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port + "/notices.xml";
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			System.Threading.Tasks.Task.Run(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
			});
			return listener;
		}

		private static void StepUntil(Func<bool> done)
		{
			for (int i = 0; i < 1000 && !done(); i++)
			{
				EngineLoop.Step();
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void InfoScreen_ShowsTheFirstNoticeInDate()
		{
			EngineLoop.Reset();
			SceneManager.LoadScene("SponsorScreen");
			var game = new GameObject("game").AddComponent<ModuleGame>();
			string day(int offset) => DateTime.UtcNow.AddDays(offset).ToString("dd.MM.yyyy");
			string xml = "<notices>"
				+ "<entry><startDate>" + day(-30) + "</startDate><endDate>" + day(-10) + "</endDate><content>Old news</content><link>http://old</link></entry>"
				+ "<entry><startDate>" + day(-1) + "</startDate><endDate>" + day(5) + "</endDate><content> Servers down on Friday </content><nextModule>PlayerSelector</nextModule></entry>"
				+ "<entry><startDate>" + day(-2) + "</startDate><endDate>" + day(2) + "</endDate><content>Second in date</content></entry>"
				+ "</notices>";
			LaunchConfig previous = LaunchConfig.Instance;
			using HttpListener server = Serve(xml, out string url);
			try
			{
				LaunchConfig.Instance = new LaunchConfig(GameID.UnitTestGame) { infoURL = url };
				InfoLookup.lookup = null;
				InfoLookup.FindInfo();
				StepUntil(() => game.opened.Count > 0);

				// The expired notice is skipped, the first one in date is kept (trimmed), and the info screen opens.
				Assert.Equal("Servers down on Friday", InfoLookup.lookup.TextToShow);
				Assert.Null(InfoLookup.lookup.link);
				Assert.Equal(SceneName.PlayerSelector, InfoLookup.lookup.NextModule);
				Assert.Equal(new[] { SceneName.INFO_SCREEN }, game.opened);

				// The screen shows the text, hides "read more" without a link and continues to the notice's module.
				var screenObject = new GameObject("info");
				screenObject.SetActive(false);
				var screen = screenObject.AddComponent<InfoScreen>();
				screen.readMoreButton = new GameObject("more");
				screen.text = new GameObject("text").AddComponent<TextMeshProUGUI>();
				screenObject.SetActive(true);
				EngineLoop.Step();
				Assert.Equal("Servers down on Friday", screen.text.text);
				Assert.False(screen.readMoreButton.activeSelf);
				screen.StartNextModule();
				Assert.Equal(SceneName.PlayerSelector, game.opened[^1]);
			}
			finally
			{
				LaunchConfig.Instance = previous;
				InfoLookup.lookup = null;
			}
		}
	}
}
