/*
 * Chooses, once per launch, a private data folder the program can write to and a public folder for
 * result files, then builds every other data path beneath those two roots. CreateInstance makes a
 * fresh singleton, and Initialize records the game ID, fixes the folder names and hands off to one
 * platform method. That method searches candidate system folders, may copy data left by an older
 * install, and sets commonPath and publicPath. The Get methods only compose paths under those
 * roots and never create folders. They throw IOException when the root they need was never set.
 */
using QuateVia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace QuateVia.files
{
    public partial class DataStorage
    {
        public const string LOGS_DIR_SYNCHED = "logs_synched";
        public const string LOGS_DIR_UNSYNCHED = "logs_unsynched";

        private const string GG_PRIVATE_FOLDER_NAME = ".QuateVia";
        private const string GG_PUBLIC_FOLDER_NAME = "QuateVia";

        /// <summary>
        /// Set in Initialize from the launch config's data folder name; the path form puts that
        /// name under the private folder, so a name of "demo" gives ".QuateVia/demo", which every
        /// candidate search appends to a base folder.
        /// </summary>
        private string SETTINGS_FOLDER_NAME;
        private string SETTINGS_FOLDER_PATH;

        /// <summary>
        /// Relative results path under the public folder name; Windows and Android append it to a
        /// public base folder.
        /// </summary>
        private string RESULTS_FOLDER_NAME;

        private long gameID; //copied from launchconfig during initialization to detect changes
        /// <summary>
        /// Because this is true, the Windows, macOS and Linux initializers always take the
        /// candidate-folder search, whatever UseCommonStorage says.
        /// </summary>
        private static readonly bool alwaysCommonOnPC = true;
        private DirectoryInfo publicPath; //storage for shared stuff, for example result files
        private DirectoryInfo commonPath; //storage private to the installation (not synced or seen by other users)
        public string TemporaryCachePath { get; private set; }

        public static DataStorage Instance { get; private set; }


        /// <summary>
        /// Always replaces the singleton with a new object and initializes it, so paths chosen
        /// earlier are dropped; an existing instance only changes what is logged, by comparing its
        /// stored gameID with the new one.
        /// </summary>
        public static void CreateInstance(LaunchConfig launchConfig)
        {
            if (Instance != null)
            {
                if ((long)launchConfig.gameID != Instance.gameID)
                {
                    Debug.Log("Reinitializing Datastorage, gameID changed from " + (GameID)Instance.gameID + " to " + launchConfig.gameID);
                }
                else
                {
                    Debug.Log("Reinitializing DataStorage");
                }
            }
            Instance = new DataStorage();
            Instance.Initialize(launchConfig);
        }

        /// <summary>
        /// Must run before any Get method; gameID is stored before the NONE check, so a rejected
        /// config still overwrites it.
        /// </summary>
        public void Initialize(LaunchConfig launchConfig)
        {

            this.gameID = (long)launchConfig.gameID;
            if (launchConfig.gameID == GameID.NONE)
            {
                throw new Exception("Must set gameID before initializing DataStorage");
            }
            TemporaryCachePath = Application.temporaryCachePath;
            // Falls back to the persistent data path when Unity gives no cache path or one shorter
            // than four characters.
            if (TemporaryCachePath == null || TemporaryCachePath.Length < 4)
            {
                TemporaryCachePath = Application.persistentDataPath;
            }
            

            this.SETTINGS_FOLDER_NAME = launchConfig.DataFolderName;
            this.SETTINGS_FOLDER_PATH = GG_PRIVATE_FOLDER_NAME + "/" + SETTINGS_FOLDER_NAME;
            this.RESULTS_FOLDER_NAME = GG_PUBLIC_FOLDER_NAME + "/results/";

            // Each platform method sets commonPath and usually publicPath; an unlisted platform
            // throws NotImplementedException and leaves both null.
            switch (Application.platform)
            {

                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    this.InitWindows(launchConfig);
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    this.InitOSX(launchConfig);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    this.InitIOS(launchConfig);
                    break;
                case RuntimePlatform.Android:
                    this.InitAndroid(launchConfig);
                    break;
                case RuntimePlatform.LinuxPlayer:
                    this.InitLinux(launchConfig);
                    break;
                default:
                    throw new NotImplementedException();
            }

        }

        /// <summary>
        /// Because of Conditional, the call in Initialize is compiled only when UNITY_EDITOR or
        /// UNITY_STANDALONE_WIN is defined; otherwise it is dropped and no folder is set.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        [Conditional("UNITY_STANDALONE_WIN")]
        private void InitWindows(LaunchConfig launchConfig)
        {
            if (alwaysCommonOnPC == true || launchConfig.UseCommonStorage)
            {
                // Order matters here: FindExistingPath and InitPath both take the first match in
                // this order.
                Environment.SpecialFolder[] possiblePaths = {
                Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolder.MyDocuments,
                Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolder.MyDocuments
                };

                List<string> preferredPaths = new List<string>();
                foreach (Environment.SpecialFolder path in possiblePaths)
                {
                    // A folder lookup that throws drops that candidate instead of failing startup.
                    try
                    {
                        string p = Environment.GetFolderPath(path);
                        preferredPaths.Add(p);
                    }
                    catch (Exception)
                    {

                    }
                }

                // An existing settings folder wins over creating a new one, so data from an
                // earlier run is reused.
                this.commonPath = FindExistingPath(preferredPaths);
                if (this.commonPath == null)
                {
                    this.commonPath = InitPath(preferredPaths);

                }

                //public folder should be in windows public documents if possible
                string publicFolderPath = Environment.GetEnvironmentVariable("public");
                // The public results folder is only named here, not created; without a public
                // environment variable it falls back to MyDocuments.
                if (publicFolderPath == null)
                {
                    publicFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    UnityEngine.Debug.LogWarning("Could not find public path, using " + publicFolderPath);
                }
                this.publicPath = new DirectoryInfo(Path.Combine(publicFolderPath,
                    this.RESULTS_FOLDER_NAME));
            }
            else
            {
                this.commonPath = new DirectoryInfo(Application.persistentDataPath);
                if (!this.commonPath.Exists)
                {
                    this.commonPath.Create();
                }
                this.publicPath = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("public"),
                    this.RESULTS_FOLDER_NAME));
            }
        }

        /// <summary>
        /// Returns the first candidate where the settings folder can be created and a test file
        /// written and then deleted, which proves write access; a candidate that throws at any step
        /// is skipped. If every candidate fails, it returns a folder under the persistent data path
        /// without creating or testing it.
        /// </summary>
        private DirectoryInfo InitPath(List<string> preferredPaths)
        {
            foreach (string path in preferredPaths)
            {
                try
                {
                    string dirPath = Path.Combine(path, this.SETTINGS_FOLDER_PATH);

                    DirectoryInfo dInfo = Directory.CreateDirectory(dirPath);
                    string filePath = Path.Combine(dInfo.FullName, "test.txt");
                    File.WriteAllText(filePath, "Testing write access");
                    File.Delete(filePath);
                    return new DirectoryInfo(dirPath);
                }
                catch
                {
                    continue;
                }
            }

            //use persistent data if all else fails
            return new DirectoryInfo(Path.Combine(Application.persistentDataPath,
                    this.SETTINGS_FOLDER_PATH));
        }

        /// <summary>
        /// Returns the first candidate whose full settings folder already exists. Failing that, it
        /// takes the first candidate that has only the private parent folder and creates the
        /// settings subfolder there, so an install with a different data folder name shares that
        /// parent. Returns null when neither is found.
        /// </summary>
        private DirectoryInfo FindExistingPath(List<string> preferredPaths)
        {
            DirectoryInfo firstHit = null;
            foreach (string path in preferredPaths)
            {
                try
                {
                    DirectoryInfo dInfo = new DirectoryInfo(Path.Combine(path, this.SETTINGS_FOLDER_PATH));
                    if (dInfo.Exists)
                    {
                        return dInfo;
                    }
                    // Only the first such parent is kept, which preserves the candidate order.
                    if (firstHit == null && dInfo.Parent.Exists && GG_PRIVATE_FOLDER_NAME.Equals(dInfo.Parent.Name))
                    {
                        firstHit = dInfo.Parent;
                    }
                }
                catch
                {
                    continue;
                }

                
            }

            if(firstHit != null)
            {
                //reuse the existing folder with no perfect path match
                DirectoryInfo dInfo = firstHit.CreateSubdirectory(this.SETTINGS_FOLDER_NAME);
                if (dInfo != null)
                {
                    UnityEngine.Debug.Log("Created folder " + dInfo.FullName);
                    return dInfo;
                }
            }

            return null;
        }



        /// <summary>
        /// Tries candidates in order through TryPath; the first success sets commonPath and the
        /// later calls return at once. If none works, commonPath stays null and GetCommonDir throws
        /// later.
        /// </summary>
        private void InitLinux(LaunchConfig launchConfig)
        {
            if (alwaysCommonOnPC == false && launchConfig.UseCommonStorage == false)
            {
                TryPath(Application.persistentDataPath);
            }
            TryPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            TryPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            TryPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            TryPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            TryPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        /// <summary>
        /// Succeeds only if the settings folder is created, a test file is written and deleted, and
        /// a results subfolder is made inside it. Any exception before the assignments leaves both
        /// fields unset for the next candidate.
        /// </summary>
        private void TryPath(string path)
        {
            if(this.commonPath != null)
            {
                return; //already found good path
            }
            try
            {
                DirectoryInfo dInfo = Directory.CreateDirectory(Path.Combine(path, this.SETTINGS_FOLDER_PATH));
                string filePath = Path.Combine(dInfo.FullName, "test.txt");
                File.WriteAllText(filePath, "Testing write access");
                File.Delete(filePath);
                this.publicPath = dInfo.CreateSubdirectory("results");
                this.commonPath = dInfo;
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Compiled into the Initialize call only under UNITY_EDITOR or UNITY_STANDALONE_OSX.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        [Conditional("UNITY_STANDALONE_OSX")]
        private void InitOSX(LaunchConfig launchConfig)
        {
            
            if (alwaysCommonOnPC == true || launchConfig.UseCommonStorage)
            {
                List<string> preferredPaths = new List<string>();
                preferredPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                preferredPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                preferredPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                preferredPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                preferredPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                preferredPaths.Add(Application.persistentDataPath);

                // Migration runs before the search, so the folder it creates already exists when
                // FindExistingPath looks.
                MigrateTemporaryOSXData(preferredPaths);

                this.commonPath = FindExistingPath(preferredPaths);
                if (this.commonPath == null)
                {
                    this.commonPath = InitPath(preferredPaths);

                }
                // Unlike Windows, the results folder is created inside the chosen private folder.
                this.publicPath = this.commonPath.CreateSubdirectory("results");
            }
            else
            {
                DirectoryInfo dInfo = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath,
                    this.SETTINGS_FOLDER_PATH));
                this.publicPath = dInfo.CreateSubdirectory("results");
                this.commonPath = dInfo;
            }
        }

        /// <summary>
        /// Copies the old settings folder out of the persistent data path only when that folder
        /// exists under Library/Caches and has no migrated.txt marker. The target is the first
        /// writable candidate from InitPath. The marker is written in the source folder only after
        /// the copy, so a copy that throws midway runs again on the next start. Every error is
        /// logged and swallowed.
        /// </summary>
        private void MigrateTemporaryOSXData(List<string> possiblePaths)
        {
            try
            {
                DirectoryInfo currentPath = new DirectoryInfo(Path.Combine(Application.persistentDataPath, this.SETTINGS_FOLDER_PATH));
                if (currentPath.FullName.Contains("Library/Caches") && currentPath.Exists)
                {
                    FileInfo migrationFile = new FileInfo(currentPath + "/migrated.txt");
                    if (!migrationFile.Exists)
                    {
                        DirectoryInfo targetFolder = InitPath(possiblePaths);
                        Debug.Log("data migration from previous bundle");
                        FileOperations.DirectoryCopy(currentPath.FullName, targetFolder.FullName, true);
                        FileOperations.WriteTextFile(migrationFile, "true");
                        Debug.Log("migration finished");
                    }

                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Compiled into the Initialize call only under UNITY_IPHONE. Both branches build the same
        /// folder under the persistent data path with results inside it; UseCommonStorage only adds
        /// a warning.
        /// </summary>
        [Conditional("UNITY_IPHONE")]
        private void InitIOS(LaunchConfig launchConfig)
        {
            if (launchConfig.UseCommonStorage)
            {
                UnityEngine.Debug.LogWarning("Common storage folder not implemented for iOS, using Application.persistentDataPath");
                DirectoryInfo dInfo = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath,
                   this.SETTINGS_FOLDER_PATH));
                this.publicPath = dInfo.CreateSubdirectory("results");
                this.commonPath = dInfo;
            }
            else
            {
                DirectoryInfo dInfo = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath,
                   this.SETTINGS_FOLDER_PATH));
                this.publicPath = dInfo.CreateSubdirectory("results");
                this.commonPath = dInfo;
            }
        }

        /// <summary>
        /// Compiled into the Initialize call only under UNITY_ANDROID. The local commonPath is a
        /// base string that hides the field, and the field itself is set only at the end.
        /// </summary>
        [Conditional("UNITY_ANDROID")]
        private void InitAndroid(LaunchConfig launchConfig)
        {
            string commonPath = null;
            if (launchConfig.UseCommonStorage)
            {
                commonPath = this.GetAndroidExternalStorageRoot();
            }
            else
            {
                commonPath = Application.persistentDataPath;
                try
                {
                    // One-time copy for one particular package, taken from a sibling package's
                    // files folder two levels above the persistent path. migrated.txt marks
                    // completion so the copy is not repeated. Any exception here is ignored.
                    if(commonPath.Contains("EkapeliAlku")) //special case to migrate ekapeli-alku data to new package
                    {
                        FileInfo migrationFile = new FileInfo(Application.persistentDataPath + "/migrated.txt");
                        if (!migrationFile.Exists)
                        {
                            string oldDataPath = new DirectoryInfo(commonPath).Parent.Parent + "/com.GameAnalytics.AndroidTest/files";
                            if (Directory.Exists(oldDataPath))
                            {
                                Debug.Log("data migration from previous bundle");
                                FileOperations.DirectoryCopy(oldDataPath, Application.persistentDataPath, true);
                                FileOperations.WriteTextFile(migrationFile, "true");
                                Debug.Log("migration finished");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    ;
                }
            }

            // If folder creation or the external storage lookup throws, the error is logged and
            // the commonPath field stays null, so later Get calls throw IOException.
            try
            {
                string dataPath = Path.Combine(commonPath, this.SETTINGS_FOLDER_PATH);
                DirectoryInfo info = Directory.CreateDirectory(dataPath);
                if (info == null || !info.Exists)
                {
                    throw new IOException("Could not access data directory " + dataPath);
                }
                // The results folder is named under the external storage root even when private
                // storage was chosen above, and it is not created here.
                this.publicPath = new DirectoryInfo(Path.Combine(this.GetAndroidExternalStorageRoot(),
                this.RESULTS_FOLDER_NAME));

                this.commonPath = info;
            }
            catch (UnauthorizedAccessException unaex)
            {
                Debug.LogError("Unauthorized path, storage permission denied? " + unaex);
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception while initializing DataStorage: " + ex);
            }
        }



        /// <summary>
        /// Root for every other private path; it throws instead of returning null when
        /// initialization found no folder.
        /// </summary>
        public DirectoryInfo GetCommonDir()
        {
            if (this.commonPath == null)
            {
                throw new System.IO.IOException("DataStorage common directory not initialized");
            }
            return this.commonPath;
        }

        public FileInfo GetCommonFile(string fileName)
        {
            return new FileInfo(Path.Combine(GetCommonDir().FullName, fileName));
        }


        /// <summary>
        /// For a gameID of 7 this gives &lt;common&gt;/games/7; like every getter here, it only
        /// composes the path and never creates the folder.
        /// </summary>
        public DirectoryInfo GetCommonGameDir()
        {
            return new DirectoryInfo(Path.Combine(GetGamesDir().FullName, gameID.ToString()));

        }

        public DirectoryInfo GetGamesDir()
        {
            return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, "games"));
        }


        public FileInfo GetCommonGameFile(string fileName)
        {
            return new FileInfo(Path.Combine(GetCommonGameDir().FullName, fileName));
        }


        public DirectoryInfo GetPlayersDir()
        {
            return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, "players"));
        }

        public DirectoryInfo GetPlayerDir(long playerID)
        {
            return new DirectoryInfo(Path.Combine(GetPlayersDir().FullName, playerID.ToString()));
        }

        public FileInfo GetPlayerFile(long playerID, string fileName)
        {
            return new FileInfo(Path.Combine(GetPlayerDir(playerID).FullName, fileName));
        }

        /// <summary>
        /// For playerID 42 and gameID 7 this gives &lt;common&gt;/players/42/7, plus subDirPath
        /// when one is given; a rooted subDirPath replaces the whole path, as Path.Combine does.
        /// </summary>
        public DirectoryInfo GetPlayerGameDir(long playerID, string subDirPath = null)
        {
            string path = Path.Combine(GetPlayerDir(playerID).FullName, gameID.ToString());
            if (subDirPath != null)
            {
                path = Path.Combine(path, subDirPath);
            }
            return new DirectoryInfo(path);
        }

        public FileInfo GetPlayerGameFile(long playerID, string fileName)
        {
            return new FileInfo(Path.Combine(GetPlayerGameDir(playerID).FullName, fileName));
        }

        /// <summary>
        /// Users mirror the player layout: users/&lt;userID&gt;, with a per-game folder named by
        /// gameID below it.
        /// </summary>
        public DirectoryInfo GetUserDir(long userID)
        {
            return new DirectoryInfo(Path.Combine(GetUsersDir().FullName, userID.ToString()));
        }

        public DirectoryInfo GetUsersDir()
        {
            return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, "users"));
        }
        /// <summary>
        /// Player groups share one folder with no per-game level.
        /// </summary>
        public DirectoryInfo GetPlayerGroupsDir()
        {
            return new DirectoryInfo(Path.Combine(GetCommonDir().FullName, "playergroups"));
        }

        public FileInfo GetUserFile(long userID, string fileName)
        {
            return new FileInfo(Path.Combine(GetUserDir(userID).FullName, fileName));
        }

        public DirectoryInfo GetUserGameDir(long userID)
        {
            return new DirectoryInfo(Path.Combine(GetUserDir(userID).FullName, gameID.ToString()));
        }

        public FileInfo GetUserGameFile(long userID, string fileName)
        {
            return new FileInfo(Path.Combine(GetUserGameDir(userID).FullName, fileName));
        }



        /// <summary>
        /// Resolves fileName against the public results folder and throws IOException if
        /// initialization never set that folder.
        /// </summary>
        public FileInfo GetPublicFile(string fileName)
        {
            if (this.publicPath == null)
            {
                throw new System.IO.IOException("DataStorage public directory not initialized");
            }
            return new FileInfo(Path.Combine(this.publicPath.FullName, fileName));
        }

        public DirectoryInfo GetPublicDir(string dirPath)
        {
            if (this.publicPath == null)
            {
                throw new System.IO.IOException("DataStorage public directory not initialized");
            }
            return new DirectoryInfo(Path.Combine(this.publicPath.FullName, dirPath));
        }

        /// <summary>
        /// For playerID 42 and gameID 7 this gives &lt;common&gt;/players/42/7/logs_unsynched; the
        /// synched folder differs only in its last name.
        /// </summary>
        public DirectoryInfo GetUnsynchedLogsDir(long playerID)
        {
            return new DirectoryInfo(Path.Combine(GetPlayerGameDir(playerID).FullName, LOGS_DIR_UNSYNCHED));
        }

        public DirectoryInfo GetSynchedLogsDir(long playerID)
        {
            return new DirectoryInfo(Path.Combine(GetPlayerGameDir(playerID).FullName, LOGS_DIR_SYNCHED));
        }

    }
}
