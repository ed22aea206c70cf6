/*
 * In an unattended editor batch run, turns the game into a self-terminating test: Start registers
 * a log callback, enables error reporting, toggles the test robot when testRobotActive is set, and
 * arms a watchdog. Every log message passes through LogHandler into a ten-entry ring buffer; the
 * first error or exception not on the filter list, or the watchdog timeout, calls Exit. Exit runs
 * once, fills the shared static RobotReport with times and the buffered entries, writes it as JSON
 * into the cache directory prepared in Awake, sets the exit code and schedules the game to quit.
 * RobotReportJSONSerializer converts the report to and from JSON, storing times as tick counts.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using UnityEngine;

namespace QuateVia.RobotRunner
{
		public class RobotBatchRunner : MonoBehaviour
		{
			/// <summary>
			/// Holds at most LOG_ENTRY_QUEUE_SIZE entries; being static, it is shared by every
			/// instance.
			/// </summary>
			private static Queue<LogEntry> lastLogEntries = new Queue<LogEntry> (LOG_ENTRY_QUEUE_SIZE);
			private static RobotReport currentReport = null;

			/// <summary>
			/// Empty until the first Awake fills it; later instances reuse the same path.
			/// </summary>
			private static string reportExportPath = "";

			private const int LOG_ENTRY_QUEUE_SIZE = 10;
			private const string REPORT_DIRECTORY_NAME = "report_cache";

			public const string SERIALIZED_REPORT_FILE_EXTENSION = ".json";

			/// <summary>
			/// Used as the watchdog timeout; on timeout the run ends through Exit(true), so it
			/// counts as a success.
			/// </summary>
			private const float maxPlayingTime = 3600f;

			public static bool isRunning = false;

			/// <summary>
			/// Set once by Exit and never cleared, so neither Start nor Exit acts again in the same
			/// session.
			/// </summary>
			static bool exitRequested = false;

			/// <summary>
			/// Matched against the whole log message exactly; a listed error is still recorded but
			/// does not end the run.
			/// </summary>
			private static readonly HashSet<string> filterList = new HashSet<string> {
				"Asynchronous Background loading is only supported in Unity Pro.\nPlease use Application.LoadLevel or Application.LoadLevelAdditive instead."
			};

			void Awake ()
			{
			if (string.IsNullOrEmpty (reportExportPath)) {
				// Resolves to temporaryCachePath/temp/report_cache; the directory is created if
				// missing so the write in Exit has a target.
				reportExportPath = Path.Combine(Path.Combine (Application.temporaryCachePath, "temp"), REPORT_DIRECTORY_NAME);
				Debug.Log ("Robot report will be saved to: " + reportExportPath);
				DirectoryInfo reportExportPathInfo = new DirectoryInfo (reportExportPath);
				if (!reportExportPathInfo.Exists) {
					reportExportPathInfo.Create ();
				}
				}
			}

			void Start ()
			{
				bool isInBatchMode = IsBatchMode ();
				// Runs only in the editor in batch mode, and at most once: isRunning and
				// exitRequested stop later Start calls from creating a second report.
				if (Application.isEditor && isInBatchMode && !isRunning && !exitRequested) {
					isRunning = true;
				
					// In the editor, dataPath ends in the project's Assets folder, so the
					// second-to-last segment is the project folder; "C:/work/Demo/Assets" yields
					// "Demo", which also names the report file.
					string[] projectPathParts = Application.dataPath.Split ('/');
					string projectName = projectPathParts [projectPathParts.Length - 2];

					// runTime is truncated to whole seconds, so 12.9 s since startup gives 12 s;
					// Exit overwrites it.
					currentReport = new RobotReport () {
						startTime = System.DateTime.Now,
						projectPath = Application.dataPath,
						projectName = projectName,
						runTime = new System.TimeSpan (0, 0, (int)Time.realtimeSinceStartup)
					};

					GameObjectExtensions.alwaysVisibleToPlayer = true;
				
					// From here on every log message reaches LogHandler, which is where failures
					// are detected.
					LogCallbackHandler.RegisterLogCallback (LogHandler);
				
					ErrorLog.sendInEditor = true;
					ErrorLog.notifyDevelopersOfErrors = true;
				
					Ekapeli ekapeli = Ekapeli.EkapeliInstance;
					if (ekapeli.testRobotActive) {
						ekapeli.ToggleTestRobot ();
					}
				
					//Add Global Watchdog
					Watchdog wd = Game.PersistentObject.AddOrGetComponent<Watchdog> ();
					wd.name = "Global Watchdog";

					wd.timeoutValue = maxPlayingTime;

					wd.WatchdogTimeoutListeners += HandleWatchdogTimeout;
				}	
			}


			void HandleWatchdogTimeout (Watchdog watchdog)
			{
				Exit(true);
			}

			/// <summary>
			/// Returns true if the Unity Editor is in batch mode.
			/// </summary>
			/// <returns></returns>
			private static bool IsBatchMode ()
			{
				// Looked up by name at runtime, so the game code needs no editor assembly
				// reference; when the type is not loaded, Type.GetType returns null and the method
				// returns false.
				Type internalEditorType = Type.GetType ("UnityEditorInternal.InternalEditorUtility, UnityEditor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
				if (internalEditorType == null) {
					return false;
				}

				// inBatchMode is a static property, hence the null target.
				return (bool)internalEditorType.GetProperty ("inBatchMode").GetValue (null, null);
			}

			public static void Exit (bool success)
			{
				if (!exitRequested) {
					exitRequested = true;
				
					// Unregistered first, so messages logged during shutdown, including the
					// failure message below, are not passed to LogHandler or added to the report.
					LogCallbackHandler.UnregisterLogCallback (LogHandler);


					if(!success) {
						ErrorLog.LogError("RobotRunner failed!");
					}

					currentReport.succeeded = success;
					currentReport.endTime = System.DateTime.Now;
					currentReport.runTime = new System.TimeSpan (0, 0, (int)Time.realtimeSinceStartup);
					// Copies the ring buffer, so the report holds only the last ten messages
					// before exit, oldest first.
					currentReport.logEntries = new List<LogEntry> (lastLogEntries);

					// Save robot report to file.
					SaveSerializedReportTo (currentReport, reportExportPath);

				
					// 0 for success, 1 for failure.
					ApplicationExit.exitCode = success ? 0 : 1;
					ApplicationExit.exitAlsoEditor = true;
				
					Ekapeli.ExitGameDelayed (5f, true); // 5s added not to restart before SaveSerializedReportTo has really finished
				}


			}

			/// <summary>
			/// Serializes the given robot report into a file according to the given parameters. Report is not saved if there's no robot report or no target path.
			/// </summary>
			/// <param name="report"></param>
			/// <param name="targetDirectoryPath"></param>
			private static void SaveSerializedReportTo(RobotReport report, string targetDirectoryPath)
			{
				if (report != null && !string.IsNullOrEmpty(targetDirectoryPath))
				{
					// The file is named after the project, so each run replaces the previous
					// report for the same project.
					string reportFileName = report.projectName + SERIALIZED_REPORT_FILE_EXTENSION;
					currentReport.Serialize(Path.Combine(targetDirectoryPath, reportFileName));
				}
			}

			public static void LogHandler (string logString, string stackTrace, UnityEngine.LogType unityType)
			{
				LogType type = (LogType)unityType;
				LogEntry logEntry = new LogEntry ();
				logEntry.type = type;
				logEntry.message = logString;
				logEntry.stackTrace = stackTrace;
				logEntry.timeStamp = System.DateTime.Now;
				AddLogEntry (logEntry);
			
				// The entry is queued before this check, so the message that triggers Exit is the
				// last one in the report; only Error and Exception end the run, and warnings, logs
				// and asserts are only recorded.
				if ((type == LogType.Exception) || (type == LogType.Error)) {
					if (!filterList.Contains(logString)) {
						Exit (false);
						// Logged after Exit has unregistered the callback, so this line never
						// appears in the report.
						ErrorLog.LogInfo ("About to exit the application due an error.");
					}
				}
			}

			public static void AddLogEntry (LogEntry logEntry)
			{
				// Trims the queue to one below capacity before adding; with ten entries queued,
				// the oldest is dropped and the new one becomes the tenth.
				while (lastLogEntries.Count >= LOG_ENTRY_QUEUE_SIZE) {
					lastLogEntries.Dequeue ();
				}
			
				lastLogEntries.Enqueue (logEntry);
			}
		} // class

		[System.Serializable]
		public class RobotReport
		{
			public bool succeeded;
			public System.DateTime startTime;
			public System.DateTime endTime;
			public System.TimeSpan runTime;

			public string projectPath;
			public string projectName;

			public List<LogEntry> logEntries;


			public byte[] Serialize ()
			{
				JSONObject jsonObject = RobotReportJSONSerializer.Serialize (this);
				// UTF-8 bytes of the JSON text built by RobotReportJSONSerializer.
				return Encoding.UTF8.GetBytes (jsonObject.ToString (true));
			}

			public void Serialize (string filePath)
			{
				FileInfo fileInfo = new FileInfo (filePath);
				if (fileInfo.Exists) {
					fileInfo.Delete ();
				}

				byte[] bytes = Serialize ();
				using (MemoryStream stream = new MemoryStream (bytes, 0, bytes.Length)) {
					Debug.Log ("Serializigin robot report \"" + projectName + "\" to " + fileInfo.FullName);
					using (FileStream file = fileInfo.Create ()) {
						stream.Seek (0, SeekOrigin.Begin);
						CopyStream (stream, file);
					}
				}
			}

			public static void CopyStream (Stream input, Stream output)
			{
				// Copies in 32 KiB chunks until Read returns 0, writing only as many bytes as each
				// read returned.
				byte[] buffer = new byte[32768];
				int read;
				while ((read = input.Read (buffer, 0, buffer.Length)) > 0) {
					output.Write (buffer, 0, read);
				}
			}

			public static RobotReport Deserialize (string path)
			{
				FileInfo serializeFile = new FileInfo (path);
				RobotReport result = null;

				// A missing file gives null without an exception; the log line reports the outcome
				// either way.
				if (serializeFile.Exists) {
					using (StreamReader reader = new StreamReader (serializeFile.OpenRead (), Encoding.UTF8)) {
						string jsonString = reader.ReadToEnd ();
						reader.Close ();
						result = RobotReportJSONSerializer.Deserialize (new JSONObject (jsonString));
					}
				}

				Debug.Log ("Deserializigin robot report from " + serializeFile.FullName + (result != null ? " succeeded" : " failed"));
				return result;
			}
		} // class

		public static class RobotReportJSONSerializer
		{
			public static JSONObject Serialize (RobotReport report)
			{
				JSONObject json = new JSONObject (JSONObject.Type.OBJECT);

				json.AddField ("succeeded", report.succeeded);
				// Times are written as tick counts in decimal strings and read back with
				// long.TryParse in GetFromLongField, so the full 64-bit value round-trips as text.
				json.AddField ("startTime", report.startTime.Ticks.ToString());
				json.AddField ("endTime", report.endTime.Ticks.ToString());
				json.AddField ("runTime", report.runTime.Ticks.ToString ());


				json.AddField ("projectPath", report.projectPath);
				json.AddField ("projectName", report.projectName);

				JSONObject logEntries = new JSONObject (JSONObject.Type.ARRAY);
				foreach (var entry in report.logEntries) {
					JSONObject logEntry = new JSONObject (JSONObject.Type.OBJECT);
					// The log type is stored as its integer enum value and cast back when read.
					logEntry.AddField("type", (int)entry.type);
					logEntry.AddField("timeStamp", entry.timeStamp.Ticks.ToString());
					logEntry.AddField("message", entry.message);
					logEntry.AddField("stackTrace", entry.stackTrace);

					logEntries.Add(logEntry);
				}

				json.AddField ("logEntries", logEntries);

				return json;
			}

			private static bool GetFromLongField<T>(JSONObject jsonObject, ref T target, string fieldName) where T : new()
			{
				string longString = null;
				if (jsonObject.GetField(ref longString, fieldName))
				{
					long longVal = 0;
					if (long.TryParse(longString, out longVal))
					{
						// Relies on T having a constructor that takes a single long, as DateTime
						// and TimeSpan do for ticks; "36000000000" becomes a TimeSpan of one hour.
						// A missing or unparsable field returns false and leaves target unchanged.
						target = (T)Activator.CreateInstance(typeof(T), longVal);
						return true;
					}
				}
				return false;
			}

			public static RobotReport Deserialize (JSONObject jsonReport)
			{

				RobotReport report = new RobotReport ();
				// Missing fields keep the defaults of a new RobotReport: false, null strings and
				// zero times.
				jsonReport.GetField (ref report.succeeded, "succeeded");
				jsonReport.GetField (ref report.projectPath, "projectPath");
				jsonReport.GetField (ref report.projectName, "projectName");
			
				GetFromLongField(jsonReport, ref report.startTime, "startTime");
				GetFromLongField(jsonReport, ref report.endTime, "endTime");
				GetFromLongField(jsonReport, ref report.runTime, "runTime");

				JSONObject logEntries = jsonReport.GetField ("logEntries");
				report.logEntries = new List<LogEntry> (logEntries.Count);
				foreach (var logEntry in logEntries.list) {
					LogEntry entry = new LogEntry ();

					logEntry.GetField (ref entry.message, "message");
					logEntry.GetField (ref entry.stackTrace, "stackTrace");
				
					GetFromLongField(logEntry, ref entry.timeStamp, "timeStamp");

					// A missing type field leaves 0, which casts to LogType.Error.
					int logType = 0;
					logEntry.GetField (ref logType, "type");
					entry.type = (LogType)logType;

					report.logEntries.Add (entry);
				}

				return report;
			}
		} // class
} // namespace
