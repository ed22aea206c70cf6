/*
 * One entry in the engine's sound queue: its clip, the remaining wait, its listeners, and the
 * sound once it has started.
 */
using UnityEngine;

namespace QuateVia.sound
{
	public class QueuedSound
	{
		public double timeBeforePlay;
		public AudioClip clip;
		public SoundListener startedListener;
		public bool started;
		public SoundListener playedListener;
		public PlayingSound playingSound;
		public int priority;
	}
}
