// Stand-in for Unity's UnityEngine.AudioClip: name, length, channels and frequency kept (read from a WAV header when loaded), no sound.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data;
        AudioClip() { }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        /// <summary>
        /// The stream argument is ignored in this stub, so every clip gets a zeroed buffer of
        /// lengthSamples times channels floats, unlike Unity, where stream marks a clip whose data
        /// is generated on the fly.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };

        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_Data == null) return false;
            Array.Copy(m_Data, Math.Min(offsetSamples * channels, m_Data.Length), data, 0, Math.Min(data.Length, m_Data.Length - Math.Min(offsetSamples * channels, m_Data.Length)));
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data == null) return false;
            Array.Copy(data, 0, m_Data, offsetSamples * channels, Math.Min(data.Length, m_Data.Length - offsetSamples * channels));
            return true;
        }

        // Blank clip for an audio file: the length comes from a WAV header, else one second.
        internal static AudioClip Placeholder(string file)
        {
            var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file), samples = 44100 };
            try
            {
                byte[] b = File.ReadAllBytes(file);
                if (b.Length >= 44 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F')
                {
                    int ch = BitConverter.ToInt16(b, 22), rate = BitConverter.ToInt32(b, 24), bits = BitConverter.ToInt16(b, 34);
                    int pos = 12, dataLen = 0;
                    while (pos + 8 <= b.Length)
                    {
                        int len = BitConverter.ToInt32(b, pos + 4);
                        if (b[pos] == 'd' && b[pos + 1] == 'a' && b[pos + 2] == 't' && b[pos + 3] == 'a') { dataLen = len; break; }
                        pos += 8 + len;
                    }
                    if (ch > 0 && rate > 0 && bits > 0)
                    {
                        clip.channels = ch; clip.frequency = rate;
                        clip.samples = dataLen / (ch * bits / 8);
                    }
                }
            }
            catch (IOException) { }
            return clip;
        }
    }
}
