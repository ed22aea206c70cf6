/*
 * Returns a named ScriptableObject from Resources, caching each lookup by its normalised path.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelraNo
{
  public static class FResources
  {
      public static Dictionary<string, object> instances = new Dictionary<string, object>();

    public static T Instance<T>(string name, string assetPath = "") where T : ScriptableObject
    {
      if (!string.IsNullOrEmpty(assetPath)) {
				// Example: "/Data" becomes "Data/", so the lookup path is "Data/name"; only one
				// leading slash is removed.
				assetPath = assetPath.StartsWith("/") ? assetPath.Remove(0, 1) : assetPath;
				assetPath = assetPath.EndsWith("/") ? assetPath : assetPath + "/";
			}
      string path = assetPath + name;


      T result;

      result = null;

      if (instances.ContainsKey(path))
      {
          result = (T)instances[path];
      }
      else
      {
          result = Resources.Load<T>(path);
          // A failed load is cached as null. Later calls therefore skip Resources but still create
          // a new in-memory instance each time, because that instance is never stored.
          instances.Add(path, result);
      }

      if (result == null)
      {
          if (Application.isPlaying)
          {
              Debug.LogError(name + " did not existed, creating one in memory!");
          }

          result = ScriptableObject.CreateInstance<T>();
      }

      return result;
    }
  }
}
