/*
 * Stand-in for the game's servers: starts StandInServer on 127.0.0.1 at the port given (default
 * 5180), serving the files given after --notices and --updateinfo, and runs until the process is
 * stopped (Ctrl+C).
 */
using System;
using System.Threading;

namespace StandIn.Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5180;
			string notices = null, updateInfo = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--notices")
					notices = args[++i];
				else if (args[i] == "--updateinfo")
					updateInfo = args[++i];
				else
					port = int.Parse(args[i]);
			}
			using (var server = new StandInServer(port) { NoticesFile = notices, UpdateInfoFile = updateInfo })
			{
				server.Start();
				Console.WriteLine("Stand-in servers listening on " + server.BaseURL);
				var stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
			return 0;
		}
	}
}
