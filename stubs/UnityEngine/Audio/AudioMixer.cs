// Stand-in for Unity's UnityEngine.Audio.AudioMixer, AudioMixerGroup and AudioMixerSnapshot: a mixer keeps its exposed
// float parameters, its snapshots (the one last transitioned to is current) and its groups; nothing is mixed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
        readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();

        public AudioMixer() : this(new string[0]) { }

        /// <summary>A mixer with the named snapshots (the first is current) and one group, "Master".</summary>
        public AudioMixer(params string[] snapshotNames)
        {
            foreach (string s in snapshotNames.Length > 0 ? snapshotNames : new[] { "Snapshot" })
                m_Snapshots.Add(new AudioMixerSnapshot { name = s, audioMixer = this });
            m_Groups.Add(new AudioMixerGroup { name = "Master", audioMixer = this });
            currentSnapshot = m_Snapshots[0];
        }

        public AudioMixerSnapshot currentSnapshot { get; private set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerSnapshot FindSnapshot(string name) => m_Snapshots.Find(s => s.name == name);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            m_Groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();

        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_Params.Remove(name);

        /// <summary>The snapshot with the largest weight becomes current.</summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = -1;
            for (int i = 0; i < snapshots.Length && i < weights.Length; i++)
                if (best < 0 || weights[i] > weights[best]) best = i;
            if (best >= 0) currentSnapshot = snapshots[best];
        }
        internal void SetCurrent(AudioMixerSnapshot s) => currentSnapshot = s;
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) => audioMixer?.SetCurrent(this);
    }
}
