/*
 * Adds the sibling ParticleSystem to the shared ParticleSystemManager on Awake and removes it on
 * destroy, checking HasInstance first so teardown never starts the manager lookup.
 */
using QuateVia;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ManagedParticleSystem : MonoBehaviour {
	private ParticleSystem system;
	
	// Use this for initialization
	void Awake () 
	{
		system = GetComponent<ParticleSystem> ();
		ParticleSystemManager.Instance.AddSystem(system);
	}

	private void OnDestroy()
	{
		if(ParticleSystemManager.HasInstance)
		{
			ParticleSystemManager.Instance.RemoveSystem(system);
		}
	}
}
