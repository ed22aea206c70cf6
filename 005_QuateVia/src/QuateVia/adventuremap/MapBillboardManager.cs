/*
 * Tracks every registered MapBillboard in one list and mirrors it into a Unity CullingGroup of
 * bounding spheres on the main camera, so sphere i always stands for billboards[i]. Registration
 * changes only set a dirty flag, and the next LateUpdate rebuilds the spheres. A coroutine then
 * reads the initial visibility two frames later, and onStateChanged callbacks keep IsVisible
 * current after that. Each LateUpdate turns only the visible billboards toward the camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// A wrapper to culling group to help with billboarding map objects.
    /// NOTE: Each sprite/object that will be billboarded has to have a MapBillboard script!
    /// </summary>
    public class MapBillboardManager : MonoBehaviour
    {
        private static MapBillboardManager _instance;

        private List<MapBillboard> billboards = new List<MapBillboard>();

        private Camera mainCam;
        private CullingGroup cullingGroup;
        /// <summary>
        /// Handed to the culling group once per allocation and refilled in place; sphere positions
        /// are taken only at rebuild time, so billboards that move are not re-tracked until the
        /// next rebuild.
        /// </summary>
        private BoundingSphere[] cullingSpheres;
        private bool rebuildCulling;
        private int billboardCount;

        public static bool HasInstance => _instance != null;
        public static MapBillboardManager Instance => _instance;

        private void Awake()
        {
            // The most recently awakened manager becomes the instance.
            _instance = this;

            mainCam = Camera.main;
            // Without a camera tagged MainCamera the component disables itself, so no culling
            // group is created and LateUpdate never runs.
            if (mainCam == null)
            {
                Debug.LogError("Couldn't find main camera for billboards!");
                enabled = false;
                return;
            }

            // Create a culling group for directional, dynamically costed tests.
            cullingGroup = new CullingGroup();

            // Attach a camera.
            cullingGroup.targetCamera = mainCam;
            cullingGroup.onStateChanged = CullingStateChanged;
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;

            cullingGroup?.Dispose();
            cullingGroup = null;
        }

        public void RegisterBillboard(MapBillboard b)
        {
            // The Contains check makes registration idempotent, since MapBillboard registers from
            // both OnEnable and Start. The immediate UpdateBillboard with a zero delta faces the
            // sprite at once without advancing its self-rotation.
            if(!billboards.Contains(b))
            {
                if(b.billboard == b.transform)
                    Debug.LogError("Billboard target cannot be in the same transform as the billboard script: " + b.name);

                billboards.Add(b);
                rebuildCulling = true;

                b.UpdateBillboard(mainCam, 0);
            }
        }

        public void UnregisterBillboard(MapBillboard b)
        {
            // Removal shifts the indices of later billboards, so the spheres no longer line up
            // with the list until the next rebuild.
            billboards.Remove(b);
            rebuildCulling = true;
        }

        private void RebuildCulling()
        {
            // Capacity grows to the next power of two, at least 64, and never shrinks: 70
            // billboards give 128 slots, 10 give 64.
            if (cullingSpheres == null || cullingSpheres.Length < billboards.Count)
            {
                var newLength = Mathf.Max(64, Mathf.NextPowerOfTwo(billboards.Count));
                cullingSpheres = new BoundingSphere[newLength];
                cullingGroup.SetBoundingSpheres(cullingSpheres);
            }

            // Init bounding spheres.
            for (var i = 0; i < billboards.Count; i++)
            {
                var b = billboards[i];
                cullingSpheres[i] = new BoundingSphere(b.transform.position, b.cullingRadius);
            }

            cullingGroup.SetBoundingSphereCount(billboards.Count);
            billboardCount = billboards.Count;
            rebuildCulling = false;

            // onStateChanged reports only transitions, so spheres set in a rebuild need one
            // explicit visibility read after the group has evaluated them.
            StartCoroutine(UpdateCulling());
        }

        private void LateUpdate()
        {
            if (cullingGroup != null && rebuildCulling)
                RebuildCulling();

            // Cull if not visible. Billboard only visible ones.
            for (var i = 0; i < billboards.Count; i++)
            {
                var b = billboards[i];
                if (b.IsVisible)
                    b.UpdateBillboard(mainCam, Time.deltaTime);
            }
        }

        private System.Collections.IEnumerator UpdateCulling()
        {
            // Mathf.Min guards against the list shrinking during the two-frame wait.
            yield return null; // Update culling after 1 frames because CullingGroup updates after Update.
            yield return null;

            for (int i = Mathf.Min(billboardCount, billboards.Count), n = 0; n < i; n++)
            {
                billboards[n].IsVisible = cullingGroup.IsVisible(n);
            }
        }

        /// <summary>
        /// The list can change between a rebuild and an event, so indices past its end are ignored.
        /// </summary>
        private void CullingStateChanged(CullingGroupEvent evt)
        {
            // In case the state is changed for an invalid index.
            if (billboards.Count <= evt.index)
                return;

            var b = billboards[evt.index];

            if(evt.hasBecomeInvisible)
            {
                b.IsVisible = false;
            }
            else if(evt.hasBecomeVisible)
            {
                b.IsVisible = true;
            }
        }
    }
}
