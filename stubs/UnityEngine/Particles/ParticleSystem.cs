// Stand-in for Unity's UnityEngine.ParticleSystem with its modules and ParticleSystemRenderer: module values kept on the
// system (modules are handles, as in Unity), play state kept on the frame loop's time, emitted counts kept, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        internal sealed class Data
        {
            public float duration = 5f, startDelay, gravityModifier, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f, gravity = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public int maxParticles = 1000;
            public Transform customSimulationSpace;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public List<Burst> bursts = new List<Burst>();
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f, radiusThickness = 1f;
            public Vector3 shapePosition, shapeRotation, shapeScale = Vector3.one;
            public bool noiseEnabled;
            public MinMaxCurve noiseStrength = 1f;
            public float noiseFrequency = 0.5f, noiseOctaveMultiplier = 0.5f;
            public int noiseOctaves = 1;
        }

        internal readonly Data d = new Data();
        float m_StartTime;
        bool m_Playing, m_Paused, m_Emitting;
        int m_Emitted;

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            /// <summary>
            /// The minCount and maxCount setters drop the value in this stub, so count keeps what
            /// the constructor set; in Unity they change the burst's count.
            /// </summary>
            public short minCount { get => (short)count.constantMin; set { } }
            public short maxCount { get => (short)count.constantMax; set { } }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; }
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; count = new MinMaxCurve(minCount, maxCount); cycleCount = 1; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; }
        }

        public struct EmitParams
        {
            public Vector3 position { get => m_Position; set { m_Position = value; applyShapeToPosition = false; } }
            Vector3 m_Position;
            public bool applyShapeToPosition { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get => s.d.duration; set => s.d.duration = value; }
            public bool loop { get => s.d.loop; set => s.d.loop = value; }
            public bool prewarm { get => s.d.prewarm; set => s.d.prewarm = value; }
            public bool playOnAwake { get => s.d.playOnAwake; set => s.d.playOnAwake = value; }
            /// <summary>
            /// Only constantMax of the given startDelay is kept, so a random range collapses to its
            /// upper bound; Unity keeps the whole curve.
            /// </summary>
            public MinMaxCurve startDelay { get => s.d.startDelay; set => s.d.startDelay = value.constantMax; }
            public MinMaxCurve startLifetime { get => s.d.startLifetime; set => s.d.startLifetime = value; }
            public float startLifetimeMultiplier { get => s.d.startLifetime.constantMax; set { var c = s.d.startLifetime; c.constantMax = value; s.d.startLifetime = c; } }
            public MinMaxCurve startSpeed { get => s.d.startSpeed; set => s.d.startSpeed = value; }
            public float startSpeedMultiplier { get => s.d.startSpeed.constantMax; set { var c = s.d.startSpeed; c.constantMax = value; s.d.startSpeed = c; } }
            public MinMaxCurve startSize { get => s.d.startSize; set => s.d.startSize = value; }
            public MinMaxCurve startRotation { get => s.d.startRotation; set => s.d.startRotation = value; }
            public MinMaxCurve startRotationX { get => s.d.startRotationX; set => s.d.startRotationX = value; }
            public MinMaxCurve startRotationY { get => s.d.startRotationY; set => s.d.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => s.d.startRotationZ; set => s.d.startRotationZ = value; }
            public MinMaxGradient startColor { get => s.d.startColor; set => s.d.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.d.gravity; set => s.d.gravity = value; }
            public float gravityModifierMultiplier { get => s.d.gravity.constantMax; set { var c = s.d.gravity; c.constantMax = value; s.d.gravity = c; } }
            public ParticleSystemSimulationSpace simulationSpace { get => s.d.simulationSpace; set => s.d.simulationSpace = value; }
            public Transform customSimulationSpace { get => s.d.customSimulationSpace; set => s.d.customSimulationSpace = value; }
            public float simulationSpeed { get => s.d.simulationSpeed; set => s.d.simulationSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => s.d.scalingMode; set => s.d.scalingMode = value; }
            public int maxParticles { get => s.d.maxParticles; set => s.d.maxParticles = value; }
            public ParticleSystemStopAction stopAction { get => s.d.stopAction; set => s.d.stopAction = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.d.emissionEnabled; set => s.d.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.d.rateOverTime; set => s.d.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => s.d.rateOverDistance; set => s.d.rateOverDistance = value; }
            [Obsolete] public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.d.shapeEnabled; set => s.d.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => s.d.shapeType; set => s.d.shapeType = value; }
            public float radius { get => s.d.radius; set => s.d.radius = value; }
            public float radiusThickness { get => s.d.radiusThickness; set => s.d.radiusThickness = value; }
            public float angle { get => s.d.angle; set => s.d.angle = value; }
            public float arc { get => s.d.arc; set => s.d.arc = value; }
            public Vector3 position { get => s.d.shapePosition; set => s.d.shapePosition = value; }
            public Vector3 rotation { get => s.d.shapeRotation; set => s.d.shapeRotation = value; }
            public Vector3 scale { get => s.d.shapeScale; set => s.d.shapeScale = value; }
            [Obsolete] public Vector3 box { get => s.d.shapeScale; set => s.d.shapeScale = value; }
            /// <summary>
            /// These two are stored in the handle itself, not on the system, so a value set through
            /// shape is lost with that copy; in Unity it stays on the system.
            /// </summary>
            public Mesh mesh { get; set; }
            public SpriteRenderer spriteRenderer { get; set; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem s;
            internal NoiseModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.d.noiseEnabled; set => s.d.noiseEnabled = value; }
            public MinMaxCurve strength { get => s.d.noiseStrength; set => s.d.noiseStrength = value; }
            public float strengthMultiplier { get => s.d.noiseStrength.constantMax; set { var c = s.d.noiseStrength; c.constantMax = value; s.d.noiseStrength = c; } }
            public float frequency { get => s.d.noiseFrequency; set => s.d.noiseFrequency = value; }
            public float octaveMultiplier { get => s.d.noiseOctaveMultiplier; set => s.d.noiseOctaveMultiplier = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public NoiseModule noise => new NoiseModule(this);

        // legacy properties
        [Obsolete] public Color startColor { get => d.startColor.color; set => d.startColor = value; }
        [Obsolete] public float startSize { get => d.startSize.constantMax; set => d.startSize = value; }
        [Obsolete] public float startLifetime { get => d.startLifetime.constantMax; set => d.startLifetime = value; }
        [Obsolete] public float startSpeed { get => d.startSpeed.constantMax; set => d.startSpeed = value; }
        [Obsolete] public float startDelay { get => d.startDelay; set => d.startDelay = value; }
        [Obsolete] public float startRotation { get => d.startRotation.constantMax; set => d.startRotation = value; }
        [Obsolete] public bool loop { get => d.loop; set => d.loop = value; }
        [Obsolete] public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
        [Obsolete] public float duration => d.duration;
        [Obsolete] public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
        [Obsolete] public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }

        float Elapsed => (Time.time - m_StartTime) * d.simulationSpeed;
        void UpdateState()
        {
            // A non-looping system stops here at a fixed scaled time, not when its last particle
            // dies as in Unity: with startDelay 0, duration 5 and startLifetime 5 that is 10
            // seconds after Play at simulationSpeed 1.
            if (m_Playing && !m_Paused && !d.loop && Elapsed >= d.startDelay + d.duration + d.startLifetime.constantMax)
            {
                m_Playing = false; m_Emitting = false;
            }
        }
        public bool isPlaying { get { UpdateState(); return m_Playing && !m_Paused; } }
        public bool isStopped { get { UpdateState(); return !m_Playing && !m_Paused; } }
        public bool isPaused => m_Paused;
        /// <summary>
        /// The count never falls as particles would die: it is what Emit added since the last Play
        /// from stopped or clear, capped at maxParticles, so 1500 emitted reads 1000 by default;
        /// Unity reports live particles.
        /// </summary>
        public int particleCount { get { UpdateState(); return m_Playing || m_Paused ? Math.Min(m_Emitted, d.maxParticles) : 0; } }
        public float time { get => m_Playing ? Elapsed % Math.Max(d.duration, 0.0001f) : 0f; set => m_StartTime = Time.time - value; }
        public uint randomSeed { get; set; }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }
        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                if (!p.m_Paused) { p.m_StartTime = Time.time; p.m_Emitted = 0; }
                else p.m_StartTime = Time.time - p.m_PausedAt;
                p.m_Playing = true; p.m_Emitting = true; p.m_Paused = false;
            }
        }
        float m_PausedAt;
        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
                if (p.m_Playing) { p.m_PausedAt = p.Elapsed; p.m_Paused = true; p.m_Playing = false; }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                // After any Stop, particleCount reads 0 at once, whereas Unity with StopEmitting
                // keeps the live particles until they die.
                p.m_Playing = false; p.m_Emitting = false; p.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_Emitted = 0;
            }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) p.m_Emitted = 0; }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) if (p.isPlaying || p.particleCount > 0 && p.m_Playing) return true; return false; }
        /// <summary>
        /// Emit only adds to the count, which a stopped system does not report and a later Play
        /// from stopped resets; Unity creates the particles even while stopped.
        /// </summary>
        public void Emit(int count) { m_Emitted += Math.Max(0, count); if (!m_Playing) { m_StartTime = Time.time; } }
        /// <summary>
        /// The emit parameters are ignored; Unity applies them to the new particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        /// <summary>
        /// Nothing is simulated: each system is left paused with its time set to t, so t is not
        /// added to earlier time when restart is false and no particles appear; Unity advances the
        /// simulation by t.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                if (restart) p.m_Emitted = 0;
                p.m_Paused = true; p.m_Playing = false; p.m_PausedAt = t;
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public Vector3 pivot { get; set; }
        public bool flip { get; set; }
    }
}
