/*
 * A catalogue of prefabs by numeric ID, read from a text resource with one "ID|path" line a
 * prefab (more fields after another '|' are for subclasses). The prefabs are loaded from
 * Resources by their path when asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.game
{
	public abstract class PrefabsMap
	{
		public delegate void GetPrefabAsyncCallback(GameObject prefab);

		protected Dictionary<int, string> prefabsMap = new Dictionary<int, string>();

		public int Count { get { return prefabsMap.Count; } }

		/// <summary>
		/// Reads the map resource and hands its lines, less blank ones and "//" comments, to Load.
		/// A missing map is logged and leaves the catalogue empty.
		/// </summary>
		protected void Initialize(string mapResourceName)
		{
			List<string> lines = new List<string>();
			TextAsset map = Resources.Load<TextAsset>(mapResourceName);
			if (map == null)
			{
				Debug.LogError("Prefab map '" + mapResourceName + "' not found");
			}
			else
			{
				foreach (string raw in map.text.Split('\n'))
				{
					string line = raw.Trim();
					if (line.Length > 0 && !line.StartsWith("//"))
					{
						lines.Add(line);
					}
				}
			}
			Load(lines);
		}

		protected virtual void Load(IList<string> lines)
		{
			prefabsMap = new Dictionary<int, string>();
			foreach (string line in lines)
			{
				string[] parts = line.Split('|');
				prefabsMap[int.Parse(parts[0])] = parts[1];
			}
		}

		public bool IDExists(int prefabID)
		{
			return prefabsMap.ContainsKey(prefabID);
		}

		/// <summary>
		/// The ID of the prefab at assetPath (a path inside the project, with or without extension,
		/// that ends with the prefab's path in the map); 0 when none.
		/// </summary>
		public int FindResID(string assetPath)
		{
			string path = Path.ChangeExtension(assetPath.Replace('\\', '/'), null);
			foreach (KeyValuePair<int, string> entry in prefabsMap)
			{
				if (path.EndsWith(entry.Value, StringComparison.OrdinalIgnoreCase))
				{
					return entry.Key;
				}
			}
			return 0;
		}

		/// <summary>
		/// The prefab of prefabID; null for an unknown ID or a prefab that is not there.
		/// </summary>
		public virtual GameObject GetPrefab(int prefabID)
		{
			string path;
			return prefabsMap.TryGetValue(prefabID, out path) ? Resources.Load<GameObject>(path) : null;
		}

		/// <summary>
		/// Loads the prefab in the background and hands it (or null) to callback.
		/// </summary>
		public virtual void GetPrefabAsync(int prefabID, GetPrefabAsyncCallback callback)
		{
			string path;
			if (!prefabsMap.TryGetValue(prefabID, out path))
			{
				callback(null);
				return;
			}
			ResourceRequest request = Resources.LoadAsync<GameObject>(path);
			request.completed += operation => callback(request.asset as GameObject);
		}
	}
}
