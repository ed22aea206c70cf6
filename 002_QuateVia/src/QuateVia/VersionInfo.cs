/*
 * Holds the build's version record (game ID, version code and name, game name, update host, save
 * time and platform) as text lines of the form key=value. Instance loads it once: in the Unity
 * editor from the version file on disk, in a player from the bundled text resource. It then adds
 * the build date from a second resource holding a tick count. ToString writes the same keys
 * ParseLine reads, so Save followed by FromString round-trips a record.
 */
using QuateVia.files;

using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia {
    public class VersionInfo {
        #region CONFIG    
        /// <summary>
        /// In custom formats '/' and ':' stand for the culture's separators; writing and reading
        /// here both use the current culture.
        /// </summary>
        public const string TIME_FORMAT_SERIALIZATION = "yyyy/MM/dd HH:mm:ss";
        public const string BUILD_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
        public const string BUILD_TIME_FILE_NAME_FORMAT = "yyyy_MM_dd_HH_mm_ss";
        public const string RESOURCES_FILE = "Assets/GameSpecific/Resources/version.txt";
        public const char VALUE_DELIMITER = '=';
        #endregion

        #region data

        private const string KEY_GAMEID = "gameID";
        private const string KEY_VERSIONCODE = "versionCode";
        private const string KEY_VERSIONNAME = "versionName";
        private const string KEY_GAMENAME = "gameName";
        private const string KEY_UPDATESERVER = "updateServer";
        private const string KEY_DATE = "date";
        private const string KEY_PLATFORM = "platform";

        public long gameID;
        public int versionCode;
        public string versionName;
        public string gameName;
        public string updateServer;
        public DateTime infoSavedDate;
        public GamePlatform platform;

        //private for singleton, use Instance
        private static VersionInfo instance;


		//let's not load all build dates in every instance of this class.
		public DateTime buildDate { get;private set; }
        #endregion

        #region load&save
        /// <summary>
        /// Loaded lazily on first read and kept for the process; only this path adds the build
        /// date, so objects from Load or FromString keep a default buildDate.
        /// </summary>
        public static VersionInfo Instance {
            get {
                if (instance == null) {
                    instance = Load();

                    //load buildDate from resources
                    instance.loadBuildDate();
                }
                return instance;
            }
        }

        /// <summary>
        /// Defaults for a missing file, taken from LaunchConfig.Instance, which must already be
        /// set; the ID passes through int on its way to the long field.
        /// </summary>
        public VersionInfo() {
            gameID = (int)LaunchConfig.Instance.gameID;
            versionCode = 0;
            gameName = LaunchConfig.Instance.GameName;
            updateServer = LaunchConfig.Instance.UpdateServer;
        }
        /// <summary>
        /// Create VersionInfo from an array of lines, each in format key=value
        /// </summary>
        public VersionInfo(string[] lines, bool notifyErrors = true) {
            for (int i = 0; i < lines.Length; ++i) {
                ParseLine(lines[i], notifyErrors);
            }
        }

        /// <summary>
        /// Splits on '=' and uses the first two pieces, so each line needs at least one '=' and any
        /// text after a second '=' is dropped. The key is matched exactly, without trimming.
        /// </summary>
        void ParseLine(string line, bool notifyErrors = true) {
            string[] parts = line.Split(VALUE_DELIMITER);

            string key = parts[0];
            // Trimming removes the '\r' that Windows line endings leave after FromString splits on
            // '\n'.
            string value = parts[1].Trim();

            switch (key) {
                case KEY_GAMEID:
                    gameID = long.Parse(value);
                    break;
                case KEY_VERSIONCODE:
                    versionCode = Int32.Parse(value);
                    break;
                case KEY_VERSIONNAME:
                    versionName = value;
                    break;
                case KEY_GAMENAME:
                    gameName = value;
                    break;
                case KEY_UPDATESERVER:
                    updateServer = value;
                    break;
                case KEY_DATE:
                    // A date that does not match leaves infoSavedDate at DateTime.MinValue without
                    // any error.
                    DateTime.TryParseExact(value, TIME_FORMAT_SERIALIZATION, null, DateTimeStyles.None, out infoSavedDate);
                    break;
                case KEY_PLATFORM:
                    // Enum.Parse is case-sensitive here and throws on an unknown name; EDITOR,
                    // STANDALONE and OSX all become OSX, so "platform=EDITOR" reads back as OSX.
                    platform = (GamePlatform)Enum.Parse(typeof(GamePlatform), value);
                    if (platform == GamePlatform.EDITOR || platform == GamePlatform.STANDALONE || platform == GamePlatform.OSX)
                        platform = GamePlatform.OSX;
                    break;

                default:
                    if (notifyErrors)
                        Debug.LogError("Unimplemented key " + key + " on line " + line);
                    break;
            }
        }

        /// <summary>
        /// The editor resolves the file path against the working directory; players load the same
        /// file by its Resources name, "version".
        /// </summary>
        public static VersionInfo Load() {
            RuntimePlatform platform = Application.platform;

            if (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor) {
                return Load(new FileInfo(RESOURCES_FILE));
            }            
                return LoadFromResources(RESOURCES_FILE);
        }

		public static VersionInfo LoadFromResources (string path) {

			TextAsset resourceFile = (TextAsset)Resources.Load("version");

			byte[] bytes = resourceFile.bytes;
			using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length)) {
				using (StreamReader reader = new StreamReader(stream)) {
					string contentsAsBytes = reader.ReadToEnd();
					Resources.UnloadAsset(resourceFile);
					return FromString (contentsAsBytes);
				}
			}
        }        

        /// <summary>
        /// A missing file yields the LaunchConfig defaults rather than an error.
        /// </summary>
        public static VersionInfo Load(FileInfo file, bool notifyErrors = true) {            
            if (!file.Exists) {                
                return new VersionInfo();
            }

            return FromString(FileOperations.ReadTextFile(file), notifyErrors);
        }

        public static VersionInfo FromString(string text, bool notifyErrors = true) {
            return new VersionInfo(text.Trim().Split('\n'), notifyErrors);
        }

        public string BuildDateString() {
            return buildDate.ToString(BUILD_TIME_FORMAT);
        }

        public string BuildDateFileNameString() {
            return buildDate.ToString(BUILD_TIME_FILE_NAME_FORMAT);
        }

        /// <summary>
        /// Writes seven lines with no trailing newline; a null versionName is written as
        /// "versionName=" and reads back as an empty string.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append(KEY_GAMEID);
            sb.Append(VALUE_DELIMITER);
            sb.Append(gameID);
            sb.Append("\n");

            sb.Append(KEY_VERSIONCODE);
            sb.Append( VALUE_DELIMITER);
            sb.Append(versionCode);
            sb.Append("\n");

            sb.Append(KEY_VERSIONNAME);
            sb.Append(VALUE_DELIMITER);
            sb.Append(versionName);
            sb.Append("\n");

            sb.Append(KEY_GAMENAME);
            sb.Append(VALUE_DELIMITER);
            sb.Append(gameName);
            sb.Append("\n");

            sb.Append(KEY_UPDATESERVER);
            sb.Append(VALUE_DELIMITER);
            sb.Append(updateServer);
            sb.Append("\n");

            sb.Append(KEY_DATE);
            sb.Append(VALUE_DELIMITER);
            sb.Append(infoSavedDate.ToString(TIME_FORMAT_SERIALIZATION));
            sb.Append("\n");

            sb.Append(KEY_PLATFORM);
            sb.Append(VALUE_DELIMITER);
            sb.Append(platform.ToString());
            return sb.ToString();
        }

        public void Save(FileInfo file) {
            // The save time is stamped in UTC just before writing, but the text carries no zone
            // marker, so it reads back with unspecified kind.
            infoSavedDate = DateTime.UtcNow;
            FileOperations.WriteTextFile(file, ToString());
        }
        #endregion

        /// <summary>
        /// The resource text is a tick count, so "0" gives DateTime.MinValue; a missing resource
        /// leaves buildDate at its default. It writes to the static instance, which is this object
        /// when called from Instance.
        /// </summary>
        private void loadBuildDate() {
            TextAsset resourceFile = (TextAsset)Resources.Load("buildversion");
            if (resourceFile != null) {
                instance.buildDate = new DateTime(Int64.Parse(resourceFile.text, CultureInfo.InvariantCulture));
            }

        }
    }
}
