/*
 * Merges the meshes of this object and its active children into one new mesh on this object's
 * MeshFilter during Awake, and deactivates the child objects whose meshes were merged. The new
 * mesh is owned by this component and destroyed in OnDestroy.
 */
using UnityEngine;

/// <summary>
/// Combines the meshes of all child MeshFilters into the MeshFilter of this gameObject.
/// At Awake the meshes are combined.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class MeshCombiner : MonoBehaviour
{
	private MeshFilter[] meshes;

	private MeshFilter meshFilter;

	private bool combined;
	#region MonoBehaviour functions

	void Awake()
	{
		// The result includes this object's own MeshFilter, so a length of 1 means there are no
		// child meshes to merge.
		meshes = GetComponentsInChildren<MeshFilter>();

		if (meshes.Length <= 1)
		{
			//this is better for memory and performance
			Destroy(this);
			return;
		}

		Vector3 pos = transform.position;
		Vector3 scale = transform.localScale;
		Quaternion rot = transform.rotation;

		Transform parent = transform.parent;
		// Detaching the object and resetting its transform makes each child's localToWorldMatrix
		// act as a transform relative to this object. The combined mesh then lines up once the
		// saved parent, position, scale and rotation are restored.
		transform.parent = null;

		transform.position = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.rotation = Quaternion.identity;

		meshFilter = GetComponent<MeshFilter>();

		CombineInstance[] combine = new CombineInstance[meshes.Length];

		for (int i = 0; i < combine.Length; i++)
		{
			combine[i].mesh = meshes[i].sharedMesh;
			combine[i].transform = meshes[i].transform.localToWorldMatrix;

			//elements other than this are disabled, this is combined into one
			if (meshes[i] != meshFilter)
			{
				// Children are deactivated and not destroyed, so their sharedMesh assets stay
				// intact.
				meshes[i].gameObject.SetActive(false);
			}
		}

		meshFilter.mesh = new Mesh();
		meshFilter.mesh.name = gameObject.name + " Combined";
		meshFilter.mesh.CombineMeshes(combine);

		transform.parent = parent;
		transform.position = pos;
		transform.localScale = scale;
		transform.rotation = rot;
		combined = true;
	}

	void OnDestroy()
	{
		// combined is false when Awake destroyed the component early, so the null meshFilter is
		// never read.
		if (combined && meshFilter.mesh != null)
		{
			Destroy(meshFilter.mesh);
			meshFilter.mesh = null;
		}
	}
	#endregion
}
