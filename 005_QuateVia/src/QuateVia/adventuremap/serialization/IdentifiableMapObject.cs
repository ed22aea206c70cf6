/*
 * Gives a map object an integer ID registered with the current AdventureMap, which save and load
 * code uses to find objects and their parents. Registration happens in Awake, in edit mode as
 * well, and the map may change mapObjectID through the ref argument. Destroying the object only
 * clears ParentMap, so the map keeps the ID across scene unloads and reloads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// For all map objects, it has a unique ID, more advanced MapObjects require this, and need to have them registered to given map.<br/>
    /// Some, such as SaveableMapObject, may be serialized to map save data, so they can be loaded when map is reloaded (same progress state).
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class IdentifiableMapObject : MonoBehaviour
    {
        public int mapObjectID;

        public virtual MapObjectType mapObjectType => MapObjectType.Identifiable;

        public AdventureMap ParentMap { get; private set; }

        protected virtual void Awake()
        {
            // Skips registering a second time if ParentMap was already set before Awake.
            if (ParentMap == null)
            {
                RegisterToMap();
            }
        }

        protected virtual void OnDestroy()
        {
            if (ParentMap != null)
            {
                UnregisterFromMap();
            }
        }

        internal virtual void RegisterToMap()
        {
            // Don't do anything in prefab editor (parent map doesn't exist)
            if (IsInPrefabEditor())
                return;

            // Register with map (for serialization)
            AdventureMap map = AdventureMap.Instance;
            if (map != null)
            {
                // mapObjectID is passed by ref, so the map may assign or change it during
                // registration.
                map.RegisterMapObject(this, ref mapObjectID, new IdentifiableObjectInfo(mapObjectType, this));
            }
            if (map == null)
            {
                Debug.LogError("Didn't find adventure map for scene " + gameObject.scene.name);
            }
            // Stays null when no map instance exists, which DestroyDynamic and OnDestroy treat as
            // unregistered.
            ParentMap = map;
        }

        protected virtual void UnregisterFromMap()
        {
            // We won't unregister objects, that way this information (unique IDs/registration) is preserved when 
            // loading/unloading scenes back and forth
            ParentMap = null;
        }

        public static bool IsInPrefabEditor()
        {
            return false;
        }
    }

}
