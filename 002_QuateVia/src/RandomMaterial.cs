/*
 * Gives targetRenderer one material picked at random from randomMaterials on each enable, or
 * whenever SelectRandomMaterial is called.
 */
using UnityEngine;

/// <summary>
/// In some situations you need different models that are identical except they have different materials.
/// Each model may need to have many animations attached do.
/// For this kind of demands this class was written for being able to spawn one type of models and apply random material
/// to them before spawning.
/// </summary>
public class RandomMaterial : MonoBehaviour
{
	[SerializeField]
	private Renderer targetRenderer;

	[SerializeField]
	private Material[] randomMaterials;

	[SerializeField]
	private bool randomizeOnEnable = true;
	#region MonoBehaviour functions
	void OnEnable()
	{
		if (randomizeOnEnable)
		{
			SelectRandomMaterial();
		}
	}
	#endregion
	#region Public functions
	public void SelectRandomMaterial()
	{
		if (targetRenderer != null)
		{
			// The integer Random.Range excludes its upper bound, so indices run from 0 to
			// Length-1. Setting sharedMaterial assigns the asset directly and does not create a
			// per-renderer copy.
			targetRenderer.sharedMaterial = randomMaterials[Random.Range(0, randomMaterials.Length)];
		}
	}
	#endregion
}
