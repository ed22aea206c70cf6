/*
 * Maps string IDs to prefabs that can be created at runtime on an adventure map, and maps prefabs
 * back to their IDs. A lookup first checks the game settings' prefab override table, which maps an
 * ID to a Resources path. It falls back to the serialized list only when no override loads.
 * InstantiateDynamicPrefab applies the same override before cloning, so saved objects and newly
 * spawned ones resolve an ID to the same prefab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// List of prefabs, which can be dynamically instantiated during runtime, for adventure maps.
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Dynamic Map Assets")]
    public class DynamicMapAssets : ScriptableObject
    {
        /// <summary>
        /// Pairs of assetID and assetPrefab. Lookups scan in order and return the first match, so a
        /// repeated ID or prefab resolves to its earliest entry.
        /// </summary>
        [SerializeField]
        private DynamicMapAsset[] assets = null;

        

        /// <summary>
        /// Get dynamic map object GameObject asset with given ID (string).
        /// </summary>
        /// <param name="assetID">Object's unique ID</param>
        public GameObject GetAsset(string assetID)
        {
            if (string.IsNullOrEmpty(assetID))
            {
                throw new ArgumentNullException("assetID", "Cannot be empty/null!");
            }
            // With an empty or unassigned list, null is returned before overrides are checked, so
            // overrides only apply when at least one asset is listed.
            if (assets == null || assets.Length == 0)
            {
                return null;
            }

            // An override that loads wins over the listed prefab with the same ID.
            GameObject overridePrefab = CheckPrefabOverride(assetID);
            if (overridePrefab != null)
            {
                return overridePrefab;
            }

            foreach (var asset in assets)
            {
                if (asset.assetID == assetID)
                {
                    return asset.assetPrefab;
                }
            }
            return null;
        }


        /// <summary>
        /// An override for prefabID replaces the passed prefab. The clone is returned without any
        /// DynamicMapObject setup, which InstantiatePrefab adds afterwards.
        /// </summary>
        public GameObject InstantiateDynamicPrefab(GameObject prefab, string prefabID, AdventureMap map)
        { 
            GameObject overridePrefab = CheckPrefabOverride(prefabID);
            if (overridePrefab != null)
            {
                prefab = overridePrefab;
            }
            return GameObject.Instantiate(prefab);
        }

        /// <summary>
        /// Returns the Resources prefab named by the override table for this ID, or null when there
        /// is no table, no entry, or the path fails to load. In the last case the error is logged
        /// and callers carry on with their own prefab.
        /// </summary>
        private static GameObject CheckPrefabOverride(string prefabID)
        { 
            if (QuateVia.game.GameSettings.adventureMapSettings.PrefabOverride != null)
            {
                string overridePath = null;
                if (QuateVia.game.GameSettings.adventureMapSettings.PrefabOverride.TryGetValue(prefabID, out overridePath))
                {
                    GameObject overridePrefab = Resources.Load<GameObject>(overridePath);
                    if (overridePrefab != null)
                    {
                        return overridePrefab;
                    }
                    else
                    { 
                        Debug.LogError("Could not load override resource: " + prefabID + " maps to missing resource " + overridePath);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Get Dynamic map prefab ID (string).<br/>
        /// Slow, iterates over all assets to find a match.
        /// </summary>
        /// <param name="assetPrefab">The asset to find id for from collection</param>
        /// <returns>Object ID, or empty string if not found</returns>
        public string GetAssetID(GameObject assetPrefab)
        {
            if (assetPrefab == null)
            {
                throw new ArgumentNullException("assetPrefab", "Asset can't be null!");
            }
            if (assets == null || assets.Length == 0)
            {
                return string.Empty;
            }

            // Compares prefab references, not names, so a scene instance or a different prefab
            // with the same name yields an empty string.
            foreach (var asset in assets)
            {
                if (asset.assetPrefab == assetPrefab)
                {
                    return asset.assetID;
                }
            }
            return string.Empty;
        }

    }

}
