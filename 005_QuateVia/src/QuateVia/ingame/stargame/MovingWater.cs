/*
 * Scrolls a water texture by shifting every UV of the mesh by waterSpeed times the frame time, and
 * writes the array back each frame.
 */
using UnityEngine;

namespace QuateVia.ingame.stargame
{
    [RequireComponent(typeof(MeshFilter))]
    public class MovingWater : MonoBehaviour
    {
        /// <summary>
        /// The water mesh's UV speed (vs) in texture coordinates per second. Generally greater than (0,0) & less than 1
        /// </summary>
        public Vector2 waterSpeed = Vector2.right;

        /// <summary>
        /// The water mesh's UVs
        /// </summary>
        private Vector2[] uvs;

        /// <summary>
        /// The mesh used for this animation
        /// </summary>
        private Mesh mesh;

        private void Awake()
        {
            var filter = GetComponent<MeshFilter>();
            // MeshFilter.mesh gives this object its own mesh instance, so the scrolling here does
            // not touch other objects that share the asset.
            mesh = filter.mesh;
            uvs = filter.mesh.uv;
        }

        void Update()
        {
            for (int i = 0; i < uvs.Length; i++)
            {
                uvs[i] += waterSpeed * Time.deltaTime;
            }
            mesh.uv = uvs;
        }

        private void OnDestroy()
        {
            if (mesh != null)
            {
                Destroy(mesh);
            }
        }
    }
}
