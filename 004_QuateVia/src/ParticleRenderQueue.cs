/*
 * Once on Awake, sets this particle system's renderer material, as its own instance, to the
 * configured render queue.
 */
using UnityEngine;

public class ParticleRenderQueue : MonoBehaviour
{
	public int renderQueue = 3000;
	
	void Awake()
	{
		ParticleSystem particleSystem = this.GetComponent<ParticleSystem> ();
		var particleRenderer = particleSystem.GetComponent<Renderer> ();
		particleRenderer.material.renderQueue = renderQueue;
	}
}
