/*
 * Stand-in for the game's servers: starts StandInServer on 127.0.0.1 at the port given as the only
 * argument (default 5180) and runs until the process is stopped (Ctrl+C).
 */
using System;
using System.Threading;

namespace StandIn.Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5180;
			using (var server = new StandInServer(port))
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
