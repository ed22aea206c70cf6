/*
 * Opens the browser on the public ExportedProfiles folder with files and folders listed, then logs
 * the chosen folder or a cancel.
 */
using UnityEngine;


using QuateVia;
using QuateVia.files;
using System.IO;

public class FileBrowserTest : MonoBehaviour {

    public void ShowFileBrowser() {

        DirectoryInfo defaultDir = DataStorage.Instance.GetPublicDir("ExportedProfiles");

        FileBrowser.ShowFileBrowser("Test", defaultDir, FileBrowser.FileListType.FilesAndDirectories, delegate(DirectoryInfo dir) {
            Debug.Log("Selected dir " + dir.FullName);
        }, 
        delegate
        {
            Debug.Log("Canceled");
        });
    }

    public void ExportProfiles()
    {
    }
}
