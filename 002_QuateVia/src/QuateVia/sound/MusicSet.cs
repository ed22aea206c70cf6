/*
 * The background music of a scene. MusicEngine finds it when the scene starts, gives it a looping
 * AudioSource as channel and calls StartPlaying: the set picks one of its clips, resumes it where it
 * was stopped last time (SetMusicProgress) and fades it in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.sound
{
	public class MusicSet : MonoBehaviour
	{
		public AudioClip[] clips;
		public float volume = 1f;
		public float fadeInTime = 1f;

		[System.NonSerialized]
		public AudioSource channel;

		/// <summary>
		/// Where each clip (by name) was stopped, in samples.
		/// </summary>
		private static readonly Dictionary<string, int> progress = new Dictionary<string, int>();

		public static void SetMusicProgress(string clipName, int timeSamples)
		{
			progress[clipName] = timeSamples;
		}

		public void StartPlaying(MusicEngine engine)
		{
			if (channel == null || clips == null || clips.Length == 0)
			{
				return;
			}
			channel.clip = clips[Random.Range(0, clips.Length)];
			int samples;
			if (channel.clip != null && progress.TryGetValue(channel.clip.name, out samples))
			{
				channel.timeSamples = samples;
			}
			channel.Play();
			engine.StartCoroutine(MusicEngine.FadeRoutine(channel, fadeInTime, volume, false));
		}

		public void StopPlaying()
		{
			if (channel != null && channel.clip != null)
			{
				SetMusicProgress(channel.clip.name, channel.timeSamples);
				channel.Stop();
			}
		}
	}
}
