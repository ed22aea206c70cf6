/*
 * Shows an exported file in the system's file browser by opening the folder that holds it (or the
 * folder itself when given one).
 */
using System.IO;
using UnityEngine;

public static class OpenInFileBrowser
{
    public static void Open(string path)
    {
        string folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
        Application.OpenURL("file://" + folder);
    }
}
