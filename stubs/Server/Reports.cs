/*
 * The stand-in's error and feedback servers: ErrorLog and FeedbackSender post a multipart form
 * (WWWForm) to /error and /feedback; each form is kept, field by field, in the order it came, and
 * answered with an empty 200, all either client reads. The notices and update info XML files are
 * served from the files StandInServer was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn.Server
{
	public partial class ServerData
	{
		public readonly List<Dictionary<string, byte[]>> errorReports = new List<Dictionary<string, byte[]>>();
		public readonly List<Dictionary<string, byte[]>> feedback = new List<Dictionary<string, byte[]>>();

		/// <summary>
		/// Keeps a posted form; false for a path that is not the error or feedback server's.
		/// </summary>
		public bool TakeReport(string path, string contentType, byte[] body)
		{
			List<Dictionary<string, byte[]>> reports = path == "/error" ? errorReports : path == "/feedback" ? feedback : null;
			if (reports == null)
				return false;
			Dictionary<string, byte[]> form = ReadForm(contentType, body);
			lock (this)
				reports.Add(form);
			Console.WriteLine("Received " + path.Substring(1) + ": " + (form.ContainsKey("feedback") ? Encoding.UTF8.GetString(form["feedback"]) : form.Count + " fields"));
			return true;
		}

		/// <summary>
		/// Splits a multipart/form-data body into its fields by name: each part follows a line of
		/// "--" and the boundary, its headers end at an empty line and its content before the line
		/// break of the next boundary line.
		/// </summary>
		private static Dictionary<string, byte[]> ReadForm(string contentType, byte[] body)
		{
			var form = new Dictionary<string, byte[]>();
			Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
			if (!boundary.Success)
				throw new InvalidDataException("Not a multipart form: " + contentType);
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary.Groups[1].Value);
			byte[] text = new byte[body.Length + 2];
			text[0] = (byte)'\r';
			text[1] = (byte)'\n';
			body.CopyTo(text, 2);
			int start = text.AsSpan().IndexOf(delimiter);
			while (start >= 0 && text.Length > start + delimiter.Length + 1 && text[start + delimiter.Length] != '-')
			{
				int headers = start + delimiter.Length;
				int content = headers + text.AsSpan(headers).IndexOf("\r\n\r\n"u8) + 4;
				int end = text.AsSpan(content).IndexOf(delimiter);
				if (content < headers + 4 || end < 0)
					throw new InvalidDataException("Broken multipart form");
				Match name = Regex.Match(Encoding.UTF8.GetString(text, headers, content - headers), ";\\s*name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
				form[name.Groups[1].Value] = text.AsSpan(content, end).ToArray();
				start = content + end;
			}
			return form;
		}

		/// <summary>
		/// The notices (/notices.xml) and update info (/updateinfo.xml) files, read anew for each
		/// request so that an edited file is served at once; null where no file was given.
		/// </summary>
		public static byte[] GetXML(string path, string noticesFile, string updateInfoFile)
		{
			string file = path == "/notices.xml" ? noticesFile : path == "/updateinfo.xml" ? updateInfoFile : null;
			return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
	}
}
