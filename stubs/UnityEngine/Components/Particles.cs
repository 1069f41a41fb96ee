// Stand-in for the Unity engine (UnityEngine.ParticleSystem with its modules, MinMaxCurve, MinMaxGradient, Burst,
// Particle; ParticleCollisionEvent and the particle enums): module settings write through to the system; emitted
// particles are kept and age with Time; nothing is simulated or drawn and particles collide with nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each particle system's settings, play state and list of emitted particles, all timed
    /// from Time.time, and every module is a view that writes into one shared Settings object.
    /// Unlike Unity, particles appear only through Emit, never from the emission rate or the
    /// bursts. They do not move from where they were emitted and they collide with nothing.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20,
    }

    public struct ParticleCollisionEvent
    {
        internal Vector3 m_Intersection, m_Normal, m_Velocity;
        internal Component m_ColliderComponent;
        public Vector3 intersection => m_Intersection;
        public Vector3 normal => m_Normal;
        public Vector3 velocity => m_Velocity;
        public Component colliderComponent => m_ColliderComponent;
    }

    public partial class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            internal float constantMin, constantMax;
            internal float curveMultiplier;
            internal AnimationCurve curve;
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constantMin = constant; }
            internal float Evaluate(float time, float lerpFactor = 1f) => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => constantMin + (constantMax - constantMin) * lerpFactor,
                _ => curve != null ? curve.Evaluate(time) * curveMultiplier : curveMultiplier,
            };
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct Particle
        {
            internal float birth, life;
            public Vector3 position { get; set; }
        }

        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f;
            public MinMaxGradient startColor = Color.white;
            public bool emissionEnabled = true, collisionEnabled, forceEnabled, velocityEnabled;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public Burst[] bursts = Array.Empty<Burst>();
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public MeshRenderer shapeMeshRenderer;
            public ParticleSystemSimulationSpace forceSpace, velocitySpace;
            public MinMaxCurve forceX, forceY, forceZ, velocityX, velocityY, velocityZ;
        }

        internal Settings s = new Settings();
        List<Particle> particles = new List<Particle>();
        bool playing, paused, emitting;
        float playStart, pausedAt;

        ParticleSystem()
        {
            // Play On Awake: a new system starts playing.
            playing = emitting = true;
            playStart = Time.time;
        }

        float Now => paused ? pausedAt : Time.time;
        float Age => Now - playStart;
        void Expire() => particles.RemoveAll(p => Now - p.birth >= p.life);

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public bool isPlaying => playing && !paused && (s.loop || emitting && Age < s.duration || AliveCount() > 0 || Age < s.duration + s.startLifetime.constantMax);
        int AliveCount() { Expire(); return particles.Count; }

        IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                if (p.paused) { p.playStart += Time.time - p.pausedAt; p.paused = false; }
                else if (!p.isPlaying) p.playStart = Time.time;
                p.playing = p.emitting = true;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                p.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || p.AliveCount() == 0) { p.playing = false; p.particles.Clear(); }
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) if (!p.paused) { p.paused = true; p.pausedAt = Time.time; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) p.particles.Clear(); }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) if (p.isPlaying || p.AliveCount() > 0) return true; return false; }
        /// <summary>
        /// Unlike Unity, which advances the simulation by t and emits the particles that time would
        /// create, this only moves the start time back by t and leaves the system paused.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                if (restart) p.particles.Clear();
                p.playing = true; p.paused = true; p.pausedAt = Time.time;
                p.playStart = Time.time - t;
            }
        }

        /// <summary>
        /// Each particle is placed at the transform's position and gets only a lifetime drawn from
        /// startLifetime, unlike Unity, which spawns particles from the shape module with start
        /// speed and color; maxParticles caps the list.
        /// </summary>
        public void Emit(int count)
        {
            Expire();
            for (int i = 0; i < count && particles.Count < s.maxParticles; i++)
                particles.Add(new Particle { birth = Now, life = s.startLifetime.Evaluate(0f, Random.value), position = transform.position });
        }
        public int GetParticles(Particle[] particles, int size)
        {
            Expire();
            int n = Math.Min(Math.Min(size, particles.Length), this.particles.Count);
            this.particles.CopyTo(0, particles, 0, n);
            return n;
        }
        /// <summary>
        /// Always clears the list and returns 0, where Unity fills it with the collisions the
        /// particles made with go.
        /// </summary>
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents) { collisionEvents.Clear(); return 0; }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.s.duration; set => ps.s.duration = value; }
            public bool loop { get => ps.s.loop; set => ps.s.loop = value; }
            public int maxParticles { get => ps.s.maxParticles; set => ps.s.maxParticles = Math.Max(0, value); }
            public MinMaxCurve startLifetime { get => ps.s.startLifetime; set => ps.s.startLifetime = value; }
            public MinMaxGradient startColor { get => ps.s.startColor; set => ps.s.startColor = value; }
            public float startSpeedMultiplier { get => Mult(ps.s.startSpeed); set => ps.s.startSpeed = SetMult(ps.s.startSpeed, value); }
        }

        static float Mult(MinMaxCurve c) => c.mode == ParticleSystemCurveMode.Curve || c.mode == ParticleSystemCurveMode.TwoCurves ? c.curveMultiplier : c.constantMax;
        static MinMaxCurve SetMult(MinMaxCurve c, float v)
        {
            if (c.mode == ParticleSystemCurveMode.Curve || c.mode == ParticleSystemCurveMode.TwoCurves) c.curveMultiplier = v;
            else { if (c.mode == ParticleSystemCurveMode.TwoConstants && c.constantMax != 0f) c.constantMin *= v / c.constantMax; c.constantMax = v; if (c.mode == ParticleSystemCurveMode.Constant) c.constantMin = v; }
            return c;
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.s.emissionEnabled; set => ps.s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.s.rateOverTime; set => ps.s.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => Mult(ps.s.rateOverTime); set => ps.s.rateOverTime = SetMult(ps.s.rateOverTime, value); }
            public float rateOverDistanceMultiplier { get => Mult(ps.s.rateOverDistance); set => ps.s.rateOverDistance = SetMult(ps.s.rateOverDistance, value); }
            public int burstCount { get => ps.s.bursts.Length; set => Array.Resize(ref ps.s.bursts, Math.Max(0, value)); }
            public Burst GetBurst(int index) => ps.s.bursts[index];
            public void SetBurst(int index, Burst burst) => ps.s.bursts[index] = burst;
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.s.shapeType; set => ps.s.shapeType = value; }
            public MeshRenderer meshRenderer { get => ps.s.shapeMeshRenderer; set => ps.s.shapeMeshRenderer = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.s.collisionEnabled; set => ps.s.collisionEnabled = value; }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ForceOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.s.forceEnabled; set => ps.s.forceEnabled = value; }
            public ParticleSystemSimulationSpace space { get => ps.s.forceSpace; set => ps.s.forceSpace = value; }
            public MinMaxCurve x { get => ps.s.forceX; set => ps.s.forceX = value; }
            public MinMaxCurve y { get => ps.s.forceY; set => ps.s.forceY = value; }
            public MinMaxCurve z { get => ps.s.forceZ; set => ps.s.forceZ = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.s.velocityEnabled; set => ps.s.velocityEnabled = value; }
            public ParticleSystemSimulationSpace space { get => ps.s.velocitySpace; set => ps.s.velocitySpace = value; }
            public MinMaxCurve x { get => ps.s.velocityX; set => ps.s.velocityX = value; }
            public MinMaxCurve y { get => ps.s.velocityY; set => ps.s.velocityY = value; }
            public MinMaxCurve z { get => ps.s.velocityZ; set => ps.s.velocityZ = value; }
        }
    }
}
