/*
 * Holds the settings for one playback request as a value type, so each assignment makes an
 * independent copy. The property setters clamp volume to 0..1, pan to -1..1 and delay and start
 * position to 0 or more. The constructor writes the fields directly and so does not apply these
 * clamps.
 */
using System;
using UnityEngine;

namespace QuateVia.sound
{
	public struct AudioParameters
	{	
		/// <summary>
		///  Whether the audio should loop when it has played through.
		/// </summary> 
		private bool looping;
		public bool Looping
		{
			get { return looping; }
			set { looping = value; }
		}
		
		/// <summary>
		/// Amount by which to modify the sound's pitch.
		/// </summary>
		private float freqFactor;
		public float FreqFactor
		{
			get { return freqFactor; }
			set { freqFactor = value; }
		}

		/// <summary>
		/// Amount (Amplitude) by which the volume will be adjusted 
		/// (clamped to the range [0,1)
		/// </summary>
		private float volume;

		public float Volume
		{
			get { return volume; }
			// Inclusive clamp: 1.5 becomes 1 and -0.2 becomes 0.
			set { volume = Mathf.Clamp(value, 0, 1); }
		}

		/// <summary>
		/// Left -> Right audio panning. ([-1, 1], where 0.0 is center
		/// and -1.0 is max left and 1.0 is max right) 
		/// </summary>
		private float pan;
	
		public float Pan
		{
			get { return pan; }
			set { pan = Mathf.Clamp(value, -1f, 1f); }
		}

		private int delay;

		/// <summary>
		/// Amount of delay before by which to delay playing the sound.
		/// </summary>
		public int Delay
		{
			get { return delay; }
			// Negative values are stored as 0.
			set { delay = Math.Max(value, 0); }
		}

		private long startPosition;

		/// <summary>
		/// Position in the audio at which to start playback of the sound.
		/// </summary>
		public long StartPosition
		{
			get { return startPosition; }
			set { startPosition = Math.Max(value, 0); }
		}

		private float targetVolume;
		/// <summary>
		/// Final volume at which the sound should play. Needs 
		/// to be set for fading in or out of persistent sounds
		/// </summary>
		public float TargetVolume
		{
			get { return targetVolume; }
			set { targetVolume = value; }
		}

		private bool independent;
		/// <summary>
		/// Whether the audio should be interrupted when the user clicks 
		/// </summary>
		public bool Independent
		{
			get { return independent; }
			set { independent = value; }
		}

		/// <summary>
		/// The default of 128 is the middle of the 0..256 AudioSource priority range.
		/// </summary>
		public int priority;

		public AudioParameters(float vol, float pitch = 1.0f)
		{
			volume = vol;
			freqFactor = pitch;
			startPosition = 0;
			pan = 0;
			delay = 0;
			looping = false;
			independent = false;
			// Play later overwrites this with Volume.
			targetVolume = 0;

			priority = 128; // Default
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		public AudioParameters clone()
		{
			// Builds a new value from volume and pitch, then copies delay, looping, pan, start
			// position, priority, independence and target volume onto it.
			return new AudioParameters(volume, FreqFactor){
				delay = delay, Looping = Looping,
				Pan = Pan, startPosition = startPosition,
				priority = priority,
				independent = independent, targetVolume = targetVolume
			};
		}
	}
}
