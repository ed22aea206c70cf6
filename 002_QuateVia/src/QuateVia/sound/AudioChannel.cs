/*
 * Pairs one pooled AudioSource with the parameters it was last played with and a flag saying the
 * engine paused it.
 */
using UnityEngine;

namespace QuateVia.sound
{
	public class AudioChannel
	{
		public AudioSource source;

		/// <summary>
		/// Starts with volume 1 and pitch 1 until Play replaces it.
		/// </summary>
		public AudioParameters parameters = new AudioParameters(1f, 1f);
		/// <summary>
		/// Set only by the engine's pause handling and cleared by PlayingSound.Stop, so a stopped
		/// source can be told apart from a paused one.
		/// </summary>
		private bool paused;

		public bool Paused
		{
			get { return paused; }
			set { paused = value; }
		}
		
		public AudioChannel(AudioSource source)
		{
			this.source = source;
		}
	}
}
