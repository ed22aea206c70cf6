/*
 * Measures the loudness of everything the listener outputs, once per frame. It reads 500 output
 * samples from channel 0 and adds up their absolute values into Amplitude. It raises
 * AmplitudeChangedListener with the old and new sum only when the sum has moved by more than
 * Mathf.Epsilon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.sound
{
	/// <summary>
	/// Monitors the audio output and provides a delegate for when the value changes.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class AmplitudeMonitor : MonoBehaviour
	{
		private const int details = 500;
		private float[] samples = new float[details];
		private float previousPackagedData;

		public delegate void AmplitudeChanged(float previous, float current);
		public event AmplitudeChanged AmplitudeChangedListener;

		/// <summary>
		/// Gets the sound amplitude, updated every frame.
		/// </summary>
		/// <value>
		/// The amplitude.
		/// </value>
		public float Amplitude { get; private set; }

		// Update is called once per frame
		void Update()
		{
			AudioListener.GetOutputData(samples, 0); // fill array with samples	
			float currentPackageSum = 0;
			for (int i = 0; i < samples.Length; i++)
			{
				// For example, if all 500 samples are plus or minus 0.1, the sum is 50; silence
				// gives 0.
				currentPackageSum += Math.Abs(samples[i]); // sum absolute samples
			}
			// previousPackagedData starts at 0, so a silent first frame raises no event.
			if (Mathf.Abs(previousPackagedData - currentPackageSum) > Mathf.Epsilon)
			{
				Amplitude = currentPackageSum;

				if (AmplitudeChangedListener != null)
				{
					AmplitudeChangedListener(previousPackagedData, currentPackageSum);
				}
				previousPackagedData = currentPackageSum;
			}
		}
	}
}
