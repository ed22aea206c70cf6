/*
 * Holds every registered particle system so SetSimulationSpeed can give them all one speed. Awake
 * stores itself as the instance; Instance falls back to FindObjectOfType, while HasInstance only
 * checks the stored field and never searches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemManager : MonoBehaviour {
	private static ParticleSystemManager _instance;
	public static ParticleSystemManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<ParticleSystemManager>();
			}
			return _instance;
		}
	}

	public static bool HasInstance
	{
		get
		{
			return _instance != null;
		}
	}
	
	private List<ParticleSystem> systems = new List<ParticleSystem>();
	
	private void Awake()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		_instance = null;
	}

	public void SetSimulationSpeed (float speed)
	{
		foreach(ParticleSystem system in systems)
		{
			// Unity's null check skips systems destroyed without being removed.
			if(system != null)
			{
				ParticleSystem.MainModule main = system.main;
				main.simulationSpeed = speed;
			}
		}
	}

	public void AddSystem(ParticleSystem system)
	{
		// Null and duplicate systems are ignored, so each appears at most once.
		if(system != null && !systems.Contains(system))
		{
			systems.Add(system);
		}
	}
	
	public void RemoveSystem(ParticleSystem system)
	{
		systems.Remove(system);
	}
}
