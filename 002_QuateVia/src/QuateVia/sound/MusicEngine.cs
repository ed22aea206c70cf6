/*
 * Runs scene background music from one lazily created instance that lives under
 * Game.PersistentObject. When a scene starts, it finds the scene's MusicSet and hands it a new
 * looping AudioSource starting at volume 0. The old source is faded out over 0.5 s, its position
 * is saved, and the source is destroyed. This lets the two tracks overlap. Music volume comes from
 * the saved settings, and fades run on real time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using QuateVia.files;

namespace QuateVia.sound
{
	/// <summary>
	/// Manages background music. i.e. crossfades music when scene changes, etc
	/// </summary>
	public class MusicEngine : MonoBehaviour
	{
		private static MusicEngine instance;
		public static MusicEngine Instance {
			get {
				// The first access builds the engine, so merely reading Instance can create it.
				CreateInstance();
				return instance;
			}
		}
		/// <summary>
		/// The audio mixer.
		/// </summary>
		public AudioMixerGroup audioMixer;
		private MusicSet currentMusic;
		private LocalSettingsManager settings;

		private AudioSource activeMusic;

		public static void CreateInstance()
		{
			if (instance == null)
			{
				// The loaded prefab must carry a MusicEngine component.
				var engine = Instantiate(Resources.Load("music/MusicEngine")) as GameObject;
				engine.name = "MusicEngine";
				instance = engine.GetComponent<MusicEngine>();
				// Settings must be assigned before LoadMusicVolume, which reads them.
				instance.settings = LocalSettingsManager.Instance;
				instance.LoadMusicVolume();
				// Start subscribes to scene events only later, so the current scene is handled
				// directly right after this.
				engine.transform.SetParent(Game.PersistentObject.transform);
				// For valid run this on scene started
				instance.SceneChanged(SceneManager.GetActiveScene().name);
			}
		}

		/// <summary>
		/// Loads the music volume from the local settings.
		/// </summary>
		public void LoadMusicVolume()
		{
			// Writes to the singleton's mixer, so it relies on instance already being set.
			instance.audioMixer.audioMixer.SetFloat("musicGain", BaseSoundEngine.VolumeToGain(settings.MusicVolume));
		}

		// Use this for initialization
		void Start()
		{
			// Scene events are followed only from here on; CreateInstance covers the scene that
			// was already active.
			Game.Instance.SceneStartedEvent += SceneChanged;
		}

		void OnDestroy()
		{
			// Clearing the instance makes the next Instance access build a fresh engine.
			instance = null;
			if (!Game.Exited) {
				Game.Instance.SceneStartedEvent -= SceneChanged;
			}
		}

		/// <summary>
		/// Returns the MusicSet which should be playing for a given scene.
		/// i.e. scans children of game manager and returns the first MusicSet found.
		/// </summary>
		/// <returns>The music.</returns>
		/// <param name="sceneName">Scene name.</param>
		public MusicSet FindMusic(string sceneName)
		{
			// Returns the first active MusicSet that FindObjectOfType finds in the loaded scenes.
			return GameObject.FindObjectOfType<MusicSet>();
		}


		/// <summary>
		/// Scene changed listener
		/// </summary>
		/// <param name="scene"></param>
		public void SceneChanged(string scene)
		{
			MusicSet next = FindMusic(scene);
			// With music disabled or no MusicSet, the current music fades out. The same MusicSet
			// as before keeps playing without a restart.
			if (!settings.MusicEnabled || next == null)
			{
				StopCurrentMusic();
				return;
			}
			else if (next == currentMusic)
				return;

			// Stop Current Music
			StopCurrentMusic();

			// Start playing music in new scene
			activeMusic = next.channel = this.gameObject.AddComponent<AudioSource>();
			// The new source is stored both as activeMusic and as the set's channel, and starts at
			// volume 0.
			next.channel.outputAudioMixerGroup = instance.audioMixer;
			next.channel.loop = true;
			next.channel.volume = 0;
			next.StartPlaying(this);
			currentMusic = next;
		}

		/// <summary>
		/// Stops the current music and removes the AudioSource
		/// </summary>
		private void StopCurrentMusic()
		{
			// Fade old music out
			if (activeMusic != null)
			{
				// The fade runs as a coroutine on this engine, and activeMusic is cleared right
				// away so a new source can start while the old one fades.
				StartCoroutine(FadeRoutine(activeMusic, 0.5f, 0, true));
				// Save progress
				MusicSet.SetMusicProgress(activeMusic.clip.name, activeMusic.timeSamples);
				activeMusic = null;
			}
			currentMusic = null;
		}

		/// <summary>
		/// To be called from hiding HUD
		/// </summary>
		public void MusicToggled()
		{
			if (settings.MusicEnabled)
			{
				// Music restarts only when nothing is playing, so toggling on does not restart a
				// running track.
				if(currentMusic == null || currentMusic.channel == null || !currentMusic.channel.isPlaying)
					SceneChanged(SceneManager.GetActiveScene().name);
			}
			else {
				// Every MusicSet in the loaded scenes is stopped, not just the current one.
				var sets = GameObject.FindObjectsOfType<MusicSet>();
				foreach(var set in sets){
					set.StopPlaying();
				}
				currentMusic = null;
			}
		}

		/// <summary>
		/// Pause or Unpause playing background music
		/// Can still be restarted either by scene change or toggling music
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void PauseMusic(bool value)
		{
			// Besides pausing the sources, this sets the component's enabled flag.
			this.enabled = !value;
			var sets = GameObject.FindObjectsOfType<MusicSet>();
			foreach (var set in sets)
			{
				if (set.channel != null)
				{
					if (value)
						set.channel.Pause();
					else
						set.channel.UnPause();
				}
			}
		}

		internal static IEnumerator FadeRoutine(AudioSource channel, float time, float targetVolume, bool stopWhenComplete)
		{
			float timePassed = 0;
			float startVolume = channel.volume;
			// Uses realtimeSinceStartup, so fades keep going when Time.timeScale is 0.
			float realTime = Time.realtimeSinceStartup;
			while (timePassed < time)
			{
				// For example, fading from 1 to 0 over 0.5 s gives volume 0.5 after 0.25 s.
				channel.volume = Mathf.Lerp(startVolume, targetVolume, timePassed / time);
				yield return null;
				var current = Time.realtimeSinceStartup;
				timePassed += current - realTime;
				realTime = current;
			}
			// Sets the exact target at the end. A time of 0 or less skips the loop entirely.
			channel.volume = targetVolume;

			// Remove unused channel
			if (stopWhenComplete)
			{
				// Removes only the AudioSource component, not the GameObject.
				Destroy(channel);
			}
		}
	}
}
