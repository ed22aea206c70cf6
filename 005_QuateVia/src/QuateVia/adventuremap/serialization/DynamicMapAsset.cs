/*
 * Pairs the string ID under which a dynamic map asset is stored in saved data with its prefab; the
 * class is serializable so that Unity can keep these pairs as inspector data.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    [Serializable]
    internal class DynamicMapAsset
    {
        /// <summary>
        /// ID in SAVED data. Do not change unless you also update
        /// the ingame world dynamic asset ID reference array
        /// </summary>
        [SerializeField, Tooltip("Asset ID in saved data. Do not change to keep saves compatible!")]
        internal string assetID;

        [Tooltip("Asset prefab")]
        [SerializeField]
        internal GameObject assetPrefab;
    }
}
