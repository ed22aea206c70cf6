/*
 * Saves and recreates map objects that were spawned while playing, so they reappear with their
 * state when the map is loaded again. Serialize writes a short header (two version bytes, the
 * prefab ID or Resources path, and the object ID) ahead of the shared SaveableMapObject data.
 * LoadObject reads that header and either updates an already registered object with the same ID,
 * or resolves the prefab and instantiates it inactive. In the second case InitDynamicObject
 * applies the ID and saved data before Awake runs. The other factories set prefabPath on spawned
 * objects so a later save can recreate them, and DestroyDynamic removes an object from the save
 * data when it is destroyed.
 */
using System;
using System.IO;
using UnityEngine;


namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// This indicates an adventure map object, that can be serialized & instantiated dynamically during runtime.<br/>
    /// Basically this can be used to create objects, which will be saved in "collectables-folder", and when they are picked up..
    /// they will be added to map save data, so they will stay there.<br/>
    /// Old C# doesn't support writing new serialization for this..<br/>
    /// </summary>
    [DisallowMultipleComponent]
    public class DynamicMapObject : SaveableMapObject
    {
        private const byte DYNAMIC_OBJ_VERSION = 1;

        /// <summary>
        /// Need for non-stationary objects!
        /// </summary>
        [Tooltip("ID of the prefab in the dynamic map assets collection, OR a Resources prefab path")]
        public string prefabPath;

        public override MapObjectType mapObjectType => MapObjectType.Dynamic;

        /// <summary>
        /// Use this to safely destroy dynamically created DynamicMapObjects!
        /// This way object will be removed from map save data.
        /// </summary>
        /// <param name="obj">Dynamically created object</param>
        public static void DestroyDynamic(GameObject obj)
        {
            // Objects without this component are only destroyed. With it, the map entry is deleted
            // first so the object is not recreated on the next load.
            DynamicMapObject dyObj = obj.GetComponent<DynamicMapObject>();
            if (dyObj != null && dyObj.ParentMap != null)
            {
                dyObj.ParentMap.DeleteMapObject(dyObj.mapObjectID);
            }
            GameObject.Destroy(obj);
        }

        public override byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // Layout: dynamic version byte, saveable version byte, prefabPath,
                    // mapObjectID, then the SaveData section. CreateDynamicObject reads these back
                    // in the same order.
                    writer.Write(DYNAMIC_OBJ_VERSION);
                    writer.Write(SAVEABLE_OBJ_VERSION);
                    // prefabPath must be non-null when saving, as BinaryWriter rejects a null
                    // string.
                    writer.Write(prefabPath);
                    writer.Write(mapObjectID);
                    SaveData(writer);
                }
                return stream.ToArray();
            }
        }

        public override void Deserialize(byte[] bytes)
        {
            // The stored bytes begin with an extra version byte and the prefab path, so the base
            // reader would misread them. Creation must go through LoadObject.
            throw new InvalidOperationException("Use DynamicMapObject.LoadObject() to deserialize!");
        }

        public static DynamicMapObject LoadObject(byte[] bytes, AdventureMap map)
        {
            DynamicMapObject obj = null;
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream))
                {
                    int version = reader.ReadByte();
                    // A newer version only logs a warning, and reading continues with the current
                    // layout.
                    if (version > DYNAMIC_OBJ_VERSION)
                        Debug.LogWarning("Loading newer data version (DynamicMapObject), may not work..");
                    int baseVersion = reader.ReadByte();
                    if (baseVersion > SAVEABLE_OBJ_VERSION)
                        Debug.LogWarning("Loading newer data version (SaveableMapObject), may not work..");
                    obj = CreateDynamicObject(reader, version, baseVersion, map);
                }
            }
            return obj;
        }

        protected static DynamicMapObject CreateDynamicObject(BinaryReader reader, int version, int baseVersion, AdventureMap map)
        {
            string prefabPath = reader.ReadString();
            int mapObjectID = reader.ReadInt32();
            // An object with this ID that is already registered with the map is reused, so loading
            // the same data twice does not create a duplicate. An ID held by a non-dynamic object
            // counts as not found.
            DynamicMapObject dObj = map.FindMapObjectByID(mapObjectID) as DynamicMapObject;
            if (dObj == null)
            {
                // Not created yet, instantiate object
                if (string.IsNullOrEmpty(prefabPath))
                {
                    throw new ArgumentNullException("No prefab asset path for object " + mapObjectID);
                }

                // Find prefab from dynamic asset list
                GameObject prefab = null;
                // The dynamic asset list, with its overrides, is tried before the string is
                // treated as a Resources path.
                if (map.dynamicMapAssets != null)
                {
                    prefab = map.dynamicMapAssets.GetAsset(prefabPath);
                }
                if (prefab == null)
                {
                    prefab = Resources.Load<GameObject>(prefabPath);
                }

                if (prefab == null)
                {
                    throw new IOException("Could not load prefab " + prefabPath);
                }

                // These are set only when instantiating..
                var data = new DynamicMapObjectData()
                {
                    mapObjectID = mapObjectID,
                    prefabAssetPath = prefabPath,
                    baseVersion = baseVersion,
                    reader = reader
                };

                // The reader is passed along positioned just after the ID, so InitDynamicObject
                // continues reading the SaveData section from there.
                GameObject tmp = DynamicMapObject.Instantiate(prefab, data, InitDynamicObject);
                dObj = tmp.GetComponent<DynamicMapObject>();
            }
            else
            {
                // Object already exists, update data
                if (dObj.prefabPath != prefabPath)
                {
                    // On a mismatch the existing object keeps its own prefabPath, and only the
                    // saved state is applied.
                    Debug.LogWarning("DynamicMapObject prefab asset path mismatch: " + dObj.prefabPath + " vs " + prefabPath);
                }

                dObj.LoadData(reader, baseVersion);
            }
            return dObj;
        }

        /// <summary>
        /// Runs on the inactive clone before activation, so RegisterToMap in Awake sees the saved
        /// mapObjectID rather than the prefab's.
        /// </summary>
        private static void InitDynamicObject(DynamicMapObject obj, DynamicMapObjectData data)
        {
            obj.mapObjectID = data.mapObjectID;
            obj.prefabPath = data.prefabAssetPath;
            obj.LoadData(data.reader, data.baseVersion);
        }
        

        /// <summary>
        /// Carries what the initializer needs across the generic Instantiate call. The reader must
        /// stay open and positioned until the initializer returns.
        /// </summary>
        public struct DynamicMapObjectData
        { 
            public int mapObjectID;
            public int baseVersion;
            public string prefabAssetPath;
            public BinaryReader reader;
        }

        internal static GameObject Instantiate(GameObject prefab, DynamicMapObjectData data, Action<DynamicMapObject, DynamicMapObjectData> initializer = null)
        {
            // Deactivating the prefab makes the clone start inactive, so no Awake or registration
            // happens until the initializer has run.
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);

            GameObject dynamicObj = GameObject.Instantiate(prefab);
            if (dynamicObj == null)
            {
                throw new InvalidOperationException("Failed to instantiate dynamic map object prefab " + prefab);
            }
            bool instantiateActive = wasActive;
            if (initializer != null)
            {
                var dObj = dynamicObj.GetComponent<DynamicMapObject>();
                if (dObj == null)
                {
                    // A prefab without the component still gets one, so the initializer always has
                    // a target.
                    dObj = dynamicObj.AddComponent<DynamicMapObject>();
                }

                try
                {
                    initializer.Invoke(dObj, data);
                }
                catch
                {
                    prefab.SetActive(wasActive);
                    GameObject.Destroy(dynamicObj);
                    throw;
                }
                // LoadData sets the active state from the save, so the state after initializing is
                // the one the clone should end up with.
                instantiateActive = dynamicObj.activeSelf;
            }
            prefab.SetActive(wasActive);
            // Activating to the prefab's own state first means a clone of an active prefab runs
            // Awake and registers even when its saved state is inactive. The next call then
            // applies the saved state. Example: active prefab saved as inactive goes on, then off.
            dynamicObj.SetActive(wasActive);
            dynamicObj.SetActive(instantiateActive);
            return dynamicObj;
        }

        /// <summary>
        /// Resolves the string through the map's asset list first, then as a Resources path. It is
        /// recorded as prefabPath so a save can recreate the object.
        /// </summary>
        internal static GameObject Instantiate(string prefabAssetPath, AdventureMap map = null)
        {
            GameObject prefab = null;
            if (map != null && map.dynamicMapAssets != null)
            {
                prefab = map.dynamicMapAssets.GetAsset(prefabAssetPath);
            }
            
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabAssetPath);
            }
            GameObject dynObj = GameObject.Instantiate(prefab);
            dynObj.AddOrGetComponent<DynamicMapObject>().prefabPath = prefabAssetPath;
            return dynObj;
        }

        /// <summary>
        /// Spawns a listed prefab (or its override) and ensures it has a DynamicMapObject. A
        /// prefabPath already set on the prefab's component is kept, otherwise the asset ID is
        /// stored. An empty result means the object could not be recreated from a save, which is
        /// logged.
        /// </summary>
        internal static GameObject InstantiatePrefab(GameObject prefab, AdventureMap map)
        {
            string prefabID = map.dynamicMapAssets.GetAssetID(prefab);
            GameObject obj = map.dynamicMapAssets.InstantiateDynamicPrefab(prefab, prefabID, map);
            DynamicMapObject dynObj = obj.AddOrGetComponent<DynamicMapObject>();
            if (string.IsNullOrEmpty(dynObj.prefabPath))
            {
                dynObj.prefabPath = prefabID; // Just keep it there, can be used when serializing/ deserializing
                if (string.IsNullOrEmpty(dynObj.prefabPath))
                {
                    Debug.LogError("Dynamic map prefab '" + prefab + "' needs to be added to maps dynamic map assets collection, OR moved into Resources and prefab path set using the 'DynamicMapObject' component, so it can be recreated when deserializing!", prefab);
                }
            }
            return obj;
        }
    }

}
