/*
 * Moves the map avatar to the clicked terrain point. A ray goes from the map camera through the
 * pointer position and is tested against the serialized blocking layers, and the avatar navigator
 * walks to the hit point only when the nearest hit is on the Terrain layer. Clicks are ignored
 * while the game is paused, when there is no navigator, or when the map or its camera is missing;
 * the map is looked up on the first click and cached.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.adventuremap
{
    public class TerrainClickHandler : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        [SerializeField, FormerlySerializedAs("terrainLayer")]
        private LayerMask blockingLayers;

        private LayerMask terrainLayer;

        private AdventureMap map;

        private void Awake()
        {
            terrainLayer = LayerMask.NameToLayer("Terrain");
        }

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!AvatarNavigator.HasInstance || Game.Paused)
            {
                return;
            }

            if (map == null)
            {
                map = AdventureMap.Instance;
                if (map == null)
                {
                    Debug.LogError("Terrain click but no map instance!?");
                    return;
                }
            }
            if (map.MapCamera == null)
            {
                Debug.LogWarning("Map camera not available for terrain click?");
                return;
            }

            Ray ray = map.MapCamera.ScreenPointToRay(eventData.position);
            // Only the nearest collider on a blocking layer within 150 units counts, so a blocking
            // object in front of the terrain takes the click instead of letting it pass through.
            if (Physics.Raycast(ray, out RaycastHit hit, 150f, blockingLayers))
            {
                if (hit.collider.gameObject.layer == this.terrainLayer)
                {
                    AvatarNavigator.Instance.NavigateTo(hit.point, null);
                }
            }
        }
    }
}
