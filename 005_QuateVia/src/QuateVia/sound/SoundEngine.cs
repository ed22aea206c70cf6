/*
 * The game's sound effect engine: one instance, made on first use from the prefab
 * "sound/SoundEngine" and kept under Game.PersistentObject, that plays effects, item sounds and
 * instructions through BaseSoundEngine's channels and queue. Adds the click effect, positional
 * sounds and reloading the effects volume after the sound menu changed it.
 */
using UnityEngine;
using QuateVia.files;

namespace QuateVia.sound
{
	public class SoundEngine : BaseSoundEngine
	{
		private static SoundEngine instance;

		/// <summary>
		/// The sound of a pressed button.
		/// </summary>
		public AudioClip clickEffect;

		public static bool HasInstance { get { return instance != null; } }

		public static SoundEngine Instance
		{
			get
			{
				CreateInstance();
				return instance;
			}
		}

		public static void CreateInstance()
		{
			if (instance == null)
			{
				GameObject engine = Instantiate(Resources.Load<GameObject>("sound/SoundEngine"));
				engine.name = "SoundEngine";
				instance = engine.GetComponent<SoundEngine>();
				// A prefab without the component still makes a working engine.
				if (instance == null)
				{
					instance = engine.AddComponent<SoundEngine>();
				}
				engine.transform.SetParent(Game.PersistentObject.transform);
			}
		}

		public void LoadEffectsVolume()
		{
			SetEffectsVolume(LocalSettingsManager.Instance.EffectsVolume);
		}

		public PlayingSound PlayClickEffect()
		{
			return clickEffect != null ? PlayIndependent(clickEffect) : null;
		}

		/// <summary>
		/// Plays clip once from source's place in the world, on an AudioSource of its own that is
		/// removed when the clip ends.
		/// </summary>
		public void Play3D(AudioClip clip, GameObject source)
		{
			if (clip == null || source == null)
			{
				return;
			}
			AudioSource audio = source.AddComponent<AudioSource>();
			audio.spatialBlend = 1f;
			audio.outputAudioMixerGroup = defaultAudioMixerGroup;
			audio.clip = clip;
			audio.Play();
			Destroy(audio, clip.length);
		}
	}
}
