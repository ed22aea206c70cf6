/*
 * The Android part of DataStorage: the root of the shared (external) storage.
 */
using UnityEngine;

namespace QuateVia.files
{
    public partial class DataStorage
    {
        /// <summary>
        /// Android keeps an app's external files under &lt;root&gt;/Android/data/&lt;package&gt;/files,
        /// so the root is what stands before "/Android/"; elsewhere the persistent data path itself.
        /// </summary>
        private string GetAndroidExternalStorageRoot()
        {
            string path = Application.persistentDataPath;
            int androidDir = path.IndexOf("/Android/", System.StringComparison.Ordinal);
            return androidDir > 0 ? path.Substring(0, androidDir) : path;
        }
    }
}
