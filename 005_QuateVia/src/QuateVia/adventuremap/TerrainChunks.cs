/*
 * Hides terrain chunk objects whose bounds fall outside the map camera's view, and on mobile or
 * low quality levels swaps in a cheaper terrain material. It also moves the chunks' mesh colliders
 * onto copies that stay active. Awake computes one world-space box per chunk renderer, adjusted
 * for water level and child objects, and disables the component when there is no camera. Start
 * builds the collider copies under a holder on the Terrain layer. LateUpdate, once the camera has
 * moved far enough, refreshes a cached frustum and sets each chunk active by the result of
 * TestAABBInFrustum.
 */
using UnityEngine;

namespace QuateVia.adventuremap {
    public class TerrainChunks : MonoBehaviour {

        [Header("Terrain Chunk Culling")]
        public GameObject[] terrainChunks;
        [SerializeField]
        private float chunkExtraHeight = 10f;
        [SerializeField]
        private Material lowQualityTerrainMat;
        [Space]
        [SerializeField]
        private Camera mapCamera;

        [Header( "Chunk mesh optimization" )]
        public Transform waterPlane;

        /// <summary>
        /// Boxes are taken once in Awake, so chunkBounds[i] belongs to terrainChunks[i] and keeps
        /// the chunk's starting position.
        /// </summary>
        private Bounds[] chunkBounds;
        private Vector3 lastCameraPos;

        /// <summary>
        /// Holds the six planes and eight corners of the camera frustum, reused on every update so
        /// no new arrays are allocated.
        /// </summary>
        class Frustum {
            public Plane[] planes = new Plane[6];
            public Vector3[] points = new Vector3[8];

            /// <summary>
            /// Corners are stored far plane first in the order left-top, right-top, left-bottom,
            /// right-bottom, then the near plane in the same order.
            /// </summary>
            public void UpdateWithCamera( Camera cam ) {
                var points = CameraFrustumPlanes.CalculateFrustumPlanes( cam, ref planes, true );
                this.points[0] = points.farLeftTop;
                this.points[1] = points.farRightTop;
                this.points[2] = points.farLeftBottom;
                this.points[3] = points.farRightBottom;
                this.points[4] = points.nearLeftTop;
                this.points[5] = points.nearRightTop;
                this.points[6] = points.nearLeftBottom;
                this.points[7] = points.nearRightBottom;
            }
        }

        Frustum frustum = new Frustum();

        void Awake() {

            // HACK: Use lower quality material instead on mobile to avoid heavy use of shaders (on sketchy PowerVRs)
            bool useLowQualityMat = ( lowQualityTerrainMat != null && (UnityEngine.Application.isMobilePlatform || QualitySettings.GetQualityLevel() < 2 ) );

            chunkBounds = new Bounds[terrainChunks.Length];
            for( int i = 0; i < chunkBounds.Length; i++ ) {
                Renderer r = terrainChunks[i].GetComponent<Renderer>();
                chunkBounds[i] = r.bounds;

                // HACK
                if( waterPlane != null ) {
                    // The part of a box below the water surface is cut off at water height, so
                    // terrain under water doesn't keep a chunk active.
                    Vector3 min = chunkBounds[i].min;
                    float y = waterPlane.transform.position.y;
                    if( min.y < y ) {
                        chunkBounds[i].min = new Vector3( min.x, y, min.z );
                    }
                }
                // Chunks with child objects get chunkExtraHeight added on top so things standing
                // on the surface keep them visible; with the default 10, a max y of 4 becomes 14.
                if( terrainChunks[i].transform.childCount > 0 ) {
                    Vector3 max = chunkBounds[i].max;
                    chunkBounds[i].max = new Vector3( max.x, max.y + chunkExtraHeight, max.z );
                }

                // HACK
                if( useLowQualityMat ) {
                    r.sharedMaterial = lowQualityTerrainMat;
                }
            }

            // LateUpdate reads mapCamera.transform, so without a camera the component turns itself
            // off and every chunk keeps its current active state.
            if( mapCamera == null ) {
                Debug.LogWarning( "Didn't find map camera, disabling chunk culling.." );
                enabled = false;
            }
        }

