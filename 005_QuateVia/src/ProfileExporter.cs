/*
 * Zips the common data directory into a timestamped archive, either in a folder picked through a
 * file browser or silently in the default export folder. settings.ini files and the folders of
 * players in the current user's archived group are left out. A visible export ends with a message
 * dialog. A silent one deletes the previous silent archive, whose path is kept in PlayerPrefs, so
 * only the newest auto-export remains.
 */
using System;
using System.Diagnostics;
using System.IO;
using Assets.shared.Script.user;
using UnityEngine;
using QuateVia;
using QuateVia.files;
using QuateVia.compression;
using QuateVia.user;
using QuateVia.player;


public static class ProfileExporter {
    /// <summary>
    /// PlayerPrefs key holding the path of the last silent export.
    /// </summary>
    private const string AUTOEXPORT_LATEST = "latestAutoExportFile";

    static ProfileExporter() {
		// Set once, before any archive is written, as SharpZipLib's default code page for entry
		// names.
		ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 65001;
	}

    public static void ExportProfiles(bool silentExport = false) {

        var defaultExportDir = DataStorage.Instance.GetPublicDir("ExportedProfiles");
        if (silentExport) {
            DirectorySelected(defaultExportDir, true);
        } else {
            FileBrowser.ShowFileBrowser("Choose folder for profile export", defaultExportDir, FileBrowser.FileListType.DirectoriesOnly, delegate(DirectoryInfo resultDir) {
                DirectorySelected(resultDir);
            }, null);
        }

    }

    public static void DirectorySelected(DirectoryInfo resultsDir, bool silentExport=false) {
    
        DirectoryInfo dir = DataStorage.Instance.GetCommonDir();

        // A missing or completely empty data directory produces no archive and no dialog, only a
        // log line.
        if (!dir.Exists || (dir.GetDirectories().Length == 0 && dir.GetFiles().Length == 0)) {
            UnityEngine.Debug.Log("No data to save");
            return;
        }

        var sw = new Stopwatch();
        sw.Start();

        if (!resultsDir.Exists) {
            resultsDir.Create();
        }

        // The name combines the game ID with the current Unix time in seconds.
        var fileName = Path.Combine(resultsDir.FullName,
            "profiles_" + LaunchConfig.Instance.gameID + "_" + DateTime.Now.UnixTimeStampSeconds() + ".zip"
        );

        var archivedGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();
        int skippedPlayers = 0;
        // Each callback returns whether to include an item; false is returned for settings.ini
        // files, for the folder the archive is written to and for archived players' folders.
        ZipFileCreator.CreateZip(fileName, dir.FullName, delegate (FileInfo file) {
            if (file.Name.Equals("settings.ini")) {
                return false;
            }
            return true;
        }, delegate(string folder) {
            if (folder == resultsDir.FullName) {
                return false;
            }
            if (archivedGroup != null) {
                // Only a folder directly named players/<id> can be excluded, and deeper folders
                // return true: …/players/42 is skipped when player 42 is archived, while
                // …/players/42/logs is kept, as is a non-numeric id. The players segment must not
                // start the path.
                var lowercasePath = folder.Replace('\\', '/');
                var indx = lowercasePath.IndexOf("/players/");
                if (indx > 0) {
                    var nextSlash = lowercasePath.IndexOf('/', indx + "/players/".Length);
                    if (nextSlash > indx) {
                        return true;
                    }
                    string playerIdStr = null;
                    if (nextSlash < 0) {
                        playerIdStr = lowercasePath.Substring(indx + "/players/".Length);
                    }
                    if (playerIdStr != null) {
                        long playerId = 0;
                        if (long.TryParse(playerIdStr, out playerId) && archivedGroup.ContainsPlayerID(playerId)) {
                            skippedPlayers++;
                            return false;
                        }
                    }
                }

            }
            return true;
        });

        sw.Stop();

        UnityEngine.Debug.Log("Exported profiles to " + fileName + " in " + sw.ElapsedMilliseconds  + " ms.");
        if (skippedPlayers > 0) {
            UnityEngine.Debug.Log("Skipped " + skippedPlayers + " archived players.");
        }

        // The archive is shown in the system file browser in both modes.
        OpenInFileBrowser.Open(fileName);
        if (!silentExport) {
            MenuManager.Instance.ShowMessageDialog("Export complete", "Player profiles exported to " + fileName, null);
        } else {
            // Deletes the previous auto-export only after the new one has been written, then
            // records the new path.
            var oldFile = UnityEngine.PlayerPrefs.GetString(ProfileExporter.AUTOEXPORT_LATEST, null);
            if (!string.IsNullOrEmpty(oldFile)){
                var f = new FileInfo(oldFile);
                if (f.Exists) {
                    f.Delete();
                }
            }
            UnityEngine.PlayerPrefs.SetString(ProfileExporter.AUTOEXPORT_LATEST, fileName);
        }


    }

    public static void ImportProfiles() {


    }

}
