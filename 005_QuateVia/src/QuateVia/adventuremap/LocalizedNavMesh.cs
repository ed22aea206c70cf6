/*
 * Keeps a local navmesh centred on a followed transform. LateUpdate re-bakes through the map's
 * PathManager whenever the followed point, plus its offset, has drifted past the threshold from
 * the surface centre. The static Instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [RequireComponent(typeof(NavMeshSurface))]
    public class LocalizedNavMesh : MonoBehaviour
    {
        [SerializeField]
        private Transform followTransform = null;
        [SerializeField]
        private Vector3 followOffset = Vector3.zero;
        [SerializeField]
        private float updateDistanceThreshold = 5f;

        private AdventureMap map = null;
        private NavMeshSurface navMeshSurf = null;

        private static LocalizedNavMesh _instance = null;
        public static LocalizedNavMesh Instance => _instance;

        private void Awake()
        {
            map = AdventureMap.Instance;
            navMeshSurf = GetComponent<NavMeshSurface>();
            _instance = this;
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        private void LateUpdate()
        {
            if (followTransform != null)
            {
                // Compares squared distances: with a threshold of 5, a re-bake starts once the
                // point is more than 5 units (25 squared) from the centre.
                if ((navMeshSurf.center - (followTransform.position + followOffset)).sqrMagnitude > updateDistanceThreshold * updateDistanceThreshold)
                {
                    this.UpdateNavMesh();
                }
            }
        }

        /// <summary>
        /// Bakes asynchronously by default. It does nothing if no AdventureMap existed at Awake.
        /// </summary>
        public void UpdateNavMesh(bool asyncBake = true)
        {
            if (map == null)
                return;

            if (followTransform != null)
            {
                navMeshSurf.center = followTransform.position + followOffset;
            }

            map.PathManager.BakeNavMesh(asyncBake);
        }

        /// <summary>
        /// Bakes synchronously around the given point instead of the followed one. The next
        /// LateUpdate re-centres on the followed point if it is beyond the threshold.
        /// </summary>
        public void UpdateNavMeshWithPosition(Vector3 pos)
        {
            navMeshSurf.center = pos + followOffset;
            map.PathManager.BakeNavMesh(false);
        }
    }
}
