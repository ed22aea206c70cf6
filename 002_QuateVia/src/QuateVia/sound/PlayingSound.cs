/*
 * Gives callers a handle to a sound started by the engine, reading and writing the volume, pitch
 * and loop setting of the channel's live AudioSource. Channels are pooled, so once the sound ends
 * and the channel is reused, the handle reflects the new sound on that channel.
 */
using UnityEngine;

namespace QuateVia.sound
{
	public class PlayingSound
	{
		private AudioChannel channel;

		public float volume
		{
			get { return channel.source.volume; }
			set { channel.source.volume = value; }
		}

		public string sourceName
		{
			get
			{
				// Throws when the channel has no clip, which happens after the engine frees a
				// finished channel.
				return channel.source.clip.name;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (channel == null || channel.source == null)
					return false;
				return channel.source.isPlaying;
			}
		}

		public void Stop()
		{
			channel.source.Stop();
			// Clearing Paused lets the engine's Update free the channel on the next frame.
			channel.Paused = false;
		}

		public double position
		{
			get { return channel.source.time; }
		}

		public PlayingSound(AudioChannel channel)
		{
			this.channel = channel;
		}

		public bool looping
		{
			get { return channel.source.loop; }
			set { channel.source.loop = value; }
		}

		public float pitch
		{
			get { return channel.source.pitch; }
			set { channel.source.pitch = value; }
		}

		public float length
		{
			get { return channel.source.clip.length; }
		}

		public override string ToString()
		{
			// The placeholders are numbered out of order, so the clip name, argument 3, prints
			// first.
			return string.Format("[PlayingSound: Source={3}, Volume={0}, Pitch={1}, Length={2}]", volume, pitch, length, sourceName);
		}
	}
}
