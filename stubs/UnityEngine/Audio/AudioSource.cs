// Stand-in for Unity's UnityEngine.AudioSource and AudioListener: the source keeps clip, volume, pitch, loop and mixer group,
// and its play position runs with Time.time (isPlaying until a non-looping clip has run its length); no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing, m_Paused;
        float m_StartTime, m_PausedAt;

        public AudioClip clip { get => m_Clip; set { m_Clip = value; m_Playing = m_Paused = false; m_PausedAt = 0f; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed => m_Paused ? m_PausedAt : m_Playing ? (Time.time - m_StartTime) * Mathf.Abs(pitch) : m_PausedAt;

        public bool isPlaying => m_Playing && !m_Paused && m_Clip != null && (loop || Elapsed < m_Clip.length);

        /// <summary>Play position in seconds.</summary>
        public float time
        {
            get => m_Clip == null ? 0f : loop && m_Clip.length > 0f ? Elapsed % m_Clip.length : Mathf.Min(Elapsed, m_Clip.length);
            set { m_PausedAt = value; m_StartTime = Time.time - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f); }
        }
        public int timeSamples
        {
            get => m_Clip == null ? 0 : (int)(time * m_Clip.frequency);
            set => time = m_Clip == null || m_Clip.frequency == 0 ? 0f : (float)value / m_Clip.frequency;
        }

        public void Play()
        {
            if (m_Clip == null) return;
            float from = m_Paused ? m_PausedAt : 0f;
            m_Playing = true; m_Paused = false;
            time = from;
        }
        public void PlayDelayed(float delay) { Play(); m_StartTime += delay; }
        public void Stop() { m_Playing = m_Paused = false; m_PausedAt = 0f; }
        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedAt = Elapsed; m_Paused = true;
        }
        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            time = m_PausedAt;
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// Does nothing here; Unity plays the given clip once, scaled by volumeScale, without
        /// replacing clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;

        /// <summary>Nothing is mixed, so the output is silence.</summary>
        public static void GetOutputData(float[] samples, int channel) => System.Array.Clear(samples, 0, samples.Length);
    }
}
