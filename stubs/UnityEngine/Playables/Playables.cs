// Stand-in for Unity's UnityEngine.Playables (PlayableDirector, PlayableAsset, Playable, PlayableGraph, PlayableBehaviour,
// ScriptPlayable, FrameData, PlayableBinding) and the Timeline package's TimelineAsset, ClipCaps, ITimelineClipAsset.
// A director's time runs on the frame loop's clock from Play; when it passes the asset's duration the director holds,
// loops or stops (raising stopped) by its wrap mode. Nothing is animated or bound for real; bindings are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
    public enum PlayState { Paused, Playing, Delayed }

    public interface IPlayable { PlayableHandle GetHandle(); }
    public interface IPlayableBehaviour { }

    public struct PlayableHandle
    {
        internal PlayableDirector m_Director;
        internal object m_Behaviour;
    }

    public struct Playable : IPlayable
    {
        internal PlayableHandle m_Handle;
        public static Playable Null => default;
        public PlayableHandle GetHandle() => m_Handle;
        public bool IsValid() => m_Handle.m_Director != null || m_Handle.m_Behaviour != null;
    }

    public static class PlayableExtensions
    {
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableDirector d = playable.GetHandle().m_Director;
            if (d != null) d.m_Speed = value;
        }
        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().m_Director?.m_Speed ?? 1.0;
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().m_Director?.time ?? 0.0;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { PlayableDirector d = playable.GetHandle().m_Director; if (d != null) d.time = value; }
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().m_Director?.duration ?? 0.0;
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().m_Director != null || playable.GetHandle().m_Behaviour != null;
    }

    public struct PlayableGraph
    {
        internal PlayableDirector m_Director;
        /// <summary>
        /// Both overloads return a default graph with no director, so IsValid is false and Play,
        /// Stop and GetRootPlayable reach nothing; Unity's Create gives a new valid graph.
        /// </summary>
        public static PlayableGraph Create() => default;
        public static PlayableGraph Create(string name) => default;
        public bool IsValid() => m_Director != null;
        public bool IsPlaying() => m_Director != null && m_Director.state == PlayState.Playing;
        public Playable GetRootPlayable(int index) => new Playable { m_Handle = new PlayableHandle { m_Director = m_Director } };
        public void Play() => m_Director?.Resume();
        public void Stop() => m_Director?.Stop();
        /// <summary>
        /// Evaluate does nothing here, whereas Unity processes the graph's playables for a frame.
        /// </summary>
        public void Evaluate() { }
        public void Evaluate(float deltaTime) { }
        public void Destroy() { }
    }

    public struct FrameData
    {
        public ulong frameId => (ulong)Time.frameCount;
        public float deltaTime => Time.deltaTime;
        /// <summary>
        /// The weight is fixed at 1, unlike Unity, where it carries the playable's blend weight
        /// from its parent.
        /// </summary>
        public float weight => 1f;
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public static readonly double DefaultDuration = double.PositiveInfinity;
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; set; }
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        PlayableHandle m_Handle;
        public static ScriptPlayable<T> Create(PlayableGraph graph) => Create(graph, 0);
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount)
            => new ScriptPlayable<T> { m_Handle = new PlayableHandle { m_Director = graph.m_Director, m_Behaviour = new T() } };
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
            => new ScriptPlayable<T> { m_Handle = new PlayableHandle { m_Director = graph.m_Director, m_Behaviour = template ?? new T() } };
        public PlayableHandle GetHandle() => m_Handle;
        public T GetBehaviour() => m_Handle.m_Behaviour as T;
        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable { m_Handle = playable.m_Handle };
        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T> { m_Handle = playable.GetHandle() };
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        internal double m_Speed = 1.0;
        double m_Time;
        int m_LastFrame;
        bool m_Ticking;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public double initialTime { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public double duration { get { double d = playableAsset != null ? playableAsset.duration : 0.0; return double.IsInfinity(d) ? 0.0 : d; } }
        public double time { get => m_Time; set => m_Time = value; }
        public PlayableGraph playableGraph => new PlayableGraph { m_Director = this };

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
        public void Play()
        {
            if (playableAsset == null) return;
            m_Time = initialTime;
            m_Speed = 1.0;
            state = PlayState.Playing;
            m_LastFrame = Time.frameCount;
            if (!m_Ticking) { m_Ticking = true; EngineLoop.EngineUpdate += Tick; }
            played?.Invoke(this);
        }
        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            paused?.Invoke(this);
        }
        public void Resume()
        {
            if (playableAsset == null) return;
            state = PlayState.Playing;
            m_LastFrame = Time.frameCount;
            if (!m_Ticking) { m_Ticking = true; EngineLoop.EngineUpdate += Tick; }
        }
        public void Stop()
        {
            bool wasActive = m_Ticking;
            Untick();
            state = PlayState.Paused;
            m_Time = initialTime;
            if (wasActive) stopped?.Invoke(this);
        }
        /// <summary>
        /// Nothing is evaluated here, unlike Unity, which evaluates the graph at the current time.
        /// </summary>
        public void Evaluate() { }
        void Untick()
        {
            if (m_Ticking) { m_Ticking = false; EngineLoop.EngineUpdate -= Tick; }
        }
        void Tick()
        {
            if (m_Destroyed || gameObject == null) { Untick(); return; }
            if (state != PlayState.Playing || Time.frameCount == m_LastFrame || !isActiveAndEnabled) return;
            m_LastFrame = Time.frameCount;
            if (timeUpdateMode == DirectorUpdateMode.Manual) return;
            // DSPClock falls through to unscaled frame time here, whereas Unity drives it from the
            // audio DSP clock.
            float dt = timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
            m_Time += dt * m_Speed;
            double d = duration;
            if (m_Time < d) return;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop: m_Time = d > 0 ? m_Time % d : 0; break;
                case DirectorWrapMode.Hold: m_Time = d; break;
                default: Stop(); break;
            }
        }

        public void SetGenericBinding(Object key, Object value) { if (key != null) m_Bindings[key] = value; }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, All = 31 }

    public interface ITimelineClipAsset { ClipCaps clipCaps { get; } }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<PlayableBinding> m_Outputs = new List<PlayableBinding>();
        public double fixedDuration { get; set; }
        /// <summary>
        /// Duration is only the value set in fixedDuration and outputs stays empty, while Unity's
        /// TimelineAsset derives both from its tracks.
        /// </summary>
        public override double duration => fixedDuration;
        public override IEnumerable<PlayableBinding> outputs => m_Outputs;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => new Playable { m_Handle = new PlayableHandle { m_Director = graph.m_Director } };
    }
}