        void Start() {
            // The far-away start value makes the first LateUpdate always cull.
            lastCameraPos = new Vector3( -10000, -10000, -10000 );

            // For avatar movment..  collect colliders under a tmp game object
            // this assumes that the terrain chunks don't have any kind of extra scaling or anything that would make
            // them differ once we combine them under a single holder object
            GameObject holder = new GameObject( "_TerrainColliders_" );
            // The copies live under this component's object rather than under the chunks, so they
            // keep working for raycasts while LateUpdate has a chunk deactivated.
            holder.layer = LayerMask.NameToLayer( "Terrain" );
            holder.transform.SetParent( transform, false );
            holder.transform.localPosition = Vector3.zero;
            holder.transform.localScale = Vector3.one;

            foreach( GameObject chunk in terrainChunks ) {
                MeshCollider col = chunk.GetComponentInChildren<MeshCollider>();
                if( col != null ) {
                    GameObject tmpChunk = new GameObject( chunk.name ) {
                        layer = holder.layer
                    };
                    tmpChunk.transform.SetParent( holder.transform, false );
                    // Each copy takes the chunk's world position and rotation but only its local
                    // scale.
                    tmpChunk.transform.SetPositionAndRotation( chunk.transform.position, chunk.transform.rotation );
                    tmpChunk.transform.localScale = chunk.transform.localScale;
                    MeshCollider tmpChunkCol = tmpChunk.AddComponent<MeshCollider>();
                    tmpChunkCol.convex = col.convex;
                    tmpChunkCol.isTrigger = col.isTrigger;
                    tmpChunkCol.sharedMesh = col.sharedMesh;

                    // Once copied, the original collider is removed, leaving the copy as that
                    // chunk's only terrain mesh collider.
                    Destroy( col ); // optimize
                }
            }

            // Make colliders ignore avatar in game so our manual raycast from avatar is the only thing that can collide
            // with these colliders (note: collider that blocks is in VAR_Path_V01_WallsOnly colliders tho)
            if( AvatarNavigator.HasInstance ) {
                Collider avCol = AvatarNavigator.Instance.GetComponent<Collider>();
                if( avCol == null ) return;
                foreach( Transform chunkCopy in holder.transform ) {
                    Physics.IgnoreCollision( avCol, chunkCopy.GetComponentInChildren<Collider>(), true );
                    if( Game.IsDebugBuild ) {
                        print( " - Ignoring avatar collisions with " + chunkCopy );
                    }
                }
            }

        }

        void LateUpdate() {

            Vector3 camPos = mapCamera.transform.position;
            // Skips culling until the camera has moved at least 0.5 units (0.25 squared) since the
            // last culled frame.
            if( (camPos - lastCameraPos).sqrMagnitude < 0.25f ) return;
            lastCameraPos = camPos;

            // With zero or one chunk nothing is ever hidden.
            if( terrainChunks != null && terrainChunks.Length > 1 ) {

                frustum.UpdateWithCamera( mapCamera );

                for( int i = 0; i < chunkBounds.Length; i++ ) {
                    Bounds b = chunkBounds[i];
                    bool contained = TestAABBInFrustum( frustum, b );
                    terrainChunks[i].SetActive( contained );
                }

            }
        }

        /// <summary>
        /// Returns false when the box lies wholly on the negative side of one frustum plane, or
        /// when all eight frustum corners lie beyond the same face of the box; otherwise it returns
        /// true. The second stage catches boxes near frustum corners that no single plane
        /// separates, and a true result may still include boxes that aren't actually seen.
        /// </summary>
        static bool TestAABBInFrustum( Frustum frustum, Bounds bounds ) {
            Vector3 boundsMin = bounds.min;
            Vector3 boundsMax = bounds.max;

            int tests;

            for( int i = 0; i < 6; ++i ) {
                Vector3 normal = frustum.planes[i].normal;
                float distance = frustum.planes[i].distance;
                Vector4 plane = new Vector4( normal.x, normal.y, normal.z, distance );

                tests = 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMin.x, boundsMin.y, boundsMin.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMax.x, boundsMin.y, boundsMin.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMin.x, boundsMax.y, boundsMin.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMax.x, boundsMax.y, boundsMin.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMin.x, boundsMin.y, boundsMax.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMax.x, boundsMin.y, boundsMax.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMin.x, boundsMax.y, boundsMax.z, 1.0f ) ) < 0.0 ? 1 : 0;
                tests += Vector4.Dot( plane, new Vector4( boundsMax.x, boundsMax.y, boundsMax.z, 1.0f ) ) < 0.0 ? 1 : 0;
                // All 8 box corners are behind this plane, so the whole box is outside.
                if( tests == 8 )
                    return false;
            }

            tests = 0;
            for( int i = 0; i < 8; ++i ) {
                tests += frustum.points[i].x > boundsMax.x ? 1 : 0;
            }

            if( tests == 8 ) return false;

            tests = 0;
            for( int i = 0; i < 8; ++i ) {
                tests += frustum.points[i].x < boundsMin.x ? 1 : 0;
            }

            if( tests == 8 ) return false;

            tests = 0;
            for( int i = 0; i < 8; ++i ) {
                tests += frustum.points[i].y > boundsMax.y ? 1 : 0;
            }

            if( tests == 8 ) return false;

            tests = 0;
            for( int i = 0; i < 8; ++i ) {
                tests += frustum.points[i].y < boundsMin.y ? 1 : 0;
            }

            if( tests == 8 ) return false;

            tests = 0;
            for( int i = 0; i < 8; ++i ) {
                tests += frustum.points[i].z > boundsMax.z ? 1 : 0;
            }

            if( tests == 8 ) return false;


            tests = 0;
            for( int i = 0; i < 8; ++i ) {
                tests += frustum.points[i].z < boundsMin.z ? 1 : 0;
            }

            if( tests == 8 ) return false;
            
            return true;
        }
    }
}
