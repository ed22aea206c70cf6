/*
 * Maps level names to icon sprites in a ScriptableObject asset edited in the inspector. Both
 * lookups reduce the given path to a bare name by dropping any directory part and the extension.
 * They then scan the list for the first entry with the same name, ignoring case, that has a
 * sprite. GetLevelIcon returns null rather than missingLevelIcon when nothing matches, so callers
 * choose the fallback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector
{
    [CreateAssetMenu(menuName = "Adventure Map/Level Icon Collection")]
    public class LevelIconCollection : ScriptableObject
    {
        [SerializeField]
        List<LevelIconMapping> icons;

        public Sprite missingLevelIcon;

        /// <summary>
        /// Entries with a null sprite are skipped, so a later entry with the same name can still
        /// match.
        /// </summary>
        public Sprite GetLevelIcon(string iconPath)
        {
            string iconName = StripPath(iconPath);

            foreach (LevelIconMapping mapping in icons)
            {
                if (mapping.levelIcon != null && mapping.levelName.EqualsIgnoreCase(iconName))
                {
                    return mapping.levelIcon;
                }
            }

            return null;
        }

        public bool HasLevelIcon(string iconPath)
        {
            string iconName = StripPath(iconPath);

            foreach (LevelIconMapping mapping in icons)
            {
                if (mapping.levelIcon != null && mapping.levelName.EqualsIgnoreCase(iconName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For example, "icons/Forest.png" becomes "Forest". A dot at index 0 is kept, so ".png"
        /// stays as it is, and a name without a slash or dot is returned unchanged.
        /// </summary>
        private static string StripPath(string iconPath)
        {
            int index = iconPath.LastIndexOf('/');
            if (index >= 0)
            {
                iconPath = iconPath.Substring(index + 1);
            }
            index = iconPath.LastIndexOf('.');
            if (index > 0)
            {
                iconPath = iconPath.Substring(0, index);
            }
            return iconPath;
        }

        [System.Serializable]
        public struct LevelIconMapping
        {
            public string levelName;
            public Sprite levelIcon;
        }
    }
}
