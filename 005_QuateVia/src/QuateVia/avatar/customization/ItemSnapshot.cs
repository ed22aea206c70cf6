/*
 * Shows a rendered picture of an item model in a UI slot, drawing it only while the slot is
 * visible. Culling changes set flags, and Update acts on them once per frame. It renders into a
 * temporary RenderTexture through ItemSnapshotCamera, releases the texture when the slot is
 * culled, and re-renders if the texture is lost. The placeholder shows whenever no snapshot is
 * displayed.
 */
using QuateVia.avatar.items;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.customization
{
    public class ItemSnapshot : BaseCulledGraphic
    {
        [SerializeField] private GameObject itemModel;
        [SerializeField] private RawImage image;
        [SerializeField] private Image placeholder;

        private RenderTexture rt;

        private bool needToRender;
        private bool needToRelease;
        private bool isCulled;
        private bool initialVisibilityCheck;

        /// <summary>
        /// These callbacks run just before and just after the camera render, which lets
        /// MannequinItem dress the mannequin for the shot.
        /// </summary>
        public DefaultDelegate onRenderSnapshot;
        public DefaultDelegate onRenderSnapshotFinished;

        void OnEnable()
        {
            placeholder.enabled = true;
            image.enabled = false;
        }

        void OnDisable()
        {
            if (rt != null)
            {
                RenderTexture.ReleaseTemporary(rt);
                rt = null;
            }

            needToRelease = false;
            needToRender = false;
            // After the slot is re-enabled, the next Update decides from isCulled whether to
            // render again.
            initialVisibilityCheck = true;
        }

        System.Collections.IEnumerator Start()
        {
            // The model is moved onto the snapshot camera's layer, which is the only layer that
            // camera draws.
            itemModel.SetLayerRecursively(ItemSnapshotCamera.Instance.gameObject.layer);
            yield return null;
            initialVisibilityCheck = true;
        }

        void Update()
        {
            if (initialVisibilityCheck)
            {
                needToRender = !isCulled;
                initialVisibilityCheck = false;
                return;
            }

            // check if the render texture was lost
            if (rt != null && !rt.IsCreated())
            {
                Debug.Log("RenderTexture was lost, requesting a new render.");
                // IsCreated is false once the texture's contents are gone, so the texture is
                // returned to the pool and a fresh render is queued.
                RenderTexture.ReleaseTemporary(rt);
                rt = null;
                needToRelease = false;
                needToRender = true;

                placeholder.enabled = true;
                image.enabled = false;
                image.texture = null;
                return;
            }

            // IsReadyToRender is false during the frame of any earlier snapshot, so several
            // visible slots render one per frame.
            if (needToRender && ItemSnapshotCamera.IsReadyToRender)
            {
                int res = ItemSnapshotCamera.Instance.SnapshotResolution;
                // The texture is square at the camera's resolution and has a 24-bit depth buffer.
                rt = RenderTexture.GetTemporary(res, res, 24, RenderTextureFormat.ARGB32);
                if (rt != null)
                {
                    onRenderSnapshot?.Invoke();
                    ItemSnapshotCamera.Instance.RenderItem(itemModel, rt);

                    placeholder.enabled = false;
                    image.texture = rt;
                    image.enabled = true;
                    needToRender = false;
                    onRenderSnapshotFinished?.Invoke();
                }
            }

            if (needToRelease)
            {
                placeholder.enabled = true;
                image.enabled = false;
                image.texture = null;
                RenderTexture.ReleaseTemporary(rt);
                rt = null;
                needToRelease = false;
            }
        }

        protected override void OnCullingChanged(bool culled)
        {
            // Each branch below clears the opposite flag. A culled slot with no texture changes
            // neither flag; a visible slot that already has one only cancels a pending release.
            isCulled = culled;

            // Destroy the render texture when not visible
            if (culled && rt != null)
            {
                needToRelease = true;
                needToRender = false;
            }
            // Set render texture when visible
            else if (!culled && rt == null)
            {
                needToRender = true;
                needToRelease = false;
            }
            else if (!culled)
            {
                needToRelease = false;
            }
        }
    }
}
