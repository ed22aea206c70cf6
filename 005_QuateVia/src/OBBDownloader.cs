/*
 * Android expansion-file (OBB) check run by the splash screen before the game starts. The game's
 * data ships in a main expansion file; there is no store here to fetch it from, so the routine
 * only reports whether a main expansion file is in the given folder.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class OBBDownloader : MonoBehaviour
{
	[Tooltip("Folder Android keeps this application's expansion files in.")]
	public string expansionFolder;

	public IEnumerator DownloadOBBRoutine(Action<bool> finished)
	{
		yield return null;
		finished(!string.IsNullOrEmpty(expansionFolder) && Directory.Exists(expansionFolder)
			&& Directory.GetFiles(expansionFolder, "main.*.obb").Length > 0);
	}
}
