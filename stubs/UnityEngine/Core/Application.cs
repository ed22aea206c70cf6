// Stand-in for Unity's UnityEngine.Application, RuntimePlatform and NetworkReachability:
// data folders under UNITY_STANDIN_DATA (default: a folder "Data" beside the working directory), Quit ends EngineLoop, log events for real.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Root of the stand-in's data folders.</summary>
        public static string DataRoot
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
                string root = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "Data") : env;
                return Path.GetFullPath(root);
            }
        }
        static string Folder(string name)
        {
            string p = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(p);
            return p.Replace('\\', '/');
        }

        public static string persistentDataPath => Folder("persistent");
        public static string temporaryCachePath => Folder("cache");
        public static string streamingAssetsPath => Folder("StreamingAssets");
        public static string dataPath => Folder("Assets");

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        /// <summary>
        /// Fixed values: this stub always acts as a built player in play mode, while Unity reports
        /// true for isEditor inside the editor.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            EngineLoop.ExitCode = exitCode;
            EngineLoop.Broadcast("OnApplicationQuit");
        }
        /// <summary>
        /// Does nothing; Unity opens the address with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { }
        /// <summary>
        /// Any non-empty name or non-negative index passes; Unity checks that the scene is in the
        /// build.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => !string.IsNullOrEmpty(levelName);
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
            w.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) w.WriteLine(stackTrace);
            foreach (LogCallback handler in new[] { logMessageReceivedThreaded, logMessageReceived })
            {
                if (handler == null) continue;
                if (stackTrace == null) stackTrace = Environment.StackTrace;
                foreach (LogCallback h in handler.GetInvocationList())
                {
                    // an exception in a log handler is printed, not logged again (that would call the handler again)
                    try { h(condition, stackTrace, type); }
                    catch (Exception e) { Console.Error.WriteLine("Exception in log handler: " + e); }
                }
            }
        }
    }
}
