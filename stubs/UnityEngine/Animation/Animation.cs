// Stand-in for Unity's legacy UnityEngine.Animation, AnimationState, AnimationClip and AnimationEvent: clips and play
// state kept; a clip counts as playing until its length has passed on the frame loop's time (looping clips until Stop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool empty => length <= 0f;
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get => m_Events.ToArray(); set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); } }
    }

    public sealed class AnimationState
    {
        internal float m_Start;
        internal bool m_Playing;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get => m_Playing; set => m_Playing = value; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float time { get => (Time.time - m_Start) * speed; set => m_Start = Time.time - value / (speed == 0 ? 1 : speed); }
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        internal bool IsPlaying()
        {
            if (!m_Playing) return false;
            WrapMode w = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default;
            if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
            if (time >= length) m_Playing = false;
            return m_Playing;
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { foreach (AnimationState s in m_States) if (s.IsPlaying()) return true; return false; } }
        public AnimationState this[string name] => m_States.Find(s => s.name == name);
        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState { clip = clip, name = newName });
        }
        /// <summary>
        /// The frame range is ignored and the whole clip is added; Unity makes a new clip from
        /// those frames.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) => AddClip(clip, newName);
        public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
        public void RemoveClip(AnimationClip clip) => m_States.RemoveAll(s => s.clip == clip);
        public AnimationClip GetClip(string name) => this[name]?.clip;

        AnimationState StateFor(string name)
        {
            AnimationState s = name == null ? null : this[name];
            if (s == null && clip != null && (name == null || clip.name == name))
            {
                s = new AnimationState { clip = clip, name = clip.name };
                m_States.Add(s);
            }
            return s;
        }
        public bool Play() => Play(clip != null ? clip.name : null);
        public bool Play(string animation)
        {
            AnimationState s = StateFor(animation);
            if (s == null) return false;
            foreach (AnimationState o in m_States) if (o != s && o.layer == s.layer) o.m_Playing = false;
            s.m_Start = Time.time;
            s.m_Playing = true;
            return true;
        }
        /// <summary>
        /// CrossFade and Blend below just call Play, switching at once and stopping the layer's
        /// other states; Unity fades weights over time, and Blend leaves other states playing.
        /// </summary>
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public AnimationState PlayQueued(string animation) => PlayQueued(animation, QueueMode.CompleteOthers);
        /// <summary>
        /// Plays at once and ignores the queue mode; Unity starts a copy of the state after the
        /// others finish.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue) { Play(animation); return this[animation]; }
        public void Blend(string animation) => Play(animation);
        public void Blend(string animation, float targetWeight) => Play(animation);
        public void Blend(string animation, float targetWeight, float fadeLength) => Play(animation);
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.IsPlaying(); }
        public void Stop() { foreach (AnimationState s in m_States) s.m_Playing = false; }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.m_Playing = false; }
        public void Rewind() { foreach (AnimationState s in m_States) s.m_Start = Time.time; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.m_Start = Time.time; }
        /// <summary>
        /// Does nothing; Unity applies the current states to the object.
        /// </summary>
        public void Sample() { }
    }
}
