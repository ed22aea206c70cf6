/*
 * Each time a pooled explosion is enabled, it plays one of its AudioSources at a random pitch of
 * 0.8 to 1.2 and bursts both particle systems to their particle cap. It then recycles itself after
 * the trail's constant start lifetime plus 0.5 s.
 */
using UnityEngine;

public class FireworkExplosion : MonoBehaviour
{
	public ParticleSystem explosion;
	public ParticleSystem trailExplosion;

	AudioSource[] audioSources;

	private void Awake()
	{
		audioSources = GetComponents<AudioSource>();
	}

	private void OnEnable()
	{
		AudioSource audio = audioSources[Random.Range(0, audioSources.Length)];
		audio.pitch = Random.Range(0.8f, 1.2f);
		audio.Play();

		explosion.Emit(explosion.main.maxParticles);
		trailExplosion.Emit(trailExplosion.main.maxParticles);

		EventScheduler.Instance.ScheduleEvent(delegate ()
		{
			if (ObjectPool.HasInstance)
			{
				ObjectPool.Recycle(gameObject);
			}
		}, trailExplosion.main.startLifetime.constant + 0.5f);
	}
}
