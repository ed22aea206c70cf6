/*
 * Stand-in for the game's auth, game and log servers: one HTTP listener on 127.0.0.1. The client
 * posts a request frame (GraphoRequestPacket) to its server's path; the answer is a reply frame
 * (GraphoResponsePacket) with the same protocol version. Commands are told apart by their command
 * byte, so one listener serves all three paths. Log files listed by GetPlayerLogs and GET_MINILOGS
 * are fetched back with GET from /files/N. Everything lives in memory (ServerData). The same
 * listener takes error reports and feedback and serves the notices and update info files (Reports).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using QuateVia.connection;

namespace StandIn.Server
{
	public class StandInServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly ServerData data;
		private Thread thread;

		public int Port { get; private set; }
		public string BaseURL { get { return "http://127.0.0.1:" + Port + "/"; } }
		/// <summary>
		/// The notices XML served at /notices.xml and the update info XML at /updateinfo.xml.
		/// </summary>
		public string NoticesFile { get; set; }
		public string UpdateInfoFile { get; set; }
		/// <summary>
		/// The error reports and feedback received, each a form's fields by name.
		/// </summary>
		public List<Dictionary<string, byte[]>> ErrorReports { get { return data.errorReports; } }
		public List<Dictionary<string, byte[]>> Feedback { get { return data.feedback; } }

		public StandInServer(int port)
		{
			Port = port;
			data = new ServerData(this);
			listener.Prefixes.Add(BaseURL);
		}

		public void Start()
		{
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "Stand-in servers" };
			thread.Start();
		}

		public void Dispose()
		{
			if (listener.IsListening)
				listener.Stop();
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			byte[] body;
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (context.Request.HttpMethod == "GET")
				{
					body = ServerData.GetXML(path, NoticesFile, UpdateInfoFile) ?? data.GetFile(path);
					context.Response.StatusCode = body == null ? 404 : 200;
				}
				else
				{
					using (var ms = new MemoryStream())
					{
						context.Request.InputStream.CopyTo(ms);
						body = data.TakeReport(path, context.Request.ContentType, ms.ToArray()) ? new byte[0] : Handle(ms.ToArray());
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				context.Response.StatusCode = 500;
				body = null;
			}
			try
			{
				if (body != null)
				{
					context.Response.ContentLength64 = body.Length;
					context.Response.OutputStream.Write(body, 0, body.Length);
				}
				context.Response.Close();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Adds each value with the overload of its own type.
		/// </summary>
		public static void AddParameters(GraphoRequestPacket packet, IEnumerable<object> values)
		{
			foreach (object value in values)
			{
				switch (value)
				{
				case int i: packet.AddParameter(i); break;
				case long l: packet.AddParameter(l); break;
				case string s: packet.AddParameter(s); break;
				case byte[] b: packet.AddParameter(b); break;
				case bool f: packet.AddParameter(f); break;
				case byte b1: packet.AddParameter(b1); break;
				case DateTime d: packet.AddParameter(d); break;
				default: throw new ArgumentException("No wire type for " + (value ?? "null"));
				}
			}
		}

		/// <summary>
		/// A request frame has the layout of a reply frame (version, flags, then the command byte
		/// where a reply has its status), so 004's reply reader decodes it; the reply is written by
		/// 004's request writer with the status in the command's place.
		/// </summary>
		private byte[] Handle(byte[] frame)
		{
			var command = (GraphoServerCommands)frame[2];
			var request = new GraphoResponsePacket(frame, command, frame[0]);
			if (!request.IsValid)
				throw new InvalidDataException("Unreadable request frame for " + command);
			var reply = new List<object>();
			GraphoStatusCode status;
			lock (data)
				status = data.Run(command, frame[0], request, reply);
			var packet = new GraphoRequestPacket((GraphoServerCommands)(byte)status);
			AddParameters(packet, reply);
			return packet.GetPacket(frame[0]);
		}
	}
}
