/*
 * Drapes the object's mesh over terrain. Each vertex of the mesh as it was at Awake is moved into
 * world space, lifted 5 units, and raycast straight down up to 30 units against terrainLayer. A
 * vertex that hits is replaced by the hit point, converted back to local space and raised by
 * offset. The work runs on enable and every frame, but only after the transform has changed.
 */
using QuateVia;
using UnityEngine;

public class LayMeshOnTerrain : MonoBehaviour
{
    public LayerMask terrainLayer;
    public float offset;
    private Vector3[] originalVertices;

    private void Awake()
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        originalVertices = mesh.vertices;
    }

    void OnEnable()
    {
        Lay();
    }

    public void Update()
    {
        Lay();
    }

    public void Lay()
    {
        if (transform.hasChanged)
        {
            transform.hasChanged = false;

            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;

            // An identity transform leaves the mesh untouched.
            if (!toWorld.isIdentity)
            {
                Mesh sharedMesh = GetComponent<MeshFilter>().mesh;
                // Each run starts again from the Awake copy, so offsets never stack across runs. A
                // vertex whose ray misses keeps its original local position.
                Vector3[] newVerts = (Vector3[])originalVertices.Clone();
                for (int i = 0; i < newVerts.Length; i++)
                {
                    Vector3 worldPoint = toWorld.MultiplyPoint3x4(newVerts[i]) + Vector3.up * 5.0f;


                    if (Physics.Raycast(worldPoint, Vector3.down, out var hit, 30.0f, terrainLayer))
                    {
                        newVerts[i] = toLocal.MultiplyPoint3x4(hit.point) + new Vector3(0, offset, 0);
                    }
                }
                sharedMesh.vertices = newVerts;
            }
        }
    }
}
