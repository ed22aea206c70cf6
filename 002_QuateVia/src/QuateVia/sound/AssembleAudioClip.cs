/*
 * Joins several AudioClips end to end into one new clip, with an optional stretch of silence
 * between them. The clips are first checked to share one channel count and sample rate. Each
 * part's interleaved samples are then read and copied into a single buffer at a running offset.
 * The new clip is named after the parts joined by dashes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.sound
{
	public static class AssembleAudioClip
	{
		/// <summary>
		/// Concatenate or assemble and AudioClip from other parts of AudioClips
		/// </summary>
		/// <param name="parts">List of AudioClips should be joined</param>
		/// <param name="delayInSeconds">Delay in seconds</param>
		/// <exception cref="ArgumentNullException">Thrown when given audio clips is null or empty</exception>
		/// <exception cref="ArgumentException">Thrown when audio clips don't have the same channel count (e.g. one is mono and one is stereo) or sample rate</exception>
		public static AudioClip AssembleAudioClipFromParts(AudioClip[] parts, float delayInSeconds)
		{
			// Throws before any sample work if parts is null, empty, holds a null clip or mixes
			// formats, so parts[0] is safe to read below.
			var channels = CheckClipProperties(parts);
			var sampleRate = parts[0].frequency;

			// Get the total number of samples by summing by calculating the number of single channel samples multiplied by the number of channels
			var totalSamplesCount = 0;
			foreach (var part in parts)
			{
				// part.samples counts per-channel frames, so it is multiplied by the channel count
				// to get the interleaved float count.
				totalSamplesCount = (part.samples * part.channels) + totalSamplesCount;
			}

			// For example, two stereo clips at 44100 Hz with a 0.5 s delay give RoundToInt(0.5 *
			// 44100) * 2 = 44100 floats per gap.
			var delaySamples = Mathf.RoundToInt(delayInSeconds * sampleRate) * channels;
			// Continuing the example with 1000 frames per clip, the total is 2 * 2000 + 1 * 44100
			// = 48100 floats.
			var delaySamplesCount = delaySamples * (parts.Length - 1); // Delay samples are added between all clips, so not before first or after last. So number of clips -1

			totalSamplesCount += delaySamplesCount;
			// A new float array starts as all zeros, so the delay gaps, and any part whose data
			// can't be read, stay silent.
			var finalSamples = new float[totalSamplesCount];

			// Start with the index at 0
			var curStartSamplesIndex = 0;

			// Copy over each clips samples
			for (var i = 0; i < parts.Length; ++i)
			{
				var part = parts[i];
				var length = part.samples * part.channels;

				var partSamples = new float[length];
				if (!part.GetData(partSamples, 0))
				{
					Debug.LogError("Unable to get samples from clip " + part + "!", part);
				}
				else
				{
					// Copy the samples over top of the our complete data from the start index
					Array.Copy(partSamples, 0, finalSamples, curStartSamplesIndex, partSamples.Length);
				}

				// The offset moves past the part even when GetData failed, so later parts keep
				// their places.
				curStartSamplesIndex = curStartSamplesIndex + length;
				// A delay of 0 or less adds no gap, and no gap follows the last clip.
				if (i < parts.Length - 1 && delaySamples > 0) // Only add delay if there is a delay and this is not the last clip
					curStartSamplesIndex = curStartSamplesIndex + delaySamples;
			}

			// Create consolidated name based on all parts
			var consolidatedName = new StringBuilder();
			for (var i = 0; i < parts.Length; ++i)
			{
				consolidatedName.Append(parts[i].name);
				// For example, parts named a, b and c give the name "a-b-c".
				if (i < parts.Length - 1) consolidatedName.Append('-');
			}

			var clip = AudioClip.Create(consolidatedName.ToString(), totalSamplesCount / channels, channels,
				parts[0].frequency, false);
			if (clip == null)
			{
				throw new Exception("Unable to create AudioClip from joined parts!");
			}

			// The whole joined buffer is written from the clip's start.
			clip.SetData(finalSamples, 0);

			return clip;
		}

		/// <summary>
		/// Checks the clip properties and returns the number of channels or throws an exception.
		/// </summary>
		/// <param name="parts">Audio clip parts.</param>
		/// <returns>The number of channels</returns>
		/// <exception cref="ArgumentException">Thrown when given audio clips don't have the same channel count (e.g. one is mono and one is stereo) or sample rate</exception>
		/// <exception cref="ArgumentNullException">Thrown when the given audio clips is null or empty.</exception>
		/// <exception cref="NullReferenceException">Thrown when null clips are given.</exception>
		private static int CheckClipProperties(AudioClip[] parts)
		{
			// Check given clips
			if (parts == null || parts.Length == 0)
			{
				// An empty array is reported with the same exception type as a null one.
				throw new ArgumentNullException("parts", "No audio clips given!");
			}

			for (var i = 0; i < parts.Length; ++i)
			{
				if (parts[i] == null)
				{
					throw new NullReferenceException("Null audio clip given!");
				}
			}

			// Check equality of channel number and sample rate E.g. a mono and stereo clip can't be joined.
			var channelSet = new HashSet<int>();
			var sampleRateSet = new HashSet<int>();

			foreach (var part in parts)
			{
				channelSet.Add(part.channels);
				sampleRateSet.Add(part.frequency);
			}

			if (channelSet.Count != 1)
				throw new ArgumentException("All audio clip parts need to have the same number of channels (mono or stereo)!", "parts");
			if (sampleRateSet.Count != 1)
				throw new ArgumentException("All audio clip parts need to have the same sample rate!", "parts");

			return parts[0].channels;
		}
	}
}
