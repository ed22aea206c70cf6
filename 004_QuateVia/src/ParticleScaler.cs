/*
 * Keeps child particle systems' speed, gravity and noise in step with this object's world X scale.
 * Awake collects the systems; Awake, OnEnable and every Update compare lossyScale.x with the last
 * applied scale and, on a change over 0.01, multiply by the ratio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleScaler : MonoBehaviour
{
	private float prevXScale = 1;

	private List<ParticleSystem> particleSystems = new List<ParticleSystem>();

	private void Awake()
	{
		GetComponentsInChildren<ParticleSystem>(particleSystems);

		UpdateScale();
	}

	private void OnEnable()
	{
		UpdateScale();
	}

	/// <summary>
	/// Multiplies the current values, so each call compounds on earlier ones.
	/// </summary>
	public void SetParticleSystemScale(float scale, IList<ParticleSystem> particleSystems)
	{
		foreach(ParticleSystem pSystem in particleSystems)
		{
			ParticleSystem.MainModule main = pSystem.main;
			main.scalingMode = ParticleSystemScalingMode.Hierarchy;
			
			main.startSpeedMultiplier = main.startSpeedMultiplier * scale;
			
			main.gravityModifierMultiplier = main.gravityModifierMultiplier * scale;

			ParticleSystem.NoiseModule noise = pSystem.noise;

			if(noise.enabled)
			{
				noise.octaveMultiplier *= scale;
				noise.strengthMultiplier *= scale;
			}
		}
	}

	private void Update()
	{
		UpdateScale();
	}

	private void UpdateScale()
	{
		float scaleX = transform.lossyScale.x;

		if(Mathf.Abs(scaleX - prevXScale) > 0.01f && !Mathf.Approximately(scaleX, 0f))
		{
			// Example: scale going 1 to 2 gives factor 2, then 2 to 3 gives 1.5, for a total of 3.
			float scale = scaleX / prevXScale;
			prevXScale = scaleX;
			SetParticleSystemScale(scale, particleSystems);
		}
	}
}
