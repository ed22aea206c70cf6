// The dialogs, overlays and tools that the game loads from its shipped Resources, shown through the
// game's own handlers; the server stand-in of stubs/Server answers on a free port of 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuateVia.connection;
using QuateVia.ui.menus;
using QuateVia.user;
using StandIn.Server;
using TMPro;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005DialogTests
	{
		private static void StepUntil(Func<bool> done)
		{
			for (int frame = 0; !done(); frame++)
			{
				Assert.True(frame < 4000, "no answer in time");
				EngineLoop.Step();
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void NewPlayerGroupDialog_ShowsTheProgressDialogWhileTheServerCreatesTheGroup()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			using var server = new StandInServer(((IPEndPoint)probe.LocalEndpoint).Port);
			probe.Stop();
			server.Start();
			EngineLoop.Reset();
			string ini = Path.Combine(Directory.CreateDirectory(Application.dataPath).FullName, "dev_settings.ini");
			File.WriteAllText(ini, "[DevSettings]\nlocalServerPort=" + server.Port + "\n");
			QuateVia.game.GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT);
			GraphoServerConnection.InitServers(GameID.Ekapeli_NEWADVENT);
			File.Delete(ini);
			Loom.Initialize();
			try
			{
				string email = "dialogs-" + Environment.ProcessId + "@test.invalid";
				AuthServer.RegisterUserResult? registered = null;
				AuthServer.Instance.RegisterUser(email, "secret-1", r => registered = r);
				StepUntil(() => registered != null);
				GraphoStatusCode? login = null;
				AuthServer.Instance.LoginWithPassword(email, "secret-1", "test device", false, (r, s) => login = r);
				StepUntil(() => login != null);

				GameObject menu = MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog");
				menu.GetComponentInChildren<TMP_InputField>().text = "Class 1B";
				menu.GetComponent<CreatePlayerGroup>().CreateGroup();
				EngineLoop.Step();
				Assert.True(ProgressDialogUI.progressDialogVisible);
				Assert.Equal("Creating the group...", UnityEngine.Object.FindObjectOfType<ProgressBarUI>().title.text);

				// The server's success closes the progress dialog and the name dialog.
				StepUntil(() => !ProgressDialogUI.progressDialogVisible);
				Assert.False(menu.activeSelf);
				Assert.Contains(UserHandler.Instance.CurrentUser.GetAllPlayerGroups(), g => g.groupName == "Class 1B");
			}
			finally
			{
				foreach (var connection in new Action[] { AuthServer.Instance.ShutDownAndWaitToFinish, GameServer.Instance.ShutDownAndWaitToFinish, LogServer.Instance.ShutDownAndWaitToFinish })
					connection();
			}
		}
	}
}
