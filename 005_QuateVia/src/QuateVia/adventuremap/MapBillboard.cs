/*
 * Keeps one map object's sprite turned toward the camera, can spin a child around its own axes,
 * and lays a blob shadow flat on the terrain below once at start. It registers with
 * MapBillboardManager in OnEnable and Start and unregisters in OnDisable. The manager then calls
 * UpdateBillboard each frame for visible instances and sets IsVisible from its culling results.
 * Visibility toggles only the billboard and shadow child objects, never this component's own
 * GameObject, so culling never triggers OnDisable and the object stays registered.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// For billboarding map sprites and also for shadows and other related stuff.
    /// </summary>
    public class MapBillboard : MonoBehaviour
    {
        // If we want, for example, a map object to rotate constantly around its Y-axis, independently of the camera.
        // Done on local space.
        [SerializeField]
        private Vector3 autoRotationSpeed = Vector3.zero;

        // Tweak this so that it roughly approximates the size of the smallest rectangle containing the object.
        // A bit larger value won't hurt.
        public float cullingRadius = 2.5f;

        [SerializeField]
        private LayerMask terrainLayer = (LayerMask)0;            // For projecting the shadow.

        // How much to offset the shadow in the Y-axis, from terrain.
        [SerializeField]
        private float shadowOffset = 0.1f;

        // Referenced by MapBillboardManager script.
        public Transform billboard;             // Typically just the map sprite object to be billboarded.
        public Transform autoRotated;           // Typically an empty, if we want some self-rotation.

        [Header("Blob shadow")]
        public SpriteRenderer shadow;

        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;

            // This setter toggles children rather than this.gameObject, which is why the manager
            // rejects a billboard target on the same transform: deactivating that target would
            // disable this script and unregister it. The early return skips repeated SetActive
            // calls when the same state is reported twice.
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;

                if(billboard != null)
                    billboard.gameObject.SetActive(value);

                if (shadow != null)
                    shadow.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// The random start offset is at most one second's worth of autoRotationSpeed, e.g. a speed
        /// of (0, 90, 0) with Random.value 0.4 starts the child 36 degrees around Y.
        /// </summary>
        private void Awake()
        {
            // Random starting angle, instead of all objects having just initial rotation at the start.
            if (autoRotated != null)
                autoRotated.Rotate(autoRotationSpeed * Random.value);
        }

        /// <summary>
        /// Registering here as well as in OnEnable covers a manager whose Awake runs after this
        /// object's OnEnable; RegisterBillboard ignores duplicates. The shadow is placed only here,
        /// so a billboard moved later leaves its shadow where it was.
        /// </summary>
        private void Start()
        {
            if (MapBillboardManager.HasInstance)
                MapBillboardManager.Instance.RegisterBillboard(this);

            if (shadow == null) 
                return;
            
            // NOTE: If using LayerMask.NameToLayer() at editor-time, remember to revert layer to "Default" afterwards!
            if (PlaceOnTerrain.GetTerrainPlacement(transform.position + (3*Vector3.up), 
	            out Vector3 hitPosition, 
	            out Vector3 hitNormal, 
	            out int matIndex, 
		        terrainLayer, 
                0.5f))
            {
                // Align shadow, slightly above terrain.
                shadow.enabled = true;
                // The hit point is lifted along the surface normal by shadowOffset so the sprite
                // sits above the ground, and its forward axis is set to the normal so it lies flat
                // on slopes.
                shadow.transform.position = hitPosition + hitNormal * shadowOffset;
                shadow.transform.forward = hitNormal;
            }
            else
            {
	            // With no terrain found the shadow is hidden rather than left at its authored
	            // position.
	            shadow.enabled = false;
            }
        }

        private void OnEnable()
        {
            if (MapBillboardManager.HasInstance)
                MapBillboardManager.Instance.RegisterBillboard(this);
        }

        private void OnDisable()
        {
            if (MapBillboardManager.HasInstance)
                MapBillboardManager.Instance.UnregisterBillboard(this);
        }

        /// <summary>
        /// BillboardManager calls this function only for visible billboards.
        /// </summary>
        internal void UpdateBillboard(Camera mainCam, float deltaTime)
        {
            // Copies the camera's forward instead of looking at the camera position, so every
            // sprite shares one orientation parallel to the view plane.
            if (billboard != null)
                billboard.forward = mainCam.transform.forward;

            if (autoRotated != null)
                autoRotated.Rotate(autoRotationSpeed * deltaTime);
        }
    }
}
