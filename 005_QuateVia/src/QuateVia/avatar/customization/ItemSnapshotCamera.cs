/*
 * A single shared off-screen camera that renders one item model into a given RenderTexture. It
 * stays disabled and renders only on request. It moves the item to a fixed spot framed by its
 * bounds, then puts the item and itself back. It records the frame so ItemSnapshot instances
 * render at most one snapshot per frame.
 */
using QuateVia.avatar.items;
using UnityEngine;

namespace QuateVia.avatar.customization
{
    [RequireComponent(typeof(Camera))]
    public class ItemSnapshotCamera : MonoBehaviour
    {
        [SerializeField] private Transform targetPos;
        [SerializeField] private float targetItemSize = 1f;
        [SerializeField] private float targetExtraRotation = 0f;

        public static ItemSnapshotCamera Instance { get; private set; }
        public static bool HasInstance => Instance != null;

        /// <summary>
        /// For example, if RenderItem ran on frame 300, this is false for the rest of frame 300 and
        /// true again on frame 301.
        /// </summary>
        public static bool IsReadyToRender => HasInstance && Time.frameCount != snapshotOnFrame;

        // set during awake
        public int SnapshotResolution { get; private set; }

        private Vector3 origPos;
        private Camera renderCamera;

        static int snapshotOnFrame;

        private void Awake()
        {
            renderCamera = GetComponent<Camera>();
            // The camera is disabled so Unity never renders it by itself, and RenderItem calls
            // Render explicitly.
            renderCamera.enabled = false;
            // It sees only its own layer, so only models moved onto that layer appear in
            // snapshots.
            renderCamera.cullingMask = 1 << gameObject.layer;
            renderCamera.useOcclusionCulling = false;
            renderCamera.allowHDR = false;

            if (Game.IsMobile)
            {
                renderCamera.allowMSAA = false; // doesn't work with non-HDR rendering on mobile
            }

            // optimize memory use
            SnapshotResolution = 512;
            if (Application.isMobilePlatform)
            {
                SnapshotResolution = 256;
            }

            // systemMemorySize is in megabytes, so any device with 1 GB or less drops to 128
            // whatever its platform.
            if (SystemInfo.systemMemorySize <= 1024)
            {
                SnapshotResolution = 128;
            }

            origPos = transform.position;
            // The latest Awake replaces Instance, and OnDestroy clears it only if it still points
            // here.
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void RenderItem(GameObject item, RenderTexture rt)
        {
            Transform target = item.transform;

            Vector3 originalPosition = target.position;
            Vector3 originalScale = target.localScale;
            Quaternion originalRotation = target.localRotation;

            // position the item to a specific place
            target.position = targetPos.position;

            // position camera in front of object
            Bounds bounds = item.GetBounds(true, true);
            // The camera is centred on the item's bounds and placed 5 units back along Z.
            transform.position = bounds.center - Vector3.forward * 5f;
            target.Rotate(new Vector3(0, targetExtraRotation, 0));

            // With extents of 0.5 by 1.2 and a targetItemSize of 1, the size is 1.2, so the larger
            // half-extent fills half the view height; a larger targetItemSize makes the item
            // appear bigger. The bounds are measured before the extra rotation.
            renderCamera.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.y) / targetItemSize;
            rt.autoGenerateMips = true;
            rt.useMipMap = true;
            rt.filterMode = FilterMode.Trilinear;
            renderCamera.targetTexture = rt;
            renderCamera.Render();
            // The target is cleared so later renders do not draw into this texture.
            renderCamera.targetTexture = null;

            // return stuff back in place
            target.position = originalPosition;
            target.localRotation = originalRotation;
            target.localScale = originalScale;
            transform.position = origPos;

            snapshotOnFrame = Time.frameCount;
        }
    }
}
