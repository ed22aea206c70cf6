/*
 * A pooled rocket: Shoot plays its trail and tweens it upward, and on arrival Explode spawns a
 * random explosion and may flash a light in the explosion's colour. The rocket then returns itself
 * to the ObjectPool.
 */
using Prime31.GoKitLite;
using UnityEngine;

public class Firework : MonoBehaviour
{
	public GameObject[] explosionPrefabs;
	public ParticleSystem trail;

	public Light pointLight;

	Vector3 targetPos;

	bool useLights;

	private void Awake()
	{
		// The Light on this object stays off until an explosion sets its colour.
		this.GetComponent<Light>().enabled = false;
	}

	public void Shoot(float flyHeight = 10f, bool useLights = true)
	{
		this.useLights = useLights;

		trail.Play();

		float scale = transform.lossyScale.x;
		// Height and scatter scale with lossyScale.x: flyHeight 10 at scale 2 gives 20 units up
		// plus a random offset of up to 3 units.
		targetPos = transform.position + Vector3.up * flyHeight * scale + 1.5f * scale * Random.insideUnitSphere;

		GoKitLite.instance.positionTo(transform, 1.5f, targetPos)
				.setDelay(0.4f)
				.setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut)
				.setCompletionHandler(Explode);
	}

	void Explode(Transform trans)
	{
		trail.Stop();

		GameObject explosion = ObjectPool.Spawn(explosionPrefabs[Random.Range(0, explosionPrefabs.Length)], transform.parent, transform.localPosition);
		// Reads the start colour of the explosion's second child, so every explosion prefab needs
		// a ParticleSystem at child index 1.
		var _explosion = explosion.transform.GetChild(1).GetComponent<ParticleSystem>().main.startColor.color;

		if (useLights)
		{
			GetComponent<Light>().intensity = 0;
			GetComponent<Light>().enabled = true;
			GetComponent<Light>().color = _explosion;

			var lightUp = new FloatTweenProperty(pointLight, "intensity", 0.75f, isRelative: false);
			var lightDown = new FloatTweenProperty(pointLight, "intensity", 0f, isRelative: false);

			// Intensity rises to 0.75 in 0.03 s, falls to 0 over 0.1 s, and the rocket is then
			// recycled; the no-light branch waits the same 0.13 s in total.
			GoKitLite.instance.propertyTween(lightUp, 0.03f)
				.setEaseFunction(GoKitLiteEasing.Circular.EaseInOut)
					.next(0.1f, lightDown)
						.setCompletionHandler(Recycle);
		}
		else
		{
			EventScheduler.Instance.ScheduleEvent(delegate ()
			{
				Recycle(null);
			}, 0.13f);
		}
	}

	public void Recycle(Transform trans)
	{
		if (ObjectPool.HasInstance)
		{
			ObjectPool.Recycle(gameObject);
		}
	}
}
