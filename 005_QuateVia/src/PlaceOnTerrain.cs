/*
 * Snaps an object onto the terrain below it, in the editor and optionally at runtime, and can tilt
 * it to match the ground. Update casts from 30 units above the current position through
 * GetTerrainPlacement. That method fires a 3x3 grid of downward rays spaced normalSampleArea
 * apart. The centre ray gives the resting point, and the nine hit normals are averaged. Placement
 * reruns only after the transform has changed.
 */
using System;
using QuateVia;
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class PlaceOnTerrain : MonoBehaviour
{
	private Transform trans;
	public LayerMask terrainLayer;
	public Vector3 offset = new Vector3 (0.0f, 0.1f, 0.0f);
	private Vector3 rayStart = new Vector3(0, 30, 0);
	public bool runtime = false;

	[Header("Align to terrain")]
	public bool Align = false;
	[Range(0.0f, 1.0f)]
	[Tooltip("If 1.0, the thing to align will be forced upright regardless of terrain normal. If 0.0, terrain normal is used as is. Otherwise blend between the two.")]
	[SerializeField]
	private float forceUpright = 0.0f;
	public float normalSampleArea = 0.5f;

	private bool aligned = false;

	private void Start()
	{
		trans = transform;
		aligned = false;
	}

	void Update()
	{
		// In play mode without runtime, this returns at once when Align is off. When Align is on,
		// it keeps placing until the first alignment succeeds.
		if (!runtime && Application.isPlaying && (!Align || aligned))
			return;

		if (trans.hasChanged)
		{
			trans.hasChanged = false;

			Vector3 pos = trans.position;
			Vector3 normal;

			if (GetTerrainPlacement(trans.position + rayStart, out pos, out normal, out var hitLayer, terrainLayer, normalSampleArea))
			{
                transform.position = pos + offset;
                if (Align && Application.isPlaying)
				{
                    if (forceUpright > 0.0f)
                    {
                        // This blends the normal toward straight up. For example, forceUpright 0.5
                        // with normal (1,0,0) gives (0.5,0.5,0), which normalizes to about
                        // (0.707,0.707,0).
                        normal = (Vector3.up * forceUpright + normal * (1.0f - forceUpright)).normalized;
                    }
                    aligned = true;
					transform.up = normal;
				}
			}
		}
	}

    /// <summary>
    /// A nine-slot sample buffer shared by every call and every instance, so no array is allocated
    /// per call.
    /// </summary>
    private static Vector3[] normals = new Vector3[9];

	public static bool GetTerrainPlacement (Vector3 startPos, out Vector3 terrainPos, out Vector3 normal, out int hitLayer, int terrainLayer, float dim = 0.2f)
	{
		RaycastHit hit;

		// These are preset so that a failed call hands back the start position and layer 0.
		terrainPos = startPos;
		hitLayer = 0;
		// sample normal from a 3x3 grid of points
		for (int zGrid = 0; zGrid < 3; ++zGrid)
        {
            for (int xGrid = 0; xGrid < 3; ++xGrid)
            {
                // The grid offsets are -dim, 0 and +dim on x and z. With dim 0.5, the rays fall at
                // x and z of -0.5, 0 and 0.5 around the start point.
                if (Physics.Raycast(startPos + new Vector3((xGrid - 1) * dim, 0, (zGrid - 1) * dim),
                            Vector3.down, out hit, 100, terrainLayer))
                {
                    normals[zGrid * 3 + xGrid] = hit.normal;
                    if (xGrid == 1 && zGrid == 1)      // use position on terrain from middle cell
                    {
                        terrainPos = hit.point;
                        hitLayer = hit.collider.gameObject.layer;
                    }
                }
                else
                {
                    // A single missed ray aborts the whole sample, returning an up normal and
                    // false, so the caller leaves the object where it is.
                    normal = Vector3.up;
                    return false;
                }
            }
		}

		// Sum and normalize vectors to find the average
		normal = new Vector3(0, 0, 0);
		foreach (Vector3 sample in normals)
			normal += sample;
		normal.Normalize();

		return true;
	}
}
