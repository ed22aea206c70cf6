/*
 * Holds a list of sound resource names and hands back one at random when asked.
 */
using System;
using QuateVia;

namespace QuateVia.sound
{
	/// <summary>
	/// Class used for randomly playing from a list of sounds for example for random sound effects
	/// </summary>
	public class RandomSound
	{
		public readonly string[] sounds;

		public RandomSound(params string[] sounds)
		{
			this.sounds = sounds;
		}

		/// <summary>
		/// Returns a random sound from the list of sounds
		/// </summary>
		/// <returns>The sound.</returns>
		public string GetRandomSound()
		{
			// Random.Range with ints excludes the upper bound, so any entry can be chosen. An
			// empty list throws.
			return sounds[UnityEngine.Random.Range(0, sounds.Length)];
		}

		public override string ToString()
		{
			return sounds.ArrToString(",");
		}
	}
}
