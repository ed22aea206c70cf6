/*
 * Resources kept outside the build, in the folder "ExternalResources" under the persistent data
 * path; ResourceList adds their sounds and images to its catalogue (with USE_EXTERNAL_RES).
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia
{
	public class ExternalResourceLoader
	{
		public static readonly ExternalResourceLoader instance = new ExternalResourceLoader();

		public string ResourceDirectory
		{
			get { return Path.Combine(Application.persistentDataPath, "ExternalResources"); }
		}

		/// <summary>
		/// Every file under the folder as a path relative to it, with forward slashes; null when the
		/// folder does not exist.
		/// </summary>
		public List<string> GetAvailableResources()
		{
			var root = new DirectoryInfo(ResourceDirectory);
			if (!root.Exists)
			{
				return null;
			}
			var files = new List<string>();
			foreach (var file in root.GetFiles("*", SearchOption.AllDirectories))
			{
				files.Add(Path.GetRelativePath(root.FullName, file.FullName).Replace('\\', '/'));
			}
			return files;
		}
	}
}
